/*
 * Shows a task hint pointing at an open cosmus chapter and, on request, opens the map at that
 * mission.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskToolTip : MonoBehaviour {
    public Text uiText;
    public string missionKey;

    public void OpenCosmus() {
        this.missionKey = null;
        Core.Class.SaveGame.SaveGame saveGame = Core.App.getSaveGame();
        if (uiText == null) { return; }
        string key = "cosmus-0";
        // Takes the first of cosmus-0 to cosmus-4 whose timer exceeds 1. When more than one cosmus
        // chapter is open, the text switches to the multiple-chapters message, but the key stays
        // the first one found.
        for (int i = 0; i < 5; i++) {
            key = "cosmus-" + i;
            int ts = saveGame.getTimer(key);
            if (ts > 1) {
                this.missionKey = key;
                uiText.text = Core.App.T("taskOpenCosmus" + i);
                break;
            }
        }
        if (saveGame.CountCosmusOpen() > 1) {
            uiText.text = Core.App.T("taskOpenCosmusMultiple");
        }
        if (this.missionKey == null) { return; }
        this.gameObject.SetActive(true);
    }

    public void GoToMission() {
        Debug.Log("GOTO " + this.missionKey + "\n");
        MapManager._missionKey = this.missionKey;
        // Keys starting with "history" reset the difficulty to 0 before the Map scene loads.
        if (this.missionKey != null && this.missionKey.StartsWith("history")) {
            Core.App.getSaveGame().setDifficulty(0);
        }
        Analytics.Send_Navigation(Analytics.paramScreen.missionOverview, string.Empty);
        Core.App.getNetworkManager().GetRunner().LoadSceneAsync("Map", false);
    }
}
