/*
 * Sends one ground-level projectile from the caster toward every actor on the target's team,
 * leaving debris along the way. Each projectile hits when it arrives, then the caster returns to
 * its origin. Spawn starts iSpawnProyectiles on the spawned copy, which starts one
 * iProcessSingleProjectile per actor. All of them share pendingProjectiles: each projectile
 * removes itself when done, and the parent coroutine polls the list until it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
namespace BattleManager {
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-GroundDebris")]
    [DisallowMultipleComponent]
    class FXGroundDebris : FXNode
    {
        [Header("Projectiles")]
        [Range(0,16)]
        public float startDelay;
        [Range(1, 45)]
        public float speed = 1;
        public GameObject template;

        [Header("Debris")]
        [Range(0, 1)]
        public float debrisSpawnRate = 0.5f;
        public GameObject debris;

        [Header("Impact")]
        [Range(0, 4)]
        public float impactSpawnDelay;
        [Range(0, 4)]
        public float impactHitDelay;
        public FXNode impactFX;

        List<GameObject> pendingProjectiles;

        /// <summary>
        /// Template and debris stay inactive in the scene; clones made from an inactive object are
        /// inactive too, which is why every clone is activated explicitly.
        /// </summary>
        public override void Start()
        {
            base.Start();
            if (template)
            {
                template.SetActive(false);
            }
            if (debris)
            {
                debris.SetActive(false);
            }
        }
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            //Forzamos el modo a <ParentPosition>, ya saldra el proj. en otra posicion
            GameObject m = base.Spawn(SpawnMode.ParentPosition, _parent, _target);

            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXGroundDebris {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", name);
                return null;
            }
            if (m == null)
            {
                return null;
            }
            FXGroundDebris p = m.GetComponent<FXGroundDebris>();
            p.StartCoroutine(p.iSpawnProyectiles(_target, _parent, this));
            return m;
        }

        IEnumerator iSpawnProyectiles(ActorInstance _target, ActorInstance _parent, FXGroundDebris originData)
        {
            yield return new WaitForSeconds(startDelay);
            List<ActorInstance> targetList = _target.GetTeamList(true);
            pendingProjectiles = new List<GameObject>();
            for (int i = 0; i < targetList.Count; i++)
            {
                ActorInstance t = targetList[i];
                GameObject proj = Instantiate(template, transform.position, Quaternion.identity);
                proj.name = name + " - aim to " + t.name;
                proj.SetActive(true);
                pendingProjectiles.Add(proj);
                StartCoroutine(iProcessSingleProjectile(proj, t));
            }
            // Polls every 0.25 seconds until each projectile coroutine has removed its entry, so
            // the caster only returns after the last hit.
            while (pendingProjectiles.Count > 0)
            {
                yield return new WaitForSeconds(0.25f);
            }

            yield return new WaitForSeconds(1);
            if (!parentActor.IsDead())
            {
                parentActor.actor.MoveToOrigin(0);
            }
            Destroy(gameObject, 0.5f);
        }

        IEnumerator iProcessSingleProjectile(GameObject prj, ActorInstance _target)
        {
            Transform targetPoint = _target.actor.getNode(null);
            Transform meTransform = prj.transform;
            // Lifting the projectile to the target point's height and aiming it there makes the
            // forward translation travel level, straight at the target.
            meTransform.position = new Vector3(meTransform.position.x, targetPoint.position.y, meTransform.position.z);
            prj.transform.LookAt(targetPoint.position);
            float t = 0;
            // tDebris starts at the full rate, so the first frame already spawns debris.
            float tDebris = debrisSpawnRate;
            float d0 = 999999.9f; //Guardamos la última distancia
            bool isMoving = true;
            while (isMoving)
            {
                // Half the frame time is used twice per frame, so t still follows real time.
                // Example: speed 10 and a 0.02 s frame give two 0.1 unit steps.
                float deltaTime = Time.deltaTime * 0.5f;
                //doble pasada...
                for (int i = 0; i < 2; i++)
                {
                    t += deltaTime;
                    Vector3 diff = meTransform.position - targetPoint.position;
                    diff.y = 0;
                    // Squared horizontal distance, measured before this step's move; 2 means about
                    // 1.41 units.
                    float magnitude = diff.sqrMagnitude;
                    meTransform.Translate(0, 0, deltaTime * speed, Space.Self);

                    if (d0 > magnitude)
                    {
                        d0 = magnitude;
                    }

                    // d0 holds the smallest distance so far, so a larger one means the projectile
                    // has passed the target and is snapped onto it.
                    if (magnitude > d0)
                    {
                        meTransform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }
                    else if (magnitude < 2f || t > 3f)
                    {
                        meTransform.position = targetPoint.position;
                        isMoving = false;
                        break;
                    }
                }
                // tDebris grows by half the frame time once per frame, so with a rate of 0.5
                // debris appears about every second. One piece can still spawn on the arrival
                // frame, since the break comes after this check.
                tDebris += deltaTime;
                if (debrisSpawnRate > 0.01f && tDebris > debrisSpawnRate && debris != null)
                {
                    tDebris = 0;
                    GameObject roll = Instantiate(debris, meTransform.position, Quaternion.identity);
                    roll.name = "Debris from " + meTransform.name;
                    roll.SetActive(true);
                }

                if (!isMoving)
                {
                    break;
                }
                yield return null;
            }
            //Impacto
            if (impactSpawnDelay > 0.01f)
            {
                yield return new WaitForSeconds(impactSpawnDelay);
            }
            if (impactFX)
            {
                impactFX.parentNode = targetActor.transform;
                impactFX.SpawnAtPoint(targetPoint.position, targetPoint.eulerAngles);
            }
            if (impactHitDelay > 0.01f)
            {
                yield return new WaitForSeconds(impactHitDelay);
            }
            // Damage is dealt per projectile. The entry is removed after a further 0.125 s, which
            // lets the waiting parent coroutine continue.
            parentActor.onDoAttack(this, _target, (int)config.damageClass, 0, config.fatalityFX);
            yield return new WaitForSeconds(0.125f);
            pendingProjectiles.Remove(prj);
            Destroy(prj, 1);
        }
    }
}
