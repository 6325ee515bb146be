/*
 * Declares the tutorial's step, sub-step and event enums and the data classes for stored progress
 * and for the JSON step definition. It also holds helpers that point the tutorial at scene
 * objects. The lateReparent coroutines wait, look an object up by name, move a particles object
 * under it and re-target the shared selection arrow; lateReparent and lateReparentVictoryChest
 * create the particles and arrow on demand. hideTutorial hides the messages and destroys those
 * objects. Definition must be loaded before getData is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BattleManager;
using Core;

public partial class TutorialManager : MonoBehaviour
{

    /// <summary>
    /// These fields are static, so the text is shared by every TutorialManager and outlives any
    /// single instance. Both start empty.
    /// </summary>
    public static string s_defeatTip = string.Empty;
    public static string s_seasonMsg = string.Empty;

    public enum MainSteps
    {
        /// <summary>
        /// Welcome takes the value 0 and later members count up from it. Inserting a member
        /// therefore renumbers everything after it, which matters wherever a step is kept as its
        /// number.
        /// </summary>
        None = -1,     // nothing started yet
        Welcome,
        WelcomeNew,
        WelcomeBack,

        MenuFirstCreation,
        FirstCreation,
        FirstCreationConfirm,

        FirstBattle,

        FreeCards,
        Inbox,
        InboxItem,
        InboxItemConfirm,

        FreeCardsConfirm,

        MenuSecondCreation,
        SecondCreation,
        SecondCreationToken,
        SecondCreationConfirm,

        MenuDownload,
        MenuMap,
        Map,
        Mission,

        RewardsHeroSelection,

        HeroSelection,
        BasicHero,

        MapToFuse,
        MenuFusion,
        FusionIntro,
        FusionMainHero,
        FusionMainHeroInfo,
        FusionMaterial,
        Fusion,
        FusionConfirm,

        MenuBackToBattle,
        MapBackToBattle,
        HeroSelectionBackToBattle,
        BackToBattleConfirm,

        FusionSkillMapToFuse,
        MenuFusionSkill,
        FusionSkillIntro,
        FusionSkillConfirm,

        MenuThirdCreation,
        ThirdCreationIntro,
        ThirdCreationConfirm,

        MenuThirdMission,
        MapThirdMission,
        HeroSelectionThirdMission,
        ThirdMissionConfirm,

        MenuQuest,
        QuestItem,
        QuestConfirm,

        MenuShop,
        Shop,

        MenuCharacters,
        CharactersIntro,
        CharactersSkills1,
        CharactersSkills2,
        CharactersEvolve1,
        CharactersEvolve2,
        Characters,
        CharactersSwitchHero,

        CollectionIntro,
        Collection,
        CollectionFiltered,
        CollectionDetail,

        MenuChapterUnlocked,

        ArenaName,
        ArenaNameConfirm,
        ArenaDefenders,
        ArenaDefendersConfirm,
        ArenaSafe,
        ArenaSafeConfirm,
        ArenaBattle,
        ArenaEnd,

        FriendsUnlocked,

        Artefacts,

        DefeatTip,

        QuestTask,

        EvolveMenu,
        EvolveInbox,
        EvolveMenuToHeroes,
        EvolveCharacters,
        EvolveHeroAction,
        EvolveHeroConfirm,

        NanoChipReward,
        MenuNanoChip,
        NanoChipIntro,
        NanoChipEquipIntro,
        NanoChipEquip,
        NanoChipImprove,
        NanoChipImproveAction,
        NanoChipConfirm,

        TowerComplete,

        ArenaSeasonInfo,

        GymInfo,

        Chapter2Unlocked,
        Chapter3Unlocked,
        Chapter4Unlocked,
        Chapter5Unlocked,
        Chapter6Unlocked,
        Chapter7Unlocked,
        CosmusUnlocked,
        ArenaUnlocked,
        CthulhuUnlocked,
        FacebookSync,
        AlphaEnded,

        Completed

    };

    public enum SubSteps
    {
        None,
        InboxItem,
        SecondCreationConfirm,
        OkSecondCreation,
        ResetSecondCreation,
        TokensBack,
        FirstHeroSelected,
        SecondHeroSelected,
        ThirdHeroSelected,
        FuseBack,
        SafeBack,
        ChapterSelection,
        FuseSkillMainSelected,
        FuseSkillMaterialSelected,
        InboxBack,
        EvolveMainSelected,
        RuneTabSelected,
        RuneSelected
    };

    public enum Events
    {
        None,
        CreationSustance,
        CreationToken,
        CreationXToken,
        CreationXBasic,
        CreationXBasicMultiple,
        CreationXPremium,
        CreationXPremiumMultiple,
        Token,
        Back,
        Help,
        Map,
        Characters,
        CharactersHero,
        CharactersInfo,
        CharactersSkills,
        PressSkill,
        CharactersSkill1,
        CharactersSkill2,
        CharactersSkill3,
        CharactersEvolve,
        CharactersRune,
        ExpandSlots,
        Collection,
        CollectionCard,
        RedSubstance,
        GreenSubstance,
        BlueSubstance,
        DarkSubstance,
        LightSubstance,
        Shop,
        Creation,
        Fuse,
        FuseOk,
        PowerUp,
        TierUp,
        CreationShowOk,
        ResetCreation,
        CosmusRed,
        CosmusGreen,
        CosmusBlue,
        CosmusDark,
        CosmusLight,
        Cthulhu,
        Inbox,
        InboxItem,
        InboxClaimed,
        Quests,
        QuestsTask,
        QuestCollect,
        QuestInProgress,
        DailyQuests,
        MissionQuests,
        AchievementQuests,
        Daily,
        PlayerConfig,
        Chapter,
        MapClickOut,
        MapChangeDifficulty,
        Mission,
        SpecialMission,
        Hero,
        HeroSelected,
        Enemy,
        Friend,
        Battle,
        Friends,
        Rewards,
        CloseNewHero,
        Menu,
        GemsShop,
        CashShop,
        SpecialShop,
        MarketShop,
        Task,
        CrystalTask,
        Defenders,
        SaveDefenders,
        Safe,
        CollectSafe,
        UpgradeSafe,
        ArenaLog,
        BattleOpponent,
        NpcsOpponent,
        RefreshOpponents,
        Ranking,
        ArenaRewards,
        HeroLock,
        CombineCrystal,
        HeroEvolve,
        Arena,
        Artefacts,
        RockRed,
        RockGreen,
        RockBlue,
        RockDark,
        RockLight,
        RockRainbow,
        RockSkill,
        EventCanvas,
        ArtefactMove,
        ArtefactBuy,
        CloseReward,
        CharacterRune,
        FilterRune,
        ChangeHeroRune,
        SelectRune,
        RuneSell,
        RuneEquip,
        RuneUnEquip,
        RuneUpgrade,
        RuneUpgradeAction,
        RuneX10,
        BeginnerReward,
        Gym,
        CompleteTower,
        FreeCube,
        FreeSuperCube,
        PlayFyberAd,
        XPBoost,
        SpecialTokens,
        TokenSell,
        FlyingMission,
        QuickLoot,
        GamePacksShop,
        TowerShop,
        Alliance,
        Chat,
        ChestsRewards,
        CharacterCrystalShop
    };

    /// <summary>
    /// A linear scan over direct children only. It returns the sibling index, or -1 when child is
    /// not directly under parent.
    /// </summary>
    private int childPosition(Transform parent, Transform child)
    {
        for (int i = 0; i < parent.childCount; i++)
            if (child == parent.GetChild(i))
            {
                return i;
            }

        return -1;
    }

    public IEnumerator lateReparentMap(string objectName, SelectionArrow.AxisMovement axis)
    {
        yield return null;

        GameObject mission = GameObject.Find(objectName);
        if (tutorialParticlesMap != null && mission != null) {
            // SetParent with false keeps the particles' local position, so they sit at the same
            // offset relative to the mission object.
            tutorialParticlesMap.transform.SetParent(mission.transform, false);
        }

        globalSelectionArrow.reParent(mission, axis);

        var missionView = GameObject.Find("MissionView");
        if (missionView) {
            // Vertical scrolling of the mission list is switched off, so the list cannot scroll
            // away from the highlighted mission.
            missionView.GetComponent<ScrollRect>().vertical = false;
        }
    }

    public IEnumerator lateReparent(string objectName, SelectionArrow.AxisMovement axis = SelectionArrow.AxisMovement.Vertical, float fixedX = 0, float fixedY = 0)
    {
        // The wait is in real time, so the 0.3 s delay holds even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.3f);

        // GameObject.Find returns only active objects. An inactive or missing target ends the
        // coroutine here and leaves the arrow and particles where they were.
        GameObject o = GameObject.Find(objectName);
        if (o == null)
        {
            yield break;
        }

        // Unity objects compare equal to null once destroyed, so after hideTutorial destroys them
        // these checks create fresh copies.
        if (!tutorialParticles) {
            tutorialParticles = Instantiate(_prefabParticles);
        }

        if (!globalSelectionArrow) {
            globalSelectionArrow = Instantiate(_prefab).GetComponent<SelectionArrow>();
        }

        // The particles are parented with their local values kept. The arrow is then re-targeted
        // to the same object with the given axis and fixed offsets before TopFocusCanvas runs.
        tutorialParticles.transform.SetParent(o.transform, false);
        tutorialParticles.SetActive(true);

        globalSelectionArrow.reParent(o, axis, fixedX, fixedY);
        globalSelectionArrow.TopFocusCanvas();
    }

    public IEnumerator lateReparentVictoryChest(string objectName, SelectionArrow.AxisMovement axis = SelectionArrow.AxisMovement.Vertical, float fixedX = 0, float fixedY = 0) {
        // Works the same as lateReparent, but waits 2 s in real time before looking the object up.
        yield return new WaitForSecondsRealtime(2f);

        GameObject o = GameObject.Find(objectName);
        if (o == null) {
            yield break;
        }

        if (!tutorialParticles) {
            tutorialParticles = Instantiate(_prefabParticles);
        }

        if (!globalSelectionArrow) {
            globalSelectionArrow = Instantiate(_prefab).GetComponent<SelectionArrow>();
        }

        tutorialParticles.transform.SetParent(o.transform, false);
        tutorialParticles.SetActive(true);

        globalSelectionArrow.reParent(o, axis, fixedX, fixedY);
        globalSelectionArrow.TopFocusCanvas();
    }

    public IEnumerator lateReparentCharacters(string objectName, SelectionArrow.AxisMovement axis = SelectionArrow.AxisMovement.Vertical, float fixedX = 0, float fixedY = 0)
    {
        yield return null;

        GameObject o = GameObject.Find(objectName);
        if (o == null)
        {
            yield break;
        }

        // Unlike lateReparent this creates nothing, so tutorialParticlesCharacters and
        // globalSelectionArrow must already exist or these calls throw.
        tutorialParticlesCharacters.transform.SetParent(o.transform, false);
        tutorialParticlesCharacters.SetActive(true);

        globalSelectionArrow.reParent(o, axis, fixedX, fixedY);
        globalSelectionArrow.TopFocusCanvas();
    }

    public IEnumerator lateReparentQuest(TutorialCanvasOrder tco)
    {
        yield return null;

        GameObject Content = GameObject.Find(questContent);
        if (Content == null)
        {
            yield break;
        }

        string targetQuest = string.Empty;

        // Picks the first child, in hierarchy order, that is active and whose quest can be
        // collected. If none qualifies, targetQuest stays empty. Enumerating Content.transform
        // visits direct children only, so nested quest items are not considered.
        foreach (var child in Content.transform)
        {
            QuestItemScript questItem = ((Transform)child).GetComponent<QuestItemScript>();
            if (questItem != null && questItem.gameObject.activeInHierarchy && questItem.Collectable())
            {
                targetQuest = questItem.name;
                break;
            }
        }

        // A new particles object is made here, and lateReparent reuses it because the field is
        // non-null. That call parents it with local values kept, so the anchors and the -100 x
        // offset set below stay in effect.
        tutorialParticles = Instantiate(_prefabParticles);

        RectTransform tutorialPartRect = tutorialParticles.GetComponent<RectTransform>();
        if (tutorialPartRect)
        {
            // Anchoring both corners to (1, 0.5) pins the particles to the right middle of the
            // parent rect.
            tutorialPartRect.anchorMin = new Vector2(1, 0.5f);
            tutorialPartRect.anchorMax = new Vector2(1, 0.5f);
        }
        tutorialParticles.transform.localPosition = new Vector3(-100, 0, 0);
        // Yielding the nested coroutine makes this one finish only after lateReparent has waited
        // its 0.3 s and placed the arrow.
        yield return StartCoroutine(lateReparent(targetQuest, SelectionArrow.AxisMovement.Horizontal, 280));
    }


    public void hideTutorial()
    {
        // Any exception during cleanup is swallowed, so a failure part-way leaves the remaining
        // objects in place without notice.
        try
        {
            if (msgs == null)
            {
                return;
            }

            foreach (var msg in msgs)
            {
                if (msg != null)
                {
                    msg.SetActive(false);
                }
            }

            // Destroy takes effect at the end of the frame. The fields keep their references but
            // then compare equal to null.
            if (globalSelectionArrow != null)
                Destroy(globalSelectionArrow.gameObject);

            if (tutorialParticles != null)
                Destroy(tutorialParticles.gameObject);

            if (tutorialParticlesMap != null)
                Destroy(tutorialParticlesMap.gameObject);

            if (tutorialParticlesCharacters != null)
                Destroy(tutorialParticlesCharacters.gameObject);
        }
        catch (Exception)
        {
        }
    }

    public bool isActive()
    {
        return active;
    }

    /// <summary>
    /// A serializable record of one player's tutorial state: a player ID and a per-step StepConfig
    /// map keyed by MainSteps.
    /// </summary>
    [System.Serializable]
    public class TutorialProgress
    {
        /// <summary>
        /// Values of Definition.StepConfig.status.
        /// </summary>
        public enum Status
        {
            Locked = 0,
            Available = 1,
            Completed = 2
        }

        public string playerID = null;
        public Dictionary<MainSteps, TutorialManager.Definition.StepConfig> progress = null;

        public TutorialProgress()
        {
            if (App.getSaveGame() != null)
            {
                // playerID comes from the current save game when one exists and stays null
                // otherwise; progress always starts empty.
                playerID = App.getSaveGame().getPlayerID();
            }

            //默认值构造
            progress = new Dictionary<TutorialManager.MainSteps, TutorialManager.Definition.StepConfig>();
        }
    }

    /// <summary>
    /// Holds the tutorial step definitions read from JSON, plus a hash of the text they were read
    /// from.
    /// </summary>
    public class Definition
    {
        private Data _data;
        public string md5;

        public Definition()
        {

        }

        public bool Load(string json, string _md5)
        {
            try
            {
                // When deserialising throws, false is returned with _data and md5 left as they
                // were.
                _data = Util.JSON_Deserialize<Data>(json);
            }
            catch (Exception)
            {
                return false;
            }

            // The hash is computed from _md5 and the json text; LoadFromFile passes null as _md5.
            md5 = Util.CalculateHASH(_md5, json);
            return true;
        }

        public bool LoadFromFile(string filename)
        {
            string json = Util.LoadBundledText(filename);
            if (json == null)
            {
                // A missing bundled text yields false without touching the loaded data.
                return false;
            }

            return Load(json, null);
        }

        public Dictionary<MainSteps, StepConfig> getData()
        {
            // Throws NullReferenceException if no Load has succeeded yet, because _data is still
            // null.
            return _data.tutorial;
        }

        [System.Serializable]
        public class Data
        {
            /// <summary>
            /// Maps each step to its configuration and is filled by Util.JSON_Deserialize from the
            /// tutorial JSON.
            /// </summary>
            public Dictionary<MainSteps, StepConfig> tutorial;
        }

        [System.Serializable]
        public class StepConfig
        {
            /// <summary>
            /// Holds a TutorialProgress.Status value as a plain integer: 0, 1 or 2.
            /// </summary>
            public int status;
            public List<string> allowedScenes;
        }
    }
}
