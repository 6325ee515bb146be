/*
 * Drives one or more arc beams from points on the attacker across a sweep line in front of it, and
 * damages enemies near each beam's end. Spawn refuses to run without a target, clones the node and
 * runs iProcess on the clone. iProcess first prepares end-point effects, waits startDelay, then
 * lays out the sweep line and activates the arcs. Next it keeps the arc origins glued to their
 * start points for moveRayDelay. It then sweeps the arc ends for beamTime while shaking the
 * camera, spawning debris and dealing damage on separate timers. Finally it spawns the impact,
 * hides itself, sends the attacker back and schedules cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleManager
{

    /// <summary>
    /// Per-arc inspector setup. startPoint is where the arc begins each frame, arc is the beam
    /// whose shapePoints[0] is the far end and shapePoints[1] the origin, and reverseMode flips the
    /// sweep direction.
    /// </summary>
    [Serializable]
    class ArcInfo
    {
        public string name;
        public Transform startPoint;
        public ArcReactor_Arc arc;
        public bool reverseMode;

        [HideInInspector]
        public GameObject endPointFX;
    }

    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-FlameThrower (Juancho)")]
    [DisallowMultipleComponent]
    class FXFlameThrower : FXNode
    {
        [Header("Ray config")]
        [Tooltip("Retardo antes de aparecer el efecto")]
        [Range(0f, 8f)]
        public float startDelay;

        [Tooltip("Retardo antes de moverse el rayo")]
        [Range(0f, 80f)]
        public float moveRayDelay;

        [Tooltip("Amplitud del arco del rayo")]
        [Range(0f, 60f)]
        public float radialDistance = 20f;

        [Tooltip("Duración del efecto")]
        [Range(0f, 5f)]
        public float beamTime = 5f;

        [Tooltip("Longitud del rayo, respecto a la base del actor que lo lanza")]
        [Range(0f, 160f)]
        public float distance = 5f;

        [Tooltip("Distancia a la que el rayo hace daño a los enemigos")]
        [Range(8f, 16f)]
        public float damageMaxDistance = 8f;
        [Header("Camera Shake")]
        public float ShakeTime = 0.5f;
        public float ShakeMagnitude = 0.5f;

        [Tooltip("Coloca el fin del rayo sobre el suelo?")]
        public bool doPlaceEndOverGround;

        [Tooltip("Los rayos van por separado, con sus propios hitpoints?")]
        public bool multipleHitPoints;

        [Range(0.15f, 5f)]
        public float debrisInterval = 0.25f;
        [Range(0.15f, 5f)]
        public float damageInterval = 0.25f;
        [Header("FX")]
        public List<ArcInfo> arcList;
        public FXNode impactFX;

        [Header("EndPoint Effects")]
        public FXNode endPointDebrisFX;
        public FXNode endPointFX;

        [Tooltip("Limita el daño a cada actor en 1 impacto")]
        public bool limitOneHitByActor;

        /// <summary>
        /// Arcs start inactive on both prefab and clone; iProcess activates each one once its
        /// points are set.
        /// </summary>
        public void Awake()
        {
            for(int c=0; c<arcList.Count; c++)
            {
                arcList[c].arc.gameObject.SetActive(false);
            }
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// A missing target logs a warning and returns null before anything is spawned; otherwise
        /// the coroutine is started on the clone's own component.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            if( _target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXFlameThrower {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            var itemNode = base.Spawn(mode, _parent, _target);
            if (itemNode == null)
            {
                return null;
            }
            var fxFlameThrower = itemNode.GetComponent<FXFlameThrower>();
            fxFlameThrower.StartCoroutine(fxFlameThrower.iProcess(_target, _parent, this));
            return itemNode;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXFlameThrower originData )
        {
            // Stored so the impact spawned after the sweep is parented to this target.
            this.targetActor = _target;

            if (endPointFX)
            {
                endPointFX.gameObject.SetActive(false);

                // One end-point clone is made per arc, unparented so it does not follow this node.
                // With multipleHitPoints off, the break runs only after index 1 is handled, so
                // with three arcs only arcs 0 and 1 get a clone.
                for (int c = 0; c < arcList.Count; c++)
                {
                    var item = endPointFX.SpawnAtPoint(endPointFX.transform.position, Vector3.zero);
                    item.transform.SetParent(null);
                    item.gameObject.SetActive(false);
                    arcList[c].endPointFX = item;
                    if (c != 0 && !multipleHitPoints )
                        break;
                }

            }
            if (endPointDebrisFX)
                endPointDebrisFX.gameObject.SetActive(false);

            yield return new WaitForSeconds(startDelay);

            // The sweep centre is the attacker position pushed distance units along its local
            // forward axis; MirrorScale is applied to that distance. For example, distance 5 gives
            // a centre 5 units ahead before any ground snap.
            Vector3 cp = Core.MathUtil.NewVector3(_parent.transform.position);
            Vector3 vDistance = _parent.transform.TransformDirection(new Vector3(0, 0, _parent.MirrorScale(distance)));
            cp += vDistance;
           
            if (doPlaceEndOverGround)
                Core.Util.placeOverGround(ref cp);

            // The sweep line runs along world z, radialDistance on each side of the centre. For
            // example, centre z 0 and radialDistance 20 give pStart at z 20 and pEnd at z -20.
            var pStart = new Vector3(cp.x, cp.y, cp.z + _parent.MirrorScale(radialDistance));
            var pEnd = new Vector3(cp.x, cp.y, cp.z - _parent.MirrorScale(radialDistance));

            for (int c = 0; c < arcList.Count; c++)
            {
                var iArc = arcList[c];
                if (iArc != null)
                {
                    iArc.arc.cameraRef = Camera.main;
                    iArc.arc.shapePoints[1] = iArc.startPoint.position;
                    // Each arc starts at the end its sweep begins from: pEnd normally, pStart in
                    // reverse mode, matching the Lerp order in the sweep loop.
                    if (iArc.reverseMode)
                        iArc.arc.shapePoints[0] = pStart;
                    else
                        iArc.arc.shapePoints[0] = pEnd;
                    iArc.arc.gameObject.SetActive(true);

                    if (iArc.endPointFX)
                    {
                        iArc.endPointFX.transform.position = iArc.arc.shapePoints[0];
                        iArc.endPointFX.SetActive(true);
                    }
                }
            }

            #region Ray Movement
            //  Absorve cada frame la posición de la mano para moverlo junto con el player
            float iDebrisInterval = debrisInterval;
            float iDamageInterval = damageInterval;
            float t = 0;
            // During this wait only the arc origins move, tracking the start points frame by
            // frame, while the far ends stay at their starting ends.
            while (t < moveRayDelay)
            {
                t += Time.deltaTime;
                for (int c = 0; c < arcList.Count; c++)
                {
                    arcList[c].arc.shapePoints[1] = arcList[c].startPoint.position;
                }
                yield return null;
            }
            #endregion

            #region Throw Ray beam to target
            t = 0;

            BattleManager bm = BattleManager.getSceneInstance();

            // Si el ataque solo hace daño 1 vez al mismo actor, no se mira el tiempo que lleve
            Dictionary<ActorInstance, bool> wasActorHitted = new Dictionary<ActorInstance, bool>();

            // No hace falta comprobar reverseMode, porque I AND O tienen la misma altura al final
            List<ActorInstance> targetList = _target.GetTeamList(true);
            while (t <= beamTime)
            {
                // Both timers start at their full interval, so the first frame of the sweep
                // already exceeds it and fires debris and damage immediately.
                iDebrisInterval += Time.deltaTime;

                for( int c=0; c<arcList.Count; c++ )
                {
                    // t / beamTime runs from 0 to about 1. With beamTime 5 and t 2.5, a normal arc
                    // sits halfway between pEnd and pStart, at the centre.
                    if( !arcList[c].reverseMode)
                        cp = Vector3.Lerp(pEnd, pStart, t / beamTime);
                    else
                        cp = Vector3.Lerp(pStart, pEnd, t / beamTime);
                    Vector3 placeBeam = cp;
                    arcList[c].arc.shapePoints[0] = placeBeam;
                    arcList[c].arc.shapePoints[1] = arcList[c].startPoint.position;
                    if (arcList[c].endPointFX)
                        arcList[c].endPointFX.transform.position = placeBeam;
                }

                // Every debrisInterval seconds the scene camera shakes once and debris spawns at
                // arc ends, each with a random yaw between -90 and 90 degrees and snapped to the
                // ground.
                if (iDebrisInterval > debrisInterval)
                {
                    iDebrisInterval = 0f;
                    bm.nodeCamera.Shake(ShakeTime, ShakeMagnitude);

                    for (int c = 0; endPointDebrisFX && c < arcList.Count; c++)
                    {
                        // endPointDebrisFX is optional, as above, so debris spawns only when it
                        // is set.
                        var item = endPointDebrisFX.SpawnAtPoint(arcList[c].arc.shapePoints[0], new Vector3(0, UnityEngine.Random.Range(-90f, 90f), 0));
                        Core.Util.placeOverGround(item.transform);

                        if (c != 0 && !multipleHitPoints)
                            break;
                    }
                }

                iDamageInterval += Time.deltaTime;
                if( iDamageInterval > damageInterval )
                {
                    iDamageInterval = 0f;
                    // targetList was fetched once before the sweep, so actors that die during it
                    // are skipped by the IsDead check rather than removed.
                    foreach (var actor in targetList)
                    {
                        if (actor.IsDead())
                            continue;

                        // wasActorHitted acts as a set: with limitOneHitByActor on, an actor hit
                        // on an earlier damage tick is never hit again during the sweep.
                        if (limitOneHitByActor && wasActorHitted.ContainsKey(actor))
                            continue;

                        // Para cada ARCO hacer daño
                        for (int c = 0; c < arcList.Count; c++)
                        {
                            Vector3 pEndRay = arcList[c].arc.shapePoints[0];
                            // Only the z gap counts. For example, an arc end at z 3 and an actor
                            // at z 10 give 7, which is a hit when damageMaxDistance is 8; x and y
                            // are ignored.
                            float dist = Mathf.Abs(pEndRay.z - actor.transform.position.z);
                            if (dist < damageMaxDistance)
                            {
                                // Every arc in range attacks separately, so with several arcs one
                                // actor can take more than one hit per tick.
                                parentActor.onDoAttack(this, actor, (int)config.damageClass, 0, FatalityFX.none);
                                if (!wasActorHitted.ContainsKey(actor))
                                    wasActorHitted.Add(actor, true);
                            }
                            if (c != 0 && !multipleHitPoints)
                                break;
                        }
                    }
                }

                // The sweep ends once t passes beamTime, and each iteration waits for the next
                // fixed update.
                t += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }
            #endregion

            // Siempre lo ponemos al principio de los impactFX con parent position
            if( impactFX!=null)
            {
                // The impact is spawned from the prefab field with the target's transform as its
                // parent node.
                impactFX.parentNode = targetActor.transform;
                impactFX.Spawn(SpawnMode.ParentTransform, parentActor, targetActor);
            }

            // Se quitan inmediatamente las renderizables para que desaparezcan aunque explote la partícula
            yield return new WaitForSeconds(0.15f);
            // After a 0.15 second pause the beam's renderers and lights are hidden at once, while
            // particles already emitted can still play out.
            HideRenderer();
            HideLights();
            if ( !parentActor.IsDead())
            {
                parentActor.actor.MoveToOrigin();
            }
            
            // End-point clones are unparented, so they need their own Destroy; they go after 0.25
            // seconds, and this node goes after 0.5.
            for (int c = 0; c < arcList.Count; c++)
            {
                if (arcList[c].endPointFX)
                {
                    Destroy(arcList[c].endPointFX, 0.25f);
                }
            }
            Destroy(gameObject, 0.5f);
        }
    }
}
