/*
 * One row of the alliance finder list. Init stores the alliance data and the tab the row belongs
 * to, then fills in the emblem, name, localized join type, member count and points.
 * AllianceSearchManager reads the two stored fields to filter rows and to open an alliance's
 * details.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class AllianceSearchItem : MonoBehaviour
{
    #region PUBLIC_VARS
    public Image    emblem;
    public Text     allianceNameText, requestTypeText;
    public Text     membersText;
    public Text     clanPointsText;
    public ButtonEx allianceInfoBtn;
    #endregion

    #region MEMBER_VARS
    /// <summary>
    /// Public so AllianceSearchManager can compare its _id with the pending request and pass it to
    /// ShowAlliance when the row's button is clicked.
    /// </summary>
    public ClanExtraData                _allianceInfo;
    /// <summary>
    /// Decides which tab's filter shows this row.
    /// </summary>
    public AllianceSearchManager.SearchTab _type;
    #endregion

    #region PUBLIC_METHODS
    public void Init(ClanExtraData allianceInfo, AllianceSearchManager.SearchTab type)
    {
        // Cache info
        this._allianceInfo  = allianceInfo;
        this._type          = type;

        // Data
        this.emblem.sprite              = Util.getEmblemSprite(allianceInfo.emblemID, false);
        this.allianceNameText.text      = allianceInfo.teamName;
        this.requestTypeText.text       = App.T("allianceType" + ((int)allianceInfo.mode));
        // Uses the member count carried in the search data, for example 8 with a maximum of 30
        // gives "8/30".
        this.membersText.text           = allianceInfo.cachedMembers 
                                        + "/" 
                                        + App.getGameConfigData().clan.maxMembers;
        this.clanPointsText.text        = allianceInfo.points.ToString("N0", App.getCultureInfo());
    }
    #endregion
}
