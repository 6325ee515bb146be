/*
 * Runs a battle level built around an actor whose class key starts with "cosmus". It trims the
 * battle data to the first enemy. At the start of each of that actor's turns, it counts the teams,
 * and when the second team count is below two it starts a coroutine that spawns two minions into
 * enemy slots 1 and 2. spawnDelay is the only state carried between turns: each such turn moves it
 * toward spawning, and a turn with at least two on that team sets it back. Each minion's key comes
 * from the parent's sustance, and its level is derived from the parent's level.
 */
using Core;
using Core.Class;
using Core.Class.Level;
using Core.Class.Heroes;
using Core.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleManager;

namespace BattleManager
{

	public class CosmusLevel : BattleEvents
	{
        public AudioClip spawnSound;

        /// <summary>
        /// Turn counter that gates spawning. From 0, the first short-handed turn takes it to -1 and
        /// spawns at once. After a reset to 1, it takes two short-handed turns (1 → 0 → -1) before
        /// minions spawn again.
        /// </summary>
        public int spawnDelay;
		
		public CosmusLevel()
		{
		}

        public override void Init()
        {
            // Set before base.Init runs, so each initialisation starts with the first short-handed
            // turn able to spawn immediately.
            spawnDelay = 0;
            Runner.SetDebugInfo("Cosmus Level");
            base.Init();
            Log("Start", "Cosmus Level");
        }

        public override bool GetHeroDebugMode()
        {
            return true;
        }

        public override void OnInitialSetup(BattleManager bm)
        {
            
        }

        public override void OnGetBattleData(BattleManager bm, int battleID, ref Core.Class.Level.BattleData bd)
        {
            // Keeps only index 0, so the list must hold at least one entry. With 3 enemies, last
            // is 3 and indices 1 and 2 are removed.
            int last = bd.enemies.Count;
            bd.enemies.RemoveRange(1, last - 1);
        }

        public override void OnAfterActorSpawn(ref ActorInstance instance)
        {

        }

        public override void OnBeginActorTurn(ActorInstance instance)
        {
            //comportamiento generico
            if (instance.IsDead())
                return;
            
            // Only actors whose class key starts with "cosmus" drive the spawn logic. Dead actors
            // were already skipped above.
            if (instance.heroClassKey.StartsWith("cosmus"))
            {
                instance.delayNextTurn = -0.25f;

                Log("OnEndActorTurn", "Cosmus");
                BattleManager bm = BattleManager.getSceneInstance();
                int team1, team2;
                var instances = bm.getActiveInstances(true);
                bm.getTurnManager().countTeams(instances, out team1, out team2);
                // team2 is the second count returned by countTeams over the active instances.
                if (team2 < 2)
                {
                    spawnDelay--;
                    if (spawnDelay < 0)
                    {
                        // spawnDelay stays negative after this, so a later short-handed turn
                        // starts another coroutine. That coroutine re-checks the team size before
                        // it spawns anything.
                        StartCoroutine(iSpawnMinions(instance));
                    }
                }
                else
                {
                    spawnDelay = 1;
                }
            }
        }

        public override bool OnBattleFinished(TeamEnum winnerTeam)
        {
            return true;
        }

        public override bool IsInstanceValidForTurn(ActorInstance instance)
        {
            return true;
        }

        private void Log(string ev, string str)
        {
            UnityEngine.Debug.Log("<b><color=darkblue>COSMUS LEVEL -> " + ev + "</color></b>\n" + str);
        }



        /* CORE FUNCTIONALITY
		 * 
		 * 
		 */
        IEnumerator iSpawnMinions(ActorInstance parentActor)
        {
            BattleManager bm = BattleManager.getSceneInstance();
            BattleSpawnNodes nodes = bm.getBattleSpawnNodes();
            List<ActorInstance> instances = bm.getActiveInstances(true);

            int team1, team2;
            bm.getTurnManager().countTeams(instances, out team1, out team2);
            // Re-checks the count when the coroutine starts, so nothing spawns if the team already
            // has more than one member.
            if (team2 > 1)
                yield break;

            //create Spawn
            for (int i = 0; i < 2; i++)
            {
                // Waits 0.5 s before each spawn, so the two minions appear at least one second
                // apart from the call.
                yield return new WaitForSeconds(0.5f);
                // Slots 1 and 2 receive instances named "Enemy-1" and "Enemy-2". CosmusEvents
                // looks these names up to target its eat skills.
                int slotID = i + 1;
                Transform t = nodes.getEnemySlot(slotID);
                Quaternion q = new Quaternion();
                q.eulerAngles = new Vector3(0, 0, 0);

                MissionEnemy minion = new MissionEnemy();
                minion.key = "robot." + parentActor.stats.sustance;
                // A parent at level 20 gives level 15. A parent at level 10 gives 5, which the
                // check below raises to 7.
                minion.level = (parentActor.stats.level - 5);
                if (minion.level < 7)
                    minion.level = 7;

                minion.tier = parentActor.stats.tier;
                minion.evolve = 0;

                var spawnExtra = t.GetComponent<SpawnExtra>();
                ActorInstance newEnemy = bm.CreateEnemyInstance(
                    spawnExtra,
                    "Enemy-" + (i + 1),
                    bm.nodeEnemiesInstances.transform,
                    t,
                    minion,
                    bm.nodeCanvas.runtimeHUD.transform,
                    i);

                newEnemy.transform.rotation = t.rotation;
                newEnemy.isMinion = true;
                // spawnSound is optional; with no clip assigned, the minions spawn silently.
                if (spawnSound)
                    App.PlayUI(spawnSound, 0, false);
            }
        }

    }
}
