/*
 * Drives the chapter map screen: it builds the map buttons from the save and chapter definitions,
 * routes taps to the matching panel or scene, and handles back, network and overlay callbacks
 * while the scene is loaded. Other scenes call OpenMission or OpenMissionFromBattleHUB, which
 * store a mission key in a static field and load the "map" scene. Start then runs InitSetup, which
 * must come first because it fills the button dictionary that onClick and the coroutines read.
 * After that, InitWithMissionKey consumes the stored key to auto-open a chapter, event or hero
 * selection. The flying island button is driven by PlayerPrefs and animator states, so that its
 * emerge or sink animation plays only once per unlock change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class;
using Core.Class.Chapters;
using Core.Class.SaveGame;
using Core.Network;

[AddComponentMenu("[ PeltaVex ]/MapManager/MapManager", 1), DisallowMultipleComponent]
public class MapManager : Core.Runner
{
	/// <summary>
	/// These three counters are resynced from the save whenever the scene is restored, an overlay
	/// closes or a level reward is claimed.
	/// </summary>
	[Header("HUD Counters")]
	public UI.HUDCoinCounter keysCounter;
	public EnergyPanel energyPanel;
	public ArenaTicketPanel arenaTicketPanel;

	[Header("Properties")]
	public List<MapButton> ChapterMapList;	
	public GameObject backButton;
	public MissionPanel MissionPanel;
	public HeroSelectionManager heroSelection;
	public SpecialMissionsManager specialMissions;
	public FlyingIslandMissionsManager flyingMissions;
	public TowerManager towerManager;
	public ScrollRect mapScrollRect;
	public RectTransform mapContent;
	public Canvas mapCanvas;
	public GameObject mapGroup;
	public MapDifficultyScript mapDifficulty;
	/// <summary>
	/// Shown only while the multi-cosmus event exists and its timeout is still in the future (see
	/// InitSetup).
	/// </summary>
	public GameObject cosmusEventActive;

	/// <summary>
	/// Reloaded whenever the difficulty changes, so its indices always match the current
	/// difficulty's chapters.
	/// </summary>
	private ChapterDefinition[] mChaptersDefinition;
	/// <summary>
	/// Keyed by button GameObject name ("cosmus", "arena", "flyingIsland", …) and rebuilt on every
	/// InitSetup; stays null until the first InitSetup, which deselectElements checks for.
	/// </summary>
	private Dictionary<string,MapButton> mChapterMapDictionary;
	/// <summary>
	/// The button whose highlight is on; clickOut uses it to decide whether a tap outside should
	/// clear the selection.
	/// </summary>
	private MapButton mapButtonSelected;

	/// <summary>
	/// Set by iOpenTower when tower data is already cached, or by the "getTower" network response;
	/// the tower coroutine waits until it becomes true.
	/// </summary>
	private bool hasServerTower = false;
    
	/// <summary>
	/// Static, so it survives the scene load started by OpenMission; InitWithMissionKey reads it
	/// and clears it once the key has been acted on.
	/// </summary>
	public static string _missionKey;
	/// <summary>
	/// When set, closing the tower, special missions or flying island returns to the battle hub
	/// instead of the map (see ShouldGotoBattleHUB).
	/// </summary>
	public static bool wasModeOpenFromBattleHUB = false;
	/// <summary>
	/// One-shot flag that Back reads and clears to send the player to the battle hub instead of the
	/// menu scene.
	/// </summary>
	public static bool openBattleHUB_OnBack = false;

	public void OnEnable()
	{
		// Every time the component is enabled, it starts the runner fade with direction -1, the
		// same call used after a view switch to finish a transition.
		BeginFade(-1);
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void OnStartFromMemory()
	{
		base.OnStartFromMemory();
		// Restoring from memory runs the full Start path again, so the buttons, locks and the
		// pending mission key are rebuilt before the HUD counters resync.
		Start();
		
		if(energyPanel != null)
		{
			energyPanel.SyncData();
		}
		if(arenaTicketPanel != null)
		{
			arenaTicketPanel.SyncData();
		}
		if(keysCounter != null)
		{
			keysCounter.SyncData();
		}
	
	}

	public override void Start()
	{
		// Popups are disabled before anything else, including the early return when StartCheck
		// fails.
		MenuManager.DisablePopups();

		if (!StartCheck())
		{
			return;
		}
		
		
		// Hero selection begins hidden and is only reopened when a stored mission key points to a
		// specific mission.
		heroSelection.gameObject.SetActive(false);
		
		App.getTutorialManager().showMsg();

		// InitSetup must run before the coroutine below because the coroutine reads
		// mChapterMapDictionary.
		InitSetup();
		if(App.getSaveGame() != null)
		{
			App.getSaveGame().showPendingOffers();	
		}
		
		// The static key is passed by value, so later writes to _missionKey do not change what
		// this run handles.
		StartCoroutine(InitWithMissionKey(_missionKey));
	}

	/// <summary>
	/// Handles three key kinds, split on '-': "event-NAME-SEQ" opens hero selection for an event
	/// mission, "tower-…" opens the tower, and anything else is treated as a chapter or mission
	/// key. With no key, it only settles the flying island button's appearance.
	/// </summary>
	IEnumerator InitWithMissionKey(string missionKey)
	{
		//AutoOpen chapter by missionKey
		if (!string.IsNullOrEmpty(missionKey))
		{
			bool isChapter = false;
			// For example, "event-X-3" splits into ["event", "X", "3"]; parts[0] always exists
			// because Split returns at least one element.
			string[] parts = missionKey.Split('-');

			if(parts[0] == "event")
			{
				//[0]event-[1]NAME-[2]SEQ
				if(parts.Length < 3)
				{
					Debug.LogWarning("Invalid Event MissionKey:" + missionKey);
					yield break;
				}
				int number;
				// A sequence that is not a number skips the mission lookup.
				if(int.TryParse(parts[2], out number))
				{
					ChapterMission eventMission = App.getEvents().GetMissionInfo(parts[1], number);
					if(eventMission != null)
					{
						string title = App.getEvents().GetHeader(parts[1]);
						eventMission.SetKey(missionKey);
						eventMission.ApplyPlayerScale();
						heroSelection.gameObject.SetActive(true);
						heroSelection.UpdateSelectionManager(title, eventMission, false, true);
						mapGroup.SetActive(false);
					}
					_missionKey = string.Empty;
				}
				yield break;
			}

			// Any key starting with "tower" opens the tower via the mysteriousIsland button,
			// whatever follows the dash.
			if(parts[0] == "tower")
			{
				//[0]tower-[1]authorRank
				onClick("mysteriousIsland");
				_missionKey = string.Empty;
				yield break;
			}

			// With fewer than three parts, the key names a whole chapter: "-0" is appended so that
			// the lookup returns its first mission, and isChapter keeps hero selection closed so
			// only the chapter's mission panel opens.
			if(parts.Length < 3)
			{
				if(parts.Length ==  1){
					//should not happen, but..
					if(parts[0] == "cosmus" || parts[0] == "cthulhu")
					{
						missionKey += "-0";
					}
				}

				isChapter = true;
				//se for um capitulo force abrir o primeira missao.
				missionKey += "-0";
			}

			string chapterTitle;
			string mapKey;
			// The lookup also returns the chapter title for the hero selection header and the map
			// button key to open.
			ChapterMission nextMission = App.getChapterList().getMissionInfo(missionKey, out chapterTitle, out mapKey);
			
			if (nextMission != null)
			{
				// Only the keys cosmus and cthulhu count as isZMap, which is passed to hero
				// selection; flyingIsland is the only key that counts as isAtlantis.
				bool isZMap = (mapKey.CompareTo("cosmus") == 0 || mapKey.CompareTo("cthulhu") == 0);
				bool isAtlantis = (mapKey.CompareTo("flyingIsland") == 0);
				MapButton flyingIslandMap;
				mChapterMapDictionary.TryGetValue("flyingIsland", out flyingIslandMap);
				
				// A flying island mission above the player's level opens no hero selection.
				// Instead the island button is shown in its locked or idle state and a modal names
				// the required level, e.g. requireLevel 12 fills "{level}" with "12".
				if(isAtlantis && nextMission.requireLevel > 0 && nextMission.requireLevel > App.getSaveGame().getPlayerLevel())
				{
					// Waits one frame before touching the animator, presumably so the buttons set
					// up in InitSetup have been updated first.
					yield return null;
					
					if(flyingIslandMap != null)
					{
						if(flyingIslandMap.Locked)
						{
							flyingIslandMap.animator.Play("None");
						}
						else
						{
							flyingIslandMap.animator.Play("Idle");
						}
						flyingIslandMap.TimerObject.SetActive(true);
					}
						
					onClick(mapKey, true);
					App.ShowModalPanel(App.T("missionLocked"), App.T("flyingMissionLocked").Replace("{level}", nextMission.requireLevel.ToString()), ModalPanelManager.Avatar.COLONEL);
					_missionKey = string.Empty;
					yield break;
				}
				
				if(!isZMap || !isAtlantis || isChapter) 
				{
					onClick(mapKey);
				}
				

				// A specific mission (not a whole chapter) goes straight to hero selection and
				// hides the map group behind it.
				if (!isChapter)
				{
					heroSelection.gameObject.SetActive(true);
					heroSelection.UpdateSelectionManager(chapterTitle, nextMission, isZMap, false);
					mapGroup.SetActive(false);
				}
				
				
				// The animator is forced to a matching state after a deep link, so no emerge
				// animation plays here.
				if(flyingIslandMap != null)
				{
					if(flyingIslandMap.Locked)
					{
						flyingIslandMap.animator.Play("None");
					}
					else
					{
						flyingIslandMap.animator.Play("Idle");
					}
					flyingIslandMap.TimerObject.SetActive(true);
				}
						
				_missionKey = string.Empty;
			}
		}
		else
		{
			MapButton flyingIslandMap;
			mChapterMapDictionary.TryGetValue("flyingIsland", out flyingIslandMap);
			// With no key, an unlocked island whose seen flag is missing or 0 plays the emerge
			// sequence once; otherwise it is set directly to Idle.
			if(!App.getSaveGame().isFlyingIslandLocked())
			{
				if(!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND) || (PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND) == 0))
				{
					yield return StartCoroutine(iAtlantisAppearing(flyingIslandMap));
				}
				else
				{
					flyingIslandMap.animator.Play("Idle");
					flyingIslandMap.TimerObject.SetActive(true);
				}
			}
			else
			{
				// A locked island keeps its timer visible, presumably for the countdown shown on
				// the button.
				flyingIslandMap.TimerObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Plays the one-time emerge animation. UI input is locked for the whole sequence and the
	/// PlayerPrefs flag is set to 1 at the end, so the animation does not play again.
	/// </summary>
	IEnumerator iAtlantisAppearing(MapButton m)
	{
		App.getNetworkManager().LockUI(true);
		
		// The screen is covered and alpha is forced to 1 so the scroll jump in the next steps is
		// not visible.
		BeginFade(1);
		alpha = 1;
		yield return null; //wait for control update
		
		// open is false: this scrolls to the island instantly without opening its missions panel,
		// and the highlight that onClick sets is switched off again in its flyingIsland branch.
		onClick("flyingIsland", false);
		
		// A fade speed of 0 appears to reveal the screen at once instead of animating.
		SetFadeSpeed(0f);
		BeginFade(-1);
		
		m.TimerObject.SetActive(false);
		
		// The emerge trigger fires only from the "None" state; if the animator is already
		// elsewhere, the timer stays hidden.
		if(m.animator.GetCurrentAnimatorStateInfo(0).IsName("None"))
		{
			m.animator.SetTrigger("Emerge");
			// Blocks until the animator enters Idle; if that state is never reached, the coroutine
			// never gets to unlock the UI.
			yield return new WaitWhile(() => !(m.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")));
			m.TimerObject.SetActive(true);
		}
		
		PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND, 1);
		
		// Must run on every path that completes, otherwise input on the map stays locked.
		App.getNetworkManager().LockUI(false);
	}

	/// <summary>
	/// Escape is ignored while the UI is locked, a modal is open, a request is pending or the shop
	/// is shown. Otherwise the branches below close the topmost layer first, so one press closes a
	/// single layer.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if(Input.GetKeyDown(KeyCode.Escape) && !App.getNetworkManager().IsUILocked() && !App.isActiveModal() && !App.getNetworkManager().isRequestActive() && !App.getNetworkManager().isShopActive())
		{
			// Runtime canvases are found by GameObject name, so renaming those objects breaks this
			// back handling.
			if(GameObject.Find("Runtime - LevelUp"))
			{
				LevelUpCanvas.FindAndClose();

			}else if(GameObject.Find("Runtime - EventCanvas"))
			{
				EventCanvas.FindAndClose();
				
			}else if(ChatCanvas.FindAndClose()) {

			}else if(GameObject.Find("Runtime - QuickLoot"))
			{
				QuickLootManager.Close();

			}else if(specialMissions.gameObject.activeInHierarchy)
			{
				CloseSpecialMissions();

			}else if(flyingMissions.gameObject.activeInHierarchy)
			{
				CloseFlyingIsland();

			}else if(heroSelection.substanceModal.activeInHierarchy)
			{
				heroSelection.CloseSubstanceModal();

			}else if(heroSelection.infoModal.gameObject.activeInHierarchy)
			{
				heroSelection.CloseInfoModal();

			}else if(heroSelection.heroInfoModal.gameObject.activeInHierarchy)
			{
				heroSelection.CloseCharacterInfoModal();

			}else if(heroSelection.dropInfoModal.gameObject.activeInHierarchy)
			{
				heroSelection.CloseDropInfoModal();

			}else if(heroSelection.gameObject.activeInHierarchy)
			{
				// Closing hero selection or the tower returns at once so the same press does not
				// also run Back.
				heroSelection.Close();
				return;

			}else if(towerManager.gameObject.activeInHierarchy)
			{
				CloseTower();
				return;

			}else
			{
				// Only reached when no overlay, modal or sub-view is open.
				Back();
			}				
		}
	}

	/// <summary>
	/// Rebuilds all map button state from the save for the current difficulty, and wires each
	/// button to onClick by its GameObject name.
	/// </summary>
	private void InitSetup ()
	{
		// Clears highlights and hides the mission panel; on the first Start the dictionary is
		// still null, so only the panel is hidden.
		deselectElements();

		heroSelection.InitSetup();
		this.MissionPanel.Init();
		this.MissionPanel.gameObject.SetActive(false);

		SaveGame saveGame = App.getSaveGame();
		mChapterMapDictionary = new Dictionary<string,MapButton>();

		// Chapter definitions depend on difficulty, so they are loaded for the saved difficulty
		// before any star values are read.
		mChaptersDefinition = App.getChapterList().getHistoryDefinition(App.getSaveGame().getDifficulty());
		for (int i = 0; i < ChapterMapList.Count; i++)
		{
			MapButton chapterMapButton = ChapterMapList[i];
			chapterMapButton.index = i;
			
			if(chapterMapButton)
			{
				chapterMapButton.Button.onClick.RemoveAllListeners();
				// chapterMapButton is declared inside the loop, so each listener captures its own
				// button rather than the last one.
				chapterMapButton.Button.onClick.AddListener(() => onClick(chapterMapButton.name));

				if(!chapterMapButton.isChapter)
				{
					//configurar seletores especiais
					chapterMapButton.Title.text = App.T(chapterMapButton.name);
					// Special buttons (not chapters) take their title from their own name and
					// their lock from checkSpecialChapterLock.
					checkSpecialChapterLock(chapterMapButton);
				}
				else
				{
					string title = App.T(string.Format("history-{0}", i)); 
					chapterMapButton.Title.text = title;
					int difficulty = saveGame.getDifficulty();

					// The save key is "history" for difficulty 0 and "history_" plus the number
					// otherwise, e.g. difficulty 2 reads "history_2".
					SavedChapterInfo info = saveGame.getChapterInfo((difficulty == 0) ? "history" : "history_" + difficulty, i);
					ChapterDefinition definition = Util.TryGetValue<ChapterDefinition>(mChaptersDefinition, i);

					if (info != null && definition != null)
					{
						// The definition's key is overwritten with the translated title, which
						// onClick later shows as the mission panel title.
						mChaptersDefinition[i].key = title;
						chapterMapButton.Stars = info.stars;
					}
					else
					{
						// -1 stars marks a chapter with no saved progress or no definition at this
						// difficulty.
						chapterMapButton.Stars = -1;
					}

					// isNew check
					SavedMissionInfo firstFight = saveGame.getMission((difficulty == 0) ? "history" : "history_" + difficulty, i, 0);
					if (firstFight != null)
					{
						// A chapter counts as new when its first mission is saved but still has 0
						// stars.
						chapterMapButton.IsNew = (firstFight.stars == 0);
					}
					else
					{
						chapterMapButton.IsNew = false;
					}
				}
			}
			// Dictionary.Add throws on a duplicate name, so every button in ChapterMapList must
			// have a distinct GameObject name.
			mChapterMapDictionary.Add(chapterMapButton.name, chapterMapButton);
		}
		
		mapDifficulty.UpdateStatus();
		
		if(cosmusEventActive != null)
		{
			bool b = false;
			EventList.Item item = App.getEvents().GetByName(Constants.EVENT_MULTICOSMUS);
			if(item != null && item.definition != null)
			{
				long time;
				bool hasTime = item.definition.TryGetTimeOut(out time);
				// The indicator is on only when the event reports a timeout and that timeout is
				// still more than 0 seconds away.
				if(hasTime && (App.getTime().SecondsTo(time) > 0))
				{
					b = true;
				}
			}
			cosmusEventActive.SetActive(b);
		}
	}

	/// <summary>
	/// Entry point from other scenes: stores the key for InitWithMissionKey and clears the battle
	/// hub return flag before loading the map scene.
	/// </summary>
	public static void OpenMission(string missionKey)
	{
		Debug.Log("MapManager - Open Mission:\n" + missionKey);
		_missionKey = missionKey;
		wasModeOpenFromBattleHUB = false;
		
		App.getNetworkManager().GetRunner().LoadSceneAsync("map", false);
	}
	/// <summary>
	/// Same as OpenMission, but the screens closed later return to the battle hub instead of the
	/// map.
	/// </summary>
	public static void OpenMissionFromBattleHUB(string missionKey)
	{
		Debug.Log("MapManager - Open Mission:\n" + missionKey);
		_missionKey = missionKey;
		wasModeOpenFromBattleHUB = true;
		
		App.getNetworkManager().GetRunner().LoadSceneAsync("map", false);

		
	}

	/// <summary>
	/// Sets Locked and IsNew on the non-chapter buttons by name; any name not listed here stays
	/// locked.
	/// </summary>
	void checkSpecialChapterLock(MapButton mapButton)
	{
		switch (mapButton.name)
		{
			case "cosmus":
			{
				if(App.getSaveGame().isLocked(App.getGameConfigData().unlocks.cosmus))
				{
					mapButton.Locked = true;
				}
				else
				{
					mapButton.Locked = false;
					mapButton.IsNew = !App.getSaveGame().hasPlayedCosmus();
				}
				
				// The cosmus button also unlocks once cthulhu unlocks, and IsNew then follows the
				// cthulhu play state, replacing the value set just above.
				if(!App.getSaveGame().isLocked(App.getGameConfigData().unlocks.cthulhu))
				{
					mapButton.Locked = false;
					mapButton.IsNew = !App.getSaveGame().hasPlayedCthulhu();
				}
			}
			break;

			case  "arena":
			{
				mapButton.Locked = App.getSaveGame().isArenaLocked();
				if(!mapButton.Locked)
				{
                    // An unlocked arena button shows as new only while the arena tutorial step is
                    // in progress.
                    mapButton.IsNew = App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaName);
				}
			}
			break;

			case "comingSoon":
			{
				mapButton.Locked = false;
			}
			break;

			case "mysteriousIsland":
			{
				mapButton.Locked = App.getSaveGame().isTowerLocked();
			}
			break;

			case "flyingIsland":
			{
				mapButton.Locked = App.getSaveGame().isFlyingIslandLocked();
			}						
			break;

			default:
			{
				mapButton.Locked = true;
			}
			break;

		}

	}

	/// <summary>
	/// Opens or focuses the map button named mapKey. open == false means "scroll without opening":
	/// it skips the locked modal and makes the final scroll instant. Unknown keys and taps the
	/// tutorial does not expect are ignored.
	/// </summary>
	public void onClick(string mapKey, bool open = true)
	{
		MapButton mapButton;
		mChapterMapDictionary.TryGetValue(mapKey, out mapButton);
		if (mapButton == null)
		{
			return;
		}
		// During a tutorial, only the button the tutorial expects can react.
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Chapter, mapButton.gameObject) == false)
		{
			return;
		}


		// Locked buttons show a modal explaining how to unlock them; chapters fall to the last
		// branch and name themselves through their index.
		if (mapButton != null && mapButton.Locked && open == true)
		{
			//Bloqueado
			Debug.Log("Elemento bloqueado");
			deselectElements();

			if (mapKey == "arena")
			{
				App.ShowModalPanel(App.T(mapKey), App.T("arenaLocked").Replace("{chapter}", App.getGameConfigData().getUnlockText("arena")), ModalPanelManager.Avatar.COLONEL);
			}
			else if(mapKey == "cosmus")
			{
				App.ShowModalPanel(App.T(mapKey), App.T("cosmusLocked"), ModalPanelManager.Avatar.COLONEL);
			}
			else if(mapKey == "mysteriousIsland")
			{
				App.ShowModalPanel(App.T(mapKey), App.T("towerLocked").Replace("{level}", App.getGameConfigData().getUnlockText("tower")), ModalPanelManager.Avatar.COLONEL);
			}
		 	else if(mapKey == "cthulhu")
			{
				App.ShowModalPanel(App.T(mapKey), App.T("inProgress"), ModalPanelManager.Avatar.COLONEL);
			}else if(mapKey == "flyingIsland")
			{
				// A locked flying island shows no modal, because its state is shown through its
				// sink/emerge animation.
				return; //Não tem modal, pois faz parte da animação
			}

			else
			{
				App.ShowModalPanel(App.T(string.Format("history-{0}", mapButton.index)), App.T("completePreviousChapter"), ModalPanelManager.Avatar.COLONEL);
			}
		}
		else
		{
			// "comingSoon" shows its modal on every tap, even when it is already highlighted.
			if(mapKey.CompareTo("comingSoon") == 0)
			{
				deselectElements();
				mapButton.Highlight.gameObject.SetActive(true);
				mapButtonSelected = mapButton;
				App.ShowModalPanel(App.T("comingSoon"), App.T("comingSoonInfo"), ModalPanelManager.Avatar.WORKER);
			}
			else if(!mapButton.Highlight.IsActive())
			{
				// An already highlighted button is not reopened; the tap only scrolls to it again.
				deselectElements();
				mapButton.Highlight.gameObject.SetActive(true);

				switch(mapKey)
				{
					case "cosmus":
						App.PlayUI(AudioCommon.ui_appear_panel);
						backButton.SetActive(false);
						// The special missions panel receives the pending mission key so it can
						// open the linked level.
						SpecialMissionsManager.SetLevelKey(MapManager._missionKey);
						specialMissions.gameObject.SetActive(true);
						// Setting open to false here makes the final SnapTo instant, since the
						// panel covers the map.
						open = false;
						break;
					case "cthulhu":
						open = false;
						break;
					case "arena":
						App.PlayUI(AudioCommon.ui_generic_click);
						ArenaManager.fromScreen = "Map";
						LoadSceneAsync("Arena", false);
						break;
					case "mysteriousIsland":
						App.PlayUI(AudioCommon.ui_generic_click);
						// Started by name so that OnNetworkResponse can stop it with
						// StopCoroutine("iOpenTower") if the tower request fails; the string
						// overload is needed for that to work. The return also skips the selection
						// and scroll.
						StartCoroutine("iOpenTower");
						return;
					case "flyingIsland":
						// With open == false (the emerge sequence), the button is only scrolled to
						// and its highlight is switched off again.
						if(open)
						{
							App.PlayUI(AudioCommon.ui_appear_panel);
							backButton.SetActive(false);
							FlyingIslandMissionsManager.SetLevelKey(MapManager._missionKey);
							flyingMissions.gameObject.SetActive(true);
							open = false;
						}
						else
						{
							mapButton.Highlight.gameObject.SetActive(false);
						}
						break;
					default:
						{
							App.PlayUI(AudioCommon.ui_appear_panel);
							// Chapter buttons open the mission panel filled from the current
							// difficulty's definition at the button's index.
							ChapterDefinition chapter = mChaptersDefinition[mapButton.index];
							
							this.MissionPanel.title.text = chapter.key;
							this.MissionPanel.AddMissions(mapButton.index, chapter.missions);
							this.MissionPanel.gameObject.SetActive(true);
						}
						break;
				}

				mapButtonSelected = mapButton;
			}

			// smooth is the final value of open, so panels that cover the map snap instantly while
			// chapters scroll smoothly.
			SnapTo(mapButton.transform, open);
		}
	}

	/// <summary>
	/// Covers the screen, makes sure tower data is available, then swaps the map group for the
	/// tower view and fades back in.
	/// </summary>
	public IEnumerator iOpenTower()
	{
		// Tower data is requested from the server when none is cached, the cached floor is -1, or
		// the save says the tower just opened.
		if(App.getTower() == null || App.getTower().floor == -1 || App.getSaveGame().towerJustOpened())
		{
			hasServerTower = false;
			// When the tower just opened, the stored current floor is reset to -1.
			if(App.getSaveGame().towerJustOpened())	{
				//update first of day
				TowerManager._currentFloor = -1;
			}

			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("command", "get");
			// The response arrives in OnNetworkResponse under query "TowerManager" and uid
			// "getTower", which sets hasServerTower.
			App.getNetworkManager().queryEvent("TowerManager", data, "getTower", 0.2f);
		}
		else
		{
			hasServerTower = true;
		}

		// alpha is forced to 1, so in practice the loop below waits only for hasServerTower.
		useSplash = true;
		BeginFade(1);
		alpha = 1f;
		SetFadeSpeed(2f);
		
		// Polls every 0.1 s with no timeout; on a request error the coroutine is stopped from
		// OnNetworkResponse instead.
		while(alpha < 1f || !hasServerTower)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		towerManager.gameObject.SetActive(true);
		mapGroup.gameObject.SetActive(false);

		Analytics.Send_Navigation(Analytics.paramScreen.tower);

		yield return null; //wait for control update
	
		SetFadeSpeed(0);
		// Speed 0 with direction -1 appears to reveal the tower view at once.
		BeginFade(-1);
	}

	/// <summary>
	/// Long-press events are routed to hero selection by the component found on the sender. String
	/// keys then close events, resync the flying island after hero selection closes, or sink/emerge
	/// the island. Every call still reaches the base handler.
	/// </summary>
	public override bool OnAction(string key, GameObject sender)
	{
		if (sender != null)
		{
			HeroSelectionItem item = sender.GetComponent<HeroSelectionItem>();
			FriendSelectionItem fitem = sender.GetComponent<FriendSelectionItem>();
			if (item != null)
				heroSelection.OnHeroLongPress(item);
			else if (fitem != null)
				heroSelection.OnFriendLongPress(fitem);
			else
			{
				HeroSelectedItem si = sender.GetComponent<HeroSelectedItem>();
				if (si != null)
					heroSelection.OnSelectedHeroLongPress(si);
			}
		}

		if(!string.IsNullOrEmpty(key) && key.CompareTo("closeEvents")== 0)
		{
			heroSelection.ShowFriends();
			heroSelection.ResetRoster();
			App.getTutorialManager().showMsg();
		}
        
        // After hero selection closes, the island button is brought in line with the save:
        // unlocked plays emerge once if not yet seen, locked goes straight to "None".
        if(!string.IsNullOrEmpty(key) && key.CompareTo("closeHeroSelection") == 0)
        {
			MapButton fly;
			mChapterMapDictionary.TryGetValue("flyingIsland", out fly);
			
        	//Sincronizar botao do isla voadora.
        	if(fly != null)
        	{
        		if(!App.getSaveGame().isFlyingIslandLocked())
        		{
	        		fly.Locked = false;
    	        	//Ilha voadora.
					if(!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND) || (PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND) == 0))
					{
						StartCoroutine(iAtlantisAppearing(fly));
					}
					else
					{
						fly.animator.Play("Idle");
						fly.TimerObject.SetActive(true);
					}
				}
				else
				{
					fly.Locked = true;
	
					//Ilha voadora desaparece.
					fly.animator.Play("None");
					fly.TimerObject.SetActive(true);
				}
			}
        }

		// The island animation only runs while the bare map is visible, with no mission or special
		// panel on top.
		if(!string.IsNullOrEmpty(key) && (key.CompareTo("sinkFlyingIsland") == 0) && mapGroup.activeInHierarchy && !specialMissions.gameObject.activeInHierarchy && !flyingMissions.gameObject.activeInHierarchy && !MissionPanel.gameObject.activeInHierarchy)
		{
			StartCoroutine("iAnimateFlyingIsland");
        }

		return base.OnAction(key, sender);
    }

	/// <summary>
	/// Plays the sink or emerge transition, depending on whether the save now locks the flying
	/// island, then restarts the button timer.
	/// </summary>
	IEnumerator iAnimateFlyingIsland()
	{
		MapButton flyingIslandMap;
		mChapterMapDictionary.TryGetValue("flyingIsland", out flyingIslandMap);

		if(flyingIslandMap == null)
			yield break;
		
		
		if(App.getSaveGame().isFlyingIslandLocked())
		{
			//Desembarcando a força
			flyingIslandMap.TimerObject.SetActive(false);
			// Waits one frame after hiding the timer before reading the animator state.
			yield return null; //wait for control update
			
			AnimatorStateInfo currentState = flyingIslandMap.animator.GetCurrentAnimatorStateInfo(0);
			// Sink is triggered only from Idle; from any other state, the animator jumps straight
			// to "None".
			if(currentState.IsName("Idle"))
			{
				flyingIslandMap.animator.SetTrigger("Sink");
				yield return new WaitWhile(() => !flyingIslandMap.animator.GetCurrentAnimatorStateInfo(0).IsName("None"));
				flyingIslandMap.TimerObject.SetActive(true);
			}
			else
			{
				flyingIslandMap.animator.Play("None");
				flyingIslandMap.TimerObject.SetActive(true);
			}

			// Resetting the seen flag to 0 makes the emerge animation play again the next time the
			// island unlocks.
			PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND, 0);
			flyingIslandMap.Locked = true;

			// The timer coroutine runs on this component, so it stops if the MapManager is
			// disabled.
			StartCoroutine(flyingIslandMap.iUpdateTimer());
		}
		else
		{
			//Emergindo
			flyingIslandMap.TimerObject.gameObject.SetActive(false);
			yield return null;
			// Emerge is triggered only from "None"; otherwise the animator jumps straight to Idle.
			if(flyingIslandMap.animator.GetCurrentAnimatorStateInfo(0).IsName("None"))
			{
				flyingIslandMap.animator.SetTrigger("Emerge");
				yield return new WaitWhile(() => !flyingIslandMap.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));

				flyingIslandMap.TimerObject.SetActive(true);
			}
			else
			{
				flyingIslandMap.animator.Play("Idle");
				flyingIslandMap.TimerObject.SetActive(true);
			}
			
			
			flyingIslandMap.Locked = false;

			StartCoroutine(flyingIslandMap.iUpdateTimer());
		}
	}
	
	/// <summary>
	/// Scrolls the map so target sits at the centre (flyingIsland, cosmus) or at the left quarter
	/// (other buttons), clamped to the content's scroll range.
	/// </summary>
	void SnapTo(Transform target, bool smooth = true)
	{
		bool fullScreen = false;
		if(target.name.CompareTo("flyingIsland") == 0 || target.name.CompareTo("cosmus") == 0)
		{
			fullScreen = true;
		}
		Vector2 origin = mapContent.anchoredPosition;
		float parentSize = mapCanvas.GetComponent<RectTransform>().rect.width;
		float elementSize = target.GetComponent<RectTransform>().rect.width;
		// For example, with a 1920-wide canvas and a 400-wide button, centred adds 960 − 200 = 760
		// and quarter adds 480 − 200 = 280.
		Vector2 centeredElement = new Vector2(parentSize/2 - elementSize/2, 0);
		Vector2 halfCentered = new Vector2(parentSize/4 - elementSize/2, 0);
		
		// The difference between the content's x and the target's x, in the scroll rect's local
		// space, is the offset that puts the target at the left edge; y keeps the current anchored
		// y.
		Vector2 newPosition = new Vector2(mapScrollRect.transform.InverseTransformPoint(mapContent.position).x - mapScrollRect.transform.InverseTransformPoint(target.position).x, mapContent.anchoredPosition.y);
		newPosition = fullScreen ? newPosition + centeredElement : newPosition + halfCentered;
		
		// Clamped to 0 so the map's left edge never comes inside the viewport; clamping also
		// resets y to 0.
		if(newPosition.x > 0)
			newPosition = new Vector2(0, 0);

		// The lowest allowed x is canvas width minus content width, e.g. 1920 − 5000 = −3080.
		float maxPosition = mapCanvas.GetComponent<RectTransform>().rect.width - mapContent.rect.width;
		if (newPosition.x < maxPosition)
			newPosition = new Vector2(maxPosition , 0);
		
		// Smooth moves start a new coroutine on each call, without stopping one already running.
		if(smooth)
		{
			StartCoroutine(MoveScrollRect(origin, newPosition));
		}else
		{
			mapContent.anchoredPosition = newPosition;
		}
	}

	/// <summary>
	/// Moves the content 10% further along the straight line from origin to target each frame. Lerp
	/// clamps t to 1, so the target is reached after about ten frames and the loop ends once the
	/// rounded x values match.
	/// </summary>
	private IEnumerator MoveScrollRect(Vector2 origin, Vector2 newPosition)
	{
		float delta = 0.1f;
		while(System.Math.Round(mapContent.anchoredPosition.x) != System.Math.Round(newPosition.x))
		{
			mapContent.anchoredPosition =  Vector2.Lerp(origin, newPosition, delta);
			delta += 0.1f;
			yield return null;
		}
	} 

	/// <summary>
	/// A tap on empty map closes the mission panel or clears the highlight, with one close sound;
	/// with nothing selected it does nothing.
	/// </summary>
	public void clickOut()
	{
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.MapClickOut) == false)
		{
			return;
		}
		if(this.MissionPanel.gameObject.activeInHierarchy)
		{
			App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
			deselectElements();
			return;
		}
		if(mapButtonSelected)
		{
			App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
			deselectElements();
			return;
		}
	}

	/// <summary>
	/// Switches the saved difficulty and refreshes stars and new flags on the chapter buttons. It
	/// returns early when the tutorial blocks the tap, the difficulty is unchanged, or
	/// mapDifficulty refuses the choice.
	/// </summary>
	public void changeDifficulty(int difficulty)
	{
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.MapChangeDifficulty) == false)
		{
			return;
		}
		
		App.PlayUI(AudioCommon.sfx_shw_ui_general_click);

		SaveGame saveGame = App.getSaveGame();
		if (saveGame.getDifficulty() == difficulty)
		{
			return;
		}

		// A false result from SelectDifficulty leaves the save untouched.
		if(!mapDifficulty.SelectDifficulty(difficulty))
		{
			return;
		}
		
		saveGame.setDifficulty(difficulty);

		// Definitions are reloaded for the new difficulty before they are read in the loop, the
		// same as in InitSetup.
		mChaptersDefinition = App.getChapterList().getHistoryDefinition(difficulty);
		// load toda info do jogador no cap escolhido e atualizar stars.
		for (int i = 0; i < ChapterMapList.Count; i++)
		{
			MapButton mapButton = ChapterMapList[i];
			if (mapButton && mapButton.isChapter)
			{
				SavedChapterInfo info = saveGame.getChapterInfo((difficulty == 0) ? "history" : "history_" + difficulty, i);
				ChapterDefinition definition = Util.TryGetValue<ChapterDefinition>(mChaptersDefinition, i);
				// Each definition's key is reset to the translated chapter title, which onClick
				// shows as the mission panel title.
				if (definition != null)
					definition.key = App.T("history-" + i.ToString());
				

				if (info != null && definition != null)
				{
					mapButton.Stars = info.stars;
				}
				else
				{
					mapButton.Stars = -1;
				}

				// isNew check
				SavedMissionInfo firstFight = saveGame.getMission((difficulty == 0) ? "history" : "history_" + difficulty, i, 0);
				if (firstFight != null)
				{
					mapButton.IsNew = (firstFight.stars == 0);
				}
				else
				{
					mapButton.IsNew = false;
				}
			}
		}

		deselectElements();
	}

	/// <summary>
	/// Hides the mission panel and every highlight, then clears the selection; safe to call before
	/// InitSetup has built the dictionary.
	/// </summary>
	public void deselectElements()
	{
		this.MissionPanel.gameObject.SetActive(false);
		
		if(mChapterMapDictionary == null)
		{
			return;
		}

		foreach (MapButton mapButton in mChapterMapDictionary.Values)
		{
			mapButton.Highlight.gameObject.SetActive(false);
		}

		mapButtonSelected = null;
	}

	/// <summary>
	/// The back sound plays even when the tutorial then blocks the close.
	/// </summary>
	public void CloseSpecialMissions()
	{
		App.PlayUI(AudioCommon.ui_back_click);
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Back) == false)
		{
			return;
		}
		deselectElements();

		backButton.SetActive(true);
		specialMissions.gameObject.SetActive(false);
		// The return value is ignored here, because the panel is already closed whether or not the
		// hub opens.
		ShouldGotoBattleHUB();
	}

	/// <summary>
	/// Leaves the tower view. When the tower was entered from the battle hub, it goes there without
	/// restoring the map.
	/// </summary>
	public void CloseTower()
	{
		App.PlayUI(AudioCommon.ui_back_click);

		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Back) == false)
		{
			return;
		}
		if(ShouldGotoBattleHUB())
		{
			return;
		}
		deselectElements();

		mapGroup.gameObject.SetActive(true);
		towerManager.gameObject.SetActive(false);
		// Reuses the "closeHeroSelection" action to resync the flying island button after
		// returning to the map.
		OnAction("closeHeroSelection", null);
		
		Analytics.Send_Navigation(Analytics.paramScreen.battleMap);
	}

	/// <summary>
	/// Returns true and clears the flag after opening the battle hub when the mode was entered from
	/// it; otherwise it returns false and does nothing.
	/// </summary>
	public bool ShouldGotoBattleHUB()
	{
		if(wasModeOpenFromBattleHUB)
		{
			App.PlayBackSoundAfterSceneLoad(true);

			wasModeOpenFromBattleHUB = false;
			MenuManager.Open("openBattleHUB");
			return true;
		}
		return false;
	}

	public void CloseFlyingIsland()
	{
		App.PlayUI(AudioCommon.ui_back_click);
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Back) == false)
		{
			return;
		}
		deselectElements();

		backButton.SetActive(true);
		flyingMissions.gameObject.SetActive(false);
		ShouldGotoBattleHUB();
	}

	/// <summary>
	/// Ignored while a scene is loading. The back sound is queued for after the next scene load,
	/// even if the tutorial then blocks the action.
	/// </summary>
	public void Back()
	{
		if(!App.loadingScene)
		{
			App.PlayBackSoundAfterSceneLoad(true);
			if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Back) == false)
			{
				return;
			}
			
			if(openBattleHUB_OnBack)
			{
				openBattleHUB_OnBack = false;
				wasModeOpenFromBattleHUB = false;
				MenuManager.Open("openBattleHUB");
				return;
			}

			LoadSceneAsync("Menu", false);
		}
	}


	/// <summary>
	/// Reacts to server rewards: an "enterLevel" item with quantity -1 means not enough energy and
	/// opens the recharge prompt, and any other "enterLevel" loads the scene named in item.sub and
	/// stops processing.
	/// </summary>
	public override void SyncUI(ServerRewards serverRewards, bool showFX)
	{
		if(serverRewards != null && serverRewards.rewards != null)
		{
			foreach(RewardItem item in serverRewards.rewards)
			{
				if(item.key == "enterLevel")
				{
					if(item.quantity == -1)
					{
						App.CloseSplash();

						string text = App.T("error");
						string text2 = App.T("rechargeEnergy");
						string text3 = App.T("ok");

						App.ShowModalPanel(text, text2, text3, () => {ShopManager.Open("energy_recharge", true);}, App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "energy");
						continue;
					}

					// The tower-start analytics event is sent only when the shared level key is a
					// tower level.
					if(Core.Util.isLevelTower(App.GetSharedLevelData().levelKey))
					{
						Analytics.Send_TowerStarted();
					}
					
					Analytics.Send_Navigation(Analytics.paramScreen.battle);
					
					LoadSceneAsync(item.sub, true, 0.5f);
					return;
				}
			}	
		}
	}

	/// <summary>
	/// Refreshes locks that can change during a session, such as after a level up: difficulty
	/// buttons, the tower button and the flying island missions.
	/// </summary>
	public void SyncLocks()
	{
		mapDifficulty.UpdateStatus();
		
		MapButton tower;
		mChapterMapDictionary.TryGetValue("mysteriousIsland", out tower);
		if(tower)
		{
			tower.Locked = App.getSaveGame().isTowerLocked();
		}

		flyingMissions.SyncLocks();
	}

	/// <summary>
	/// Tells the tutorial whether a step may run on this screen right now; any step not listed
	/// returns false.
	/// </summary>
	public override bool isValid(TutorialManager.MainSteps step)
	{
        switch (step)
        {
            case TutorialManager.MainSteps.CosmusUnlocked:
            case TutorialManager.MainSteps.ArenaUnlocked:
            case TutorialManager.MainSteps.CthulhuUnlocked:
			case TutorialManager.MainSteps.Chapter2Unlocked:
			case TutorialManager.MainSteps.Chapter3Unlocked:
			case TutorialManager.MainSteps.Chapter4Unlocked:
			case TutorialManager.MainSteps.Chapter5Unlocked:
			case TutorialManager.MainSteps.Chapter6Unlocked:
			case TutorialManager.MainSteps.Chapter7Unlocked:
                // Unlock steps are held back while the stored mission key is an event level.
                return (!Util.isLevelEvent(MapManager._missionKey));
            case TutorialManager.MainSteps.TowerComplete:
                // The tower-complete step needs both a tower key and the tower view to be open.
                return (Util.isLevelTower(MapManager._missionKey) && towerManager.gameObject.activeInHierarchy);
            case TutorialManager.MainSteps.Map:
            case TutorialManager.MainSteps.Mission:
            case TutorialManager.MainSteps.RewardsHeroSelection:
            case TutorialManager.MainSteps.MapToFuse:
            case TutorialManager.MainSteps.MapBackToBattle:
            case TutorialManager.MainSteps.FusionSkillMapToFuse:
            case TutorialManager.MainSteps.MapThirdMission:
            case TutorialManager.MainSteps.HeroSelectionThirdMission:
                return true;

            case TutorialManager.MainSteps.HeroSelection:            
            case TutorialManager.MainSteps.HeroSelectionBackToBattle:
                // These steps need at least two saved heroes.
                return (App.getSaveGame().getSavedHeroesInfo(false).Count >= 2);
            case TutorialManager.MainSteps.FriendsUnlocked:
                // The friends step needs hero selection open with friends shown, the current
                // level's last mission unlocked, and no event canvas on screen.
                return (heroSelection != null && heroSelection.gameObject.activeInHierarchy && heroSelection.friendsActive() && App.getSaveGame().isLastMissionUnlocked(heroSelection.getLevelKey()) && !isEventCanvasActive());
            default:
                return false;
        }
	}

    /// <summary>
    /// Looks up the event canvas by name each call; true only if it exists and is active in the
    /// hierarchy.
    /// </summary>
    private bool isEventCanvasActive()
    {
		bool b = false;
		GameObject go = GameObject.Find("Runtime - EventCanvas");
		if(go && go.activeInHierarchy)
		{
			b = true;
		}
		return b;
    }

	/// <summary>
	/// eventName has the form "cmd_context", e.g. "close_tower" gives cmd "close" and context
	/// "tower". "close" resyncs the counters and restores views after the shop or a level up;
	/// "open" hides them.
	/// </summary>
	public override void OnOverlayEvent(string eventName, string overlayType = "")
	{
		if(string.IsNullOrEmpty(eventName))
			return;
		
		string[] part = eventName.Split('_');
		string cmd = Util.TryGetValue<string>(part, 0);
		string curContext = Util.TryGetValue<string>(part, 1);

		// Mystery card overlays are ignored completely, including by the base handler.
		if(overlayType.CompareTo("mysteryCard") == 0)
			return;

		// The base handler receives only the command part, with no overlay type.
		base.OnOverlayEvent(cmd, string.Empty);
		
		if(cmd.CompareTo("close") == 0)
		{
			SaveGame saveGame = App.getSaveGame();

			// The counter is given the difference between the saved and the displayed keys, e.g.
			// 12 saved and 10 shown adds 2.
			keysCounter.onCoinReceived(App.getNID(), saveGame.getQuickKeys() - keysCounter.value, false);
			arenaTicketPanel.SyncData();
			energyPanel.SyncData();

			if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0)
			{
				// A shop opened from the tower hid the tower view (see the "open" branch), so it
				// is shown again here.
				if(!string.IsNullOrEmpty(curContext) && curContext.CompareTo("tower") == 0)
				{
					towerManager.gameObject.SetActive(true);
					towerManager.SyncCounters();
					Analytics.Send_Navigation(Analytics.paramScreen.tower);
				}
				else if (heroSelection.gameObject.activeInHierarchy)
				{
					Analytics.Send_Navigation(Analytics.paramScreen.missionOverview);
				}
				else
				{
					Analytics.Send_Navigation(Analytics.paramScreen.battleMap);
				}
				
				QuickLootManager.FindAndActivate();
			}
			//Level up!
			else if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("lvlUp") == 0)
			{
				QuickLootManager.FindAndActivate();
				SyncLocks();
				QuickLootManager.FindAndMarkLevelingUP(false);
			}		
		}
		else if(cmd.CompareTo("open") == 0)
		{
			// Opening the shop from the tower hides the tower view until the matching close event.
			if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0)
			{
				if(!string.IsNullOrEmpty(curContext) && curContext.CompareTo("tower") == 0)
				{
					towerManager.gameObject.SetActive(false);
				}
				
				
				QuickLootManager.FindAndDeactivate();
			}
			else if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("lvlUp") == 0)
			{
				QuickLootManager.FindAndMarkLevelingUP(true);
			}
		}
	}

	/// <summary>
	/// Routes server responses by query name. Most branches fall through to the base handler at the
	/// end; only a failed syncPlayer returns true without calling it.
	/// </summary>
	public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
	{
		if(query == "syncPlayer" && !string.IsNullOrEmpty(response.Error))
		{
			App.CloseSplash();
			string text = "Error";
			string text2 = App.T(response.Error);
			string text3 = App.T("ok");

			App.ShowModalPanel(text, text2, text3, () => {return;}, ModalPanelManager.Avatar.COLONELERROR);

			return true;
		}

		if(query == "marketManager")
		{
			string error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("market"), string.Format(App.T(error)), ModalPanelManager.Avatar.COLONELERROR);
			}
			else
			{
				// Heroes granted by the response are inserted into hero selection at their sorted
				// index.
				if(sReward != null && sReward.heroes != null)
				{
					foreach(KeyValuePair<string, SavedHeroInfo> pair in sReward.heroes)
					{
						int index = App.getSaveGame().getSortHeroIndex(pair.Key);
						heroSelection.AddHero(index, pair);
					}
				}

				if(this.MissionPanel != null)
				{
					this.MissionPanel.SyncUI();
				}
			}
		}
		else if(query == "expandHeroSlots")
		{
			string error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("expandSlots"), string.Format(App.T(error)), ModalPanelManager.Avatar.COLONELERROR);
			}
			else
			{
				if(App.getNetworkManager().isShopActive())
				{
					App.getNetworkManager().GetShop().SyncUI(sReward, true);
				}
				
				App.ShowModalPanel(App.T("expandSlots"), App.T("expandSlotsConfirm"), ModalPanelManager.Avatar.COLONEL);
			}
        }
        else if (query == "buyItemIAP")
        {
            OnCommonBuyItemIAP(response, uid, sReward);
        }
		else if(query == "TowerManager")
		{
			string error = response.Error;
			if(!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("tower"), App.T(error), ModalPanelManager.Avatar.COLONEL);
				if(!string.IsNullOrEmpty(uid) && uid.CompareTo("getTower") == 0)
				{
					// Stops the tower coroutine that waits forever for hasServerTower, then clears
					// the selection and drops the fade so the map is usable again.
					StopCoroutine("iOpenTower");
					deselectElements();
					SetFadeSpeed(0f);
					BeginFade(-1);
				}
			}else{
				// Rewards are applied to the save before any uid-specific handling reads them.
				App.getSaveGame().applyRewards(sReward);
				if(uid != null)
				{
					switch(uid)
					{
						case "getTower":
							// Releases the wait loop in iOpenTower.
							hasServerTower = true;
						break;
						
						case "completeRun":
							App.getTower().isDirty = false;
							towerManager.SyncUI(sReward);
							Analytics.Send_TowerCompleted();
						break;

						default:

							break;
					}
				}
				if(sReward != null && sReward.heroes != null)
				{
					foreach(KeyValuePair<string, SavedHeroInfo> pair in sReward.heroes)
					{
						int index = App.getSaveGame().getSortHeroIndex(pair.Key);
						heroSelection.AddHero(index, pair);
					}
				}
			}
		}
		else if(query == "claimLevelReward")
		{
			string error = response.Error;
			if (!string.IsNullOrEmpty (error))
			{
				if(error == "noEnoughEnergy")
				{
					Debug.Log("No EnoughEnergy. Send to store");

	                string text = App.T("error");
					string text2 = App.T("rechargeEnergy");
					string text3 = App.T("yes");

					App.ShowModalPanel(text, text2, text3, () => {ShopManager.Open("energy_recharge", true);}, App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "energy");

					// Each error branch still passes the response to the base handler before
					// returning.
					return base.OnNetworkResponse(query, response, uid, sReward);
				}

				if(error == "noEnoughQuickKey")
				{
					Debug.Log("No EnoughQuickKey. Send to store");

	                string text = App.T("error");
					string text2 = App.T("rechargeQuickKeys");
					string text3 = App.T("yes");

					App.ShowModalPanel(text, text2, text3, () => {ShopManager.Open("quickKey_recharge", true);}, App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "quickKey");

					return base.OnNetworkResponse(query, response, uid, sReward);
				}

				App.ShowModalPanel(App.T("quickLoot"), string.Format(App.T(error)), ModalPanelManager.Avatar.COLONELERROR);
				return base.OnNetworkResponse(query, response, uid, sReward);
			}

			// Counter values come from the syncDB block of the response data itself, not from the
			// sReward argument.
			ServerRewards claimLevelRewardSReward = Util.JSON_Deserialize< ServerRewards>(response.Data);
			
			claimLevelRewardSReward.fromQuery = "claimLevelReward";
            // Each counter animates by the difference between the server value and its displayed
            // value.
            keysCounter.onCoinReceived(App.getNID(), claimLevelRewardSReward.syncDB.quickKey - keysCounter.value, true);
            arenaTicketPanel.onReceived(claimLevelRewardSReward.syncDB.arenaTickets - arenaTicketPanel.value, true);
            energyPanel.onReceived(claimLevelRewardSReward.syncDB.energy - energyPanel.value, true);
			
			QuickLootManager.OpenChest(claimLevelRewardSReward);

		}
		else if(query == "RuneManager")
		{
			// A rune response closes the reward tooltip, if one is open, found by its GameObject
			// name.
			GameObject tooltipReward = GameObject.Find("TMP-CanvasToolTipReward");
			if(tooltipReward) {
				TooltipReward tooltipRewardObj = tooltipReward.GetComponent<TooltipReward>();
				if(tooltipRewardObj) {
					tooltipRewardObj.Close();
				}
			}
		}
		else if(query == "ClanManager")
		{
            string error = response.Error;
            if (!string.IsNullOrEmpty(error))
            {
                App.ShowModalPanel(App.T("alliance"), App.T(error), ModalPanelManager.Avatar.COLONEL);
                
            }
        }

		return base.OnNetworkResponse(query, response, uid, sReward);
	}

	/// <summary>
	/// Plays the click sound, then opens the shop tab only if the tutorial expects a shop event.
	/// </summary>
	public override void OpenShop(string tab)
	{
		App.PlayUI(AudioCommon.ui_generic_click);
		if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop) == false)
		{
			return;
		}
		ShopManager.Open(tab, true);
	}

    /// <summary>
    /// Opens chat only if the tutorial expects a chat event.
    /// </summary>
    public void ChatClick()
    {
        if(App.getTutorialManager().expectedEvent(TutorialManager.Events.Chat) == false)
        {
            return;
        }
        ChatCanvas.Open();
    }
}
