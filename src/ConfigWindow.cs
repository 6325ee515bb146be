/*
 * In-battle settings window. Open pauses time by setting timeScale to 0 and loads the music and
 * sound toggles from user settings. Close restores the game speed and saves the settings. The
 * toggle handlers write to settings and call ApplySettings on the active Runner. ExitBattle asks
 * for confirmation in a modal, then closes the window and reports the battle as lost.
 */
using BattleManager;
using Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfigWindow : MonoBehaviour
{
    #region PUBLIC_VARS
    public  SpeedButton nodeSpeedButton;
    public  Slider      soundSlider;
    public  Slider      musicSlider;
    public  Toggle      soundEnabled;
    public  Toggle      musicEnabled;
    #endregion

    #region UNITY_MONOBEHAVIOUR_METHODS
    void Start ()
    {
    }

    public void Update()
    {
        // Escape closes the window only when no modal is active, so dismissing a modal with Escape
        // does not also close it.
        if (Input.GetKeyDown(KeyCode.Escape) && !App.isActiveModal()) 
        {
            this.Close();
        }
    }
    #endregion

    #region PUBLIC_METHODS
    public void Open ()
    {
        // Update keeps running while timeScale is 0, so Escape still works while the game is
        // paused.
        Time.timeScale = 0f;
        this.gameObject.SetActive (true);

        UserSettings userSettings = App.getSettings();
        this.musicEnabled.isOn = userSettings.MusicEnabled;
        this.soundEnabled.isOn = userSettings.SFXEnabled;

        App.PlayUI(AudioCommon.ui_appear_panel);
    }

    private void RestoreSpeed()
    {
        // 1 is the fallback. If a speed button is assigned, its Speed replaces it, so a Speed of 2
        // resumes at double time.
        Time.timeScale = 1;
        if (this.nodeSpeedButton)
        {
            Time.timeScale = (float)this.nodeSpeedButton.Speed;
        }
    }

    public void ShowHelp()
    {
        Debug.Log ("TODO: WebView");
    }

    public void Close()
    {
        // Speed is restored before the window hides, so closing always unpauses.
        this.RestoreSpeed();
        this.gameObject.SetActive (false);

        App.PlayUI(AudioCommon.ui_back_click);
        UserSettings userSettings = App.getSettings();
        // Settings are written once on close rather than on every toggle change.
        userSettings.Save();
    }

    public void OnUpdateSoundEnabled(bool newValue) 
    {
        App.getSettings().SFXEnabled = newValue;
        //NOTE: Must use this call to make changes effective
        Runner.getActiveRunner().ApplySettings();
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
    }

    public void OnUpdateMusicEnabled(bool newValue) 
    {
        App.getSettings().MusicEnabled = newValue;
        //NOTE: Must use this call to make changes effective
        Runner.getActiveRunner().ApplySettings();
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
    }

    public void ExitBattle()
    {
        App.ShowModalPanel(
            App.T("exitBattle"), 
            App.T("sureExitBattle"),
            App.T("yes"), 
            delegate
            {
                // Close runs first, so time is running again and settings are saved before
                // LostBattle takes over.
                this.Close(); 
                BattleManager.BattleManager.getSceneInstance().LostBattle();
            },
            App.T("no"), 
            delegate
            {
                Debug.Log("CANCEL");
                App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
            },
            ModalPanelManager.Avatar.COLONEL,
            string.Empty,
            "cancel"
        );
    }
    #endregion
}
