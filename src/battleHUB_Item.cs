/*
 * Drives one activity cell of the battle hub: depending on mode, it shows a lock overlay, a league
 * badge and a countdown. Setup runs on every enable, resets the lock and timer objects, and
 * applies the mode's state once. It then starts iUpdateTimeStatus, which refreshes the TOWER,
 * COSMUS and ATLANTIS timers every real-time second; the loop has no case for WORLDMAP, MULTIVERSO
 * or CTHULHU. Each Update*TimerStatus method reads a save-game timer and writes the countdown text
 * and picture tint.
 */
using Core;
using static Core.Class.ArenaPlayer;
using Core.Class.SaveGame;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class battleHUB_Item : MonoBehaviour
{
    // For extensibility and reusability of this class, the only thing needed is to add 
    // new elements to this enum and remove, as convenient, its references at <updateTimeStatus>
    public enum Mode
    {
        WORLDMAP,
        MULTIVERSO,
        COSMUS,
        CTHULHU,
        TOWER,
        ATLANTIS
    }

    public Mode mode;

    // this is the badge on which the rank emblem will be set *if* there is an emblem to be setted.
    public Image badge;

    [Header("LOCK")]
    public GameObject lockInfo;

    public Image pic;

    [Header("TIMER")]
    public GameObject timerRoot;

    public Text timerLabel;

    [Header("LABEL")]
    public Text headerLabel;

    private Color32 enabledColor;
    private Color32 disabledColor;
    private Color32 lockColor;

    private void OnEnable()
    {
        Setup();
    }

    private void Setup()
    {
        this.enabledColor = new Color32(255, 255, 255, 255);
        // disabledColor is a dark tint at alpha 21 of 255, about 8% opacity; lockColor has alpha
        // 0, which makes a locked picture fully transparent.
        this.disabledColor = new Color32(85, 69, 69, 21);
        this.lockColor = new Color32(61, 61, 61, 0);

        if (this.pic)
        {
            this.pic.color = this.enabledColor;
        }

        // Starts as true; each mode that uses it overwrites it from the save game first.
        bool isLocked = true;

        /* 
        ===
        Resets everything to avoid duplicate Here (not on Start) as it may be reactivation of the cell
        ===
        */
        if (this.lockInfo)
        {
            this.lockInfo.SetActive(false);
        }

        if (this.timerRoot)
        {
            this.timerRoot.SetActive(false);
        }


        /* 
        ===
        Setup stuff
        ===
        */
        switch (this.mode)
        {
            case Mode.MULTIVERSO:

                // MULTIVERSO
                bool isArenaLocked = Core.App.getSaveGame().isArenaLocked();

                // A locked arena hides badge and timer and returns before the refresh loop starts.
                if (isArenaLocked)
                {
                    if (this.lockInfo)
                    {
                        // The locked tint is applied only when a lock overlay exists.
                        this.lockInfo.SetActive(true);
                        if (this.pic)
                        {
                            this.pic.color = lockColor;
                        }
                    }
                    // apply usual rules when we don't have emblems
                    this.badge.enabled = false;
                    this.timerRoot.SetActive(false);
                    return;
                }
                else
                {
                    ArenaPlayerLeagueStatus status = App.getArenaPlayer().getLeagueStatus();
                    int divisionID = App.getArenaPlayer().getSeasonDivisionID();

                    // Missing league status or a negative division ID means there is no season to
                    // show, so badge and timer are hidden.
                    if (status == null || divisionID < 0)
                    {
                        this.badge.enabled = false;
                        this.timerRoot.SetActive(false);
                        return;
                    }

                    // The badge sprite is chosen from the season division ID.
                    badge.sprite = Util.getDivisionBadge(divisionID, true);
                    badge.enabled = badge != null;

                    this.UpdateMultiverseTimerStatus();
                }
                // The timer root is shown at the end of this branch whatever time remains.
                this.timerRoot.SetActive(true);
                break;

            case Mode.CTHULHU:

                if (this.timerRoot)
                {
                    this.timerRoot.SetActive(false);
                }

                // CTHULHU only shows its lock state; it has no countdown.
                isLocked = Core.App.getSaveGame().isLocked(Core.App.getGameConfigData().unlocks.cthulhu);

                if (isLocked)
                {
                    lockInfo.SetActive(true);

                    if (this.pic)
                    {
                        this.pic.color = lockColor;
                    }
                }
                else
                {
                    lockInfo.SetActive(false);
                }

                break;

            case Mode.TOWER:

                isLocked = Core.App.getSaveGame().isLocked(Core.App.getGameConfigData().unlocks.tower);


                if (isLocked)
                {
                    lockInfo.SetActive(true);

                    if (this.pic)
                    {
                        this.pic.color = lockColor;
                    }
                }
                else
                {
                    lockInfo.SetActive(false);
                    this.UpdateTowerTimerStatus();
                }

                break;

            case Mode.COSMUS:

                isLocked = Core.App.getSaveGame().isLocked(Core.App.getGameConfigData().unlocks.cosmus);

                if (isLocked)
                {
                    lockInfo.SetActive(true);

                    if (this.pic)
                    {
                        this.pic.color = lockColor;
                    }
                }
                else
                {
                    lockInfo.SetActive(false);
                    this.UpdateCosmusTimerStatus();
                }

                break;

            case Mode.ATLANTIS:

                // ATLANTIS has no lock check here; UpdateAtlantisTimerStatus picks the label and
                // tint from the island's lock state.
                this.UpdateAtlantisTimerStatus();

                break;
        }


        // Every mode that reaches this point starts the loop; deactivating the object stops it,
        // and the next enable starts a new one through Setup.
        StartCoroutine(this.iUpdateTimeStatus());
    }

    private IEnumerator iUpdateTimeStatus()
    {
        bool isLocked = false;

        while (true)
        {
            switch (this.mode)
            {
                case Mode.TOWER:
                    isLocked = Core.App.getSaveGame().isLocked(Core.App.getGameConfigData().unlocks.tower);

                    if (isLocked == false)
                    {
                        this.UpdateTowerTimerStatus();
                    }

                    break;

                case Mode.COSMUS:

                    isLocked = Core.App.getSaveGame().isLocked(Core.App.getGameConfigData().unlocks.cosmus);

                    if (isLocked == false)
                    {
                        this.UpdateCosmusTimerStatus();
                    }
                    break;

                case Mode.ATLANTIS:
                    this.UpdateAtlantisTimerStatus();
                    break;
            }

            // Waits in real time, so a zero timeScale does not freeze the countdown.
            yield return new WaitForSecondsRealtime(1f);

        }
    }

    public void UpdateTowerTimerStatus()
    {
        // While the tower timer has time left, the picture is dimmed and the opensIn text is
        // shown; at under one second the timer hides and the picture returns to full colour.
        int timeOut = Core.App.getSaveGame().getTimer("tower", false);

        // get difference
        string diff = string.Empty;
        long secs = Core.App.getTime().SecondsTo(timeOut, ref diff, true);

        if (secs < 1)
        {
            if (this.timerRoot)
            {
                this.timerRoot.SetActive(false);
            }

            this.pic.color = enabledColor;
        }
        else
        {            
            this.pic.color = this.disabledColor;

            // Only the last eight characters of diff are kept; an 11-character string, for
            // example, loses its first three.
            if (diff.Length >= 8)
            {
                diff = diff.Substring(diff.Length - 8);
            }

            this.timerLabel.text = string.Format("<color=#99ffaa>{0}</color> <color=yellow>{1}</color>", App.T("opensIn"), diff);

            if (this.timerRoot.activeInHierarchy == false)
            {
                this.timerRoot.SetActive(true);
            }
        }
    }

    public void UpdateCosmusTimerStatus()
    {
        // Uses the first open cosmus slot; with none open, the cell is left unchanged.
        string cosmusKey = this.FindOpenCosmusKey();

        if (cosmusKey == null)
        {
            return;
        }
        
        // The header names the open slot only when fewer than two are open; with more, the header
        // keeps its existing text.
        if (Core.App.getSaveGame().CountCosmusOpen() < 2)
        {
            this.headerLabel.text = Core.App.T(cosmusKey);
        }

        int timeOut = Core.App.getSaveGame().getTimer(cosmusKey, false);

        // get difference
        string diff = string.Empty;
        long secs = Core.App.getTime().SecondsTo(timeOut, ref diff, true);

        // Only a running timer updates the label; once it reaches zero, the previous text and
        // timer visibility are left as they were.
        if (secs > 0)
        {
            if (diff.Length >= 8)
            {
                diff = diff.Substring(diff.Length - 8);
            }

            this.timerLabel.text = string.Format("{0} <color=yellow>{1}</color>", Core.App.T("closesIn"), diff);

            if (this.timerRoot.activeInHierarchy == false)
            {
                this.timerRoot.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Checks slots cosmus-0 to cosmus-4 in order and returns the key of the first whose timer is
    /// above 1, or null when none is.
    /// </summary>
    public string FindOpenCosmusKey()
    {
        SaveGame sg = App.getSaveGame();
        for (int i = 0; i < 5; ++i)
        {
            int countdown = sg.getTimer("cosmus-" + i, false);

            if(countdown > 1)
            {
                return ("cosmus-" + i);
            }
        }

        return null;
    }

    public void UpdateAtlantisTimerStatus()
    {
        // One flying timer serves both states: while the island is locked, the opensIn text is
        // shown and the picture is dimmed; otherwise the closesIn text is shown at full colour.
        int timeOut = Core.App.getSaveGame().getFlyingTimer();

        // get difference
        string diff = string.Empty;
        long secs = Core.App.getTime().SecondsTo(timeOut, ref diff, true);

        if (secs > 0)
        {
            if (diff.Length >= 8)
            {
              
                diff = diff.Substring(diff.Length - 8);
            }

            if(App.getSaveGame().isFlyingIslandLocked()){
                this.timerLabel.text = string.Format("<color=#99ffaa>{0}</color> <color=yellow>{1}</color>", App.T("opensIn"), diff);
                this.pic.color = this.disabledColor;
            }else{
                this.timerLabel.text = string.Format("{0} <color=yellow>{1}</color>", App.T("closesIn"), diff);
                this.pic.color = this.enabledColor;
            }

            if (this.timerRoot.activeInHierarchy == false)
            {
                this.timerRoot.SetActive(true);
            }
        }

    }

    public void UpdateMultiverseTimerStatus()
    {
        ArenaPlayerLeagueStatus status = App.getArenaPlayer().getLeagueStatus();
        int divisionID = App.getArenaPlayer().getSeasonDivisionID();

        // Without league data, the label keeps its current text.
        if (status == null || divisionID < 0)
        {
            return;
        }

        // get difference
        string diff = string.Empty;

        // seasonID is saved in server time 
        long seasonEndsTime = status.seasonID + (long)(status.seasonDays * 24d * 60d * 60d);

        // The season end is seasonID plus seasonDays in seconds, so 7 days adds 604,800; the cast
        // drops any fraction of a second.
        long secs = Core.App.getTime().SecondsTo(seasonEndsTime, ref diff, true);

        if (secs > 0)
        {
            if (diff.Length >= 8)
            {
                diff = diff.Substring(diff.Length - 8);
            }

            this.timerLabel.text = string.Format("{0} <color=yellow>{1}</color>", App.T("closesIn"), diff);
            this.pic.color = this.enabledColor;

            if (this.timerRoot.activeInHierarchy == false)
            {
                this.timerRoot.SetActive(true);
            }
        }

    }
}
