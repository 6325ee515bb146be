/*
 * Toggles battle auto-play from a button and keeps its sprite in step with the value. The player's
 * level decides a lock. In battles other than online, tower, event or Atlantis the value is read
 * from and saved to settings, while onClick applies it to the BattleManager on the root
 * LevelCanvas in every battle type.
 */
using Core;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class AutoPlayButton : MonoBehaviour
{
    public bool autoPlay;
    public Sprite activeIcon;
    public Sprite disabledIcon;
    public Tooltip lockToolTip;

    /// <summary>
    /// Set only in Start; while true, onClick shows the lock tooltip instead of toggling.
    /// </summary>
    private bool isLocked = false;

    // Unity Methods

    void Start()
    {
        // With no save game, Start returns before UpdateIcon, so the sprite stays as authored and
        // the button stays unlocked.
        if (App.getSaveGame() == null)
        {
            return;
        }

        var pLvl = App.getSaveGame().getPlayerLevel();
        // Levels 1 and 2 lock the button; level 3 and above leave it free.
        if (pLvl < 3)
        {
            isLocked = true;
        }

        if (!isLocked)
        {
            var lc = transform.root.GetComponent<BattleManager.UI.LevelCanvas>();
            if (lc != null && lc.battleManager != null && !lc.battleManager.isOnline()
                && !lc.battleManager.isTower() && !lc.battleManager.isEvent() && !lc.battleManager.isAtlantis())
            {
                //Recuperamos todo de settings
                autoPlay = App.getSettings().AutoPlay;

                //Forzamos
                lc.battleManager.SetAutoPlay(autoPlay);
            }
        }

        UpdateIcon();
    }

    // Main Methods

    public void UpdateIcon(bool syncState = false)
    {
        // Pass true to reread the saved setting first; otherwise the current field decides the
        // sprite.
        if (syncState)
        {
            autoPlay = App.getSettings().AutoPlay;
        }

        //Refs
        var im = GetComponent<Image>();
        if (im == null)
        {
            return;
        }

        //Actualizamos
        if (autoPlay)
        {
            im.sprite = activeIcon;
        }
        else
        {
            im.sprite = disabledIcon;
        }
    }

    public void onClick()
    {
        App.PlayUI(Core.AudioCommon.sfx_shw_ui_general_click);

        // A locked button only shows the tooltip; the field and the battle state stay unchanged.
        if (isLocked && lockToolTip != null)
        {
            lockToolTip.SetHeaderAndInfo(App.T("lockedFeature"), App.T("lockedFastForward"));
            lockToolTip.gameObject.SetActive(true);
            lockToolTip.closeMode = 1;
            return;
        }


        //toggle
        autoPlay = !autoPlay;
        UpdateIcon();

        var lc = transform.root.GetComponent<BattleManager.UI.LevelCanvas>();
        if (lc == null)
        {
            Debug.LogErrorFormat("AutoPlayButton\nNo ha podido encontrar el componente LevelCanvas en su root.");
            return;
        }

        //Guardamos el valor a settings de android.
        if (!lc.battleManager.isOnline() && !lc.battleManager.isTower() && !lc.battleManager.isEvent() && !lc.battleManager.isAtlantis())
        {
            App.getSettings().AutoPlay = autoPlay;
            App.getSettings().Save();
        }

        //Forzamos
        lc.battleManager.SetAutoPlay(autoPlay);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "autoPlayTo->" + autoPlay.ToString());
    }
}
