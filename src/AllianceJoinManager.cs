/*
 * Shows another alliance's details before the player joins it. UpdateInfo stores the
 * ClanExtraData, fills the info texts, activates the panel and opens the Info tab. UpdateInfo must
 * run before ShowMembers, Join or Report, because they read that stored data. Choosing the Members
 * tab calls ShowMembers. If ClanManager has no members cached, it sends a query and shows a
 * searching message. When the GetClanMembers reply reaches SyncUI, the alliance is cached and
 * ShowMembers runs again, this time building one row per member from the template. userDictionary
 * links each member id to its row's avatar image, so OnAvatarUpdated can swap the sprite when an
 * avatar arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllianceJoinManager : MonoBehaviour
{
    #region Enum

    /// <summary>
    /// Selects which of the two panels, Info or Members, SwitchTab makes visible.
    /// </summary>
    public enum JoinTab
    {
        Info,
        Members
    };

    #endregion

    #region Attributes

    public AllianceManager allianceManager;

    public GameObject infoSelected;
    public GameObject membersSelected;

    public ButtonEx infoBtn;
    public ButtonEx membersBtn;

    public GameObject infoPanel;
    public GameObject membersPanel;
    public GameObject elementsPanel;

    public Text searchingText;

    public GameObject template;
    public Transform content;

    public Image emblem;
    public Text pointsText;

    public Text allianceName;
    public Text allianceMembers;
    public Text allianceType;
    public Text allianceMsg;

    /// <summary>
    /// Rows built for the alliance in _lastIdShown. CleanMembers destroys them and empties the list
    /// before a rebuild.
    /// </summary>
    private List<AllianceMemberItem> mListMembers;
	/// <summary>
	/// Keyed by member id and written with the indexer, so a repeated id keeps the image of the
	/// latest row built for it.
	/// </summary>
	private Dictionary<string,Image> userDictionary;

    #endregion

    /// <summary>
    /// Set by UpdateInfo. ShowMembers, Report and Join all read its _id or other fields.
    /// </summary>
    ClanExtraData _allianceInfo;

    /// <summary>
    /// Id of the alliance whose rows currently fill content. It lets ShowMembers reuse the rows
    /// when the Members tab is reopened for the same alliance.
    /// </summary>
    string _lastIdShown;

    #region Methods

    // Use this for initialization
    public void Start()
    {
        // Clearing first leaves each button with exactly one listener, which switches to its own
        // tab.
        infoBtn.onClick.RemoveAllListeners();
        infoBtn.onClick.AddListener(() => SwitchTab(JoinTab.Info));
        membersBtn.onClick.RemoveAllListeners();
        membersBtn.onClick.AddListener(() => SwitchTab(JoinTab.Members));

        // The template stays hidden. Only the copies made in ShowMembers are activated and shown.
        template.SetActive(false);
        mListMembers = new List<AllianceMemberItem>();
		userDictionary = new Dictionary<string,Image>();
    }

    public void OnEnable()
    {
        allianceManager.SyncTitle("join");
    }

    /// <summary>
    /// Passing initialized as false skips the click sound. UpdateInfo does this because its tab
    /// change is not a user click.
    /// </summary>
    public void SwitchTab(JoinTab tab, bool initialized = true)
    {
        if (initialized)
            Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_general_click);
        switch (tab)
        {
            case JoinTab.Info:
                infoSelected.SetActive(true);
                membersSelected.SetActive(false);
                infoPanel.SetActive(true);
                membersPanel.SetActive(false);
                break;
            case JoinTab.Members:
                infoSelected.SetActive(false);
                membersSelected.SetActive(true);
                infoPanel.SetActive(false);
                membersPanel.SetActive(true);
                // Each visit to the Members tab checks the cache again, so a reply that arrived
                // while the Info tab was open is shown.
                ShowMembers();
                break;
        }
    }

    public void UpdateInfo(ClanExtraData allianceInfo)
    {
        _allianceInfo = allianceInfo;

        emblem.sprite = Core.Util.getEmblemSprite(allianceInfo.emblemID);

        pointsText.text = allianceInfo.points.ToString("N0", Core.App.getCultureInfo());

        allianceName.text = allianceInfo.teamName;
        // For example, 12 cached members with a maxMembers of 50 displays "12/50".
        allianceMembers.text = allianceInfo.cachedMembers + "/" +
                               Core.App.getGameConfigData().clan.maxMembers;
        // The translation key ends with the integer value of mode, so mode 2 looks up
        // "allianceType2".
        allianceType.text = Core.App.T("allianceType" + (int) allianceInfo.mode);
        allianceMsg.text = allianceInfo.info;

        gameObject.SetActive(true);
        SwitchTab(JoinTab.Info, false);
    }

    public void ShowMembers()
    {
        // A null or empty result means this alliance's members are not cached yet.
        var clanMembers = ClanManager.getAllianceMembers(_allianceInfo._id);

        if (clanMembers == null || clanMembers.Count == 0)
        {
            // The reply comes back through AllianceManager.OnNetworkResponse to SyncUI, which
            // calls ShowMembers again once the data is stored.
            ClanManager.queryGetClanMembers(_allianceInfo._id);
            elementsPanel.SetActive(false);
            searchingText.gameObject.SetActive(true);
            searchingText.text = Core.App.T("allianceSearchingMembers");
        }
        else
        {
            // Rows are rebuilt only when none have been shown yet or the alliance id has changed.
            // A CompareTo result of 0 means the ids are equal.
            if (string.IsNullOrEmpty(_lastIdShown) || _lastIdShown.CompareTo(_allianceInfo._id) != 0)
            {
                CleanMembers();
                _lastIdShown = _allianceInfo._id;

                for (var i = 0; i < clanMembers.Count; ++i)
                {
                    SocialPlayer member = clanMembers[i];

                    // A skipped null entry still advances i, so later members keep their list
                    // positions. For example, a null at index 1 makes the next member show
                    // position 3.
                    if (member == null)
                        continue;

                    var newMember = Instantiate(template);
                    AllianceMemberItem memberItem = newMember.GetComponent<AllianceMemberItem>();
                    if (memberItem)
                    {
                        memberItem.Init(member, member.rank, i + 1);
                        // memberItem is declared inside the loop, so each lambda captures its own
                        // row and opens that row's player.
                        memberItem.infoBtn.onClick.AddListener(() => ShowMemberInfo(memberItem));
                        memberItem.gameObject.SetActive(true);
                        // Passing false keeps the prefab's local layout values instead of
                        // preserving its world position under the new parent.
                        memberItem.transform.SetParent(content, false);
                        userDictionary[member.id] = memberItem.avatar;

                        // The row's image is replaced later, when OnAvatarUpdated is called with
                        // this member's id.
                        Core.App.getAvatarCache().QueryAvatarInfo(member.id,member.scriptData.sharedInfo.avatar);

                        mListMembers.Add(memberItem);
                    }
                }
            }

            // The list is shown whether the rows were just rebuilt or kept from an earlier visit.
            elementsPanel.SetActive(true);
            searchingText.gameObject.SetActive(false);
        }
    }

    public void ShowMemberInfo(AllianceMemberItem item)
    {
        // PlayerDetailInfo.Open takes a source tag as the first element and the player id as the
        // second.
        const string source = "playerInfo";
        string userID = item._memberInfo.id;

        PlayerDetailInfo.Open(new[] {source, userID});
    }

    public void Report()
    {
        ReportManager.Open(_allianceInfo._id, _allianceInfo.teamName);
    }

    public void Join()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_generic_click);
        ClanManager.queryJoinClan(_allianceInfo._id);

        // Records the emblem and name of the requested alliance in ClanManager before the server
        // answers the join query.
        ClanManager.tempRequestInfo = new ClanExtraData(_allianceInfo.emblemID, _allianceInfo.teamName);
    }

    public void SyncUI(string command, Core.ServerRewards sRewards)
    {
        switch (command)
        {
            case "GetClanMembers":
                // Any missing part of the reply, including an empty member list or missing
                // officers, shows an error message and keeps the searching text visible.
                if (sRewards == null || sRewards.clan == null || sRewards.clan.owner == null ||
                    sRewards.clan.members == null || sRewards.clan.members.Count == 0 ||
                    sRewards.clan.extraData == null || sRewards.clan.extraData.officers == null)
                {
                    searchingText.text = Core.App.T("allianceSearchingMembersError");
                }
                else
                {
                    // Only the first reply for a teamId is stored, and later replies do not
                    // replace it. ShowMembers then reads the members back through ClanManager.
                    if (!ClanManager.mAllianceInfoDict.ContainsKey(sRewards.clan.teamId))
                        ClanManager.mAllianceInfoDict.Add(sRewards.clan.teamId, sRewards.clan);

                    ShowMembers();
                }
                break;
        }
    }

    public void CleanMembers()
    {
        if (mListMembers == null)
            return;

        // The GameObjects are destroyed, then the list is cleared so no destroyed row stays
        // referenced.
        mListMembers.ForEach(delegate(AllianceMemberItem item) { Destroy(item.gameObject); });
        mListMembers.Clear();
    }

	public void OnAvatarUpdated(string userID, Sprite newAvatar)
	{
		// Created here in case an avatar update arrives before Start has run.
		if (userDictionary == null) {
			userDictionary = new Dictionary<string,Image>();
		}
		Image avatarImg;
		// Ids with no row in this panel are ignored.
		if (userDictionary.TryGetValue (userID, out avatarImg)) {
			avatarImg.sprite = newAvatar;
		}
	}
    #endregion
}
