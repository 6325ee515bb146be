/*
 * Builds and shows the daily reward calendar. InitSetup clears old items, loads the item prefab,
 * creates the dictionaries, reads the reward config and sets the month title. InitItem then
 * creates one DailyRewardObject per day, keyed by day, so InitSetup must run first. Show sets the
 * claim button label from the "dailyReward" badge and starts a coroutine. The coroutine waits
 * until initialized is true, then refreshes each item's claim status. ClaimAll sends a claim event
 * only when the badge is set, and closes the popup either way.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("[ PeltaVex ]/DailyRewardManager/DailyRewardManager", 1)]
[DisallowMultipleComponent]
public class DailyRewardManager : MonoBehaviour
{
    [Header("Runtime (Debug)")]
    public DailyRewardConfig DailyRewards;

    public int TodayID = -1;

    [Header("Properties")]
    public Text         Title;
    public Transform    Content, closeButton;

    public Text         claimText;

    [HideInInspector]
    public bool         initialized = false;

    [HideInInspector]
    public Dictionary<int ,DailyRewardObject>       inProgressRewards;

    /// <summary>
    /// Loaded in InitSetup; InitItem uses it and the dictionary, so calling InitItem before
    /// InitSetup has nothing to clone or record into.
    /// </summary>
    private GameObject  _prefab;
    private Dictionary<int, DailyRewardObject>      mDailyRewardDictionary;

    public void InitSetup()
    {
        // Destroy is deferred, so old children remain under Content until the end of the frame.
        this.CleanList ();

        string path = "UI/Windows/DailyReward/DailyRewardItem";
        this._prefab    = VResources.Load <GameObject> (path);

        this.mDailyRewardDictionary   = new Dictionary <int, DailyRewardObject>();
        this.inProgressRewards        = new Dictionary <int, DailyRewardObject> ();

        this.DailyRewards = App.getDailyReward();

        // The month text and the localized title are joined with no separator.
        string externalTitle            = App.getSaveGame().getMonthDailyRewards()
                                + App.T("dailyRewardsTitle");
        this.Title.text = externalTitle;
    }

    public void CleanList ()
    {
        if (this.mDailyRewardDictionary != null) {
            this.mDailyRewardDictionary.Clear ();
        }

        foreach (Transform child in Content) 
        {
            Destroy (child.gameObject);
        }
    }

    public void Show()
    {
        if (this.claimText)
        {
            // A set badge means rewards are waiting, so the button reads "claim all"; otherwise it
            // reads "close".
            this.claimText.text = App.getSaveGame().getBadgeStatus("dailyReward")
                ? App.T("claimAll")
                : App.T("close");
        }

        StartCoroutine(iShowRewards());
    }

    public void InitItem(RewardItem item, int day)
    {
        GameObject newGO;
        newGO = (GameObject)GameObject.Instantiate (this._prefab);

        DailyRewardObject dailyReward = newGO.GetComponent<DailyRewardObject>();
        dailyReward.transform.SetParent(this.Content, false);

        dailyReward.Init (this, item, day);

        // Dictionary.Add throws on a repeated key, so each day may be added only once per
        // InitSetup.
        this.mDailyRewardDictionary.Add (day, dailyReward);
    }
        
    private IEnumerator iShowRewards()
    {
        //waiting until initialized becomes "true"
        yield return new WaitUntil( () => { return initialized == true; } );

        DailyRewardObject firstClaimable = null;

        // Resuming a frame later means children destroyed by CleanList earlier in the same frame
        // are no longer counted in childCount.
        yield return null;

        // Child indices are used as dictionary keys, so days are expected to be keyed from 0. With
        // 7 children, keys 0 to 6 are checked, and a missing key leaves dailyReward null and is
        // skipped.
        for (int i = 0; i < this.Content.childCount; i++)
        {
            DailyRewardObject dailyReward;
            mDailyRewardDictionary.TryGetValue (i, out dailyReward);

            //checking if game object knows it's cell.ID
            if (dailyReward)
            {
                dailyReward.UpdateClaimStatus(i, false);
                if (dailyReward.IsClaimable && firstClaimable == null)
                {
                    firstClaimable = dailyReward;
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// day0 is the zero-based key used by InitItem. Unlike the coroutine, this passes true to the
    /// item's UpdateClaimStatus.
    /// </summary>
    public void UpdateClaimStatus(int day0)
    {
        DailyRewardObject dailyReward;
        mDailyRewardDictionary.TryGetValue (day0, out dailyReward);

        //checking if game object knows it's cell.ID
        if (dailyReward)
        {
            dailyReward.UpdateClaimStatus(day0, true);
        }
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void ClaimAll()
    {
        if (App.getSaveGame().getBadgeStatus("dailyReward"))
        {
            Debug.Log ("CLAIM ALL");
            App.PlayUI(AudioCommon.ui_spend_click);

            Dictionary<string, object> eventContext = new Dictionary<string, object>();
            // The same value goes out as the "day" entry and, as text, as the third argument of
            // queryEvent.
            int day = 999;
            eventContext.Add("day", day);

            string eventID = "claimDailyReward";
            App.getNetworkManager().queryEvent(eventID, eventContext, "999", 0.2f);
        }

        // The popup closes whether or not a claim was sent; nothing happens if no MenuManager
        // instance exists.
        MenuManager menuManager = MenuManager.getSceneInstance();
        if (menuManager)
        {
            menuManager.ClosePopUp("daily");
        }
    }
}
