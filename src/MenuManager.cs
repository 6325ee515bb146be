/*
 * Drives the main menu scene. It syncs the currency counters, lock overlays, notification badges
 * and tooltips from the save game, opens and closes the menu's panels, and routes button presses
 * to other scenes or panels. Start runs on a fresh load and again through OnStartFromMemory. It
 * refreshes state, sends server queries and opens at most one startup popup through
 * TryOpenStartupCanvas, whose static s_*Shown flags outlive scene reloads. Server replies arrive
 * in OnNetworkResponse, which updates badges and calls SyncUI. In the background, UpdateNavPaths
 * pairs shuffled heroes with nav paths, and iProcessNavPath spawns, walks, fades out and recycles
 * each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Core;
using Core.Network;
using static Core.Class.GameConfig;
using GameConfigData = Core.Class.GameConfig.Data;
using Core.Class.SaveGame;

using Facebook.Unity;

using SmartLocalization;

using UI;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Advertisements;


using WaitForSeconds = UnityEngine.WaitForSeconds;

/// <summary>
/// Single-instance menu controller. Because it extends Runner, it overrides that base class's
/// Start, Update, SyncUI, OnOverlayEvent, OnNetworkResponse and tutorial hooks, and it calls the
/// base versions where shown so shared behaviour such as fading keeps working.
/// </summary>
[AddComponentMenu("[ PeltaVex ]/MenuManager/MenuManager")]
[DisallowMultipleComponent]
public class MenuManager : Runner
{
    #region PROPERTIES_INSPECTOR

    /// <summary>
    /// Panels in this group are scene objects shown and hidden with SetActive. Their
    /// activeInHierarchy state is what isPopUpActive, the Escape handler in Update and
    /// OnOverlayEvent read to decide which panel is currently in front.
    /// </summary>
    [Header("Properties")]
    public BattleHubManager battleHub;
    public DailyRewardManager DailyRewardManager;
    public InboxManager InboxManager;
    public QuestScreenManager QuestManager;
    public PlayerConfigManager PlayerConfigManager;
    public GameObject HeroBubbleCanvas;
    public Transform ChestPanel;

    /// <summary>
    /// Each counter keeps a displayed value. SyncUI and OnOverlayEvent pass it the difference
    /// between the save game's total and that value, so the counter can animate only the change.
    /// </summary>
    [Header("HUD Counters")]
    public HUDCoinCounter goldCounter;
    public HUDCoinCounter gemCounter;
    public EnergyPanel energyPanel;

    /// <summary>
    /// SyncUI clears every mark in this group except fuseMark and allianceMark, then sets them
    /// again from badge status once no blocking tutorial step is in progress. activateFuse alone
    /// drives fuseMark.
    /// </summary>
    [Header("Badges")]
    public NotificationMark creationMark;
    public NotificationMark heroesMark;
    public NotificationMark fuseMark;
    public NotificationMark battleMark;
    public NotificationMark rewardsMark;
    public NotificationMark inboxMark;
    public NotificationMark gymMark;
    public NotificationMark questMark;
    public NotificationMark taskMark;
    public NotificationMark shopMark;
    public NotificationMark allianceMark;

    /// <summary>
    /// disabled is the blocker shown behind any opened panel. It is hidden again whenever the
    /// player info bar comes back. The three lock objects below are driven only through the
    /// ArenaLocked, GymLocked and AllianceLocked setters.
    /// </summary>
    [Header("Others")]
    public GameObject disabled;
    public GameObject playerInfo;
    public Image playerIcon;
    public Text playerLvl, playerName;
    public GameObject fuseButton;
    public GameObject multiverseLock;
    public GameObject gymLock;
    public GameObject allianceLock;

    public GameObject allianceSeasonIsOpen;
    
    /// <summary>
    /// The three arena tooltips are mutually exclusive in priority order: attacked hides safe box
    /// and duels, and safe box hides duels. Both SyncUI and the menuInfo network response enforce
    /// the same order.
    /// </summary>
    [Header("TooltipBadge")]
    public GameObject tooltip_SafeBox;
    public GameObject tooltip_Duels;
    public GameObject tooltip_ArenaAttacked;
    public GameObject tooltip_FreeCreation;
    public GameObject tooltip_FreeCard;

    #endregion

    #region INTERNAL_VARIABLES

    [Header("Navigation")]
    public List<MenuNavPath> navPaths;
    /// <summary>
    /// Parent for spawn and exit effects created in iProcessNavPath.
    /// </summary>
    public Transform FXInstances;

    [Header("Misc")]
    public static bool s_isFirstLoad = true;

    /// <summary>
    /// Together with s_questShown, s_eventsShown and s_offerShown, this records which startup popup
    /// has already been offered this session. HasPendingPopUps is true while any of the four is
    /// false. DisablePopups and CheckOpenClanMsg set all four at once.
    /// </summary>
    public static bool s_rewardsShown;
    /// <summary>
    /// Written by Open before the Menu scene loads and consumed once by iProcessOpenParams. Index 0
    /// holds the action name and index 1 its argument, for example an event name for openEvent.
    /// </summary>
    public static string[] s_openParams;

    public static bool s_showChestMark = false;

    /// <summary>
    /// Parents for the spawned menu heroes, one per nav path. CleanInstances destroys their
    /// children.
    /// </summary>
    public List<Transform> heroInstances;
    /// <summary>
    /// Save-game hero ids picked in Start for the walk cycle, after shuffling and trimming.
    /// </summary>
    public List<string> heroUIDs;
    /// <summary>
    /// Position in heroUIDs of the next hero to try. It is an index, not a hero id, and
    /// UpdateNavPaths wraps it back to 0.
    /// </summary>
    public int lastSpawnHeroUID = 0;

    /// <summary>
    /// Set by an "open" overlay event and cleared by a "close" one. While true, UpdateNavPaths
    /// spawns no heroes, SyncUI skips counter animation and quest toasts are suppressed.
    /// </summary>
    private bool overlayOpen = false;

    /// <summary>
    /// True when Start was re-entered through OnStartFromMemory. It skips the one-time quest and
    /// daily reward setup and cuts the first nav path delay from 4 s to 0.1 s.
    /// </summary>
    public bool isLoadedFromMemory = false;

    //UI
    [Header("UI")]
    public TaskToolTip taskToolTip;
    public QuestTask questInfo;

    public static bool s_eventsShown;
    public static bool s_questShown;
    public static bool s_pendingCheckStatus;
    public static bool s_offerShown;
    private bool arenaLocked = false;
    private bool gymLocked = false;
    private bool allianceLocked = false;
    /// <summary>
    /// Set when the contact form is spawned. It is cleared only by a "close" overlay event whose
    /// type is contactUs. While it is set, Escape is ignored and isPopUpActive reports true.
    /// </summary>
    private bool contactUsOpen;
    /// <summary>
    /// Completion flag polled by iOpenAlliance. Any ClanManager response without an error sets it.
    /// </summary>
    private bool hasAlliance;
    /// <summary>
    /// Arguments for AllianceManager.Open. They are filled in from the clan response and set back
    /// to null once iOpenAlliance has used them.
    /// </summary>
    private string[] allianceParams;

    public Button crystalsTasksButton;
    public Button tasksButton;
    public ClockOfferMenuManager clockOfferButton;

    //Character dialog
    [Header("Character dialog")]
    public DialogOverlayMenu dialogPanel;

    //Beginner Rewards
    [Header("Beginner Rewards")]
    public BeginnerRewards beginnerRewards;

    [Header("Xp Booster")]
    public XPBoost xpBooster;

    [Header("Gym Timer")]
    public GameObject gymTimerGO;
    public Text gymTimerText;
    /// <summary>
    /// Absolute clock time, in seconds, at which gym training ends. It is computed in Start and in
    /// SyncUI, and Update counts down to it.
    /// </summary>
    public static long secondsToTrainingComplete;

    public float dCamFOV;
    public Vector3 dCamPosition;


    #endregion

    #region WRAPPER

    /// <summary>
    /// Setting this property also shows or hides multiverseLock. Assign through the property rather
    /// than the field, so the flag and the overlay never disagree.
    /// </summary>
    public bool ArenaLocked
    {
        get
        {
            return this.arenaLocked;
        }
        set
        {
            this.arenaLocked = value;
            this.multiverseLock.SetActive(this.arenaLocked);
        }
    }

    /// <summary>
    /// Same pairing as ArenaLocked, applied to the gym lock overlay.
    /// </summary>
    public bool GymLocked
    {
        get
        {
            return this.gymLocked;
        }
        set
        {
            this.gymLocked = value;
            this.gymLock.SetActive(this.gymLocked);
        }
    }

    /// <summary>
    /// Same pairing as ArenaLocked, applied to the alliance lock overlay.
    /// </summary>
    public bool AllianceLocked
    {
        get
        {
            return this.allianceLocked;
        }
        set
        {
            this.allianceLocked = value;
            this.allianceLock.SetActive(this.allianceLocked);
        }
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Stores the requested action for the next menu Start and loads the Menu scene through the
    /// current runner with fading on. The parameters are read only later, in iProcessOpenParams,
    /// after that scene's Start has run.
    /// </summary>
    public static void Open(params string[] paramList)
    {
        NetworkManager networkManager = App.getNetworkManager();
        networkManager.GetRunner().disableFading = false;
        s_openParams = paramList;
        networkManager.GetRunner().LoadSceneAsync("Menu");
    }

    /// <summary>
    /// Marks the next Start as a fresh load, so it runs the full quest and daily reward setup.
    /// </summary>
    public void OnAwake()
    {
        this.isLoadedFromMemory = false;
    }

    /// <summary>
    /// Resets the background hero cycle before a reused scene restarts. It destroys every spawned
    /// hero under each parent, unlinks all nav paths, empties the hero list and sets the index to
    /// 0. It also closes an open event canvas and hides the blocker if one is assigned.
    /// </summary>
    public void CleanInstances()
    {
        foreach (Transform heroRoot in this.heroInstances)
        {
            foreach (Transform heroInstance in heroRoot)
            {
                Destroy(heroInstance.gameObject);
            }
        }
        foreach (MenuNavPath navPath in this.navPaths)
        {
            navPath.linkedHeroUID = string.Empty;
        }
        this.heroUIDs.Clear();
        this.lastSpawnHeroUID = 0;

        EventCanvas.FindAndClose();

        if (this.disabled)
        {
            this.disabled.SetActive(false);
        }
    }

    /// <summary>
    /// Order matters here. Instances are cleaned before isLoadedFromMemory is set and Start is
    /// called, so Start finds every nav path unlinked and skips the one-time setup.
    /// </summary>
    public override void OnStartFromMemory()
    {
        base.OnStartFromMemory();

        this.CleanInstances();
        this.isLoadedFromMemory = true;
        this.Start();
    }

    /// <summary>
    /// Startup popups may open only when the guided tutorial is finished, or while the
    /// ArenaUnlocked step is the one in progress.
    /// </summary>
    public bool isOverlayTutorialSafe()
    {
        SaveGame save = App.getSaveGame();
        TutorialManager tm = App.getTutorialManager();
        return save.getTutorialStatus().IsGuidedTutorialCompleted() || tm.TutorialStepInProgress(TutorialManager.MainSteps.ArenaUnlocked);
    }

    public override void Start()
    {
        // The dialog panel and task tooltip are reset before StartCheck, so they end up hidden
        // even when the check stops the rest of Start. A dialog timeOut of 0 fails the timeOut <
        // -1 test in iProcessNavPath, so heroes do not talk until the panel lowers it.
        disableFading = false;
        this.dialogPanel.Close();
        this.dialogPanel.timeOut = 0;

        if (this.taskToolTip != null)
        {
            this.taskToolTip.gameObject.SetActive(false);
        }

        if (!base.StartCheck())
        {
            return;
        }

        NetworkManager networkManager = App.getNetworkManager();
        GameConfigData gameConfigData = App.getGameConfigData();
        SaveGame save = App.getSaveGame();
        save.checkChaptersCompleted();

        // Each lock is read from the save game right after checkChaptersCompleted. The setters
        // also toggle the matching overlays.
        this.ArenaLocked = save.isArenaLocked();
        this.GymLocked = save.isLocked(gameConfigData.unlocks.gym);
        this.AllianceLocked = save.isAllianceLocked();

        // The fuse button follows activateFuse, which can also set fuseMark as a side effect.
        this.fuseButton.SetActive(this.activateFuse());

        ////Sync resources
        this.goldCounter.SyncData();
        this.gemCounter.SyncData();
        this.energyPanel.SyncData();
        // Passing null rewards makes SyncUI only animate the counters and rebuild badges and
        // tooltips. Its reward-specific block is skipped.
        this.SyncUI(null, false);
        networkManager.GetSharedScene();

        if (this.battleHub)
        {
            this.battleHub.gameObject.SetActive(false);
        }

        this.crystalsTasksButton.gameObject.SetActive(false);

        ////NAV PATHS
        Util.shuffle(ref this.navPaths);

        //Get heroes on invenotory
        this.heroUIDs = new List<string>();
        // Only saved heroes whose definition exists and can still evolve become walk candidates.
        // Each entry's key is looked up in the hero list, and the dictionary key, the saved hero
        // id, is what gets stored.
        Dictionary<string, SavedHeroInfo> validHeroes = save.getSavedHeroesInfo(true);
        foreach (KeyValuePair<string, SavedHeroInfo> heroInstance in validHeroes)
        {
            Core.Class.Heroes.HeroDefinition heroDefinition = App.getHeroList()[heroInstance.Value.key];
            if (heroDefinition != null && heroDefinition.canEvolve())
            {
                this.heroUIDs.Add(heroInstance.Key);
            }
        }

        Util.shuffle(ref this.heroUIDs);

        // Trims the list only when it has more than five entries, and then removes exactly five
        // from the front of the shuffled list. For example, 8 candidates leave 3, 6 leave 1, and 5
        // or fewer are all kept.
        if (this.heroUIDs.Count > 5)
        {
            int removeCount = Math.Min(this.heroUIDs.Count, 5);
            this.heroUIDs.RemoveRange(0, removeCount);
        }


        //INBOX MANAGER
        if(!isLoadedFromMemory)
            this.QuestManager.InitSetup();        
        // The inbox is re-initialised on every Start, while quest and daily reward setup run only
        // on a fresh load.
        this.InboxManager.Init();

        if (!isLoadedFromMemory)
            this.InitializeDailyRewards();

        // The daily reward panel starts hidden. rewardsClick, directly or through
        // TryOpenStartupCanvas, is what shows it.
        this.DailyRewardManager.gameObject.SetActive(false);

        if (this.questInfo) {
            this.questInfo.SyncUI();
        }

        // The pending call is cancelled first, so a restart from memory never leaves two
        // UpdateNavPaths calls queued. The first round starts 0.1 s after a reused load and 4 s
        // after a fresh one.
        this.CancelInvoke("UpdateNavPaths");
        this.Invoke("UpdateNavPaths", isLoadedFromMemory ? 0.1f : 4);



        Dictionary<string, object> args = new Dictionary<string, object>();

        // Each request goes through queryEventOptimized with 3600 or 600 as its first argument
        // and, where given, a uid that OnNetworkResponse matches on, such as "menuInfo" or
        // "menuStatus".
        networkManager.queryEventOptimized(3600, "getFriends", args);

        args = new Dictionary<string, object>();
        args.Add("signMethod", "FB");
        networkManager.queryEventOptimized(3600, "checkSignupBonus", args, "FB");

        args = new Dictionary<string, object>();
        args.Add("command", "menuInfo");
        args.Add("params", "");
        // The reply to this menuInfo query is handled in OnNetworkResponse. There it caches the
        // safe fill status, stores arena logs and rebuilds the arena tooltips.
        networkManager.queryEventOptimized(3600, "ArenaManager", args, "menuInfo");

        args = new Dictionary<string, object>();
        args.Add("os", SystemInfo.operatingSystem);
        args.Add("deviceModel", SystemInfo.deviceModel);
        // The checkStatus reply refreshes shopMark and may open the alliance message. Update
        // re-sends this same query when s_pendingCheckStatus is set.
        networkManager.queryEventOptimized(600, "checkStatus", args, "menuStatus");

        ClanManager.queryMenuInfo();
    
        // Runs only on the first menu load of the session. When the daily quests are already
        // complete, the quest startup popup is marked as shown so it is never offered.
        if (s_isFirstLoad)
        {
            App.getQuests().checkGooglePlayAchievements();

            if (App.getQuests().DailyCompleted())
                s_questShown = true;
        }

        // This call runs before iProcessOpenParams clears s_openParams. That lets openingEvents
        // hold back the daily reward popup when the menu was opened to show an event.
        TryOpenStartupCanvas();

        s_isFirstLoad = false;

        // The tutorial message is shown only when no open action was requested. ClosePopUp shows
        // it later otherwise.
        if (MenuManager.s_openParams == null) {
            App.getTutorialManager().showMsg();
        }

        // Converts the remaining training seconds into an absolute end time in seconds, taking
        // Now() in milliseconds as the *1000 and /1000 imply. For example, Now() = 5,000,000 with
        // 30 s left gives (5,000,000 + 30,000) / 1000 = 5030.
        secondsToTrainingComplete = Mathf.FloorToInt((App.getTime().Now() + save.secondsToTrainingComplete() * 1000) / 1000f);
        // Open actions run as a coroutine so the event and inbox cases can wait 0.125 s of real
        // time before opening.
        StartCoroutine(this.iProcessOpenParams());
    }

    /// <summary>
    /// Consumes s_openParams once. With no params it only shows pending offers. openBattleHUB and
    /// openEvent call DisablePopups first, so no startup popup stacks over the requested view.
    /// openInbox does not call it. Any other action name does nothing.
    /// </summary>
    IEnumerator iProcessOpenParams()
    {

        if (s_openParams == null)
        {
            //Do nothing
            if(App.getSaveGame() != null)
                App.getSaveGame().showPendingOffers();
            yield break;
        }

        
        string method = s_openParams.TryGetValue<string>(0);
        string eventString = s_openParams.TryGetValue<string>(1);

        // Cleared before any action runs, so a later Start of this scene does not replay the same
        // action.
        s_openParams = null;

        switch (method)
        {
            case "openBattleHUB":
                {
                    DisablePopups();
                    this.battleHub.Open();
                    yield break;
                }
            case "openEvent":
                {
                    DisablePopups();
                    yield return new WaitForSecondsRealtime(0.125f);
                    EventCanvas.Open(new string[] { "tab", eventString, "filter:events" });
                    yield break;
                }
            case "openInbox":
                {
                    yield return new WaitForSecondsRealtime(0.125f);
                    this.inboxClick();
                    break;
                }
        }
    }

    /// <summary>
    /// True only while s_openParams is still set and its first entry is openEvent. Once
    /// iProcessOpenParams has consumed the params, this returns false.
    /// </summary>
    bool openingEvents()
    {
        if (s_openParams == null)
        {
            //Do nothing
            return false;
        }

        string method = s_openParams.TryGetValue<string>(0);
        if(method.CompareTo("openEvent") == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true once FusionConfirm is completed, and hides the fuse badge in that case. While
    /// MenuFusion is in progress and the save game meets its requirements, it shows both the button
    /// and the badge. Holding the mission looked up with "history", 0 and 2 also shows the button.
    /// </summary>
    private bool activateFuse()
    {
        SaveGame sg = App.getSaveGame();
        bool show = false;
        TutorialManager tm = App.getTutorialManager();
        if (tm.GetStepStatus(TutorialManager.MainSteps.FusionConfirm) == TutorialManager.Completed)
        {
            this.fuseMark.Show = false;
            return true;
        }
        if (tm.GetStepStatus(TutorialManager.MainSteps.MenuFusion) == TutorialManager.InProgress)
        {
            bool hasItems = sg.hasFuseTutorialRequirements();
            if (hasItems)
            {
                show = true;
                this.fuseMark.Show = true;
            }
        }
        if (sg.getMission("history", 0, 2) != null)
        {
            show = true;
        }
        return show;
    }

    /// <summary>
    /// Fills the daily reward panel with one item per configured reward, passing each reward's
    /// array index. Only after all items are built is the manager marked as initialized.
    /// </summary>
    private void InitializeDailyRewards()
    {
        this.DailyRewardManager.InitSetup();
        
        Core.RewardItem[] rewards = this.DailyRewardManager.DailyRewards.get().rewards;
        for (int i = 0; i < rewards.Length; i++)
        {
            this.DailyRewardManager.InitItem(rewards[i], i);
        }

        this.DailyRewardManager.initialized = true;
    }

    /// <summary>
    /// Links free nav paths to candidate heroes and starts a walk coroutine for each new link. For
    /// example, with 3 heroes and 4 free paths, path 0 gets hero 0 after 0.1 s, path 1 gets hero 1
    /// after 5.1 s and path 2 gets hero 2 after 10.1 s. The index then wraps to 0 and the loop
    /// stops, so path 3 waits for the next call.
    /// </summary>
    public void UpdateNavPaths()
    {
        //Bail early if none hero
        if (this.heroUIDs.Count < 1){
            return;
        }
        
        float delay = 0.125f;

        for (int i = 0; i < this.navPaths.Count; i++)
        {
            // An open overlay stops the whole round. The walk coroutines call this method again
            // after their hero leaves.
            if (this.overlayOpen){
                break;
            }

            bool canSpawn = true;

            // Only unlinked paths take a hero. The current candidate is skipped if another path
            // already has it, but the index still advances, so the next free path tries the next
            // hero.
            if (this.navPaths[i].linkedHeroUID == string.Empty){
                for (int j = 0; j < this.navPaths.Count; j++)
                {
                    if (j != i && this.navPaths[j].linkedHeroUID == this.heroUIDs[this.lastSpawnHeroUID])
                    {
                        canSpawn = false;
                        break;
                    }
                }

                if (canSpawn)
                {
                    //Set hero
                    this.navPaths[i].linkedHeroUID = this.heroUIDs[this.lastSpawnHeroUID];
                    // Staggers the spawns by path position: path i waits 0.1 + 5·i seconds, for
                    // example 10.1 s for path 2. iProcessNavPath then adds 0.25 s to any delay
                    // above 0.01.
                    delay = 0.1f + i * 5f;
                    if (!this.isActiveAndEnabled){
                        return;
                    }
                    StartCoroutine(this.iProcessNavPath(i, delay));
                }

                // Advances on every free path, whether or not it spawned. Reaching the end of
                // heroUIDs resets the index and ends the round early.
                lastSpawnHeroUID++;
                if (lastSpawnHeroUID >= this.heroUIDs.Count)
                {
                    lastSpawnHeroUID = 0;
                    break;
                }

            }
        }
    }

    /// <summary>
    /// Forces a garbage collection, then spawns the contact form from Resources. The flag set here
    /// blocks Escape until OnOverlayEvent receives its contactUs close.
    /// </summary>
    public void ShowContactUs()
    {
        GC.Collect();
        GameObject.Instantiate(Resources.Load("UI/Windows/ContactUs/CanvasContactUs"));
        this.contactUsOpen = true;
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.swapMenu, "news");
    }

    /// <summary>
    /// Opens the help page in the system browser. The analytics event reuses the "news" label also
    /// sent by ShowContactUs.
    /// </summary>
    public void ShowHelp()
    {
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.swapMenu, "news");

        string url = "http://help-portal.example";

        Application.OpenURL(url);
    }

    /// <summary>
    /// Marks every startup popup as already shown, so TryOpenStartupCanvas opens nothing for the
    /// rest of the session.
    /// </summary>
    public static void DisablePopups()
    {
        s_offerShown = true;
        s_eventsShown = true;
        s_questShown = true;
        s_rewardsShown = true;
    }
    
    /// <summary>
    /// Each frame it processes the app collector, runs the base update, sends a pending status
    /// refresh, drives the gym countdown and handles the Escape key.
    /// </summary>
    public override void Update()
    {
        App.processCollector();

        base.Update();

        float screenAspectRatio = (float)Screen.width / (float)Screen.height;

        // One-shot flag that other code can set. The cached checkStatus entry for menuStatus is
        // cleared first, and then the same query is sent again.
        if (s_pendingCheckStatus)
        {
            s_pendingCheckStatus = false;
            var args = new Dictionary<string, object>();
            args.Add("os", SystemInfo.operatingSystem);
            args.Add("deviceModel", SystemInfo.deviceModel);
            App.getNetworkManager().clearQueryCache("checkStatus", "menuStatus");
            App.getNetworkManager().queryEventOptimized(600, "checkStatus", args, "menuStatus");
        }

        // The countdown runs only while the gym badge is hidden. Once time runs out the badge is
        // shown, which hides the timer on later frames until SyncUI clears the badge again.
        if (!this.gymMark.Show)
        {
            string timeOut = String.Empty;
            // A missing save game returns from Update here, which also skips Escape handling for
            // that frame.
            if (App.getSaveGame() == null)
                return;
            int trainComplete = Mathf.FloorToInt(App.getSaveGame().secondsToTrainingComplete());
            // A remaining time of -1 means no training is running, so no timer is shown.
            if (trainComplete == -1)
            {
                gymTimerGO.SetActive(false);
            }
            else
            {
                // SecondsTo returns the seconds left until the stored end time and writes the
                // formatted text into timeOut. A positive result shows the text; zero or less
                // raises the gym badge.
                long currDiffTraining = App.getTime().SecondsTo(secondsToTrainingComplete,ref timeOut, true);
                if (currDiffTraining > 0)
                {
                    this.gymTimerText.text = timeOut;
                    this.gymTimerGO.SetActive(true);
                }
                else
                {
                    this.gymMark.Show = true;
                    this.gymTimerGO.SetActive(false);
                }
            }
        }
        else
            gymTimerGO.SetActive(false);

        //Escape key
        if (Input.GetKeyDown(KeyCode.Escape) && !App.isActiveModal() && !App.getNetworkManager().isRequestActive() && !App.getNetworkManager().isShopActive() && !this.contactUsOpen)
        {
            
            // Escape closes exactly one thing, in this priority order: player details, chat,
            // alliance, battle hub, event canvas, daily rewards, inbox, quests and settings. With
            // none of them open it asks to confirm exit. It is ignored while a modal, network
            // request, shop or contact form is active.
            PlayerDetailInfo playerDetailManager = App.getNetworkManager().GetPlayerDetailInfoManager();
            AllianceManager allianceManager = App.getNetworkManager().GetAllianceManager();

            
            if (playerDetailManager != null && playerDetailManager.gameObject.activeInHierarchy)
            {
                //Close playerDetailInfo
                playerDetailManager.Close();
            }
            else if(ChatCanvas.FindAndClose())
            { }
            else if (allianceManager != null && allianceManager.gameObject.activeInHierarchy)
            {
                //Close Alliance
                allianceManager.Close();
            }
            else if (this.battleHub.gameObject.activeInHierarchy)
            {
                //Close Battle hub
                this.battleHub.Close();
            }
            else if (GameObject.Find("Runtime - EventCanvas"))
            {
                this.ClosePopUp("events");
            }
            else if (this.DailyRewardManager.gameObject.activeInHierarchy)
            {
                this.ClosePopUp("daily");
            }
            else if (this.InboxManager.gameObject.activeInHierarchy)
            {
                this.ClosePopUp("inbox");
            }
            else if (this.QuestManager.gameObject.activeInHierarchy)
            {
                this.ClosePopUp("quest");
            }
            else if (this.PlayerConfigManager.gameObject.activeInHierarchy)
            {
                this.ClosePopUp("config");
            }
            else
            {
                App.ShowModalPanel(
                    App.T("exitApplication"),
                    App.T("confirmExit"),
                    App.T("yes"),
                    App.ExitApplication,
                    App.T("no"),
                    null,
                    ModalPanelManager.Avatar.COLONEL,
                    "",
                    "cancel"
                );
            }
        }
    }

    /// <summary>
    /// True when any overlay or panel covers the menu: the shop, the contact form, the event or
    /// alliance-message canvas found by object name, or the daily, inbox, quest or settings panel.
    /// isValid uses it to hold tutorial steps back.
    /// </summary>
    bool isPopUpActive()
    {
        bool hasEvent = false;
        var hasEventObj = GameObject.Find("Runtime - EventCanvas");
        if (hasEventObj && hasEventObj.activeInHierarchy)
        {
            hasEvent = true;
        }

        bool hasAllianceMsg = false;
        var hasAllianceMsgObj = GameObject.Find("Runtime - AllianceMsgCanvas");
        if (hasAllianceMsgObj && hasAllianceMsgObj.activeInHierarchy)
        {
            hasAllianceMsg = true;
        }

        return App.getNetworkManager().isShopActive() ||
            this.contactUsOpen ||
            hasAllianceMsg ||
            hasEvent ||
            this.DailyRewardManager.gameObject.activeInHierarchy ||
            this.InboxManager.gameObject.activeInHierarchy ||
            this.QuestManager.gameObject.activeInHierarchy ||
            this.PlayerConfigManager.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Refreshes the HUD and badges. Counters animate only the change since their last shown value
    /// and are left alone while an overlay is open. With server rewards it also applies daily
    /// claims, the XP boost, training time, beginner prizes and quest progress. Badges are then
    /// cleared and rebuilt unless a tutorial step that needs a clean menu is in progress.
    /// </summary>
    public override void SyncUI(ServerRewards serverRewards, bool showFX)
    {
        if (!this.isActiveAndEnabled) {
            return;
        }

        SaveGame save = App.getSaveGame();
        
        if (!this.overlayOpen) {
            // Worked case: save gold 1200 with the counter at 1000 sends +200 to the counter. A
            // negative difference is passed on unchanged.
            int goldDiff = save.getGold() - this.goldCounter.value;
            int gemDiff = save.getGems() - this.gemCounter.value;
            int energyDiff = save.getEnergy() - this.energyPanel.value;
            this.goldCounter.onCoinReceived(App.getNID(), goldDiff, showFX);
            this.gemCounter.onCoinReceived(App.getNID(), gemDiff, showFX);
            this.energyPanel.onReceived(energyDiff, showFX);
            this.energyPanel.SyncData();
        }

        this.clockOfferButton.UpdateInfo();
        this.playerLvl.text = save.getPlayerLevel().ToString();
        this.playerName.text = !string.IsNullOrEmpty(App.getNetworkManager().displayName) ? App.getNetworkManager().displayName : App.T("guest");

        //Request avatar
        App.getAvatarCache().QueryAvatarInfo(save.getPlayerID(), save.getPlayerAvatar());

        if (serverRewards != null) {
            if(serverRewards.rewards != null) {
                foreach (Core.RewardItem item in serverRewards.rewards) {
                    if (item.key == "dailyReward"
                    && item.sub == "consumed") {
                        // Each consumed daily reward carries its day in quantity. That day is
                        // marked claimed and dropped from inProgressRewards, so it can be claimed
                        // no more than once while the request is pending.
                        this.DailyRewardManager.UpdateClaimStatus(item.quantity);
                        this.DailyRewardManager.inProgressRewards.Remove(item.quantity);
                    }
                }
            }
            this.xpBooster.UpdateInfo();
   
            // Recomputed because a reward may change the training time; it uses the same seconds
            // formula as Start.
            secondsToTrainingComplete = Mathf.FloorToInt((App.getTime().Now() + save.secondsToTrainingComplete() * 1000) / 1000f);
            this.beginnerRewards.UpdatePrize();

            //Update quests if neccesary
            if (this.QuestManager != null && serverRewards.syncDB != null && serverRewards.syncDB.quests != null) {
                if (!this.overlayOpen) {
                    ToastManager.Show(App.T("questCollected"));
                }
                this.QuestManager.SyncProgress();
                this.QuestManager.ReorderQuests();
                if (this.QuestManager.gameObject.activeInHierarchy) {
                    if (this.QuestManager.DailySelected) {
                        this.QuestManager.SwitchTab(QuestScreenManager.QuestType.Daily, false);
                    } else {
                        this.QuestManager.SwitchTab(QuestScreenManager.QuestType.Achievement, false);
                    }
                }
            }
        }

        // Badges and tooltips are cleared first. The tutorial checks below can return early and
        // leave them hidden.
        this.creationMark.Show = false;
        this.rewardsMark.Show = false;
        this.battleMark.Show = false;
        this.inboxMark.Show = false;
        this.questMark.Show = false;
        this.heroesMark.Show = false;
        this.shopMark.Show = false;
        this.taskMark.Show = false;
        this.gymMark.Show = false;
        this.allianceSeasonIsOpen.SetActive(false);

        this.tooltip_Duels.SetActive(false);
        this.tooltip_SafeBox.SetActive(false);
        this.tooltip_ArenaAttacked.SetActive(false);
        this.tooltip_FreeCreation.SetActive(false);
        this.tooltip_FreeCard.SetActive(false);
        
        TutorialManager tm = App.getTutorialManager();

        // These fusion and mission tutorial steps keep every badge hidden, including creation.
        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuFusion)) {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuBackToBattle)) {
            return;
        }
        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuFusionSkill)) {
            return;
        }
        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuThirdMission)) {
            return;
        }

        // From here the creation badge is shown, while the early creation, battle, download and
        // map steps below still hide all other badges.
        this.creationMark.Show = save.getBadgeStatus("creation");

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.Welcome))
        {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.FirstBattle))
        {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuFirstCreation)) {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuSecondCreation)) {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuDownload)) {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuMap)) {
            return;
        }

        if (tm.TutorialStepInProgress(TutorialManager.MainSteps.MenuThirdCreation)) {
            return;
        }

        // Past every tutorial gate, each badge follows its save, inbox, quest or clan status.
        this.rewardsMark.Show = save.getBadgeStatus("dailyReward");
        this.battleMark.Show = save.getBadgeStatus("map");
        this.inboxMark.Show = App.getInbox().getBadgeStatus();
        this.questMark.Show = App.getQuests().getBadgeStatus();
        this.heroesMark.Show = save.getBadgeStatus("heroes");
        this.shopMark.Show = save.getBadgeStatus("marketRefresh");
        this.taskMark.Show = save.getBadgeStatus("tasks");
        this.gymMark.Show = save.getBadgeStatus("gym");
        this.allianceMark.Show = ClanManager.HasPendingRequests();
        this.allianceSeasonIsOpen.SetActive(ClanManager.IsSeasonOpen());

        //Check badge tooltip
        bool showTooltipBadgeFreeCard = save.getBadgeStatus("freeCard");
        this.tooltip_FreeCard.SetActive(showTooltipBadgeFreeCard);

        bool showBadgeArena = save.getBadgeStatus("onlineNPC");
        this.tooltip_Duels.SetActive(!this.ArenaLocked && showBadgeArena);

        bool showBadgeSafe = save.getBadgeStatus("onlineSAFE");
        this.tooltip_SafeBox.SetActive(!this.ArenaLocked && showBadgeSafe);

        
        // Priority among the arena tooltips: attacked hides safe box and duels, and safe box hides
        // duels. All three stay hidden while the arena is locked.
        var showBadgeAttacked = save.getBadgeStatus("onlineAttacked");        
        this.tooltip_ArenaAttacked.SetActive(!this.ArenaLocked && showBadgeAttacked);
        if (this.tooltip_ArenaAttacked.activeInHierarchy)
        {
            this.tooltip_SafeBox.SetActive(false);
            this.tooltip_Duels.SetActive(false);
        }
        else if (this.tooltip_SafeBox.activeInHierarchy)
        {
            this.tooltip_Duels.SetActive(false);
        }

        bool showBadgeFreeCube = save.getBadgeStatus("freeCube");
        this.tooltip_FreeCreation.SetActive(showBadgeFreeCube);

    }

    /// <summary>
    /// Tells the tutorial whether a step may run in the menu's current state. Most steps require
    /// that no popup covers the menu. Some also need save-game requirements, specific inbox items,
    /// or the quest or inbox panel to be open. Any step not listed returns false.
    /// </summary>
    public override bool isValid(TutorialManager.MainSteps step)
    {
        switch (step)
        {
            case TutorialManager.MainSteps.QuestTask:

                // The quest task step waits while the nano chip step is running.
                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.MenuNanoChip))
                {
                    return false;
                }

                return QuestManager.AchivementCollectable() && !isPopUpActive();

            case TutorialManager.MainSteps.EvolveMenu:

                // The evolve step needs the required items in the inbox and no popup; the inbox
                // variant instead needs the inbox panel open.
                if (checkInboxBowmanEvolve())
                {
                    return !isPopUpActive();
                }
                return false;

            case TutorialManager.MainSteps.EvolveInbox:

                if (this.InboxManager.gameObject.activeInHierarchy && checkInboxBowmanEvolve()) {
                    return true;
                }
              
                return false;
            case TutorialManager.MainSteps.EvolveMenuToHeroes:
                return App.getSaveGame().hasEvolveTutorialRequirementes();

            case TutorialManager.MainSteps.MenuNanoChip:
                return App.getSaveGame().hasTutorialNanochips() && !isPopUpActive();
            
            case TutorialManager.MainSteps.Inbox:
                if (this.inboxMark.Show && !isPopUpActive())
                {
                    return true;
                }
                return false;
            case TutorialManager.MainSteps.MenuSecondCreation:
                SaveGame save = App.getSaveGame();
                // Passes only with at least one XBasic cube and enough gold for its cost. For
                // example, gold 500 against a cost of 500 passes, and 499 fails.
                if (save.getCubes("XBasic") > 0 && !(save.getGold() < App.getGameConfigData().getCubeCost("XBasic")))
                {
                    return true;
                }
                return false;

            case TutorialManager.MainSteps.QuestItem:

                //reward quest
                if (QuestManager.gameObject.activeInHierarchy && QuestManager.HasCollectable())
                {
                    return true;
                }

                return false;

            case TutorialManager.MainSteps.QuestConfirm:
                return this.QuestManager.gameObject.activeInHierarchy;

            case TutorialManager.MainSteps.MenuMap:
                if (!isPopUpActive())
                {
                    return true;
                }
                return false;

            case TutorialManager.MainSteps.ArenaUnlocked:

                return !isPopUpActive();

            case TutorialManager.MainSteps.MenuFusionSkill:
                return App.getSaveGame().hasFuseSkillTutorialRequirements();

            case TutorialManager.MainSteps.MenuThirdCreation:
                
                if (App.getSaveGame().freeCube("XPremium"))
                {
                    return true;
                }

                return false;
            case TutorialManager.MainSteps.FacebookSync:

                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.MenuNanoChip))
                {
                    return false;
                }

                if (!isPopUpActive())
                {
                    // True when the Facebook SDK is not initialized or the player is not logged
                    // in. In that case the step is completed on the spot and reported valid. A
                    // logged-in player makes the step invalid.
                    if (!FB.IsInitialized || (FB.IsInitialized && !FB.IsLoggedIn)) {
                        TutorialManager tm = App.getTutorialManager();
                        tm.TryCompleteStep(TutorialManager.MainSteps.FacebookSync,true,false);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                    
                }

                return false;

            case TutorialManager.MainSteps.MenuFirstCreation:
                if (App.getSaveGame().freeCube("XBasic"))
                {
                    return true;
                }

                return false;

            case TutorialManager.MainSteps.MenuFusion:

                return App.getSaveGame().hasFuseTutorialRequirements();

            case TutorialManager.MainSteps.MenuBackToBattle:
                return !isPopUpActive();

            case TutorialManager.MainSteps.MenuThirdMission:
                if (!isPopUpActive())
                {
                    return true;
                }

                return false;

            case TutorialManager.MainSteps.InboxItemConfirm:
            case TutorialManager.MainSteps.MenuDownload:

                return !isPopUpActive();
        }

        return false;
    }

    /// <summary>
    /// True only when the inbox holds all four required entries: the dark bowman hero and the three
    /// named crystals.
    /// </summary>
    private bool checkInboxBowmanEvolve()
    {
        var Inbox = App.getInbox();
        if (Inbox.exist("hero", "bowman.dark") && Inbox.exist("crystal", "dark1") && Inbox.exist("crystal", "dark2") && Inbox.exist("crystal", "blue1"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Plays a click, asks the tutorial whether this event is allowed, and shows the unlock
    /// requirement when the alliance is locked. Otherwise it restarts iOpenAlliance by name, so
    /// StopCoroutine ends any earlier run first.
    /// </summary>
    public void allianceClick()
    {
        this.useSplash = true;
        App.PlayUI(AudioCommon.ui_generic_click);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Alliance, null)) {
            return;
        }
        if (this.AllianceLocked) {
            string chapter = App.getGameConfigData().getUnlockText("alliance");
            string msg = App.T("allianceLocked").Replace("{level}", chapter);
            App.ShowModalPanel(App.T("alliance"), msg, ModalPanelManager.Avatar.COLONEL);
            return;
        }
        StopCoroutine("iOpenAlliance");
        StartCoroutine("iOpenAlliance");
    }

    /// <summary>
    /// Queries the player's clan and fades the screen in. It then polls every 0.1 s until the fade
    /// is full and a clan reply has set hasAlliance. A GetClan error stops this coroutine from
    /// OnNetworkResponse. After opening the alliance, it fades back out.
    /// </summary>
    public IEnumerator iOpenAlliance()
    {
        hasAlliance = false;
        ClanManager.queryGetClan();
        this.BeginFade(1);
        this.alpha = 1;
        this.SetFadeSpeed(2f);
        while (alpha < 1f ||  !hasAlliance)
            yield return new WaitForSeconds(0.1f);

        // Opening the alliance counts as an overlay, so background spawns and counter animation
        // pause until its close event.
        this.OnOverlayEvent("open", "alliance");
        AllianceManager.Open(allianceParams);
        allianceParams = null;

        Analytics.Send_Navigation(Analytics.paramScreen.alliance);

        yield return null;

        this.SetFadeSpeed(0);
        this.BeginFade(-1);
    }

    /// <summary>
    /// Shows the daily reward panel behind the blocker, hides the player bar and character dialog,
    /// and marks the daily startup popup as shown.
    /// </summary>
    public void rewardsClick()
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Daily, null)) {
            return;
        }

        MenuManager.s_rewardsShown = true;

        this.playerInfo.SetActive(false);
        this.HideCharacterDialog();
        this.disabled.SetActive(true);
        this.DailyRewardManager.gameObject.SetActive(true);
        this.DailyRewardManager.Show();
        Analytics.Send_Navigation(Analytics.paramScreen.rewards);
    }

    /// <summary>
    /// Same opening sequence as rewardsClick, for the inbox. iProcessOpenParams also calls it.
    /// </summary>
    public void inboxClick()
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Inbox, null)) {
            return;
        }
        this.playerInfo.SetActive(false);
        this.HideCharacterDialog();
        this.disabled.SetActive(true);
        this.InboxManager.gameObject.SetActive(true);
        Analytics.Send_Navigation(Analytics.paramScreen.mail);
    }

    /// <summary>
    /// The tab selects the tutorial event: "daily" maps to Quests, "achievement" maps to
    /// QuestsTask, and any other value sends None. Progress is synced and reordered before the
    /// panel becomes visible.
    /// </summary>
    public void questClick(string tab = "daily")
    {
        App.PlayUI(AudioCommon.ui_appear_panel);

        TutorialManager.Events nextEvent = TutorialManager.Events.None;

        if (tab.CompareTo("daily") == 0)
        {
            nextEvent = TutorialManager.Events.Quests;

        }
        else if (tab.CompareTo("achievement") == 0)
        {
            nextEvent = TutorialManager.Events.QuestsTask;
        }

        if (!App.getTutorialManager().expectedEvent(nextEvent, null))
        {
            return;
        }

        this.playerInfo.SetActive(false);
        this.HideCharacterDialog();
        this.disabled.SetActive(true);

        //Update daily or achivement tab
        this.QuestManager.SyncProgress();
        this.QuestManager.ReorderQuests();
        if (tab.CompareTo("daily") == 0)
        {
            this.QuestManager.DailySelected = true;

        } else if (tab.CompareTo("achievement") == 0)
        {
            this.QuestManager.AchievementSelected = true;
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, "questShortCut");
        }

        this.QuestManager.gameObject.SetActive(true);
        Analytics.Send_Navigation(Analytics.paramScreen.quest);
        
    }

    public void ConfigClick()
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.PlayerConfig, null)) {
            return;
        }

        this.playerInfo.SetActive(false);
        this.HideCharacterDialog();
        this.disabled.SetActive(true);
        this.PlayerConfigManager.gameObject.SetActive(true);
        Analytics.Send_Navigation(Analytics.paramScreen.options);
    }

    public void ChatClick()
    {
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Chat, null)) {
            return;
        }
        ChatCanvas.Open();
    }

    /// <summary>
    /// An empty event name resets the selected tab to 0 and opens the event list. Otherwise that
    /// event's tab is opened.
    /// </summary>
    public void EventsClick(string eventName)
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.EventCanvas, null)) {
            return;
        }
        if (string.IsNullOrEmpty(eventName)) {
            EventCanvas.tabSelectedID = 0;
            EventCanvas.Open(new string[] { "filter:events" });
        } else {
            EventCanvas.Open(new string[] { "tab", eventName, "filter:events" });
        }
    }

    /// <summary>
    /// Opens the current clock offer by its event name. Nothing opens when the save game has none.
    /// </summary>
    public void ClockOfferClick(string eventName)
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.EventCanvas, null)) {
            return;
        }
        int offers;
        ClockOfferInfo info = App.getSaveGame().getClockOffer(out offers);
        if (info != null) {
            EventCanvas.Open(new string[] { "temporalOffer", info.eventName });
        }
    }

    /// <summary>
    /// Closes the named panel and restores the menu. The name can carry a suffix after '-'. For
    /// daily and events, the next startup popup is tried; only if none opens does the menu come
    /// back.
    /// </summary>
    public void ClosePopUp(string name)
    {
        App.PlayUI(AudioCommon.ui_back_click);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back, null)) {
            return;
        }
        string[] list = name.Split('-');

        string subName = list.TryGetValue<string>(0);
        // Navigation analytics are skipped only when the second part is exactly noNavigation. For
        // example, "quest-noNavigation" gives subName quest with no navigation event, while
        // "quest" sends one.
        bool mustNavigate = !(!string.IsNullOrEmpty(list.TryGetValue<string>(1)) && list.TryGetValue<string>(1).CompareTo("noNavigation") == 0);

        bool allowPlayerInfo = true;

        bool checkPendings = false;

        if (subName != null)
        {
            switch (subName)
            {
                case "daily":
                    // While startup popups remain, the player bar is kept hidden, because
                    // TryOpenStartupCanvas below may open the next popup at once.
                    if (MenuManager.HasPendingPopUps()) {
                        allowPlayerInfo = false;
                    }
                    this.DailyRewardManager.Close();
                    checkPendings = true;
                    break;

                case "inbox":
                    this.InboxManager.Close();
                    break;

                case "quest":
                    this.QuestManager.Close();
                    break;

                case "config":
                    // The settings panel's Close result decides whether the menu is restored.
                    allowPlayerInfo = this.PlayerConfigManager.Close();
                    break;

                case "events":
                    EventCanvas.FindAndClose();
                    if (MenuManager.HasPendingPopUps()) {
                        allowPlayerInfo = false;
                    }
                    checkPendings = true;
                    break;
            }
        }

        if (allowPlayerInfo)
        {
            if (this.questInfo) {
                this.questInfo.SyncUI();
            }
            this.playerInfo.SetActive(true);
            this.disabled.SetActive(false);
            this.HeroBubbleCanvas.SetActive(true);
            App.getTutorialManager().showMsg();

            if (mustNavigate) {
                Analytics.Send_Navigation(Analytics.paramScreen.menu);
            }
        }

        // Chains the startup popups. When nothing else opens, the menu is restored the same way as
        // above.
        if (checkPendings) {
            if (!TryOpenStartupCanvas())
            {
                if (this.questInfo)
                {
                    this.questInfo.SyncUI();
                }
                this.playerInfo.SetActive(true);
                this.disabled.SetActive(false);
                this.HeroBubbleCanvas.SetActive(true);
                App.getTutorialManager().showMsg();

                if (mustNavigate)
                {
                    Analytics.Send_Navigation(Analytics.paramScreen.menu);
                }
            }
        }
    }

    /// <summary>
    /// True while any of the four startup popups has not yet been offered this session.
    /// </summary>
    private static bool HasPendingPopUps()
    {
        if (!s_rewardsShown || !s_questShown || !s_eventsShown || !s_offerShown)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the task tooltip to the pressed button's height, keeping its own x and z, then opens
    /// it.
    /// </summary>
    public void crystalsClick(Button bttSource)
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CrystalTask, null)) {
            return;
        }
        if (this.taskToolTip != null)
        {
            Vector3 lastPos = this.taskToolTip.transform.position;
            this.taskToolTip.transform.position = new Vector3(lastPos.x, bttSource.transform.position.y, lastPos.z);
            this.taskToolTip.OpenCosmus();
        }
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "crystal");
    }

    /// <summary>
    /// First stops locked destinations with an explanatory modal. It then picks the tutorial event
    /// for the scene and, when no scene is loading, routes to a panel, a mission or a scene load.
    /// Shop, Market and the battle hub open in place. BattleHUB_ names go to their mission or
    /// scene, with Map and Arena variants setting their back-navigation flags.
    /// </summary>
    public void OnClickButton(string scene)
    {
        UnlockData unlocks = App.getGameConfigData().unlocks;

        if (scene != null)
        {
            switch (scene)
            {
                case "Cosmus":
                case "BattleHUB_Cosmus":
                    if (App.getSaveGame().isLocked(unlocks.cosmus))
                    {
                        App.ShowModalPanel(
                            App.T("cosmus"),
                            App.T("cosmusLocked"),
                            ModalPanelManager.Avatar.COLONEL
                        );
                        return;
                    }
                    break;

                case "Cthulhu":
                case "BattleHUB_Cthulhu":
                    if (App.getSaveGame().isLocked(unlocks.cthulhu))
                    {
                        App.ShowModalPanel(
                            App.T("cthulhuLocked"),
                            App.T("cthulhuLockedInfo"),
                            ModalPanelManager.Avatar.COLONEL
                        );
                        return;
                    }
                    break;

                case "Tower":
                case "BattleHUB_Tower":
                    string unlockeTxt = App.T("towerLocked").Replace("{level}", App.getGameConfigData().getUnlockText("tower"));
                    if (App.getSaveGame().isLocked(unlocks.tower))
                    {
                        App.ShowModalPanel(
                            App.T("mysteriousIsland"),
                            unlockeTxt,
                            ModalPanelManager.Avatar.COLONEL
                        );
                        return;
                    }
                    break;

                case "Arena":
                case "BattleHUB_Arena":
                    if (this.ArenaLocked)
                    {
                        App.ShowModalPanel(
                            App.T("arena"),
                            App.T("arenaLocked").Replace("{chapter}", App.getGameConfigData().getUnlockText("arena")),
                            ModalPanelManager.Avatar.COLONEL
                        );
                        return;
                    }
                    break;

                case "Gym":
                    if (this.GymLocked)
                    {
                        App.ShowModalPanel(
                            App.T("gym"),
                            App.T("gymLocked").Replace("{level}", App.getGameConfigData().getUnlockText("gym")),
                            ModalPanelManager.Avatar.COLONEL
                        );
                        return;
                    }
                    break;

                case "BattleHUB_Atlantis":
                    // The flying island returns silently when locked, with no modal.
                    if (App.getSaveGame().isFlyingIslandLocked()) { return; }
                    break;
            }
        }

        AudioCommon fxType = AudioCommon.ui_generic_click;
        TutorialManager.Events nextEvent = TutorialManager.Events.None;
        
        if (scene != null)
        {
            switch (scene)
            {
                case "BattleHUB":
                    // The plain battle hub only counts as the Map tutorial event while a tutorial
                    // is active. In that case it also loads the Map scene instead of opening the
                    // hub.
                    if (App.getTutorialManager().isActive()) {
                        nextEvent = TutorialManager.Events.Map;
                    }
                    break;

                case "BattleHUB_Map":
                case "Map":
                    nextEvent = TutorialManager.Events.Map;
                    break;

                case "Characters":
                    nextEvent = TutorialManager.Events.Characters;
                    break;

                case "Fuse":
                    nextEvent = TutorialManager.Events.Fuse;
                    break;

                case "Creation":
                    nextEvent = TutorialManager.Events.Creation;
                    break;

                case "Shop":
                    nextEvent = TutorialManager.Events.Shop;
                    break;

                case "Market":
                    nextEvent = TutorialManager.Events.MarketShop;
                    break;

                case "Arena":
                    nextEvent = TutorialManager.Events.Arena;
                    break;

                case "Gym":
                    nextEvent = TutorialManager.Events.Gym;
                    break;
            }
        }

        // Nothing happens while a scene is already loading, so a second press cannot start a
        // second load.
        if (!App.loadingScene) {
            App.PlayUI(fxType);
            if (!App.getTutorialManager().expectedEvent(nextEvent, null)) {
                return;
            }
            if (scene.CompareTo("Shop") == 0) {
                ShopManager.Open(string.Empty, true);
                return;
            }
            if (scene.CompareTo("BattleHUB") == 0) {
                if (App.getTutorialManager().isActive()) {
                    scene = "Map";
                } else {
                    this.battleHub.Open();
                    return;
                }
            }
            if (scene.CompareTo("Market") == 0) {
                ShopManager.Open("market", true);
                return;
            }
            if (scene.CompareTo("Map") == 0) {
                Analytics.Send_Navigation(Analytics.paramScreen.battleMap);
            }
            if (scene.CompareTo("Arena") == 0) {
                ArenaManager.fromScreen = "Menu";
            }
            // Opening the map from the battle hub flags MapManager to return to the hub on back,
            // then loads the Map scene.
            if (scene.CompareTo("BattleHUB_Map") == 0) {
                scene = "Map";
                Analytics.Send_Navigation(Analytics.paramScreen.battleMap);
                MapManager.wasModeOpenFromBattleHUB = false;
                MapManager.openBattleHUB_OnBack = true;
            }
            if (scene.CompareTo("BattleHUB_Cthulhu") == 0) {
                MapManager.OpenMissionFromBattleHUB("cthulhu");
                return;
            }
            if (scene.CompareTo("BattleHUB_Tower") == 0) {
                MapManager.OpenMissionFromBattleHUB("tower");
                return;
            }
            // Strips the 10-character "BattleHUB_" prefix and lower-cases the rest. For example,
            // "BattleHUB_Cosmus" becomes "cosmus".
            if (scene.StartsWith("BattleHUB_Cosmus")) {
                string cosmusType = scene.Substring(10).ToLower();
                MapManager.OpenMissionFromBattleHUB(cosmusType);
                return;
            }
            if (scene.CompareTo("BattleHUB_Arena") == 0)
            {                
                // The arena is told it was entered from the battle hub instead of the menu, so it
                // can return there.
                scene = "Arena";
                ArenaManager.fromScreen = "BattleHUB";
            }
            if (scene.CompareTo("BattleHUB_Atlantis") == 0)
            {
                MapManager.OpenMissionFromBattleHUB("flyingIsland-0");
                return;
            }

            // Reached for any scene not handled above, including names left unchanged by the
            // switches.
            this.LoadSceneAsync(scene);
        }
    }

    /// <summary>
    /// Opens the shop on the given tab once the tutorial allows the Shop event.
    /// </summary>
    public override void OpenShop(string tab)
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop, null)) {
            return;
        }
        ShopManager.Open(tab, true);
    }

    /// <summary>
    /// Dispatches UI action keys. An empty key is ignored. refreshQuestTask with no sender falls
    /// back to the base handler; every other path returns true.
    /// </summary>
    public override bool OnAction(string key, GameObject sender)
    {
        if (string.IsNullOrEmpty(key)) {
            return true;
        }

        if (key.CompareTo("fbSync") == 0) {
            // The login runs as a coroutine because it first opens the settings panel and waits
            // 0.1 s before logging in.
            StartCoroutine(iFacebookLogin());
        } else if (key.CompareTo("closeChat") == 0) {
            this.chatIcon.HideMessage();
            AllianceManager allianceManager = App.getNetworkManager().GetAllianceManager();
            if (allianceManager)
            {
                allianceManager.chat.HideMessage();
            }
        } else if (key.CompareTo("facebookLogout") == 0) {
            this.PlayerConfigManager.OnFacebookChangeStatus(false);
        } else if (key.CompareTo("facebookLogin") == 0) {
            this.PlayerConfigManager.OnFacebookChangeStatus(true);
        } else if (key.CompareTo("googleLogout") == 0) {
            this.PlayerConfigManager.OnGooglePlayChangeStatus(false);
        } else if (key.CompareTo("googleLogin") == 0) {
            this.PlayerConfigManager.OnGooglePlayChangeStatus(true);
        } else if (key.CompareTo("avatarSetup") == 0) {
            Image img = null;
            if (sender) {
                img = sender.GetComponent<Image>();
            }
            if (img != null) {
                this.playerIcon.sprite = img.sprite;
            }
        } else if (key.CompareTo("refreshQuestTask") == 0) {
            if (sender == null) {
                return base.OnAction(key, sender);
            }
            QuestTask qt = sender.GetComponent<QuestTask>();
            if (qt != null) {
                qt.QUID = this.QuestManager.getTaskUID();
            }
        } else if (key.CompareTo("closeQuests") == 0) {
            // Quests close without a navigation analytics event.
            this.ClosePopUp("quest-noNavigation");
        } else if (key.CompareTo("closeEvents") == 0) {
            this.ClosePopUp("events");
        } else if (key.CompareTo("openAlliance") == 0) {
            this.allianceClick();
        }
        return true;
    }


    /// <summary>
    /// When the save game has a clan message and none is already open, it opens the alliance
    /// message and marks all four startup popups as shown, so nothing else stacks over it.
    /// </summary>
    public bool CheckOpenClanMsg()
    {       
        bool msgClan = App.getSaveGame().showClanMsg();
        if (msgClan)
        {
            if (AllianceMsgManager.IsOpen())
            {
                //Do nothing
                return false;
            }

            Debug.Log("CheckOpenClanMsg: TRUE");
            MenuManager.s_rewardsShown = true;
            MenuManager.s_eventsShown = true;
            MenuManager.s_questShown = true;
            MenuManager.s_offerShown = true;
            AllianceMsgManager.Open(new string[] { App.getSaveGame().getClanRequestStatus() });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Opens at most one startup popup and returns true if one was opened. The order is: clan
    /// message, daily reward, configured offer, events, then daily quests. Each popup's flag is set
    /// as soon as it is considered, even when config keeps it closed, so each is offered only once
    /// per session. ClosePopUp calls this again to chain them.
    /// </summary>
    public bool TryOpenStartupCanvas()
    {
        if (!isOverlayTutorialSafe()) {
            return false;
        }

        bool msgClan = this.CheckOpenClanMsg();
        if (msgClan)
            return true;

        SaveGame save = App.getSaveGame();

        bool hasDailyReward = save.getBadgeStatus("dailyReward");
        // The daily reward waits when the menu was opened to show an event.
        if (hasDailyReward && !s_rewardsShown && !openingEvents())
        {
            Debug.Log("OPEN DAILY");
            s_rewardsShown = true;
            this.rewardsClick();
            return true;
        }

        if (!s_offerShown)
        {
            string offerId = App.getPlayerConfig("showStartupOffer");
            s_offerShown = true;
            // An empty id or "0" means no startup offer is configured.
            if (!string.IsNullOrEmpty(offerId) && offerId != "0") {
                EventCanvas.Open(new string[] { "temporalOffer", offerId });
                return true;
            }
        }

        if (!s_eventsShown)
        {
            Debug.Log("OPEN EVENTS");
            s_eventsShown = true;
            string doShowEvents = App.getPlayerConfig("showStartupEvents");
            bool showEvents = false;
            // "2" always shows the event list, and "1" shows it only while an event is active.
            if (doShowEvents == "2") {
                showEvents = true;
            }
            if (doShowEvents == "1" && App.getEvents().IsEventActive()) {
                showEvents = true;
            }
            if (showEvents) {
                EventCanvas.Open(new string[] { "filter:events" });
                return true;
            }
        }

        // The quest popup is skipped while an event canvas exists.
        if (EventCanvas.Find() == null && !s_questShown)
        {
            Debug.Log("OPEN QUEST");
            s_questShown = true;
            string doShowQuests = App.getPlayerConfig("showStartupQuests");
            if (doShowQuests == "1") {
                this.questClick("daily");
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Waits one frame, opens the settings panel, waits 0.1 s, then starts the Facebook login from
    /// that panel.
    /// </summary>
    IEnumerator iFacebookLogin()
    {
        yield return null;
        this.ConfigClick();
        yield return new WaitForSeconds(0.1f);
        this.PlayerConfigManager.FacebookLogin(true);
    }

    /// <summary>
    /// Event names are split on '_' and only the first part, such as "open" or "close", reaches the
    /// base class. On close, the menu refreshes counters, badges and analytics and clears
    /// overlayOpen. On open, it sets overlayOpen and hides the character dialog.
    /// </summary>
    public override void OnOverlayEvent(string eventName, string overlayType = "")
    {
        if (string.IsNullOrEmpty(eventName)) {
            return;
        }

        string[] list = eventName.Split('_');

        string subName1 = list.TryGetValue<string>(0);
        string subName2 = list.TryGetValue<string>(1);

        base.OnOverlayEvent(subName1, string.Empty);

        if (subName1.CompareTo("close") == 0)
        {
            // Closing the contact form only clears its flag; no resync runs.
            if (overlayType.CompareTo("contactUs") == 0) {
                this.contactUsOpen = false;
                return;
            }
            //Update Overlays
            SaveGame save = App.getSaveGame();

            int goldDiff = save.getGold() - this.goldCounter.value;
            int gemDiff = save.getGems() - this.gemCounter.value;
            this.goldCounter.onCoinReceived(App.getNID(), goldDiff);
            this.gemCounter.onCoinReceived(App.getNID(), gemDiff);
            this.energyPanel.SyncData();
            this.SyncUI(null, false);

            if (this.questInfo) {
                this.questInfo.SyncUI();
            }

            // After the shop closes, the navigation event names the panel underneath. With no
            // panel open, the hero bubbles return and the event is menu.
            if (!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0)
            {
                if (this.DailyRewardManager.gameObject.activeInHierarchy) {
                    Analytics.Send_Navigation(Analytics.paramScreen.rewards);
                } else if (this.InboxManager.gameObject.activeInHierarchy) {
                    Analytics.Send_Navigation(Analytics.paramScreen.mail);
                } else if (this.QuestManager.gameObject.activeInHierarchy) {
                    Analytics.Send_Navigation(Analytics.paramScreen.quest);
                } else if (this.PlayerConfigManager.gameObject.activeInHierarchy) {
                    Analytics.Send_Navigation(Analytics.paramScreen.options);
                } else {
                    this.HeroBubbleCanvas.SetActive(true);
                    Analytics.Send_Navigation(Analytics.paramScreen.menu);
                }
            }

            if (!string.IsNullOrEmpty(overlayType))
            {
                if (overlayType.CompareTo("alliance") == 0 || overlayType.CompareTo("chest3D") == 0)
                {
                    this.HeroBubbleCanvas.SetActive(true);
                    Analytics.Send_Navigation(Analytics.paramScreen.menu);
                }
            }


            this.overlayOpen = false;
        }
        else if (subName1.CompareTo("open") == 0)
        {
            this.overlayOpen = true;
            this.HideCharacterDialog();
        }
    }

    /// <summary>
    /// Reacts to server replies by query name, and sometimes by uid. It updates arena tooltips, the
    /// display name, inbox, daily, quest, slot, avatar and clan state, showing a modal with the
    /// localised error on failure. The base handler always runs last. The only early return is a
    /// chest claim that came back without rewards.
    /// </summary>
    public override bool OnNetworkResponse(string query, Core.Network.NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
    {
        if (query == "ArenaManager" && uid == "menuInfo" && !response.HasErrors) {           
            Core.Class.ArenaPlayer.Data arenaData = sReward.arena;
            if (arenaData != null) {
                if (arenaData.info != null
                && arenaData.info.safeInfo != null
                && arenaData.info.safeInfo.fillStatus != 0) {
                    // A fill status of 0 is not cached, so an earlier nonzero value is kept.
                    App.getSaveGame().cacheBadgeFillSafeStatus = arenaData.info.safeInfo.fillStatus;
                }
                if (arenaData.logs != null) {
                    App.getArenaPlayer().SetLog(arenaData.logs);
                }
            }
            bool showBadgeSafe = App.getSaveGame().getBadgeStatus("onlineSAFE");
            this.tooltip_SafeBox.SetActive(!this.ArenaLocked && showBadgeSafe);

            bool showBadgeArena = App.getSaveGame().getBadgeStatus("onlineNPC");
            this.tooltip_Duels.SetActive(!this.ArenaLocked && showBadgeArena);

            var showBadgeAttacked = App.getSaveGame().getBadgeStatus("onlineAttacked");            
            this.tooltip_ArenaAttacked.SetActive(!this.ArenaLocked && showBadgeAttacked);
            if (this.tooltip_ArenaAttacked.activeInHierarchy)
            {
                this.tooltip_SafeBox.SetActive(false);
                this.tooltip_Duels.SetActive(false);
            }
            else if (this.tooltip_SafeBox.activeInHierarchy)
            {
                this.tooltip_Duels.SetActive(false);
            }
        }
        

        if (query == "changeDisplayName") {
            if (response.HasErrors) {
                Debug.LogWarning("Error Changing Name\n" + response.JSONString);
                string error = response.Error;
                if (!string.IsNullOrEmpty(error)) {
                    App.ShowModalPanel(
                        App.T("changeName"),
                        string.Format(App.T(error)),
                        ModalPanelManager.Avatar.COLONELERROR
                    );
                }
            } else {
                this.playerName.text = App.getNetworkManager().displayName;
                this.PlayerConfigManager.SetName();
            }
        }

        //Update inbox to get new reward
        if (query == "checkSignupBonus" && !response.HasErrors) {
            if (this.InboxManager) {
                this.InboxManager.Reset();
            }
            this.inboxMark.Show = App.getInbox().getBadgeStatus();
        }

        //Update inbox to get new reward
        if (query == "fbLike" && !response.HasErrors) {
            if (this.InboxManager) {
                this.InboxManager.Reset();
            }
            this.inboxMark.Show = App.getInbox().getBadgeStatus();
        }

        if (query == "claimDailyReward") {
            if (response.HasErrors) {
                int dayIndex = 0;
                // The uid carries the day index. On failure that day is removed from
                // inProgressRewards so it can be claimed again.
                if (int.TryParse(uid, out dayIndex)) {
                    this.DailyRewardManager.inProgressRewards.Remove(dayIndex);
                }
                Debug.LogWarning("Error Claiming dailyReward\n" + response.JSONString);
                string error = response.Error;
                if (!string.IsNullOrEmpty(error)) {
                    App.ShowModalPanel(
                        App.T("error"),
                        string.Format(App.T(error)),
                        ModalPanelManager.Avatar.COLONELERROR
                    );
                }
            } else {
                this.SyncUI(sReward, true);
                if (sReward.FindKeyAndSub("dailyReward", "consumedBR") != null) {
                    this.beginnerRewards.ShowRedeemInfo();
                }
            }
        }
        else if (query == "claimInbox") {
            if (response.HasErrors) {
                this.InboxManager.inProgressInboxRewards.Remove(uid);
                Debug.LogWarning("Error Claiming Inbox\n" + response.JSONString);
                string error = response.Error;
                if (!string.IsNullOrEmpty(error)) {
                    App.ShowModalPanel(
                        App.T("error"),
                        string.Format(App.T(error)),
                        ModalPanelManager.Avatar.COLONELERROR
                    );
                }
            } else {

                TutorialManager tm = App.getTutorialManager();
                tm.showMsg();

                tm.TryCompleteStep(TutorialManager.MainSteps.InboxItemConfirm,true,true);

                if (!string.IsNullOrEmpty(uid))
                {
                    // ClaimInbox returns a type string split on '-'. A "chest" prefix opens the 3D
                    // chest, with the second part as chest type and the third as slot. For
                    // example, "chest-A-2" gives type A and slot 2, and a missing or invalid slot
                    // becomes 0.
                    string rewardsType = this.InboxManager.ClaimInbox(uid);
                    this.InboxManager.inProgressInboxRewards.Remove(uid);
                    if (!string.IsNullOrEmpty(rewardsType) && rewardsType.Split('-')[0].CompareTo("chest") == 0)
                    {
                        if (sReward == null || sReward.rewards == null)
                        {
                            App.ShowModalPanel(
                                App.T("error"),
                                string.Format(App.T("unknown")),
                                ModalPanelManager.Avatar.COLONELERROR
                            );
                            // A chest claim with no rewards shows an error and returns false
                            // without calling SyncUI or the base handler.
                            return false;
                        }
                        this.InboxManager.Close();
                        this.playerInfo.SetActive(true);
                        this.disabled.SetActive(false);

                        string cType = rewardsType.Split('-').TryGetValue<string>(1);
                        string chestSlot = rewardsType.Split('-').TryGetValue<string>(2);
                        int cSlot = 0;
                        Int32.TryParse(chestSlot, out cSlot);
                        this.ChestPanel.gameObject.SetActive(true);
                        Chest3DManager.Open(this.ChestPanel, sReward.rewards, cSlot, cType, true);
                    }
                    else
                    {                        
                        ToastManager.Show(App.T("inboxCollected"));
                    }
                }

                
                if (tm.TutorialStepInProgress(TutorialManager.MainSteps.EvolveInbox))
                {
                    if (!App.getInbox().getBadgeStatus())
                    {
                        // When the inbox is empty after the claim, the evolve tutorial moves on to
                        // its back-out sub-step.
                        tm.subStep = TutorialManager.SubSteps.InboxBack;
                    }
                    App.getTutorialManager().expectedEvent(TutorialManager.Events.InboxClaimed, null);
                }
                this.SyncUI(sReward, true);
            }
        }
        else if (query == "claimQuest") {
            if (response.HasErrors) {
                Debug.LogWarning("Error Claiming Quest\n" + response.JSONString);
                string error = response.Error;
                if (!string.IsNullOrEmpty(error)) {
                    TutorialManager tm = App.getTutorialManager();
                    if (tm.TutorialStepInProgress(TutorialManager.MainSteps.QuestItem)) {
                        tm.TryCompleteStep(TutorialManager.MainSteps.QuestItem, true, true);
                        tm.hideTutorial();
                    }
                    App.ShowModalPanel(
                        App.T("quest"),
                        string.Format(App.T(error)),
                        ModalPanelManager.Avatar.COLONELERROR
                    );
                }
            } else {
                TutorialManager tm = App.getTutorialManager();
                if (tm.TutorialStepInProgress(TutorialManager.MainSteps.QuestItem)) {
                    tm.hideTutorial();
                    tm.SetStatus(TutorialManager.MainSteps.QuestConfirm);
                }
                this.SyncUI(sReward, true);
            }
            // The quest claim is removed from the in-progress set whether the request succeeded or
            // failed.
            this.QuestManager.inProgressQuestClaim.Remove(uid);
        }
        else if (query == "expandHeroSlots")
        {
            string error = response.Error;
            if (!string.IsNullOrEmpty(error)) {
                App.ShowModalPanel(
                    App.T("expandSlots"),
                    string.Format(App.T(error)),
                    ModalPanelManager.Avatar.COLONELERROR
                );
            } else {
                this.SyncUI(sReward, true);
                if (App.getNetworkManager().isShopActive()) {
                    App.getNetworkManager().GetShop().SyncUI(sReward, true);
                }
                App.ShowModalPanel(
                    App.T("expandSlots"),
                    App.T("expandSlotsConfirm"),
                    ModalPanelManager.Avatar.COLONEL
                );
            }
        }
        else if (query == "setAvatar")
        {
            string error = response.Error;
            if (!string.IsNullOrEmpty(error)) {
                App.ShowModalPanel(
                    App.T("avatarSelection"),
                    string.Format(App.T(error)),
                    ModalPanelManager.Avatar.COLONELERROR
                );
            }
            else {
                string avatarID;
                Dictionary<string, string> playerInfo = Util.JSON_Deserialize<Dictionary<string, string>>(response.Data);
                if (playerInfo.TryGetValue("avatar", out avatarID) && !String.IsNullOrEmpty(avatarID))
                {
                    App.getSaveGame().setPlayerAvatar(avatarID);
                    App.getAvatarCache().QueryAvatarInfo(App.getSaveGame().getPlayerID(), App.getSaveGame().getPlayerAvatar());
                }
            }
        }
        else if(query == "ClanManager")
        {
            
            string error = response.Error;
            if (!string.IsNullOrEmpty(error)) {
                if (uid.CompareTo("ChatLog") == 0)
                {
                    App.ShowModalPanel(
                        App.T("alliance"),
                        App.T(error),
                        ModalPanelManager.Avatar.COLONEL
                    );                    
                }
                else if (!string.IsNullOrEmpty(uid) && uid.CompareTo("GetClan") == 0)
                {
                    // A GetClan error ends the pending iOpenAlliance and fades back out, since
                    // hasAlliance would never be set.
                    StopCoroutine("iOpenAlliance");
                    this.SetFadeSpeed(0);
                    this.BeginFade(-1);
                }
                else if (!string.IsNullOrEmpty(uid) && uid.CompareTo("ChatLog") == 0)
                {
                    App.ShowModalPanel(
                        App.T("alliance"),
                        App.T(error),
                        ModalPanelManager.Avatar.COLONEL
                    );
                }
            }
            else
            {
                // Any successful clan reply releases iOpenAlliance. Clan info is updated for every
                // uid except ExitClan.
                hasAlliance = true;
                if (sReward != null && sReward.clan != null && uid.CompareTo("ExitClan") != 0)
                {
                    ClanManager.UpdateClanInfo(sReward.clan);
                }

                // A team id means the player is in a clan, so the main view opens. Otherwise, or
                // for CleanJoinRequest, the no-clan view opens with the request status.
                if (sReward != null && sReward.clan != null && uid.CompareTo("CleanJoinRequest") != 0 && !string.IsNullOrEmpty(sReward.clan.teamId))
                {
                    allianceParams = new string[] { "main" };
                }
                else if (sReward != null && sReward.clan != null)
                {
                    allianceParams = new string[] { "noClan", App.getSaveGame().getClanRequestStatus() };
                }
                this.allianceMark.Show = ClanManager.HasPendingRequests();
            }
            this.allianceSeasonIsOpen.SetActive(ClanManager.IsSeasonOpen());
        }
        else if(query == "ArenaManager")
        {
            AllianceManager allianceManager = App.getNetworkManager().GetAllianceManager();
            if(allianceManager)
            {
                allianceManager.rankingManager.OnNetworkRewards(sReward);
            }
            
        }
        else if (query == "checkStatus")
        {
            // The status reply refreshes the shop badge and may open the alliance message.
            this.shopMark.Show = App.getSaveGame().getBadgeStatus("shop");
            this.CheckOpenClanMsg();
        }
        else if (query == "buyItemIAP")
        {
            this.OnCommonBuyItemIAP(response,uid,sReward);
        }

        return base.OnNetworkResponse(query, response, uid, sReward);
    }

    /// <summary>
    /// Closes the dialog if one is assigned and hides the hero bubbles. Every panel opener calls
    /// this first.
    /// </summary>
    public void HideCharacterDialog()
    {
        if (this.dialogPanel)
        {
            this.dialogPanel.Close();
        }
        this.HeroBubbleCanvas.SetActive(false);
    }

    /// <summary>
    /// Runs one hero's visit on path navPathID. It waits out its delay, loads and prepares the hero
    /// hidden, spawns it at the first point and walks it point to point. Then it fades the hero out
    /// and frees the path. Once no menu modal is open, it schedules the next UpdateNavPaths in 1.5
    /// s. It stops early if loading fails or a scene starts loading.
    /// </summary>
    IEnumerator iProcessNavPath(int navPathID, float minDelay)
    {
        MenuNavPath myPath = this.navPaths[navPathID];

        SavedHeroInfo info = App.getSaveGame().getSavedHeroInfo(myPath.linkedHeroUID);

        if (minDelay > 0.01f)
        {
            yield return new WaitForSecondsRealtime(minDelay + 0.25f);
        }

        // Loads the hero's asset by key. On failure it logs and stops before anything is created.
        HeroLoader hl = new HeroLoader(info.key);
        yield return StartCoroutine(HeroLoader.iLoadHero(hl, false));
        if (hl.loadedAsset == null)
        {
            Debug.LogWarning("MenuManager - LoadStatus Err:" + hl.error);
            yield break;
        }

        if (App.loadingScene) {
            yield break;
        }
        yield return null;

        NavMeshAgent myAgent = this.heroInstances[navPathID].GetComponent<NavMeshAgent>();
        GameObject myObject = GameObject.Instantiate(hl.loadedAsset) as GameObject;
        myObject.transform.SetParent(this.heroInstances[navPathID], false);
        myObject.GetComponent<Rigidbody>().isKinematic = true;
        // The hero starts hidden and kinematic, with its agent off, while the shadow and graphics
        // are set up over the following frames.
        myObject.SetActive(false);
        myAgent.enabled = false;

        yield return null;

        ActorScript myActor = myObject.GetComponent<ActorScript>();
        myActor.DefaultTintColor = Color.white;
        myActor.shadow = DecalShadow.CreateGameObjectShadow(myActor.gameObject);
        myActor.shadow.isStatic = true;

        yield return null;

        myActor.ApplySustanceGFX(info.key, info.evolve);

        yield return null;


        //DO SPAWN FX
        if (myPath.fxTemplate_spawn)
        {
            GameObject toActiveFX = (GameObject.Instantiate(myPath.fxTemplate_spawn, myPath.fxTemplate_spawn.transform.position, myPath.fxTemplate_spawn.transform.rotation) as GameObject);
            toActiveFX.SetActive(true);
            toActiveFX.transform.SetParent(this.FXInstances);
        }

        // Randomises the spawn wait between 0.5× and 1.25× the path's spawnDelay. For example, a 2
        // s delay gives 1 to 2.5 s.
        yield return new WaitForSeconds(myPath.spawnDelay * UnityEngine.Random.Range(0.5f, 1.25f));

        MenuNavPath.navPoint startPoint = myPath.points[0];
        yield return null;

        // The parent, which carries the NavMeshAgent, is moved to the first point before the hero
        // is shown, so the hero appears there.
        this.heroInstances[navPathID].position = startPoint.transform.position;

        myActor.transform.SetParent(this.heroInstances[navPathID], false);
        myAgent.transform.rotation = startPoint.transform.localRotation;
        myAgent.updateRotation = false;
        myObject.SetActive(true);

        myAgent.enabled = true;
        myActor.PlayAnimationSafe("SpawnMenu");
        yield return null;
        myAgent.enabled = true;

        int i = 1;
        while (i < myPath.points.Count)
        {
            MenuNavPath.navPoint lastPoint = myPath.points[i - 1];
            Transform nextPoint = myPath.points[i].transform;

            // A talk can start only at points marked canTalk, and only once the dialog timeOut is
            // below -1. The chance in percent is -timeOut × 5; for example, timeOut -4 gives 20%.
            if (this.dialogPanel && lastPoint.canTalk && this.dialogPanel.timeOut < -1 && UnityEngine.Random.Range(0, 100) < -this.dialogPanel.timeOut * 5)
            {
                this.dialogPanel.Open(myActor, 5.5f);
            }

            // Pauses at the previous point for 0.75× to 1.5× its stopDelay, then runs toward the
            // next point.
            yield return new WaitForSeconds(lastPoint.stopDelay * UnityEngine.Random.Range(0.75f, 1.5f));
            myActor.PlayAnimationBool("running", true);
            myAgent.acceleration = 80;
            myAgent.SetDestination(nextPoint.position);

            while (true)
            {
                if (App.loadingScene) {
                    yield break;
                }
                //Rotate Hero
                Vector3 lookVector = nextPoint.transform.position;
                lookVector.y = myActor.transform.position.y;

                // Turns the hero on the horizontal plane toward the next point at up to 768
                // degrees per second, independent of the agent, whose own rotation is off.
                myActor.transform.rotation = Quaternion.RotateTowards(
                    myActor.transform.rotation,
                    Quaternion.LookRotation(lookVector - myActor.transform.position),
                    Time.deltaTime * 768
                );

                yield return null;

                Vector3 distVector = nextPoint.transform.position - myActor.transform.position;
                distVector.y = 0;

                bool doBreak = false;

                // Arrival is a horizontal squared distance under 50, about 7.07 units. The walk
                // also ends when the agent has no path and none is pending.
                if (distVector.sqrMagnitude < 50)
                {
                    doBreak = true;
                }

                if (!myAgent.pathPending && !myAgent.hasPath)
                {
                    doBreak = true;
                }

                if (doBreak)
                {
                    myAgent.ResetPath();
                    break;
                }
            }

            // Between legs the agent's acceleration rises from 80 back to 200.
            myAgent.acceleration = 200;
            myActor.PlayAnimationBool("running", false);
            i++;
        }

        if (myPath.fxTemplate_exit)
        {
            GameObject toActiveFX = (GameObject.Instantiate(myPath.fxTemplate_exit, myPath.fxTemplate_exit.transform.position, myPath.fxTemplate_exit.transform.rotation) as GameObject);
            toActiveFX.SetActive(true);
            toActiveFX.transform.SetParent(this.FXInstances);
        }

        yield return new WaitForSeconds(myPath.exitDelay);

        if(myActor.shadow != null)
            myActor.shadow.doDissapear();

        // Before the fade, effect children marked destroyOnDead are hidden.
        var fxList = myActor.GetComponentsInChildren<BattleManager.FXNode>();

        //Deactivate own FXS
        foreach (BattleManager.FXNode fxChild in fxList)
        {
            if (fxChild.config.destroyOnDead)
            {
                fxChild.gameObject.SetActive(false);
            }
        }

        myActor.Tint = Color.gray;
        myActor.SetShaderGroup(1);

        //Tint
        for (int j = 0; j < myActor.rendererList.Count; j++)
        {
            myActor.rendererList[j].material.color = myActor.Tint;
        }

        //Desapear
        float t = 0.1f;
        // Fades from gray to clear, starting at t = 0.1 and adding Time.deltaTime each frame. It
        // takes about 0.9 s and ends with every renderer set fully clear.
        while (t <=1)
        {
            t += 1 * Time.deltaTime;
            Color useTint = Color.LerpUnclamped(myActor.Tint, Color.clear, t);

            for (int j = 0; j < myActor.rendererList.Count; j++)
            {
                myActor.rendererList[j].material.color = useTint;
            }
            yield return null;
        }

        for (int j = 0; j < myActor.rendererList.Count; j++)
        {
            myActor.rendererList[j].material.color = Color.clear;
        }
        myActor.cTint = Color.clear;
        myActor.Tint = Color.clear;

        // The hero object is destroyed after 0.125 s and the path is unlinked, so UpdateNavPaths
        // can give it a new hero.
        GameObject.Destroy(myObject, 0.125f);
        myAgent.enabled = false;

        myPath.linkedHeroUID = String.Empty;

        // Holds the next round while a modal or the daily, inbox or quest panel is up, checking
        // every 0.5 s.
        while (this.isMenuModalActive())
        {
            if (App.loadingScene) {
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
        }

        // Cancels any queued call first, so only one UpdateNavPaths is pending, 1.5 s later.
        this.CancelInvoke("UpdateNavPaths");
        if (App.loadingScene) {
            yield break;
        }
        this.Invoke("UpdateNavPaths", 1.5f);
    }

    /// <summary>
    /// True when an app modal is active or the daily reward, inbox or quest panel is active and
    /// enabled. The settings panel is not included.
    /// </summary>
    public bool isMenuModalActive()
    {
        if (App.isActiveModal()) return true;
        if (this.DailyRewardManager.isActiveAndEnabled) return true;
        if (this.InboxManager.isActiveAndEnabled) return true;
        if (this.QuestManager.isActiveAndEnabled) return true;

        return false;
    }
    // Check for Avatar Update
    public override bool OnAvatarUpdated(string userID, Sprite newSprite)
    {
        // Only the local player's avatar updates the icon and the settings panel. Every call
        // returns true.
        if (userID == App.getSaveGame().getPlayerID())
        {
            this.playerIcon.sprite = newSprite;
            if (this.PlayerConfigManager != null)
            {
                this.PlayerConfigManager.SyncAvatar(newSprite);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the current runner only when it is this menu, and null when there is no network
    /// manager, no runner, or a different scene's runner.
    /// </summary>
    public static MenuManager getSceneInstance()
    {
        var _nm = App.getNetworkManager();
        if (_nm == null) return null;
        var _scene = _nm.GetRunner();
        if (_scene == null) return null;
        if (_scene is MenuManager) return _scene as MenuManager;
        return null;
    }

    /// <summary>
    /// Passes the like action to the network manager. The fbLike reply refreshes the inbox and its
    /// badge in OnNetworkResponse.
    /// </summary>
    public void FBLike()
    {
        App.getNetworkManager().FBLike();
    }

    #endregion
}
