/*
 * Runs one battle scene from setup to result. Start reads the shared LevelSetup, picks the battle
 * group, builds one BattleSpawnNodes per "Battle-" node and starts InitialSetup. InitialSetup
 * precaches resources, creates the heroes and plays the load cinematic before
 * SetCutSceneMode(true) walks the heroes to the first wave. Each StartBattle advances mBattleID
 * and runs SpawnEnemies, which hands control to the TurnManager or a story. A wave ends in
 * OnBattleFinished, which leads to the next wave, a resurrection offer or a "claimLevelReward"
 * request; its network response sets mRewardClaimed so the win and loss coroutines can finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Class;
using Assets.Core.Class.SaveGame;
using Core;
using Core.Class;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using Core.Class.Level;
using BattleManager.UI;
using Core.Class.Chapters;
using Assets.Core.Class.Tower;
using static Assets.Core.Class.Tower.Tower;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Core.Network;
using Core.Helpers;

namespace BattleManager
{
	public class BattleManager : Runner
	{
		/// <summary>
		/// Index of the current wave in mBattleSpawns. Start sets it to -1, and StartBattle
		/// increments it before use, so the first wave is 0.
		/// </summary>
		private int mBattleID;
		/// <summary>
		/// Holds one entry per "Battle-" node under the selected battle group, in the order
		/// Util.findGameObjects returns them. Its length is the number of waves in the level.
		/// </summary>
		private BattleSpawnNodes[] mBattleSpawns = null;
		private LevelSetup mLevelSetup;
		/// <summary>
		/// Added as a component at runtime in Start rather than assigned in the editor.
		/// </summary>
		private TurnManager turnManager = null;
		private GameObject mActorSelection = null;
		/// <summary>
		/// Gates StartBattle and Update input handling. It is IDLE between waves, INBATTLE while a
		/// wave is being fought and FINISHING after OnLevelFinished.
		/// </summary>
		private LevelStatus mStatus;
		/// <summary>
		/// Written only through SetAutoPlay, which forces it to false below player level 3.
		/// </summary>
		private bool mAutoPlay;
		/// <summary>
		/// The first active and enabled BattleEvents component found on this GameObject at Start,
		/// or null. Every hook below checks it before forwarding, so a scene without one runs with
		/// default behaviour.
		/// </summary>
		private BattleEvents mBattleEvents = null;
		/// <summary>
		/// Set to true in OnNetworkResponse when "claimLevelReward" answers without an error.
		/// iWinBattle and iSendLostBattle poll it every frame before they continue.
		/// </summary>
		private bool mRewardClaimed;

		[HideInInspector]
		public ServerRewards mLevelRewards;
		internal int mDroppedGems;
		internal int mDroppedEnergy;
		/// <summary>
		/// Incremented in Update each time a battle button with an attack other than
		/// AttackEnum.None is applied to a clicked target.
		/// </summary>
		internal int mNumSkillsUsed;

		/// <summary>
		/// Incremented on each successful "continueGame" response and reported to analytics when
		/// the mission ends.
		/// </summary>
		public int continues = 0;
		/// <summary>
		/// StartBattle sets this to true. The first enemy removal of a wave clears it, so the kill
		/// analytics event is sent once per wave.
		/// </summary>
		public bool waveFirstKill = false;
		public GameObject skipButton;

		[Header("Nodos de batallas")]
		public string wantedBattleGroup;
		public List<Transform> nodeBattleGroups;

		[Header("Nodos de canvas / cámara")]
		public LevelCanvas nodeCanvas;

		public LevelCamera nodeCamera;


		[Header("Nodos de instancias")]
		public GameObject nodeHeroesInstances;
		public GameObject nodeEnemiesInstances;
		public CacheManager nodeCacheManager;
		public ChestScript nodeChest;

		[Header("Cinematicas")]
		[Tooltip("Cinematica que aparece despues de derrotar al boss y antes de caer el cofre")]
		public Cinematic endLevelCinematic;

		[Header("Activaciones")]
		public Cinematic loadCinematic;

		[Header("Runtime - Debug")]
		public bool bSendMissionEvents;
		/// <summary>
		/// Indexed by each actor's index. A slot holds null for an actor that failed to spawn or
		/// was removed, so every loop over this list checks for null.
		/// </summary>
		public List<ActorInstance> iHeroes;
		/// <summary>
		/// Holds one entry per created enemy in slot order; null entries keep positions aligned
		/// with enemy indexes.
		/// </summary>
		public List<ActorInstance> iEnemies;

		[Range(0.1f, 5f)]
		public float dropChestDelay = 0.1f;

		[Range(0.01f, 15f)]
		[Tooltip("Tiempo de espera desde que se termina una cinematica cualquiera a poder continuar la batalla")]
		public float cinematicDelay = 0.5f;

		public BattleLog battleLog;

		/// <summary>
		/// Creates the battle log before base.Awake runs. It also hides both cinematics, so they
		/// appear only when InitialSetup or iWinBattle activates them.
		/// </summary>
		public override void Awake()
		{
			battleLog = new BattleLog();
			base.Awake();

			bSendMissionEvents = true;

			if(endLevelCinematic)
				endLevelCinematic.gameObject.SetActive(false);

			if(loadCinematic)
				loadCinematic.gameObject.SetActive(false);
		}


		public int GetBattleID ()
		{
			return mBattleID;
		}


		public override void Start()
		{
			VResources.TryDeepGC();

			// Music is held aside while base.Start runs and restored only after StartCheck passes.
			AudioClip m = music; // Avoid message from base.Start() about music process.
			music = null;

			// When StartCheck fails, the rest of the scene setup is skipped entirely.
			if (!StartCheck())
				return;

			if(App.getNetworkManager())
				App.getNetworkManager().clearQueryCacheRankings();

			music = m;

			// Fading stays disabled until InitialSetup has created the heroes and loaded the
			// caches.
			disableFading = true;
			mBattleID = -1;
			continues = 0;
			mStatus = LevelStatus.IDLE;
			// Only the first active BattleEvents is kept; any others on the same object are
			// ignored.
			BattleEvents[] components = GetComponents<BattleEvents>();
			foreach (BattleEvents item in components)
			{
				if (item.isActiveAndEnabled)
				{
					mBattleEvents = item;
					break;
				}
			}
			mDroppedGems = 0;
			mDroppedEnergy = 0;
			mNumSkillsUsed = 0;

			// A missing node is only logged; setup continues after the log.
			if(!nodeCanvas || !nodeHeroesInstances || !nodeEnemiesInstances || !nodeChest || !nodeCamera)
			{
				Debug.LogError ("<b>BattleManager</b>\nLos nodos no se han configurado en el editor.\n");
			}

			GameObject go;
			// Each object found here and below is added to the base Runner's hideOnOverlays list.
			go = GameObject.Find("Instances");
			if(go != null)
			{
				hideOnOverlays.Add(go);
			}

			go = GameObject.Find("Level");
			if(go != null)
			{
				hideOnOverlays.Add(go);
			}

			go = nodeCanvas.transform.Find("2D Canvas").gameObject;
			if(go != null)
			{
				hideOnOverlays.Add(go);
			}

			go = nodeCanvas.transform.Find("FX Canvas").gameObject;
			if(go != null)
			{
				hideOnOverlays.Add(go);
			}

			nodeChest.levelCamera = nodeCamera;
			// Without shared level data, a generated dummy setup is used so the scene can still
			// run. Otherwise the setup chooses the battle group.
			mLevelSetup = App.GetSharedLevelData();

			if(mLevelSetup == null)
			{
				Debug.LogWarning ("<b><color=purple>HACK LevelSetup</color></b>\nGenerado nivel de prueba");

				mLevelSetup = new LevelSetup();
				mLevelSetup.GenerateDummy();
			}
			else
			{
				wantedBattleGroup = mLevelSetup.battleGroup;
				Debug.LogWarning("<b><color=blue>LevelSetup</color></b>\nUsando grupo de batalla:" + wantedBattleGroup );
			}

			// The selection object is renamed and handed to the TurnManager below.
			mActorSelection = Instantiate(Resources.Load("UI/ActorSelection/ActorSelection")) as GameObject;
			if(mActorSelection == null)
			{
				Debug.LogError ("<b>BattleManager</b>\nNo puedo instanciar el objeto <b>'ActorSelection'</b>.\n");
			}
			mActorSelection.name = "ActorSelection";


			// The TurnManager must exist before InitialSetup and SetCutSceneMode run, because both
			// call into it.
			turnManager = this.gameObject.AddComponent<TurnManager>();
			turnManager.Constructor(this, mActorSelection);

			Transform selectedBatleGroup = null;
			// Only the first group whose name compares equal is activated.
			foreach (Transform batleGroup in nodeBattleGroups)
			{
				if(batleGroup.name.CompareTo(wantedBattleGroup) ==0)
				{
					selectedBatleGroup = batleGroup;
					selectedBatleGroup.gameObject.SetActive(true);
					break;
				}
			}

			// Fallback order when no name matches: first the first entry of nodeBattleGroups, then
			// this manager's own transform, so slot nodes are searched under the manager itself.
			if(selectedBatleGroup == null)
			{
				if(nodeBattleGroups != null)
					selectedBatleGroup = nodeBattleGroups.TryGetValue(0);

				if(selectedBatleGroup == null)
					selectedBatleGroup = this.transform;
			}

			// Deactivates every group except the selected one, so only its nodes stay in the
			// scene.
			foreach (Transform batleGroup in nodeBattleGroups)
			{
				if(batleGroup != selectedBatleGroup)
					batleGroup.gameObject.SetActive(false);
			}

			nodeCanvas.gameObject.SetActive (true);

			// Borro los elementos dummy de la escena
			Util.RemoveSceneDummies();

			Debug.Log ("<b>BattleManager</b>\nUsing BattleGroup: " + selectedBatleGroup.name);
			// "Battle-" children become waves and "Camera-" children become the per-wave cameras.
			GameObject[] battleSlots = Util.findGameObjects(selectedBatleGroup, "Battle-");
			GameObject[] battleCameras = Util.findGameObjects(selectedBatleGroup, "Camera-");

			// Wave i is built from battle slot i, so wave order follows the order of the nodes
			// found.
			mBattleSpawns = new BattleSpawnNodes[battleSlots.Length];
			for (int i = 0; i < battleSlots.Length; i++)
			{
				mBattleSpawns[i] = new BattleSpawnNodes(i, battleSlots[i].transform);
			}

			bool process = true;
			// BattleEvents can disable the trimming of extra hero objects.
			if(mBattleEvents)
			{
				process = mBattleEvents.OnShouldHideExtraPlayers();
			}

			if(process)
			{
				// Hero objects beyond wave 0's hero slot count are hidden and destroyed. For
				// example, with 3 hero slots and 5 "hero-" objects, objects 3 and 4 are removed
				// after 0.1 s.
				int numHeroesOnBattle = mBattleSpawns[0].mHeroSlots.Length;
				GameObject[] heroInstances = Util.findGameObjects(nodeHeroesInstances.transform, "hero-");
				for (int i = 0; i < heroInstances.Length; i++)
				{
					if(i >= numHeroesOnBattle)
					{
						Debug.Log ("HIDE INSTANCE #" + i);
						heroInstances[i].SetActive(false);	
						Destroy(heroInstances[i], 0.1f);
					}
				}
			}

			// The camera list is replaced only when the group has "Camera-" nodes; otherwise
			// nodeCamera keeps its existing cameras.
			if (battleCameras.Length > 0)
			{
				nodeCamera.battleCameras = new CameraBattle[battleCameras.Length];
				for (int i = 0; i < battleCameras.Length; i++)
				{
					nodeCamera.battleCameras[i] = battleCameras[i].GetComponent<CameraBattle>();
				}
			}
			// Leaves cutscene mode, which shows the runtime HUD and applies the AutoPlay setting
			// on normal levels.
			SetCutSceneMode(false);

			// The chest and the victory screen stay hidden until the final victory.
			nodeChest.Setup(this);
			nodeChest.gameObject.SetActive(false);
			nodeCanvas.nodeVictory.gameObject.SetActive (false);

			// The rest of the setup spreads loading over several frames in a coroutine.
			StartCoroutine(InitialSetup());
		}

		/// <summary>
		/// The stored value is forced to false below player level 3, whatever value is passed in.
		/// When autoplay ends up on and the active actor is alive, that actor's AI attack starts at
		/// once, so the current turn does not wait for input. Exceptions are only logged, so
		/// mAutoPlay may already have changed when one occurs.
		/// </summary>
		public void SetAutoPlay(bool value)
		{
			try
			{
				//Nivel 3 obligatorio
				int currentPlayerLevel = App.getSaveGame().getPlayerLevel();
				if (currentPlayerLevel < 3)
				{
					mAutoPlay = false;
				}
				else { mAutoPlay = value; }
				
				TurnManager turnManager = getTurnManager ();
				ActorInstance currInstance = turnManager.getActiveInstance ();
				if (currInstance == null || currInstance.IsDead())
					return;

				if (mAutoPlay)
				{
					currInstance.actor.meEvents.IA_doAttack(turnManager.getInstanceAllies(currInstance), turnManager.getInstanceEnemies(currInstance));
				}
			}
			catch (System.Exception err)
			{
				Debug.LogWarning ("Error setting AutoPlay:\n" + err.ToString ());
			}
		}
		public bool isAutoPlaying()
		{
			return mAutoPlay;
		}

		public bool isOnline()
		{
			// Matches "online" anywhere in the level key.
			return mLevelSetup != null && mLevelSetup.levelKey.Contains ("online");
		}

		/// <summary>
		/// This check and the next two delegate to Util helpers and return false when there is no
		/// setup or the key is empty.
		/// </summary>
		public bool isTower()
		{
			return mLevelSetup != null 
				&& !string.IsNullOrEmpty(mLevelSetup.levelKey) 
				&& Util.isLevelTower(mLevelSetup.levelKey);
		}

		public bool isEvent()
		{
			return mLevelSetup != null
				&& !string.IsNullOrEmpty(mLevelSetup.levelKey)
				&& Util.isLevelEvent(mLevelSetup.levelKey);
		}

        public bool isAtlantis()
        {
            return mLevelSetup != null
                && !string.IsNullOrEmpty(mLevelSetup.levelKey)
                && Util.isLevelAtlantis(mLevelSetup.levelKey);
        }

		/// <summary>
		/// With true, this switches to the next camera, walks living heroes to the next wave's hero
		/// slots and shows the wave progress. With false, it only shows the HUD. An open victory
		/// screen forces false. Online, tower, event and Atlantis levels return before AutoPlay is
		/// applied again, so autoplay keeps its current value there.
		/// </summary>
		public void SetCutSceneMode(bool activate)
		{
			try
			{
				if(isVictoryScreenOpen())
				{
					activate = false;
				}

				if( activate )
				{
					nodeCamera.NextCameraIndex();

					// StartBattle has not incremented mBattleID yet at this point, so mBattleID +
					// 1 is the upcoming wave. Before the first wave mBattleID is -1, so wave 0's
					// slots are used.
					BattleSpawnNodes bss = mBattleSpawns.TryGetValue(mBattleID + 1);
					if(bss != null)
					{
						foreach (Transform hero in nodeHeroesInstances.transform)
						{
							ActorInstance myInstance = hero.GetComponent<ActorInstance>();
							if(myInstance == null)
							{
								Debug.LogWarningFormat("<b>BattleManager</b>\nNo se ha encontrado el componente ActorInstance en {0}", hero.name);
								continue;
							}

							// Dead heroes stay where they are.
							if(myInstance.IsDead())
							{
								continue;
							}

							Transform heroSlot = bss.getHeroSlot(myInstance.index);
							if(heroSlot == null)
							{
								Debug.LogWarningFormat("<b>BattleManager</b>\nNo se ha encontrado el slot de Heroe #{0} para el actor {1}", myInstance.index, myInstance.name);
								continue;
							}

							// Heroes face 90 degrees on Y unless the slot's SpawnExtra has
							// keepAngle set, in which case the slot's own local Y angle is used.
							float keepAngle = 90f;
							SpawnExtra spawnExtra = heroSlot.GetComponent<SpawnExtra>();
							if (spawnExtra != null && spawnExtra.keepAngle)
							{
								keepAngle = heroSlot.localEulerAngles.y;
							}
							myInstance.doNavigate(heroSlot.position, keepAngle);
						}
					}
					nodeCamera.NavigateToBattleArea(bss);

					// Shows the one-based number of the upcoming wave. With mBattleID at -1 and 3
					// waves, it shows 1 of 3.
					nodeCanvas.ShowProgress(true,mBattleID + 2, mBattleSpawns.Length);
				}

			// The runtime HUD is hidden while the cutscene runs and shown otherwise.
			nodeCanvas.runtimeHUD.SetActive(!activate);

				if (mLevelSetup.levelKey != null && mLevelSetup.levelKey.Contains ("online"))
					return;

				if (mLevelSetup.levelKey != null && Util.isLevelTower(mLevelSetup.levelKey))
					return;

				if (mLevelSetup.levelKey != null && Util.isLevelEvent(mLevelSetup.levelKey))
					return;

				if (mLevelSetup.levelKey != null && Util.isLevelAtlantis(mLevelSetup.levelKey))
					return;

				// Applies the saved AutoPlay setting again, still subject to the level 3 rule in
				// SetAutoPlay.
				SetAutoPlay (App.getSettings ().AutoPlay);

				if (nodeCanvas.autoPlayButton != null)
				{
					nodeCanvas.autoPlayButton.UpdateIcon (true);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("<b>BattleManager SetCutSceneMode:</b>No se han encontrado animadores en la cámara o héroes.\n" + e.ToString());
			}
		}

		public BattleSpawnNodes getBattleSpawnNodes()
		{
			// Returns null before the first wave (mBattleID -1) and once past the last wave.
			if(mBattleID < 0 || mBattleID >= mBattleSpawns.Length)
			{
				return null;
			}
			
			BattleSpawnNodes bss = mBattleSpawns[mBattleID];
			return bss;
		}

		public int GetBattleSpawnsCount()
		{
			if (mBattleSpawns == null) return 0;
			return mBattleSpawns.Length;
		}

		/// <summary>
		/// True only when bID is beyond the last index. With 3 waves, 3 returns true and 2 returns
		/// false; isLastBattle treats 2 as last.
		/// </summary>
		public bool isFinalBattleID(int bID)
		{
			return bID >= mBattleSpawns.Length;
		}

		public TurnManager getTurnManager()
		{
			return turnManager;
		}

		public BattleEvents getBattleEvents()
		{
			return mBattleEvents;
		}

		public LevelSetup getLevelSetup()
		{
			return mLevelSetup;
		}

		/// <summary>
		/// Returns the runner registered with the NetworkManager, but only when that runner is a
		/// BattleManager; otherwise returns null.
		/// </summary>
		public static BattleManager getSceneInstance()
		{
			NetworkManager nm = App.getNetworkManager();
			if(nm == null)
				return null;

			Runner r = nm.GetRunner ();
			if(r == null)
				return null;

			if(r is BattleManager)
				return r as BattleManager;

			return null;
		}


		/// <summary>
		/// Accepted only from IDLE. The status becomes INBATTLE before enemies spawn, so further
		/// calls return false until OnBattleFinished sets IDLE again.
		/// </summary>
		public bool StartBattle()
		{
			if(mStatus != LevelStatus.IDLE)
			{
				return false;
			}

			mBattleID++;

			if(mBattleSpawns != null)
			{
				AddBattleLog("Start Battle " + mBattleID + "/" + mBattleSpawns.Length);
				Debug.LogFormat ("<b>Start Battle</b>\n{0} de {1}", mBattleID, mBattleSpawns.Length);
			}

			BattleSpawnNodes bss = mBattleSpawns[mBattleID];
			if (bss == null)
			{
				Debug.LogError("No se ha encontrado el ID de batalla:" + mBattleID);
				return false;
			}
			mStatus = LevelStatus.INBATTLE;

			// Leaves cutscene mode before the spawn coroutine starts.
			SetCutSceneMode(false);
			StartCoroutine(SpawnEnemies(mLevelSetup));

			waveFirstKill = true;
			Analytics.send_FTUEWaves(mLevelSetup.levelKey, mBattleID, false);

			return true;
		}

		/// <summary>
		/// Returns heroes first, then enemies, skipping null slots. With onlyAlive set, dead actors
		/// are skipped too.
		/// </summary>
		public List<ActorInstance> getActiveInstances(bool onlyAlive = false)
		{
			List<ActorInstance> actives = new List<ActorInstance>();
			for (int i = 0; i < iHeroes.Count; i++)
			{
				if(iHeroes[i] != null)
				{
					if(onlyAlive && iHeroes[i].IsDead())
					{
						continue;
					}
					
					actives.Add(iHeroes[i]);
				}
			}
			
			for (int i = 0; i < iEnemies.Count; i++)
			{
				if(iEnemies[i] != null)
				{
					if(onlyAlive && iEnemies[i].IsDead())
					{
						continue;
					}
					actives.Add(iEnemies[i]);
				}
			}
			
			return actives;
		}

		/// <summary>
		/// Returns a list as long as iHeroes with 1 at each living hero's own index and 0
		/// elsewhere. Indexes outside the list are ignored. For example, three heroes where index 1
		/// is dead give [1,0,1].
		/// </summary>
		public List<int> getHeroInstancesStatus()
		{
			List<int> l = new List<int>(iHeroes.Count);
			for (int i = 0; i < this.iHeroes.Count; i++)
			{
				l.Add(0);
			}
			for (int i = 0; i < this.iHeroes.Count; i++)
			{
				if(this.iHeroes[i] != null)
				{
					if(!this.iHeroes[i].IsDead())
					{
						int idx = this.iHeroes[i].index;
						if(idx >= 0 && idx < l.Count)
						{
							l[idx] = 1;
						}
					}
				}
			}

			return l;
		}

		/// <summary>
		/// Works the same way for either team. Any other team value gives an empty list.
		/// </summary>
		public List<int> getTeamInstancesStatus(TeamEnum teamID)
		{
			List<ActorInstance> team = null;
			if(teamID == TeamEnum.enemies)
			{
				team = this.iEnemies;
			}
			if(teamID == TeamEnum.heroes)
			{
				team = this.iHeroes;
			}

			if(team == null)
				return new List<int> ();

			List<int> l = new List<int>(team.Count);
			for (int i = 0; i < team.Count; i++)
			{
				l.Add(0);
			}

			for (int i = 0; i < team.Count; i++)
			{
				if(team[i] != null)
				{
					if(!team [i].IsDead())
					{
						int idx = team [i].index;
						if(idx >= 0 && idx < l.Count)
						{
							l[idx] = 1;
						}
					}
				}
			}
			
			return l;
		}

		public bool isInstanceValidForTurn(ActorInstance instance)
		{
			// Only BattleEvents can exclude an instance from taking turns; without it every
			// instance is valid.
			if(mBattleEvents && !mBattleEvents.IsInstanceValidForTurn(instance))
			{
				return false;
			}

			return true;
		}

		public bool isPlayingCinematic()
		{
			// A cinematic counts as playing while the battle camera is disabled. No camera means
			// no cinematic.
			Camera cam = nodeCamera.getCamera();
			if (!cam)
				return false;
			return !cam.enabled;
		}

		/// <summary>
		/// Builds an enemy from MissionEnemy data, with optional overrides from the slot's
		/// SpawnExtra. Stats go through calculateStats, then artefact and rune bonuses, then the
		/// level's special features, then the mission balance multiplier. An enemy whose HP is 0 or
		/// less after OnBeforeActorSpawn is destroyed, and null is returned. The HUD appears only
		/// once the enemy reaches Idle.
		/// </summary>
		public ActorInstance CreateEnemyInstance(SpawnExtra td, string name, Transform root, Transform xform, MissionEnemy be, Transform canvas, int enemyIndex, bool spawnFX = false, bool autoInsertInEnemyList = true)
		{
			string enemyKey = be.key.ToLower();
			int enemyLevel = be.level;
			int enemyEvolve = be.evolve;
			int enemyTier = be.tier;
			int [] enemySkills = be.skills;

			// The override key is used only when it is not "level" and has more than one
			// character.
			if(td && td.overrideEnemy.CompareTo("level") != 0 && td.overrideEnemy.Length > 1)
			{
				enemyKey = td.overrideEnemy;
			}

			if(td && td.overrideLevel)
			{
				enemyLevel = td.enemyLevel;
			}
			if(td && td.overrideEvolve)
			{
				enemyEvolve = td.enemyEvolve;
			}
			
			// Looks up the hero definition by the lower-cased key. If no definition is found,
			// nothing is created and null is returned.
			HeroDefinition hd = App.getHeroList()[enemyKey];
			if( hd == null)
			{
				Debug.LogErrorFormat("<b>BattleManager CreateEnemyInstance:</b>\n{0} no encontrado!", enemyKey);
				return null;
			}
			
			// The ActorInstance lives on a new wrapper object, and the spawned actor model is
			// parented under it.
			GameObject goInstance = new GameObject(name);
			ActorInstance meScript = goInstance.AddComponent<ActorInstance>();
			meScript.teamID = TeamEnum.enemies;
			goInstance.tag = "Enemy";
			
			ActorScript myActor = hd.Spawn("ActorClone", nodeCacheManager);
			
			myActor.meInstance = meScript;
			myActor.transform.parent = goInstance.transform;
			myActor.tag = goInstance.tag;
			myActor.name = enemyKey + "(" + meScript.name + ")";
			
			goInstance.transform.parent = root;
			goInstance.transform.position = MathUtil.NewVector3 (xform.position);
			
			// With keepAngle, the slot's rotation and scale are copied. Otherwise the enemy is
			// turned 90 degrees on Y and given a Z scale of -1.
			if(td && td.keepAngle)
			{
				goInstance.transform.localEulerAngles = xform.localEulerAngles;
				goInstance.transform.localScale = xform.localScale;
			}
			else
			{
				goInstance.transform.localEulerAngles = new Vector3(0f,90f,0f);
				goInstance.transform.localScale = new Vector3(1f,1f,-1f);
			}
			if(td && td.isMiniBoss)
			{
				// Scales the current scale by both factors. For example, miniBossScale 1.5 and
				// miniBossExtraSize 1.2 turn the default (1,1,-1) into (1.8,1.8,-1.8).
				goInstance.transform.localScale *= td.miniBossScale * myActor.miniBossExtraSize;
			}
			meScript.heroClassKey = enemyKey;
			meScript.actor = myActor;
			
			myActor.Init();
			
			if(td && td.isMiniBoss)
			{
				if (td.useMiniBossAnim2)
				{
					myActor.PlayAnimation("SpawnMiniBoss2");
				}
				else
				{
					myActor.PlayAnimation("SpawnMiniBoss");
				}
				App.PlaySound (myActor.soundMiniBoss, myActor.soundMiniBossDelay);
				meScript.isMiniBoss = true;
			}
			
			//Stats
			if(enemyTier == 0)
			{
				enemyTier = hd.tier;
			}
			
			Debug.Log ("<b>CALCULATE STATS FOR ENEMY:</b>\n" + be.key);
			meScript.stats = hd.calculateStats(enemyLevel, enemyTier, enemySkills, enemyEvolve);
			meScript.stats = meScript.stats.applyBonus (be.artefacts, be.runes);
			
			if (mLevelSetup != null && mLevelSetup.specialFeatures != null)
			{
				meScript.stats = meScript.stats.applySpecialBonus (meScript.heroClassKey, mLevelSetup.specialFeatures);
			}

			// Balance stage HP & AP
			if (mLevelSetup != null && ! string.IsNullOrEmpty(mLevelSetup.levelKey) && meScript.stats != null)
			{
				string chapterKey;
				string questKey;
				ChapterMission miss = App.getChapterList().getMissionInfo(mLevelSetup.levelKey, out chapterKey, out questKey);
				if (miss == null)
				{
					miss = App.getEvents().GetMissionInfo2(mLevelSetup.levelKey);
				}

				// Balance Tower enemies - All enemies are minions
				if (mLevelSetup.levelKey.StartsWith("tower") && App.getTower() != null)
				{
					// Esto no funciona si la key de la mision lleva _# al final
					string[] temp = mLevelSetup.levelKey.Split(new char[] { '-' });
					if (temp.Length >= 2)
					{
						int floorID = 0;
						int.TryParse(temp[1], out floorID);
						if (floorID > 0)
						{
							miss = App.getTower().getFloorInfo(floorID);
						}
					}
				}

				if (miss != null)
				{
					ChapterBalance balance = miss.GetBalance();
					if (balance != null)
					{
						// Normal enemies use the minions factor and mini-bosses use the boss
						// factor. For example, HP 1000 with a factor of 1.25 becomes 1250 after
						// the multiply and Round.
						float mult = balance.minions;
						if(td != null && td.isMiniBoss) 
						{
							mult = balance.boss;
							Debug.Log ("BALANCE FOUND\nMINIBOSS = " + mult);
						}
						else
						{
							Debug.Log ("BALANCE FOUND\nMINION = " + mult);
						}

						
						meScript.stats *= mult;
						meScript.stats.Round();
					}
				}
			}
			
			// Enemy index
			meScript.index = enemyIndex;
			meScript.UID = null;
			if(mBattleEvents)
			{
				// BattleEvents can change or replace the instance by reference before the HP
				// check.
				mBattleEvents.OnBeforeActorSpawn (ref meScript);
			}
			
			if(meScript.stats.HP <= 0)
			{
				// A null placeholder keeps later enemies at list positions that match their
				// indexes.
				if(autoInsertInEnemyList)
				{
					iEnemies.Add (null);
				}
				Destroy (meScript.gameObject);
				return null;
			}
			
			meScript.SetOrigin(xform);	
			meScript.SetTeamRenderLayer ();
			meScript.ApplySustanceGFX ();
			meScript.isMinion = false;
			//Creacion del HUD mas tarde... 
			StartCoroutine(this.iCreateHUDWhenIdle(meScript,canvas));
			
			if(mBattleEvents)
			{
				mBattleEvents.OnAfterActorSpawn (ref meScript);
			}
			
			if(td && td.isMiniBoss)
			{
				myActor.TryActivateFX ("MiniBoss");
			}
			
			// ResurrectEnemyZombie passes false here and writes the list slot itself.
			if(autoInsertInEnemyList)
			{
				iEnemies.Add (meScript);
			}
			
			if(spawnFX)
			{
				GameObject objFX = Instantiate ( VResources.Load<GameObject>("Objects/SpawnEnemy"));
				objFX.name = "SpawnFX-" + enemyIndex;
				objFX.transform.position = meScript.transform.position;
				objFX.SetActive(true);
			}

            // The actor's time scale is set to the reciprocal of the game speed. For example, a
            // gameTimeScale of 2 gives 0.5. It is applied only above 0.1, so the value stays at 10
            // or less.
            if (App.gameTimeScale > 0.1f)
            {
                meScript.setTimeScale(1f / App.gameTimeScale);
            }

            return meScript;
		}

		/// <summary>
		/// Turns an existing scene object carrying an ActorInstance into a hero. In debug mode,
		/// when no HeroData or opHeroInfo is given, the object's own child actor and serialized
		/// stats are used, or a default key when there is no child actor. Otherwise saved hero
		/// info, or opHeroInfo when given, supplies level, tier, evolve, skills and runes, and a
		/// freshly spawned actor replaces the old one through SwapActor.
		/// </summary>
		public ActorInstance CreateHeroInstance(HeroData he, GameObject g, Transform canvas, int heroIndex, bool debugMode,SavedHeroInfo opHeroInfo)
		{
			int defLevel = 1;
			int defTier = 1;
			int defEvolve = 0;
			Dictionary<string, int> defArtefacts = null;
			SavedRuneInfo[] defRunes = null;
			
			ActorInstance meScript = g.GetComponent<ActorInstance>();
			if(meScript == null)
			{
				Debug.LogErrorFormat("<b>BattleManager CreateHeroInstance:</b>\nNo encontrado LevelScript en {0}!", g.name);
				return null;
			}
			
			meScript.teamID = TeamEnum.heroes;
			meScript.tag = "Player";

            ActorScript myActor = g.GetComponentInChildren<ActorScript>();
			HeroDefinition hd;

            int[] defSkills = null;

            // Passing real HeroData always disables debug mode.
            if(he != null)
				debugMode = false;

			if(debugMode && opHeroInfo==null)
			{
				defLevel = 1;
				defTier = 1;
				if (myActor == null)
				{
					//Heroe por defecto!
					string keyDefault = "pandillero1.green";
					hd = App.getHeroList().getWithAlternative(ref keyDefault);
					
					myActor = hd.Spawn(keyDefault + "(" + meScript.name + ")", nodeCacheManager);
					meScript.heroClassKey = keyDefault;
					meScript.SwapActor (myActor);
				}
				else
				{
					// In debug mode the class key is built from the actor's name and the
					// instance's sustance, and level and tier come from the serialized stats.
					meScript.heroClassKey = myActor.name + "." + meScript.stats.sustance;
					defLevel = meScript.stats.level;
					defTier = meScript.stats.tier;
					hd = App.getHeroList().getWithAlternative (ref meScript.heroClassKey);
				}
				
				myActor.meInstance = meScript;
				myActor.tag = meScript.tag;
				
				defEvolve = meScript.stats.evolveLevel;
			}
			else
			{

                // opHeroInfo produces a synthetic HeroData with UID "none". Its info then replaces
                // the saved-info lookup below.
                if (opHeroInfo != null)
                {
                    Debug.Log("Using HeroInfo for Creation:" + opHeroInfo.key);
                    he = new HeroData();
                    he.key = opHeroInfo.key;
                    he.UID = "none";
                }

				if(he == null)
				{
					return null;
				}

				hd = App.getHeroList().getWithAlternative(ref he.key);
				SavedHeroInfo shi = App.getSaveGame().getSavedHeroInfo(he.UID);

                if(opHeroInfo!=null)
                {
                    Debug.Log("CreateHero - Using Defined HeroInfo: " + opHeroInfo.key);
                    shi = opHeroInfo;
                }

				defRunes = shi.runes;
				defArtefacts = App.getSaveGame().getArtefacts();
				
				defLevel = shi.level;
				defTier = shi.tier;
				defEvolve = shi.evolve;
                defSkills = shi.skills;

				myActor = hd.Spawn(he.key + "(" + meScript.name + ")", nodeCacheManager);
				meScript.heroClassKey = he.key;
				meScript.SwapActor(myActor);
			}
			
			if( hd == null)
			{
				Debug.LogErrorFormat("<b>BattleManager CreateHeroInstance:{0}</b>\n no encontrado!", meScript.heroClassKey);
				return null;
			}
			
			//Stats
			Debug.Log ("<b>CALCULATE STATS FOR HERO:</b> " + meScript.heroClassKey);
			meScript.stats = hd.calculateStats(defLevel, defTier, defSkills, defEvolve);
			meScript.stats = meScript.stats.applyBonus (defArtefacts, defRunes,true);
			
			if (mLevelSetup != null && mLevelSetup.specialFeatures != null)
			{
				meScript.stats = meScript.stats.applySpecialBonus (meScript.heroClassKey, mLevelSetup.specialFeatures);
			}
			
			// Hero index
			meScript.index = heroIndex;
			// Only debug heroes without HeroData get a "TEST-" UID, which matches the placeholder
			// keys in getJSON_HeroesStatus when no setup exists.
			meScript.UID = (he == null) ? "TEST-" + heroIndex : he.UID;
			
			if(mBattleEvents)
			{
				mBattleEvents.OnBeforeActorSpawn (ref meScript);
			}
			
			// Unlike the enemy path, no placeholder is written here; callers keep the null in
			// iHeroes themselves.
			if(meScript.stats.HP <= 0)
			{
				Destroy (meScript.gameObject);
				return null;
			}
			
			// Heroes get their HUD immediately, whereas enemies wait for Idle.
			meScript.CreateHUD(canvas);
			meScript.SetTeamRenderLayer ();
			meScript.ApplySustanceGFX ();
			
			return meScript;
		}
		
		/// <summary>
		/// Polls once per frame, starting on the next frame. The HUD is created the first time the
		/// actor plays Idle, with the boss variant for bosses. If the instance dies first, the loop
		/// ends without creating a HUD.
		/// </summary>
		private IEnumerator iCreateHUDWhenIdle(ActorInstance myInstance, Transform canvas)
		{
			while (!myInstance.IsDead())
			{
				yield return null;
				if (myInstance.actor.IsPlayingAnimation("Idle"))
				{
					myInstance.CreateHUD(canvas, myInstance.IsBoss());
					yield break;
				}
			}
		}

		private IEnumerator InitialSetup()
		{
			// Precaching elements
			String[] cacheList = {
				"Objects/drops/coinSpawn",
				"Objects/drops/gemSpawn",
				"Objects/drops/energySpawn",
				"UI/HUD/HUDText",
				"UI/HUD/ActorHUD",
				"UI/HUD/ActorHUD_Boss",
				"GFX/CriticalHit",
				"GFX/CounterAttack",
				"GFX/BreakEffect",
				"GFX/Invincibility",
				"GFX/ReflectDamage",
				"GFX/Stun",
				"GFX/AllyBuff",
				"GFX/Endure",
				"GFX/BonusHit"
			};

			// BattleEvents initializes before any caching or hero creation.
			if(mBattleEvents)
			{
				mBattleEvents.Init();
			}

			for (int i = 0; i < cacheList.Length; i++)
			{
				nodeCacheManager.AddItem(cacheList[i]);
			}

			// Registers the fixed resources, then waits 0.1 s before preloading per-enemy data.
			yield return new WaitForSeconds(0.1f);

			// For every enemy in every wave, this preloads skill sprites, the prefab and the
			// sustance graphics. It yields one frame per enemy so the loading is spread across
			// frames.
			for (int bid = 0; bid < mLevelSetup.battles.Count; bid++)
			{
				BattleData battleData = mLevelSetup.getBattleData(bid);
				for (int eid = 0; eid < battleData.enemyCount(); eid++)
				{
					MissionEnemy enemyData = battleData.getEnemy(eid);
					if(enemyData != null)
					{
						HeroDefinition hd = App.getHeroList()[enemyData.key];
						if (hd != null)
						{
							hd.getSkillSprites(enemyData.evolve);

							nodeCacheManager.AddItem(hd.prefabFullPath);

							GameObject heroModel = VResources.Load<GameObject>(hd.prefabFullPath);
							if (heroModel != null)
							{
								ActorScript enemyActor = heroModel.GetComponent<ActorScript>();
								if (enemyActor != null)
								{
									enemyActor.PreloadSustanceGFX(enemyData.key, enemyData.evolve);
								}
							}
						}
						
					}
					yield return null;
				}
			}

			nodeCacheManager.Preload();
			yield return null;

			//Instancia de heroes
			GameObject[] myHeroes = Util.findGameObjects(nodeHeroesInstances.transform, "hero-");
			// iHeroes is replaced with a new list here, so its indexes match the "hero-" objects
			// found.
			iHeroes = new List<ActorInstance>();

			bool heroDebugMode = mBattleEvents != null && mBattleEvents.GetHeroDebugMode();

			// When the level setup defines hero 0, debug mode is turned off.
			if( mLevelSetup.tryGetHero(0) != null )
			{
				heroDebugMode = false;
			}

			// Instanciar mas tarde .. hack
			for (int i = 0; i < myHeroes.Length; i++)
			{
				iHeroes.Add (null);
			}
			
			// Heroes are created from the last object to the first, 0.1 s apart. A failed creation
			// destroys the scene object and leaves null in its slot.
			for (int i = myHeroes.Length - 1; i >= 0; i--)
			{
				HeroData hd = mLevelSetup.tryGetHero(i);
				ActorInstance newHero = CreateHeroInstance(hd, myHeroes[i], nodeCanvas.runtimeHUD.transform, i, heroDebugMode, null);
				if(newHero)
				{
					iHeroes [i] = newHero;
				}
				else
				{
					Destroy(myHeroes[i]);
				}
				yield return new WaitForSeconds(0.1f);
			}

			// Count includes null placeholders, so this dialog appears only when the scene has no
			// "hero-" objects at all.
			if(iHeroes.Count < 1)
			{
				//Mision sin heroes definidos!!!
				App.ShowModalPanel ("Error",
				                    App.T ("ErrNoHeroSelected"),
				                    App.T ("ok"),
				                    delegate
					{
						LoadSceneAsync ("Menu");
					},
				                    ModalPanelManager.Avatar.COLONELERROR); 
				yield break;
			}

			// Waits for the cache manager to finish loading, checking every 0.125 s.
			while( ! nodeCacheManager.isLoaded() )
			{
				yield return new WaitForSeconds(0.125f);
			}


			if(mBattleEvents)
			{
				// OnInitialSetup may publish new shared level data, so the setup is read again
				// afterwards.
				mBattleEvents.OnInitialSetup(this);
				// Con esto nos garantizamos leer la configuracion sin llamar antes a LevelSetup.Update()
				// Aunque la escena se cargue con LoadingBattle.
				LevelSetup newSetup = App.GetSharedLevelData();
				if(newSetup != null)
				{
					mLevelSetup = newSetup;
				}
			}

			App.getMusicManager().Play(music);

			if(mLevelSetup != null)
			{
				// Counts every enemy slot across all waves, which is the denominator of the
				// completion percentage. For example, waves with 3, 3 and 1 slots give 7.
				mLevelSetup.enemyCount = 0;
				foreach (BattleSpawnNodes s in mBattleSpawns)
				{
					mLevelSetup.enemyCount += s.mEnemySlots.Length;
				}
			}

			// HACK: Cerrar splash de la siguiente escena
			App.CloseSplash ();

			disableFading = false;

			//Emepza el banner de video
			if (loadCinematic != null)
			{
				// For this cinematic, the skip button is shown and timeOut is counted down by 0.1
				// every 0.1 s, so lowering timeOut elsewhere ends the wait sooner. Other
				// cinematics wait their full timeOut once.
				if(loadCinematic.name.CompareTo("FX_Presentador")==0)
				{
					loadCinematic.StartActivation(nodeCanvas);
					skipButton.SetActive(true);
					while(loadCinematic.timeOut > 0)
					{	
						loadCinematic.timeOut -= 0.1f;
						yield return new WaitForSeconds(0.1f);
					}
					skipButton.SetActive(false);

				}
				else
				{
					loadCinematic.StartActivation(nodeCanvas);
					yield return new WaitForSeconds(loadCinematic.timeOut);
				}

				loadCinematic.FinishActivation();
				nodeCamera.FinishTransition();
				nodeCamera.SetActive(true);


			}

			// The first cutscene walks the heroes to wave 0.
			SetCutSceneMode(true);

			if(bSendMissionEvents)
			{
				Analytics.Send_MissionStarted();
			}

			App.getSettings().ApplySpeed();
		}

		private IEnumerator SpawnEnemies(LevelSetup levelSetup)
		{
			// Hides the progress display and clears the enemy list before the new wave is read.
			nodeCanvas.ShowProgress(false, 0, 0);
			iEnemies = null;
			
			BattleSpawnNodes battleSlot = getBattleSpawnNodes();
			
			BattleData battleSetup = levelSetup.getBattleData(mBattleID);
			if(mBattleEvents)
			{
				// BattleEvents may replace the wave's battle data by reference.
				mBattleEvents.OnGetBattleData (this, mBattleID, ref battleSetup);
			}

			if(battleSlot == null)
			{
				Debug.LogErrorFormat("<b>Battle #{0} SpawnEnemies</b> battleSlot no encontrado!", mBattleID);
				yield return null;
			}

			if(battleSetup == null)
			{
				Debug.LogErrorFormat("<b>Battle #{0} SpawnEnemies</b> battleData no encontrado!", mBattleID);
				yield return null;
			}
			
			Transform[] enemiesSlots = battleSlot.mEnemySlots;
			// Spawns as many enemies as both the slots and the data allow. For example, 4 slots
			// and 3 enemies spawn 3.
			int numInstances = Math.Min(enemiesSlots.Length, battleSetup.enemyCount());

			iEnemies = new List<ActorInstance>();
			
			for (int i = 0; i < numInstances ; i++)
			{
				bool delayLater = false;
				Transform slot = battleSlot.mEnemySlots[i];
				SpawnExtra td = slot.GetComponent<SpawnExtra>();
				// A slot with SpawnExtra waits its own timeDelay before creating its enemy. A slot
				// without it plays a spawn sound and waits 0.35 s of real time after creating the
				// enemy.
				if(td)
				{
					yield return new WaitForSeconds(td.timeDelay);
				}
				else
				{
					delayLater = true;
				}
				
				ActorInstance newEnemy = CreateEnemyInstance(td, "Enemy-" + i, 
				                                             nodeEnemiesInstances.transform, slot, 
				                                             battleSetup.getEnemy(i), nodeCanvas.runtimeHUD.transform, i);
				if(newEnemy != null)
				{
					if(td == null)
					{
						if(newEnemy.actor && newEnemy.actor.soundSpawn != null)
						{	
							App.PlayUI (newEnemy.actor.soundSpawn);
						}
						else
						{
							App.PlayUI(AudioCommon.sfx_shw_gp_enemy_appear);
						}
					}
					
					// Registers the spawned enemy with the level setup, together with its
					// mini-boss flag.
					mLevelSetup.AddEnemy(
						battleSetup.getEnemy(i), 
						td != null && td.isMiniBoss
						);

					if(delayLater)
					{
						yield return new WaitForSecondsRealtime(0.35f);
					}
				}
			}
			
			// Esperar a que todos los enemigos esten Idle
			float t0 = Time.time;
			for (int i = 0; i < numInstances ; i++)
			{
				do
				{
					yield return null;
					if(iEnemies[i] == null)
					{
						break;
					}
					if(iEnemies[i].actor.IsPlayingAnimation("Idle") )
					{
						break;
					}
					if( (Time.time - t0) > 20)
					{
						//Salgo del bucle
						break;
					}
					
				} while (true);
			}
			
			//HACK: Esperar a que termine la cinemática de inicio!
			// Esperar a que todos los heroes esten Idle			
			for (int i = 0; i < iHeroes.Count; i++)
			{
				ActorInstance hero = iHeroes[i];
				if(hero == null)
				{
					continue;
				}
				if(hero.IsDead())
				{
					continue;
				}
				// Waits for each living hero to finish walking. Its origin is then set to where it
				// stopped, so later moves return there.
				while(hero.IsMovingToBattle())
				{
					yield return new WaitForSeconds(0.1f);
				}

				hero.SetOrigin( hero.actor.transform );
			}
			
			yield return new WaitForSeconds(0.5f);

			// On the first check the exit delay is 0.005 s. If a cinematic was playing, the exit
			// waits cinematicDelay instead. After 30 s since t0 the battle camera is forced on and
			// the main camera is turned off.
			float tDelay = 0.005f;
			do
			{
				if(!isPlayingCinematic())
				{
					if(!isVictoryScreenOpen())
					{
						this.nodeCanvas.runtimeHUD.SetActive(true);
					}
					yield return new WaitForSeconds(tDelay);
					break;
				}

				tDelay = cinematicDelay;
				if( (Time.time - t0) > 30)
				{
					this.nodeCamera.gameObject.SetActive(true);
					Camera.main.gameObject.SetActive(false);
					break;
				}
				yield return null;
			} while (true);

			nodeCamera.SetOrigin();

			// The online NPC level opens the NPC panel through BattleEvents. The first wave of a
			// level with an intro story shows that story, and closeStory(true) starts turns later.
			// Any other case starts turns at once.
			if( mLevelSetup.levelKey != null && mLevelSetup.levelKey.CompareTo(Constants.LEVELKEY_ONLINE_NPC) == 0 )
			{
				// Playing vs NPC
				if(mBattleEvents)
				{
					mBattleEvents.OnOpenNPC(true, true);
				}
			}
			else
			if (mBattleID == 0 && App.getStory().hasStory(mLevelSetup.levelKey, true))
			{
				nodeCanvas.story.showStory(mLevelSetup.levelKey, true);
			}
			else
			{
				// Start
				turnManager.startNextTurn(0.15f);
			}


			yield return null;
		}

		//UNITY

		public override void Update()
		{
			base.Update ();
			
			if (mStatus != LevelStatus.INBATTLE)
			{
				return;
			}

			if(nodeCanvas && nodeCanvas.nodeConfig && nodeCanvas.nodeConfig.isActiveAndEnabled)
			{
				return;
			}

			if(nodeCanvas && nodeCanvas.TooltipUnlock && nodeCanvas.TooltipUnlock.isActiveAndEnabled)
			{
				return;
			}

			if (Time.timeScale < 0.0001f)
			{
				return;
			}

            if (Input.GetKeyDown(KeyCode.Escape) && nodeCanvas && nodeCanvas.nodeConfig && !App.getTutorialManager().isActive())
			{
				bool doIt = true;
				if(getBattleEvents())
				{
					doIt = getBattleEvents().OnAskOpenConfig();
				}
				
				if(doIt)
				{
					nodeCanvas.nodeConfig.Open();	
				}
			}
			
			if (!Input.GetMouseButtonDown(0))
			{
				return;
			}
			
			//Comprobar si seleccionó un enemigo
			RaycastHit raycastInfo = new RaycastHit();
			
			bool hit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out raycastInfo, 1000, 512);
			if (hit)
			{
				GameObject objHitted = raycastInfo.collider.gameObject;
				if(objHitted)
				{
					ActorInstance hitInstance = objHitted.GetComponentInParent<ActorInstance>();
					ActorInstance activeInstance = turnManager.getActiveInstance();
					
					// Acts only when an actor was hit, an active instance exists and is not
					// moving, and the hit actor has an actor model.
					if(hitInstance != null)
					if(activeInstance)
					if(!activeInstance.isMovingActive())
					if(hitInstance.actor)
					{
						// Obtener la funcion seleccionada!
						BattleButton seldButton = nodeCanvas.battleButtons.GetSelected ();
						if(seldButton != null)
						{
							if(seldButton.AttackID != AttackEnum.None)
							{
								mNumSkillsUsed++;
							}
							hitInstance.actor.cTint = Color.red;
							activeInstance.onSelectEnemy (hitInstance, seldButton.AttackID);
						}
					}
				}
			}
		}

		public bool isVictoryScreenOpen()
		{
			if (nodeCanvas != null)
			{
				// Uses activeInHierarchy, so a victory node under an inactive parent counts as
				// closed.
				if (nodeCanvas.nodeVictory.gameObject.activeInHierarchy)
				{
					return true;
				}
			}
			return false;
		}


		public void OnStartActorTurn(ActorInstance instance)
		{
			// Turn UI stays hidden once the victory screen is open.
			if(isVictoryScreenOpen())
			{
				return;
			}

			nodeCanvas.runtimeHUD.SetActive(true);
			nodeCanvas.optionButtons.SetActive(true);
			if(mBattleEvents)
			{
				mBattleEvents.OnStartActorTurn (instance);
			}	
		}

		public void OnBeginActorTurn(ActorInstance instance)
		{
			if(mBattleEvents)
			{
				mBattleEvents.OnBeginActorTurn (instance);
			}
		}

		/// <summary>
		/// Returns true by default; BattleEvents can return false instead.
		/// </summary>
		public bool OnEndActorTurn(ActorInstance instance)
		{
			if (mBattleEvents)
			{
				return mBattleEvents.OnEndActorTurn (instance);
			}
			return true;
		}

		public void OnBeforeActorDoDamage(ref HeroHit hit)
		{
			if(mBattleEvents)
			{
				mBattleEvents.OnBeforeActorDoDamage (ref hit);
			}
		}

		public bool OnSelectEnemy(ActorInstance instance, ActorInstance target, AttackEnum skillID)
		{
			if(mBattleEvents)
			{
				return mBattleEvents.OnSelectEnemy (instance, target, skillID);
			}
			return true;
		}
		public void OnShowBattleButtons(List<BattleButton> buttons)
		{
			if(mBattleEvents)
			{
				mBattleEvents.OnShowBattleButtons (buttons);
			}
		}

		public bool OnSelectBattleButton(ActorInstance instance, AttackEnum skillID)
		{
			if(mBattleEvents)
			{
				return mBattleEvents.OnSelectBattleButton (instance, skillID);
			}
			return true;
		}

		public void OnBattleFinished(TeamEnum winnerTeam)
		{
			// The status returns to IDLE first so the next StartBattle can run. If BattleEvents
			// returns false, it takes over and the default finish is skipped.
			mStatus = LevelStatus.IDLE;
			
			Debug.LogFormat("<b>BATTLE FINISHED!</b>\nWinner Team ID {0}", winnerTeam);
			
			if(mBattleEvents)
			{
				if(!mBattleEvents.OnBattleFinished (winnerTeam))
				{
					return;
				}
			}
			
			DoBattleFinish(winnerTeam);
		}

		public void DoBattleFinish(TeamEnum winnerTeam)
		{
			// Victoria
			if(winnerTeam == TeamEnum.heroes)
			{
				// The wave is final when it is the last index. With 3 waves and mBattleID at 2, 2
				// + 1 >= 3 holds.
				bool finalBattle = ( mBattleID + 1 >= mBattleSpawns.Length );
				AddBattleLog("WIN Level '" + mLevelSetup.levelKey + "' LN:" + mBattleSpawns.Length);
				StartCoroutine(iWinBattle(finalBattle));
			}
			
			// Derrota
			if(winnerTeam == TeamEnum.enemies)
			{
				if(mLevelSetup != null)
				{
					// A paid revival is offered unless the level is online, tower or Atlantis, or
					// the player is below revivalMinLevel. Event levels always offer it regardless
					// of those checks. Without a level setup, the loss is sent directly.
					bool checkRevenge = true;
					if( Util.isLevelOnline(mLevelSetup.levelKey))
					{
						checkRevenge = false;
					}
					if( Util.isLevelTower(mLevelSetup.levelKey))
					{
						checkRevenge = false;
					}
                    if (Util.isLevelAtlantis(mLevelSetup.levelKey))
                    {
                        checkRevenge = false;
                    }
                    int playerLevel = App.getSaveGame().getPlayerLevel();
					int revivalMinLevel = App.getGameConfigData().gameData.revivalMinLevel;
					if(playerLevel<revivalMinLevel){
						checkRevenge=false;
					}

					// Para evento online, opción de pago siempre
					if( Util.isLevelEvent(mLevelSetup.levelKey) ) {
						checkRevenge = true;
					}
						
					if(! checkRevenge )
					{
						StartCoroutine(iSendLostBattle());
					}
					else
					{
						StartCoroutine(iShowResurrectionDialog());
					}
				}
				else
				{
					StartCoroutine(iSendLostBattle());
				}
			}
		}

		/// <summary>
		/// Time scale is forced to 1 for the one-second wait and the load, because WaitForSeconds
		/// uses scaled time. It is then restored. If the canvas fails to instantiate, the result is
		/// treated as declining.
		/// </summary>
		private IEnumerator iShowResurrectionDialog()
		{
			float ts = Time.timeScale;
			Time.timeScale = 1;

			yield return new WaitForSeconds(1f);

			string _prefabName = "UI/Windows/Resurrection/CanvasResurrection"; 
			GameObject prefabInstance = Resources.Load(_prefabName) as GameObject; 
			GameObject newCanvas = Instantiate(prefabInstance) as GameObject;

Time.timeScale = ts;

			if(newCanvas == null)
			{
				OnAction("noContinueGame");
			}
		}
		
		/// <summary>
		/// Maps hero UID to 1 when alive and 0 otherwise, starting with every UID in the setup at
		/// 0. With abandon set, all values stay 0. Without a setup, five "TEST-" keys are used. For
		/// example, two heroes with only "a" alive serialize as {"a":1,"b":0}.
		/// </summary>
		public string getJSON_HeroesStatus(bool abandon = false)
		{
			Dictionary<string, int> heroesStatus = new Dictionary<string, int>();
			
			if(mLevelSetup != null)
			{
				List<string> heroesList = mLevelSetup.GetHeroesUIDs();
				foreach (string uid in heroesList)
				{
					heroesStatus[uid] = 0;
				}
			}
			else
			{
				for (int i = 0; i < 5; i++)
				{
					heroesStatus.Add("TEST-" + i, 0);
				}
			}
			
			if(!abandon)
			foreach (ActorInstance hero in iHeroes)
			{
				if(hero != null)
				{
					if(!hero.IsDead())
					{
						heroesStatus[hero.UID] = 1;
					}
				}
			}
			
			string json = Util.JSON_Serialize(heroesStatus);
			Debug.Log("SEND HEROES:" + json);
			return json;
		}

		/// <summary>
		/// The percentage is only logged here. ResurrectHero runs for each slot index with 0.5 s
		/// between calls. Living enemies then get their attack bar reset to 0, the status returns
		/// to INBATTLE and the next turn begins.
		/// </summary>
		public IEnumerator iSendResurrectionBattle()
		{
			int pCompleted = -1;
			if(mLevelSetup != null && mLevelSetup.enemyCount > 0)
			{
				pCompleted = Mathf.CeilToInt( 100f * mLevelSetup.killsCount / mLevelSetup.enemyCount );
			}
			Debug.Log("<b>DEFEATED - RESURRECTION.</b>\nCompleted: " +  pCompleted + " %"); 
			
			int nHeroes = this.iHeroes.Count;
			for (int i = 0; i < nHeroes; i++)
			{
				this.ResurrectHero(i, null);
				yield return new WaitForSeconds(0.5f);
			}


			foreach (ActorInstance enemy in iEnemies)
			{
				if(enemy != null)
				{
					if(!enemy.IsDead())
					{
						enemy.SetAttackBar (0f);
					}
				}
			}
			
			mStatus = LevelStatus.INBATTLE;
			turnManager.nextTurn();
		}
		
		/// <summary>
		/// Leaving the battle early stops the turn manager, notifies BattleEvents of an enemy win
		/// and sends the loss with abandon set.
		/// </summary>
		public void LostBattle()
		{
			turnManager.Abandon ();
			if(mBattleEvents)
			{
				mBattleEvents.OnBattleFinished (TeamEnum.enemies);
			}
			StartCoroutine(iSendLostBattle(true));
		}
		/// <summary>
		/// Builds and sends the "claimLevelReward" request for a loss, waits for mRewardClaimed,
		/// then opens the victory screen through OnLevelFinished. For example, 3 kills out of 7
		/// enemies give Ceil(42.86) = 43; the value stays -1 when the enemy count is unknown.
		/// </summary>
		public IEnumerator iSendLostBattle(bool abandon = false)
		{
			App.ResetTimeScale();
			
			Dictionary<string, object> param = new Dictionary<string, object>();
			
			string dropsJSON = "{}";
			string levelKey = "test";
			
			string heroesStatus = getJSON_HeroesStatus(abandon);
			
			int pCompleted = -1;
			if(mLevelSetup != null)
			{
				dropsJSON = Util.JSON_Serialize(mLevelSetup.drops);
				levelKey = mLevelSetup.levelKey;
				
				if(mLevelSetup.enemyCount > 0)
				{
					pCompleted = Mathf.CeilToInt( 100f * mLevelSetup.killsCount / mLevelSetup.enemyCount );
				}
				
				if(Constants.LEVELKEY_ONLINE.CompareTo(levelKey) == 0 || Constants.LEVELKEY_ONLINE_REVENGE.CompareTo(levelKey) == 0 )
				{
					param.Add("rivalID",mLevelSetup.rivalID);
					param.Add("arenaMatchID",mLevelSetup.arenaMatchID);
				}
				else
				if (Constants.LEVELKEY_ONLINE_NPC.CompareTo(levelKey) == 0 )
				{
					// The first four characters of rivalID are dropped before it is sent.
					string rivalID = mLevelSetup.rivalID.Substring(4);
					param.Add("rivalID",rivalID);
				}
				else if(Util.isLevelTower(levelKey))
				{
					// Show Hero stats on tower
					Dictionary<string, TowerHeroInfo> towerInfo = new Dictionary<string, TowerHeroInfo>();
					if(mLevelSetup != null && mLevelSetup.heroes != null)
					{
						bool found;
						TowerHeroInfo info;
						foreach (HeroData h in mLevelSetup.heroes)
						{
							found = false;
							info = new TowerHeroInfo();
							if(iHeroes != null)
							{
								foreach (ActorInstance i in iHeroes)
								{
									if(i == null)
									{
										continue;
									}
									if (i.UID.CompareTo(h.UID) == 0)
									{
										found = true;
										info.hp = Math.Max(0f, i.stats.HP * 100f / i.stats.maxHP);
										if (info.hp > 0f)
										{
											info.coolDowns = new int[i.stats.skills.Length - 1];
											for (int loop = 1; loop < i.stats.skills.Length; loop++)
											{
												HeroSkill s = i.stats.TryGetSkill(loop);
												info.coolDowns[loop - 1] = (s != null) ? s.runtime.coolDown : -1;
											}
										}
										break;
									}
								}
							}
							
							if (!found)
							{
								info.hp = 0f;
							}
							
							towerInfo[h.UID] = info;
						}
					}

					// Prepare info by Enemy
					List<TowerHeroInfo> towerEnemies = new List<TowerHeroInfo>();
					if(iEnemies != null && mBattleID > -1)
					{
						BattleData bd = mLevelSetup.getBattleData(mBattleID);
						if(bd != null)
						{
							foreach (ActorInstance e in iEnemies)
							{
								bool changed = false;
								if (e != null)
								{
									MissionEnemy enemy = bd.getEnemy(e.index);
									if (enemy != null && !string.IsNullOrEmpty(enemy.key) && e.heroClassKey.CompareTo(enemy.key) != 0)
									{
										changed = true;
									}
								}
								
								TowerHeroInfo info = new TowerHeroInfo();
								if((e == null) || changed)
								{
									info.hp = 0f;
								}
								else
								{
									info.hp = Math.Max(0f, e.stats.HP * 100f / e.stats.maxHP);
									if (info.hp > 0f)
									{
										info.coolDowns = new int[e.stats.skills.Length - 1];
										for (int loop = 1; loop < e.stats.skills.Length; loop++)
										{
											HeroSkill s = e.stats.TryGetSkill(loop);
											info.coolDowns[loop - 1] = (s != null) ? s.runtime.coolDown : -1;
										}
									}
								}
								towerEnemies.Add(info);
							}
						}
					}
					
					param.Add ("towerHeroes", Util.JSON_Serialize(towerInfo));
					param.Add ("towerEnemies", Util.JSON_Serialize(towerEnemies));
				}
			}
			
			param.Add("level", levelKey);
			param.Add("tutorial", 0);
			param.Add("drops", dropsJSON);
			param.Add("heroList", heroesStatus);
			param.Add("completed", pCompleted);
            param.Add("abandon", abandon ? 1 : 0);
            // Operacion destructiva en el servidor.
            App.getNetworkManager().queryEvent("claimLevelReward", param, levelKey, 0.2f);
			
			while (!mRewardClaimed)
			{
				yield return null;
			}
			
			Debug.Log("<b>DEFEATED.</b>\nCompleted: " +  pCompleted + " %"); 
			
			if (battleLog != null)
				battleLog.Clear ();

			// Regreso a la pantalla principal
			OnLevelFinished();

			// Eventos de analitica
			if(bSendMissionEvents)
			{
				Analytics.Send_MissionFailed(mLevelSetup.enemies, mBattleID + 1, continues);
			}
		}
		
		/// <summary>
		/// For the final wave, this sends the win to the server, plays the end cinematic, waits for
		/// the reward sync and then shows the victory, a story or the chest. For other waves, it
		/// starts the walk to the next wave and heals living heroes.
		/// </summary>
		public IEnumerator iWinBattle(bool isFinal)
		{
			if (isFinal)
			{
				//FTUE Resultado mision ganas (win)
				Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.win, mLevelSetup.levelKey);

				if (mLevelSetup != null)
					mLevelSetup.battleWon = true;

				if (bSendMissionEvents)
				{
					Analytics.Send_MissionCompleted(mLevelSetup.enemies, continues);
				}

				App.ResetTimeScale();
				nodeCanvas.runtimeHUD.SetActive(false);
				nodeCanvas.optionButtons.SetActive(false);

				// Avoid death Animation for boss
				foreach (ActorInstance enemy in iEnemies)
				{
					if(enemy == null)
					{
						continue;
					}
					if(enemy.animIDs.fatalityBoss == null && enemy.IsBoss())
					{
						Debug.Log ("Este Boss no tiene 'fatalityBoss', hace la animación de muerte en diferido");
						enemy.DeadAnim(FatalityFX.none);
					}
				}

				Dictionary<string, object> param = new Dictionary<string, object>();
				
				string dropsJSON = "{}";
				string levelKey = "test";
				if(mLevelSetup != null)
				{
					dropsJSON = Util.JSON_Serialize(mLevelSetup.drops);
					levelKey = mLevelSetup.levelKey;
					if(levelKey == string.Empty)
					{
						levelKey = "undefined";
					}
					
					if(Constants.LEVELKEY_ONLINE.CompareTo(levelKey) == 0 ||  Constants.LEVELKEY_ONLINE_REVENGE.CompareTo(levelKey) == 0)
					{
						param.Add("rivalID", mLevelSetup.rivalID);
						param.Add("arenaMatchID", mLevelSetup.arenaMatchID);
					}
					else
					if (Constants.LEVELKEY_ONLINE_NPC.CompareTo(levelKey) == 0 )
					{
						string rivalID = mLevelSetup.rivalID.Substring(4);
						param.Add("rivalID", rivalID);
					}
					else if(Util.isLevelTower(levelKey))
					{
						// Show Hero stats on tower
						Dictionary<string, TowerHeroInfo> towerInfo = new Dictionary<string, TowerHeroInfo>();
						if(mLevelSetup != null && mLevelSetup.heroes != null)
						{
							bool found;
							TowerHeroInfo info;
							foreach (HeroData h in mLevelSetup.heroes)
							{
								found = false;
								info = new TowerHeroInfo();
								if(iHeroes != null)
								{
									foreach (ActorInstance i in iHeroes)
									{
										if(i == null)
										{
											continue;
										}
										if (i.UID.CompareTo(h.UID) == 0)
										{
											found = true;
											info.hp = Math.Max(0f, i.stats.HP * 100f / i.stats.maxHP);
											if (info.hp > 0f)
											{
												info.coolDowns = new int[i.stats.skills.Length - 1];
												for (int loop = 1; loop < i.stats.skills.Length; loop++)
												{
													HeroSkill s = i.stats.TryGetSkill(loop);
													info.coolDowns[loop - 1] = (s != null) ? s.runtime.coolDown : -1;
												}
											}
											break;
										}
									}
								}
								
								if (!found)
								{
									info.hp = 0f;
								}
								
								towerInfo[h.UID] = info;
							}
						}
							
						// Prepare info by Enemy
						List<TowerHeroInfo> towerEnemies = new List<TowerHeroInfo>();
						if(iEnemies != null)
						{
							foreach (ActorInstance e in iEnemies)
							{
								TowerHeroInfo info = new TowerHeroInfo();
								if (e == null)
								{
									info.hp = 0f;
								}
								else
								{
									info.hp = Math.Max(0f, e.stats.HP * 100f / e.stats.maxHP);
									if (info.hp > 0f)
									{
										info.coolDowns = new int[e.stats.skills.Length - 1];
										for (int loop = 1; loop < e.stats.skills.Length; loop++)
										{
											HeroSkill s = e.stats.TryGetSkill(loop);
											info.coolDowns[loop - 1] = (s != null) ? s.runtime.coolDown : -1;
										}
									}
								}
								towerEnemies.Add(info);
							}
						}
						
						param.Add ("towerHeroes", Util.JSON_Serialize(towerInfo));
						param.Add ("towerEnemies", Util.JSON_Serialize(towerEnemies));
					}
				}
				
				// Battle logs
				param.Add ("resume", battleLog.getResume ());
				if(mLevelSetup != null && !Util.isLevelOnline(mLevelSetup.levelKey))		// Do not clear logs, used on Achievements
				{
					battleLog.Clear ();
				}
				param.Add ("info", battleLog.getJSON());
				
				param.Add("level", levelKey);
				param.Add("tutorial", App.getTutorialManager().isActive() ? 1 : 0);
				param.Add("drops", dropsJSON);
				param.Add("heroList", getJSON_HeroesStatus());
				param.Add("completed", 100);


                // The quest event is skipped during the tutorial, but quest progress is saved in
                // both cases.
                if (!App.getTutorialManager().isActive())
					App.getQuests().OnEvent("mission", levelKey, 1);
				App.getQuests().SaveProgress (false);
				// Operacion destructiva en el servidor.
				App.getNetworkManager().queryEvent("claimLevelReward", param, levelKey, 0.2f);
				
				// Esperar a que termine la cinematica final
				if (endLevelCinematic)
				{
					nodeCamera.SetActive(false);

					endLevelCinematic.StartActivation(nodeCanvas);
					yield return new WaitForSeconds(endLevelCinematic.timeOut);
					
					endLevelCinematic.FinishActivation();
					
					nodeCamera.FinishTransition();
					nodeCamera.SetActive(true);
				}
				
				// Esperar a que termine la sincronizacion con el servidor!
				while (!mRewardClaimed)
				{
					yield return null;
				}

				yield return new WaitForSeconds(0.25f);
				
				// Abrir el cofre
				if(Util.isLevelOnline(mLevelSetup.levelKey) )
				{
					yield return new WaitForSeconds(1f);
					OnLevelFinished();
				}
				else if ( App.getStory().hasStory(mLevelSetup.levelKey, false))
				{
					nodeCanvas.story.showStory(mLevelSetup.levelKey, false);
				}
				else
				{
					yield return new WaitForSeconds(dropChestDelay);
					// Activar el cofr
					nodeChest.gameObject.SetActive(true);
				}
			}
			else
			{	
				yield return new WaitForSeconds(0.25f);
				SetCutSceneMode(true);
				foreach (ActorInstance hero in iHeroes)
				{
					if(hero == null)
					{
						continue;
					}
					
					if(hero.IsDead())
					{
						continue;
					}

					if(hero.teamID != TeamEnum.heroes)
					{
						continue;
					}

					// Living heroes regain 10% of maxHP between waves, capped at maxHP. For
					// example, 300 out of 1000 becomes 400, and 950 out of 1000 becomes 1000.
					hero.stats.HP = Mathf.Clamp(hero.stats.HP+(hero.stats.maxHP*10f)*0.01f,0, hero.stats.maxHP);
					hero.UpdateHUD (true);
					
					foreach (HeroSkill sk in hero.stats.skills)
					{
						// Each positive cooldown drops by one turn and never goes below 0.
						if(sk.runtime.coolDown > 0)
						{
							sk.runtime.coolDown--;
						}
					}
				}
			}


			yield return null;
		}

		public void DoWinAnimations()
		{
			StartCoroutine(iDoWinAnimations());
		}

		/// <summary>
		/// Waits 0.25 s before each slot, including null ones, so the heroes celebrate one after
		/// another.
		/// </summary>
		IEnumerator iDoWinAnimations()
		{
			foreach (ActorInstance hero in iHeroes)
			{
				yield return new WaitForSeconds(0.25f);
				if(hero == null)
				{
					continue;
				}
				if(!hero.IsDead())
				{
					hero.WinAnim();
				}
			}
		}

		/// <summary>
		/// Creates an enemy from opHeroInfo at the current wave's enemy slot and writes it into
		/// iEnemies[index], which must already exist. opHeroInfo must not be null.
		/// CreateEnemyInstance is called without SpawnExtra and without list insertion. The new
		/// enemy starts with an attack bar value of 100.
		/// </summary>
		public ActorInstance ResurrectEnemyZombie(int index, SavedHeroInfo opHeroInfo)
		{
			Debug.Log("Resurrect Enemy BattleID:" + mBattleID);

			int numInstances = iEnemies.Count;
			if(index < 0 || index >= numInstances)
			{
				Debug.LogWarning("<b>ResurrectEnemy</b> - Invalid Enemy Index #" + index + " to resurrect.\nMax:" + numInstances);
				return null;
			}

			BattleSpawnNodes battleSlot = mBattleSpawns.TryGetValue(mBattleID);
			if(battleSlot == null)
			{
					Debug.LogWarning("<b>ResurrectEnemy</b> - Invalid Spawn Point for Enemy #" + index + "\nBattleID:" + mBattleID);
					return null;
			}

			// A "ResurrectHero" avatar object is created under the heroes node at the enemy slot
			// position.
			GameObject goAvatar = Instantiate<GameObject> ( VResources.Load<GameObject>("Objects/ResurrectHero"));
			goAvatar.name = "enemy-" + index;
			goAvatar.transform.SetParent (nodeHeroesInstances.transform,false);
			Transform slot = battleSlot.getEnemySlot(index);
			if(slot != null)
			{
				goAvatar.transform.position = slot.position;
			}
			if (slot == null)
			{
				Debug.Log ("COMOR!");
			}
			goAvatar.SetActive(true);
			
			MissionEnemy me = new MissionEnemy(opHeroInfo.key,opHeroInfo.level,opHeroInfo.tier,opHeroInfo.evolve,opHeroInfo.skills,null,null);
			ActorInstance newEnemy = CreateEnemyInstance(null, "Enemy-" + index, 
				nodeEnemiesInstances.transform, slot, 
				me, nodeCanvas.runtimeHUD.transform, index, false, false);
			if(newEnemy == null)
			{
				Debug.LogWarning("<b>ResurrectEnemy</b> - Invalid Spawn Point for Hero #" + index + "\nBattleID:" + mBattleID);
				return null;
			}

			newEnemy.SetAttackBar (100f);

			this.iEnemies[index] = newEnemy;
			return newEnemy;

		}

		

		/// <summary>
		/// Replaces the hero at an existing slot of iHeroes with a new instance built on a
		/// "ResurrectHero" avatar at the current wave's hero slot. It uses the same debug-mode rule
		/// as InitialSetup. The new hero starts with an attack bar value of 100.
		/// </summary>
		public ActorInstance ResurrectHero(int index, SavedHeroInfo opHeroInfo)
		{

			Debug.Log("Resurrect Hero BattleID:" + mBattleID);
			int numInstances = iHeroes.Count;
			if(index < 0 || index >= numInstances)
			{
				Debug.LogWarning("<b>ResurrectHero</b> - Invalid Hero Index #" + index + " to resurrect.\nMax:" + numInstances);
				return null;
			}

			BattleSpawnNodes battleSlot = mBattleSpawns.TryGetValue(mBattleID);
			if(battleSlot == null)
			{
				Debug.LogWarning("<b>ResurrectHero</b> - Invalid Spawn Point for Hero #" + index + "\nBattleID:" + mBattleID);
				return null;
			}

			// Get instance from the hData
			bool heroDebugMode = mBattleEvents != null && mBattleEvents.GetHeroDebugMode();

			if( mLevelSetup.tryGetHero(0) != null )
			{
				heroDebugMode = false;
			}
			
			HeroData hd = mLevelSetup.tryGetHero(index);

			// instancing avatar
			GameObject goAvatar = Instantiate<GameObject> ( VResources.Load<GameObject>("Objects/ResurrectHero"));
			goAvatar.name = "hero-" + index;
			goAvatar.transform.SetParent (nodeHeroesInstances.transform,false);
			Transform slot = battleSlot.getHeroSlot(index);
			if(slot != null)
			{
				goAvatar.transform.position = slot.position;
			}
			goAvatar.SetActive(true);


			ActorInstance newHero = CreateHeroInstance(hd, goAvatar, nodeCanvas.runtimeHUD.transform, index, heroDebugMode,opHeroInfo);
			if(newHero == null)
			{
				Debug.LogWarning("<b>ResurrectHero</b> - Invalid Spawn Point for Hero #" + index + "\nBattleID:" + mBattleID);
				return null;
			}

			newHero.SetAttackBar (100f);
			this.iHeroes[index] = newHero;

			return newHero;
		}
		
		// Call this function after DoBattleFinish
		// Called when closing Chest 3d
		public void OnLevelFinished()
		{
			Time.timeScale = 1f;
			
			mStatus = LevelStatus.FINISHING;
			nodeCanvas.runtimeHUD.SetActive(false);
			nodeCanvas.ShowBattleUI(null);
			nodeCanvas.optionButtons.SetActive(false);

			if(App.verbose)
			{
				Debug.Log ("<b>LEVEL FINISHED!</b>\n");
			}
			
			nodeCanvas.nodeVictory.gameObject.SetActive (true);
			if (!nodeCanvas.nodeVictory.Open (mLevelRewards, mLevelSetup == null ? null : mLevelSetup.levelKey))
			{
				OnAction ("home");
			}

            if (battleLog != null)
                battleLog.Clear();
        }

		internal void AddBattleLog(HeroHit hit)
		{
			if (battleLog != null)
				battleLog.add (hit);
		}
		internal void AddBattleLog(string str)
		{
			if (battleLog != null)
				battleLog.add(str);
		}

		/// <summary>
		/// Clears the removed actor's slot and notifies every other non-null actor of the removal.
		/// The first enemy removed in a wave also sends the kill analytics event.
		/// </summary>
		public void OnInstanceRemoved(ActorInstance instance)
		{
			for (int i = 0; i < iHeroes.Count; i++)
			{
				if(iHeroes[i] == null)
				{
					continue;
				}
				
				if(iHeroes[i] == instance)
				{
					iHeroes[i] = null;
					
					if(mBattleEvents)
					{
						mBattleEvents.OnAllyDead();
					}
				}
				else
				{
					// Notificar
					iHeroes[i].OnInstanceRemoved(instance);
				}
				
			}
			for (int i = 0; i < iEnemies.Count; i++)
			{
				if(iEnemies[i] == null)
				{
					continue;
				}
				
				if(iEnemies[i] == instance)
				{
					iEnemies[i] = null;
					
					// Evento de primera baja de un enemigo
					if (waveFirstKill)
					{
						waveFirstKill = false;
						Analytics.send_FTUEWaves(mLevelSetup.levelKey, mBattleID, true);
					}

					if(mBattleEvents)
					{
						mBattleEvents.OnEnemyDead();
					}
				}
				else
				{
					// Notificar
					iEnemies[i].OnInstanceRemoved(instance);
				}
				
			}
		}
		
		/// <summary>
		/// Each counter receives the difference between the saved total and the value it shows. For
		/// example, saved gold 1500 shown as 1200 adds 300.
		/// </summary>
		public override void SyncUI(ServerRewards serverRewards, bool showFX)
		{
			SaveGame sg = App.getSaveGame();

			nodeCanvas.goldCounter.onCoinReceived(App.getNID(), sg.getGold() - nodeCanvas.goldCounter.value, showFX);
			nodeCanvas.gemCounter.onCoinReceived(App.getNID(), sg.getGems() - nodeCanvas.gemCounter.value, showFX);
			nodeCanvas.energyCounter.onCoinReceived(App.getNID(), sg.getEnergy() - nodeCanvas.energyCounter.value, showFX);
		}
		
		/// <summary>
		/// On a "noEnoughGems" error, the player can go to the gem shop or give up, which sends the
		/// loss. Other errors show the retry modal. Successful responses are handled by query name,
		/// and the base runner is always called at the end.
		/// </summary>
		public override bool OnNetworkResponse (string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
		{
			string err = response.Error;
			
			if (!string.IsNullOrEmpty (err))
			{
				if (err == "noEnoughGems")
				{
					Debug.Log ("No EnoughGems. Send to store");
					App.ShowModalPanel (App.T ("error"),
					                         App.T ("rechargeGems"),
					                         App.T ("yes"),
					                         delegate {
						ShopManager.Open ("gems_recharge");
					},
                                             App.T ("no"),
                                             delegate {
                        OnAction("noContinueGame");
						},
					                         ModalPanelManager.Avatar.COLONELERROR,
					                         "gems"
					                         );
					return base.OnNetworkResponse(query, response, uid, sReward);
				}
				else
				{
					App.getNetworkManager().ShowRetryModal();
				}
			}
			else
			{
				switch (query)
				{
				case "buyItemIAP":
					App.ShowModalPanel (App.T ("purchase"),
					                    App.T ("purchaseConfirm"), ModalPanelManager.Avatar.COLONEL);
					EventCanvas.FindAndClose ();
					break;
				
				case "continueGame":
					// A paid continue counts the continue, applies and displays its rewards, and
					// then revives the heroes.
					this.continues++;
					
					// Resurrect Player!
					this.mLevelRewards = Util.JSON_Deserialize<ServerRewards>(response.Data);
					
					App.getSaveGame ().applyRewards (this.mLevelRewards);
					this.SyncUI (this.mLevelRewards, true);
					
					StartCoroutine (iSendResurrectionBattle ());
					break;
				case "claimLevelReward":
					// Any rewards are stored. Arena rewards are applied when present, and
					// mRewardClaimed releases the waiting coroutine. The "tutorialAlpha" uid also
					// advances the tutorial.
					this.mLevelRewards = Util.JSON_Deserialize<ServerRewards> (response.Data);
					
					if (this.mLevelRewards != null)
					{
						if (this.mLevelRewards.arena != null)
						{
							App.getArenaPlayer().applyServerRewards (this.mLevelRewards);
						}
					}
					mRewardClaimed = true;
					TutorialManager tm = App.getTutorialManager( );
					if(uid.CompareTo("tutorialAlpha") == 0 )
					{
						tm.SetStatus(TutorialManager.MainSteps.Inbox, false, true);
					}
					break;
				case "RuneManager":
					GameObject tooltipObject = GameObject.Find("TMP-CanvasToolTipReward");
					if (tooltipObject)
					{
						TooltipReward tooltip = tooltipObject.GetComponent<TooltipReward>();
						if (tooltip)
						{
							tooltip.Close();
						}
					}
					break;
				
				}
				
				
			}
			
			return base.OnNetworkResponse (query, response, uid, sReward);
		}
		
		
		public override bool OnAction (string key, GameObject sender)
		{
			// BattleEvents sees every action before it is handled here. Unknown keys are logged
			// and still return true.
			if(mBattleEvents)
			{
				mBattleEvents.OnBeforeAction(key, sender);
			}
			
			switch (key)
			{
            case "home":
				MapManager._missionKey = null;
					Analytics.ftueVariant = 2; //no replay, no next, only return
					Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.end, mLevelSetup.levelKey);

					//Analytics rutas
					Analytics.Send_Navigation(Analytics.paramScreen.menu);

					if (! checkEndGameSplash(mLevelSetup.levelKey, "Menu"))
					{
						string[] param = null;
						// For event levels, the second dash field is passed to the menu. For
						// example, "event-5" becomes {"openEvent","5"}.
						if (Util.isLevelEvent(mLevelSetup.levelKey))
						{
							string[] aux = mLevelSetup.levelKey.Split('-');
							if (aux != null && aux.Length > 1)
							{
								param = new string[2]{ "openEvent", aux[1] };
							}
						}
						MenuManager.Open(param);
					}

					return true;
			case "map":
				MapManager._missionKey = null;
					Analytics.ftueVariant = 2; //no replay, no next, only return
					Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.end, mLevelSetup.levelKey);

					//Analytics rutas
					Analytics.Send_Navigation(Analytics.paramScreen.battleMap);

					if (! checkEndGameSplash(mLevelSetup.levelKey, "Map"))
					{
						LoadSceneAsync("Map");
					}

					return true;
				case "replay":
					// The current mission key is kept so the map opens this mission again.
					MapManager._missionKey = mLevelSetup.levelKey;
					Analytics.ftueVariant = 0; //only replay
					Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.end, mLevelSetup.levelKey);

					//Analytics rutas
					Analytics.Send_Navigation(Analytics.paramScreen.missionOverview);

					LoadSceneAsync("Map");
					return true;
				case "forward":
			{
					MapManager._missionKey = null;
					// Expects a "chapter-quest-mission" key and increments the mission. For
					// example, "history-3-4" becomes "history-3-5". The new key is used only if
					// that mission exists.
					string[] tempStrArr = mLevelSetup.levelKey.Split('-');
					string currChapter = tempStrArr[0];
					int tempQuest = Convert.ToInt32(tempStrArr[1]);
					int currMission = Convert.ToInt32(tempStrArr[2]) +1;
					string nextMission = currChapter + "-" + tempQuest + "-" + currMission;

					if (App.getChapterList().checkExistMission(nextMission))
					{
						MapManager._missionKey = nextMission;
					}

					Analytics.ftueVariant = 1; //replay and next
					Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.end, mLevelSetup.levelKey);

					//Analytics rutas
					Analytics.Send_Navigation(Analytics.paramScreen.missionOverview);

					LoadSceneAsync("Map");
					return true;
			}
				case "skill":
			{
					// The selection is set, the selected button is clicked, and the selection is
					// set again with the same attack.
					BattleButton b = sender.GetComponent<BattleButton>();
					if (b)
					{
						BattleButtonGroup g = nodeCanvas.battleButtons;
						if(mBattleEvents)
						{
							mBattleEvents.OnShowBattleButtonsTips();
						}
						
						g.SetSelection(b.AttackID, false);
						BattleButton s = g.GetSelected();
						if (s)
						{
							s.onClick();
						}
						
						g.SetSelection(b.AttackID);
					}
					return true;
			}
			case "noContinueGame":
					StartCoroutine(iSendLostBattle());
					return true;
				case "endOnlineMatch":
					MapManager._missionKey = null;
					Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialEnd);

					//Analytics rutas
					Analytics.Send_Navigation(Analytics.paramScreen.menu);

					LoadSceneAsync("Arena");
					return true;
			case "endTower":
				MapManager._missionKey = "tower";
				
				// Cargar la pantalla donde inicia la tower
				LoadSceneAsync("Map");

				//Analytics rutas
				Analytics.Send_Navigation(Analytics.paramScreen.tower);

				return true;
			}
			
			Debug.LogFormat ("<b>BattleManager OnAction({0},{1})</b>\n", key, sender == null?"sender?": sender.name);
			
			return true;
		}

		/// <summary>
		/// true starts turns after the intro story shown in SpawnEnemies; false activates the chest
		/// after the outro story shown in iWinBattle.
		/// </summary>
		public void closeStory(bool start = true)
		{
			if(start)
			{
				turnManager.startNextTurn(0.15f);	
			}
			else
			{
				nodeChest.gameObject.SetActive(true);
			}

		}

		/// <summary>
		/// Acts only on keys with at least three dash-separated parts whose chapter is not "event".
		/// The mission number is incremented first, so the check of 7 matches mission 6. For
		/// example, "history-8-6" shows the normal-mode congratulations once, stored in
		/// PlayerPrefs, and then loads nextScreen. It returns true when the dialog takes over
		/// navigation.
		/// </summary>
		public bool checkEndGameSplash(string levelKey, string nextScreen)
		{
			string[] aux = levelKey.Split('-');
			
			if (aux.Length > 2)
			{
				string chapterKey = aux[0];
				if (chapterKey == "event")
				{
					return false;
				}
				
				int questKey = Convert.ToInt32 (aux[1]);
				int missionKey = Convert.ToInt32 (aux[2]) + 1;
				
				//Comprobamos si se ha completado la historia en modo normal, si no se ha visto aún la pantalla
				if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_END_NORMALMODE) && chapterKey.CompareTo("history") == 0 && 
				    questKey == 8 && missionKey == 7) //Parece que "missionKey += 1;" al principio está cambiando el valor real
				{
					PlayerPrefs.SetInt(Constants.PLAYER_PREFS_END_NORMALMODE, 1);
					PlayerPrefs.Save();
					
					// Show congrats
					App.ShowModalPanel(
						App.T ("endGameNormal_Title"),
						App.T ("endGameNormal_Body"),
						App.T ("ok"), 
						delegate {
							LoadSceneAsync (nextScreen);
						}, 
						ModalPanelManager.Avatar.COLONEL
						);
					
					return true;
				}								
				else if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_END_HARDMODE) && chapterKey.CompareTo("history_1") == 0 && 
				         questKey == 8 && missionKey == 7) //Parece que "missionKey += 1;" al principio está cambiando el valor real
				{
					PlayerPrefs.SetInt(Constants.PLAYER_PREFS_END_HARDMODE, 1);
					PlayerPrefs.Save();
					
					// Show congrats
					App.ShowModalPanel(
						App.T ("endGameHard_Title"), 
						App.T ("endGameHard_Body"),
						App.T ("ok"), 
						delegate {
							LoadSceneAsync (nextScreen);
						},
						ModalPanelManager.Avatar.COLONEL
						);

					return true;
				}								
				else if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_END_HELLMODE) && chapterKey.CompareTo("history_2") == 0 && 
				         questKey == 8 && missionKey == 7) //Parece que "missionKey += 1;" al principio está cambiando el valor real
				{
					PlayerPrefs.SetInt(Constants.PLAYER_PREFS_END_HELLMODE, 1);
					PlayerPrefs.Save();
					
					// Show congrats
					App.ShowModalPanel(
						App.T ("endGameHell_Title"), 
						App.T ("endGameHell_Body"),
						App.T ("ok"), 
						delegate {
							LoadSceneAsync (nextScreen);
						}, 
						ModalPanelManager.Avatar.COLONEL
						);
					
					return true;
				}
			}
			
			return false;
		}
        /// <summary>
        /// eventName is split on '_' into an action and a target. For example, "close_gems" gives
        /// action "close" and target "gems". Opening an overlay hides the victory screen. Closing
        /// one shows it again after type-specific steps, and a "gems" target runs the loss path.
        /// The base class receives only the action.
        /// </summary>
        public override void OnOverlayEvent(string eventName, string overlayType = "")
        {
            if (string.IsNullOrEmpty(eventName))
                return;
            string[] aux = eventName.Split('_');
            string action = Util.TryGetValue(aux, 0);
            string target = Util.TryGetValue(aux, 1);

            // A mystery card overlay only restores the game speed from settings.
            if (overlayType.CompareTo("mysteryCard") == 0)
            {
                App.SetTimeScale(App.getSettings().Speed);
                return;
            }


            if (action.CompareTo("open") == 0)
            {
                if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("lvlUp") == 0)
                {
                    nodeCanvas.nodeVictory.levelingUP = true;
                }
                nodeCanvas.nodeVictory.Hide();
            }
            if (action.CompareTo("close") == 0)
            {


                if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("chest3D") == 0)
                {
                    nodeCanvas.nodeVictory.OnChestClosed();
                    return;
                }

                if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("bossCanvas") == 0)
                {
                    App.getTutorialManager().showMsg();
                    App.getSaveGame().applyRewards(mLevelRewards);
                }

                if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0)
                {
					Analytics.Send_Navigation (Analytics.paramScreen.battle);
                }

                if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("lvlUp") == 0)
                {
                    nodeCanvas.nodeVictory.levelingUP = false;
                }
                nodeCanvas.nodeVictory.UnHide();

                if (target != null)
                {
                    switch (target)
                    {
                        case "gems":
                            DoBattleFinish(TeamEnum.enemies);
                            break;
                    }
                }
            }
            base.OnOverlayEvent(action, string.Empty);
        }
        /// <summary>
        /// Each tutorial step is allowed or blocked from the latest level rewards. Steps not listed
        /// here return false.
        /// </summary>
        public override bool isValid(TutorialManager.MainSteps step)
		{
			switch (step)
			{
			case TutorialManager.MainSteps.FreeCards:
				if (mLevelRewards == null)
					return false;
				return mLevelRewards.gotTutorialCube();
				
			case TutorialManager.MainSteps.BasicHero:
				if (mLevelRewards == null)
					return false;
				return mLevelRewards.gotNewHero();
				
			case TutorialManager.MainSteps.BackToBattleConfirm:
				return (mLevelRewards != null);
				
			case TutorialManager.MainSteps.ThirdMissionConfirm:
			case TutorialManager.MainSteps.DefeatTip:
				return true;
				
			case TutorialManager.MainSteps.NanoChipReward:
				return mLevelRewards.gotNanochip();
			}
			
			return false;
		}

		public void OnAction (string key)
		{
			this.OnAction (key, null);
		}

		internal bool isLastBattle()
		{
			// True at the last index or beyond. With 3 waves, mBattleID 2 is the last battle.
			if (mBattleID >= mBattleSpawns.Length - 1)
			{
				return true;
			}
			
			return false;
		}




		public override bool OnAvatarUpdated(string playerID, Sprite newSprite)
		{
			if(nodeCanvas.nodeVictory)
			{
			    nodeCanvas.nodeVictory.OnAvatarUpdated(playerID, newSprite);
			}

			return base.OnAvatarUpdated(playerID, newSprite);
		}
	}
}
