/*
 * Builds and manages the mission entries for one chapter on the map. Init clears earlier entries
 * and must run before AddMissions, which resets the scroll position, clones the hidden template
 * once per mission, stores each entry by mission key and wires its mission and quick-loot buttons.
 * A mission click opens hero selection, while quick loot checks stars, keys and energy before
 * opening the quick-loot window.
 */
using Core;
using Core.Class.Chapters;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("[ PeltaVex ]/MapManager/MissionPanel/MissionPanel", 2)]
[DisallowMultipleComponent]
public class MissionPanel : MonoBehaviour
{
    [Header("Runtime (Debug)")]
    public MissionItem[] MissionsUI;

    [Header("Properties")]
    public Text title;
    public Transform instances;
    public HeroSelectionManager heroSelection;
    public GameObject mapGroup;
    public GameObject template;
    public ChapterProgressReward chapterProgress;

    Dictionary<string, MissionItem> mMissionsDictionary;

    public void Init()
    {
        // The template is kept inactive, so each clone starts inactive and is shown by
        // MissionItem.Init.
        template.SetActive(false);
        if (mMissionsDictionary != null)
        {
            foreach (MissionItem mission in mMissionsDictionary.Values)
                Destroy(mission.gameObject);
        }
        mMissionsDictionary = new Dictionary<string, MissionItem>();
    }

    public void AddMissions(int chapterIndex, ChapterMission[] missions)
    {
        resetMissions();
        MissionsUI = new MissionItem[missions.Length];
        for (int i = 0; i < missions.Length; i++)
        {
            GameObject instance = Instantiate(template);
            MissionItem missionItemUI = instance.GetComponent<MissionItem>();
            missionItemUI.transform.SetParent(instances, false);

            // missionItemUI is declared inside the loop, so each lambda captures its own entry;
            // the mission info is read at click time, after Init has stored it.
            missionItemUI.MissionButton.onClick.AddListener(() => onClick(missionItemUI.getMissionInfo().GetKey()));
            missionItemUI.quickLoot.onClick.AddListener(() => onQuickLoot(missionItemUI.getMissionInfo()));
            // SetKeyHistory runs before Init and before GetKey is used as the dictionary key;
            // Dictionary.Add throws if two missions produce the same key.
            missions[i].SetKeyHistory(App.getSaveGame().getDifficulty(), chapterIndex, i);
            missionItemUI.Init(missions[i]);
            MissionsUI[i] = missionItemUI;
            mMissionsDictionary.Add(missions[i].GetKey(), missionItemUI);
        }

        // The chapter progress widget updates only when testAB is present and its missionProgress
        // flag is set.
        if (App.getGameConfigData().testAB != null
            && App.getGameConfigData().testAB.missionProgress)
        {
            chapterProgress.UpdateInfo(chapterIndex, App.getSaveGame().getDifficulty(), -1);
        }
    }

    private void resetMissions()
    {
        RectTransform rectTransform = instances.GetComponent<RectTransform>();
        // Scrolls the list content back to its origin before the old entries are destroyed.
        rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);

        foreach (MissionItem mission in mMissionsDictionary.Values)
            Destroy(mission.gameObject);
        mMissionsDictionary.Clear();
    }

    public MissionItem getMissionItem(string key)
    {
        MissionItem missionItemUI;
        // Returns null when no entry has that key.
        mMissionsDictionary.TryGetValue(key, out missionItemUI);
        return missionItemUI;
    }

    public void onClick(string key)
    {
        MissionItem mission = getMissionItem(key);

        // A locked entry only shows a message; otherwise the tutorial manager must accept the
        // Mission event for this entry before hero selection opens and the map hides.
        if (mission.MissionLock.activeInHierarchy)
        {
            App.ShowModalPanel(App.T("missionLocked"),
               App.T("completePreviousMissions"),
               ModalPanelManager.Avatar.COLONEL);
        }
        else if (App.getTutorialManager().expectedEvent(TutorialManager.Events.Mission, mission.gameObject))
        {
            App.PlayUI(AudioCommon.ui_generic_click);

            heroSelection.gameObject.SetActive(true);
            heroSelection.UpdateSelectionManager(title.text,
                mission.getMissionInfo(), false, false);
            mapGroup.SetActive(false);
        }
    }

    public void onQuickLoot(ChapterMission missionInfo)
    {
        // Each gate returns early: the tutorial must allow QuickLoot, saved progress must exist,
        // then 3 stars, a quick key and enough energy are required, the last three showing an
        // error.
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.QuickLoot))
            return;

        Core.Class.SaveGame.SavedMissionInfo smi = missionInfo.GetSavedMissionInfo();
        if (smi == null)
            return;

        if (smi.stars < 3)
        {
            App.ShowModalPanel(App.T("error"), App.T("quickLootRequirement"),
                ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        if (App.getSaveGame().getQuickKeys() < 1)
        {
            App.ShowModalPanel(App.T("error"),
                App.T("rechargeQuickKeys"),
                App.T("ok"), delegate ()
                {
                    ShopManager.Open("quickKey_recharge", true);
                },
                App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR,
                "quickKey");
            return;
        }

        if (App.getSaveGame().getEnergy() < missionInfo.GetEnergy())
        {
            App.ShowModalPanel(App.T("error"),
                App.T("rechargeEnergy"),
                App.T("ok"), delegate ()
                {
                    ShopManager.Open("energy_recharge", true);
                },
                App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR,
                "energy");
            return;
        }

        // The window is created from the CanvasQuickLoot prefab and handed the mission through
        // QuickLootManager.Open.
        GameObject ql = Instantiate(VResources.Load<GameObject>("UI/Windows/QuickLoot/CanvasQuickLoot"));
        ql.name = "Runtime - QuickLoot";
        if (ql)
        {
            QuickLootManager quickLootManager = ql.GetComponent<QuickLootManager>();
            if (quickLootManager)
            {
                quickLootManager.Open(missionInfo);
            }
        }
    }

    public void SyncUI()
    {
        if (mMissionsDictionary != null)
        {
            foreach (MissionItem mi in mMissionsDictionary.Values)
            {
                // Destroyed entries compare equal to null under Unity's equality and are skipped.
                if (mi == null)
                    continue;
                mi.SyncUI();
            }
        }
    }
}
