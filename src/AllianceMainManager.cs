/*
 * Runs the alliance headquarters screen. It shows the alliance chest level and progress, worked
 * out from the clan's points, and a countdown for the current season. Init turns the points into a
 * chest level and slider values. The Started setter swaps the timer label and lock icon, and it
 * moves seasonID forward once a closed season's start time has passed. OnEnable starts
 * iUpdateTimer only when ClanManager.clan and its seasonInfo exist. The coroutine then ticks every
 * second and flips Started whenever the countdown reaches zero.
 */
using System.Collections;
using Core;
using Core.Class;
using UnityEngine;
using UnityEngine.UI;

public class AllianceMainManager : MonoBehaviour
{
    #region Attributes

    public AllianceManager allianceManager;

    public Image chestImg;
    public Text chestMainLevel;
    public Text chestSliderPoints;
    public Slider chestSlider;

    public NotificationMark pendingRequests;

    public GameObject timerGO;
    public Text timerLabel;
    public Text timer;
    /// <summary>
    /// Lock object shown while the season has not started. It is optional, so the Started setter
    /// checks it before use.
    /// </summary>
    public GameObject Candado;

    /// <summary>
    /// Start skips Init when this is already true. Restart clears it to force a full refresh.
    /// </summary>
    public bool _initialized;

    public int ChestLvl
    {
        get { return chestLvl; }
        // Assigning the level also refreshes the level label and the chest sprite. For example,
        // level 3 with a maxChestLevel of 10 shows the translated "level" followed by "3/10".
        set
        {
            chestLvl = value;
            chestMainLevel.text = App.T("level") + " " + chestLvl + "/" + App.getGameConfigData().clan.maxChestLevel;
            chestImg.sprite = Util.getChestSprite("alliance", chestLvl);
        }
    }

    int chestLvl;

    public bool Started
    {
        get { return started; }
        set
        {
            started = value;
            timerLabel.text = started ? App.T("eventTimeOut") : App.T("eventTimeStart");

            if (Candado)
            {
                bool isActive = !started;
                if (Candado.activeSelf != isActive)
                    Candado.SetActive(isActive);
            }

            // Once a closed season's start time is less than a second away or past, seasonID jumps
            // ahead by days plus wait, converted to seconds. For example, 7 days plus 1 wait day
            // adds 8 × 86400 = 691200 seconds.
            if (!Started && App.getTime().SecondsTo(ClanManager.clan.seasonInfo.seasonID) < 1)
            {
                long newSeasonID = ClanManager.clan.seasonInfo.seasonID +
                             (long) ((ClanManager.clan.seasonInfo.days + ClanManager.clan.seasonInfo.wait) * 24 * 3600);
                ClanManager.clan.seasonInfo.seasonID = (int) newSeasonID;
            }
        }
    }

    bool started;

    #endregion

    #region Methods

    public void OnEnable()
    {
        // The pending-request badge is refreshed each time the screen becomes active.
        pendingRequests.Show = ClanManager.HasPendingRequests();
        pendingRequests.ChangeAnchor(new Vector2(0f, 1f));
        // Without a clan or season info, the timer is hidden and the coroutine is not started,
        // because iUpdateTimer reads seasonInfo on every tick.
        if (ClanManager.clan == null || ClanManager.clan.seasonInfo == null)
        {
            timerGO.SetActive(false);
            return;
        }

        Started = ClanManager.IsSeasonOpen();

        // Unity stops a GameObject's coroutines when it is deactivated, so each OnEnable starts a
        // fresh timer loop.
        StartCoroutine(iUpdateTimer());
    }

    // Use this for initialization
    public void Start()
    {
        if (!_initialized)
            Init();
    }

    public void Restart()
    {
        _initialized = false;
        gameObject.SetActive(true);
        Init();
    }

    public void Init()
    {
        allianceManager.SyncTitle("main");
        if (ClanManager.clan != null && ClanManager.clan.extraData != null)
        {
            GameConfig.ClanData clanConfig = App.getGameConfigData().clan;
            int actualPoints = ClanManager.clan.extraData.points;
            int maxPoints = clanConfig.basePoints;

            int actualLevel = 1;

            // Each level up uses up that level's threshold. For example, with 250 points,
            // basePoints 100 and getMaxPoints(2) 200, the loop reaches level 2 with 150 points
            // left, and the slider shows 150/200. On reaching maxChestLevel, no points are
            // subtracted.
            while (actualPoints >= maxPoints && actualLevel < clanConfig.maxChestLevel)
            {
                actualLevel++;

                if (actualLevel < clanConfig.maxChestLevel)
                {
                    actualPoints -= maxPoints;
                    maxPoints = App.getGameConfigData().clan.getMaxPoints(actualLevel);
                }
            }

            // At the top level the leftover points can exceed the threshold. Clamping them keeps
            // the slider full rather than past its maximum.
            if (actualPoints > maxPoints)
            {
                actualPoints = maxPoints;
            }

            ChestLvl = actualLevel;
            chestSliderPoints.text = actualPoints.ToString() + "/" + maxPoints.ToString();
            chestSlider.maxValue = maxPoints;
            chestSlider.value = actualPoints;

            pendingRequests.Show = ClanManager.HasPendingRequests();
            pendingRequests.ChangeAnchor(new Vector2(0f, 1f));
        }

        _initialized = true;
    }

    public IEnumerator iUpdateTimer()
    {
        // SecondsTo writes the formatted countdown into tmp through the ref parameter.
        string tmp = string.Empty;
        while (true)
        {
            // seasonID is treated as the season's start time. While the season runs, the target
            // becomes its end, which is days × 86400 seconds later.
            long seconds = ClanManager.clan.seasonInfo.seasonID;
            if (Started)
            {
                seconds += (long) (ClanManager.clan.seasonInfo.days*24*60*60);
            }

            var t = App.getTime().SecondsTo(seconds, ref tmp, true);

            // At zero the state flips. The Started setter may move seasonID forward, so the next
            // tick counts toward the new target.
            if (t < 1)
            {
                Started = !Started;
                timer.text = string.Empty;
                timerGO.SetActive(false);
            }
            else
            {
                timer.text = tmp;
                if (!timerGO.activeSelf)
                    timerGO.SetActive(true);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    #endregion
}
