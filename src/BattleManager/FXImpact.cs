/*
 * Plays one or more hits on a single target at its hit point, choosing a damage class per hit.
 * Spawn places the clone at the target's HitPoint node, falling back to ArrowHitPoint, and starts
 * iProcess on it. iProcess waits an optional start delay and then, for each impact, shakes the
 * camera, attacks, and optionally drops a hit effect. Between impacts it waits impactHitDelay.
 * After the impacts it can end the turn, and it destroys the clone after
 * config.autoDestroyTimeOut.
 */
using System.Collections;
using UnityEngine;

namespace BattleManager
{
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Impact")]
    [DisallowMultipleComponent]
    public class FXImpact : FXNode
    {
        [Header("FX Impact")]
        [Range(0f, 10f)]
        public float startDelay;

        [Header("Shake Config")]
        [Range(0f, 2f)]
        public float shakeDuration;

        [Range(0f, 3f)]
        public float shakeMagnitude = 1f;

        [Header("Finish Turn")]
        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn = false;

        [Range(0f, 20f)]
        public float finishTurnDelay = 1f;

        [Header("Impact")]
        [Range(0f, 4f)]
        public float impactHitDelay;

        [Range(1, 5)]
        public int impactCount = 1;

        /// <summary>
        /// When set, each impact instantiates a fresh copy, positioned and activated only if the
        /// target has a HitPoint node.
        /// </summary>
        [Tooltip("1.03+ Si está activo, cada impacto muestra una instancia de este objeto")]
        public GameObject impactHitFX;

        [Tooltip("1.03+ En múltiples impactos, el primero hace daño y el último tira al suelo")]
        public bool impactAnimFirstAndThrow;

        /// <summary>
        /// Without a target, a warning is logged and null is returned; the mode argument is not
        /// used, since placement always comes from the hit point.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXImpact {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            var hitpoint = _target.actor.getNodeIfExist("HitPoint");
            if (hitpoint == null)
                hitpoint = _target.actor.getNode("ArrowHitPoint");
            var itemNode = base.SpawnAtPoint(hitpoint, _parent, _target);
            var impactFX = itemNode.GetComponent<FXImpact>();
            impactFX.StartCoroutine(impactFX.iProcess(_target, _parent, this));
            return itemNode;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXImpact originData)
        {
            // Delays of 0.01 seconds or less skip the wait, so the first hit lands in the same
            // frame as the spawn.
            if (startDelay > 0.01f)
                yield return new WaitForSeconds(startDelay);

            for (int i = 0; i < impactCount; i++)
            {
                // By default, every impact except the last is light and the last uses
                // config.damageClass. For example, impactCount 3 gives light, light, config.
                DamageClass dc = config.damageClass;
                if (i != impactCount - 1)
                    dc = DamageClass.light;

                // This flag overrides the first and last impacts. With impactCount 3 the classes
                // are normal, light, downAndUp; with impactCount 1, index 0 is both first and
                // last, so downAndUp is applied last and wins.
                if( impactAnimFirstAndThrow )
                {
                    if (i == 0)
                        dc = DamageClass.normal;

                    if (i == impactCount - 1)
                        dc = DamageClass.downAndUp;
                }

                // The camera shakes on every impact, not once per spawn.
                if( shakeDuration>0.01f )
                {
                    LevelCamera levelCamera = Camera.main.GetComponent<LevelCamera>();
                    if (levelCamera)
                        levelCamera.Shake(shakeDuration, shakeMagnitude);
                }

                parentActor.onDoAttack(this, _target, (int)dc, i, config.fatalityFX);

                if ( impactHitFX != null)
                {
                    GameObject obj = Instantiate(impactHitFX);

                    var hitpoint = _target.actor.getNodeIfExist("HitPoint");
                    if (obj != null && hitpoint)
                    {
                        obj.transform.position = hitpoint.position;
                        obj.SetActive(true);
                    }
                }

                // The delay runs only between impacts, so impactCount 3 with impactHitDelay 1
                // spends 2 seconds between the first and last hit.
                if (impactCount > 0 && i != impactCount - 1)
                {
                    yield return new WaitForSeconds(impactHitDelay);
                }
            }

            // With doFinishTurn off, the turn must be closed elsewhere; with it on, the attacker
            // returns to origin after finishTurnDelay unless dead.
            if(doFinishTurn)
            {
                yield return new WaitForSeconds(finishTurnDelay);
                if (!parentActor.IsDead())
                {
                    parentActor.actor.MoveToOrigin();
                }
            }

            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
