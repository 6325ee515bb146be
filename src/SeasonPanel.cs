/*
 * Shows the player's arena league season: division score, games left, chest unlocks, season timer,
 * threshold marks on a progress bar, and a start, progress, win or end view. UpdateLeague loads
 * the league status into the static status field when none is held, hides the panel when there is
 * no season, then runs SyncUI once and starts a loop that repeats it every 15 seconds. SyncUI
 * compares status with the static oldStatus snapshot to refresh the badge and open rank-change
 * popups, and sets sliderBarCurrent. Update then eases the slider toward that target every frame,
 * while SyncColours tints the bar by the demotion and promotion thresholds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Core;
using static Core.Class.ArenaPlayer;

public class SeasonPanel : MonoBehaviour
{

    public Text Header;
    public Text TimeOut;

    public Text GamesRemaining;
    public Text RankScore;

    public Image RankBadge;
    public Text seasonAcumPrizes;

    [Header("Marks")]
    public GameObject DemotionMark;
    public GameObject PromotionMark;
    public GameObject WinMark;

    [Header("Points")]
    public Text DemotionPts;
    public Text PromotionPts;
    public Text WinPts;

    [Header("Slider Bar")]
    public Slider SliderBar;
    public UnityEngine.UI.Extensions.GradientText Gradient;
    public Image ReflexImage;

    public Color32 ReflexGreen;
    public List<Color32> GradientGreenColours;

    public Color32 ReflexRed;
    public List<Color32> GradientRedColours;

    public Color32 ReflexOrange;
    public List<Color32> GradientOrangeColours;

    [Header("RankUp Mark")]
    public RankPopup rankPopup;

    [Header("Progress")]
    public GameObject statusProgressGO;
    public GameObject statusWinGO;
    public GameObject statusEndGO;
    public GameObject statusStartGO;

    [Header("Chests")]
    public Image icoChest1;
    public Image icoChest2;
    public Image icoChest3;
    public Image icoChest4;

    [Header("RunTime")]
    public static ArenaPlayerLeagueStatus status;
    /// <summary>
    /// Snapshot stored by SyncUI after a detected change; Awake does not clear it, so it carries
    /// over to later panel instances and decides when rank-change popups appear.
    /// </summary>
    public static ArenaPlayerLeagueStatus oldStatus;
    public LeagueDefinition leagueDef;
    /// <summary>
    /// Target fill fraction written by SyncUI; Update moves SliderBar.value toward it a step at a
    /// time.
    /// </summary>
    public float sliderBarCurrent = 0f;

    [Serializable]
    public class LeagueDivision
    {
        public String key;
        public int demote;
        public int promote;
        public int win;
        public int games;
        //extra prizes
        public int gemsPromote;
        public int gemsTitle;

        /// <summary>
        /// Defaults give 40 games, a win at 38 and no demotion or promotion threshold, so SyncUI
        /// would hide those two marks for such a division.
        /// </summary>
        public LeagueDivision()
        {
            key = "0";
            demote = 0;
            promote = 0;
            games = 40;
            win = 38;
            gemsTitle = 0;
            gemsPromote = 0;
        }

    }


    [Serializable]
    public class LeagueDefinition
    {

        public UI_Text name;

        public List<LeagueDivision> divisions;

    }

    public void Awake()
    {
        status = null;
        sliderBarCurrent = 0f;
    }


    public void Start()
    {
        // The bar starts empty and fills toward sliderBarCurrent through Update.
        SliderBar.value = 0;
    }

    public void UpdateLeague()
    {
        LeagueDefinition leagueDef = App.getGameConfig().getData().leagueDefinition;
        StopCoroutine("iSyncUI");
        // Status is loaded from the arena player only when none is held or it carries season 0; a
        // status that is already loaded is not reloaded by later calls.
        if (status == null || status.seasonID == 0)
        {
            status = new ArenaPlayerLeagueStatus(App.getArenaPlayer().data.leagueStatus);
            if (status != null && status.seasonID != 0)
            {
                SyncSeasonBadge();
            }
        }

        //Pintamos los botones si estamos activos
        if (status == null || status.seasonID == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        // One immediate refresh, then the coroutine repeats it every 15 seconds.
        SyncUI();
        StartCoroutine(iSyncUI());
    }


    IEnumerator iSyncUI()
    {
        while (true)
        {
            // Realtime wait, so the refresh keeps its pace even when Time.timeScale is changed or
            // set to zero.
            yield return new WaitForSecondsRealtime(15);
            SyncUI();
        }
    }

    /// <summary>
    /// Returns the division for divisionID, or the last division in the list when the lookup yields
    /// null. The divisions list must hold at least one entry, since an empty list would make the
    /// index -1 and the indexer would throw.
    /// </summary>
    public LeagueDivision GetSafeDivision(int divisionID)
    {
        LeagueDefinition leagueDef = App.getGameConfig().getData().leagueDefinition;
        LeagueDivision division = Util.TryGetValue<LeagueDivision>(leagueDef.divisions, divisionID);

        if (division == null)
        {
            //Maxima division.
            divisionID = leagueDef.divisions.Count - 1;
            division = leagueDef.divisions[divisionID];
        }
        return division;
    }

    // Resets every chest to its respective level
    public void SyncUI_ChestIcons()
    {
        // return if status hasn't been initialized
        if (status == null || status.seasonID == 0)
            return;

        // return if status has no data
        if (status.seasonBadges == null)
            return;

        // Expects at least four badge entries; a shorter list throws while the colours are picked,
        // before any chest is painted, and the error is only logged as a warning.
        try
        {
            // colours
            Color32 lockedColour = new Color32(124, 124, 124, 171);
            Color32 unlockedColour = (Color32)Color.white;

            // get the desired colours
            Color32 colour0 = status.seasonBadges[0] <= 0 ? lockedColour : unlockedColour;
            Color32 colour1 = status.seasonBadges[1] <= 0 ? lockedColour : unlockedColour;
            Color32 colour2 = status.seasonBadges[2] <= 0 ? lockedColour : unlockedColour;
            Color32 colour3 = status.seasonBadges[3] <= 0 ? lockedColour : unlockedColour;

            // paint the chests
            icoChest1.color = colour0;
            icoChest2.color = colour1;
            icoChest3.color = colour2;
            icoChest4.color = colour3;
        }
        catch (Exception error)
        {
            Debug.LogWarning("ERROR SYNC CHEST ICONS:" + error.ToString());
        }
    }

    /// <summary>
    /// Refreshes every text, mark and state view from status; any exception is swallowed, so a
    /// failing step leaves the later parts of the panel as they were.
    /// </summary>
    public void SyncUI()
    {
        try
        {
            if (status == null || status.seasonID == 0)
            {
                return;
            }

            LeagueDefinition leagueDef = App.getGameConfig().getData().leagueDefinition;

            LeagueDivision currentdivision = GetSafeDivision(status.divisionID);
            if (currentdivision == null)
            {
                //No tiene sentido que les muestre un error si no muestra nada
                return;
            }

            Header.text = App.getNetworkManager().getDisplayName();

            RankScore.text = status.divisionScore.ToString();
            // For example 40 games with 12 played shows 28; a negative result shows an empty text
            // instead.
            int remaining = currentdivision.games - status.divisionMatchesPlayed;
            GamesRemaining.text = remaining < 0 ? string.Empty : remaining.ToString();

            SyncUI_ChestIcons();

            // paint current ack. prizes
            seasonAcumPrizes.text = status.acumPrizes.ToString();


            // print the season timeout
            Util.FillTimerCounter_Arena(status, TimeOut, out TimeSpan timeLeft, out TimeSpan timeToStart, "yellow");

            if (PromotionPts)
                PromotionPts.text = currentdivision.promote.ToString();
            if (WinPts)
                WinPts.text = currentdivision.win.ToString();
            if (DemotionPts)
                DemotionPts.text = currentdivision.demote.ToString();

            // Scale reference is the win threshold when positive, else the game count; for the
            // default division this is 38.
            float referencePts = currentdivision.games;
            if (currentdivision.win>0)
            {
                referencePts = currentdivision.win;
            }

            // Local x units per point; with referencePts 38 this is about 8.1, so a promote
            // threshold of 30 places its mark near x 243.
            float ptsInterval = 308 / referencePts;

            DemotionMark.transform.localPosition = new Vector3(currentdivision.demote * ptsInterval, DemotionMark.transform.localPosition.y, 0f);
            PromotionMark.transform.localPosition = new Vector3(currentdivision.promote * ptsInterval, PromotionMark.transform.localPosition.y, 0f);
            WinMark.transform.localPosition = new Vector3(currentdivision.win * ptsInterval, WinMark.transform.localPosition.y, 0f);



            // Fill fraction, e.g. a score of 19 against a reference of 38 gives 0.5; Update
            // approaches it gradually rather than jumping.
            sliderBarCurrent = (status.divisionScore) / referencePts;
            // Demotion and promotion marks show only when their threshold is positive; the win
            // mark always shows.
            DemotionMark.SetActive(currentdivision.demote > 0 ? true : false);
            PromotionMark.SetActive(currentdivision.promote > 0 ? true : false);
            WinMark.SetActive(true);

            if (Gradient && Gradient.gameObject)
            {
                Gradient.gameObject.SetActive(true);
            }

            // Runs only when IsDifferent reports a change against the snapshot, so badge updates
            // and popups fire once per change instead of on every 15-second refresh.
            if (status.IsDifferent(oldStatus))
            {
                // Badge refresh triggers: no earlier snapshot, a division change, a changed badge
                // count, or fewer matches played than before.
                if (oldStatus == null || status.divisionID != oldStatus.divisionID || status.countBadges() != oldStatus.countBadges() || status.divisionMatchesPlayed < oldStatus.divisionMatchesPlayed)
                {
                    SyncSeasonBadge();

                    // Popups need a snapshot from the same season and a lastResult; entry 0 names
                    // the outcome and entry 1 must parse as an int passed on to the popup,
                    // otherwise nothing is shown.
                    if (oldStatus != null && oldStatus.seasonID == status.seasonID && status.lastResult != null)
                    {
                        string lastResultDiv = status.lastResult[0];
                        int powerLimit;
                        if (int.TryParse(status.lastResult[1], out powerLimit))
                        {
                            // "title" opens the popup with true and "promoted" with false; "reset"
                            // reports a failed league and shows a modal.
                            if (lastResultDiv == "title")
                            {
                                rankPopup.Open(true, powerLimit);
                            }
                            else if (lastResultDiv == "promoted")
                            {
                                rankPopup.Open(false, powerLimit);
                            }
                            else if (lastResultDiv == "reset")
                            {
                                Analytics.Send_LeagueFailed(false, status.divisionID);
                                App.ShowModalPanel(Header.text, App.T("seasonReset"), Core.ModalPanelManager.Avatar.COLONEL, String.Empty);
                            }
                            else if (status.divisionID > oldStatus.divisionID)
                            {
                                // With no named outcome, a higher division ID than before is
                                // treated as a demotion.
                                Analytics.Send_LeagueFailed(true, status.divisionID);
                                App.ShowModalPanel(Header.text, App.T("seasonDemoted"), Core.ModalPanelManager.Avatar.COLONEL, String.Empty);
                            }
                        }
                    }
                }

                // Replaced only after a change, so the next comparison runs against this state.
                oldStatus = new ArenaPlayerLeagueStatus(status);
            }

            bool showBadge = false;
            // The first badge entry decides whether the win view replaces the progress view while
            // the season runs.
            if (status.seasonBadges != null && status.seasonBadges.Count > 0 && status.seasonBadges[0] > 0)
            {
                showBadge = true;
            }

            // Time left before the season start means it has not begun yet; a negative time left
            // means it has ended.
            if (timeToStart.TotalSeconds > 0)
            {
                statusProgressGO.SetActive(false);
                statusWinGO.SetActive(false);
                statusEndGO.SetActive(false);
                statusStartGO.SetActive(true);
            }
            else if (timeLeft.TotalSeconds < 0)
            {
                statusProgressGO.SetActive(false);
                statusWinGO.SetActive(false);
                statusEndGO.SetActive(true);
                statusStartGO.SetActive(false);
            }
            else
            {
                statusEndGO.SetActive(false);
                // While the season runs, the progress and win views are exclusive, chosen by
                // showBadge.
                statusProgressGO.SetActive(!showBadge);
                statusWinGO.SetActive(showBadge);
                statusStartGO.SetActive(false);
            }
        }
        catch (Exception)
        {
            //This case is not critical.
        }
    }

    void SyncSeasonBadge()
    {
        RankBadge.sprite = Util.getDivisionBadge(status.divisionID, false);
    }

    /// <summary>
    /// Chooses red, orange or green from the displayed slider value, not the target, so the colour
    /// changes as the bar animates past a threshold.
    /// </summary>
    void SyncColours()
    {
        if (status == null)
        {
            return;
        }

        bool demote = false;
        bool promote = false;

        LeagueDivision currentdivision = GetSafeDivision(status.divisionID);
        if (currentdivision == null)
        {
            return;
        }

        float referencePts = currentdivision.games;
        if (currentdivision.win > 0)
        {
            referencePts = currentdivision.win;
        }

        float demotePorcentPts = currentdivision.demote / referencePts;
        float promotePorcentPts = currentdivision.promote / referencePts;


        // The 0.01 margin shifts both tests: with demote 10 of 38 (about 0.263), a slider at 0.25
        // gives 0.26, which is still below, so the bar turns red.
        if (SliderBar.value + 0.01f < demotePorcentPts && currentdivision.demote > 0)
        {
            //demote
            demote = true;
        }

        if (SliderBar.value + 0.01f > promotePorcentPts && currentdivision.promote > 0)
        {
            //promote
            promote = true;
        }

        // Demotion wins over promotion when both hold; each colour list needs at least two entries
        // for the two gradient vertices.
        if (demote)
        {
            ReflexImage.color = ReflexRed;
            Gradient.vertex1 = GradientRedColours[0];
            Gradient.vertex2 = GradientRedColours[1];
        }
        else if (promote)
        {
            ReflexImage.color = ReflexOrange;
            Gradient.vertex1 = GradientOrangeColours[0];
            Gradient.vertex2 = GradientOrangeColours[1];
        }
        else
        {
            ReflexImage.color = ReflexGreen;
            Gradient.vertex1 = GradientGreenColours[0];
            Gradient.vertex2 = GradientGreenColours[1];
        }
    }

    private void Update()
    {
        SyncColours();
        // Moves a quarter of the remaining distance each frame, so from 0 toward 0.5 the bar reads
        // 0.125, then about 0.219; the frame rate sets the speed.
        SliderBar.value = Mathf.Lerp(SliderBar.value, sliderBarCurrent, 0.25f);
    }



}
