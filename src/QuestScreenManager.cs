/*
 * Builds and drives the quest screen, which has a Daily tab and an Achievement tab. InitSetup
 * clears old rows, clones a hidden template row for every quest from App.getQuests(), and indexes
 * the rows both by quest uid and in one ordered list. That list is sorted and the rows' sibling
 * order is rebuilt from it. FilterQuest then shows only the rows for the chosen tab. Tapping a row
 * either sends a claim request or leaves for the scene or menu tied to the quest, and a coroutine
 * counts down to the daily reset once every daily is done.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Quests;

public class QuestScreenManager : MonoBehaviour
{
    /// <summary>
    /// Tab kinds. FillQuests gives rows from both the quests list and the achievements list the
    /// Achievement type, so rows built here never get Quest.
    /// </summary>
    public enum QuestType
    {
        Daily,
        Quest,
        Achievement
    };

    public Transform Content;

    public ButtonEx Daily;
    public ButtonEx Achievement;
    public GameObject GoogleAchivement;

    public GameObject DailySelectedGO;
    public GameObject AchievementSelectedGO;

    public GameObject Template;
	public ScrollRect scrollEx;

	public GameObject completed;
	public GameObject reset;

	public Text timer;

    public NotificationMark markAchievement;
    public NotificationMark markDaily;

    /// <summary>
    /// Uids of quests whose claim request has been sent. An entry here blocks further claim
    /// requests for that uid for as long as it stays in the dictionary.
    /// </summary>
    [HideInInspector] public Dictionary<string, QuestItemScript> inProgressQuestClaim;

	public RectTransform rectContent;

    Quests _quests;
    /// <summary>
    /// Rows keyed by quest uid. Add throws on a repeated key, so uids must be unique across the
    /// daily, quest and achievement lists.
    /// </summary>
    Dictionary<string, QuestItemScript> mQuestDictionary;
    /// <summary>
    /// The same rows in display order. SortQuests and ReorderQuests keep Content's children in step
    /// with this list.
    /// </summary>
    List<QuestItemScript> mListQuestOrdered;

    public GameObject locked;

    /// <summary>
    /// Set while the reset countdown coroutine runs, so FilterQuest does not start a second one.
    /// OnDisable clears it because Unity stops a GameObject's coroutines when the object is
    /// deactivated.
    /// </summary>
    bool timerActive;

    bool _dailySelected;
    bool _achievementSelected;

    /// <summary>
    /// Setting either selection flag also toggles that tab's highlight object, so the two cannot
    /// drift apart.
    /// </summary>
    public bool DailySelected
    {
        set { _dailySelected = value; DailySelectedGO.SetActive(_dailySelected); } get { return _dailySelected; }
    }

    public bool AchievementSelected
    {
        set { _achievementSelected = value; AchievementSelectedGO.SetActive(_achievementSelected); } get { return _achievementSelected; }
    }

    /// <summary>
    /// Call this before any other method that reads the row collections. Those collections stay
    /// null until this runs, and SyncProgress, HasCollectable and the task lookups only guard
    /// against that by returning early.
    /// </summary>
    public void InitSetup()
    {		
        CleanList();
        inProgressQuestClaim = new Dictionary<string, QuestItemScript>();

        mQuestDictionary = new Dictionary<string, QuestItemScript>();
        mListQuestOrdered = new List<QuestItemScript>();
        Template.SetActive(false);

        _quests = App.getQuests();

        // Listeners are removed before they are added, so calling InitSetup again does not stack
        // click handlers on the tab buttons.
        Daily.onClick.RemoveAllListeners();
        Daily.onClick.AddListener(() => 
						{ 
							SwitchTab(QuestType.Daily, true); 
						});

        Achievement.onClick.RemoveAllListeners();
        Achievement.onClick.AddListener(() => 
            { 
                SwitchTab(QuestType.Achievement, true); 
            });
        
        FillQuests();
    }

    /// <summary>
    /// Destroys every row under Content except the template, which stays for later cloning.
    /// </summary>
    public void CleanList()
    {   
        foreach (Transform t in Content)
        {           
            if (t.gameObject == Template) {
                continue;
            }    
            Destroy (t.gameObject);
        }
    }


    /// <summary>
    /// Restores the tab that was open last without the click sound, tutorial check or analytics,
    /// because initialized is false. Close clears AchievementSelected, so a screen reopened after
    /// Close starts on Daily.
    /// </summary>
    public void OnEnable()
    {
        // The Google achievements button is shown only when Play Games reports a signed-in player.
        GoogleAchivement.SetActive (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated ());


		if (AchievementSelected)
		{
			SwitchTab(QuestType.Achievement);
		}else
		    SwitchTab(QuestType.Daily);

        UpdateBadgeStatus();
    }

    public void UpdateBadgeStatus()
    {
        markDaily.Show = App.getQuests().getBadgeStatusDaily();
        markAchievement.Show = App.getQuests().getBadgeStatusAchievements();
    }

    public void FillQuests()
    {
        foreach (QuestItem item in _quests.GetDailyList())
        {
            FillQuestItem(item, QuestType.Daily);
        }

        foreach (QuestItem item in _quests.GetQuestsList())
        {
            FillQuestItem(item, QuestType.Achievement);            
        }

        foreach (QuestItem item in _quests.GetAchievementsList())
        {
            FillQuestItem(item, QuestType.Achievement);            
        }

        ReorderQuests();
    }

    /// <summary>
    /// Moves each row to the end of Content in sorted order, which rebuilds the children in list
    /// order. The "q0_daily" row is the exception: it is pinned at sibling index 1, just after the
    /// first child.
    /// </summary>
    public void ReorderQuests()
    {
        SortQuests();
        for (int i = 0; i < mListQuestOrdered.Count; i++)
        {
            QuestItemScript qi = mListQuestOrdered[i];

            if (qi.GetQuestUID().CompareTo("q0_daily")==0)
            {
                qi.transform.SetSiblingIndex(1);
                continue;
            }

            qi.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Orders rows as follows: collectable rows first, then unclaimed before claimed, then
    /// ascending GetOrder. bool.CompareTo puts false before true, which is why the first comparison
    /// swaps q1 and q2. For example, with A collectable and B not, false.CompareTo(true) gives -1,
    /// so A comes first.
    /// </summary>
    public void SortQuests()
    {
        mListQuestOrdered.Sort(delegate(QuestItemScript q1, QuestItemScript q2)
        {   
            int ret = q2.Collectable().CompareTo(q1.Collectable());
            if (ret == 0)
                ret = q1.Claimed().CompareTo(q2.Claimed());
            if (ret != 0) {
                return ret;
            }
            return q1.GetOrder().CompareTo(q2.GetOrder());
        });
    }

    /// <summary>
    /// Asks every row to refresh its own progress display. It does nothing before InitSetup.
    /// </summary>
    public void SyncProgress()
    {
        if (mQuestDictionary == null)
            return;

        foreach (QuestItemScript item in mQuestDictionary.Values)
        {
            item.SyncProgress();
        }
    }

    void FillQuestItem(QuestItem item, QuestType type)
    {
        // Each row is a clone of the inactive template, so it must be activated explicitly.
        GameObject row = Instantiate(Template);
        row.SetActive(true);

        QuestItemScript questItem = row.GetComponent<QuestItemScript>();
        // Passing false keeps the prefab's local layout instead of its world position when the row
        // is parented under Content.
        questItem.transform.SetParent(Content, false);
        questItem.Init(item, type);

        questItem.button.onClick.AddListener(() =>
				{
					OnClickItem  (questItem);
                });

        mQuestDictionary.Add(item.uid, questItem);
        mListQuestOrdered.Add(questItem);
    }

    /// <summary>
    /// initialized is true only for a tab-button click. That path plays the click sound, can be
    /// stopped by the tutorial, and sends analytics. Other callers skip all three.
    /// </summary>
    public void SwitchTab(QuestType tab, bool initialized=false)
    {
		if (initialized) {
			App.PlayUI (AudioCommon.sfx_shw_ui_general_click);
			// If the tutorial is waiting for a different event, the click is ignored and the
			// current tab stays selected.
			if (!ExpectedTutorialEvent (tab))
				return;
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.swapMenu, tab.ToString());
		}

		// Both flags are cleared first so only the chosen tab ends up highlighted. A Quest tab
		// leaves both cleared.
		DailySelected = false;
		AchievementSelected = false;

        switch (tab)
        {   
            case QuestType.Daily:				
                DailySelected = true;
                break;

            case QuestType.Achievement:             
                AchievementSelected = true;
                break;
		}

		FilterQuest(tab);
		// Puts the scrolled content back at its origin so the new tab starts at the top.
		if(rectContent)
			rectContent.anchoredPosition = Vector2.zero;

        UpdateBadgeStatus();
		App.getTutorialManager().showMsg ();
	}

    /// <summary>
    /// Only counts rows that are active in the hierarchy. The result therefore depends on the
    /// current tab filter and on whether the screen itself is open.
    /// </summary>
    public bool HasCollectable()
    {
        if (mQuestDictionary == null)
            return false;

        foreach (QuestItemScript item in mQuestDictionary.Values)

            if (item.gameObject.activeInHierarchy && item.Collectable())
                return true;

        return false;
    }

    /// <summary>
    /// Unlike HasCollectable, this ignores visibility and checks every non-daily row whose
    /// prerequisite is claimed.
    /// </summary>
    public bool AchivementCollectable()
    {
        if (mQuestDictionary == null)
            return false;

        foreach (QuestItemScript item in mQuestDictionary.Values)
            if (item.type != QuestType.Daily)
                if (item.dependantClaimed() && item.Collectable())
                    return true;

        return false;
    }

	/// <summary>
	/// Handles three cases: a locked Daily tab shows the lock message, a tab with rows to show
	/// shows the list, and a tab with nothing left shows the completed panel.
	/// </summary>
	public void FilterQuest(QuestType type) {
        if (type == QuestType.Daily && App.getSaveGame().isLocked(App.getGameConfigData().unlocks.dailyQuest)) {
            scrollEx.gameObject.SetActive(false);
		    locked.SetActive(true);

            Text t = locked.GetComponent<Text>();
            if (t)
            {
                // The unlock text's {level} placeholder is filled from the game config entry for
                // daily quests.
                t.text = App.T("dailyQuestLocked").Replace("{level}", (App.getGameConfigData().getUnlockText("dailyQuest")).ToString());
            }
            return;
        }
        
        // Stays true only if no row of the requested type counts as pending.
        bool isCheckCompleted = true;
        foreach (QuestItemScript questItem in mListQuestOrdered) {
            if (questItem.type == type)
            {
                if (type == QuestType.Daily)
                {
                    // Daily rows disappear once claimed or hidden, and only visible daily rows
                    // count as pending.
                    if (questItem.Claimed() || questItem.isHidden())
                        questItem.gameObject.SetActive(false);
                    else
                    {
                        questItem.gameObject.SetActive(true);
                        isCheckCompleted = false;
                    }
                }else
                {
                    
                    // A non-daily row is shown only after the quest it depends on is claimed. Any
                    // row of the type clears isCheckCompleted, even one kept hidden, so the
                    // completed panel only appears for a tab type with no rows at all.
                    if (questItem.dependantClaimed())
                    {
                        ShowNew(questItem);
                        questItem.gameObject.SetActive(true);
                    }
                    else
                        questItem.gameObject.SetActive(false);
                    isCheckCompleted = false;
                }
            } else
                questItem.gameObject.SetActive(false);
		}
		if (isCheckCompleted) {
			scrollEx.gameObject.SetActive (false);
			completed.SetActive (true);
			reset.SetActive(false);
			// Only the Daily tab shows the reset panel and its countdown.
			if (type == QuestType.Daily)
			{
				reset.SetActive(true);
				if (!timerActive) {
					StartCoroutine (iUpdateTimer ());
				}
			}
		} else {
			scrollEx.gameObject.SetActive (true);
			completed.SetActive (false);
			reset.SetActive (false);
		}
        locked.SetActive(false);

	}

    /// <summary>
    /// A row flagged as new is moved to sibling index getTaskIndex() + 2. If the first pending task
    /// is at list position 3, the row goes to sibling 5. If there is none, -1 puts it at 1.
    /// </summary>
    void ShowNew(QuestItemScript q)
    {
        bool showNew = q.showNew();

        if (showNew) 
        {
            int index = getTaskIndex();
            q.transform.SetSiblingIndex(index + 2);
        }

        q.newMark.Show = showNew;
    }

	/// <summary>
	/// Counts down to the saved quest reset time, refreshing the label once a second. After the
	/// count reaches zero, it shows that last value for one second, waits one more second, and then
	/// asks the server to resync the player.
	/// </summary>
	public IEnumerator iUpdateTimer () {
		timerActive = true;	
		string tmp = string.Empty;
		int seconds = App.getSaveGame().getQuestTS();
		bool active = true;
		while(active) {	
			long sto = App.getTime().SecondsTo(seconds, ref tmp);
			if (sto < 1) {
  				active = false;
			}
			// Only the last eight characters of the text SecondsTo writes are shown.
			timer.text = tmp.Substring(tmp.Length - 8);
			yield return new WaitForSeconds (1f);
		}

		yield return new WaitForSeconds (1f);
		App.getNetworkManager().queryEvent("syncPlayer", null, string.Empty);
	}

	/// <summary>
	/// Maps each tab to its tutorial event. Any other value is treated as not expected.
	/// </summary>
	bool ExpectedTutorialEvent(QuestType tab)
	{
		switch (tab)
		{   
		case QuestType.Daily:
			return App.getTutorialManager().expectedEvent(TutorialManager.Events.DailyQuests);
		case QuestType.Quest:
			return App.getTutorialManager().expectedEvent(TutorialManager.Events.MissionQuests);

		case QuestType.Achievement:             
			return App.getTutorialManager().expectedEvent(TutorialManager.Events.AchievementQuests);
		}

		return false;
	}
		
	/// <summary>
	/// A collectable quest sends a claimClaim request once per uid. A quest that is not collectable
	/// but is showable sends the player to where it can be progressed.
	/// </summary>
	public void OnClickItem(QuestItemScript quest) {	
		if (!App.getTutorialManager().expectedEvent (TutorialManager.Events.QuestCollect, quest.gameObject))
			return;

		string quid = quest.GetQuestUID ();
		if (quest.Collectable ()) {
			if(!inProgressQuestClaim.ContainsKey(quid))
			{
				App.PlayUI (AudioCommon.ui_spend_click);
				var d = new Dictionary<string, object> ();

				// The uid is recorded before the request goes out, so a second tap during the
				// request is ignored.
				inProgressQuestClaim.Add(quid, quest);				

                // The request tells the server whether the tutorial is running, as 1 or 0.
                int ts = App.getTutorialManager().isActive() ? 1 : 0;
				d.Add ("quid", quid);
                d.Add("tutorial", ts);
				App.getNetworkManager().queryEvent("claimQuest", d, quid, 0.2f);
			}
		} else if (quest.Showable) {
			ShowMe (quid);
		}
	}

    /// <summary>
    /// Closes the quest screen through the runner before checking the quest key, so a key with no
    /// case below still closes the screen without opening anything.
    /// </summary>
    void ShowMe(string quid)
    {
        Quests quests = App.getQuests();
        if (quests == null)
            return;
        
        QuestItem qi = quests.GetQuest(quid);
        if (qi == null)
            return;

        Runner runner = App.getNetworkManager().GetRunner();
        if (runner == null)
            return;

        runner.OnAction("closeQuests");

        string sub = qi.sub;
        List<string> extra = qi.extra;

        switch (qi.key)
        {   
            case "collect":
            case "create":
                runner.LoadSceneAsync ("Creation");
                break;

            case "tierup":
                runner.LoadSceneAsync ("Fuse");             
                break;

            case "consume":
                string tab = string.Empty;
                // For consume quests, "gem" opens the shop's gold tab, while "gold" or "shop" open
                // the market tab. Any other sub opens the shop with an empty tab name.
                if (sub.CompareTo ("gem") == 0)
                {
                    tab = "gold";
                } else
                if (sub.CompareTo("gold") == 0 || sub.CompareTo("shop") == 0)
                {
                    tab = "market";
                }
                ShopManager.Open(tab, true);
                break;

            case "specialMission":                    
                if (sub.CompareTo("arena") == 0)
                {                   
                    // Arena quests with no extra data or with "win" open the plain arena menu.
                    // Other arena quests also pass "npcs".
                    if (extra.Count == 0 || extra.Contains("win")) {
                        ArenaManager.Open (new List<string> { "fromMenu" });
                    } else {
                        ArenaManager.Open (new List<string> { "fromMenu", "npcs" });
                    }                 
                }
                break;

			case "mission":
                if (string.IsNullOrEmpty(sub))
                    runner.LoadSceneAsync("Map");
                else 
                {
                    // Difficulty comes from the first character of the part after the first
                    // underscore. "history_2x" sets 2, a plain "history" sets 0, and a part
                    // starting with anything other than 1 or 2 leaves difficulty unchanged.
                    if (sub.StartsWith("history")){    	
                        string[] arr = sub.Split('_');                       
                        if (arr.Length > 1)
                        {
                            if (arr[1].StartsWith("1"))
            		            App.getSaveGame().setDifficulty(1);
                            else if (arr[1].StartsWith("2"))
            		            App.getSaveGame().setDifficulty(2);
                        } else
                            App.getSaveGame().setDifficulty(0);
            	    }

                    // The map scene reads the mission key from this static field after loading.
                    MapManager._missionKey = sub;
                    runner.LoadSceneAsync("Map");
                }
				break;

			case "islandZ":
                if (!string.IsNullOrEmpty(sub))
                {
                    MapManager._missionKey = sub;
                    runner.LoadSceneAsync("Map");
                }
				break;

			case "rune":
				CharacterManager.Open (new string[] {"rune"});
				break;
			
			case "arenaPromo":
			case "arenaTitle":
				ArenaManager.Open (new List<string>{"fromMenu"});
				break;
        }
    }

    /// <summary>
    /// Returns the uid of the first non-daily row, in sorted order, whose prerequisite is claimed
    /// but which is itself unclaimed. It returns null when there is none.
    /// </summary>
    public string getTaskUID()
    {
        if (mListQuestOrdered != null)
        {
            foreach (QuestItemScript q in mListQuestOrdered)
            {
                if (q.type == QuestType.Daily)
                    continue;

                if (q.dependantClaimed() && !q.Claimed())
                {
                    return q.GetQuestUID();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as getTaskUID, but returns the position in the ordered list, or -1.
    /// </summary>
    public int getTaskIndex()
    {
        if (mListQuestOrdered != null)
        {
            for (int i=0; i<mListQuestOrdered.Count; i++)
            {
                QuestItemScript q = mListQuestOrdered[i];
                if (q.type == QuestType.Daily)
                    continue;

                if (q.dependantClaimed() && !q.Claimed())
                {
                    return i;
                }
            }
        }
        return -1;
    }

    public void showGoogleAchievements()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
        Analytics.Send_GuiInteraction (Analytics.paramGuiAction.show, "GoogleAchievements");
    }

    public void OnDisable() 
        {
			timerActive = false;
      }

      /// <summary>
      /// Resetting AchievementSelected makes the next OnEnable open on Daily. Every row is also
      /// marked as seen.
      /// </summary>
      public void Close()
    {
        gameObject.SetActive(false);

		AchievementSelected = false;
        
		foreach (QuestItemScript questItem in mListQuestOrdered) {			
			questItem.markAsSeen();
		}
    }
}
