/*
 * Spawns an area effect from the attacker and then hits every member of the target's team, one
 * after another and for several rounds. Spawn chooses either a linked or a positional spawn, may
 * recentre the clone on the camera target, and starts iProcess on the clone. iProcess shakes the
 * camera once and waits firstDamageDelay. Each round then attacks each target with an impact
 * effect, a red tint and a per-enemy delay. After the rounds, the coroutine optionally ends the
 * turn and schedules its own destruction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleManager
{
    /// <summary>
    /// Hace utilización de un FX que aparece por parte del player en la plataforma y realiza los efectos
    /// determinados cuando acaba
    /// </summary>
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-GenericArea")]
    [DisallowMultipleComponent]
    public class FXGenericArea : FXNode
    {
        [Header("FX GenericArea Config")]
        [Range(0f, 2f)]
        public float shakeDuration;

        /// <summary>
        /// Centering copies the x of the level camera's target, and with alsoCenteredZ also its z,
        /// onto the spawned clone.
        /// </summary>
        [Tooltip("Si está marcado, centra este nodo siguiendo el valor X del nodo cameraTarget, asi no depende de la posición de la formación del player")]
        public bool centered;
        public bool alsoCenteredZ = false;

        [Tooltip("Si está marcado, la bala se spawnea atada al nodo padre")]
        public bool attachedToParent;

        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn = false;

        [Range(0f, 10f)]
        [Tooltip("Retraso de daño entre enemigo y enemigo")]
        public float enemyDamageDelay;

        public FXNode impactFX;
        public bool impactAtGround;

        [Header("=== Fixes ===")]
        [Tooltip("Las balas atadas no se centraban. Si se activa este valor se centran (1.5.4+)")]
        public bool fixCenterForAttachBullets;

        [Header("Impacts")]
        [Range(1, 5)]
        public int hitsCount = 1;

        [Range(0f, 2f)]
        public float shakeMagnitude = 1f;

        [Range(0f, 20f)]
        public float finishTurnDelay = 1f;

        [Range(0f, 10f)]
        [Tooltip("Retraso antes de iniciar los daños")]
        public float firstDamageDelay = 1f;

        public DamageClass firstDamageClass = DamageClass.light;
        [Range(0f, 10f)]
        [Tooltip("Retraso entre daño y daño del mismo actor")]
        public float hitsDamageDelay = 2f;

        /// <summary>
        /// Without a target, a warning is logged and null is returned. The mode argument is not
        /// used here, since attachedToParent alone picks between ParentLinked and ParentPosition.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXGenericArea {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            GameObject itemNode;
            if( attachedToParent)
            {
                itemNode = base.Spawn(SpawnMode.ParentLinked, _parent, _target);
                if (itemNode == null)
                {
                    return null;
                }

                if ( centered && fixCenterForAttachBullets )
                {
                    BattleManager battleManager = BattleManager.getSceneInstance();
                    Vector3 vNew = Core.MathUtil.NewVector3(itemNode.transform.position);
                    vNew.x = battleManager.nodeCamera.target.position.x;
                    if (alsoCenteredZ)
                        vNew.z = battleManager.nodeCamera.target.position.z;

                    itemNode.transform.position = vNew;
                }
            } else
            {
                itemNode = base.Spawn(SpawnMode.ParentPosition, _parent, _target);
                if (itemNode == null)
                {
                    return null;
                }
                if ( centered )
                {
                    BattleManager battleManager = BattleManager.getSceneInstance();
                    Vector3 vNew = Core.MathUtil.NewVector3(itemNode.transform.position);
                    vNew.x = battleManager.nodeCamera.target.position.x;
                    if (alsoCenteredZ)
                        vNew.z = battleManager.nodeCamera.target.position.z;
                    itemNode.transform.position = vNew;
                }

                
            }
            var fxGenericArea = itemNode.GetComponent<FXGenericArea>();
            fxGenericArea.StartCoroutine(fxGenericArea.iProcess(_target, _parent, this));
            return itemNode;
        }

        /// <summary>
        /// All timing here runs on the clone. For example, with 2 targets, enemyDamageDelay 0.5,
        /// hitsDamageDelay 2 and hitsCount 2, the rounds take 2 × (2 × 0.5 + 2) = 6 seconds after
        /// firstDamageDelay.
        /// </summary>
        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXGenericArea originData)
        {
            // A shake of 0.01 seconds or less is skipped, as is a main camera without a
            // LevelCamera.
            if (shakeDuration > 0.01f)
            {
                LevelCamera levelCamera = Camera.main.GetComponent<LevelCamera>();
                if (levelCamera)
                    levelCamera.Shake(shakeDuration, shakeMagnitude);
            }

            yield return new WaitForSeconds(firstDamageDelay);

            for (int i = 0; i < hitsCount; i++)
            {
                // The team list is fetched again each round, and members are not filtered by
                // IsDead before attacking.
                var targetTeam = _target.GetTeamList(true);
                foreach (var targetActor in targetTeam)
                {
                    // Rounds before the last use firstDamageClass, and the last uses the config
                    // class. With hitsCount 3, rounds 0 and 1 use firstDamageClass and round 2
                    // uses config.damageClass; with hitsCount 1, only the config class is used.
                    DamageClass damageClass = firstDamageClass;
                    if (i == hitsCount - 1)
                        damageClass = config.damageClass;
                    // The round index is passed as the hit index, so the attack handler sees 0, 1,
                    // 2 across rounds.
                    parentActor.onDoAttack(this, targetActor, (int)damageClass, i, config.fatalityFX);

                    if (impactFX)
                    {
                        impactFX.parentNode = targetActor.transform;
                        // impactAtGround places the impact at the actor's root position. Otherwise
                        // it uses the actor's ArrowHitPoint node position and rotation.
                        if (impactAtGround)
                        {
                            var impactFxInstance = impactFX.SpawnAtPoint(targetActor.transform.position);
                            FXNode.FlipFix(_parent, impactFxInstance);
                        }
                        else
                        {
                            var nodeTarget = targetActor.actor.getNode("ArrowHitPoint");
                            var impactFxInstance = impactFX.SpawnAtPoint(nodeTarget.position, nodeTarget.eulerAngles);
                            FXNode.FlipFix(_parent, impactFxInstance);
                        }
                    }
                    // The tint is set after each hit and is not reset here.
                    targetActor.actor.cTint = Color.red * 32;
                    yield return new WaitForSeconds(enemyDamageDelay);
                }
                // This wait also follows the last round, so the turn end and the destroy countdown
                // start only after it.
                yield return new WaitForSeconds(hitsDamageDelay);
            }

            if(doFinishTurn)
            {
                yield return new WaitForSeconds(finishTurnDelay);
                if (!parentActor.IsDead())
                {
                    parentActor.actor.MoveToOrigin();
                }
            }

            // The clone removes itself config.autoDestroyTimeOut seconds after the last step.
            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
