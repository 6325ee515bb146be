/*
 * Loads, reconciles and saves one player's tutorial progress as a Unity component, and maps
 * tutorial message objects to steps. Awake loads the selection and particle prefabs, then calls
 * LoadProgress, which reads tutorialProgress.json, passes it through checkPlayerID and then
 * SyncProgress. SyncProgress merges the step definitions from App.getTutorialDef into the saved
 * progress, then calls syncSaveGameTutorial to complete or reset steps from the save game's
 * recorded tutorial events. All of these methods read and write the shared
 * _tutorialProgress.progress dictionary, and every change is persisted through SaveProgress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using UnityEngine.UI;
using LitJson;

public partial class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// The mission identifiers are the chapter name plus a numeric suffix, history-0-0 to
    /// history-0-2; the other strings are object, button and hero names.
    /// </summary>
    const string secondCreationSustance = "token";
    public const string secondCreationToken = "bowman.dark";
    const string chapterName = "history-0";
    const string missionName = "history-0-0";
    const string missionName2 = "history-0-1";
    const string missionName3 = "history-0-2";
    const string create = "Create";
    const string creationCube = "XBasic";
    const string creationSuperCube = "XPremium";
    const string creationButton = "Creation";
    const string createToken = "CreateToken";
    const string inboxButton = "Inbox";
    const string inboxDialog = "InboxDialog";
    const string inboxScroll = "InboxScroll";
    const string inboxBackButton = "CloseButton";
    const string questButton = "Quest";
    const string questContent = "QuestContent";
    const string questScroll = "ScrollQuest";
    const string questTask = "QuestInfo";
    const string sustancesScroll = "SustancesScroll";
    const string shopButton = "Shop";
    const string heroesButton = "Heroes";
    const string fusionButton = "Fusion";
    const string fusionHero = "thor.blue";
    const string fusionInfo = "FuseInfo";
    const string fusionHeroMaterial = "perro1.red";
    const string fusionOkButton = "Ok";
    const string fusionSkillHero = "bowman.dark";
    const string fusionSkillMaterial = "bowman.blue";
    const string powerUpButton = "Powerup";
    const string skillsButton = "SkillsButton";
    const string skill2Button = "Skill2";
    const string evolveButton = "EvolveButton";
    const string evolveHero = "bowman.dark";
    const string evolveActionButton = "EvolveAction";
    const string heroesContent = "HeroesContent";
    const string collectionButton = "Collection";
    const string redButton = "Red";
    const string cardName = "bowman";
    const string inboxPackWelcome = "WelcomePack";
    const string inboxTutorialPack = "TutorialPack";
    const string inboxItem = "InboxItem";
    const string okButtonCreation = "OkButton";
    const string backButton = "Back";
    const string backButtonMap = "BackButton";
    const string battleButton = "BattleHub";
    const string arenaBattleButton = "Battle";
    const string heroSelectionManager = "HeroSelectionManager";
    const string rewardsButton = "Rewards";
    const string exitButton = "Exit";
    const string victoryMapButton = "Map";
    const string victoryHomeButton = "Home";
    const string defendersButton = "Defenders";
    const string safeButton = "Safe";
    const string collect = "Collect";
    const string mapContent = "MapContent";
    const float sustancesScrollContentPositionY = 375.0f;
    const string friendNPC = "Fnpc1";
    const string okReward = "OkButton";
    const string nanoButton = "RuneButton";
    const string nanochipToEquip = "TopLeft";
    const string nanochipContent = "NanoContent";
    const string nanobots = "Nanobots";
    const string selectedRune = "SelectedRune";
    const string equipRune = "Equip";
    const string upgradeRune = "Upgrade";
    const string upgradeButton = "UpgradeButton";
    const string scrollEnemies = "ScrollEnemies";
    const string johnDoe = "john_doe";
    public const int runePos = 5;
    const string completeRun = "CompleteRun";
    const string towerRewards = "TowerRewards";
    const string seasonPanel = "SeasonPanel";
    const string xbasicCreationBtn = "XBasicSingleCreation";


    public Canvas canvas;
    public List<GameObject> msgs;
    private SelectionArrow globalSelectionArrow = null;
    private GameObject tutorialParticles;
    private GameObject tutorialParticlesMap;
    private GameObject tutorialParticlesCharacters;

    private GameObject _prefab;
    private GameObject _prefabParticles;
    private GameObject _prefabParticlesMap;
    private GameObject _prefabParticlesCharacters;
    /// <summary>
    /// Maps each MainSteps value to the message GameObject whose name parses to it;
    /// InitMsgDictionary builds it from msgs.
    /// </summary>
    private Dictionary<global::TutorialManager.MainSteps, GameObject> msgDictionary;
    private bool active;
    private GameObject arenaOKDisabled;

    private TutorialProgress _tutorialProgress;
    /// <summary>
    /// SaveProgress writes only when this flag is set or a save is forced, and clears it after
    /// writing.
    /// </summary>
    private bool isDirty = false;

    /// <summary>
    /// Both step fields are public and start at None until something assigns them.
    /// </summary>
    public global::TutorialManager.MainSteps tutorialStep = global::TutorialManager.MainSteps.None;
    public global::TutorialManager.SubSteps subStep = global::TutorialManager.SubSteps.None;

    /// <summary>
    /// These are the values stored in StepConfig.status; ResetCurrentProgress assigns NotStarted
    /// and InProgress.
    /// </summary>
    public const int NotStarted = 0;
    public const int InProgress = 1;
    public const int Completed = 2;

    public void Awake()
    {
        _prefab = Resources.Load<GameObject>("Globals/TutorialSelection");
        _prefabParticles = Resources.Load<GameObject>("Globals/TutorialParticles");
        _prefabParticlesMap = Resources.Load<GameObject>("Globals/TutorialParticlesMap");
        _prefabParticlesCharacters = Resources.Load<GameObject>("Globals/TutorialParticlesCharacters");

        // Progress is loaded and synced before the message dictionary is built, so the saved data
        // is ready by the end of Awake.
        LoadProgress();

        InitMsgDictionary();
    }

    Core.Runner runner;

    public void Start()
    {
    }

    /// <summary>
    /// Message names must match a MainSteps member exactly, because Enum.Parse without the
    /// ignoreCase flag is case-sensitive.
    /// </summary>
    private void InitMsgDictionary()
    {
        msgDictionary = new Dictionary<global::TutorialManager.MainSteps, GameObject>();
        foreach (GameObject msg in msgs)
        {
            try
            {
                // Null entries in msgs are skipped. A name that does not parse, or a second object
                // for the same step (Dictionary.Add throws on a duplicate key), is logged and
                // skipped, and the loop goes on.
                if (msg)
                    msgDictionary.Add((global::TutorialManager.MainSteps)Enum.Parse(typeof(global::TutorialManager.MainSteps), msg.name), msg);
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogError("Error al parsear un evento del tutorial: " + msg.name);
            }
        }
    }

    /// <summary>
    /// Always starts from an empty TutorialProgress, so a missing, unreadable or foreign file leads
    /// to a rebuild from the definition in SyncProgress.
    /// </summary>
    public void LoadProgress()
    {
        _tutorialProgress = new TutorialProgress();

        // A null result means no saved file, and the empty progress created above is kept.
        string jsonString = App.LoadPersistentRAW("tutorialProgress.json");

        if (jsonString != null)
        {
            try
            {
                // Malformed JSON falls back to empty progress instead of letting the exception
                // escape Awake.
                _tutorialProgress = Util.JSON_Deserialize<TutorialProgress>(jsonString);
            }
            catch (Exception)
            {
                _tutorialProgress = new TutorialProgress();
            }
        }

        // This must run before SyncProgress, so that the merge and the save-game sync work only on
        // progress that belongs to the current player.
        checkPlayerID();

        SyncProgress();
    }

    public void checkPlayerID()
    {
        string playerID = null;

        Core.Class.SaveGame.SaveGame userSaveGame = Core.App.getSaveGame();
        if (userSaveGame != null)
        {
            playerID = userSaveGame.getPlayerID();
        }
        // Progress with no stored player ID is discarded and replaced with a new, empty
        // TutorialProgress.
        if (_tutorialProgress.playerID == null)
        {
            _tutorialProgress = new TutorialProgress();
        }
        else if (_tutorialProgress.playerID.CompareTo(playerID) != 0)
        {
            // A stored ID that differs from the save game's is also discarded. Because
            // string.CompareTo(null) is non-zero, any stored progress is dropped when there is no
            // save game.
            _tutorialProgress = new TutorialProgress();
        }

    }

    /// <summary>
    /// Pass forceSave to write even when isDirty is false; SyncProgress and ResetProgress always
    /// force the write.
    /// </summary>
    public void SaveProgress(bool forceSave = false)
    {
        if (!isDirty && !forceSave)
            return;

        string jsonString = Util.JSON_Serialize<TutorialProgress>(_tutorialProgress);

        App.SavePersistentRAW("tutorialProgress.json", jsonString);

        if (global::Core.App.verbose)
            UnityEngine.Debug.Log("<b>Saving Local Tutorial Progress...</b>\nKeys: " + _tutorialProgress.progress.Count);

        isDirty = false;
    }

    /// <summary>
    /// Builds copyCfg (steps to add or whose scenes changed) and removeCfg (steps no longer
    /// defined), applies both, then runs the save-game sync. It saves once at the end if anything
    /// changed.
    /// </summary>
    void SyncProgress()
    {
        bool dirty = false;

        //Defines the Step Config to Copy
        Dictionary<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> copyCfg = new Dictionary<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig>();

        //Defines the Steps that needs to be removed because no longer defined
        List<global::TutorialManager.MainSteps> removeCfg = new List<global::TutorialManager.MainSteps>();

        // Empty progress takes the whole definition. Every key is then new, so each entry is added
        // below as a copy.
        if (_tutorialProgress.progress.Count == 0)
        { //Copy app step config into persistent progress
            // Returning here skips the save-game sync and the save, so empty progress stays empty
            // until a definition exists.
            if (App.getTutorialDef() == null)
                return;

            // copyCfg now points at the definition's own dictionary. It is only read below, and
            // its StepConfig objects are copied, not shared.
            copyCfg = App.getTutorialDef().getData();

            dirty = true;
        }
        else
        {// Sync app step config into persistent progress

            // With a non-empty progress and no definition data, nothing is copied or removed, but
            // the save-game sync below still runs.
            if (App.getTutorialDef() != null)
            {
                if (App.getTutorialDef().getData() != null)
                {

                    //Check inner removed keys
                    foreach (global::TutorialManager.MainSteps key in _tutorialProgress.progress.Keys)
                    {
                        if (!App.getTutorialDef().getData().ContainsKey(key))
                        {
                            // Keys are only collected here and removed after the loop, because
                            // removing from a Dictionary while enumerating it throws
                            // InvalidOperationException.
                            removeCfg.Add(key);
                            dirty = true;
                        }
                    }

                    //Check new or updated keys
                    foreach (KeyValuePair<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> cfg in App.getTutorialDef().getData())
                    {
                        global::TutorialManager.Definition.StepConfig progress;

                        if (_tutorialProgress.progress.TryGetValue(cfg.Key, out progress))
                        { //Already defined
                            // valid becomes true when the stored allowedScenes differ from the
                            // definition. For example, definition [Home, Map] against stored
                            // [Home, Arena] differs at position 1, so the step is queued for
                            // copying.
                            bool valid = false;

                            // A different scene count marks a change without comparing the
                            // strings.
                            if (cfg.Value.allowedScenes.Count != progress.allowedScenes.Count)
                            { //Array is not the same => reset
                                valid = true;
                            }
                            else
                            { //Check strings pairs
                                for (int sceneArrayPosition = 0; sceneArrayPosition < cfg.Value.allowedScenes.Count; sceneArrayPosition++)
                                {
                                    // An empty or null stored entry at this position counts as a
                                    // change.
                                    if (string.IsNullOrEmpty(Util.TryGetValue<string>(progress.allowedScenes, sceneArrayPosition)))
                                    { //First string is null => reset
                                        valid = true;
                                    }
                                    else if (progress.allowedScenes[sceneArrayPosition].CompareTo(cfg.Value.allowedScenes[sceneArrayPosition]) != 0)
                                    { //Strings are not the same => reset
                                        valid = true;
                                    }

                                    // The first difference is enough; the remaining positions are
                                    // not compared.
                                    if (valid) break;
                                }
                            }

                            if (valid)
                            { //Detected Change
                                copyCfg.Add(cfg.Key, cfg.Value);
                                dirty = true;
                            }
                        }
                        else
                        {// Add new config key

                            // A step that is in the definition but not in progress is always
                            // queued for adding.
                            copyCfg.Add(cfg.Key, cfg.Value);
                            dirty = true;
                        }
                    }
                }
            }
        }

        //Apply Copy & Remove
        if (copyCfg != null)
        {
            // copyCfg is null only when the definition's getData returned null in the
            // empty-progress branch.
            foreach (KeyValuePair<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> kvp in copyCfg)
            {
                global::TutorialManager.Definition.StepConfig progressStep;
                if (_tutorialProgress.progress.TryGetValue(kvp.Key, out progressStep))
                { //Assing defined value without reference
                    // An existing entry keeps its status; only its allowedScenes is replaced, by
                    // the definition's list object.
                    _tutorialProgress.progress[kvp.Key].allowedScenes = kvp.Value.allowedScenes;
                }
                else
                { //Add new step key from definition
                    // New steps are added as a copy of the definition's StepConfig object, so later
                    // status changes on progress do not write into the definition.
                    _tutorialProgress.progress.Add(kvp.Key, CopyStepConfig(kvp.Value));
                }

            }
        }

        // Steps removed from the definition are dropped after the copy, so a step is never both
        // re-added and removed in the same sync.
        foreach (global::TutorialManager.MainSteps removed in removeCfg)
            _tutorialProgress.progress.Remove(removed);

        // Save-game reconciliation runs on every sync where a definition was available or progress
        // was non-empty, and can mark the result dirty on its own.
        if (syncSaveGameTutorial())
            dirty = true;

        // The forced save writes even though isDirty itself is never set here.
        if (dirty)
            SaveProgress(true);
    }

    /// <summary>
    /// Returns true when any step was completed or reset, so SyncProgress knows to save. Returns
    /// false only when there is no save game or nothing changed.
    /// </summary>
    bool syncSaveGameTutorial()
    {
        bool save = false;

        bool fusionComplete = false;
        bool charactersComplete = false;
        bool itemConfirmComplete = false;
        bool questConfirmComplete = false;
        bool arenaConfirmComplete = false;
        bool defendersConfirmComplete = false;
        bool safeConfirmComplete = false;
        bool artefactsComplete = false;
        bool evolveMenuComplete = false;
        bool evolveMenuToHeroesComplete = false;
        bool evolveConfirmComplete = false;

        // Without a save game there are no events to reconcile against.
        if (App.getSaveGame() == null)
            return false;


        Definition.StepConfig currentStepConfig;

        global::TutorialManager.MainSteps currentTutorialStep = App.getSaveGame().getTutorialStatus().main;

        // Reaching ThirdMissionConfirm fires the tutorial mission event on the quest system and
        // saves quest progress.
        if (currentTutorialStep == global::TutorialManager.MainSteps.ThirdMissionConfirm)
        {
            //Force post mission event to execute special mision code
            App.getQuests().OnEvent("mission", "tutorial", 1, null, true);
            App.getQuests().SaveProgress(false);
        }

        // Each event recorded in the save game sets its matching flag, and the flags drive the
        // reset rules further down.
        foreach (global::TutorialManager.MainSteps step in App.getSaveGame().getTutorialStatus().events)
        {
            if (step == global::TutorialManager.MainSteps.FusionConfirm)
                fusionComplete = true;
            if (step == global::TutorialManager.MainSteps.Characters)
                charactersComplete = true;
            if (step == global::TutorialManager.MainSteps.InboxItemConfirm)
                itemConfirmComplete = true;
            if (step == global::TutorialManager.MainSteps.QuestConfirm)
                questConfirmComplete = true;
            if (step == global::TutorialManager.MainSteps.ArenaNameConfirm)
                arenaConfirmComplete = true;
            if (step == global::TutorialManager.MainSteps.ArenaDefendersConfirm)
                defendersConfirmComplete = true;
            if (step == global::TutorialManager.MainSteps.ArenaSafeConfirm)
                safeConfirmComplete = true;
            if (step == global::TutorialManager.MainSteps.Artefacts)
                artefactsComplete = true;
            if (step == global::TutorialManager.MainSteps.EvolveMenu)
                evolveMenuComplete = true;
            if (step == global::TutorialManager.MainSteps.EvolveMenuToHeroes)
                evolveMenuToHeroesComplete = true;
            if (step == global::TutorialManager.MainSteps.EvolveHeroConfirm)
                evolveConfirmComplete = true;

            // A recorded step that exists in progress is completed, keeping local progress in line
            // with the save game.
            if (_tutorialProgress.progress.TryGetValue(step, out currentStepConfig))
            { //Ensure Miniquest is complete
                CompleteSteps(step);
                save = true;
            }
        }

        // Main step None means a fresh start. ResetProgress rebuilds from the definition or resets
        // every status, so it overwrites any completion made in the loop above.
        if (currentTutorialStep == global::TutorialManager.MainSteps.None)
        { //Is First Step
            ResetProgress();
        }
        else if (_tutorialProgress.progress.TryGetValue(currentTutorialStep, out currentStepConfig))
        { //Sustances
            // BasicHero is completed directly only when no FusionConfirm event exists and mission
            // history 0 2 is absent. If either is present, ThirdMissionConfirm is completed
            // instead.
            if (currentTutorialStep == global::TutorialManager.MainSteps.BasicHero)
            {
                if (!fusionComplete && App.getSaveGame().getMission("history", 0, 2) == null)
                { //Player completa los tutoriales salvándose por entre medias
                    CompleteSteps(currentTutorialStep);
                    save = true;
                }
                else
                {/// LEGACY CODE PROBLEM! ... Hay que forzar que se salte el tutorial de armas en usuarios antiguos
                    CompleteSteps(global::TutorialManager.MainSteps.ThirdMissionConfirm);
                    save = true;
                }
            }
            else
            {
                CompleteSteps(currentTutorialStep);
                save = true;
            }
        }

        // Each of these four steps is reset whenever its own event is missing from the save game,
        // independent of any other step.
        if (!charactersComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.Characters);
            save = true;
        }
        if (!itemConfirmComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.InboxItemConfirm);
            save = true;
        }
        if (!questConfirmComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.QuestConfirm);
            save = true;
        }
        if (!artefactsComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.Artefacts);
            save = true;
        }

        // The evolve steps form a chain: EvolveMenuToHeroes is reset only if neither it nor
        // EvolveHeroConfirm was recorded, and EvolveMenu only if none of the three was.
        if (!evolveConfirmComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.EvolveHeroConfirm);
            save = true;
            if (!evolveMenuToHeroesComplete)
            {
                ResetSteps(global::TutorialManager.MainSteps.EvolveMenuToHeroes);
                save = true;
                if (!evolveMenuComplete)
                {
                    ResetSteps(global::TutorialManager.MainSteps.EvolveMenu);
                    save = true;
                }
            }
        }

        // The arena steps follow the same chain: ArenaSafeConfirm, then ArenaDefendersConfirm,
        // then ArenaNameConfirm, each reset only when every later step is also missing.
        if (!safeConfirmComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.ArenaSafeConfirm);
            save = true;
            if (!defendersConfirmComplete)
            {
                ResetSteps(global::TutorialManager.MainSteps.ArenaDefendersConfirm);
                save = true;
                if (!arenaConfirmComplete)
                {
                    ResetSteps(global::TutorialManager.MainSteps.ArenaNameConfirm);
                    save = true;
                }
            }
        }
        // ArenaNameConfirm is reset whenever its event is missing, even when later arena confirms
        // are recorded. For example, events containing ArenaSafeConfirm but not ArenaNameConfirm
        // still reset ArenaNameConfirm here.
        if (!arenaConfirmComplete)
        {
            ResetSteps(global::TutorialManager.MainSteps.ArenaNameConfirm);
            save = true;
        }

        // With many events missing, save is true on nearly every call, so SyncProgress usually
        // saves.
        return save;
    }

    /// <summary>
    /// Always ends with a forced save, so the reset is persisted even when called from within
    /// SyncProgress.
    /// </summary>
    void ResetProgress()
    {
        // A missing definition object and a definition whose data is null are handled the same
        // way.
        Dictionary<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> currentDefinition = App.getTutorialDef() == null ? null : App.getTutorialDef().getData();

        // With no definition data, the existing entries are kept and only their statuses are
        // reset. Otherwise progress is rebuilt with copies of the definition's objects.
        if (currentDefinition == null)
        {
            ResetCurrentProgress();
        }
        else
        {
            _tutorialProgress.progress.Clear();

            foreach (KeyValuePair<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> cfg in currentDefinition)
            {
                _tutorialProgress.progress.Add(cfg.Key, CopyStepConfig(cfg.Value));
            }
        }

        SaveProgress(true);
    }

    private static global::TutorialManager.Definition.StepConfig CopyStepConfig(global::TutorialManager.Definition.StepConfig source)
    {
        // allowedScenes is shared, as the merge above shares it; only status is written on progress.
        return new global::TutorialManager.Definition.StepConfig { status = source.status, allowedScenes = source.allowedScenes };
    }

    /// <summary>
    /// Changes statuses in place through cfg.Value, which compiles only because StepConfig is a
    /// reference type. It does not save; its caller does.
    /// </summary>
    void ResetCurrentProgress()
    {
        foreach (KeyValuePair<global::TutorialManager.MainSteps, global::TutorialManager.Definition.StepConfig> cfg in _tutorialProgress.progress)
        {
            switch (cfg.Key)
            {
                // These five entry steps restart as InProgress, and every other step, including
                // any added later, restarts as NotStarted.
                case global::TutorialManager.MainSteps.Welcome:
                case global::TutorialManager.MainSteps.Inbox:
                case global::TutorialManager.MainSteps.QuestItem:
                case global::TutorialManager.MainSteps.CharactersIntro:
                case global::TutorialManager.MainSteps.ArenaName:
                    cfg.Value.status = global::TutorialManager.InProgress;
                    break;
                default:
                    cfg.Value.status = global::TutorialManager.NotStarted;
                    break;
            }
        }
    }
}
