/*
 * Drives a laser-beam attack. Spawn clones the node and starts iProcess on the clone, which sweeps
 * one or more arcs along the z axis across the target's team, damaging each living member once.
 * The sequence runs startDelay, then a moveRayDelay phase where the arcs hold one end still, then
 * a beamTime sweep with periodic debris, camera shake and damage ticks. Afterwards it spawns
 * impactFX on the target, hides its renderers and lights, sends the attacker back to its origin
 * and schedules its own destruction.
 */
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleManager {

    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Laser (cubeman)")]
    [DisallowMultipleComponent]
    internal class FXLaser : FXNode {
        [Tooltip("Duración del efecto")]
        [Range(0, 5)]
        public float beamTime = 5;
        [Tooltip("Distancia a la que el rayo hace daño a los enemigos")]
        [Range(8, 16)]
        public float damageMaxDistance = 8;

        [Header("Camera Shake")]
        public float ShakeTime = 0.5f;
        public float ShakeMagnitude = 0.5f;
        [Header("Ray config")]
        [Tooltip("Retardo antes de aparecer el efecto")]
        [Range(0, 8)]
        public float startDelay;

        [Range(0.15f, 5)]
        public float debrisInterval = 0.25f;
        [Range(0.15f, 5)]
        public float damageInterval = 0.25f;

        [Range(0, 80), Tooltip("Retardo antes de moverse el rayo")]
        public float moveRayDelay;
        [Tooltip("Coloca el fin del rayo sobre el suelo?")]
        public bool doPlaceEndOverGround = false;

        [Header("FX")]
        public List<ArcInfo> arcList;
        public FXNode impactFX;

        [Header("EndPoint Effects")]
        public FXNode endPointDebrisFX;
        public FXNode endPointFX;

        /// <summary>
        /// Arcs start hidden so none is drawn before iProcess gives it shape points.
        /// </summary>
        public void Awake() {
            for (int i = 0; i < arcList.Count; i++) {
                arcList[i].arc.gameObject.SetActive(false);
            }
        }

        public override void Start() {
            base.Start();
        }

        /// <summary>
        /// Returns null without spawning when there is no target. The coroutine is started on the
        /// clone, not on this template, so it stops when the clone is destroyed.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target) {
            if (_target == null) {
                Debug.LogWarningFormat("<b>Spawn FXFlameThrower {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", name);
                return null;
            }
            var result = base.Spawn(mode, _parent, _target);
            if (result == null) {
                return null;
            }
            var self = result.GetComponent<FXLaser>();
            self.StartCoroutine(self.iProcess(_target, _parent, this));
            return result;
        }


        private IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXLaser originData) {
            targetActor = _target;



            // The template's endpoint child is hidden and a detached, hidden copy is spawned in
            // its place; that copy is stored only in arcList[0], so arcList needs at least one
            // entry when endPointFX is set.
            if (endPointFX) {
                endPointFX.gameObject.SetActive(false);

                var indexData = 0;
                var result = endPointFX.SpawnAtPoint(endPointFX.transform.position, Vector3.zero);
                result.transform.SetParent(null);
                result.gameObject.SetActive(false);
                arcList[indexData].endPointFX = result;
            }
            if (endPointDebrisFX) {
                endPointDebrisFX.gameObject.SetActive(false);
            }


            yield return new WaitForSeconds(startDelay);

            // cp starts at the attacker's position; only its x, and its y when grounded, shape the
            // beam line.
            var cp = MathUtil.NewVector3(_parent.transform.position);

            var myTeamList = _target.GetTeamList();
            // Bounds start at z 0 and x spread 2, so the line always spans z 0; for example,
            // living members at z 3 and 6 give minZ 0 and maxZ 6. Dead members are skipped.
            var minZ = 0.0f;
            var maxZ = 0.0f;
            var maxX = 2.0f;
            foreach (var actor in myTeamList) {
                if (actor.IsDead()) continue;

                var nowZ = actor.transform.position.z;
                var nowX = Mathf.Abs(actor.transform.position.x - cp.x);

                if (nowZ < minZ) minZ = nowZ;
                if (nowZ > maxZ) maxZ = nowZ;

                if (nowX > maxX) maxX = nowX;
            }
            // Shifts the beam line sideways by the widest x spread passed through the attacker's
            // MirrorScale, minus one.
            cp.x += (_parent.MirrorScale(maxX) - 1f);

            if (doPlaceEndOverGround)

                Util.placeOverGround(ref cp, 0.05f, 1000);

            // The beam runs parallel to z at a fixed x and y, from minZ to maxZ.
            var pStart = new Vector3(cp.x, cp.y, minZ);
            var pEnd = new Vector3(cp.x, cp.y, maxZ);

            // Each arc is anchored at its startPoint as shape point 1 and aimed at pStart when
            // reverseMode is set, else at pEnd, as shape point 0; it is then shown along with its
            // endpoint effect.
            for (var i = 0; i < arcList.Count; i++) {
                var itemn = arcList[i];
                if(itemn != null) {
                    itemn.arc.cameraRef = Camera.main;
                    itemn.arc.shapePoints[1] = itemn.startPoint.position;

                    if (itemn.reverseMode) {
                        itemn.arc.shapePoints[0] = pStart;
                    } else {
                        itemn.arc.shapePoints[0] = pEnd;
                    }

                    itemn.arc.gameObject.SetActive(true);

                    if (itemn.endPointFX) {
                        itemn.endPointFX.transform.position = itemn.arc.shapePoints[0];
                        itemn.endPointFX.SetActive(true);
                    }
                }
            }
            // Both counters start full, so the first frame of the sweep already spawns debris,
            // shakes the camera and checks for damage.
            var iDebrisInterval = debrisInterval;
            var iDamageInterval = damageInterval;
            var t = 0f;

            // During moveRayDelay the far end stays put while shape point 1 is refreshed each
            // frame, so the arc follows a moving startPoint.
            while (t < moveRayDelay) {
                t += Time.deltaTime;

                for (var i = 0; i < arcList.Count; i++) {
                    var itemn = arcList[i];

                    itemn.arc.shapePoints[1] = itemn.startPoint.position;
                    if (itemn != null) {
                        if (itemn.reverseMode) {
                            itemn.arc.shapePoints[0] = pStart;
                        } else {
                            itemn.arc.shapePoints[0] = pEnd;
                        }
                    }
                }
                yield return null;
            }

            t = 0f;


            var bm = BattleManager.getSceneInstance();
            // HitList limits damage to one hit per actor for the whole sweep.
            var HitList = new List<ActorInstance>();

            while (t <= beamTime) {


                iDebrisInterval += Time.deltaTime;

                // Reverse arcs sweep from pStart to pEnd and the others the opposite way; with
                // beamTime 5 and t 2.5 both sit at the midpoint.
                for (var i = 0; i < arcList.Count; i++) {
                    if (arcList[i].reverseMode) {
                        cp = Vector3.Lerp(pStart, pEnd, t / beamTime);
                    } else {
                        cp = Vector3.Lerp(pEnd, pStart, t / beamTime);
                    }

                    var p = cp;

                    arcList[i].arc.shapePoints[0] = p;
                    arcList[i].arc.shapePoints[1] = arcList[i].startPoint.position;

                    if (arcList[i].endPointFX) {
                        arcList[i].endPointFX.transform.position = p;
                    }
                }

                // Each debris tick shakes the camera and drops endPointDebrisFX at arc 0's end,
                // grounded and given a random yaw between -90 and 90 degrees.
                if (iDebrisInterval > debrisInterval) {
                    iDebrisInterval = 0;
                    bm.nodeCamera.Shake(ShakeTime, ShakeMagnitude);

                    var indexData = 0;
                    if (endPointDebrisFX) {
                        var result = endPointDebrisFX.SpawnAtPoint(arcList[indexData].arc.shapePoints[0], new Vector3(0, Random.Range(-90f, 90f), 0));
                        Util.placeOverGround(result.transform, 0.05f, 1000);
                    }
                }

                iDamageInterval += Time.deltaTime;
                if (iDamageInterval > damageInterval) {
                    iDamageInterval = 0;

                    // Damage uses only arc 0's endpoint: a living member not yet hit, whose z lies
                    // within damageMaxDistance of that point, takes one attack with the configured
                    // damage class.
                    foreach (var actor in myTeamList) {
                        if (actor.IsDead()) continue;

                        if (HitList.Contains(actor)) continue;

                        var indexData = 0;
                        var p = arcList[indexData].arc.shapePoints[0];
                        var dependent = Mathf.Abs(p.z - actor.transform.position.z);
                        if (dependent < damageMaxDistance) {

                            parentActor.onDoAttack(this, actor, (int)config.damageClass);

                            HitList.Add(actor);
                        }
                    }

                }


                // Time advances by the frame delta while each pass waits for the next physics
                // step.
                t += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

            // impactFX is pointed at the target's transform and spawned in ParentTransform mode,
            // which places the copy at that pose and then detaches it.
            if (impactFX) {
                impactFX.parentNode = targetActor.transform;
                impactFX.Spawn(SpawnMode.ParentTransform, parentActor, targetActor);
            }

            // After a short pause the beam is hidden rather than destroyed at once; the endpoint
            // copies go after 0.25 s and the node after 0.5 s.
            yield return new WaitForSeconds(0.15f);

            HideRenderer();
            HideLights();

            // The attacker returns to its origin only if it is still alive.
            if (!parentActor.IsDead()) {
                parentActor.actor.MoveToOrigin();
            }
            for (var i = 0; i < arcList.Count; i++) {
                if (arcList[i].endPointFX)
                    Destroy(arcList[i].endPointFX, 0.25f);
            }
            Destroy(gameObject, 0.50f);
        }
    }
}
