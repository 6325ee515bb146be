/*
 * Fills and switches the tabs of a leaderboard screen, with one view per RankType. Awake builds a
 * dictionary of views from the inspector list. SetTab shows a tab and then either asks the server
 * for fresh data, subject to a throttle, or rebuilds from rankings stored on the arena player.
 * Init turns a ranking list into instantiated rows; data from OnNetworkRewards goes through the
 * same Init, and OnAvatarUpdated pushes avatar sprites into rows through a per-view map from user
 * ID to Image. Each view's isFilled flag decides whether Init rebuilds rows or keeps the current
 * ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Class;
using static Core.Class.ArenaPlayer;
using UnityEngine;
using UnityEngine.UI;

public class RankingManagerV2: MonoBehaviour
{
    /// <summary>
    /// Inspector-defined views. An entry's rankType picks the tab it serves, and a later entry with
    /// the same type replaces an earlier one.
    /// </summary>
    public List<RankDataView> rankDataDef;

    [Header("Common")]
    public GameObject searchingPanel;
    public GameObject mainPanel;
    public GameObject errorPanel;

    /// <summary>
    /// Optional empty-list message; every use checks it for null.
    /// </summary>
    public GameObject noResult;

    /// <summary>
    /// The lookup most methods rely on. It is built in Initialize, so those methods depend on Awake
    /// having run.
    /// </summary>
    private Dictionary<RankType,RankDataView> rankData;
	
	    public void Awake()
	    {
	            Initialize();
	    }
	
	    // Initialize data from Unity Components
	    public void Initialize()
	    {
	        Debug.Log("Ranking Awake...");
	
	        rankData                    = new Dictionary<RankType, RankDataView>();
	        // Placeholder views for the four known types, so lookups find an entry even when the
	        // inspector list lacks one. Inspector views then overwrite them.
	        rankData[RankType.MyAllies] = new RankDataView();
	        rankData[RankType.MyRank]   = new RankDataView();
	        rankData[RankType.Top50]    = new RankDataView();
	        rankData[RankType.TopAlliances] = new RankDataView();
	
	        foreach (RankDataView rankDataView in rankDataDef)
	        {
	            rankData[rankDataView.rankType] = rankDataView;
	            // Every defined view starts empty so that its first Init builds rows.
	            rankDataView.isFilled           = false;
	
	            if (rankDataView.itemTemplate != null)
	            {
	                // The template stays hidden; only its clones are shown.
	                rankDataView.itemTemplate.SetActive(false);
	            }
	            rankDataView.mRankingDictionary = new Dictionary<string, RankingItemScript>();
	            rankDataView.mUserDictionary    = new Dictionary<string, Image>();
	        }
	    }
	
	    public void OnEnable()
	    {
	    }

    public void OpenTab(RankType tab)
    {
        errorPanel.SetActive(false);
        gameObject.SetActive(true);
        SetTab(tab);
    }

    public void ShowErrorMessage()
    {
        errorPanel.SetActive(true);
        mainPanel.SetActive(false);
        searchingPanel.SetActive(false);
    }

    public void Init(RankType rType, List<ArenaPlayerInfo> ranking)
    {
        RankDataView rankDataView;
        // TryGetValue leaves rankDataView null for an unknown type, so Init just returns.
        rankData.TryGetValue(rType, out rankDataView);

        if (rankDataView == null)
        {
            return;
        }

        // An already filled view keeps its rows, and only an empty list shows the no-result
        // message. Because of the early return, the panel states are left as they are.
        if (rankDataView.isFilled)
        {
            if (ranking != null && ranking.Count < 1)
            {
                if (noResult != null)
                    noResult.SetActive(true);
            }
            return;
        }
        else
        {
            if (noResult != null)
                noResult.SetActive(false);

            ArenaPlayerInfo myInfo = null;
            if (App.getArenaPlayer() != null)
            {
                // Stores the list on the arena player, which is where SetTab reads it back when a
                // new request is throttled.
                App.getArenaPlayer().SetRankingByClass(rType, ranking);
                myInfo = App.getArenaPlayer().data.info;
            }

            // Clears old rows and maps and shows the searching panel, which the last lines of Init
            // hide again.
            Reset(rType);

            // Rows are built only when the arena player's own info exists. Otherwise the view
            // stays unfilled and the next Init tries again.
            if (myInfo != null)
            {
                
                RankDataView currentData = rankData[rType];
                if (currentData!= null)
                {
                    RankingItemScript scriptFound = null;
                    foreach (ArenaPlayerInfo rankingPlayer in ranking)
                    {
                        GameObject item = Instantiate(currentData.itemTemplate);
                        item.SetActive(true);

                        RankingItemScript script = item.GetComponent<RankingItemScript>();
                        // false keeps the template's local layout instead of its world position.
                        script.transform.SetParent(currentData.rankingContent,false);
                        script.Init(rankingPlayer);

                        // Remembers the current player's row for scrolling into view; if several
                        // rows are marked, the last one wins.
                        if (script.isMyScore)
                        {
                            scriptFound = script;
                        }

                        // Dictionary.Add throws on a repeated or null userID, so the IDs in one
                        // list must be distinct and set.
                        rankDataView.mRankingDictionary.Add(rankingPlayer.userID,script);

                        if (!String.IsNullOrEmpty(rankingPlayer.userID))
                        {
                            // Only the first row for each user enters the avatar map, so
                            // OnAvatarUpdated updates only that row.
                            if (!rankDataView.mUserDictionary.ContainsKey(rankingPlayer.userID))
                            {
                                rankDataView.mUserDictionary.Add(rankingPlayer.userID,script.avatar);
                                if (rankingPlayer.isClan)
                                {
                                    // Clan rows show their emblem as overrideSprite. Other rows
                                    // ask the avatar cache using the ID and avatar value.
                                    script.avatar.overrideSprite = Util.getEmblemSprite(rankingPlayer.emblemID);
                                }
                                else
                                {
                                    App.getAvatarCache().QueryAvatarInfo(rankingPlayer.userID, rankingPlayer.avatar);
                                }
                            }
                        }
                    }

                    if (scriptFound)
                    {
                        StartCoroutine(iFocusItem(currentData.scrollFocus,scriptFound.GetComponent<RectTransform>()));
                    }

                    if (ranking != null && ranking.Count < 1)
                    {
                        if (noResult != null)
                            noResult.SetActive(true);
                    }
                }

                // Marks the view so that later Init calls, such as from a throttled SetTab, keep
                // these rows.
                rankDataView.isFilled = true;
            }
        }

        errorPanel.SetActive(false);
        searchingPanel.SetActive(false);
        mainPanel.SetActive(true);
    }

    private IEnumerator iFocusItem(ScrollRectEnsureVisible focuser, RectTransform focusItem)
    {
        if (focuser == null)
        {
            yield break;
        }

        // Waits one frame so the new rows have been laid out before centering on the player's row.
        yield return null;
        focuser.CenterOnItem(focusItem);
    }

    public void Reset(RankType rt)
    {
        // The indexer throws for a type not in the dictionary; the null check covers only a null
        // entry.
        RankDataView rankDataView = rankData[rt];

        if (rankDataView == null)
        {
            return;
        }

        Debug.Log("RESET RANK:"+rt);
        if ( noResult != null)
            noResult.SetActive(false);

        // Reset UI components
        if ( rankDataView .rankingContent!= null)
        {
            // The loop starts at index 1, so child 0 is kept, and the template is skipped wherever
            // it sits. Destroy takes effect at the end of the frame, so childCount and the indexes
            // stay fixed during the loop.
            for (int i = 1; i < rankDataView.rankingContent.childCount; i++)
            {
                Transform t = rankDataView.rankingContent.GetChild(i);
                if (t == null)
                {
                    continue;
                }

                if (t.gameObject == rankDataView.itemTemplate)
                {
                    continue;
                }
		        Destroy(t.gameObject);
            }
        }

        

        searchingPanel.SetActive(true);
        errorPanel.SetActive(false);
        mainPanel.SetActive(false);

        // Also flush our local structures
        if (rankDataView.mUserDictionary != null)
        {
            rankDataView.mUserDictionary.Clear();
        }

        if (rankDataView.mRankingDictionary != null)
        {
            rankDataView.mRankingDictionary.Clear();
        }
    }

    /// <summary>
    /// The int is cast straight to RankType with no range check.
    /// </summary>
    public void SetTab(int id)
    {
        SetTab((RankType)id);
    }
    public void SetTab(RankType rt)
    {
        
        if ( noResult != null)
            noResult.SetActive(false);

        RankDataView rankDataView = rankData[rt];
	     if (rankDataView == null)
	     {
	         return;
	     }
	
	     foreach (KeyValuePair<RankType, RankDataView> data in rankData)
	     {
	         // Unity's Object truth test skips markers and panels that are unset or destroyed. The
	         // chosen view's own tabSelected and panel are used without this check.
	         if (data.Value.tabSelected)
	             data.Value.tabSelected.SetActive(false);
	
	         if (data.Value.panel)
	             data.Value.panel.SetActive(false);
	     }
	
	     // Enable the new visual UI component
	
	     rankDataView.tabSelected.SetActive(true);
	     rankDataView.panel.SetActive(true);
	
	     errorPanel.SetActive(false);
	     mainPanel.SetActive(true);
	
	     // Client optimizations here
	     string commandCode = "getRanking_" + rt;
	     int delayBetweenCommands = 30;
	     // The network manager decides whether a request for this command may go out now, given
	     // delayBetweenCommands and the ArenaManager target.
	     if (App.getNetworkManager().checkSendOptimized(delayBetweenCommands, "ArenaManager", commandCode))
	     {
	         Reset(rt);
	         Dictionary<string, object> pars = new Dictionary<string, object>();
	         pars.Add("command", commandCode);
	         pars.Add("params", rt.ToString());
	
	         if (App.getNetworkManager().queryEventOptimized(delayBetweenCommands, "ArenaManager", pars, commandCode, 0.01f))
	         {
	             // Once the query is sent, the view is marked unfilled so the next Init, such as
	             // from OnNetworkRewards, rebuilds it.
	             rankDataView.isFilled = false;
	         }
	     }
	     else
	     {
	         // Show the locally stored results....
	         Init(rt, App.getArenaPlayer().GetRankingByClass(rt));
	     }
    }

    public void OnAvatarUpdated(string userID, Sprite newAvatar)
    {
        try
        {
            if (rankData == null)
            {
                return;
            }
            foreach (KeyValuePair<RankType, RankDataView> rank in rankData)
            {
                // A view without a user map gets an empty one, so the lookup below never meets
                // null.
                if (rank.Value.mUserDictionary == null)
                {
                    rank.Value.mUserDictionary = new Dictionary<string, Image>();
                }

                Image cacheImage;
                if (rank.Value.mUserDictionary.TryGetValue(userID, out cacheImage))
                {
                    // This sets sprite, but on a clan row the overrideSprite set in Init is what
                    // Unity's Image draws.
                    cacheImage.sprite = newAvatar;
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged with the user ID and not rethrown.
            Debug.Log("Unable to update UserID:" + userID + "\n" + ex);
        }
    }

    internal void OnNetworkRewards(ServerRewards sReward)
    {
        try
        {
            if (sReward == null)
            {
                return;
            }

            // Each list that is present goes to Init for its tab in turn; MyAllies is not filled
            // here.
            if (sReward.ranking != null)
            {
                Init(RankType.Top50, sReward.ranking);
            }

            if (sReward.ranking_MyRank != null)
            {
                Init(RankType.MyRank, sReward.ranking_MyRank);
            }

            if (sReward.ranking_TopAlliances != null)
            {
                Init(RankType.TopAlliances, sReward.ranking_TopAlliances);
            }
        }
        catch (Exception)
        {
            // An exception from one Init skips the lists after it, and the exception itself is not
            // logged.
            Debug.LogWarning("ERROR parsing network leaderboards...");
        }
    }
}
