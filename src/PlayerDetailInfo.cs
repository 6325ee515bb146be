/*
 * Shows another player's profile in a runtime canvas. Open checks the parameters, stores them in a
 * static field, instantiates the canvas and registers it with the network manager. Start reads the
 * page type and player ID, sets up action buttons for clan members or join requests, and sends
 * "getPlayerInfo". OnNetworkResponse checks the reply and fills the panel through UpdateInfo, and
 * OnDestroy unregisters the component.
 */
using System.Collections.Generic;
using Core;
using Core.Class;
using Core.Class.Heroes;
using Core.Network;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDetailInfo : MonoBehaviour {
    [Header("Prefab References")]
    public GameObject close;
    public CharacterInfoModal heroInfoModal;
    public Image avatar;
    public Text nameText;
    public Text levelText;
    public Text firstDivision;
    public Text secondDivision;
    public Text thirdDivision;
    /// <summary>
    /// UpdateInfo indexes this list with each defender's position, so it needs at least as many
    /// entries as any player has defenders.
    /// </summary>
    public System.Collections.Generic.List<HeroSelectedItem> defenders;

    public GameObject infoPanel;
    public GameObject buttonsPanel;

    public GameObject emptyPanel;
    public Text emptyText;

    public ButtonEx leftBtn;
    public Image leftBtnImage;
    public Text leftBtnText;
    public ButtonEx rightBtn;
    public Image rightBtnImage;
    public Text rightBtnText;
    
    /// <summary>
    /// Carries the parameters from Open to Start of the created canvas. The field is static and
    /// shared, so Start reads whatever the latest Open stored.
    /// </summary>
    public static string[] s_openParams; // [0] page type (playerInfo / clanInfo / requestInfo), [1] player ID

    // ProfileID
    private string _playerID;

    /// <summary>
    /// Requires a non-null array with a non-empty element 1. Element 0 may be missing, and then
    /// Start shows no action buttons.
    /// </summary>
    public static void Open(string[] openParams) {
        if (openParams == null) return;
        if (openParams.Length == 0) return;
        if(string.IsNullOrEmpty(Util.TryGetValue<string>(openParams, 1))) return;

        s_openParams = openParams;

        // Create Player Canvas
        GameObject playerCanvas = Instantiate<GameObject>(VResources.Load<GameObject>("UI/Windows/PlayerInfoDetail/PlayerInfoCanvas"));
        playerCanvas.name = "Runtime - PlayerDetailInfo";

        // Init PlayerInfo
        PlayerDetailInfo playerDetail = playerCanvas.GetComponent<PlayerDetailInfo>();
        // Registration is skipped when the prefab lacks the component, and then no response
        // handler is set.
        if(playerDetail)
            App.getNetworkManager().SetPlayerDetailInfoManager(playerDetail);
    }

    // Use this for initialization
    public void Start () {
        App.PlayUI(AudioCommon.ui_appear_panel);

        _playerID = Util.TryGetValue<string>(s_openParams, 1);

        // Check if profile info
        if (Util.TryGetValue<string>(s_openParams, 0) == "playerInfo") {
            this.buttonsPanel.SetActive(false);
        }
        // Check if one of my clan mates
        else if (Util.TryGetValue<string>(s_openParams, 0) == "clanInfo") {
            this.buttonsPanel.SetActive(true);

            // Common
            this.leftBtnText.text = App.T("kickOut");
            this.leftBtn.onClick.AddListener(() => { Kick(); });
            this.leftBtnImage.sprite = VResources.Load<Sprite>("UI/BotonRojoCuadrado");
            this.leftBtnImage.color = new Color(1, 0.4f, 0.4f);

            // Captain
            if (ClanManager.isCaptain(_playerID)) {
                this.rightBtnText.text = App.T("demote");
                this.rightBtn.onClick.AddListener(() => { Demote(); });
                this.rightBtnImage.sprite = VResources.Load<Sprite>("UI/BotonRojoCuadrado");
            }
            // Soldier
            else if (ClanManager.isSoldier(_playerID)) {
                this.rightBtnText.text = App.T("promote");
                this.rightBtn.onClick.AddListener(() => { Promote(); });
                this.rightBtnImage.sprite = VResources.Load<Sprite>("UI/BotonVerdeCuadrado");
            }
        }
        // Check if one of my clan requestors
        else if (Util.TryGetValue<string>(s_openParams, 0) == "requestInfo") {
            this.buttonsPanel.SetActive(true);

            // Give values to our buttons
            this.leftBtnText.text = App.T("accept");
            this.rightBtnText.text = App.T("deny");

            this.leftBtn.onClick.AddListener(() => { AcceptRequest(); });
            this.rightBtn.onClick.AddListener(() => { DenyRequest(); });

            this.leftBtnImage.sprite = VResources.Load<Sprite>("UI/BotonVerdeCuadrado");
            this.rightBtnImage.sprite = VResources.Load<Sprite>("UI/BotonRojoCuadrado");
        }

        //Show No Info Panel
        this.emptyText.text = App.T("searchingPlayerInfo");

        // Query to Check the Player Info
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("id", _playerID);
        App.getNetworkManager().queryEvent("getPlayerInfo", param, _playerID);
    }

    /// <summary>
    /// Switches from the empty panel to the info panel and fills the name, level, badges and
    /// defenders, then asks the avatar cache for the player's avatar.
    /// </summary>
    public void UpdateInfo (PlayerInfo player) {
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "player");

        this.infoPanel.SetActive(true);
        this.emptyPanel.SetActive(false);

        // An empty name leaves the prefab's text in place.
        if (!string.IsNullOrEmpty(player.info.name)) this.nameText.text = player.info.name;
        this.levelText.text = App.T("level") + " " + player.info.level;

        // Badges show only when there are at least three. The first three go to the three division
        // labels and any extra ones are ignored.
        if(player.info.badges != null && player.info.badges.Count >= 3) {
            for (int i = 0; i < 3; i++) {
                if (i == 0) firstDivision.text = player.info.badges[i].ToString();
                if (i == 1) secondDivision.text = player.info.badges[i].ToString();
                if (i == 2) thirdDivision.text = player.info.badges[i].ToString();
            }
        }

        // A defender gets a working button only when it is present, has an id and info, and
        // HeroBasicInfo.Create accepts them. Any other case disables the button and its progress.
        for (int i = 0; i < player.defenders.Count; i++) {
            Core.Class.ArenaPlayer.ArenaPlayerDefender defender = player.defenders[i];
            HeroSelectedItem heroItem = this.defenders[i];
            ButtonProgress progress = heroItem.GetComponent<ButtonProgress>();
            ButtonEx button = heroItem.GetComponent<ButtonEx>();

            if (defender != null) {
                if (!string.IsNullOrEmpty(defender.id)) {
                    if (defender.info != null) {
                        HeroBasicInfo hinfo = new HeroBasicInfo();
                        if (hinfo.Create(defender.info, defender.id)) {
                            heroItem.Init(hinfo, false);
                            progress.disabled = true;

                            // The lambda captures this iteration's heroItem, so each button opens
                            // its own hero.
                            button.onClick.AddListener(() => { OnClickHero(heroItem); });
                        }
                        else {
                            button.interactable = false;
                            progress.disabled = true;
                        }
                    }
                    else {
                        button.interactable = false;
                        progress.disabled = true;
                    }
                }
                else {
                    button.interactable = false;
                    progress.disabled = true;
                }
            }
            else {
                button.interactable = false;
                progress.disabled = true;
            }
        }

        App.getAvatarCache().QueryAvatarInfo(player.info.userID, player.info.avatar);
    }

    /// <summary>
    /// Opens the hero modal only when the tutorial manager reports the Enemy event as expected. The
    /// close button is hidden until CloseCharacterInfoModal restores it.
    /// </summary>
    private void OnClickHero(HeroSelectedItem item) {
        App.PlayUI(AudioCommon.ui_appear_panel);

        if (App.getTutorialManager().expectedEvent(TutorialManager.Events.Enemy)) {
            this.close.SetActive(false);

            this.heroInfoModal.gameObject.SetActive(true);
            this.heroInfoModal.Init(item.heroInfo);

            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "enemy-" + item.heroInfo.key);
        }
    }

    public void CloseCharacterInfoModal() {
        this.close.SetActive(true);
        this.heroInfoModal.Close();
    }

    #region CLAN CALLBACKS
    /// <summary>
    /// The first call only asks for confirmation, with the shown name in the message. "yes" calls
    /// Kick(false), which sends the kick.
    /// </summary>
    public void Kick(bool checkCondition = true) {
        if (checkCondition) {
            App.ShowModalPanel(App.T("alliance"), App.T("allianceKickConfirm").Replace("{name}", nameText.text),
                App.T("yes"), () => { Kick(false); },
                App.T("no"), null,
                ModalPanelManager.Avatar.COLONEL, string.Empty, "cancel");
            return;
        }

        ClanManager.queryPlayerAction(ClanManager.clan.teamId, this._playerID, ClanPlayerAction.kick);
    }

    /// <summary>
    /// Refuses players who are already captains or when the officer limit is reached. Otherwise it
    /// asks to make the player an officer.
    /// </summary>
    public void Promote() {
        // They are already Captain, no promotion
        if (ClanManager.isCaptain(_playerID)) {
            App.ShowModalPanel(App.T("alliance"), App.T("allianceAlreadyCaptain"), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        // Max officers already
        if (ClanManager.maxOfficers()) {
            App.ShowModalPanel(App.T("alliance"), App.T("allianceMaxOfficers"), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        App.PlayUI(AudioCommon.ui_generic_click);
        ClanManager.queryPlayerAction(ClanManager.clan.teamId, this._playerID, ClanPlayerAction.officer);
    }

    /// <summary>
    /// Refuses players who are already soldiers. Otherwise it asks to set the player as a soldier.
    /// </summary>
    public void Demote() {
        //They already are a soldier
        if (ClanManager.isSoldier(_playerID)) {
            App.ShowModalPanel(App.T("alliance"), App.T("allianceAlreadySoldier"), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        App.PlayUI(AudioCommon.ui_generic_click);
        ClanManager.queryPlayerAction(ClanManager.clan.teamId, this._playerID, ClanPlayerAction.soldier);
    }

    /// <summary>
    /// Accept and deny send the same request with different response modes for this player's join
    /// request.
    /// </summary>
    public void AcceptRequest() {
        App.PlayUI(AudioCommon.ui_generic_click);
        ClanManager.queryJoinRequestResponse(ClanManager.clan.teamId, this._playerID, ClanJoinResponseMode.accepted);
    }

    public void DenyRequest() {
        App.PlayUI(AudioCommon.ui_generic_click);
        ClanManager.queryJoinRequestResponse(ClanManager.clan.teamId, this._playerID, ClanJoinResponseMode.denied);
    }
    #endregion

    /// <summary>
    /// Like the config panel, it closes the hero modal first, and only a later call destroys the
    /// canvas.
    /// </summary>
    public void Close() {
        if (this.heroInfoModal.gameObject.activeInHierarchy) {
            this.CloseCharacterInfoModal();
            return;
        }

        App.PlayUI(AudioCommon.ui_back_click);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Unregisters so the network manager stops holding this destroyed panel.
    /// </summary>
    public void OnDestroy() {
        App.getNetworkManager().SetPlayerDetailInfoManager(null);
    }

    /// <summary>
    /// Any error shows the translated error text in a modal. An empty uid, a missing reward, player
    /// info or inner info each leave "playerNoInfo" shown. Only a complete reply reaches
    /// UpdateInfo.
    /// </summary>
    public void OnNetworkResponse (string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward) {
        string error = response.Error;
        if (!string.IsNullOrEmpty(error)) {
            this.emptyText.text = App.T("playerNoInfo");
            App.ShowModalPanel(App.T("playerInfo"), string.Format(App.T(error)), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        if (string.IsNullOrEmpty(uid)) {
            this.emptyText.text = App.T("playerNoInfo");
            return;
        }

        // Update profile info
        if (sReward == null) {
            this.emptyText.text = App.T("playerNoInfo");
            return;
        }

        PlayerInfo playerInfo = sReward.playerInfo;
        if (playerInfo == null) {
            this.emptyText.text = App.T("playerNoInfo");
            return;
        }

        ArenaPlayer.ArenaPlayerInfo pInfoSmart = playerInfo.info;
        if (pInfoSmart == null) {
            this.emptyText.text = App.T("playerNoInfo");
            return;
        }

        this.UpdateInfo(playerInfo);
    }

    /// <summary>
    /// The userID argument is not checked, so any avatar update delivered here replaces the image.
    /// </summary>
    public void OnAvatarUpdated(string userID, Sprite newAvatar) {
        this.avatar.sprite = newAvatar;
    }
}
