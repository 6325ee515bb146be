/*
 * Displays one row of either an alliance member list or a join-request list. The first Init
 * overload fills position, rank and points for a member. The second hides position, rank and
 * points and shows the request panel instead. SetRank changes a member's rank both on its
 * SocialPlayer and in the row.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class AllianceMemberItem : MonoBehaviour
{
    public Text position;
    public Image avatar;
    public Image rankIcon;
    public Text playerName;
    public Text level;
    public Text rank;
    public Text points;
    public GameObject pointsPanel;
    public GameObject requestPanel;

    public ButtonEx infoBtn;

    public SocialPlayer _memberInfo;
    public AllianceManager.AllianceRanks _rank;
    /// <summary>
    /// Records which list this row belongs to. The member overload of Init always sets it to
    /// Members.
    /// </summary>
    public AllianceMembersManager.MembersTab _type;

    public void Init(SocialPlayer member, AllianceManager.AllianceRanks memberRank, int pos)
    {
        _memberInfo = member;
        _rank = memberRank;
        _type = AllianceMembersManager.MembersTab.Members;

        position.text = pos.ToString();
        playerName.text = member.displayName;

        level.text = App.T("level") + " " + member.scriptData.sharedInfo.level;

        rankIcon.sprite = Util.getAllianceRankSprite(memberRank);
        // The translation key is the lowercased rank name, so Captain looks up "captain".
        rank.text = App.T(memberRank.ToString().ToLowerInvariant());
        // N0 adds the culture's digit grouping with no decimals. For example, 12345 displays as
        // "12,345" in an English culture.
        points.text = member.scriptData.sharedInfo.clanPoints.ToString("N0", App.getCultureInfo());
    }

    public void Init(SocialPlayer playerRequest, AllianceMembersManager.MembersTab type)
    {
        _memberInfo = playerRequest;
        _type = type;
        playerName.text = playerRequest.displayName;
        level.text = App.T("level") + " " + playerRequest.scriptData.sharedInfo.level;

        // Hides the parent of the position text, which takes its whole container out of the row.
        position.transform.parent.gameObject.SetActive(false);
        rank.gameObject.SetActive(false);
        rankIcon.gameObject.SetActive(false);

        pointsPanel.SetActive(false);
        requestPanel.SetActive(true);
    }

    public void SetRank(AllianceManager.AllianceRanks memberRank)
    {
        // The new rank is also written into the SocialPlayer this row holds, not just shown in the
        // row.
        _memberInfo.rank = memberRank;
        _rank = memberRank;
        rank.text = App.T(_rank.ToString().ToLowerInvariant());
        rankIcon.sprite = Util.getAllianceRankSprite(memberRank);
    }
}
