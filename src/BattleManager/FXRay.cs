/*
 * Draws beam arcs from fixed start points to the target and damages it at a steady interval while
 * the beam lasts. Spawn clones the node and runs iProcess on the clone. iProcess prepares a
 * detached end-point effect, waits, turns on the arcs, and then each frame repoints the arcs,
 * flickers the target's tint and applies periodic hits. After the beam it spawns the impact
 * effect, may land a strong final hit, returns the caster and destroys the copies.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;

namespace BattleManager
{

    // Propiedades del Rayo

    [
        AddComponentMenu("[ PeltaVex ]/FX Node/FX-Ray (raydude)"),
        DisallowMultipleComponent
    ]
    internal class FXRay : FXNode
    {
        
        [Header("Time"), Range(0, 8), Tooltip("Retardo antes de aparecer el efecto")]
        public float                    startDelay = 0;

        [Header("FX")]
        public List<ArcInfo>            arcList;
        public FXNode                   impactFX;

        [Header("EndPoint Effects")]
        public FXNode                   endPointFX;

        [Tooltip("Duración del efecto"), Range(0.0f, 5.0f)]
        public float beamTime = 1.5f;
        
        [Header("Others"), Range(0.15f, 5.0f)]
        public float damageInterval = 0.25f;

        [Tooltip("Al final, hace un daño extra que tira al suelo?")]
        public bool doFinalThrow = true;

        public void Awake()
        {
            // Arcs stay hidden until iProcess has set their end points, so none shows up pointing
            // somewhere stale.
            for (int i = 0; i != arcList.Count; i++)
            {
                arcList[i].arc.gameObject.SetActive(false);
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            // The target is checked before base.Spawn, so nothing is cloned when there is no
            // target.
            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXRay {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            GameObject fx = base.Spawn(mode, _parent, _target);
            if (fx == null)
            {
                return null;
            }
            FXRay fxNodeRef = fx.GetComponent<FXRay>();
            fxNodeRef.StartCoroutine(fxNodeRef.iProcess(_target, _parent, this));

            return fx;

        }

        System.Collections.IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXRay originData)
        {
            targetActor = _target;

            // spawn at target ( good for end point )
            GameObject impactFXObject = null;
            if (endPointFX)
            {
                // The referenced end-point node is hidden, and a copy is made at its position. The
                // copy is unparented and kept hidden until the beam starts, so it stays put even
                // if this object moves.
                endPointFX.gameObject.SetActive(false);
                impactFXObject = endPointFX.SpawnAtPoint(endPointFX.transform.position, Vector3.zero);
                impactFXObject.transform.SetParent(null);
                impactFXObject.gameObject.SetActive(false);
            }

            // Start delay
            yield return new WaitForSeconds(this.startDelay);

            // y aqui, el efectito
            Transform targetPoint = targetActor.actor.getNode("ArrowHitPoint");
            for (int i = 0; i < arcList.Count; i++)
            {
                ArcInfo arcInfo = arcList[i];
                if ( arcInfo != null)
                {
                    arcInfo.arc.cameraRef = Camera.main;
                    arcInfo.arc.shapePoints[0] = arcInfo.startPoint.position;
                    arcInfo.arc.shapePoints[1] = targetActor.transform.position;
                    arcInfo.arc.gameObject.SetActive(true);
                }
            }

            // show Impact FX
            if (impactFXObject)
            {
                impactFXObject.transform.position = targetPoint.position;
                impactFXObject.gameObject.SetActive(true);
            }

            // The counter starts full, so the first frame's increment goes past damageInterval and
            // the first hit lands at once. With damageInterval 0.25 and beamTime 1.5, hits come
            // about every 0.25 s, roughly six or seven in all, and the hit index counts up from 0.
            float iDamageInterval = damageInterval;
            float t = 0;
            int impacts = 0;
            while (t <= beamTime)
            {
                for (int i = 0; i < arcList.Count; i++)
                {
                    arcList[i].arc.shapePoints[0] = targetPoint.position;
                    arcList[i].arc.shapePoints[1] = arcList[i].startPoint.position;
                }

                // show Impact FX
                if (impactFXObject)
                {
                    impactFXObject.transform.position = targetPoint.position;
                }

                // damage sobre el objetivo
                iDamageInterval += Time.deltaTime;

                // signal de rainbow color on target
                targetActor.actor.SetCurrentTint(new Color(UnityEngine.Random.Range(0.0f, 1.0f), 0, 0));

                if (iDamageInterval > damageInterval)
                {

                    iDamageInterval = 0;
                    if (!targetActor.IsDead())
                    {
                        parentActor.onDoAttack(this, targetActor, 0, impacts++, config.fatalityFX);
                    }

                }
     
                t += Time.deltaTime;

                // The beam stops early once the target dies, which skips the rest of beamTime.
                if (targetActor.IsDead())
                {
                    break;
                }
                
                yield return null;
            }

            if (impactFX)
            {
                impactFX.parentNode = this.targetActor.transform;
                impactFX.Spawn(SpawnMode.ParentTransform, parentActor, targetActor);
            }

            // The tint is reset and the final strong hit is dealt only when the target survived
            // the beam.
            if (!targetActor.IsDead())
            {
                targetActor.actor.SetCurrentTint(Constants.TINT_DEFAULT);
                if (doFinalThrow)
                {
                    parentActor.onDoAttack(this, targetActor, (int)DamageClass.strong, 0, config.fatalityFX);
                }
            }

            yield return new WaitForSeconds(0.15f);


            if (!parentActor.IsDead())
            {
                parentActor.actor.MoveToOrigin(0);
            }

            // this impactFXObject as interlinked to impactFX, need destroy another way.
            if (impactFXObject)
            {
                Destroy(impactFXObject, 0.125f);
            }

            // cleanup
            Destroy(this.gameObject, 0.15f);
        }
    }
}
