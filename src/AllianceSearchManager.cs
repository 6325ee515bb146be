/*
 * Runs the alliance finder, which has two tabs, Recommended and Search. Rows for both tabs are
 * cloned from one template into the same content container. Start wires the tab buttons, opens the
 * Recommended tab and asks ClanManager about the saved join request. SyncUI receives server
 * replies by command name: it builds recommended rows and fills the pending-request panel, clears
 * the pending state after a cancel, or rebuilds the search rows. Filter hides rows from the other
 * tab, and hides the row for the alliance already requested. Search rows are destroyed and rebuilt
 * on each search reply, while recommended rows are only added.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class AllianceSearchManager : MonoBehaviour
{
    #region PUBLIC_TYPES
    /// <summary>
    /// Each row is tagged with one of these values so Filter can show only the active tab's rows.
    /// </summary>
    public enum SearchTab : int
    {
        Recommended = 0,
        Search      = 1
    }
    #endregion

    #region PUBLIC_VARS
    public AllianceManager  allianceManager;

    // Recommended & Search Tabs
    public GameObject       recommendedSelected;
    public GameObject       searchSelected;

    public GameObject       searchPanel;

    // Pending Request Panel
    public GameObject       pendingPanel;
    public Text             pendingClanName;
    public Text             pendingMembers;

    public Image            pendingEmblem;

    public GameObject       elementsPanel;

    public GameObject       emptyPanel;
    public Text             emptyText;

    public Transform        content;

    public ButtonEx         recommendedBtn;
    public ButtonEx         searchBtn;
    public InputField       searchInput;

    public GameObject       template;
    #endregion

    #region MEMBER_VARS
    /// <summary>
    /// Both lists hold rows parented under the same content transform; a row's list and its _type
    /// always agree.
    /// </summary>
    private List < AllianceSearchItem >  mListSearch;
    private List < AllianceSearchItem >  mListRecommended;

    private SearchTab selectedTab;

    /// <summary>
    /// Team ID of the join request the server reports as still pending. Rows whose _id matches are
    /// hidden. A CleanJoinRequest reply clears it.
    /// </summary>
    private string pendingTeamID;
    #endregion

    #region UNITY_MONOBEHAVIOUR_METHODS
    public void Start()
    {
        this.mListSearch   = new List< AllianceSearchItem >();
        this.mListRecommended  = new List< AllianceSearchItem >();
        this.recommendedBtn.onClick.RemoveAllListeners ();
        // Runtime listeners are cleared before adding, so each click calls SwitchTab once.
        this.recommendedBtn.onClick.AddListener(delegate { this.SwitchTab(SearchTab.Recommended); });

        this.searchBtn.onClick.RemoveAllListeners ();
        this.searchBtn.onClick.AddListener(delegate { this.SwitchTab(SearchTab.Search); });

        // The empty panel shows until data arrives. The template stays hidden because it is only
        // used as a source for clones.
        this.emptyPanel.SetActive(true);
        this.template.SetActive(false);

        // firstTime skips the click sound. On the Recommended tab it also skips the
        // empty-or-filter step, because no rows exist yet.
        this.SwitchTab (SearchTab.Recommended, true);

        Core.Class.SaveGame.SaveGame.ClanJoinRequest request = App.getSaveGame().getClanRequest();
        // Only a saved request whose status is exactly "pending" sends its team ID; no request, an
        // empty status or any other status sends "none".
        string teamID = request != null
            && !String.IsNullOrEmpty(request.status)
            && request.status.CompareTo("pending") == 0
            ? request.teamID
            : "none";

        ClanManager.queryGetClanRequestInfo (teamID);
    }

    public void OnEnable()
    {
        this.allianceManager.SyncTitle ("find");
    }
    #endregion

    #region PUBLIC_METHODS
    // = = = Tab Handling Methods = = = 
    public void SwitchTab(SearchTab tab, bool firstTime=false)
    {
        // Only tab switches made by the user play a click.
        if (!firstTime)
        {
            App.PlayUI (AudioCommon.sfx_shw_ui_general_click);
        }

        this.selectedTab = tab;

        switch (tab)
        {
            case SearchTab.Recommended:
                this.searchSelected.SetActive (false);
                this.recommendedSelected.SetActive (true);

                this.searchPanel.SetActive (false);

                // Outside the first call, an empty recommended list shows the no-recommendations
                // text. Otherwise the list is shown and filtered to this tab.
                if (!firstTime && this.mListRecommended != null && this.mListRecommended.Count == 0)
                {
                    this.emptyText.text = App.T("allianceNoRecommedations"); 
                    this.elementsPanel.SetActive(false);
                    this.emptyPanel.SetActive(true);
                }
                else if (!firstTime) 
                {
                    this.emptyPanel.SetActive(false);
                    this.elementsPanel.SetActive(true);
                    this.Filter (tab);
                }
                break;
            case SearchTab.Search:
                this.searchSelected.SetActive (true);
                this.recommendedSelected.SetActive (false);

                this.searchPanel.SetActive (true);

                // Unlike the Recommended branch, this runs even on a first call. Before any search
                // the list is empty, so the no-results text appears.
                if (this.mListSearch != null && this.mListSearch.Count == 0)
                {
                    this.emptyText.text = App.T("allianceNoResults"); 
                    this.elementsPanel.SetActive(false);
                    this.emptyPanel.SetActive(true);
                }
                else
                {
                    this.emptyPanel.SetActive(false);
                    this.elementsPanel.SetActive(true);
                    this.Filter (tab);
                }
                break;
        }
    }

    /// <summary>
    /// A row stays active only if its _type equals the tab and its alliance _id differs from
    /// pendingTeamID, or no request is pending. Both lists are scanned because they share one
    /// container. Example: with "T1" pending on the Recommended tab, the recommended row with _id
    /// "T1" and every search row are hidden.
    /// </summary>
    public void Filter(SearchTab tab)
    {
        if (this.mListSearch != null) 
        {
            if (this.mListSearch.Count > 0) 
            {
                foreach (AllianceSearchItem item in this.mListSearch) 
                {
                    item.gameObject.SetActive(item._type == tab
                        && (String.IsNullOrEmpty(this.pendingTeamID)
                            || this.pendingTeamID.CompareTo(item._allianceInfo._id) != 0));
                }
            }
        }

        if (this.mListRecommended != null)
        {
            if (this.mListRecommended.Count > 0) 
            {
                foreach (AllianceSearchItem item in this.mListRecommended) 
                {
                    item.gameObject.SetActive(item._type == tab
                        && (String.IsNullOrEmpty(this.pendingTeamID)
                            || this.pendingTeamID.CompareTo(item._allianceInfo._id) != 0));
                }
            }
        }
    }

    public void Search()
    {
        // Empty input does nothing, not even a sound. Otherwise the list is replaced by the empty
        // panel showing the searching text until the reply arrives.
        string clanToFind = this.searchInput.text;

        if (!String.IsNullOrEmpty(clanToFind))
        {
            App.PlayUI(AudioCommon.ui_generic_click);
            ClanManager.querySearchClan(clanToFind);
            this.emptyText.text = App.T("allianceSearching"); 
            this.emptyPanel.SetActive(true);
            this.elementsPanel.SetActive(false);
        }
    }

    public void CancelRequest()
    {
        ClanManager.queryCleanJoinRequest (false);
    }

    public void ShowAlliance(ClanExtraData allianceInfo)
    {
        this.allianceManager.ShowingAlliance(allianceInfo);
    }

    /// <summary>
    /// Works in two passes. The first switch handles a null sRewards for each command and returns
    /// early, so the second switch can read sRewards safely. A command matching neither switch
    /// changes nothing.
    /// </summary>
    public void SyncUI(string command, ServerRewards sRewards)
    {
        switch (command)
        {
            case "GetClanRequestInfo":
                // Check if request is done
                if (sRewards == null)
                {
                    this.emptyText.text = App.T("allianceNoRecommedations");
                    return;
                }
                break;
            case "CleanJoinRequest":
                // Check if request is done
                if (sRewards == null) return;
                break;
            case "SearchClan":
                // This always has to happen
                this.CleanSearch();

                // Check if request is done
                if (sRewards == null)
                {
                    this.emptyText.text = App.T("allianceNoResults"); 
                    return;
                }
                break;
        }

        switch (command)
        {
            case "GetClanRequestInfo":
                #region GET_CLAN_REQUEST_INFO
                // Fill pending request data
                if (sRewards.clan != null)
                {
                    // A clan in the reply means the request is still pending. Its ID is stored so
                    // Filter and the loops below hide that alliance's row, and the pending panel
                    // is filled.
                    this.pendingTeamID = sRewards.clan.teamId;

                    string clanName = sRewards.clan.teamName;
                    // An empty team name is shown as "None".
                    this.pendingClanName.text = String.IsNullOrEmpty(clanName)
                        ? "None"
                        : sRewards.clan.teamName;

                    // Null or empty members count as 0; five members give "5/" followed by the
                    // configured maximum.
                    int members = sRewards.clan.members == null || sRewards.clan.members.Count == 0
                        ? 0
                        : sRewards.clan.members.Count;
                    this.pendingMembers.text = members.ToString() 
                        + "/" 
                        + App.getGameConfigData().clan.maxMembers;
                    if (sRewards.clan.extraData != null)
                    {
                        // Only set when extraData exists; otherwise the panel keeps whatever
                        // sprite it already had.
                        this.pendingEmblem.sprite = Util.getEmblemSprite (sRewards.clan.extraData.emblemID, false);
                    }
                    this.pendingPanel.SetActive(true);
                }
                else
                {
                    // Reset Local Clan Request Info
                    App.getSaveGame().ResetClanJoinRequest();
                    // No pending clan in the reply: the locally saved request is reset and the
                    // pending indicator on allianceManager is hidden.
                    this.allianceManager.pendingRequest.Show = false;
                }

                // Fill clan search data
                if (sRewards.clanSearch == null)
                {
                    this.emptyText.text = App.T("allianceNoRecommendations");
                    return;
                }

                // Each entry becomes a Recommended row. Its button opens that row's alliance,
                // because recommendedItem is declared inside the loop and each delegate captures
                // its own copy. The pending alliance's row starts hidden.
                foreach(ClanExtraData allianceInfo in sRewards.clanSearch)
                {
                    GameObject newGO;
                    newGO = (GameObject)GameObject.Instantiate (this.template);

                    AllianceSearchItem recommendedItem = newGO.GetComponent < AllianceSearchItem >();

                    if (recommendedItem)
                    {
                        recommendedItem.Init(allianceInfo, SearchTab.Recommended);
                        recommendedItem.allianceInfoBtn.onClick.AddListener(
                            delegate { this.ShowAlliance(recommendedItem._allianceInfo); }
                        );

                        if (!String.IsNullOrEmpty(this.pendingTeamID)
                            && this.pendingTeamID.CompareTo(allianceInfo._id) == 0)
                        {
                            recommendedItem.gameObject.SetActive(false);
                        }
                        else
                        {
                            recommendedItem.gameObject.SetActive(true);
                        }

                        // Passing false keeps the template's local layout values instead of
                        // preserving its world position under content.
                        recommendedItem.transform.SetParent(this.content, false);
                        this.mListRecommended.Add (recommendedItem);
                    }

                }

                // Show proper items
                this.emptyPanel.SetActive(false);
                this.elementsPanel.SetActive(true);
                #endregion
                break;
            case "CleanJoinRequest":
                #region CLEAN_JOIN_REQUEST

                // After a cancel nothing is pending, so Filter shows again any row on the current
                // tab that was hidden for the old request.
                this.pendingTeamID = null;
                this.Filter(this.selectedTab);

                // Check for a change
                if (sRewards.clanJoinRequest == null)
                {
                    // The pending panel and the indicator are hidden when the reply has no join
                    // request, has an empty status, or has a status other than "pending". A
                    // request still "pending" keeps both visible.
                    this.pendingPanel.SetActive(false);
                    this.allianceManager.pendingRequest.Show = false;
                    return;
                }

                if (String.IsNullOrEmpty(sRewards.clanJoinRequest.status))
                {
                    this.pendingPanel.SetActive(false);
                    this.allianceManager.pendingRequest.Show = false;
                    return;
                }

                if (sRewards.clanJoinRequest.status.CompareTo("pending") != 0)
                {
                    this.pendingPanel.SetActive(false);
                    this.allianceManager.pendingRequest.Show = false;
                }
                #endregion
                break;
            case "SearchClan":
                #region SEARCH_CLAN
                // A null or empty result list shows the no-results text; old rows were already
                // destroyed before the first switch.
                if (sRewards.clanSearch == null)
                {
                    this.emptyText.text = App.T("allianceNoResults"); 
                    return;
                }

                if (sRewards.clanSearch.Count == 0)
                {
                    this.emptyText.text = App.T("allianceNoResults"); 
                    return;
                }

                // Builds Search-tagged rows the same way as the recommended rows, adding them to
                // mListSearch.
                foreach(ClanExtraData allianceInfo in sRewards.clanSearch)
                {
                    GameObject newGO;
                    newGO = (GameObject)GameObject.Instantiate (this.template);

                    AllianceSearchItem searchItem = newGO.GetComponent < AllianceSearchItem >();

                    if (searchItem)
                    {
                        searchItem.Init(allianceInfo, SearchTab.Search);
                        searchItem.allianceInfoBtn.onClick.AddListener(
                            delegate { this.ShowAlliance(searchItem._allianceInfo); }
                        );

                        if (!String.IsNullOrEmpty(this.pendingTeamID)
                            && this.pendingTeamID.CompareTo(allianceInfo._id) == 0)
                        {
                            searchItem.gameObject.SetActive(false);
                        }
                        else
                        {
                            searchItem.gameObject.SetActive(true);
                        }

                        searchItem.transform.SetParent(this.content, false);
                        this.mListSearch.Add (searchItem);
                    }

                }

                // Show proper items
                this.emptyPanel.SetActive(false);
                this.elementsPanel.SetActive(true);

                // Search rows are shown, while recommended rows sharing the container are hidden,
                // and the pending-request rule is applied again.
                this.Filter (SearchTab.Search);
                #endregion
                break;
        }
    }

    /// <summary>
    /// Destroys only search rows and empties their list; recommended rows stay. Returns at once if
    /// Start has not created the list yet.
    /// </summary>
    public void CleanSearch()
    {
        if (this.mListSearch == null) return;

        this.mListSearch.ForEach (delegate(AllianceSearchItem item) {
            GameObject.Destroy(item.gameObject);
        });

        this.mListSearch.Clear();
    }
    #endregion
}
