/*
 * Runs the Atlantis battle level as a BattleEvents handler. It chains waves, showing progress
 * between them, and keeps a defense attack bar that grows after each actor turn. When the bar
 * reaches 100, it holds the normal turn flow, plays the Zetto animation and effects, and starts a
 * coroutine. The coroutine gives every living member of one randomly chosen team a random effect,
 * then starts the next turn itself. Enemy spawns get a help effect, and a dummy shared level setup
 * is created when none exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UnityEngine;
using UI;

namespace BattleManager
{
    public class AtlantisLevel : BattleEvents {

        /// <summary>
        /// Effect prefab cloned at each non-hero actor as it spawns; when null, spawns show
        /// nothing.
        /// </summary>
        public GameObject spawnHelpFX;
        /// <summary>
        /// Defense charge shown on defenseHUD; reaching 100 casts the spell, after which it
        /// restarts at -10.
        /// </summary>
        public float defensesAttackBar = 0;

        [Header("DEFENSE INFO")]
        public DefenseHUD defenseHUD;

        public Animator zettoAnim;
        public GameObject zettoMagicFX;
        /// <summary>
        /// Template for the per-target spell effect; kept inactive and cloned onto each affected
        /// actor.
        /// </summary>
        public GameObject zettoHeroesMagicFX;
        /// <summary>
        /// Seconds, on the scaled clock, between spawning the target effects and applying the
        /// effects to the actors.
        /// </summary>
        public float zettoMagicTime = 1.4f;
        

        public override void Awake()
        {
            // Hides the template before base setup, so only the clones made in iStartMagicSpell
            // are ever visible.
            zettoHeroesMagicFX.gameObject.SetActive(false);
            base.Awake();
        }

        public override void Init()
        {
            base.Init();
            
            // Starting at 99 means any atlantisDefenseSpeed of at least 1 fires the spell on the
            // first end of turn; for example, speed 5 gives 104.
            defensesAttackBar = 99;
            defenseHUD.SetTurn(defensesAttackBar);

            Log("Init", "AtlantisLevel");
        }

        public  override void OnInitialSetup(BattleManager bm)
        {
            bm.nodeCanvas.ShowProgressIncludeLastOne(true, 1, 55);

            // Data for Penalties
            Core.Class.Level.LevelSetup globalData = App.GetSharedLevelData();
            // With no shared level data, a dummy setup tagged with the Atlantis key is generated
            // and stored, so later reads of the shared data find one.
            if (globalData == null)
            {
                globalData = new Core.Class.Level.LevelSetup();
                globalData.GenerateDummy();
                globalData.levelKey = Constants.LEVELKEY_ATLANTIS;
                App.SetSharedLevelData(globalData);
            }
            else
            {
                // The lookup only probes that the first battle has a first enemy; if it throws, a
                // warning is logged and setup carries on.
                try
                {
                    Core.Class.MissionEnemy mEnemy = Util.TryGetValue(globalData.battles[0].enemies, 0);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("No enemy Found!");
                }
                
            }
        }

		public override void OnGetBattleData(BattleManager bm, int battleID, ref Core.Class.Level.BattleData bd)
		{
		    Log("OnGetBattleData", "BattleID = " + battleID);
            // Shows the defense HUD each time a battle's data is fetched; OnBattleFinished hides
            // it again on a loss or after the final battle.
            defenseHUD.gameObject.SetActive(true);
            
		}
		
		public override bool OnBattleFinished(TeamEnum winnerTeam)
		{
			BattleManager bm = BattleManager.getSceneInstance();
			// curBattleID is one past the current ID, and isfinal is judged on it, while iNextWave
			// is given one more. Trace: GetBattleID 0 gives curBattleID 1, and if that is not
			// final the progress shows 2 of battles.
			int curBattleID = bm.GetBattleID() + 1;
			int battles = bm.GetBattleSpawnsCount();
			bool isfinal = bm.isFinalBattleID(curBattleID);
            Debug.Log("FINISHED BATTLE-ID:" + isfinal);
			// An enemy win ends the level at once, whatever the wave.
			if (winnerTeam == TeamEnum.enemies)
			{
                defenseHUD.gameObject.SetActive(false);
                return true;
            }
            if(!isfinal)
            {
                // Returning false keeps the level running; the coroutine starts the next battle
                // after the progress display.
                StartCoroutine(iNextWave(curBattleID + 1, battles));
                return false;
            }
            else
            {
                defenseHUD.gameObject.SetActive(false);
                return true;
            }

        }

       

        IEnumerator iNextWave(int nextBattleID, int maxBattleID)
        {
            Debug.Log("SHOW NEXT BATTLE = " + nextBattleID + " / "+ maxBattleID);
            BattleManager bm = BattleManager.getSceneInstance();
            bm.nodeCanvas.ShowProgressIncludeLastOne(true, nextBattleID, maxBattleID);
            // A realtime wait, so the delay runs even when Time.timeScale is 0 or changed.
            yield return new WaitForSecondsRealtime(1.5f);
            
            // Guards against the BattleManager having been destroyed during the wait.
            if (bm)
            {
                bm.StartBattle();
            }
        }

        public override void OnBeforeAction(string v, GameObject sender)
		{ }

		public override bool OnEndActorTurn(ActorInstance instance)
        {
            // The charge added per actor turn comes from game config. Example: at speed 10 from
            // the reset value of -10, it takes 11 turns to reach 100 again.
            defensesAttackBar += App.getGameConfigData().gameData.atlantisDefenseSpeed;
             
            defenseHUD.SetTurn(defensesAttackBar);

            if (defensesAttackBar >= 100)
            {
                // The animator and magic effect are optional; each is skipped when unassigned.
                if (zettoAnim)
                {
                    zettoAnim.SetTrigger("skill0");
                }

                if (zettoMagicFX)
                {
                    GameObject t = GameObject.Instantiate(zettoMagicFX);
                    // Parented under the template's parent with worldPositionStays false, so the
                    // clone takes the template's local layout.
                    t.transform.SetParent(zettoMagicFX.transform.parent, false);
                    t.SetActive(true);
                }


                // Resets below zero rather than to 0, so the next charge needs one more increment
                // at speed 10, as traced above.
                defensesAttackBar = -10;
                defenseHUD.SetTurn(defensesAttackBar);
                
                BattleManager bm = BattleManager.getSceneInstance();
                // Clears the selection UI so nothing stays selectable while the spell plays.
                bm.getTurnManager().DeselectPickables(null);
                bm.getTurnManager().HideActorSelection();
                
                StartCoroutine(iStartMagicSpell(instance));
                // False hands turn advancement to iStartMagicSpell, which calls startNextTurn when
                // it is done.
                return false;
            }

            return true;
		}

        IEnumerator iStartMagicSpell(ActorInstance instance)
        {
            yield return new WaitForSeconds(0.5f);

            BattleManager bm = BattleManager.getSceneInstance();

            // An even 50/50 pick of the team the spell hits, possibly overridden below.
            RandomSelect<TeamEnum> teams = new RandomSelect<TeamEnum>();
            teams.Add(50, TeamEnum.heroes);
            teams.Add(50, TeamEnum.enemies);

            TeamEnum team = teams.DoSelect();

            // Counts enemies whose status is 1. The count is only taken when the status list has
            // more than one entry, and any exception leaves it at 0.
            int eCount = 0;
            try
            {
                List<int> eStatus = bm.getTeamInstancesStatus(TeamEnum.enemies);
                if (eStatus != null && eStatus.Count > 1)
                {
                    foreach (int status in eStatus)
                    {
                        if (status == 1)
                        {
                            eCount++;
                        }
                    }
                }
                
                Debug.Log("E-Count:" + eCount);
            }
            catch(Exception ex)
            {
            }
            // With fewer than two counted enemies the heroes are always targeted, so a lone
            // surviving enemy never gets buffed.
            if (eCount < 2)
            {
                Debug.Log("FORCE ATTACK ALLIES");
                team = TeamEnum.heroes;
            }

            // Heroes
            RandomSelect<HeroEffectID> heroesTeamEFX = new RandomSelect<HeroEffectID>();
            // Nerf pool for heroes, with every entry weighted equally at 100.
            heroesTeamEFX.Add(100, HeroEffectID.nerf_attack);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_autodamage);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_buffs);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_defense);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_speed);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_unrecoverable);
            heroesTeamEFX.Add(100, HeroEffectID.nerf_weakened);

            ActorEffect heroesEFX = new ActorEffect(heroesTeamEFX.DoSelect(), 2);

            // Buff pool for enemies, with every entry weighted equally.
            RandomSelect<HeroEffectID> enemyTeamEFX = new RandomSelect<HeroEffectID>();
            enemyTeamEFX.Add(100, HeroEffectID.buff_attack);
            enemyTeamEFX.Add(100, HeroEffectID.buff_defense);
            enemyTeamEFX.Add(100, HeroEffectID.buff_immunity);
            enemyTeamEFX.Add(100, HeroEffectID.buff_regeneration);
            enemyTeamEFX.Add(100, HeroEffectID.buff_speed);

            ActorEffect enemyEFX = new ActorEffect(enemyTeamEFX.DoSelect(), 2);

            // Spawn NERF fx
            foreach (ActorInstance spawn in bm.getActiveInstances(true))
            {
                // The first pass only spawns the visual effect on each living actor of the chosen
                // team.
                if (spawn.IsDead())
                {
                    continue;
                }

                if (spawn.teamID != team)
                {
                    continue;
                }

                GameObject fx = GameObject.Instantiate(zettoHeroesMagicFX);
                fx.transform.position = spawn.transform.position;
                fx.SetActive(true);
            }

            yield return new WaitForSeconds(zettoMagicTime);

            // APPLY THE FREAKING MAGIC :)
            foreach (ActorInstance spawn in bm.getActiveInstances(true))
            {
                // The second pass, after zettoMagicTime, draws a fresh effect per actor from that
                // team's pool, so members can receive different effects, each built with 1 as its
                // second argument.
                if (spawn.IsDead())
                {
                    continue;
                }

                if (spawn.teamID != team)
                {
                    continue;
                }

                if (team == TeamEnum.enemies)
                {
                    spawn.AddEffect(new ActorEffect(enemyTeamEFX.DoSelect(), 1));
                }

                if (team == TeamEnum.heroes)
                {
                    spawn.AddEffect(new ActorEffect(heroesTeamEFX.DoSelect(), 1));
                }
            }

            // Resumes the turn flow that OnEndActorTurn held by returning false, then sets the
            // end-turn attack bar of the actor whose turn triggered the spell.
            bm.getTurnManager().startNextTurn(0.25f);
            instance.SetEndTurnAttackBar();
        }

        public override void OnBeginActorTurn(ActorInstance instance)
        {
        }
		
        public override void OnBeforeActorSpawn(ref ActorInstance instance)
        {
            BattleManager bm = BattleManager.getSceneInstance();
            if (!bm)
            {
                return;
            }

            
            // Hero spawns get no help effect; only the other team's spawns do.
            if(instance.teamID == TeamEnum.heroes)
            {
                return;
            }

            if (spawnHelpFX == null)
            {
                return;
            }
            GameObject fx = GameObject.Instantiate(spawnHelpFX);
            fx.transform.position = instance.transform.position;
            fx.SetActive(true);
        }


        #region  UTIL

        /// <summary>
        /// Logs with rich-text tags so the entries stand out in the Unity console.
        /// </summary>
        void Log(string ev, string str)
        {
            Debug.Log("<b><color=yellow>Atlantis -> " + ev + "</color></b>\n" + str);
        }

        #endregion
    }

}
