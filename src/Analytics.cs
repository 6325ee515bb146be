using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Advertisements;

using com.adjust.sdk;
using DeltaDNA;

using Core;
using Core.Network;
using Core.Class;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using Core.Class.Inbox;
using Core.Class.Level;
using BattleManager;

using Assets.Core.Class.SaveGame;

public class Analytics
{
	/// <summary>
	/// Description of the available elements.
	/// </summary>

	public enum transactionType
	{
		CREATION,	// BUY a hero from the GACHA
		FUSION,		// FUSION of heroes
		IAP,		// Buy AD-REMOVE for REAL
		PURCHASE,	// BUY a token in the store by coines or gems
		REFINE,		// REFINE a hero, paying gold and/materials
		SEND		// SEND materials to the cementery
	}
	public enum paramQuestType
	{
 		none,
 		daily,
 		mission,
 		achievement
 	}
 	public enum paramBattleType
 	{
 		none,
 		history,
 		hard,
 		hell,
 		cosmus,
 		cthulhu,
 		arena,
 		events,
 		tower,
 		atlantis
 	}
	public enum paramScreen
	{
		none,
		title,   			// Pantalla de presentacion
		loading,			// Carga de datos
		menu,				// Menu principal
		options,			// Pantalla de opciones 
		mail,				// Pantalla de buzon

		rewards,			// Pantalla de recompensas
		store,				// Pantalla de la tienda

		creation,			// Pantalla de creacion de personajes
		token,				// Pantalla de opciones cuando te toca personaje por token

		specialTokens,		// Pantalla de opciones cuando tienes tokens varios pero no es por token

		fuse,				// Pantalla de fusion
		heroes,				// Pantalla de los personajes
		collection,			// Pantalla de la coleccion

		quest,				// Pantalla de misiones

		battleMap,			// Mapa
		missionOverview,	// Previa a las misiones

		battle,				// Pantalla de batalla

		reward,				// Pantalla de recompensas tras batalla
		background,			// Cuando entramos o salimos de la aplicacion
		
		arena_menu,			// Pantalla del menú principal de la arena
		arena_safe,			// Módulo de la caja fuerte
		arena_results,		// Zona de fácil acceso a recompensas
		arena_defenders,	// Pantalla para seleccionar los defensores
		arena_ranking,		// Liga
		arena_battleOverview,// Previa a los combates de la arena
		arena_rewards,		// Previa a las recompensas de la arena
		
		artefacts,			// Pantalla de artefactos
		
		nanochips,			// Pantalla de la creación de runas
		nanochips_empower,	// Pantalla de la fusión de runas

		tower,				// Piscina
		alliance			// Clanes (Alliance)
	};
	public enum paramGuiAction
	{
		none,				// No hay ninguna acción
		swapMenu,			// Cambiar de Menú
		show,				// Mostrar
		show_auto,			// Mostrar automáticamente (no llamada por botón)
		info,				// Mostrar información
		buy,				// Comprar
		cancel,				// Cancelar
		social,				// Enviar al Chat
		change				// Cambiar de pantalla
	};

	public enum virtualCurrencyType
	{
		COIN,
		ENERGY
	}
	public enum itemType
	{
		Consumable,
		Gameplay,
		Abstract
	}

	private static paramScreen currentScreen;
	private static string platform;
	private static Dictionary<string, paramScreen> sceneMap;

	private static bool isInitialized;

	private static AdjustAttribution adjust_attribution;
	private string adjustEvent;

	public static bool isDirtyCache;
	//Auxiliary variables to prevent multi-calls from the Core.App  - resources
	private static int cache_TokensCount;
	private static int cache_CubesCount;
	private static int cache_CrystalsCount;
	// User progress
	private static int cache_ProgressLevels;
	private static int cache_ProgressHardLevels;
	private static int cache_ProgressMaxHeroPower; 
	private static int cache_UnlockedHeroes;
	private static int cache_DailyMissionsAvailable;

	private static string logHeader = "<b><color=#00AA00>Analytics</color></b>\n";

	public Analytics()
	{
		isInitialized = false;
		isDirtyCache = true;
		platform = "UNKNOWN";
		currentScreen = paramScreen.title;
		sceneMap = new Dictionary<string, paramScreen> 
		{
			{ "menu",			paramScreen.menu },
			{ "startscreen",	paramScreen.loading },
			{ "fuse",			paramScreen.fuse },
			{ "creation",		paramScreen.creation },
			{ "characters",		paramScreen.heroes },
			{ "arena",			paramScreen.arena_menu },
			{ "tutorialalpha",	paramScreen.battle },
			{ "artefacts",		paramScreen.artefacts }
		};
	}

	public void Init()
	{
		if(isInitialized)return;

		string nextEnvKey = 	"DEV_ENVIRONMENT_KEY";
		string nextEnvURL = 	"http://collect.analytics.example/collect/api";
		string nextEnvEngageURL=  "http://engage.analytics.example";

		if(!Core.App.isDevMode)
		{
			nextEnvKey = 	"LIVE_ENVIRONMENT_KEY";
			nextEnvURL = 	"https://collect.analytics.example/collect/api";
			nextEnvEngageURL=  "https://engage.analytics.example";
		}

		Singleton<DDNA>.Instance.ClientVersion = Constants.APP_VERSION;
		Singleton<DDNA>.Instance.StartSDK(nextEnvKey, nextEnvURL, nextEnvEngageURL);
		Debug.Log(logHeader+"Started "+ (Core.App.isDevMode? "QA":"PROD")+" with event Key:"+nextEnvKey + " / User:" + DDNA.Instance.UserID );

		switch (Application.platform) 
		{
		case RuntimePlatform.IPhonePlayer:      platform = "IOS";	break;
        case RuntimePlatform.Android:           platform = "ANDROID";	break;
        case RuntimePlatform.WindowsPlayer:     platform = "PC_CLIENT";	break;
        default:                       			platform = "UNKNOWN";	break;
		}

		Analytics.Send_NavigationBoot();
		Analytics.Send_AskTestAB();
		StartAdjust();
		StartUnityAds();
		isInitialized = true;
	}
	//---------------------------------------------
	//	ADJUST
	//---------------------------------------------
	public void StartAdjust()
	{
		string appToken = "ADJUST_APP_TOKEN";
		AdjustConfig config;

		if(!Core.App.isDevMode)
		{
			config = new AdjustConfig(appToken, AdjustEnvironment.Production, true);
			config.setLogLevel(AdjustLogLevel.Suppress);
			config.setLogDelegate((msg) => Debug.Log(msg));
		}
		else
		{
			config = new AdjustConfig(appToken, AdjustEnvironment.Production, false);
			config.setLogLevel(AdjustLogLevel.Verbose);
			config.setLogDelegate((msg) => Debug.Log(msg));
		}

		//Delta-dna, call this method for every time do an adjust start 
        adjust_attribution = new AdjustAttribution();

		config.setLaunchDeferredDeeplink (false);

		config.setSessionSuccessDelegate(SessionSuccessCallback, "Adjust");
		config.setSessionFailureDelegate(SessionFailureCallback, "Adjust");
		
		config.setAttributionChangedDelegate (this.AttributionChangedCallback, "Adjust");

		Adjust.start(config);
	}

	public void AttributionChangedCallback(AdjustAttribution attributionData)
	{
		try
		{
			if(attributionData == null)
				return;

			adjust_attribution.trackerName = (attributionData.trackerName == null)? string.Empty : attributionData.trackerName;
			adjust_attribution.trackerToken = (attributionData.trackerToken == null)? string.Empty : attributionData.trackerToken;
			adjust_attribution.network = (attributionData.network == null)? string.Empty : attributionData.network;
			adjust_attribution.campaign = (attributionData.campaign == null)? string.Empty : attributionData.campaign;
			adjust_attribution.adgroup = (attributionData.adgroup == null)? string.Empty : attributionData.adgroup;
			adjust_attribution.creative = (attributionData.creative == null)? string.Empty : attributionData.creative;
			adjust_attribution.clickLabel = (attributionData.clickLabel == null)? string.Empty : attributionData.clickLabel;
			adjust_attribution.adid = (attributionData.adid == null ) ? string.Empty : attributionData.adid;

			if(string.IsNullOrEmpty(attributionData.adgroup))	attributionData.adgroup = string.Empty;
			if(string.IsNullOrEmpty(attributionData.campaign))	attributionData.campaign = string.Empty;
			if(string.IsNullOrEmpty(attributionData.creative))	attributionData.creative = string.Empty;
			if(string.IsNullOrEmpty(attributionData.network))	attributionData.network = string.Empty;
			if(string.IsNullOrEmpty(attributionData.trackerName))	attributionData.trackerName = string.Empty;
			if(string.IsNullOrEmpty(attributionData.trackerToken))	attributionData.trackerToken = string.Empty;

			GameEvent gameEvent = new GameEvent("adjustAttribution");  // The event type

			string eventKind = (adjustEvent == null) ? "REATTRIBUTION" : adjustEvent;
			adjustEvent = null;

			gameEvent.AddParam("adjAttrActivityKind", eventKind);

			string campaign = (attributionData.network + ":" + ((attributionData.campaign == null)? string.Empty : attributionData.campaign)).Replace(" ",string.Empty);
			if(campaign.Length > 71)
			{
				campaign = campaign.Substring(0, 71);
			}

			gameEvent.AddParam("acquisitionChannel", campaign);
			gameEvent.AddParam("adjAttrAdgroup", attributionData.adgroup);
			gameEvent.AddParam("adjAttrCampaign", attributionData.campaign);
			gameEvent.AddParam("adjAttrCreative",attributionData.creative);
			gameEvent.AddParam("adjAttrNetwork", attributionData.network);
			gameEvent.AddParam("adjAttrTrackerName", attributionData.trackerName);
			gameEvent.AddParam("adjAttrTrackerToken", attributionData.trackerToken);
			gameEvent.AddParam("platform", DDNA.Instance.Platform);
			gameEvent.AddParam("sdkVersion", "4.11.0");
			
			Analytics.Record(gameEvent);

			Debug.LogFormat("<<<< Adjust >>>> Attribution changed Tracker={0} network={1} kind={2}", adjust_attribution.trackerName, adjust_attribution.network, eventKind );
		}
		catch(Exception e)
		{
			Debug.LogWarning("Ajust2Delta Exception - " + e.ToString());
		}
	}

	// Session is always the first one occurring
	public void SessionSuccessCallback(AdjustSessionSuccess sessionSuccessData)
	{
		Debug.Log("<<<< Adjust >>>> Session OK");
		AdjustAttribution  attr = Adjust.getAttribution ();
		if(attr != null)
		{
			adjustEvent = "SESSION";
			AttributionChangedCallback(attr);
		}
	}

	void SessionFailureCallback(AdjustSessionFailure obj)
	{
		Debug.Log("<<<< Adjust >>>> Session FAILURE");
		Debug.Log(obj.ToString());
	}

	//---------------------------------------------
	//	UNITY ADS
	//---------------------------------------------
	public void StartUnityAds()
	{
		try
		{

#if UNITY_ANDROID
			Debug.Log("Initialize UNITYADS-ANDROID: "+Core.Constants.STOREKIT_UNITYADS_ANDROID_TOKEN);
			Advertisement.Initialize(Core.Constants.STOREKIT_UNITYADS_ANDROID_TOKEN, false);
#else
			Debug.LogFormat("Don't initialize unitiads in {0}", Application.platform);
#endif
		}
		catch(Exception)
		{
			Debug.LogWarning("Unable to initialize UNITYADS-ANDROID" );
		}
	}

	public void PlayUnityAd(string myParam)
	{
		TutorialManager tutorialController = App.getTutorialManager();

		if(!tutorialController.expectedEvent(TutorialManager.Events.PlayFyberAd))
			return;	// Not completed TUTORIAL section..

		if(myParam.CompareTo("freeCube")==0 || myParam.CompareTo("freeSuperCube")==0)
		{
			// Opening a cube, we must check up available hero slots.
			int heroes = App.getSaveGame().getHeroesCount() +1;
			int slots = App.getSaveGame().getHeroSlots();
			if(heroes>slots)
			{
				// no more slots, we can't open the free cube..
				App.ShowExpandSlots();
				return;
			}
		}

		App.SetAudioMute(true);
		App.getNetworkManager().ShowLoading (true,true);

		ShowOptions showOptions = new ShowOptions{ resultCallback = iUnityAdsShowResult};
		videoAds_waitingParam = myParam;
		App.getNetworkManager().StartCoroutine(this.iShowAds(showOptions));
	}

	private const string videoSuccess = "CLOSE_FINISHED";
	private const string videoAborted = "CLOSE_ABORTED";
	private const string videoSkip = "SKIP";

	public string videoAds_waitingParam;

	IEnumerator iShowAds(ShowOptions options)
	{
		if(!App.areAdsActive(videoAds_waitingParam))
		{
			App.getNetworkManager().GetRunner().OnEventAD("Finished", videoSuccess, videoAds_waitingParam);
			yield break;
		}

		int timeOut = 32;
		while(timeOut >0)
		{
			timeOut--;
			if (Advertisement.IsReady())
			{
				Advertisement.Show("rewardedVideo", options);
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}

		Debug.LogWarning("Ads TimeOut: Give the price");
		App.getNetworkManager().GetRunner().OnEventAD("Finished", videoSuccess, videoAds_waitingParam);
		yield break;
	}

	void iUnityAdsShowResult(ShowResult result)
	{
		if (result == ShowResult.Finished){
			Debug.Log("Video completed - Offer a reward to the player");
			App.getNetworkManager().GetRunner().OnEventAD("Finished", videoSuccess, videoAds_waitingParam);
		}else if (result == ShowResult.Skipped){
			Debug.LogWarning("Video was skipped - Do NOT reward the player");
			App.getNetworkManager().GetRunner().OnEventAD("Finished", videoAborted, videoAds_waitingParam);
		}else if (result == ShowResult.Failed){
			Debug.LogError("Video failed to show");
			App.getNetworkManager().GetRunner().OnEventAD("Finished", videoAborted, videoAds_waitingParam);
		}
	}

	public bool isVideoRewarded(string status)
	{
		return status.CompareTo(videoSuccess)==0;
	}

	public bool isVideoAborted(string status)
	{
		return status.CompareTo(videoAborted)==0;
	}

	public bool isVideoSkipped(string status)
	{
		return status.CompareTo(videoSkip)==0;
	}

	//---------------------------------------------
	//	DELTA-DNA
	//---------------------------------------------

	public static void Send_NavigationBoot()
	{
		try
		{
			GameEvent gameEvent = new GameEvent("navigation");  // The event type

			gameEvent.AddParam("nextScreen",paramScreen.title.ToString()).AddParam("previousScreen","background");
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - Send_NavigationBoot");
		}
	}
	public static void Send_NavigationBackground(bool background)
	{
		try
		{
			if(!isInitialized) return;	// Called from NetworkCore before init analytics.

			GameEvent gameEvent = new GameEvent("navigation");  // The event type
			if(background)
				gameEvent.AddParam("nextScreen",paramScreen.background.ToString()).AddParam("previousScreen",currentScreen.ToString());
			else
				gameEvent.AddParam("nextScreen",currentScreen.ToString()).AddParam("previousScreen",paramScreen.background.ToString());

			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record(gameEvent);
		}
		catch(Exception e)
		{
			Debug.LogError("DeltaDNA - NavigationBackground\n"+e.ToString());
		}
	}

	public static void Send_Navigation(paramScreen nextScreen, string navigationButtonName = "")
	{
		try
		{
			if(currentScreen.ToString() == nextScreen.ToString()) return;

			GameEvent gameEvent = new GameEvent("navigation");  // The event type
			gameEvent.AddParam("nextScreen",nextScreen.ToString()).AddParam("previousScreen",currentScreen.ToString());
			if(!string.IsNullOrEmpty(navigationButtonName)) gameEvent.AddParam("navigationButtonName",navigationButtonName);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			currentScreen = nextScreen;

			Analytics.Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - Navigation");
		}
	}

	/// <summary>
	/// Convenience
	/// </summary>
	/// <param name="nextSceneName">Next scene name.</param>
	public static void Send_NavigationBySceneName(string nextSceneName)
	{
		try
		{
			paramScreen screen;
			if(sceneMap.TryGetValue(nextSceneName.ToLower(), out screen))
			{
				Send_Navigation(screen, string.Empty);
			}
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - NavigationBySceneName");
		}
	}
	
	//-- GUI
	public static void Send_GuiInteraction (paramGuiAction guiAction, string guiObjectID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("guiInteraction")
							.AddParam("guiAction", guiAction.ToString())
							.AddParam("guiObjectID", guiObjectID)
							.AddParam("screen", currentScreen.ToString());
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - GuiInteraction");
		}
	}

	public static void Send_MissionStarted()
	{
		try
		{
			GameEvent gameEvent = new GameEvent("missionStarted");
			Analytics.AddMissionInfo(gameEvent);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception e)
		{
			Debug.LogError("DeltaDNA - MissionStarted\n" + e.ToString());
		}
	}

	public static void Send_MissionCompleted (List<EnemyData> enemies, int continues = 0)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("missionCompleted")
														.AddParam("continuesUsed",	continues);
			Analytics.AddMissionInfo(gameEvent);
			Analytics.AddEnemiesInfo(gameEvent, enemies);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception e)
		{
			Debug.LogError("DeltaDNA - MissionCompleted\n" + e.ToString());
		}
	}

	public static void Send_MissionFailed (List<EnemyData> enemies, int deathWave, int continues = 0)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("missionFailed")
														.AddParam("continuesUsed",	continues)
														.AddParam("deathWave", deathWave);
			Analytics.AddMissionInfo(gameEvent);
			Analytics.AddEnemiesInfo(gameEvent, enemies);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - MissionFailed");
		}
	}

	public static void Send_OptionsChanged(string option, string value)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("optionsChange")
														.AddParam("optionName",	option)
														.AddParam("newValue", value);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - OptionsChanged");
		}
	}

	public static void Send_QuestCompleted (string questType, string questName, int questCount = 1)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("questCompleted")
														.AddParam("questName",	questName)
														.AddParam("questType", questType)
														.AddParam("questCount", questCount);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - QuestCompleted");
		}
	}

	public static void Send_LevelUp ()
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("levelUp")
												.AddParam("levelUpName",	"a");

			Analytics.AddRewards(gameEvent, "levelUp", null);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - LevelUp");
		}
	}

	public static void Send_LeagueStarted ()
	{
		try
		{
			ArenaPlayer player = Core.App.getArenaPlayer();
			if(player == null) return;
			if(player.data == null) return;
			if(player.data.leagueStatus == null) return;
			if(player.getSeasonDivision().CompareTo("0")==0) return;
			if(player.data.leagueStatus.divisionMatchesPlayed != 0) return;

			int division = player.data.leagueStatus.divisionID + 1;

			GameEvent gameEvent = new GameEvent("leagueStarted")
												.AddParam("leagueRank", division);
										
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendLeagueStarted");
		}
	}

	public static void Send_LeagueCompleted (bool champion, int division)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("leagueCompleted")
												.AddParam("leagueRank", division+1)
												.AddParam("leagueTitleWin", champion);				
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendLeagueCompleted");
		}
	}

	public static void Send_LeagueFailed (bool down, int division)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("leagueFailed")
												.AddParam("leagueRank", division+1)
												.AddParam("leagueRankDown", down);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendLeagueFailed");
		}
	}

	public static void Send_TowerCompleted ()
	{
		try 
		{
			Assets.Core.Class.Tower.Tower.Data tower = Core.App.getTower();
			if(tower == null) return;

			GameEvent gameEvent = new GameEvent("towerCompleted")
											.AddParam("towerID",	Constants.GAMEMODE_TOWER_SKYSCRAPER)
											.AddParam("towerFloor", tower.floor - 1)
											.AddParam("towerOrder", tower.completed);
	
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTowerCompleted");
		}
	}

	public static void Send_TowerStarted ()
	{
		try
		{
			Assets.Core.Class.Tower.Tower.Data tower = Core.App.getTower();
			if(tower == null) return;

			if(tower.floor == 0 && tower.enemies.Count == 0 && tower.heroes.Count == 0 && tower.rewards.Count == 0)
			{
				GameEvent gameEvent = new GameEvent("towerStarted")
												.AddParam("towerID",	Constants.GAMEMODE_TOWER_SKYSCRAPER)
												.AddParam("towerOrder", tower.completed);
		
				Analytics.AddVersionInfo(gameEvent);
				Analytics.AddResourcesInfo(gameEvent);
				Analytics.Record (gameEvent);
			}
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTowerStarted");
		}
	}

	public static void Send_TrainingReset (string heroUID)
	{
		try 
		{
			if(string.IsNullOrEmpty(heroUID))return;

			SavedHeroInfo savedInfo = Core.App.getSaveGame().getSavedHeroInfo(heroUID);
			if(savedInfo == null)return;

			string heroItem = getHeroItem("hero",savedInfo);

			GameEvent gameEvent = new GameEvent("trainingReset")
											.AddParam("trainingHeroID",	heroItem);
	
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTrainingReset");
		}
	}
	public static void Send_TrainingStart (string heroUID)
	{
		try 
		{
			if(string.IsNullOrEmpty(heroUID))return;

			SavedHeroInfo savedInfo = Core.App.getSaveGame().getSavedHeroInfo(heroUID);
			if(savedInfo == null)return;

			string heroItem = getHeroItem("hero",savedInfo);

			GameEvent gameEvent = new GameEvent("trainingStart")
											.AddParam("trainingHeroID",	heroItem);
	
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTrainingStart");
		}
	}
	public static void Send_TrainingEnd (string heroUID)
	{
		try 
		{
			if(string.IsNullOrEmpty(heroUID))return;

			SavedHeroInfo savedInfo = Core.App.getSaveGame().getSavedHeroInfo(heroUID);
			if(savedInfo == null)return;

			string heroItem = getHeroItem("hero",savedInfo);

			GameEvent gameEvent = new GameEvent("trainingEnd")
											.AddParam("trainingHeroID",	heroItem);
	
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTrainingEnd");
		}
	}
		
	public static void Send_CustomAdRequest (string adID, string adType)
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("customAdRequest")
								.AddParam("customAdID",	adID)
								.AddParam("customAdScreen", currentScreen.ToString())
								.AddParam("customAdType",	adType);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendCustomAdRequest");
		}
	}
	public static void Send_CustomAdCancel (string adID, string adType)
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("customAdCancel")
								.AddParam("customAdID",	adID)
								.AddParam("customAdScreen", currentScreen.ToString())
								.AddParam("customAdType",	adType);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendCustomAdCancel");
		}
	}
	public static void Send_CustomAdSuccess (string adID, string adType)
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("customAdSuccess")
								.AddParam("customAdID",	adID)
								.AddParam("customAdScreen", currentScreen.ToString())
								.AddParam("customAdType",	adType);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendCustomAdSuccess");
		}
	}
	public static void Send_CustomAdFail (string adID, string adType)
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("customAdFail")
								.AddParam("customAdID",	adID)
								.AddParam("customAdScreen", currentScreen.ToString())
								.AddParam("customAdType",	adType);
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendCustomAdFail");
		}
	}
	public static void Send_UndefinedEvent (string eventName, float eventNumeric = 0, string eventText = "", string eventType = "")
	{
		try 
		{
			GameEvent gameEvent = new GameEvent("undefinedEvent")
								.AddParam("undefinedEventName",	eventName)
								.AddParam("undefinedEventNumeric",	eventNumeric);
			if(!string.IsNullOrEmpty(eventText))
				gameEvent.AddParam("undefinedEventText", eventText);
			if(!string.IsNullOrEmpty(eventType))
				gameEvent.AddParam("undefinedEventType", eventType);
			
			Analytics.AddVersionInfo(gameEvent);
			Analytics.AddResourcesInfo(gameEvent);
			Analytics.Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - UndefinedEvent");
		}
	}

	public static int ftueVariant = -1;

	//  FTUE MARKERS
	public enum ftueLandMark
	{
		none = 0,
		loadingScreen,
		downloadStart,
		downloadEnd,
		firstDialog,
		firstHeroStart,
		firstHeroMenu,
		firstHeroCreate,
		firstHeroEnd,
		mockBattleStart,
		mockBattleStartFirstWave,
		mockBattleAttack,
		mockBattleStartSecondWave,
		mockBattleDamage,
		mockBattleSummonAllies,
		mockBattleSelectFirestorm,
		mockBattleUseFirestorm,
		mockBattleUseSkill,
		mockBattleStartThirdWave,
		mockBattleCinematic,
		mockBattleBossStart,
		mockBattleEndFirstTurn,
		mockBattleEndSecondTurn,
		mockBattleSelectPet,
		mockBattleUsePet,
		mockBattleBossDeath,
		mockBattleShowRewards,
		mockBattleEnd,
		gachaStart,
		gachaShow,
		gachaEnd,
		secondHeroStart,
		secondHeroMenu,
		secondHeroToken,
		secondHeroBowman,
		secondHeroCreate,
		secondHeroFinished,
		secondHeroBack,
		firstMissionStart,
		firstMissionMap,
		firstMissionLevel,
		firstMissionOverview,
		firstMissionBattle,
		firstMissionFirstWave,
		firstMissionSkillHelp,
		firstMissionFirstWaveKill,
		firstMissionSecondWave,
		firstMissionWin,
		firstMissionReward,
		firstMissionEnd,
		firstFusionStart,
		firstFusionMainMenu,
		firstFusionFusionMenu,
		firstFusionThor,
		firstFusionDog,
		firstFusionPowerup,
		firstFusionEnd,
		secondMissionLevel,
		secondMissionOverview,
		secondMissionBattle,
		secondMissionFirstWave,
		secondMissionFirstWaveKill,
		secondMissionSecondWave,
		secondMissionWin,
		secondMissionReward,
		secondMissionEnd,
		secondFusionStart,
		secondFusionMainMenu,
		secondFusionFusionMenu,
		secondFusionBow1,
		secondFusionBow2,
		secondFusionPowerup,
		secondFusionEnd,
		thirdHeroStart,
		thirdHeroMenu,
		thirdHeroCreate,
		thirdHeroEnd,
		thirdMissionLevel,
		thirdMissionOverview,
		thirdMissionBattle,
		thirdMissionFirstWave,
		thirdMissionFirstWaveKill,
		thirdMissionSecondWave,
		thirdMissionSecondWaveKill,
		thirdMissionThirdWave,
		thirdMissionWin,
		thirdMissionReward,
		thirdMissionEnd,
		fourthMissionLevel,
		fourthMissionOverview,
		fourthMissionBattle,
		fourthMissionFirstWave,
		fourthMissionFirstWaveKill,
		fourthMissionSecondWave,
		fourthMissionSecondWaveKill,
		fourthMissionThirdWave,
		fourthMissionWin,
		fourthMissionReward,
		fourthMissionEnd,
		fifthMissionLevel,
		fifthMissionOverview,
		fifthMissionBattle,
		fifthMissionFirstWave,
		fifthMissionFirstWaveKill,
		fifthMissionSecondWave,
		fifthMissionSecondWaveKill,
		fifthMissionThirdWave,
		fifthMissionWin,
		fifthMissionReward,
		fifthMissionEnd,
		sixthMissionLevel,
		sixthMissionOverview,
		sixthMissionBattle,
		sixthMissionFirstWave,
		sixthMissionFirstWaveKill,
		sixthMissionSecondWave,
		sixthMissionSecondWaveKill,
		sixthMissionThirdWave,
		sixthMissionWin,
		sixthMissionReward,
		sixthMissionEnd,

		arenaTutorialStart,
		arenaTutorialName,
		arenaTutorialSelectHeroes,
		arenaTutorialSafe,
		arenaTutorialRecollect,
		arenaTutorialMenu,
		arenaTutorialFight,
		arenaTutorialEnemy,
		arenaTutorialOverview,
		arenaTutorialBattle,
		arenaTutorialBattleFirstKill,
		arenaTutorialBattleSecondKill,
		arenaTutorialBattleThirdKill,
		arenaTutorialBattleFourthKill,
		arenaTutorialBattleEnd,
		arenaTutorialRewards,
		arenaTutorialEnd
	}
	public enum ftueMissionResult
	{
		win,
		reward,
		end
	}

	public static void SaveFTUEStep(ftueLandMark ftueStep)
	{
		string ftueKey = Constants.PLAYER_PREFS_FTUE_KEY;
		PlayerPrefs.SetInt(ftueKey, (int)ftueStep);
		PlayerPrefs.Save();
	}
	public static bool ValidFTUEStep(ftueLandMark ftueStep)
	{
		bool result = false;
		ftueLandMark currentFTUEProgress = ftueLandMark.none;
		string ftueKey = Constants.PLAYER_PREFS_FTUE_KEY;

		// Steps that kill the client when link fails!
		switch(ftueStep)
		{
			case ftueLandMark.mockBattleStart:
			case ftueLandMark.mockBattleEnd:
			case ftueLandMark.secondHeroStart:
			case ftueLandMark.firstMissionStart:
			case ftueLandMark.firstFusionMainMenu:
			case ftueLandMark.firstFusionEnd:
			case ftueLandMark.secondFusionMainMenu:
			case ftueLandMark.thirdHeroStart:
			case ftueLandMark.mockBattleCinematic:
			case ftueLandMark.mockBattleUseFirestorm:
			case ftueLandMark.mockBattleUseSkill:
			case ftueLandMark.thirdHeroEnd:
			case ftueLandMark.fourthMissionLevel:
			case ftueLandMark.fifthMissionLevel:
			case ftueLandMark.sixthMissionLevel:
			case ftueLandMark.arenaTutorialBattleEnd:
			{
				// Always valid send
				SaveFTUEStep(ftueStep);
				return(true);
			}
		}

		if(PlayerPrefs.HasKey(ftueKey))
		{
			currentFTUEProgress = (ftueLandMark)PlayerPrefs.GetInt(ftueKey);
		}
		if(((int)ftueStep) - ((int)currentFTUEProgress) != 1)
		{
			// Omitting landMark..
			return (false);
		}
		SaveFTUEStep(ftueStep);
		result = true;
		return(result);
	}

	public static void FTUESteps_Completed()
	{
		PlayerPrefs.SetInt(Constants.PLAYER_PREFS_FTUE_KEY, 137);
		PlayerPrefs.Save();	// Just in case the user quits the app inmediately.
	}

	public static void send_FTUEMissionInfo(string levelKey, bool overview = true, bool battle = false)
	{
		string[] params_level =  levelKey.Split('-');
		if(params_level[0].CompareTo("history")!=0)
			return;
		if(params_level.Length< 3)
			return;
		if(params_level[1].CompareTo("0")!=0)
			return;

		string id = params_level[2];
		switch(id)
		{
		case "0":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.firstMissionLevel);
				send_FTUELandMark(ftueLandMark.firstMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.firstMissionBattle);
			}
		}break;
		case "1":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.secondMissionLevel);
				send_FTUELandMark(ftueLandMark.secondMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.secondMissionBattle);
			}
		}break;
		case "2":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.thirdMissionLevel);
				send_FTUELandMark(ftueLandMark.thirdMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.thirdMissionBattle);
			}
		}break;
		case "3":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.fourthMissionLevel);
				send_FTUELandMark(ftueLandMark.fourthMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.fourthMissionBattle);
			}
		}break;
		case "4":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.fifthMissionLevel);
				send_FTUELandMark(ftueLandMark.fifthMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.fifthMissionBattle);
			}
		}break;
		case "5":
		{
			if (overview)
			{
				send_FTUELandMark(ftueLandMark.sixthMissionLevel);
				send_FTUELandMark(ftueLandMark.sixthMissionOverview);
			}
			if (battle)
			{
				send_FTUELandMark(ftueLandMark.sixthMissionBattle);
			}
		}break;
		}
	}
	public static void send_FTUEWaves(string levelKey, int wave, bool firstKill = false)
	{
		string[] params_level =  levelKey.Split('-');
		if(params_level[0].CompareTo("history")!=0)
			return;
		if(params_level.Length< 3)
			return;
		if(params_level[1].CompareTo("0")!=0)
			return;

		string id = params_level[2];
		switch(id)
		{
		case "0":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.firstMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.firstMissionFirstWave);
				break;
			case 1:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.firstMissionSecondWave);
				break;
			}
		}break;
		case "1":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.secondMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.secondMissionFirstWave);
				break;
			case 1:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.secondMissionSecondWave);
				break;
			}
		}break;
		case "2":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.thirdMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.thirdMissionFirstWave);
				break;
			case 1:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.thirdMissionSecondWaveKill);
				else
					send_FTUELandMark(ftueLandMark.thirdMissionSecondWave);
				break;
			case 2:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.thirdMissionThirdWave);
				break;
			}
		}break;
		case "3":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.fourthMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.fourthMissionFirstWave);
				break;
			case 1:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.fourthMissionSecondWaveKill);
				else
					send_FTUELandMark(ftueLandMark.fourthMissionSecondWave);
				break;
			case 2:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.fourthMissionThirdWave);
				break;
			}
		}break;
		case "4":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.fifthMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.fifthMissionFirstWave);
				break;
			case 1:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.fifthMissionSecondWaveKill);
				else
					send_FTUELandMark(ftueLandMark.fifthMissionSecondWave);
				break;
			case 2:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.fifthMissionThirdWave);
				break;
			}
		}break;
		case "5":
		{
			switch (wave)
			{
			case 0:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.sixthMissionFirstWaveKill);
				else
					send_FTUELandMark(ftueLandMark.sixthMissionFirstWave);
				break;
			case 1:
				if (firstKill)
					send_FTUELandMark(ftueLandMark.sixthMissionSecondWaveKill);
				else
					send_FTUELandMark(ftueLandMark.sixthMissionSecondWave);
				break;
			case 2:
				if (!firstKill)
					send_FTUELandMark(ftueLandMark.sixthMissionThirdWave);
				break;
			}
		}break;
		}
	}
	public static void send_FTUEMissionResult(ftueMissionResult type, string levelKey)
	{
		string[] params_level =  levelKey.Split('-');
		if(params_level[0].CompareTo("history")!=0)
			return;
		if(params_level.Length< 3)
			return;
		if(params_level[1].CompareTo("0")!=0)
			return;

		string id = params_level[2];
		switch(id)
		{
		case "0":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.firstMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.firstMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.firstMissionEnd);
		}break;
		case "1":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.secondMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.secondMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.secondMissionEnd);
		}break;
		case "2":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.thirdMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.thirdMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.thirdMissionEnd);
		}break;
		case "3":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.fourthMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.fourthMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.fourthMissionEnd);
		}break;
		case "4":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.fifthMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.fifthMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.fifthMissionEnd);
		}break;
		case "5":
		{
			if(type == ftueMissionResult.win)
				send_FTUELandMark(ftueLandMark.sixthMissionWin);
			if(type == ftueMissionResult.reward)
				send_FTUELandMark(ftueLandMark.sixthMissionReward);
			if(type == ftueMissionResult.end)
				send_FTUELandMark(ftueLandMark.sixthMissionEnd);
		}break;
		}
	}
		
	public static void send_FTUELandMark(ftueLandMark ftueStep)
	{
		bool forceLog = false;
		try 
		{
			if(forceLog)
			{
				Debug.LogWarning("Analytics FTUE send - always.\n");
			}
			string trackLog = string.Empty;
			bool includeFTUE_Version = false;
			bool includeFTUE_SkillsUsed = false; //mNumSkillsUsed
			bool includeFTUE_BattleSpeedSetting = false;
			bool includeFTUE_FreeSlotInfo = false;
			bool includeFTUE_HeroTypeInfo = false;

			switch(ftueStep)
			{
				case ftueLandMark.firstDialog:
				case ftueLandMark.firstHeroEnd:
				case ftueLandMark.mockBattleUseSkill:
				case ftueLandMark.secondHeroFinished:
				case ftueLandMark.thirdHeroEnd:
					includeFTUE_Version = true;
					break;
				case ftueLandMark.mockBattleStartThirdWave:
				case ftueLandMark.mockBattleCinematic:
				case ftueLandMark.mockBattleBossStart:
				case ftueLandMark.mockBattleEndFirstTurn:
				case ftueLandMark.mockBattleEndSecondTurn:
				case ftueLandMark.mockBattleSelectPet:
				case ftueLandMark.mockBattleUsePet:
				case ftueLandMark.mockBattleBossDeath:
					includeFTUE_SkillsUsed = true;
					break;
				case ftueLandMark.firstMissionSecondWave:
				case ftueLandMark.firstMissionWin:
				case ftueLandMark.firstMissionReward:
					includeFTUE_SkillsUsed = true;
					includeFTUE_BattleSpeedSetting = true;
					break;
				case ftueLandMark.firstMissionEnd:
					includeFTUE_Version = true;
					includeFTUE_SkillsUsed = true;
					includeFTUE_BattleSpeedSetting = true;
					break;
				case ftueLandMark.secondMissionBattle:
				case ftueLandMark.thirdMissionBattle:
				case ftueLandMark.fourthMissionBattle:
				case ftueLandMark.fifthMissionBattle:
				case ftueLandMark.sixthMissionBattle:
				case ftueLandMark.arenaTutorialBattle:
					includeFTUE_FreeSlotInfo = true;
					includeFTUE_HeroTypeInfo = true;
					break;
				case ftueLandMark.arenaTutorialSelectHeroes:
					includeFTUE_HeroTypeInfo = true;
					break;
				case ftueLandMark.secondMissionFirstWave:
				case ftueLandMark.secondMissionFirstWaveKill:
				case ftueLandMark.secondMissionSecondWave:
				case ftueLandMark.secondMissionWin:
				case ftueLandMark.secondMissionReward:
				case ftueLandMark.thirdMissionFirstWave:
				case ftueLandMark.thirdMissionFirstWaveKill:
				case ftueLandMark.thirdMissionSecondWave:
				case ftueLandMark.thirdMissionSecondWaveKill:
				case ftueLandMark.thirdMissionThirdWave:
				case ftueLandMark.thirdMissionWin:
				case ftueLandMark.thirdMissionReward:
				case ftueLandMark.fourthMissionFirstWave:
				case ftueLandMark.fourthMissionFirstWaveKill:
				case ftueLandMark.fourthMissionSecondWave:
				case ftueLandMark.fourthMissionSecondWaveKill:
				case ftueLandMark.fourthMissionThirdWave:
				case ftueLandMark.fourthMissionWin:
				case ftueLandMark.fourthMissionReward:
				case ftueLandMark.fifthMissionFirstWave:
				case ftueLandMark.fifthMissionFirstWaveKill:
				case ftueLandMark.fifthMissionSecondWave:
				case ftueLandMark.fifthMissionSecondWaveKill:
				case ftueLandMark.fifthMissionThirdWave:
				case ftueLandMark.fifthMissionWin:
				case ftueLandMark.fifthMissionReward:
				case ftueLandMark.sixthMissionFirstWave:
				case ftueLandMark.sixthMissionFirstWaveKill:
				case ftueLandMark.sixthMissionSecondWave:
				case ftueLandMark.sixthMissionSecondWaveKill:
				case ftueLandMark.sixthMissionThirdWave:
				case ftueLandMark.sixthMissionWin:
				case ftueLandMark.sixthMissionReward:
				case ftueLandMark.arenaTutorialRewards:
				case ftueLandMark.arenaTutorialEnd:
					includeFTUE_SkillsUsed = true;
					includeFTUE_BattleSpeedSetting = true;
					includeFTUE_FreeSlotInfo = true;
					includeFTUE_HeroTypeInfo = true;
					break;
				case ftueLandMark.secondMissionEnd:
				case ftueLandMark.thirdMissionEnd:
				case ftueLandMark.fourthMissionEnd:
				case ftueLandMark.fifthMissionEnd:
				case ftueLandMark.sixthMissionEnd:
				case ftueLandMark.arenaTutorialBattleFirstKill:
				case ftueLandMark.arenaTutorialBattleSecondKill:
				case ftueLandMark.arenaTutorialBattleThirdKill:
				case ftueLandMark.arenaTutorialBattleFourthKill:
				case ftueLandMark.arenaTutorialBattleEnd:
					includeFTUE_Version = true;
					includeFTUE_SkillsUsed = true;
					includeFTUE_BattleSpeedSetting = true;
					includeFTUE_FreeSlotInfo = true;
					includeFTUE_HeroTypeInfo = true;
					break;
				default:
					break;
			}

			bool hasValidFTUEStep = ValidFTUEStep(ftueStep);
			if(!hasValidFTUEStep)
			{
				if(Core.App.verbose)
				{
					Debug.Log("<color=red>SKIP SEND FTUE: "+ftueStep.ToString()+"</color>\n"+"ID: "+((int)ftueStep));
				}
				if(!forceLog)
				{
					return;
				}
			}

			GameEvent gameEvent = new GameEvent("ftueLandmark");
			gameEvent.AddParam("ftueStepName",	ftueStep.ToString());
			gameEvent.AddParam("ftueStepNumber",	(int)ftueStep);

			if(includeFTUE_Version)
			{
				int aux_ftueVariant = (ftueVariant!=-1)? ftueVariant : 0;
				gameEvent.AddParam("ftueVariant",	aux_ftueVariant);
				trackLog += " / ftueVariant: " + aux_ftueVariant;
				
				ftueVariant = -1;
			}
			if(includeFTUE_SkillsUsed)
			{
				int skillCast = 0;
				BattleManager.BattleManager bManager = BattleManager.BattleManager.getSceneInstance();
				if(bManager)
				{
					skillCast = bManager.mNumSkillsUsed;
				}
				trackLog += " / ftueSkillsUsed: " + skillCast;
				gameEvent.AddParam("ftueSkillsUsed",	skillCast);
			}
			if(includeFTUE_BattleSpeedSetting)
			{
				trackLog += " / ftueBattleSpeed: " + App.getSettings().Speed;
				gameEvent.AddParam("ftueBattleSpeed", App.getSettings().Speed);
			}
			int aux_badHeroesUsed = 0;
			int aux_freeHeroSlots = 0;
			getFTUEInfo(ref aux_badHeroesUsed, ref aux_freeHeroSlots);
			if(includeFTUE_FreeSlotInfo)
			{
				trackLog += " / ftueFreeHeroesSlots: " + aux_freeHeroSlots;		
				gameEvent.AddParam("ftueFreeHeroesSlots",	aux_freeHeroSlots);
			}
			if(includeFTUE_HeroTypeInfo)
			{
				trackLog += " / ftueBadHeroUsed: " + aux_badHeroesUsed;
				gameEvent.AddParam("ftueBadHeroUsed",	aux_badHeroesUsed);
			}

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record (gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendFTUELandMark");
		}
	}

	public static void getFTUEInfo(ref int badHeroesUsed, ref int freeHeroSlots)
	{
		LevelSetup level = Core.App.GetSharedLevelData();
		if(level == null)
		{
			return;
		}
		if(level.heroes == null)
		{
			return;
		}

		foreach(HeroData heroData in level.heroes)
		{
			HeroDefinition definition = Core.App.getHeroList()[heroData.key];
			if(definition.isBasic())
			{
				badHeroesUsed += 1;
			}
		}
		freeHeroSlots = level.heroesCap - level.heroes.Count;
	}
		
	public static void send_Transaction(Core.ServerRewards serverRewards)
	{
		try
		{
			if(serverRewards != null &&
				serverRewards.rewards != null && 
				serverRewards.source != null)
			{
				GameEvent gameEvent = new GameEvent("transaction");

				Analytics.AddTransactionInfo(gameEvent, serverRewards);
				Analytics.AddVersionInfo(gameEvent);
				Analytics.AddResourcesInfo(gameEvent);
				Analytics.Record (gameEvent);
			}
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTransaction");
		}
	}


	public static void send_EquipRune(Core.ServerRewards serverRewards)
	{
		try
		{
			if(serverRewards != null &&
				serverRewards.rewards != null && 
				serverRewards.source != null)
			{
				GameEvent gameEvent = new GameEvent("equipRune");

				AddEquipRuneInfo(gameEvent, serverRewards);
				AddVersionInfo(gameEvent);
				AddResourcesInfo(gameEvent);
				Analytics.Record (gameEvent);
			}
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendTransaction");
		}
	}

	public static int newClanEmblem = 0;
	public static string newClanMsg = null;

	public static void Send_ClanNew()
	{
		try
		{
			var myClan = ClanManager.clan;
			GameEvent gameEvent = new GameEvent("clan_new");
			gameEvent.AddParam("clanName", myClan.teamName)
					 .AddParam("clanImage", myClan.extraData.emblemID.ToString())
					 .AddParam("clanDescription", myClan.extraData.info);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanNew");
		}
	}

	public static void Send_ClanEdit()
	{
		try
		{
			var myClan = ClanManager.clan;
			GameEvent gameEvent = new GameEvent("clan_edit");

			if(newClanEmblem != 0) //Emblem change
			{
				gameEvent.AddParam("clanImage", newClanEmblem.ToString())
						 .AddParam("clanDescription", myClan.extraData.info)
						 .AddParam("clanOldImage", myClan.extraData.emblemID.ToString())
						 .AddParam("clanOldDescription", myClan.extraData.info);
			}
			else if(!string.IsNullOrEmpty(newClanMsg)) //Msg change
			{
				gameEvent.AddParam("clanImage", myClan.extraData.emblemID.ToString())
						 .AddParam("clanDescription", newClanMsg)
						 .AddParam("clanOldDescription", myClan.extraData.info)
						 .AddParam("clanOldImage", myClan.extraData.emblemID.ToString());
			}

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
			newClanEmblem = 0;
			newClanMsg = null;
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanEdit");
		}
	}

	public static void Send_ClanExit()
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_exit");
			
			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanExit");
		}
	}

	public static void Send_ClanReport(string clanID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_report");
			gameEvent.AddParam("interactorClanID", clanID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanReport");
		}
	}

	public static void Send_ClanPromote(string userID, bool isOfficer)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_promote");
			gameEvent.AddParam("interactorSparkID", userID)
					 .AddParam("interactorIsOfficer", isOfficer);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanPromote");
		}
	}

	public static void Send_ClanDemote(string userID, bool isOfficer)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_demote");
			gameEvent.AddParam("interactorSparkID", userID)
					 .AddParam("interactorIsOfficer", isOfficer);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanDemote");
		}
	}

	public static void Send_ClanNewMember(string userID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_newMember");
			gameEvent.AddParam("interactorSparkID", userID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanNewMember");
		}
	}

	public static void Send_ClanDenied(string userID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_denied");
			gameEvent.AddParam("interactorSparkID", userID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanDenied");
		}
	}

	public static void Send_ClanKick(string userID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_kick");
			gameEvent.AddParam("interactorSparkID", userID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanKick");
		}
	}

		public static void Send_ClanApply(string clanID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_apply");
			gameEvent.AddParam("interactorClanID", clanID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanApply");
		}
	}

	public static void Send_ClanEnter(string clanID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_enter");
			gameEvent.AddParam("interactorClanID", clanID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanEnter");
		}
	}

	public static void Send_ClanBlocked(string clanID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_blocked");
			gameEvent.AddParam("interactorClanID", clanID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanBlocked");
		}
	}

	public static void Send_ChestReceived(int chestLvl, string mailID)
	{
		try
		{
			GameEvent gameEvent = new GameEvent("clan_chestReceived");
			gameEvent.AddParam("clanChestLevel", chestLvl)
					 .AddParam("mailItemID", mailID);

			AddVersionInfo(gameEvent);
			AddResourcesInfo(gameEvent);
			Record(gameEvent);
		}
		catch(Exception)
		{
			Debug.LogError("DeltaDNA - SendClanBlocked");
		}
	}

	public static void AddEquipRuneInfo(GameEvent e, Core.ServerRewards serverRewards)
	{
		if(e==null)
		{
			return;
		}

		string runeID = string.Empty;
		string runeBroken = string.Empty;

		foreach(Core.RewardItem r in serverRewards.rewards)
		{
			if(r.key.CompareTo(Constants.RUNE_KEY)==0)
			{
				if(r.sub.CompareTo("equip")==0 && r.runeInfo != null)
				{
					string rune_id = r.runeInfo.o[0];
					string[] rune_id_key = rune_id.Split('_');
					rune_id = rune_id_key[0];
					string[] rune_id_kind = rune_id.Split('-');
					rune_id = rune_id_kind[0] + "-" + ((rune_id_kind[0] == "ctr" || rune_id_kind[0] == "ctd" || (rune_id_kind.Length > 1 && rune_id_kind[1] == "p")) ? "percentage" : "plain");

					runeID = "rune_"+ rune_id + "_"
						+ r.runeInfo.s + "_" + r.runeInfo.t + "_" + r.runeInfo.o.Length +"_"+r.runeInfo.l;
				}
				if(r.sub.CompareTo("equipBroken")==0 && r.runeInfo != null)
				{
					string rune_id = r.runeInfo.o[0];
					string[] rune_id_key = rune_id.Split('_');
					rune_id = rune_id_key[0];
					string[] rune_id_kind = rune_id.Split('-');
					rune_id = rune_id_kind[0] + "-" + ((rune_id_kind[0] == "ctr" || rune_id_kind[0] == "ctd" || (rune_id_kind.Length > 1 && rune_id_kind[1] == "p")) ? "percentage" : "plain");

					runeBroken = "rune_"+ rune_id +"_"
						+r.runeInfo.s+"_"+r.runeInfo.t+"_"+r.runeInfo.o.Length +"_"+r.runeInfo.l;
				}
			}
		}
		e.AddParam("runeID",		runeID);
		e.AddParam("runeBroken",	runeBroken);
	}

	public static void AddVersionInfo(GameEvent e)
	{
		// Not in USE
	}
		
	public static void AddResourcesInfo(GameEvent e)
	{
		if(e==null)
		{
			return;
		}

		e.AddParam("clientVersion",		Core.Constants.APP_VERSION);
		e.AddParam("dataVersion", 		Core.App.dataVersion);
		e.AddParam("platform", 			platform.ToString());

		Core.Network.NetworkManager net = Core.App.getNetworkManager();
		if(net!=null)
		{
			e.AddParam("serverVersion", 		net.serverVersion);
		}

		SaveGame save = Core.App.getSaveGame();
		if(save!=null)
		{
			UpdateCache();

			e.AddParam("userLevel",			save.getPlayerLevel());
			e.AddParam("userXP",			save.getPlayerXP());

			e.AddParam("resourceBalanceGold",	save.getGold());
			e.AddParam("resourceBalanceGems",	save.getGems());
			e.AddParam("resourceBalanceEnergy",	save.getEnergy());
			e.AddParam("resourceBalanceEnergyCap",save.getMaxEnergy());
			e.AddParam("resourceBalanceKeys",	save.getQuickKeys());
			
			e.AddParam("resourceBalanceCrystals",	cache_CrystalsCount);
			e.AddParam("resourceBalanceCubes",		cache_CubesCount);
			e.AddParam("resourceBalanceTokens",		cache_TokensCount);

			e.AddParam("resourceBalanceSilvers",	save.getHonor());
			e.AddParam("resourceBalanceTickets",	save.getArenaTickets());
			e.AddParam("resourceBalanceTicketsCap",	save.getMaxArenaTickets());
				
			e.AddParam("progressLevelsCompleted",	cache_ProgressLevels);
			e.AddParam("progressHardLevelsCompleted",cache_ProgressHardLevels);
			e.AddParam("progressMaxPowerHero",		cache_ProgressMaxHeroPower);
			e.AddParam("unlockedHeroes",			cache_UnlockedHeroes);
			e.AddParam("dailyMissionsAvailable",	cache_DailyMissionsAvailable);

			string actualUserID = save.getPlayerID();
			if(!string.IsNullOrEmpty(actualUserID))
			{
				e.AddParam("userSparkID",actualUserID);
			}
		}

		ArenaPlayer arena = Core.App.getArenaPlayer();
		if(arena != null)
		{
			e.AddParam("resourceBalanceTrophies", 	arena.GetMMR());
			e.AddParam("progressLeagueSeasonID",	arena.getSeasonID());
			e.AddParam("progressGoldTitle",			arena.getDivisionTitles((int)ArenaPlayer.season_division_keys.GOLD));
			e.AddParam("progressSilverTitle",		arena.getDivisionTitles((int)ArenaPlayer.season_division_keys.SILVER));
			e.AddParam("progressBronzeTitle",		arena.getDivisionTitles((int)ArenaPlayer.season_division_keys.BRONZE));
		}

		try
		{
			var myClan = ClanManager.clan;
			if(myClan != null && !string.IsNullOrEmpty(myClan.teamId))
			{
				e.AddParam("clanID", myClan.teamId)
				 .AddParam("clanOwnerSparkID", myClan.owner.id)
				 .AddParam("clanRank", (int)ClanManager.GetMemberRank(Core.App.getSaveGame().getPlayerID()))
				 .AddParam("clanMembers", myClan.extraData.cachedMembers)
				 .AddParam("clanMembersCap", Core.App.getGameConfigData().clan.maxMembers);
			}
		}
		catch(Exception)
		{
		}
	}

	public static void AddFTUEInfo(GameEvent e, Dictionary<string,object> ftueParams)
	{
		if(ftueParams == null)
			return;

		foreach (KeyValuePair<string, object> param in ftueParams)
		{
			e.AddParam(param.Key, param.Value);
		}
	}

	public static void AddMissionInfo(GameEvent e)
	{
		if(e==null)
		{
			return;
		}

		e.AddParam("battleSpeed",	Core.App.getSettings().Speed);

		LevelSetup setup = Core.App.GetSharedLevelData();
		if(setup != null)
		{
			// Hero info..
			List<string> heroes = setup.GetHeroesUIDs();
			SaveGame save = Core.App.getSaveGame();

			bool friendlyMission = false;
			int badHeroesUsed = 0;

			if(heroes != null)
			{
				HeroList list = Core.App.getHeroList();
				for(int i=0; i<heroes.Count; i++)
				{
					// Basic Info
					SavedHeroInfo heroInfo = save.getSavedHeroInfo(heroes[i]);
					HeroDefinition definition = list[heroInfo.key];
					HeroBasicInfo heroBasicInfo = new HeroBasicInfo();
					heroBasicInfo.Create (heroInfo,string.Empty);
					HeroStats stats = definition.calculateStats(heroInfo.level, heroInfo.tier, heroInfo.skills, heroInfo.evolve); 

					e.AddParam("hero" + (i+1) + "Class",		definition.type)
					.AddParam("hero" + (i+1) + "Element",	definition.getHeroSubstance().ToString().ToUpper())
					.AddParam("hero" + (i+1) + "Evolution",	heroInfo.evolve)
					.AddParam("hero" + (i+1) + "ID",		heroes[i])
					.AddParam("hero" + (i+1) + "Level",		heroInfo.level)
					.AddParam("hero" + (i+1) + "Name",		definition.name)
					.AddParam("hero" + (i+1) + "Stars",		heroInfo.tier);

					for (int j = 0; j < stats.skills.Length; j++)
					{
						HeroSkill s = stats.TryGetSkill(j);
						int tier = (s == null) ? -1 : s.tier;
						if(tier==0) tier = 1;

						string paramSkillLevel = "hero" + (i+1) + "Skill"+(j+1)+"Level";
						e.AddParam(paramSkillLevel, tier);
					}

					if(heroes[i].StartsWith("F"))
					{
						friendlyMission = true;
					}
					if(heroBasicInfo.basic)
					{
						badHeroesUsed++;
					}
				}
			}

			// Mission Conditions

			string[] key_levelSetup		= setup.levelKey.Split('-');
			string missionBattleType	= getMissionBattleType(setup.levelKey);
			string missionSubType		= string.Empty;
			string missionID			= string.Empty;
			string missionName			= string.Empty;

			if(key_levelSetup[0].CompareTo("tutorialAlpha")==0)
			{
				e.AddParam("isTutorial",true);
				return;
			}
			if(Core.Util.isLevelOnline(key_levelSetup[0]))
			{
				missionSubType	= getMissionSubType(setup.levelKey, "arena");
				if(key_levelSetup[0]== Core.Constants.LEVELKEY_ONLINE_NPC)
				{
					missionID = setup.rivalID.Substring(4);
				}
				if(key_levelSetup[0]== Core.Constants.LEVELKEY_ONLINE)
				{
					missionID = Core.App.getArenaPlayer().getSeasonDivision();
				}
			}
			else if(key_levelSetup[0].CompareTo("event")==0)
			{
				missionSubType	= getMissionSubType(setup.levelKey, "events");
			}
			else if(Core.Util.isLevelTower(setup.levelKey))
			{
				missionSubType	= getMissionSubType(setup.levelKey, "tower");
				int t_floor = 0;
				int.TryParse(key_levelSetup[1], out t_floor);
				missionID	= t_floor.ToString();
			}
			else
			{
				int level = 0;
				int.TryParse(key_levelSetup[1], out level);
				int stage = 0;
				int.TryParse(key_levelSetup[2], out stage);

				SavedMissionInfo mission = save.getMission(key_levelSetup[0], level, stage);
				if(mission != null)
				{
					e.AddParam("isTry",(mission.stars==0));
				}

				missionSubType	= getMissionSubType(setup.levelKey, string.Empty);
				missionID		= level+"-"+stage;
			}

			missionName = string.IsNullOrEmpty(missionID)? (missionBattleType+"_"+missionSubType) : (missionBattleType+"_"+missionSubType+"_"+missionID);

			e.AddParam("missionBattleType",		missionBattleType);
			e.AddParam("missionID",				missionID);
			e.AddParam("missionName",			missionName);
			e.AddParam("isTutorial",			App.getTutorialManager().isActive()); // If active is the Intro.. 
			e.AddParam("missionHeroesCap",		setup.heroesCap);
			e.AddParam("missionHeroesUsed"	,	setup.heroes.Count);
			e.AddParam("missionTotalWaves",		setup.battles.Count);

			e.AddParam("friendlyHero",			friendlyMission);
			e.AddParam("badHeroUsed",			badHeroesUsed);
		}
	}

	private static string getMissionBattleType(string levelKey)
	{
		string battleTypeName = Analytics.paramBattleType.none.ToString();

		if(string.IsNullOrEmpty(levelKey))return battleTypeName;

		string[] keys = levelKey.Split('-');

		if(Core.Util.isLevelOnline(keys[0]))
		{
			battleTypeName = Analytics.paramBattleType.arena.ToString();
		}
		else if(Core.Util.isLevelAtlantis(keys[0]))
		{
			battleTypeName = Analytics.paramBattleType.atlantis.ToString();
		}
		else if(keys[0].CompareTo("event")==0)
		{
			battleTypeName = Analytics.paramBattleType.events.ToString();
		}
		else if(Core.Util.isLevelTower(levelKey))
		{
			battleTypeName = Analytics.paramBattleType.tower.ToString();
		}
		else
		{
			string[] key_level = keys[0].Split('_');
			if(key_level.Length> 1 && key_level[0].CompareTo("history")==0)
			{
				int mode = Convert.ToInt32(key_level[1]);
				if(mode == 1)
				{
					battleTypeName = Analytics.paramBattleType.hard.ToString();
				}
				else if(mode == 2)
				{
					battleTypeName = Analytics.paramBattleType.hell.ToString();
				}
			}
			else
			{
				battleTypeName = keys[0];
			}
		}

		return battleTypeName;
	}

	private static string getMissionSubType(string levelKey, string battleType = "")
	{
		string battleSubType = string.Empty;
		string[] keys = levelKey.Split('-');
		SaveGame save = Core.App.getSaveGame();
		
		switch(battleType)
		{
		case "arena":
		{
			// ----ARENA----
			if(levelKey.CompareTo(Core.Constants.LEVELKEY_ONLINE)== 0)
			{
				battleSubType = "normal";
			}
			else if(levelKey.CompareTo(Core.Constants.LEVELKEY_ONLINE_NPC)==0)
			{
				battleSubType = "npc";
			}
			else if(levelKey.CompareTo(Core.Constants.LEVELKEY_ONLINE_REVENGE)==0)
			{
				battleSubType = "revenge";
			}
		}break;
		case "events":
		{
			// ----EVENTS----
			string eventPhase = Core.Util.TryGetValue(keys, 1);
			if(!string.IsNullOrEmpty(eventPhase))
			{
				battleSubType = eventPhase;
			}
		}break;
		case "tower":
		{
			// ----TOWER----
			battleSubType = "skyscraper";
		}break;
		case "":
		{
			// If **battleType** not defined use the levelKey as reference to test the mission substype
			SavedMissionInfo m = save.getMission(keys[0], Convert.ToInt32(keys[1]), Convert.ToInt32(keys[2]));
			if(m!=null)
			{
				battleSubType = (m.stars<=0)? "try" : "farm";
			}
		}break;
		}
		return battleSubType;
	}

	public static void AddEnemiesInfo(GameEvent e, List<EnemyData> enemies)
	{
		if(e==null || enemies==null)
		{
			return;
		}

		HeroList heroList = Core.App.getHeroList();
		int count = System.Math.Min(enemies.Count,Constants.ANALYTICS_MAX_ENEMIES);
		for(int i=0;i<count;i++)
		{
			EnemyData data = enemies[i];
			MissionEnemy enemy = data.enemyInfo;

			HeroDefinition hero = heroList[enemy.key];
			e.AddParam("enemy" + (i+1) + "Class",		hero.type)
			.AddParam("enemy" + (i+1) + "Element",		hero.getHeroSubstance().ToString().ToUpper())
			.AddParam("enemy" + (i+1) + "Evolution",	enemy.evolve)
			.AddParam("enemy" + (i+1) + "Level",		enemy.level)
			.AddParam("enemy" + (i+1) + "Name",			hero.name)
			.AddParam("enemy" + (i+1) + "Stars",		enemy.tier)
			.AddParam("enemy" + (i+1) + "Copies",		data.quantity);
		}
	}

	public static void AddRewards(GameEvent e, string rewardName, Core.ServerRewards serverRewards)
	{
		if(e==null)
		{
			return;
		}

		// --- Mission Loot Info
		Product productReceived = new Product();

		if(rewardName.CompareTo("levelUp")!=0)
		{
			foreach (Core.RewardItem ri in serverRewards.rewards)
			{
				if(ri.key.CompareTo("dailyReward") == 0)
				{
					continue;
				}

				if(ri.quantity > 0)
				{
					if(ri.key.CompareTo(Constants.STORE_CURRENCY_TYPE)==0)
					{
						string itemType	= getVirtualCurrencyType(ri.sub);
						productReceived.AddVirtualCurrency(ri.sub, itemType, ri.quantity);
					}
					else
					{
						productReceived.AddItem(ri.key, ri.sub, ri.quantity);
					}
				}
			}

			// SAVER Auto-Level-Up rewards in Analytics

			int levelUps = Core.App.getSaveGame().getHeroLevelsUp(serverRewards.heroes);
			if(levelUps>0)
			{
				productReceived.AddItem("augment","level",levelUps);
			}
		}
		else
		{
			Core.Class.GameConfig.PlayerLeveling puntuation = Core.App.getGameConfigData().playerLeveling;

			productReceived.AddVirtualCurrency(Constants.GAME_EVENT_REWARD_ENERGYCAP,	virtualCurrencyType.ENERGY.ToString(), 1);
			productReceived.AddVirtualCurrency("gems",		virtualCurrencyType.COIN.ToString(), puntuation.gems);
			productReceived.AddVirtualCurrency(Constants.GAME_EVENT_REWARD_GOLD,		virtualCurrencyType.COIN.ToString(), puntuation.gold);
		}

		Dictionary<string, System.Object> parameters = new Dictionary<string, System.Object>();
		parameters.Add("rewardName",		rewardName);
		parameters.Add("rewardProducts",	productReceived.AsDictionary());
		e.AddParam("reward",	parameters);
	}
	

	public static void AddTransactionInfo(GameEvent e, Core.ServerRewards serverRewards)
	{
		string transactionType = serverRewards.source.gsEvent.ToUpper();

		e.AddParam("transactionType",	transactionType).AddParam("transactionName", serverRewards.source.uid);

		// --- Mission Loot Info
		Product productSpent = new Product();
		Product productReceived = new Product();

		string itemIAP = string.Empty;

		// Loot received..
		foreach (Core.RewardItem ri in serverRewards.rewards)
		{
			if(ri.key.CompareTo("inbox") == 0)
			{
				// We must provide individual id for each mail item received
				e.AddParam("mailItemID",ri.uid);
			}

			if(ri.quantity>0)
			{
				string itemName = string.Empty;

				switch(ri.key)
				{
					case Constants.IAP_KEY:
					{
						itemIAP = ri.uid; 	// We need to retrieve IAP info..
						int currentProgress = 0;
						if(Core.App.getSaveGame() != null)
						{
							currentProgress = Core.App.getSaveGame().getProgressLevels();
						}
						itemName = "iap-"+ ri.sub+"-"+currentProgress;

						productReceived.AddItem(itemName, Analytics.itemType.Abstract.ToString(), ri.quantity);
					}break;
					case Constants.RUNE_KEY:
					{
						if(ri.sub.CompareTo("upgrade_failed")==0)
						{
							// This fail does not have receipt item

						}
						else
						{
							string itemType = Analytics.itemType.Gameplay.ToString();
							if(ri.sub.StartsWith("upgrade")) itemType = Analytics.itemType.Abstract.ToString();
								
							itemName = Analytics.getRuneItem(ri.runeInfo);
							productReceived.AddItem(itemName, itemType, ri.quantity);
						}
					}break;
					case Constants.HERO_KEY:
					{
						if(serverRewards.heroes != null && !string.IsNullOrEmpty(ri.uid))
						{
							SavedHeroInfo savedInfo;
							serverRewards.heroes.TryGetValue(ri.uid, out savedInfo);
							if(savedInfo != null)
							{
								itemName = Analytics.getHeroItem(Constants.HERO_KEY, savedInfo);
								productReceived.AddItem(itemName, Analytics.itemType.Gameplay.ToString(), ri.quantity);
							}
						}
					}break;
					case Constants.GAME_EVENT_REWARD_CURRENCY:
					{
						string currencyType	= getVirtualCurrencyType(ri.sub);
						string currencyName = (ri.sub.CompareTo(Constants.STORE_HONOR_TYPE)==0)? "silvers" : ri.sub;
						productReceived.AddVirtualCurrency(currencyName, currencyType, ri.quantity);
					}break;
					case Constants.STORE_CRYSTAL_TYPE:
					{
						string typeCrystal = ri.sub.Substring(0, ri.sub.Length-1);
						string levelCrystal = ri.sub.Substring(ri.sub.Length-1);
						itemName = ri.key + "-" + typeCrystal + "-" + levelCrystal;
						productReceived.AddItem(itemName, Analytics.itemType.Consumable.ToString(), ri.quantity);
					}break;
					case Constants.STORE_CUBE_TYPE:
						{
							string typeCube = string.Empty;
							if(ri.sub.CompareTo(Constants.STORE_CUBE_BASIC) == 0)
							{
								typeCube = "1";
							}
							else if(ri.sub.CompareTo(Constants.STORE_CUBE_PREMIUM) == 0)
							{
								typeCube = "2";
							}
							
							itemName = ri.key + "-" + typeCube;
							
							productReceived.AddItem(itemName, Analytics.itemType.Consumable.ToString(), ri.quantity);
						}break;
					case Constants.STORE_TOKEN_TYPE:
					{
						itemName = getTokenItem(ri.sub);
						productReceived.AddItem(itemName, Analytics.itemType.Consumable.ToString(), ri.quantity);
					}break;
					case Constants.ARTEFACT_KEY:
					{
						if(serverRewards.syncDB != null && serverRewards.syncDB.artefacts != null)
						{
							int stage;
							serverRewards.syncDB.artefacts.TryGetValue(ri.sub, out stage);
							itemName = Constants.ARTEFACT_KEY+"-"+ri.sub+"-"+(stage+1);
							productReceived.AddItem(itemName, Analytics.itemType.Gameplay.ToString(), ri.quantity);
						}
					}break;
				}
			}
			else if(ri.quantity<0)
			{
				// Loot spent..
				int spent = Math.Abs(ri.quantity);
				string itemName = string.Empty;

				switch(ri.key)
				{
					case Constants.STORE_CURRENCY_TYPE:
					{
						string currencyType	= getVirtualCurrencyType(ri.sub);
						string currencyName = (ri.sub.CompareTo(Constants.STORE_HONOR_TYPE)==0)? "silvers" : ri.sub;
						productSpent.AddVirtualCurrency(currencyName, currencyType,spent);
					}break;
					case Constants.RUNE_KEY:
					{
						Assets.Core.Class.SaveGame.SavedRuneInfo x = ri.runeInfo;
						String id = x.o[0];
						string[] fullId = id.Split('_');
						id = fullId[0];
						string[] justID = id.Split('-');
						id = justID[0] + "-" + ((justID[0] == "ctr" || justID[0] == "ctd" || (justID.Length > 1 && justID[1] == "p")) ? "percentage" : "plain");

						string rune_info = "rune_"+ id +"_"
							+ x.s + "_" + x.t + "_" + x.o.Length + "_" + x.l;

						if(ri.sub.CompareTo("sell")==0)
						{
							productSpent.AddItem(rune_info, ri.key, spent);
						}
						else if(ri.sub.CompareTo("equip")==0)
						{
							productReceived.AddItem(rune_info, ri.key, spent);
						}
					}break;
					case Constants.STORE_CRYSTAL_TYPE:
					{
						itemName = getCrystalItem(ri.sub);
						productSpent.AddItem(itemName, Analytics.itemType.Consumable.ToString(), spent);
					}break;
					case Constants.STORE_TOKEN_TYPE:
					{
						itemName = getTokenItem(ri.sub);
						productSpent.AddItem(itemName, Analytics.itemType.Consumable.ToString(), spent);
					}break;
					case Constants.STORE_CUBE_TYPE:
						{
							string typeCube = string.Empty;
							if(ri.sub.CompareTo(Constants.STORE_CUBE_BASIC) == 0)
							{
								typeCube = "1";
							}
							else if(ri.sub.CompareTo(Constants.STORE_CUBE_PREMIUM) == 0)
							{
								typeCube = "2";
							}

							itemName = ri.key + "-" + typeCube;

							productSpent.AddItem(itemName, Analytics.itemType.Consumable.ToString(), spent);
						}break;
				}
			}
		}

		if(!string.IsNullOrEmpty(itemIAP)) // MIND THAT 220 MEANS 2.2 $ (220 CENTS)
		{
			UnityEngine.Purchasing.Product iapProduct = Core.App.getNetworkManager().getIAP().getTransaction(itemIAP);
			AddIAPInfo(e, iapProduct, productSpent);
		}

		setHeroInfoReceived(ref productReceived, serverRewards);

		// --- Hero materials sent..
		if (serverRewards.materials != null)
		{
			foreach(string sh in serverRewards.materials)
			{
				SavedHeroInfo savedMatInfo = Core.App.getSaveGame().getSavedHeroInfo(sh);
				if(savedMatInfo != null)
				{
					string itemName = Analytics.getHeroItem(Constants.HERO_KEY, savedMatInfo);
					productSpent.AddItem(itemName, Analytics.itemType.Gameplay.ToString(), 1);
				}
			}
		}

		e.AddParam("productsSpent",	productSpent.AsDictionary()).AddParam("productsReceived",	productReceived.AsDictionary());
	}

	public static void AddIAPInfo(GameEvent e, UnityEngine.Purchasing.Product IAPProduct, Product productsSpent)
	{
		if(IAPProduct != null)
		{
			e.AddParam("transactionID",		IAPProduct.transactionID);
			productsSpent.SetRealCurrency(IAPProduct.metadata.isoCurrencyCode, Product<Product>.ConvertCurrency(IAPProduct.metadata.isoCurrencyCode, IAPProduct.metadata.localizedPrice));
			if(IAPProduct.hasReceipt)
			{
				Dictionary<string,string> jsonReceipt = Core.Util.JSON_Deserialize<Dictionary<string,string>>(IAPProduct.receipt);
				if(jsonReceipt != null)
				{
					string store, payload;
					if(jsonReceipt.TryGetValue("Store", out store) && jsonReceipt.TryGetValue("Payload", out payload))
					{
						if(store.CompareTo("GooglePlay")==0)
						{
							e.AddParam("transactionServer",		TransactionServer.GOOGLE);

							if(payload != null)
							{
								string payload_json, signature;
								Dictionary<string,string> jsonPayload = Core.Util.JSON_Deserialize<Dictionary<string,string>>(payload);
								if(jsonPayload != null)
								{
									if(jsonPayload.TryGetValue("json",out payload_json))
									{
										e.AddParam("transactionReceipt", payload_json);
									}
									if(jsonPayload.TryGetValue("signature", out signature))
									{
										e.AddParam("transactionReceiptSignature", signature);
									}
								}
							}
						}
						else if(store.CompareTo("AppleAppStore")==0)
						{
							e.AddParam("transactionServer",		TransactionServer.APPLE);
							e.AddParam("transactionReceipt",	payload);
						}
					}
				}
			}
		}
	}

	public static void setHeroInfoReceived(ref Product productsReceived, Core.ServerRewards serverRewards)
	{
		if(serverRewards == null)
		{
			return; // No Heroes Levelup
		}
		if(serverRewards.heroes == null)
		{
			return; // No Heroes Levelup
		}

		SaveGame save = Core.App.getSaveGame();
		if(save == null)
			return;

		foreach (KeyValuePair<string, SavedHeroInfo> heroPair in serverRewards.heroes)
		{
			int itemQuantity = 0;
			SavedHeroInfo heroInfo = heroPair.Value;
			SavedHeroInfo save_heroInfo = save.getSavedHeroInfo(heroPair.Key);
			if(heroInfo == null || save_heroInfo == null)
				continue;

			// Level Check
			int level_difference = heroInfo.level - save_heroInfo.level;
			itemQuantity += (level_difference <= 0)? 0 : level_difference;

			if(itemQuantity > 0)
			{
				string itemName = Analytics.getHeroItem("heroLevel", heroInfo);
				productsReceived.AddItem(itemName, Analytics.itemType.Abstract.ToString(), itemQuantity);
			}

			// Skills Check
			int[] skills = heroInfo.skills;
			int[] save_skills = save_heroInfo.skills;

			if(skills != null)
			{
				itemQuantity = 0;
				for(int i=0; i<skills.Length; i++)
				{
					if(skills[i] > 1) // has visual and might have updated
					{
						if(save_skills == null || save_skills[i] < skills[i])
						{
							int skillDiff = ((save_skills == null || save_skills[i] < -1)? 1 : save_skills[i]);
							itemQuantity += (skills[i] - skillDiff);
						}
					}
				}
				if(itemQuantity > 0)
				{
					string itemName = Analytics.getHeroItem("heroSkillLevel", heroInfo);
					productsReceived.AddItem(itemName, Analytics.itemType.Abstract.ToString(), itemQuantity);
				}
			}

			// Rank Check
			int itemTier = heroInfo.tier - save_heroInfo.tier;
			if(itemTier > 0)
			{
				string itemName = Analytics.getHeroItem("heroRank", heroInfo);
				productsReceived.AddItem(itemName, Analytics.itemType.Abstract.ToString(), itemTier);
			}

			// Awake Check
			int itemAwake = heroInfo.evolve - save_heroInfo.evolve;
			if(itemAwake > 0)
			{
				string itemName = Analytics.getHeroItem("heroAwake", heroInfo);
				productsReceived.AddItem(itemName, Analytics.itemType.Abstract.ToString(), itemAwake);
			}
		}
	}

	/// <summary>
	/// 	DELTADNA - AUXILIARY FUNCTIONS
	/// </summary>

	public static string getVirtualCurrencyType(string currency)
	{
		string itemTypeValue = string.Empty;
		switch(currency)
		{
			case Constants.GAME_EVENT_REWARD_RESOURCE_GEMS :
			case Constants.GAME_EVENT_REWARD_GOLD :
			case Constants.STORE_HONOR_TYPE :
			case Constants.GAME_EVENT_REWARD_TC :
			case Constants.SPECIALS_KC:
			{
				itemTypeValue = virtualCurrencyType.COIN.ToString();
			}break;
			case Constants.GAME_EVENT_REWARD_ENERGY :
			case Constants.GAME_EVENT_REWARD_ENERGYCAP :
			case Constants.GAME_EVENT_REWARD_AT :
			{
				itemTypeValue = virtualCurrencyType.ENERGY.ToString();
			}break;
		}

		return itemTypeValue;
	}

	public static string getItemName(InboxItem item)
	{
		string itemKind = string.Empty;
		switch(item.key)
		{
			case Constants.STORE_CURRENCY_TYPE:
			{
				itemKind = (item.sub.CompareTo(Constants.STORE_HONOR_TYPE)==0)? "silvers" : item.sub;
			}break;
			case Constants.STORE_TOKEN_TYPE:
			{
				itemKind = getTokenItem(item.sub);
			}break;
			case Constants.STORE_CRYSTAL_TYPE:
			{
				itemKind = getCrystalItem(item.sub);
			}break;
			case Constants.HERO_KEY:
			{
				HeroBasicInfo heroInfo = new HeroBasicInfo(item);
				itemKind = getHeroShortItem(heroInfo);
			}break;
			case Constants.RUNE_KEY:
			{
				itemKind = getRuneItem(item.runeInfo);
			}break;
			case Constants.STORE_CUBE_TYPE:
				itemKind = getCubeItem(item.sub);
				break;
			default:
				break;
		}
		return itemKind;
	}

	public static string getHeroItem(string header, SavedHeroInfo heroInfo)
	{
		string[] heroNamekeys	= heroInfo.key.Split('.');
		string heroName			= Core.Util.TryGetValue(heroNamekeys, 0);
		string heroSkin			= Core.Util.TryGetValue(heroNamekeys, 1);
		HeroDefinition definition = Core.App.getHeroList()[heroInfo.key];
		
		HeroStats stats = definition.calculateStats(heroInfo.level, heroInfo.tier, heroInfo.skills, heroInfo.evolve); 
		
		string heroType				= getHeroType(heroName);

		HeroSkill skill;
		skill = stats.TryGetSkill(0);
		int skillA = (skill==null)? 0: skill.tier;
		skill = stats.TryGetSkill(1);
		int skillB = (skill==null)? 0: skill.tier;
		skill = stats.TryGetSkill(2);
		int skillC = (skill==null)? 0: skill.tier;
		
		return  header + "-" + heroType + "-" + heroName + "-" + heroSkin + "-" + heroInfo.evolve + "-" + heroInfo.tier + "-" + heroInfo.level + "-" + skillA + "-" + skillB + "-" + skillC ;
	}

	public static string getHeroShortItem(HeroBasicInfo heroInfo)
	{
		string[] heroNamekeys	= heroInfo.key.Split('.');
		string heroName			= Core.Util.TryGetValue(heroNamekeys, 0);
		string heroSkin			= Core.Util.TryGetValue(heroNamekeys, 1);
		HeroDefinition definition = Core.App.getHeroList()[heroInfo.key];

		HeroStats stats = definition.calculateStats(heroInfo.level, heroInfo.tier, heroInfo.skills, heroInfo.evolve); 

		string heroType				= getHeroType(heroName);

		return Constants.HERO_KEY + "-" + heroType + "-" + heroName + "-" + heroSkin + "-" + heroInfo.evolve + "-" + heroInfo.tier + "-" + heroInfo.level;
	}

	public static string getTokenItem(string token)
	{
		string[] tokenKeys	= token.Split('.');
		string tokenName	= Core.Util.TryGetValue(tokenKeys, 0);
		string tokenSkin	= Core.Util.TryGetValue(tokenKeys, 1);
		string tokenType	= getHeroType(tokenName);
			
		if(tokenName.CompareTo("special")==0)
		{
			return Constants.STORE_TOKEN_TYPE + "-"+ tokenName;
		}

		return Constants.STORE_TOKEN_TYPE + "-" + tokenType + "-" + tokenName + "-" + tokenSkin;			
	}
		
	public static string getCrystalItem(string crystal)
	{
		string crystalType = crystal.Substring(0, crystal.Length-1);
		string crystalLevel = crystal.Substring(crystal.Length-1);
		return Constants.STORE_CRYSTAL_TYPE + "-" + crystalType + "-" + crystalLevel;			
	}
		
	public static string getRuneItem(Assets.Core.Class.SaveGame.SavedRuneInfo runeInfo)
	{
		if(runeInfo == null)
		{
			return null;
		}
		string x_id = runeInfo.o[0];
		string[] x_fullId = x_id.Split('_');
		x_id = x_fullId[0];
		string[] x_justID = x_id.Split('-');
		x_id = x_justID[0] + ((x_justID[0]=="ctr" || x_justID[0] == "ctd" || (x_justID.Length > 1 && x_justID[1] == "p")) ? "Percentage" : "Plain");

		return "rune" + "-" + x_id +"-"
				+runeInfo.s+"-"+runeInfo.t+"-"+runeInfo.o.Length +"-"+runeInfo.l;
	}

	public static string getCubeItem(string cube)
	{
		string cubeType = string.Empty;

		if(cube.CompareTo(Constants.STORE_CUBE_BASIC) == 0)
		{
			cubeType = "1";
		}
		else if(cube.CompareTo(Constants.STORE_CUBE_PREMIUM) == 0)
		{
			cubeType = "2";
		}

		return Constants.STORE_CUBE_TYPE + "-" + cubeType;
	}

	public static string getHeroType(string heroName)
	{
		string type = "normal";
		switch(heroName)
		{
			case "chicken":
			case "cubox":
			case "fantasma":
			case "perro1":
			case "pandillero1":
			case "pandillero2":
			case "pork":
			case "robot":
			case "vamp":
			case "wildthing":
			case "zeta":
			case "zombie":
			case "gomi":
				type = "consumable";
				break;
		}
		return type;
	}

		public static void UpdateCache()
		{
			if(isDirtyCache)
			{
				// Resources
				SaveGame save = Core.App.getSaveGame();
				cache_TokensCount = save.getTokensCount();
				cache_CrystalsCount = save.getCrystalsCount();
				cache_CubesCount = save.getCubesCount();
				// Progress
				cache_ProgressLevels = save.getProgressLevels();
				cache_ProgressHardLevels = save.getProgressHardLevels();
				cache_ProgressMaxHeroPower = save.getProgressMaxHeroPower(); 
				cache_UnlockedHeroes = save.getUnlockedHeroes();
				cache_DailyMissionsAvailable = save.getDailyMissionsAvailable();
				isDirtyCache = false;
			}
		}

	public enum TransactionServer {
		AMAZON,
		APPLE,
		GOOGLE,
		VALVE
	}

	/// <summary>
	/// 	UTILS
	/// </summary>

		public static void Record(GameEvent e)
		{
			try
			{
				DDNA.Instance.RecordEvent(e);
			}
			catch(System.Exception ex)
			{
				UnityEngine.Debug.Log("Error sending data. " + ex.ToString());
			}
		}

		/// <summary>
		/// Decide the group action to do in game based in DELTA-DNA decision.
		/// </summary>
		public static void Send_AskTestAB()
		{
			var engamentRequest = new Engagement("deltaHandshake");
			DDNA.Instance.RequestEngagement (
				engamentRequest,
				(Dictionary<string, object> response) => {
					try
					{
						if(response == null)
						{
							Core.App.testAB = 0;
							return;
						}

						if(response.ContainsKey("parameters"))
						{
							Core.App.testAB = 0;
							var parametersParent = response["parameters"] as Dictionary<string, object>;
							if(parametersParent != null && parametersParent.ContainsKey("actionABTest"))
							{
								int.TryParse(parametersParent["actionABTest"].ToString(),out Core.App.testAB);
							}

							Debug.Log("<b><color=#00AA00>Found TestAB:</color> ID: "+Core.App.testAB+"</b>");
							Debug.Log("DELTA DNA RESPONSE:" + Core.Util.JSON_Serialize(parametersParent));
						}
						else // Just for better view
						{
							var json_response = DeltaDNA.MiniJSON.Json.Serialize(response);
							Debug.Log("<b><color=#550000>Query TestAB:</color></b>\n"+json_response);
						}
			        }
			        catch (Exception)
			        {
			            Debug.LogWarning("ERROR CHECKING DELTA-DNA");
			        }
			    }
			);
		}

	internal void UploadNow()
	{
		try
		{
			if(DDNA.Instance && !DDNA.Instance.IsUploading) {
                Debug.Log("Force DDNA Upload");
				DDNA.Instance.Upload();
			}
		}
		catch (Exception)
		{
		}
	}
}
