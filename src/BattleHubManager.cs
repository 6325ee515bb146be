/*
 * Controls the battle hub overlay. On start it gives its child canvas the main camera, and on each
 * enable it shows two tooltips based on save-game badge flags. Opening and closing report overlay
 * events to the network runner. Close plays the back sound first and continues only if the
 * tutorial manager accepts a Back event.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class BattleHubManager : MonoBehaviour {
    #region PUBLIC_VARS
    public GameObject tooltip_SafeBox;
    public GameObject tooltip_Attacked;
    #endregion

    #region UNITY_MONOBEHAVIOUR_METHODS
    public void Start() {
        Canvas canvas = GetComponentInChildren<Canvas>();
        // The Unity object test fails when no child canvas exists, leaving the camera unset.
        if (canvas) {
            canvas.worldCamera = Camera.main;
        }
    }

    public void OnEnable() {
        Core.Class.SaveGame.SaveGame sSave = App.getSaveGame();
        // Without a save game the tooltips keep their current visibility.
        if (sSave == null) {
            return;
        }

        this.tooltip_Attacked.SetActive(sSave.getBadgeStatus("onlineAttacked"));    
        this.tooltip_SafeBox.SetActive(sSave.getBadgeStatus("onlineSAFE"));
    }
    #endregion

    #region PUBLIC_METHODS
    internal void Open() {
        this.gameObject.SetActive(true);
        App.getNetworkManager().GetRunner().OnOverlayEvent("open", "battleHUB");
    }

    public void Close() {
        App.PlayUI(AudioCommon.ui_back_click);

        // The back sound has already played, even when the tutorial blocks the close.
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
            return;

        this.gameObject.SetActive(false);
        App.getNetworkManager().GetRunner().OnOverlayEvent("close", "battleHUB");
    }

    public void Reset() {
        PlayerDetailInfo pop = App.getNetworkManager().GetPlayerDetailInfoManager();
        // Only a player detail popup that is currently active in the hierarchy gets closed.
        if (pop != null && pop.gameObject.activeInHierarchy) {
            pop.Close();
        }
    }

    public void OnDestroy() {
        // On destruction the alliance manager reference held by the network manager is cleared.
        App.getNetworkManager().SetAllianceManager(null);

        Runner runner = App.getNetworkManager().GetRunner();
        if (runner != null)
        {
            // The runner is null-checked here before the close event is reported.
            runner.OnOverlayEvent("close", "battlehub");
        }
    }
    #endregion
}
