/*
 * Shows the player's own alliance profile from ClanManager.clan and lets commanders and captains
 * change its join mode and message. Start closes the alliance window through allianceManager if
 * the clan, its extraData or its members are missing. Otherwise it fills the texts and sets
 * EditPermission, whose setter switches between the read-only and edit panels. Each edit calls
 * ClanManager.queryUpdateClan, resending every current clan field except the one being changed.
 * The new value waits in tempRequestMode and requestEditing, or in tempMsg, until SyncUI applies
 * it to the UI and shows a toast. Quitting asks for confirmation in a modal before
 * ClanManager.queryExitClan is called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Core;
using UnityEngine.Events;

public class AllianceProfileManager : MonoBehaviour
{
    #region PUBLIC_VARS
    public AllianceManager allianceManager;

    // Profile Info
    public Text         allianceNameText;
    public Text         membersText;
    public Text         allianceTypeText;
    public ButtonEx     emblemBtn;
    public Image        emblem;
    public Text         pointsText;
    public Text         allianceMsgText;

    // Toggle Panels
    public GameObject   requestPanelGO;
    public GameObject   requestEditPanelGO;

    public GameObject   infoPanelGO;
    public GameObject   infoEditPanelGO;

    // Toggle Request Type
    public Toggle       requestToggle;
    public Text         requestLabelToggle;

    public Toggle       openToggle;
    public Text         openLabelToggle;

    // Edit Message
    public InputField   msgField;

    /// <summary>
    /// The setter keeps each read-only panel and its edit panel mutually exclusive. True shows the
    /// edit panels and enables the emblem button; false does the reverse. Only true copies the
    /// stored mode and message into the toggles and field, so setting false leaves their last
    /// values in place.
    /// </summary>
    public bool EditPermission
    {
        get
        {
            return this.editPermission;
        }
        set
        {
            this.editPermission = value;
            this.requestPanelGO.SetActive(!value);
            this.requestEditPanelGO.SetActive(value);

            this.infoPanelGO.SetActive(!value);
            this.infoEditPanelGO.SetActive(value);

            this.emblemBtn.interactable = value;

            if (value)
            {
                this.ToggleUpdate(ClanManager.clan.extraData.mode);
                this.msgField.text = ClanManager.clan.extraData.info;
            }
        }
    }
    #endregion

    #region MEMBER_VARS
    // Edit Permission
    private bool editPermission;

    // Toggle Variables
    private string tempMsg;
    /// <summary>
    /// Mode last picked in RequestChange; SyncUI reapplies it to the toggles once the update is
    /// confirmed.
    /// </summary>
    private ClanType tempRequestMode;
    /// <summary>
    /// Set only when RequestChange actually sends an update, and cleared by SyncUI, so the
    /// confirmation toast shows once per sent change.
    /// </summary>
    private bool requestEditing;
    #endregion

    #region UNITY_MONOBEHAVIOUR_METHODS
    /// <summary>
    /// Runs on every enable, not only the first, so the shared title switches back to the profile
    /// each time this panel is reopened.
    /// </summary>
    public void OnEnable()
    {
        this.allianceManager.SyncTitle ("profile");
    }

    public void Start()
    {
        // Each check closes the window before any field is read, because every later line in Start
        // dereferences clan, extraData or members.
        if (ClanManager.clan == null) {
            this.allianceManager.Close ();
            return;
        }

        if (ClanManager.clan.extraData == null) {
            this.allianceManager.Close ();
            return;
        }

        if (ClanManager.clan.members == null) {
            this.allianceManager.Close ();
            return;
        }

        this.emblem.sprite = Util.getEmblemSprite (ClanManager.clan.extraData.emblemID, true);
        this.pointsText.text = ClanManager.clan.extraData.points.ToString ("N0", App.getCultureInfo());
        this.allianceNameText.text  = ClanManager.clan.teamName;
        // A clan with 12 members and a configured maximum of 30 shows "12/30".
        this.membersText.text       = ClanManager.clan.members.Count.ToString()
                                    + "/"
                                    + App.getGameConfigData().clan.maxMembers;
        // The localization key is built from the enum's integer value, so a mode whose value is 1
        // reads the key "allianceType1".
        this.allianceTypeText.text  = App.T("allianceType" + ((int)ClanManager.clan.extraData.mode));
        this.allianceMsgText.text   = ClanManager.clan.extraData.info;

        string playerID = App.getSaveGame ().getPlayerID ();
        // Only commanders and captains get edit rights; assigning the property also switches the
        // panels and seeds the edit controls.
        this.EditPermission = ClanManager.isCommander(playerID)
            || ClanManager.isCaptain (playerID);

    }
    #endregion

    #region PUBLIC_METHODS
    // = = = Change Request Mode Methods = = = 
    public void RequestChange(bool selected)
    {
        // True means the request toggle was chosen, giving clanClosed; false gives clanOpen. The
        // chosen label gets the same highlight colour that ToggleUpdate uses, and the other label
        // turns white.
        if (selected)
        {
            this.tempRequestMode = ClanType.clanClosed;
            this.requestLabelToggle.color = new Color(0.95f, 0.78f, 0.0f);
            this.openLabelToggle.color = Color.white;
        }
        else
        {
            this.tempRequestMode = ClanType.clanOpen;
            this.requestLabelToggle.color = Color.white;
            this.openLabelToggle.color = new Color(0.95f, 0.78f, 0.0f);
        }

        // If request mode has changed
        if (this.tempRequestMode != ClanManager.clan.extraData.mode)
        {
            // A request is sent only when the chosen mode differs from the stored one. Team ID,
            // name, emblem and message are resent unchanged, so only the mode changes.
            // requestEditing tells SyncUI to confirm it.
            App.PlayUI(AudioCommon.ui_generic_click);
            this.requestEditing = true;
            ClanManager.queryUpdateClan(
                ClanManager.clan.teamId,
                ClanManager.clan.teamName,
                ClanManager.clan.extraData.emblemID,
                ClanManager.clan.extraData.info,
                this.tempRequestMode
                );
        }
    }

    /// <summary>
    /// Turns on the toggle that matches the mode and highlights its label. Any other ClanType value
    /// leaves both toggles untouched. tempRequestMode is not changed here.
    /// </summary>
    public void ToggleUpdate(ClanType mode)
    {
        switch (mode)
        {
            case ClanType.clanOpen:
                this.openToggle.isOn = true;
                this.openLabelToggle.color = new Color(0.95f, 0.78f, 0.0f);
                this.requestLabelToggle.color = Color.white;
                break;
            case ClanType.clanClosed:
                this.requestToggle.isOn = true;
                this.requestLabelToggle.color = new Color(0.95f, 0.78f, 0.0f);
                this.openLabelToggle.color = Color.white;
                break;
        }
    }

    public void EndEditMsg(string msg)
    {
        // Sends only when the edited text differs from the stored message; finishing an edit
        // without changes does nothing.
        if (ClanManager.clan.extraData.info.CompareTo(msg) != 0)
        {
            App.PlayUI(AudioCommon.ui_generic_click);

            // An empty msg is still sent to the server, but SyncUI skips an empty tempMsg, so that
            // case gets no label update or toast.
            this.tempMsg = msg;

            Analytics.newClanMsg = msg;

            ClanManager.queryUpdateClan(
                ClanManager.clan.teamId,
                ClanManager.clan.teamName,
                ClanManager.clan.extraData.emblemID,
                msg,
                ClanManager.clan.extraData.mode
                );
        }
    }

    // = = = Emblems = = = 
    public void OpenEmblems()
    {
        // Opens the shared emblem picker starting from the current emblem ID.
        this.allianceManager.OpenEmblems (ClanManager.clan.extraData.emblemID, false);
    }

    /// <summary>
    /// Changes only the displayed sprite; the emblem ID stored on ClanManager.clan is not touched
    /// here.
    /// </summary>
    public void SyncEmblem(int emblemID)
    {
        this.emblem.sprite = Util.getEmblemSprite (emblemID, true);
    }
    // = = = = = = = = = = = = 

    public void SyncUI()
    {
        // The mode change and the message change are handled independently. Each flag or value is
        // cleared after use, so a later SyncUI call does not repeat its toast.
        if (this.requestEditing)
        {
            this.requestEditing = false;
            this.ToggleUpdate (this.tempRequestMode);
            ToastManager.Show(App.T("allianceRequestUpdated"));
        }

        if (!String.IsNullOrEmpty (this.tempMsg))
        {
            this.allianceMsgText.text = this.tempMsg;
            this.tempMsg = null;
            ToastManager.Show(App.T("allianceMsgUpdated"));
            Analytics.Send_ClanEdit();
        }
    }

    /// <summary>
    /// The default call only opens the confirmation modal. Its "yes" callback calls this method
    /// again with false, which skips the modal and sends the exit request. "No" has no callback.
    /// </summary>
    public void QuitAlliance(bool checkConditions=true)
    {
        if (checkConditions)
        {
            App.ShowModalPanel(
                App.T("alliance"), 
                App.T("allianceQuitConfirm"),
                App.T("yes"), () => { QuitAlliance(false); },
                App.T("no"),  null,
                ModalPanelManager.Avatar.COLONEL,
                string.Empty,
                "cancel"
            );
            return;
        }

        ClanManager.queryExitClan();
    }
    #endregion
}
