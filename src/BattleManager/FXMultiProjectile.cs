/*
 * Fires one projectile at each member of the target's team list from the node's position. Spawn
 * clones at the parent node's position and runs iSpawnProyectiles on the clone, which starts one
 * iProcessSingleProjectile per projectile and tracks them in pendingProjectiles. Each projectile
 * flies level toward its actor's ArrowHitPoint, drops debris, spawns impactFX, deals damage and
 * then removes itself from the list. Once the list is empty the coroutine waits finishDelay,
 * returns the attacker to its origin and destroys the clone.
 */
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleManager {

    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-MultiProjectile")]
    [DisallowMultipleComponent]
    internal class FXMultiProjectile : FXNode {

        [Range(0f, 1f)]
        public float debrisSpawnRate = 0.5f;

        [Range(0.1f, 2f)]
        public float speedScale = 1;

        [Header("Projectiles")]

        [Range(0f, 16f)]
        public float startDelay;

        public GameObject template;

        [Header("Debris")]
        public GameObject debris;

        [Header("Impact")]

        [Range(0f, 4f)]
        public float impactSpawnDelay;

        [Range(0f, 4f)]
        public float impactHitDelay;

        public FXNode impactFX;


        [Header("End Turn")]

        [Tooltip("Tiempo de espera desde el ultimo impacto hasta que termina el turno")]
        [Range(0f, 4f)]
        public float finishDelay;

        /// <summary>
        /// template and debris are inactive prototypes; each copy is activated as it is
        /// instantiated.
        /// </summary>
        public override void Start() {
            base.Start();

            if (template) {
                template.SetActive(false);
            }

            if (debris) {
                debris.SetActive(false);
            }
        }

        /// <summary>
        /// The mode argument is not used; the clone always spawns in ParentPosition mode.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target) {
            var result = base.Spawn(SpawnMode.ParentPosition, _parent, _target);
            if (_target == null) {
                Debug.LogWarningFormat("<b>Spawn FXMultiProjectile {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", name);
                return null;
            }

            if (result == null) {
                return null;
            }
            var self = result.GetComponent<FXMultiProjectile>();
            self.StartCoroutine(self.iSpawnProyectiles(_target, _parent, this));
            return result;
        }

        private List<GameObject> pendingProjectiles;

        private IEnumerator iSpawnProyectiles(ActorInstance _target, ActorInstance _parent, FXMultiProjectile originData) {
            yield return new WaitForSeconds(startDelay);

            var teamTarget = _target.GetTeamList();

            pendingProjectiles = new List<GameObject>();
            // Every entry in the team list gets its own projectile and its own coroutine.
            for (var i = 0; i < teamTarget.Count; i++) {
                var actor = teamTarget[i];
                var prj = Instantiate<GameObject>(template, transform.position, Quaternion.identity);
                prj.name = name + " - aim to " + actor.name;
                prj.SetActive(true);
                pendingProjectiles.Add(prj);

                StartCoroutine(iProcessSingleProjectile(prj,actor,_parent));
            }

            // Polls every 0.125 s until each projectile coroutine has removed its entry.
            while(pendingProjectiles.Count > 0) {
                yield return new WaitForSeconds(0.125f);
            }

            yield return new WaitForSeconds(finishDelay + 0.01f);

            if (!parentActor.IsDead()) {
                parentActor.actor.MoveToOrigin();
            }
            Destroy(gameObject, 0.5f);
        }

        /// <summary>
        /// Moves one projectile to its target, then handles the impact and damage for that target.
        /// </summary>
        private IEnumerator iProcessSingleProjectile(GameObject prj, ActorInstance _target, ActorInstance _parent) {
            var targetPoint = _target.actor.getNode("ArrowHitPoint");
            
            var meTransform = prj.transform;
            var targetP0 = targetPoint.position;
            var transformP0 = meTransform.position;
            // Moves the target's hit point to the projectile's height so the flight stays level;
            // this changes the actual node's position.
            targetPoint.position = new Vector3(targetP0.x, transformP0.y, targetP0.z);
            meTransform.position = new Vector3(transformP0.x, transformP0.y, transformP0.z);
            prj.transform.LookAt(targetPoint.position);

            float t = 0, tDebris = debrisSpawnRate;
            float d0 = 999999.9f;
            bool isMoving = true;
            // Each frame runs two sub-steps of 45 * deltaTime * speedScale along the projectile's
            // forward axis, about 90 units per second at speedScale 1. Distance is horizontal and
            // is measured before each step.
            while (isMoving) {
                var deltaTime = Time.deltaTime;
                for (var n = 0; n < 2; n++) {
                    t += deltaTime;
                    var distance = meTransform.position - targetPoint.position;
                    distance.y = 0; // desprecio Y
                    var sqrRemain = distance.sqrMagnitude;



                    meTransform.Translate(0, 0, 45 * deltaTime * speedScale, Space.Self);

                    // d0 keeps the smallest squared distance seen so far; once the distance grows
                    // again the projectile has passed the target and snaps onto it.
                    if (d0 > sqrRemain) {
                        d0 = sqrRemain;
                    }

                    if (sqrRemain > d0) {
                        meTransform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }

                    // It also lands when within about 1.41 units (squared distance under 2) or
                    // when t exceeds 3; t gains deltaTime twice per frame, so that limit is
                    // reached after about 1.5 s.
                    if (sqrRemain < 2f || t > 3f) {
                        meTransform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }
                }

                tDebris += deltaTime;
                // tDebris starts at debrisSpawnRate, so the first frame drops debris; a rate of
                // 0.01 or less turns debris off.
                if (debrisSpawnRate > 0.01f && tDebris > debrisSpawnRate && debris != null) {
                    tDebris = 0;
                    var result = Instantiate<GameObject>(debris, meTransform.position, Quaternion.identity);
                    result.name = "Debris from " + meTransform.name;
                    result.SetActive(true);
                }

                if (!isMoving) break;
                yield return null;
            }

            // Delays of 0.01 s or less are skipped without yielding.
            if(impactSpawnDelay > 0.01f) {
                yield return new WaitForSeconds(impactSpawnDelay);
            }

            if (impactFX) {
                impactFX.parentNode = _target.transform;
                impactFX.SpawnAtPoint(targetPoint.position, targetPoint.eulerAngles);
            }

            if (impactHitDelay > 0.01f) {
                yield return new WaitForSeconds(impactHitDelay);
            }

            // Damage is dealt after the impact effect and hit delay, passing the fatality effect
            // from config.
            parentActor.onDoAttack(this,_target, (int)config.damageClass, 0, config.fatalityFX);
            yield return new WaitForSeconds(0.125f);

            // Removing the entry is what lets the waiting loop in iSpawnProyectiles finish.
            prj.gameObject.SetActive(false);
            pendingProjectiles.Remove(prj);
            Destroy(prj, 1.0f);
        }
    }
}
