/*
 * Runs an online arena battle that can include defensive seals. OnInitialSetup reads the shared
 * level data, or builds a dummy with a seal level of 0 if none exists. It then gives every enemy
 * in the first battle the first enemy's artefact dictionary. OnGetBattleData looks up the "sello"
 * level in the game config to set sealDamage, and shows the defense HUD when that damage is
 * positive. While sealDamage is positive, each ended turn advances a shared attack bar. Reaching
 * 100 interrupts the turn flow and runs a coroutine that shows the seals and then starts the next
 * turn. The class also sends tutorial landmark analytics and manages an NPC dialogue panel.
 */
using Core;
using Core.Class;
using Core.Class.Heroes;
using Core.Class.Level;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace BattleManager
{
	public class OnlineLevel : BattleEvents
	{
        /// <summary>
        /// Death counters checked against 1 to 4 to pick a tutorial landmark. Counts above 4 send
        /// nothing.
        /// </summary>
        public int enemiesDead = 0;
        public int alliesDead = 0;

		/// <summary>
		/// Recorded by OnOpenNPC and read by OnCloseNPC to decide whether closing the panel starts
		/// the next turn.
		/// </summary>
		bool _start;
        bool _win;
		public GameObject npc;
		public Text npcText;
		public ImageLoader npcImage;

        [Header("DEFENSE INFO")]
        public DefenseHUD defenseHUD;
        public List<OnlineSeal> seals;
        /// <summary>
        /// Starts at -25 in Init. With a defenseSpeed of 25 it goes 0, 25, 50, 75, 100, so the
        /// first attack fires at the fifth turn end. After the reset to -10 it goes 15, 40, 65, 90,
        /// 115, so the next attack also fires at the fifth turn end.
        /// </summary>
        public float defensesAttackBar;
        /// <summary>
        /// Stays 0 unless the artefact lookup succeeds, and 0 disables both the HUD and the attack
        /// bar.
        /// </summary>
        public int sealDamage;
        /// <summary>
        /// Null until OnInitialSetup runs. When taken from the first enemy, the same dictionary
        /// object is then assigned to every other enemy.
        /// </summary>
        Dictionary<string, int> defenseArtefacts;

        public OnlineLevel()
		{

		}

        public override void Awake()
        {
            base.Awake();

            // The HUD and the seals start hidden. The HUD is shown only when sealDamage ends up
            // positive, and the seals are revealed one by one through ShowNow in iStartSealAttack.
            defenseHUD.gameObject.SetActive(false);
            foreach (var seal in seals)
            {
                seal.gameObject.SetActive(false);
            }
        }

        public override void Init()
        {
            base.Init();
            Log("Init", "OnlineLevel");

            defensesAttackBar = -25;
            defenseHUD.SetTurn(defensesAttackBar);
        }

        public override void OnInitialSetup(BattleManager bm)
        {
            // Without shared data, a dummy setup with the online level key is created and stored
            // back, so later readers get the same object. Its seal level of 0 is then looked up
            // like any other level.
            LevelSetup setup = App.GetSharedLevelData();
            if (setup == null)
            {
                setup = new LevelSetup();
                setup.GenerateDummy();
                setup.levelKey = Constants.LEVELKEY_ONLINE;
                App.SetSharedLevelData(setup);

                defenseArtefacts = new Dictionary<string, int>();
                defenseArtefacts["sello"] = 0;
            }
            else
            {
                try
                {
                    // Any exception while reading battles[0], such as an empty or null list, is
                    // caught below and only logs a warning. In that case defenseArtefacts keeps
                    // its previous value.
                    MissionEnemy enemy = Util.TryGetValue<MissionEnemy>(setup.battles[0].enemies, 0);
                    if (enemy != null)
                        defenseArtefacts = enemy.artefacts;

                    // Starts at 1 because index 0 is the source. If no first enemy was found, the
                    // current defenseArtefacts value, possibly null, is assigned.
                    for (int i = 1; i < setup.battles[0].enemies.Count; i++)
                    {
                        setup.battles[0].enemies[i].artefacts = defenseArtefacts;
                    }
                }
                catch (System.Exception)
                {
                    Debug.LogWarning("No enemy Found!");
                }


            }
        }

        public override void OnGetBattleData(BattleManager bm, int battleID, ref BattleData bd)
        {
            int level;
            // Skipped when no dictionary or no "sello" entry exists. Each missing config or level
            // entry also leaves sealDamage unchanged.
            if (defenseArtefacts != null && defenseArtefacts.TryGetValue("sello", out level))
            {
                GameConfig.ArtefactInfo artefact = App.getGameConfigData().getArtefact("sello");
                if (artefact != null)
                {
                    GameConfig.ArtefactInfo.LevelStatus info = artefact.getInfo(level);
                    if (info != null)
                    {
                        sealDamage = info.iBonus;
                        Debug.LogFormat("SEAL LEVEL: {0} DMG: {1}", level, sealDamage);
                        foreach (var seal in seals)
                        {
                            seal.damage = sealDamage;
                        }
                    }
                }
            }

            // sealDamage is only ever assigned inside the lookup above, so a value from an earlier
            // call still keeps the HUD shown.
            if (sealDamage > 0)
            {
                defenseHUD.gameObject.SetActive(true);
            }

            Log("OnGetBattleData", "BattleID = " + battleID);
        }

		public override bool OnBattleFinished(Core.TeamEnum winnerTeam)
        {
            // A heroes win sets ftueVariant to 0 and an enemies win sets it to 1. Any other value
            // leaves it unchanged, but the landmark is sent in every case.
            if (winnerTeam == TeamEnum.heroes)
            {
                Analytics.ftueVariant = 0;
            }
            else if (winnerTeam == TeamEnum.enemies)
            {
                Analytics.ftueVariant = 1;
            }
            Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleEnd);

            //stop seals
            defenseHUD.gameObject.SetActive(false);

            return true;
		}

        public override void OnBeforeAction(string v, GameObject sender)
		{

		}

        public override bool OnEndActorTurn(ActorInstance instance)
        {
            //seal attack?
            if(sealDamage > 0)
            {
                // Runs only while seals are active. The HUD is updated on every step, including
                // the reset below.
                defensesAttackBar += App.getGameConfigData().arena.defenseSpeed;
                defenseHUD.SetTurn(defensesAttackBar);

                if (defensesAttackBar >= 100f)
                {
                    Debug.Log("DEFENSE ATTACK!");
                    defensesAttackBar = -10;
                    defenseHUD.SetTurn(defensesAttackBar);

                    BattleManager bm = BattleManager.getSceneInstance();

                    // Clears the selection and hides the actor markers before the seals act. The
                    // turn flow pauses here: this is the one case that returns false, and the
                    // coroutine starts the next turn itself.
                    bm.getTurnManager().DeselectPickables();
                    bm.getTurnManager().HideActorSelection();

                    StartCoroutine(iStartSealAttack(instance, 0.25f));
                    return false;
                }
            }

            return true;
        }

        IEnumerator iStartSealAttack(ActorInstance instance, float delay)
        {

            if (seals == null)
                yield break;

            // Each seal is shown and followed by a delay. With three seals and a 0.25 s delay, the
            // next turn starts after 0.75 + 1.4 = 2.15 s.
            foreach (OnlineSeal seal in seals)
            {
                seal.ShowNow();
                yield return new WaitForSeconds(delay);
            }

            yield return new WaitForSeconds(1.4f);
            App.PlaySound(AudioCommon.sfx_shw_gp_enemy_boing);

            //turn posterior
            Debug.Log("END TURN SEALS");
            BattleManager bm = BattleManager.getSceneInstance();
            bm.getTurnManager().startNextTurn(0.25f);

            // Called after the next turn has been requested, on the actor whose turn end triggered
            // the attack.
            instance.SetEndTurnAttackBar();
        }

        public override void OnBeginActorTurn(ActorInstance instance)
        {

        }

		public override string OnBeforeOpenPrizes(string prizesJSON)
		{
			return prizesJSON;
		}

        /// <summary>
        /// Allies and enemies send the same landmark names, so ftueVariant is set just beforehand
        /// to tell the two sides apart.
        /// </summary>
        public override void OnAllyDead()
        {
            alliesDead++;
            Analytics.ftueVariant = 0;
            if (alliesDead == 1)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleFirstKill);
            }
            if (alliesDead == 2)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleSecondKill);
            }
            if (alliesDead == 3)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleThirdKill);
            }
            if (alliesDead == 4)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleFourthKill);
            }
        }

        public override void OnEnemyDead()
        {
            enemiesDead++;
            Analytics.ftueVariant = 1;
            if (enemiesDead == 1)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleFirstKill);
            }
            if (enemiesDead == 2)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleSecondKill);
            }
            if (enemiesDead == 3)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleThirdKill);
            }
            if (enemiesDead == 4)
            {
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattleFourthKill);
            }
        }

        public override void OnSkipAnim()
        {
			App.PlayUI(AudioCommon.ui_generic_click);

            BattleManager bm = BattleManager.getSceneInstance();
            // Setting timeOut to 0 ends the cinematic wait. It does nothing when there is no
            // manager or no cinematic loader.
            if (bm && bm.loadCinematic)
            {
                bm.loadCinematic.timeOut = 0;
            }
        }

        public override void OnOpenNPC(bool start, bool win = true)
		{
            _start = start;
            _win = win;
            BattleManager bm = BattleManager.getSceneInstance();
            if (bm == null)
                return;

            LevelSetup level = bm.getLevelSetup();
            if (level != null)
			{
                // Drops the first four characters of rivalID, so the id must be at least four
                // characters long. For a six-character id, the last two characters are kept.
                string rival = level.rivalID.Substring(4);
				if (npcImage != null)
				{
					string image;
					
                    // At the start, the image key is rival + "Win". At the end it is rival + "Win"
                    // after a loss and rival + "Defeat" after a win. The text uses the same
                    // mapping, except that it uses rival + "Start" at the start.
                    if (start)
                        image = rival + "Win";
                    else
                    {
                        if (!win)
						    image = rival + "Win";
					    else
                            image = rival + "Defeat";
                    }

					image += ".png";
					npcImage.SetImageFilename(image, !start);
				}
				if (npcText != null)
				{
					string text;

                    if (start)
                        text = rival + "Start";
                    else
                    {
                        if (!win)
                            text = rival + "Win";
                        else
					        text = rival + "Defeat";
                    }
                    
					// The key is passed to App.T, and each "{name}" in its result is replaced by
					// the network manager's displayName.
					npcText.text = App.T(text).Replace("{name}", App.getNetworkManager().displayName);
				}

                // The end-of-battle panel gets a CanvasGroup that is not interactable and does not
                // block raycasts, so input still reaches the UI behind it.
                if (!start)
                {
                    CanvasGroup g = npc.AddComponent<CanvasGroup>();
                    g.interactable = false;
                    g.blocksRaycasts = false;
                }
				npc.SetActive(true);
			}
		}

		public override void OnCloseNPC()
		{
            App.PlayUI(AudioCommon.ui_generic_click);

            BattleManager bm = BattleManager.getSceneInstance();
            if (bm && npc)
            {
                npc.SetActive(false);

                // Only a panel opened at battle start resumes the turn flow, after 0.15 s. Closing
                // the end-of-battle panel just hides it.
                if (_start)
                {
                    if (bm.getTurnManager())
                        bm.getTurnManager().startNextTurn(0.15f);
                }
            }
        }

        void Log(string ev, string str)
        {
            Debug.Log("<b><color=purple>Online Arena -> " + ev + "</color></b>\n" + str);
        }
	}
}
