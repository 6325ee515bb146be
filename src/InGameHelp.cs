/*
 * Help overlay that pauses play while open. Open sets Time.timeScale to 0, and Close restores 1
 * and then reapplies the player's speed setting.
 */
using UnityEngine;
using Core;
using BattleManager;

public class InGameHelp : MonoBehaviour {

    public GameObject overlayDialog;

    // Use this for initialization
    void Start () {
        if (overlayDialog)
        {
            overlayDialog.SetActive(false);
        }

        Canvas c = GetComponent<Canvas>();
        if (c)
        {
            // Lets this canvas draw by its own sort order rather than its parent's.
            c.overrideSorting = true;
        }
    }

    public void Close()
    {
        if(overlayDialog == null)
        {
            return;
        }
        Time.timeScale = 1;
        App.getSettings().ApplySpeed();
        overlayDialog.SetActive(false);
    }
    
    public void Open()
    {
        if (overlayDialog == null)
        {
            return;
        }

        Time.timeScale = 0;
        overlayDialog.SetActive(true);
    }
}
