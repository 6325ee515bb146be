/*
 * Runs the player profile panel. Each time it is enabled it copies the sound, music and
 * notification settings, level, name and XP progress into the UI, and it shows whether Facebook
 * and Google Play are signed in. The toggle handlers write the settings back, save them and
 * reapply them through the network runner. The avatar grid is built from the hero list on the
 * first open only. Picking an avatar sends a "setAvatar" query, and SyncAvatar later commits the
 * choice when the new sprite is delivered. The Facebook and Google buttons switch between signing
 * in and signing out, and their callbacks chain into server authentication.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Core;
using Core.Class;
using Core.Class.Heroes;
using SaveGame = Core.Class.SaveGame;
using Core.Network;
using Facebook.Unity;

public class PlayerConfigManager : MonoBehaviour {

	[Header("Prefab References")]
	public GameObject mainDialog;
	public GameObject avatarDialog;
	public Transform avatarsContent;
	public GameObject avatarTemplate;
	public AvatarScript avatarFB;
	public Image mainAvatar;
	public Image facebook;
	public Image google;
	public Toggle sound;
	public Toggle music;
	public Toggle notifications;
	public Text playerLvl;
	public Text playerName;
	public Slider playerXP;
	public Text xpText;
	/// <summary>
	/// Backing value for XPValue. Change it only through the property, so the label and the slider
	/// stay in step.
	/// </summary>
	private int xpValue = 0;
	public bool editingName = false;

	[Header("Notifications Info")]
	public Image icon_gameCenter;
	public Image icon_googlePlay;

    //Info
    private Text facebookStatus;
    private Text googleStatus;

    private Sprite greenButton;
    private Sprite redButton;

    /// <summary>
    /// True only while OnEnable runs. The toggle handlers check it, so setting isOn there does not
    /// play a click, save settings or send analytics.
    /// </summary>
    private bool enabling = false;

    //Avatars
    private List<HeroBasicInfo> heroCollection;
    /// <summary>
    /// After the first FillAvatars the grid exists. Later opens only reselect the current avatar
    /// and recheck the locks.
    /// </summary>
    private bool avatarsInitialized = false;
    /// <summary>
    /// Set when the FB avatar is picked while logged out, so FBGameSparksAuthenticate sends
    /// setAvatar once login succeeds. Both login outcomes clear it.
    /// </summary>
    private bool settingFBAvatar = false;

    /// <summary>
    /// The status methods do nothing until Awake has cached the status labels and button sprites.
    /// </summary>
    private bool awake = false;
    /// <summary>
    /// avatarSelected is the avatar shown as current. avatarSelectedTemp is the candidate from
    /// SetAvatar, which SyncAvatar promotes to current.
    /// </summary>
    private AvatarScript avatarSelected;
    private AvatarScript avatarSelectedTemp;

    //Avatar Dictionary
    private Dictionary<string, AvatarScript> mAvatarDictionary;

    //Customs
    public int XPValue {
		get {return xpValue;}
		// Example: 40 sets the label to "40 %" and the slider to 40, so the slider's range must
		// use the same scale as nextProgress.
		set {
			xpValue = value;
			xpText.text = xpValue + " %";
			playerXP.value = xpValue;
		}
	}
	
	public void Awake() {
		this.awake = false;
        
        // Each social button's child Text holds its connected or disconnected label.
        facebookStatus = facebook.GetComponentInChildren<Text>();
        googleStatus = google.GetComponentInChildren<Text>();

        greenButton = Resources.Load<Sprite>("UI/BotonVerdeCuadrado");
        redButton = Resources.Load<Sprite>("UI/BotonRojoCuadrado");

        avatarsInitialized = false;
        settingFBAvatar = false;

        // Initialize AVATAR DICTIONARY
        this.mAvatarDictionary = new Dictionary<string, AvatarScript>();

        // From this point OnFacebookChangeStatus and OnGooglePlayChangeStatus take effect.
        this.awake = true;

        // Notification icons
        this.icon_gameCenter.gameObject.SetActive(false);
        this.icon_googlePlay.gameObject.SetActive(true);
    }

	/// <summary>
	/// Runs every time the panel is shown, so values changed elsewhere are reloaded.
	/// </summary>
	public void OnEnable () {
		this.enabling = true;

        sound.isOn = App.getSettings().SFXEnabled;
		music.isOn = App.getSettings().MusicEnabled;
		notifications.isOn = App.getSettings().NotificationsEnabled;

		string username = App.getNetworkManager().displayName;

		SaveGame.PlayerLevelInfo playerInfo = App.getSaveGame().getPlayerInfo();
		// getInfo turns level and raw XP into progress values, and only nextProgress is shown.
		GameConfig.XPInfo xpInfo = App.getGameConfigData().playerLeveling.getInfo(playerInfo.level, playerInfo.xp);

		playerLvl.text = playerInfo.level.ToString();
		// An empty display name falls back to the translated "guest".
		playerName.text = !string.IsNullOrEmpty(username) ? username : App.T("guest");
		XPValue = xpInfo.nextProgress;

		App.getAvatarCache().QueryAvatarInfo(App.getSaveGame().getPlayerID(), App.getSaveGame().getPlayerAvatar());

        // heroCollection keeps its previous list when the hero list is null. FillAvatars iterates
        // it on the first open.
        if (App.getHeroList() != null) {
            this.heroCollection = App.getHeroList().getHeroAvatars();
        }

        // Info
        this.OnFacebookChangeStatus(FB.IsInitialized && FB.IsLoggedIn);

        google.transform.parent.gameObject.SetActive(true);
        this.OnGooglePlayChangeStatus(PlayGamesPlatform.Instance.IsAuthenticated());

        this.enabling = false;
	}

	public void SoundCheck (bool newValue) {
		if (!enabling) {
			App.PlayUI(AudioCommon.sfx_shw_ui_light_click);

			App.getSettings().SFXEnabled = newValue;
            App.getSettings().Save();

            Core.Runner runner = App.getNetworkManager().GetRunner();
            // Without a runner the method returns before ApplySettings. In that case the analytics
            // event is not sent, although the setting is already saved.
            if (runner == null) {
                return;
            }
            runner.ApplySettings();

			Analytics.Send_OptionsChanged("sound", newValue.ToString());
		}
	}

	public void MusicCheck (bool newValue) {
		if (!enabling) {
			App.PlayUI(AudioCommon.sfx_shw_ui_light_click);

			App.getSettings().MusicEnabled = newValue;
            App.getSettings().Save();

            Core.Runner runner = App.getNetworkManager().GetRunner();
            if (runner == null) {
                return;
            }
            runner.ApplySettings();

			Analytics.Send_OptionsChanged("music", newValue.ToString());
		}
	}

	/// <summary>
	/// Unlike sound and music, there is no runner step here, so the analytics event is always sent.
	/// </summary>
	public void NotificationsCheck (bool newValue) {
		if (!enabling) {
			App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
			App.getSettings().NotificationsEnabled = newValue;
			App.getSettings().Save();

			Analytics.Send_OptionsChanged("notifications", newValue.ToString());
		}
	}

    /// <summary>
    /// AVATAR SELECTION
    /// </summary>
    public void OpenAvatarsDialog() {
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click);

        // Show Avatar Dialog
        this.mainDialog.SetActive(false);
        this.avatarDialog.SetActive(true);

        // Fill Avatars
        this.FillAvatars();
    }

    /// <summary>
    /// The first call clones avatarTemplate once per hero and marks the saved avatar as selected.
    /// Later calls return early after reselecting and relocking.
    /// </summary>
    private void FillAvatars() {
        if (this.avatarsInitialized) {
            //reselect previous avatar
            if (avatarSelected) {
                avatarSelected.Selected = true;
                // Starting "Claimed" at normalized time 1 jumps to the end of the animation, so
                // the avatar appears already claimed without playing it through.
                avatarSelected.animator.Play("Claimed", -1, 1);
            }
            // Check avatar locks
            this.CheckAvatarsLock();
            return;
        }

        // Despite its name, this becomes true when any avatar matches the saved one, FB or hero.
        // After that no further avatar is checked.
        bool selectedAvatarFB = false;
        foreach(HeroBasicInfo hb in this.heroCollection) {
            GameObject avatarObject = GameObject.Instantiate(avatarTemplate);
            AvatarScript avatar = avatarObject.GetComponent<AvatarScript>();

            // The lambda captures this iteration's local avatar, so each button selects its own
            // avatar.
            avatarObject.GetComponent<ButtonEx>().onClick.AddListener(() => { SetAvatar(avatar); });

            avatar.Init(hb);

            // Add Avatar to Dictionary
            this.mAvatarDictionary.Add(avatar.key, avatar);

            HandleAvatarLock(avatar, hb);

            avatar.transform.SetParent(avatarsContent, false);

            if (!selectedAvatarFB) {
                string avatarName = App.getSaveGame().getPlayerAvatar();
                if (!string.IsNullOrEmpty(avatarName)) {
                    // A saved name containing this substring selects the separate avatarFB instead
                    // of a hero avatar.
                    if (avatarName.Contains("ZB03")) {
                        avatarFB.Selected = true;
                        avatarFB.animator.Play("Claimed", -1, 1);
                        avatarSelected = avatarFB;
                        selectedAvatarFB = true;
                    }
                    else {
                        //eg. "ZB01_-1"
                        string[] heroAvatarInfo = avatarName.Split(new char[] { '_' });
                        string keyHero = heroAvatarInfo[0];
                        //get the evolve number or -1
                        int evolveNumber = (heroAvatarInfo.Length <= 1) ? -1 : Convert.ToInt32(heroAvatarInfo[1]);

                        if ((hb.key.CompareTo(keyHero) == 0) && (hb.evolve == evolveNumber)) {
                            avatar.Selected = true;
                            avatar.animator.Play("Claimed", -1, 1);
                            avatarSelected = avatar;
                            selectedAvatarFB = true;
                        }
                    }
                }
            }            
        }

        // Clones keep the template's active state from when they were made. Hiding the template
        // afterwards only hides the template itself.
        avatarTemplate.SetActive(false);

        this.avatarsInitialized = true;
    }

    private void HandleAvatarLock(AvatarScript avatar, HeroBasicInfo hero) {
        // LOCK HANDLING
        if (App.getSaveGame().HaveAvatar(hero)) {
            // Owned avatars get their full-colour icon and are selectable.
            avatar.icon.color = Color.white;
            avatar.Locked = false;
        }
        else {
            // An alpha of 0 makes the icon fully transparent, and Locked makes SetAvatar refuse
            // it.
            avatar.icon.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
            avatar.Locked = true;
        }
    }

    /// <summary>
    /// Ownership can change after the grid is built, so every reopen re-applies HandleAvatarLock.
    /// </summary>
    private void CheckAvatarsLock() {
        // Recheck all avatar locks
        foreach (HeroBasicInfo hb in this.heroCollection) {
            AvatarScript avatar;
            if (mAvatarDictionary.TryGetValue(hb.key + "_" + hb.evolve, out avatar)) {
                this.HandleAvatarLock(avatar, hb);
            }
        }
    }

    public void SetAvatar(AvatarScript avatar) {
        // Check Locked Avatar
        if (avatar.Locked) {
            // A locked avatar only shows a modal. No sound is played and nothing is sent.
            App.ShowModalPanel(App.T("avatar"), App.T("avatarLocked"), ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        // Check Same Avatar que ya tienes
        if (this.avatarSelected != null) {
            // Choosing the current avatar again does nothing.
            if (this.avatarSelected.key.CompareTo(avatar.key) == 0) return;
        }

        App.PlayUI(AudioCommon.ui_generic_click);

        string newAvatar = string.Empty;

        // 1. Handle FB Avatars
        if (avatar.key.CompareTo("FB") == 0) {
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.social, "avatarFB");

            // Check if we are connected to FB
            if (!FB.IsInitialized || !FB.IsLoggedIn) {
                this.settingFBAvatar = true;
                StartCoroutine(iFacebookLogin(true));
            }
            else {
                newAvatar = "FB";
            }
        }
        else {
            // Example: hero key "ZB01" at evolve 2 is sent as "ZB01_2", the form FillAvatars
            // parses back.
            newAvatar = avatar.hb.key + "_" + avatar.hb.evolve;
        }

        // Stored even while a FB login is pending, so SyncAvatar can promote it later.
        this.avatarSelectedTemp = avatar;
        
        if (!string.IsNullOrEmpty(newAvatar)) {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("id", newAvatar);
            App.getNetworkManager().queryEvent("setAvatar", param, newAvatar, 0.2f);

            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "avatar-" + newAvatar);
        }
    }

    /// <summary>
    /// Deselects the old avatar, promotes the pending one with the "Claimed" trigger, shows the new
    /// sprite and passes the avatar image to the runner. avatarSelectedTemp is not cleared, so a
    /// repeated call selects the same avatar again.
    /// </summary>
    public void SyncAvatar(Sprite newSprite) {
        // Desseleccionamos Anterior
        if( this.avatarSelected != null) {
            this.avatarSelected.Selected = false;
        }

        // Seleccionamos Actual
        if (this.avatarSelectedTemp != null) {
            this.avatarSelected = this.avatarSelectedTemp;
            this.avatarSelected.Selected = true;
            this.avatarSelected.animator.SetTrigger("Claimed");
        }

        // Sync the Avatar Image
        this.mainAvatar.sprite = newSprite;
        // GetRunner is not null-checked here, unlike in the toggle handlers.
        App.getNetworkManager().GetRunner().OnAction("avatarSetup", mainAvatar.gameObject);
    }
    #region FACEBOOK
    /// <summary>
    /// On error the result is only logged. Otherwise the whole texture becomes a sprite with a
    /// centred pivot.
    /// </summary>
    public void MyPictureInitCallback (IGraphResult result) {
		if(!string.IsNullOrEmpty(result.Error)) {
			Debug.Log(result.Error);
		} else if (result.Texture != null) {
			Sprite sprite = Sprite.Create(result.Texture, new Rect (0, 0, result.Texture.width, result.Texture.height), new Vector2 (0.5f, 0.5f));
			mainAvatar.sprite = sprite;
		}
	}
	#endregion

	/// <summary>
	/// Reloads the name without the "guest" fallback that OnEnable uses.
	/// </summary>
	public void SetName () {
		editingName = false;
		playerName.text = App.getNetworkManager().displayName;
	}

	/// <summary>
	/// Closes in two levels. Returns false when only the avatar dialog was closed, and true when
	/// the whole panel was hidden.
	/// </summary>
	public bool Close () {
		// Cerramos solo el dialog de avatar
		if (avatarDialog.activeInHierarchy) {
			avatarDialog.SetActive(false);
			this.mainDialog.SetActive(true);
			return false;
		}

		// Cerramos completamente el profile
		this.gameObject.SetActive(false);
		return true;
	}

    #region INFO
    #region SOCIAL REDS
    /// <summary>
    /// Before Awake it does nothing, and any exception is swallowed.
    /// </summary>
    public void OnFacebookChangeStatus(bool isConnected) {
        try {
            if (this.awake) {
                if (isConnected) {
                    facebook.sprite = greenButton;
                    facebookStatus.text = App.T("connected");
                }
                else {
                    facebook.sprite = redButton;
                    facebookStatus.text = App.T("disconnected");
                }
            }
        }
        catch (Exception) { }
    }

    public void FacebookLogin(bool fbSync = false) {
        StartCoroutine(iFacebookLogin(fbSync));
    }

    /// <summary>
    /// Initializes FB first if needed and waits for that. If FB is still uninitialized, login is
    /// skipped but analytics is still sent.
    /// </summary>
    IEnumerator iFacebookLogin(bool fbSync) {
        if (!FB.IsInitialized) {
            yield return StartCoroutine(App.getNetworkManager().iFacebookInit());
        }

        if (FB.IsInitialized) {
            if (!FB.IsLoggedIn) {
                FB.LogInWithReadPermissions(
                    new string[] { "email", "user_friends" },
                    this.FBGameSparksAuthenticate
                );
            }
            else {
                // Logout from FB
                if (!fbSync) App.getNetworkManager().FacebookLogout();
            }
        }

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.social, "FB");
    }

    /// <summary>
    /// Success is judged by FB.IsLoggedIn rather than by fbResult. A pending FB avatar is set
    /// before server authentication starts.
    /// </summary>
    private void FBGameSparksAuthenticate(ILoginResult fbResult) {
        if (FB.IsLoggedIn) {
            if (this.settingFBAvatar) {
                // Set Avatar
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("id", "FB");
                App.getNetworkManager().queryEvent("setAvatar", param, "FB", 0.2f);
                Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "avatar-FB");
                this.settingFBAvatar = false;
            }

            // GameSparks Authentication
            App.getNetworkManager().FacebookAuthentication("facebookGetInfo", true);
        }
        else {
            // Any failed login drops the pending FB avatar. Only a result with an error text shows
            // the modal, so a plain cancel is just logged.
            this.settingFBAvatar = false;
            if (fbResult.Cancelled) {
                Debug.Log("User cancelled login");
            }
            if (!string.IsNullOrEmpty(fbResult.Error)) {
                App.ShowModalPanel(App.T("error"), App.T("facebookError"), ModalPanelManager.Avatar.COLONELERROR);
            }
        }
    }

    public void OnGooglePlayChangeStatus(bool isConnected) {
        try {
            if (this.awake) {
                if (isConnected) {
                    google.sprite = greenButton;
                    googleStatus.text = App.T("connected");
                }
                else {
                    google.sprite = redButton;
                    googleStatus.text = App.T("disconnected");
                }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Acts as a toggle: it signs in when not authenticated, and otherwise signs out.
    /// </summary>
    public void GoogleLogin() {
        bool playPlatformStatus = PlayGamesPlatform.Instance.IsAuthenticated();

        if (!playPlatformStatus) {
            Debug.Log("<b>PLATFORM SOCIAL</b> NOT Authenticated:\nPlayerConfigManager call to Social.localUser.Authenticate...");
            Social.localUser.Authenticate(this.AuthPlatformSocialCallback);
        }
        else {
            Debug.Log("<b>PLATFORM SOCIAL</b> ALREADY Authenticated:\nPlayerConfigManager call to GoogleLogout()...");
            App.getNetworkManager().GoogleLogout();
        }

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.social, "Google");
    }
    
    private void AuthPlatformSocialCallback(bool response) {
        // The debug flag turns the next callback into a failure.
        if (App.getNetworkManager().debug_FailNextQuery) {
            response = false;
        }

        // The auto-login choice is saved from the result, failures included.
        App.getNetworkManager().GoogleSaveAutoLogin(response);

        if (!response) {
            App.ShowModalPanel(App.T("error"), App.T("googlePlayError"), ModalPanelManager.Avatar.COLONELERROR);

            // On failure it signs out of the SDK and stops before requesting a server auth code.
            PlayGamesPlatform.Instance.SignOut();
            Debug.LogWarning("Failed to Authenticate with GooglePlay SDK");
            return;
        }

        // Get Auth Server
        App.getNetworkManager().GetServerAuthCodePlatformSocial(PlayerConfig_ServerAuthCodeGooglePlayCallback);
    }

    /// <summary>
    /// Success with a code stores the code and starts authentication. Success with an empty code is
    /// only logged, with no logout or modal. Every other status, including the two named cases,
    /// logs out and shows the error.
    /// </summary>
    private void PlayerConfig_ServerAuthCodeGooglePlayCallback(CommonStatusCodes status, string code) {     
        if (App.getNetworkManager().debug_FailNextQuery) {
            status = CommonStatusCodes.ApiNotConnected;
        }

        switch (status) {
            case CommonStatusCodes.Success:
                // Check null code: Access point for certain Google devices (if not get it... return error and signout?)
                if (!string.IsNullOrEmpty(code)) {
                    // Set AuthCode
                    App.getNetworkManager().SetGoogleAuthCode(code);

                    // Try to login with PlatformSocial account
                    App.getNetworkManager().PlatformSocial_Authentication("googleGetInfo", true);
                }
                else {
                    Debug.LogWarning("GOOGLE PLAY AuthCode NULL!");
                }
                break;
            case CommonStatusCodes.ApiNotConnected:
            case CommonStatusCodes.AuthApiInvalidCredentials:
            default:
                Debug.Log("PLATFORM SOCIAL AuthCode Error: " + status);
                App.getNetworkManager().GoogleLogout();

                App.ShowModalPanel(App.T("error"), App.T("googlePlayError"), ModalPanelManager.Avatar.COLONELERROR);
                break;
        }
    }
    #endregion
    #endregion
}
