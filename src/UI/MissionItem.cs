/*
 * Displays one mission entry: its name, energy cost, scenario art, stars, lock and quick-loot
 * button. Init reads the mission's saved info to pick between a locked, greyed entry and an
 * unlocked one with stars, and SyncUI later re-enables quick loot once its conditions hold.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/MapManager/MissionPanel/MissionItem", 2)]
    public class MissionItem : MonoBehaviour
    {
        [Header("Properties")]
        public Button MissionButton;
        public Image MissionBackground;
        public Image MissionScenario;
        public Text MissionText;
        public Text EnergyText;
        public Image EnergyImage;
        public MissionStarManager StarManager;
        public GameObject MissionLock;
        public ButtonEx quickLoot;
        public Image lootMainPanel;
        public GameObject lootDisabled;

        private Core.Class.Chapters.ChapterMission missionInfo;
        private bool lootDisable;

        public bool LootDisable
        {
            get { return lootDisable; }
            set
            {
                // Disabled loot shows the lootDisabled overlay and turns off the main panel image;
                // false reverses both.
                lootDisable = value;
                lootDisabled.gameObject.SetActive(lootDisable);
                lootMainPanel.enabled = !lootDisable;
            }
        }

        public void Init(Core.Class.Chapters.ChapterMission missionInfo)
        {
            this.missionInfo = missionInfo;
            name = missionInfo.GetKey();
            MissionText.text = missionInfo.GetName();
            // Both sprites are loaded by scenario name from the Missions data folder, the
            // background with a Back suffix.
            MissionBackground.sprite = VResources.Load<Sprite>("UI/Windows/Missions/Data/" + missionInfo.scenario + "Back");
            MissionScenario.sprite = VResources.Load<Sprite>("UI/Windows/Missions/Data/" + missionInfo.scenario);
            EnergyText.text = missionInfo.GetEnergy().ToString();

            Core.Class.SaveGame.SavedMissionInfo smi = missionInfo.GetSavedMissionInfo();

            // Alpha 0.35 dims the scenario image of a locked entry; the locked background also
            // gets a grey 0.75 tint.
            Color deselectColor = new Color(1.0f, 1.0f, 1.0f, 0.35f);
            //if there is no savedMission, means the player still not cleared the mission, can not play the map.
            if (smi == null)
            {
                MissionLock.SetActive(true);
                quickLoot.gameObject.SetActive(false);
                Color colorBg1 = new Color(0.75f, 0.75f, 0.75f, 0.35f);

                MissionBackground.color = colorBg1;
                MissionScenario.color = deselectColor;
                MissionText.color = Color.gray;
                EnergyText.color = Color.gray;
                EnergyImage.color = Color.gray;
            }
            else
            {
                // Quick loot is shown only for missions with at least one star after the guided
                // tutorial is complete, and is disabled below 3 stars or without a quick key.
                if (smi.stars > 0)
                {
                    if (App.getSaveGame().getTutorialStatus().IsGuidedTutorialCompleted())
                    {
                        quickLoot.gameObject.SetActive(true);
                        LootDisable = smi.stars < 3 || App.getSaveGame().getQuickKeys() < 1;
                    }
                    else
                        quickLoot.gameObject.SetActive(false);
                }
                else
                    quickLoot.gameObject.SetActive(false);
                // Unlocked entries always show their star bar, even with zero stars.
                StarManager.FillStars(smi.stars);
            }

            // Activates the entry, which starts inactive as a clone of the hidden template.
            gameObject.SetActive(true);
        }

        public int getEnergy() { return missionInfo.GetEnergy(); }

        public string getScene() { return missionInfo.scene; }

        public Core.Class.Chapters.ChapterMission getMissionInfo() { return missionInfo; }

        public void SyncUI()
        {
            Core.Class.SaveGame.SavedMissionInfo smi = missionInfo.GetSavedMissionInfo();
            // Only ever clears LootDisable; it never disables loot or shows a hidden quick-loot
            // button.
            if (smi != null && smi.stars >= 3 && App.getSaveGame().getQuickKeys() > 0)
                LootDisable = false;
        }
    }
}
