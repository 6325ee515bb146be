using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace Core.UI.Windows.victory
{
	[AddComponentMenu("[ PeltaVex ]/UI/Windows/victory/victoryWindow")]
	public class VictoryWindow : MonoBehaviour
	{
		//################## PUBLIC VARIABLES ##################//
		#region PUBLIC VARIABLES

		[Header("Areas")]
		/// <summary>
		/// Zona de XP y barra progreso
		/// </summary>
		public Transform currencyArea;
		/// <summary>
		/// Zona de las estrellas de victoria
		/// </summary>
		public StarsManager victoryArea;
		/// <summary>
		/// Zona de esg. SÓLO PARA HIDE/UNHIDE, NO HAY QUE OCULTAR ESTO ANTES.
		/// </summary>
		public GameObject centralArea;

		[Header("For Hide/UnHide")]
		/// <summary>
		/// Zona de esg. SÓLO PARA HIDE/UNHIDE, NO HAY QUE OCULTAR ESTO ANTES.
		/// </summary>
		public GameObject victoryWindow;
		public Animator victoryWindowAnimator;
		public List<GameObject> hideOnDefeat;
		public List<GameObject> hideOnLevelUp;

		[Header("Texts")]
		public Text resultText;

		[Header("Sounds")]
		public AudioClip soundAwardsSmall;
		public List<AudioClip> soundCounterList;
		public AudioClip soundShowButtons;
		public AudioClip soundVictory;
		public AudioClip soundDefeat;
		[Header("Misc")]
		public AudioClip musicVictory;
		public AudioClip musicDefeat;

		[Header("Currency")]
		public Text gold;
		public Text energy;
		public Text gems;

		[Header("Heroes")]
		public Transform heroInstances;
		public HeroTemplate heroTemplate;
		public float heroSpace = 128.0f;

		[Header("OnlinePlayer")]
		public Transform onlineInstances;
		private List<OnlineWinTemplate> onlineRuntimeList;

		[Header("Online Normal Mode")]
		public OnlineWinTemplate onlineTemplateWIN;
		public OnlineWinTemplate onlineTemplateLOSE;

		[Header("Online NPC Mode")]
		public OnlineWinTemplate onlineTemplateWIN_NPC;
		public OnlineWinTemplate onlineTemplateLOSE_NPC;

		[Header("Chapter Progress")]
		public Transform chapterProgressPanel;
		public ChapterProgressReward chapterProgressReward;

		[Header("XPBoost")]
		public GameObject xpBoostGO;

		[Header("Chest")]
		public Transform rewardChestPanel;

		[Header("Buttons")]
		public Transform buttons;

		[Header("Misc")]
		public int stars = 1;
		bool mShowHelpDialog = false;

		[Header("Time")]
		[Range(0, 1.0f)]
		public float xpBoostDelay = 0.8f;
		[Range(0, 1.0f)]
		public float heroInstanceDelay = 0.1f;
		[Range(0, 5.0f)]
		public float currencyDelay = 0.5f;
		[Range(0, 5.0f)]
		public float rewardsStartDelay = 2.0f;
		[Range(0, 1.0f)]
		public float rewardsInstanceDelay = 0.5f;
		[Range(0, 5.0f)]
		public float buttonsStartDelay = 2.0f;

		[Header("Runtime Debug - Data")]
		public List<RewardItem> rewardsData;

		public Dictionary<string, int> trainingXP;
		public ServerUnlock unlocked;

		public List<string> heroesUIDs;

		public int startMissionStars;
		public int rewardStars;
		public bool mShowProgress = false;

		public Core.Util.MissionKeyParser mInfo;

		[HideInInspector]
		public bool levelingUP;
		#endregion

		//################## PRIVATE VARIABLES ##################//
		#region PRIVATE VARIABLES

		private int initialGold;
		private int initialEnergy;
		private int initialGems;

		ServerRewards mRewards;
		string mLevelKey;
		#endregion

		//################## UNITY FUNCTIONS ##################//
		#region UNITY FUNCTIONS

		void Awake()
		{
			mShowHelpDialog = false;
			if (victoryArea == null || buttons == null)
			{
				Debug.LogErrorFormat(
					"<b>victoryWindow</b>\n" +
					"No tiene los enlaces a instancias/templates definidos.\n");
				return;
			}

			//Forzará un GC para limpiar todo antes de mostrar la ventana de victoria
			System.GC.Collect();

			App.Init();

			victoryArea.gameObject.SetActive(false);
			if (xpBoostGO) xpBoostGO.SetActive(false);
			if (currencyArea)
			{
				currencyArea.gameObject.SetActive(false);
			}
			if (chapterProgressPanel)
			{
				chapterProgressPanel.gameObject.SetActive(false);
			}

			//Safeguard
			if (rewardChestPanel){
				rewardChestPanel.gameObject.SetActive(false);
			}

			if (heroInstances)
			{
				heroInstances.gameObject.SetActive(false);
			}
			if (heroTemplate)
			{
				heroTemplate.gameObject.SetActive(false);
			}

			if (onlineInstances)
			{
				onlineInstances.gameObject.SetActive(false);
			}
			if (onlineTemplateWIN)
			{
				onlineTemplateWIN.gameObject.SetActive(false);
			}
			if (onlineTemplateLOSE)
			{
				onlineTemplateLOSE.gameObject.SetActive(false);
			}

			if (onlineTemplateWIN_NPC)
			{
				onlineTemplateWIN_NPC.gameObject.SetActive(false);
			}
			if (onlineTemplateLOSE_NPC)
			{
				onlineTemplateLOSE_NPC.gameObject.SetActive(false);
			}

			if (buttons)
			{
				buttons.gameObject.SetActive(false);
			}
			// The window starts inactive, and Open makes it active again.
			gameObject.SetActive(false);

			startMissionStars = 0;
			rewardStars = 0;
			mShowProgress = false;

			mInfo = null;
		}
		#endregion

		//################## PUBLIC FUNCTIONS ##################//
		#region PUBLIC FUNCTIONS
		/// <summary>
		/// Se le pasa un diccionario de recompensas, lo muestra todo : estrellas, avance mapa, ...
		/// </summary>
		/// <param name="_rewards">The rewards.</param>
		public bool Open(ServerRewards _rewards, string _levelKey)
		{
			// The key is kept lowercased for the later comparisons. A null key throws here, before
			// the null check further down.
			mLevelKey = _levelKey.ToLower();

			if (mLevelKey.CompareTo("tutorialalpha") == 0){
				Analytics.send_FTUELandMark(Analytics.ftueLandMark.mockBattleShowRewards);
			}

			Analytics.Send_Navigation(Analytics.paramScreen.reward, string.Empty);

			float openDelay = 2.5f;
			mRewards = _rewards;

			if (_rewards == null)
			{
				Debug.LogError("VictoryWindow: Open without rewards...\n");
				return false;
			}

			// Missing lists are replaced with empty ones, so later loops run zero times instead of
			// failing.
			rewardsData = (_rewards.rewards == null) ? new List<RewardItem>() : _rewards.rewards;
			trainingXP = (_rewards.training == null) ? new Dictionary<string, int>() : _rewards.training;
			unlocked = _rewards.unlocked;
			if (_rewards.heroes != null)
			{
				heroesUIDs = new List<string>(_rewards.heroes.Keys);
			}
			else
			{
				heroesUIDs = new List<string>();
			}

			gameObject.SetActive(true);

			rewardStars = App.getSaveGame().getRewardsStars(_rewards);

			RewardItem rewardInfo = App.getSaveGame().getRewardsStarsItem(_rewards);
			if (rewardInfo != null)
			{
				var mSavedMissionInfo = App.getSaveGame().getMission(rewardInfo.sub);
				if (mSavedMissionInfo != null)
				{
					startMissionStars = mSavedMissionInfo.stars;
				}
			}

			if (Core.Util.isLevelOnline(_levelKey))
			{
				victoryArea.openStars = rewardStars;
				openDelay = 0.5f; //Reducimos este retardo ya que en arena llegan muchos strings por amistad
				// One day works as "never" in practice, so the stars stay until the player closes
				// the screen by hand.
				victoryArea.exitDelay = 3600.0f * 24; //En arena no se pueden ganar mucha cantidad de estrellas simultáneas (6 combates lo sufi) el usuario deberá salir a mano
			}
			else if (Core.Util.isLevelEvent(_levelKey))
			{
				victoryArea.openStars = rewardStars;

				var btnForward = buttons.Find("Forward");
				if (btnForward)
				{
					btnForward.gameObject.SetActive(false);
				}

				var btnMap = buttons.Find("Map");
				if (btnMap)
				{
					btnMap.gameObject.SetActive(false);
				}

				Transform btnReplay = buttons.Find("Replay");
				if (btnReplay && victoryArea.openStars > 0)
				{
					btnReplay.gameObject.SetActive(false);
				}
			}
			else
			{
				// In this branch a defeat gives zero stars, and that hides Forward, shortens
				// exitDelay and makes openDelay 1.35 seconds (2.5 minus 1.15).
				victoryArea.openStars = App.getSaveGame().getRewardsStars(_rewards);

				if (Core.Util.isLevelAtlantis(_levelKey))
				{
					//Eliminamos este botón en las misiones de Atlantis: Evitamos un pete inexplicable (porque no se llegado a saber qué pasa para que pase)
					//Demasiada checkCondition para hacer una simple misión de mier*
					Transform btnReplay = buttons.Find("Replay");
					if (btnReplay && victoryArea.openStars > 0)
					{
						btnReplay.gameObject.SetActive(false);
					}
				}

				if (_levelKey != null)
				{
					Transform btnNext = buttons.Find("Forward");
					if (btnNext != null)
					{
						// Forward is hidden on a defeat or when the chapter list has no next
						// mission after this level.
						if (victoryArea.openStars == 0 || !App.getChapterList().checkExistNextMission(_levelKey))
						{
							btnNext.gameObject.SetActive(false);
						}
					}
				}

				if (victoryArea.openStars == 0)
				{
					victoryArea.exitDelay = 0.15f; //300ms, pero dejamos 50ms para el fadeout
					openDelay -= 1.15f; //El tiempo en el que aparecían las estrellas
				}
			}

			if (victoryArea.openStars == 0)
			{
				foreach(var go in hideOnDefeat)
				{
					go.SetActive( false );
				}
			}

			//Busca info de progreso del mapa y la consume
			try
			{
				for(int i = 0; i < rewardsData.Count; i++)
				{
					var item = rewardsData[i];
					if(item!=null && item.key=="missionStars")
					{
						mInfo = new Core.Util.MissionKeyParser(item.sub);
					}
				}

				if(chapterProgressPanel != null)
				{
					chapterProgressPanel.gameObject.SetActive(false);
					if(mInfo.isHistoryMode)
					{
						if(chapterProgressReward.UpdateInfo(
							mInfo.chapterID,
							mInfo.difficultyID,
							(startMissionStars!=0 || rewardStars<1)? -1 : mInfo.missionID
						))
						{
							mShowProgress = true;
						}
					}
				}

				// With no chapter progress to show, the central area moves down 80 units to fill
				// the space.
				if(centralArea != null && !mShowProgress)
				{
					centralArea.transform.localPosition = new Vector3(0, -80, 0);
				}
			}
			catch(Exception e)
			{
				var textException = e.ToString();
				Debug.LogWarning("Exception in ChapterProgress Level:" + textException);
			}

			{
				var cnv = GetComponent<Canvas>();
				if (cnv && cnv.worldCamera == null) { cnv.worldCamera = Camera.main; }
			}

			App.getTutorialManager().SetCamera();

			initialGold = App.getSaveGame().getGold();
			initialGems = App.getSaveGame().getGems();
			initialEnergy = App.getSaveGame().getEnergy();

			if (victoryArea.openStars < 1)
			{
				App.PlaySound(soundDefeat);

				resultText.text = App.T("levelDefeat");

				//Comprobamos la condición para mostrar el help dialog
				int levelsCompleted = App.getSaveGame().getProgressLevels();
				if (App.verbose) Debug.Log("Levels completed:" + levelsCompleted);

				// The defeat tip is offered only when the save meets the configured requirement.
				// It is turned off when the player config has skipDefeatTip set to "1".
				if( App.getSaveGame().checkRequirement( App.getGameConfigData().gameData.paulovRequirement ) )
					mShowHelpDialog = true;

				if (App.getPlayerConfig("skipDefeatTip") == "1") mShowHelpDialog = false;
			}
			else
			{
				App.PlaySound(soundVictory);
				resultText.text = App.T("levelVictory");
			}

			victoryArea.gameObject.SetActive(true);

			if (onlineTemplateWIN != null)
			{
				// Revenge and NPC online levels never show the defeat tip.
				if( _levelKey == Constants.LEVELKEY_ONLINE_REVENGE || _levelKey == Constants.LEVELKEY_ONLINE_NPC )
					mShowHelpDialog = false;

				StartCoroutine(iHeroProcess(openDelay, 0.15f));
			}
			else
			{
				StartCoroutine(iHeroProcess(openDelay, heroInstanceDelay));
			}

			return true;
		}

		IEnumerator iOnlineProcess(float delay, ArenaMatchDataResult matchResult)
		{
			App.getNetworkManager().clearQueryCache("ArenaManager", "getLog");

			onlineInstances.gameObject.SetActive(true);

			//Carga la animación desactivada...
			var anm = onlineInstances.GetComponent<Animator>();
			anm.enabled = false;

			//Y checkea si esto tiene algun delay configurado... así podemos hacer este delay en bd
			yield return new WaitForSeconds(delay);

			onlineRuntimeList = new List<OnlineWinTemplate>();
			if (matchResult != null)
			{
				// A score below zero means the local player lost, so the rival (index 1) gets the
				// WIN template. NPC duels build only the player's template, by the break after the
				// first pass.
				bool isDuelNPC = (matchResult.mode == "onlineNPC");
				int winnerID = 0;

				if (matchResult.myScore<0)
				{
					winnerID = 1;
				}

				for (int i = 0; i < 2; i++)
				{
					OnlineWinTemplate go = null;
					float xpos = 0.0f;

					if (!isDuelNPC)
					{
						if (winnerID == i)
						{
							go = Instantiate(onlineTemplateWIN) as OnlineWinTemplate;
						}
						else
						{
							go = Instantiate(onlineTemplateLOSE) as OnlineWinTemplate;
						}
					}
					else
					{
						//En NPC SÓLO se muestra el template del jugador
						//-> queremos que la inhabilidad del NPC no sea mostrada!
						//-> evita comentarios en pelotas!

						if (winnerID == i)
						{
							go = Instantiate(onlineTemplateWIN_NPC) as OnlineWinTemplate;
						}
						else
						{
							go = Instantiate(onlineTemplateLOSE_NPC) as OnlineWinTemplate;
						}
					}

					if (i == 0)
					{
						xpos = -200.0f;
					}
					else
					{
						xpos = 220.0f;
					}

					if (isDuelNPC)
					{
						if (i != 0) break; //No agregamos el resto de template
					}



					//Instancia el template
					go.name = "Player:" + i;
					go.gameObject.SetActive(false);
					go.transform.localPosition = new Vector3(xpos, -19, 0);
					go.transform.SetParent(onlineInstances, false);

					onlineRuntimeList.Add(go);

					//Seteamos los datos acordes
					if (i == 0)
					{
						go.Setup(Color.green,
							App.getSaveGame().getPlayerLevel(),
							App.getNetworkManager().displayName,
							(!isDuelNPC)?matchResult.myGold:matchResult.myGems,
							matchResult.myScore,
							matchResult.myHonor,
							matchResult.myClanPoints,
							App.getSaveGame().getPlayerID());
					}
					else
					{
						if (!isDuelNPC)
						{
							// The rival's gold and score are shown as the negatives of the local
							// player's values, because the match result only carries the local
							// side.
							go.Setup(Color.red, //El enemigo no puede ganar Honor
								matchResult.rivalLevel,
								matchResult.rivalName,
								-matchResult.myGold,
								-matchResult.myScore,
								0,
								0,
								matchResult.rivalID);
						}
					}

					// Waiting a frame between instances lets each template finish setting up
					// before the next one is created.
					yield return null; //Esperar 1 frame!
				}
			}

			//Esperamos un poquito antes de activar la animación...
			//Activa la animación para que los templates ya instanciados salgan por animación a la posición de los mísmos prefabs en escena
			yield return null;
			// The animator stays off until every template is parented and placed, so it animates
			// them from their start positions and not from where they were instantiated.
			anm.enabled = true;

			//Y finalmente ejecuta el method Start de los templates para que inicialicen acordemente los valores semánticos
			foreach (OnlineWinTemplate goo in onlineRuntimeList)
			{
				goo.DoStart();
			}

			/*Ahora se aplican rewards cuando los enseñamos*/
			mRewards.fromQuery = "claimLevelReward";
			App.getSaveGame().applyRewards(mRewards);

			//Empieza por aquí los botones...
			yield return new WaitForSeconds(buttonsStartDelay);
			buttons.gameObject.SetActive(true);

			Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialRewards);

			BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
			// The level key was lowercased in Open, so the constant is lowercased too before
			// comparing.
			if (!string.IsNullOrEmpty(mLevelKey) && mLevelKey.CompareTo(Constants.LEVELKEY_ONLINE_NPC.ToLower()) == 0 &&
				(bm != null && bm.getBattleEvents() != null))
			{
				/* IMPORTANT!!
				 * The idea is that BattleManager rises this event when spells were done in battle
				 *  so next time opening an NPC arena the new spell will be applyed properly
				 */
				bm.getBattleEvents().OnOpenNPC(false, victoryArea.openStars > 0);
			}

			if(mShowHelpDialog)
			{
				App.getTutorialManager().setDefeatTip( true );
				App.getTutorialManager().showMsg();
			}
		}
		/// <summary>
		/// Corutina para instanciar el Hero y aplicar los datos semánticos correctos (xp, level, tier)
		/// </summary>
		/// <returns>The hero process.</returns>
		/// <param name="delay">Delay.</param>
		/// <param name="heroDelay">Hero delay.</param>
		IEnumerator iHeroProcess(float delay, float heroDelay)
		{
			// The animator is off during the opening delay so that no children start animating
			// before the stars have appeared.
			heroInstances.gameObject.SetActive(true);
			//Carga la animación desactivada...
			var anm = heroInstances.GetComponent<Animator>();
			anm.enabled = false;
			//Y checkea si esto tiene algun delay configurado... así podemos hacer este delay en bd
			yield return new WaitForSeconds(delay);
			//Reactiva la animación..., para que los hijos se animen cuando les toque..
			anm.enabled = true;
			/*Counter*/
			int count = 0;
			// When the player levels up, the level-up sequence must end before music and hero
			// gains start. levelingUP is set from outside, and this waits until it becomes false.
			if (App.getSaveGame().consumeRewardPlayerLevel(ref mRewards))
			{
				//Oculta los templates de FX level UP
				if (hideOnLevelUp != null)
				{
					foreach (var g in hideOnLevelUp)
					{
						g.SetActive(false);
					}
				}

				//Esperamos un poquito antes de activar la animación...
				yield return new WaitWhile(() => { return levelingUP; });
			}

			//Responsable de la música de victoria/defeat
			if (victoryArea.openStars < 1)
			{
				App.getMusicManager().PlayMainAgain(musicDefeat, false);
			}
			else
			{
				App.getMusicManager().PlayMainAgain(musicVictory, false);
			}

			//Cuenta cuantos heroes se están utilizando
			int heroCount = 0;
			foreach(var heroUID in heroesUIDs)
			{
				var info = App.getSaveGame().getSavedHeroInfo(heroUID);
				if (info == null)
				{
					continue;
				}
				heroCount++;
			}

			//Busca la cantidad XP guardada en rewards
			int XP = 0;
			// Centres the row of heroes on zero: with 3 heroes and heroSpace 128, startX is -128,
			// so they sit at -128, 0 and 128. Only heroes with saved info are counted, matching
			// the skip in the placement loop below, so the row stays centred.
			float startX = -(heroCount-1) * heroSpace * 0.5f;
			for(int i = 0; i < rewardsData.Count; i++)
			{
				var item = rewardsData[i];
				if(item!=null && item.key.CompareTo("xp")==0 && item.sub.CompareTo("heroes")==0)
				{
					XP = item.quantity;
					break;
				}
			}

			//En caso de estar activado el booster de xp, muestra el aval
			if (App.getSaveGame().isXPBoosterActive("battle"))
			{
				yield return new WaitForSeconds(0.5f);
				if (xpBoostGO)
				{
					xpBoostGO.SetActive(true);
				}
			}

			/*Hardoneo...*/
			float delayCounter = 0.5f;

			//Recorre les heroes y va instanciando y rellenando datos...
			foreach (var heroUID in heroesUIDs)
			{
				var heroInfo = App.getSaveGame().getSavedHeroInfo(heroUID);
				if (heroInfo == null)
				{
					continue;
				}

				yield return new WaitForSeconds(heroDelay);

				//Comprueba si este héroe ganó xp por entrenar
				int xpTrain;
				// Heroes that did no training are missing from trainingXP, so TryGetValue leaves
				// xpTrain at 0. Their gain is then only the shared battle XP.
				trainingXP.TryGetValue(heroUID, out xpTrain);

				//Instancia un Hero Template el cual mostrará la información sobre el héroe según su UI
				var go = Instantiate(heroTemplate) as HeroTemplate;
				go.name = "HeroUID:" + heroUID;
				go.transform.Translate(startX+count*heroSpace, 0, 0);
				go.transform.SetParent(heroInstances, false);
				go.gameObject.SetActive(true);

				go.Icon.sprite = heroInfo.getIcon();

				// The online win template is the only marker for online mode here. When it is
				// assigned, the XP counter uses 50 steps, and after the heroes the online flow
				// runs instead of the currency flow.
				if (onlineTemplateWIN) //Si tenemos el template en el victoryWindow -> Estamos en ONLINE
				{
					go.counterSteps = 50;
				}

				go.Setup(
					heroInfo.level,
					heroInfo.tier,
					heroInfo.xp,
					XP + xpTrain,
					delayCounter,
					App.getSaveGame().isXPBoosterActive("battle")//Informamos el template del Booster de XP
				);

				count++;
			}

			// In online mode the hero animator is stopped before the online panels run, so the
			// hero group is moved only by the iTween nudge.
			if (onlineTemplateWIN)
			{
				yield return new WaitForSeconds(2.0f);

				//Para la animación
				anm.enabled = false;

				//Operación de process para el OnlineWin
				StartCoroutine(iOnlineProcess(0.25f, mRewards.matchData));

				//Y resalta el HeroInstanceGroup bailándolo
				iTween.MoveAdd(heroInstances.gameObject, new Vector3(0.0f, -5.0f, 0.0f), 2.0f);
			}
			else
			{
				StartCoroutine(iCurrencyProcess(currencyDelay, 0.5f));
			}
			yield break;
		}

		IEnumerator iCurrencyProcess(float delay, float delayCount)
		{
			//Toma los valores actuales
			var totalGold = initialGold;
			var totalEnergy = initialEnergy;
			var totalGems = initialGems;

			gold.text = totalGold.ToString("N0", App.getCultureInfo());
			gems.text = totalGems.ToString("N0", App.getCultureInfo());
			energy.text = totalEnergy.ToString("N0", App.getCultureInfo());

			// The final totals come from the server sync in the rewards, not from initial plus
			// reward. The count-up therefore lands on the stored values even if other changes
			// happened during the battle.
			totalGold = mRewards.syncDB.gold;
			totalGems = mRewards.syncDB.gems;
			totalEnergy = mRewards.syncDB.energy;

			yield return new WaitForSeconds(delay);

			currencyArea.gameObject.SetActive(true);
			yield return new WaitForSeconds(delayCount); //Espera XX seg después oculta la animacion
			// The chest stage is started here but not waited on, so the rewards delay overlaps the
			// currency count-up instead of following it.
			StartCoroutine(iRewardsProcess(rewardsStartDelay, rewardsInstanceDelay));

			float delta = 0;
			float soundDelay = 1.0f;
			int soundID = 0;


			var goldHLG = gold.transform.parent.GetComponent<HorizontalLayoutGroup>();
			var energyHLG = energy.transform.parent.GetComponent<HorizontalLayoutGroup>();
			var gemsHLG = gems.transform.parent.GetComponent<HorizontalLayoutGroup>();

			if (goldHLG) goldHLG.enabled = false;
			if (energyHLG) energyHLG.enabled = false;
			if (gemsHLG) gemsHLG.enabled = false;

			//Do solo depois de 50 ciclos
			for (int i = 0; i < 50; i++)
			{
				delta = (i + 1) / 50f;

				// CeilToInt rounds partial values up, so a gain of 1 already shows the new total
				// once any fraction is past. The text is formatted with the app culture so the
				// digit grouping follows the player's locale.
				gold.text = (Mathf.CeilToInt(Mathf.Lerp(initialGold, totalGold, delta))).ToString("N0", App.getCultureInfo());
				gems.text = (Mathf.CeilToInt(Mathf.Lerp(initialGems, totalGems, delta))).ToString("N0", App.getCultureInfo());
				energy.text = (Mathf.CeilToInt(Mathf.Lerp(initialEnergy, totalEnergy, delta))).ToString("N0", App.getCultureInfo());

				//Sound de carga
				soundDelay += Time.deltaTime;

				// soundDelay starts at 1.0, so the first frame always plays a tick. After that a
				// tick plays whenever one frame has taken more than 0.02 seconds, so the tick rate
				// depends on frame time. The clips in soundCounterList play in turn and wrap back
				// to the first.
				if (soundDelay > 0.02f)
				{
					soundDelay = 0.0f;
					App.PlaySound(Core.Util.TryGetValue(soundCounterList, soundID++));

					if (soundID >= soundCounterList.Count)
					{
						soundID = 0;
					}
				}

				yield return null;
			}
		}

		IEnumerator iRewardsProcess(float delay, float itemDelay)
		{
			yield return new WaitForSeconds(delay);

			if (rewardChestPanel)
			{
				mRewards.fromQuery = "claimLevelReward";
				App.getSaveGame().applyRewards(mRewards);

				// handle cosmus rewards
				bool isCosmusLevel = Core.Util.isLevelCosmus(mLevelKey);
				// Only a victory opens the chest. In that case the buttons appear in OnChestClosed
				// and not here.
				if (victoryArea.openStars > 0)
				{
					rewardChestPanel.gameObject.SetActive(true);
					Chest3DManager.Open(rewardChestPanel, mRewards.rewards, 1, "common", isCosmusLevel);
				}
				else
				{
					if (App.getPlayerConfig("allowOfferEOL") == "1")
					{
						App.getSaveGame().showPendingOffers();
					}

					buttons.gameObject.SetActive(true);
					if(mShowHelpDialog)
					{
						App.getTutorialManager().setDefeatTip( false );
						App.getTutorialManager().showMsg();
					}
				}
			}
			else
			{
				// Without a chest panel the rewards are never applied in this flow, and no
				// analytics event is sent.
				buttons.gameObject.SetActive(true);
				yield break;
			}

			Analytics.send_FTUEMissionResult(Analytics.ftueMissionResult.reward, mLevelKey);
		}
		/// <summary>
		/// Revela la pantalla Victory
		/// </summary>
		public void UnHide()
		{
			if (victoryWindowAnimator == null || victoryWindow == null)
			{
				/* IMPORTANT!!! Tipically happens when LevelLoadUp animation is done.
				 */
				return;
			}

			victoryWindowAnimator.enabled = true;
			victoryWindow.transform.localScale = new Vector3(1, 1, 1);
		}
		/// <summary>
		/// Oculta la pantalla Victory
		/// </summary>
		public void Hide()
		{
			if (victoryWindowAnimator == null || victoryWindow == null)
			{
				/* IMPORTANT!!! Tipically happens when LevelLoadUp animation is done.
				 */
				return;
			}
			victoryWindowAnimator.enabled = false;
			victoryWindow.transform.localScale = new Vector3(0, 0, 0);
		}
		/// <summary>
		/// Recibe la información de los botones y se asegura lanzar el 
		/// correcto enlace a FSM.
		/// </summary>
		/// <param name="action">Action.</param>
		public void onClick(string action)
		{
			//Por si hay que matizar cualquiera de estos valores : 
			// * hay que añadir el parámetro en onClick
			// * modificar el switch
			bool lockSliders = true;
			bool playClickSound = true;

			TutorialManager.Events checkEvent = TutorialManager.Events.None;
			// Any other action keeps Events.None and is still passed to the runner.
			switch (action)
			{
				case "forward":
				case "replay":
					checkEvent = TutorialManager.Events.Mission;
					break;

				case "map":
					checkEvent = TutorialManager.Events.Map;
					break;

				case "home":
					checkEvent = TutorialManager.Events.Menu;
					break;
			}

			if (playClickSound)
			{
				App.PlayUI(AudioCommon.sfx_shw_ui_general_click);
			}

			// The click sound plays even when the tutorial rejects the action. A rejected action
			// stops before any fade or navigation.
			if (App.getTutorialManager().expectedEvent(checkEvent) == false)
			{
				return;
			}

			//Si no lo necesitamos, mejor dejamos que quede suave el efecto
			if (lockSliders)
			{
				App.getMusicManager().FadeOut(0.25f);
			}

			var runner = App.getNetworkManager().GetRunner();
			if (runner)
			{
				runner.OnAction(action, gameObject);
			}
			else
			{
				Debug.LogWarningFormat("No found runner action for action:\n<b>{0}</b>", action);
			}
		}

		public void OnAvatarUpdated(string playerID, Sprite newSprite)
		{
			if (onlineRuntimeList == null)
			{
				return;
			}

			foreach (OnlineWinTemplate item in onlineRuntimeList)
			{
				// One player ID may match several templates, and each of them gets the new sprite.
				if (string.Compare(item.onlinePlayerID, playerID) == 0)
				{
					item.Icon.sprite = newSprite;
				}
			}
		}

		private static List<String> objectTypes = new List<string>() { "cube", "token", "crystal", "rune", "stack", };

		public void OnChestClosed()
		{
			int unlockType = -1;
			if (unlocked != null && unlocked.chapterGroup == "history")
			{
				Debug.Log("UNLOCK INFO:" + unlocked.chapter + " - " + unlocked.mission );

				//Bilbao
				if (unlocked.chapter == 2 && unlocked.mission == 0 &&
					App.getSaveGame().getMissionStars("history", 2, 0) < 1
					)
				{
					unlockType = 2;
				}
			}

			//Si la misión tiene Boss Canvas lo abre (de momento Bilbao que es la primera vez)
			if (unlockType >= 0)
			{
				BossCanvas.Open(unlockType);
			}

			if (mLevelKey.CompareTo("tutorialalpha") == 0)
			{
				Analytics.send_FTUELandMark(Analytics.ftueLandMark.mockBattleEnd);
			}

			if (mShowHelpDialog)
			{
				App.getTutorialManager().setDefeatTip(false);
			}

			// During these tutorial steps the pending tutorial message is held back, because the
			// tutorial opens its own confirm right after the reward.
			if (!App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.BasicHero)
				&& !App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.BackToBattleConfirm)
				&& !App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipReward)
				)
			{
				/* IMPORTANT!!!
				 *  in tutorial battle we launch confirm right after reward is done,
				 *  so we have to skip this message by now just to avoid problems
				 */
				App.getTutorialManager().showMsg();
			}

			if (chapterProgressPanel && mShowProgress)
			{
				chapterProgressPanel.gameObject.SetActive(true);
				chapterProgressReward.DoAppearPendingSegment(0.5f);
			}

			// The buttons always appear when the chest closes, whatever the tutorial state is.
			buttons.gameObject.SetActive(true);
			App.PlayUI(AudioCommon.ui_appear_panel);
		}
		#endregion
	}
}
