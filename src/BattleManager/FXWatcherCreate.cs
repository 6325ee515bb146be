/*
 * Summons minion enemies into the battle's enemy slots on behalf of the caster. Spawn clones the
 * node, attached to the caster or at its position, and runs iProcess on the clone. iProcess waits,
 * shakes the camera, then builds each minion's mission data from the caster's stats and creates it
 * through the scene's BattleManager, one at a time. It can optionally end the caster's turn, then
 * destroys the clone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BattleManager
{

    [
        AddComponentMenu("[ PeltaVex ]/FX Node/FX-WatcherCreate"),
        DisallowMultipleComponent
    ]
    public class FXWatcherCreate : FXNode

    {

        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn;

        [Range(0,20)]
        public float finishTurnDelay = 1.0f;

        [Header("FX Spawner Config"), Range(0,2)]
        public float shakeDuration;
        [Range(0, 5)]
        public float shakeMagnitude = 5.0f;

        public AudioClip spawnSound;
        [Tooltip("Si está marcado, la bala se spawnea atada al nodo padre")]
        public bool attachedToParent = false;

        [Range(1,2)]
        public int spawnCount = 2;
        [Header("Spawn")]
        public float spawnDelayStart = 1.5f;
        public float spawnDelayInstances = 1.0f;

        public string spawnKey = "ghost.red";


        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {

            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXGenericArea {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            GameObject fx;
            // attachedToParent chooses ParentLinked, so the clone follows the caster; otherwise it
            // is only placed at the caster's position.
            if(attachedToParent)
            {
                fx = base.Spawn(SpawnMode.ParentLinked, _parent, _target);
            }
            else
            {
                fx = base.Spawn(SpawnMode.ParentPosition, _parent, _target);
            }

            if (fx == null)
            {
                return null;
            }
            FXWatcherCreate fxNodeRef = fx.GetComponent<FXWatcherCreate>();
            fxNodeRef.StartCoroutine(fxNodeRef.iProcess(_target, _parent, this));

            return fx;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXWatcherCreate originData)
        {

            // With the defaults (1.5 s start, 1.0 s between instances, 2 minions), the minions
            // appear about 2.5 s and 3.5 s after the spawn.
            yield return new WaitForSeconds(spawnDelayStart);


            BattleManager bm = BattleManager.getSceneInstance();
            BattleSpawnNodes battleSpawnNodes = bm.getBattleSpawnNodes();

            // Shake ??
            if (shakeDuration > 0.01f)
            {
                LevelCamera cameraScript = Camera.main.GetComponent<LevelCamera>();
                if (cameraScript)
                {
                    cameraScript.Shake(shakeDuration, shakeMagnitude);
                }
            }

            // Add MINIONS somewhere !!
            for (int i = 0; i < spawnCount; i++)
            {
                yield return new WaitForSeconds(spawnDelayInstances);

                // Slots are filled from 1 upward; with spawnCount 2, slots 1 and 2 are used.
                int slotID = i + 1;
                Transform t = battleSpawnNodes.getEnemySlot(slotID);

                Quaternion q = new Quaternion();
                q.eulerAngles = new Vector3(0, 0, 0); // look front;

                Core.Class.MissionEnemy minion = new Core.Class.MissionEnemy();
                // The key joins spawnKey and the caster's sustance with a dot. The level is half
                // the caster's level plus one, so a level 10 caster summons level 6 minions. The
                // tier is copied from the caster.
                minion.key = spawnKey + "." + this.parentActor.stats.sustance;
                minion.level = 1 + this.parentActor.stats.level / 2;
                minion.tier = this.parentActor.stats.tier;
                minion.evolve = 0;

                ActorInstance newActor =
                    bm.CreateEnemyInstance(null,
                                           "Minion-" + (i + 1),
                                           bm.nodeEnemiesInstances.transform,
                                           t, minion,
                                           bm.nodeCanvas.runtimeHUD.transform,
                                           i, true, true);
                // The minion takes its rotation from the slot node it was placed on.
                newActor.transform.rotation = t.rotation;
                newActor.isMinion = true;

                Core.App.PlayUI(spawnSound);
            }


            // forzar si el efecto retorna el turno al player.
            if (doFinishTurn)
            {
                yield return new WaitForSeconds(finishTurnDelay);

                if (!parentActor.IsDead())
                {
                    parentActor.actor.MoveToOrigin(0);
                }
            }

            Destroy(this.gameObject, config.autoDestroyTimeOut);
        }
    }
}
