/*
 * Central hub for server traffic, sign-in and scene changes; SetupCallBackGS notes that this
 * object is never destroyed. iQueryAuthentication waits for the GameSparks connection, registers
 * the device on first boot, then tries Google Play, Facebook and finally device credentials. Every
 * path ends in OnNetworkResponseEx, which sends the login event once authentication succeeds. Game
 * requests go through queryEvent, which tags the parameters and keeps the request in
 * currentRequest for the delayed spinner in Update and for RetryConnection. Replies are applied to
 * the save game and forwarded to whichever Runner, AllianceManager, PlayerDetailInfo or
 * ShopManager is registered.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;

using System.Text;

using AssetBundles;

using Core.Class.SaveGame;

using Assets;
using UI;

namespace Core.Network {
    /// <summary>
    /// Scene handlers are plain references registered by their own scenes and tested with Unity's
    /// implicit bool before each use, so a destroyed or missing handler is skipped rather than
    /// called. Login state, the pending request and the query history live here, so they carry over
    /// from one scene to the next.
    /// </summary>
    public class NetworkManager : MonoBehaviour {

        public static bool verbose = false;
        /// <summary>
        /// verboseInternal only gates LogGS; Log checks App.verbose instead, so the two flags
        /// switch different output.
        /// </summary>
        public static bool verboseInternal = false;
        /// <summary>
        /// Sent by queryRegisterPushToken after a successful authentication; while it is null or
        /// empty no push registration is attempted.
        /// </summary>
        public string pushToken;
        /// <summary>
        /// Maps event key plus uid (for example ArenaManager + getRanking_Top50) to the UTC seconds
        /// of the last successful reply. It is created lazily by checkSendOptimized and written by
        /// the response handlers only when it already exists, so no stamps are kept before the
        /// first optimized query.
        /// </summary>
        public static Dictionary<string, long> queryHistory;
        public ChatLog.Item chatPending;
        /// <summary>
        /// Looked up on this GameObject in Awake when unassigned, then kept disabled until
        /// EnableGameSparks turns it on.
        /// </summary>
        public GameSparksUnity GameSparkInstance;

        [HideInInspector]
        public string serverVersion;
        [HideInInspector]
        public string arenaVersion;

        [Header("Properties")]
        public GameObject background;
        public GameObject spinner;
        public GameObject modalDialog;
        /// <summary>
        /// Set true only by a successful googleLogin reply and cleared by GoogleLogout.
        /// </summary>
        public bool isSocialLoggedIn = false;

        [Header("Login Data")]
        public string displayName;
        /// <summary>
        /// Ordered enum: SetLoginStatus only moves it forward unless forced, and
        /// iQueryAuthentication keeps waiting while it is at or below DISCONNECTED. Failure paths
        /// assign it directly so they can move it backward.
        /// </summary>
        public LoginStatus loginStatus;
        public string playerId;
        public string userName;
        public string authToken;
        /// <summary>
        /// Counts MIGRATION statuses in authentication replies; the fifth one in a row shows the
        /// error panel and resets it to 0.
        /// </summary>
        public int migrationRetries = 0;  // retry count
        /// <summary>
        /// Reset to 0 when queryAuthentication starts and again after a successful authentication
        /// or login reply.
        /// </summary>
        public int retries; // retry count
        /// <summary>
        /// Per-request timeout in seconds; queryEvent passes it to GameSparks multiplied by 1000,
        /// so 30 becomes 30000 ms. Awake resets it to 30 and SetDebugTimeOutSeconds may change it.
        /// </summary>
        public double timeOutSeconds = 30;

        [Header("Debug")]
        public bool debug_FailNextQuery;

        // For retry connections
        private NetworkRequest currentRequest;
        /// <summary>
        /// Tracks whether ShowLoading last turned the spinner on, so Update calls ShowLoading(true)
        /// only once per request.
        /// </summary>
        private bool loadingShowing;
        /// <summary>
        /// facebook_initialized and facebook_failed are written by InitCallback and polled by
        /// iFacebookInit; neither is reset after it is set.
        /// </summary>
        private bool facebook_initialized = false;
        private bool facebook_failed = false;
        /// <summary>
        /// Holds iQueryAuthentication in its first-boot wait until the authentication branch sees
        /// uid DeviceFirstRegister and clears it.
        /// </summary>
        private bool DeviceFirstRegister_Wait;
        /// <summary>
        /// Scene-owned handlers that receive forwarded replies; each is replaced by its setter and
        /// may be null between scenes.
        /// </summary>
        private Runner runner;
        private AllianceManager allianceManager;
        private PlayerDetailInfo playerInfoManager;
        /// <summary>
        /// Logical name of the current screen: the scene name, or for overlay screens the resource
        /// name without "Screen" (MapScreen gives Map). SendForensic reports it, falling back to
        /// the active scene name when it is empty.
        /// </summary>
        public string internalSceneName;
        /// <summary>
        /// Event keys whose result data are applied to the save game in the generic response path.
        /// Start copies them into hasServerReward, which is only tested with Contains, so an entry
        /// that appears twice has no extra effect.
        /// </summary>
        public static string[] rewardsCommands = new string[] { "ArenaManager", "heroWiseUp", "combineCrystal", "lockHero",
            "expandHeroSlots", "claimQuest", "claimHero", "claimDailyReward", "continueGame", "claimInbox", "claimQuest",
            "RuneManager", "heroTraining"};
        private static List<string> hasServerReward = null;
        private bool isGameSparkAvailable;
        /// <summary>
        /// Registered by the shop screen; purchase replies are forwarded to it, and isShopActive
        /// checks that its GameObject is active in the hierarchy.
        /// </summary>
        private ShopManager shopOverlay;
        /// <summary>
        /// googlePlay_AuthCode is sent in the next GooglePlayConnectRequest. googlePlayResponse and
        /// googlePlayAuthenticated form the handshake between AuthPlatformSocialCallback and the
        /// wait loop in iQueryAuthentication.
        /// </summary>
        private string googlePlay_AuthCode;
        private bool googlePlayResponse;
        private bool googlePlayAuthenticated;
        /// <summary>
        /// Static realtime of the last pause, resume or Start; OnApplicationPause subtracts it to
        /// measure how long the app was in the background.
        /// </summary>
        private static float lastFocusTime = 0;
        public bool fbLikeRunning = false;
        public bool leftApp = false;
        /// <summary>
        /// Set by the googleLogin account-switch branch just before StartScreen reloads, so that
        /// the next iQueryAuthentication pass skips sign-in once and goes straight to queryLogin.
        /// </summary>
        public bool skip_authentication = false;

        /// <summary>
        /// Starts the Facebook SDK, then polls every 0.1 s until InitCallback reports success.
        /// Losing connectivity or a reported init failure shows an error panel and ends the
        /// coroutine early with facebook_initialized still false.
        /// </summary>
        public IEnumerator iFacebookInit() {
            if (App.verbose) Debug.Log("Facebook Init");
            FB.Init(InitCallback, OnHideUnity);

            while (!facebook_initialized) {
                if (Application.internetReachability == NetworkReachability.NotReachable) {
                    App.ShowModalPanel(App.T("networkError"), App.T("networkNoConnection"), ModalPanelManager.Avatar.COLONELERROR);
                    yield break;
                }

                if (facebook_failed) {
                    App.ShowModalPanel(App.T("error"), App.T("facebookError"), ModalPanelManager.Avatar.COLONELERROR);
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// SDK init callback; it only sets the flags that iFacebookInit is polling.
        /// </summary>
        private void InitCallback() {
            if (FB.IsInitialized) {
                facebook_initialized = true;
            }
            else {
                facebook_failed = true;
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }

        /// <summary>
        /// Called by the SDK when its own UI covers or uncovers the game. A timeScale of 0 freezes
        /// all scaled time, including WaitForSeconds waits, until it is set back to 1.
        /// </summary>
        private void OnHideUnity(bool isGameShown) {
            if (!isGameShown) {
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            }
            else {
                // Resume the game - we're getting focus again
                Time.timeScale = 1;
            }
        }

        // This function is called from PlayGames only! NOT from FB
        public void SetGoogleAuthCode(string code) {
            if (App.verbose) Debug.Log("SetGoogleAuthCode:" + code);
            // The stored code is consumed by the next GooglePlayConnectRequest and set back to
            // null by GoogleLogout.
            googlePlay_AuthCode = code;
        }

        /// <summary>
        /// Has two modes. googleGetInfo only asks the server, through the socialManager event,
        /// whether the local Google id already belongs to a player. Any other query sends a
        /// GooglePlayConnectRequest with the stored auth code. With skipLinkProfile true the
        /// request asks GameSparks not to link Google to the current player, and the uid
        /// GooglePlay_switch lets the reply handlers tell the two cases apart.
        /// </summary>
        public void PlatformSocial_Authentication(String query, bool skipLinkProfile = false) {
            if (query == "googleGetInfo") {
                Debug.Log("Send Google Play Get Info...");
                Dictionary<string, System.Object> p = new Dictionary<string, System.Object>();
                p.Add("command", "googleGetInfo");
                p.Add("params", Social.localUser.id);
                // A loadingThreshold of 0 shows the spinner almost at once: the first Update adds
                // deltaTime to a timer of 0, and the next Update finds it above 0.
                queryEvent("socialManager", p, "googleGetInfo", 0f);
                return;
            }

            if (query == "googleLogin") {
                // googleLogin is the sign-in the user started, so the spinner shows immediately;
                // the googleLogin reply branch in OnNetworkResponseEx hides it again.
                ShowLoading(true);
            }


            Debug.Log(String.Format("Send GameSpark PlatformSocial Authentication\nQuery GooglePlay: {0} (userName: {1})...", query, Social.localUser.userName));
            GooglePlayConnectRequest request = new GooglePlayConnectRequest()
                .SetCode(googlePlay_AuthCode)
                .SetRedirectUri("http://www.gamesparks.com/oauth2callback")
                .SetDisplayName(Social.localUser.userName)
                .SetSyncDisplayName(false)
                .SetDoNotLinkToCurrentPlayer(skipLinkProfile);

            // Both uids begin with GooglePlay, which is what the later StartsWith checks in the
            // authentication and error handlers test.
            string uid = !skipLinkProfile ? "GooglePlay" : "GooglePlay_switch";
            request.Send((response) => {
                OnNetworkResponse(query, response, uid);
            });
        }

        /// <summary>
        /// Clears the stored code and the social flag, signs out of Play Games and records False
        /// for auto-login, then tells the Runner if one is registered.
        /// </summary>
        public void GoogleLogout() {
            Debug.Log("PlatformSocial Logout.\n");
            googlePlay_AuthCode = null;
            isSocialLoggedIn = false;
            PlayGamesPlatform.Instance.SignOut();
            GoogleSaveAutoLogin(false);
            if (runner) {
                runner.OnAction("googleLogout", null);
            }
        }

        /// <summary>
        /// Writes "True" or "False" under the Google Play key. iQueryAuthentication tests only
        /// whether the key exists, not its value, so once this has run with either value automatic
        /// Google sign-in is skipped on later starts.
        /// </summary>
        public void GoogleSaveAutoLogin(bool mode) {
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_GOOGLEPLAY_KEY, mode.ToString());
            PlayerPrefs.Save();
        }

        public void UnlockGoogleAchievement(string uid) {
            StartCoroutine(iUnlockGoogleAchievement(uid));
        }

        /// <summary>
        /// Nothing is reported if the local user is not authenticated when the coroutine starts;
        /// otherwise it waits 8 seconds of scaled time and reports 100 percent progress, ignoring
        /// the success flag.
        /// </summary>
        IEnumerator iUnlockGoogleAchievement(string uid) {
            if (Social.localUser.authenticated) {
                yield return new WaitForSeconds(8f);
                Debug.Log("Unlocking Google Trophy: " + uid);
                Social.ReportProgress(uid, 100, (bool success) => { });
            }
        }

        // Intenta activar GameSparks
        public void EnableGameSparks() {
            // Turns on the component that Awake disabled and re-subscribes the callbacks; with no
            // instance it does nothing, so no GameSparks status events arrive.
            if (GameSparkInstance != null) {
                if (!GameSparkInstance.enabled) {
                    Debug.Log("<color=#00AA00><b>ENABLE GAMESPARK INSTANCE</b></color>");
                    GameSparkInstance.enabled = true;
                }
                SetupCallBackGS();
            }
        }

        /// <summary>
        /// Entry point for sign-in. It clears retries, wakes GameSparks and restarts
        /// iQueryAuthentication by name, because StopCoroutine with a string only stops coroutines
        /// that were started with that same string.
        /// </summary>
        public void queryAuthentication() {
            retries = 0;
            EnableGameSparks();
            StopCoroutine("iQueryAuthentication");
            StartCoroutine("iQueryAuthentication");
        }

        /// <summary>
        /// Exceptions from the reconnect are swallowed so that a failed attempt does not end the
        /// retry loop in iQueryAuthentication; the loop simply times out and tries again.
        /// </summary>
        public void ReconnectGS() {
            try {
                GS.Reconnect();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Full sign-in sequence. It waits for GameSparks, registers the device on the first boot,
        /// honours skip_authentication, then tries Google Play. Without a Google server code it
        /// falls back to FacebookAuthentication, which itself falls back to device credentials when
        /// Facebook is not logged in. Each request's reply lands in OnNetworkResponseEx, which
        /// continues with queryLogin.
        /// </summary>
        public IEnumerator iQueryAuthentication() {
            float AUTH_TIMEOUT = 10f;
            // timeOut loses 0.2 on each 0.25 s pass, so the first budget of 2 runs out after 11
            // passes, about 2.75 s. retryCount starts at 1, so the next budget is AUTH_TIMEOUT
            // (10, about 12.5 s) and every later one is 20 (about 25 s).
            float timeOut = 2f;
            int retryCount = 1;
            // The loop ends once OnGameSparksAvailable or OnGameSparksAuthenticated raises
            // loginStatus above DISCONNECTED; it has no overall limit and keeps retrying until one
            // of them does.
            while (loginStatus <= LoginStatus.DISCONNECTED) {
                timeOut -= 0.2f;
                if (timeOut < 0f) {
                    switch (retryCount) {
                        case 0:
                            timeOut = 5f;
                            break;
                        case 1:
                            timeOut = AUTH_TIMEOUT;
                            break;
                        default:
                            timeOut = AUTH_TIMEOUT * 2f;
                            break;
                    }
                    Debug.Log("<color=red>** GameSpark timeout, still without auth</color>");
                    // Each time-out forces DISCONNECTED, drops the connection, re-subscribes the
                    // callbacks and reconnects. The half-second wait keeps the disconnect and the
                    // reconnect apart.
                    loginStatus = LoginStatus.DISCONNECTED;
                    GS.Disconnect();
                    yield return new WaitForSeconds(0.5f);
                    SetupCallBackGS();
                    ReconnectGS();
                    retryCount++;
                }
                yield return new WaitForSeconds(0.25f);
            }

            // Runs once per install. NO_FIRST_BOOT is written only after the registration reply
            // has cleared DeviceFirstRegister_Wait in the authentication success branch. Until
            // that branch runs, the loop below keeps waiting.
            if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_NO_FIRST_BOOT)) {
                DeviceFirstRegister_Wait = true;
                RegistrationRequest newPlayerRequest = new RegistrationRequest();
                newPlayerRequest.SetDisplayName(getDefaultDisplayName());
                string user = App.getPlayerUUID();
                // The password is the last 15 characters of the UUID, upper-cased, the same rule
                // Authentication uses. A UUID shorter than 15 characters would make Substring
                // throw.
                string pass = user.Substring(user.Length - 15, 15).ToUpperInvariant();
                newPlayerRequest.SetUserName(user);
                newPlayerRequest.SetPassword(pass);
                newPlayerRequest.Send((response) => {
                    OnNetworkResponse("authentication", response, "DeviceFirstRegister");
                });
                Debug.Log("First Register Wait\n");
                while (DeviceFirstRegister_Wait) {
                    yield return new WaitForSeconds(0.1f);
                }
                PlayerPrefs.SetInt(Constants.PLAYER_PREFS_NO_FIRST_BOOT, 1);
                PlayerPrefs.Save();
                Debug.Log("<b><color=purple>*** Device First Registration Complete ***\n</color></b> user: " + App.getPlayerUUID());
            }

            // Consumed once: the flag is cleared before queryLogin, so the following sign-in goes
            // through the normal social checks again.
            if (skip_authentication) {
                Debug.Log("<b><color=purple>Skip Authentication (skip_authentication=true)</color></b>\n");
                skip_authentication = false;
                queryLogin();
                yield break;
            }

            bool doAutoLogin = true;
            googlePlayResponse = true;
            App.TraceTime("PlatformSocial Request Authenticate");
            // Only the presence of the key is tested. After any earlier Google attempt has stored
            // a result, the automatic path is off, googlePlayResponse stays true from above and
            // the wait loop below is skipped.
            if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_GOOGLEPLAY_KEY)) {
                Debug.Log("<b>PlatformSocial:</b>\nAUTO-LOGIN DISABLED(1.6.1+)");
                Debug.Log("<b>PlatformSocial:</b>\nAUTO-LOGIN DISABLED");
                doAutoLogin = false;
                googlePlayAuthenticated = false;
            }

            if (doAutoLogin) {
                Debug.Log("<b>PlatformSocial:</b>\nAUTOMATIC MODE");
                googlePlayResponse = false;
                // Authenticate answers asynchronously through AuthPlatformSocialCallback; the two
                // bare yields give it two frames before the polling loop starts logging.
                Social.localUser.Authenticate(AuthPlatformSocialCallback);
                yield return null;
                yield return null;
            }

            // Waits every 0.25 s until AuthPlatformSocialCallback sets googlePlayResponse; it has
            // no time limit.
            while (!googlePlayResponse) {
                Debug.Log("*Wait GooglePlayResponse....");
                yield return new WaitForSeconds(0.25f);
            }

            // An authenticated Google user still needs a server auth code for GameSparks. When the
            // code is empty the flow drops to Facebook, and from there to device credentials if
            // Facebook is not logged in.
            if (googlePlayAuthenticated) {
                string code = PlayGamesPlatform.Instance.GetServerAuthCode();
                if (string.IsNullOrEmpty(code)) {
                    Log("<b>! GooglePlay authenticated, but NO server authCode yet... Switch to FaceBook...</b>");
                    FacebookAuthentication("authentication", false);
                    yield break;
                }
                // GetServerAuthCodePlatformSocial calls back synchronously. The code was just
                // checked to be non-empty, so the callback receives Success and sends the Google
                // connect request.
                App.getNetworkManager().GetServerAuthCodePlatformSocial(ServerAuthCodePlatformSocialCallback_Auto);
            }
            else {
                Log("<b>PlatformSocial NOT authenticated. Switch to FaceBook...</b>");
                FacebookAuthentication("authentication", false);
            }
        }

        /// <summary>
        /// Records the Play Games sign-in result for the wait loop in iQueryAuthentication and
        /// stores it as the auto-login preference; a failed result also signs out so no half-open
        /// session remains.
        /// </summary>
        private void AuthPlatformSocialCallback(bool response) {
            if (debug_FailNextQuery) {
                response = false;
            }
            if (!response) {
                PlayGamesPlatform.Instance.SignOut();
            }
            Debug.Log("AUTHENTICATED WITH PLATFORMSOCIAL SDK: " + response.ToString() + "\n");
            googlePlayAuthenticated = response;
            googlePlayResponse = true;
            GoogleSaveAutoLogin(response);
        }

        /// <summary>
        /// Success with a code continues with the Google connect request. Success with an empty
        /// code only logs a warning and starts nothing further. Any other status signs out of
        /// Google and falls back to Facebook.
        /// </summary>
        private void ServerAuthCodePlatformSocialCallback_Auto(GooglePlayGames.BasicApi.CommonStatusCodes status, string code) {
            if (debug_FailNextQuery) {
                status = GooglePlayGames.BasicApi.CommonStatusCodes.ApiNotConnected;
            }
            if (status == GooglePlayGames.BasicApi.CommonStatusCodes.Success) {
                if (!string.IsNullOrEmpty(code)) {
                    SetGoogleAuthCode(code);
                    PlatformSocial_Authentication("authentication", false);
                    return;
                }
                Debug.LogWarning("GOOGLE PLAY AuthCode NULL!");
            }
            else {
                Debug.LogWarning("GOOGLE PLAY AuthCode FAIL!");
                App.getNetworkManager().GoogleLogout();
                FacebookAuthentication("authentication", false);
            }
        }

        private string getDefaultDisplayName() {
            return "Guest Hero";
        }

        /// <summary>
        /// Runs before Start, so GameSparks is already disabled by the time any scene code asks for
        /// authentication.
        /// </summary>
        public void Awake() {
            timeOutSeconds = 30;
            if (GameSparkInstance == null) {
                GameSparkInstance = GetComponent<GameSparksUnity>();
            }
            if (GameSparkInstance != null) {
                GameSparkInstance.enabled = false;// deshabilita el functionamiento del GameSparkInstance hasta que se active, ahorrando recursos.
            }
        }

        /// <summary>
        /// Forces loginStatus to DISCONNECTED, bypassing the forward-only rule, subscribes to
        /// GameSparks, and fills hasServerReward before any reply can reach the generic response
        /// path that reads it.
        /// </summary>
        public void Start() {
            lastFocusTime = Time.realtimeSinceStartup;

            debug_FailNextQuery = false;

            displayName = "Mystery";
            SetLoginStatus(LoginStatus.DISCONNECTED, true);

            authToken = null;


            SetupCallBackGS();

            hasServerReward = new List<string>(rewardsCommands);

            FirebaseStartup();

            lastFocusTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Called from Start, EnableGameSparks and each reconnect in iQueryAuthentication; removing
        /// each handler before adding it keeps exactly one subscription however often it runs.
        /// </summary>
        public void SetupCallBackGS() {
            // Prevent Duplicates, (NetworkManager is never destroyed. Scenes only disables himself)
            GS.GameSparksAvailable -= OnGameSparksAvailable;
            GS.GameSparksAuthenticated -= OnGameSparksAuthenticated;
            GS.GameSparksAvailable += OnGameSparksAvailable;
            GS.GameSparksAuthenticated += OnGameSparksAuthenticated;
            // The listener properties are assigned, not added, so repeated calls simply replace
            // the handler.
            ScriptMessage.Listener = OnChatMessage;
            TeamChatMessage.Listener = OnTeamChatMessage;
        }

        public void FirebaseStartup() {
        }

        public void RegisterForNotifications() {
            try {
            }
            catch (Exception e) {
                Log("Unable to register for notifications:" + e.ToString());
            }
        }

        /// <summary>
        /// Drives the delayed spinner. While the current request is active and no modal is open,
        /// its timer accumulates Time.deltaTime until it passes loadingThreshold, and then
        /// ShowLoading(true) is called once. With the default 0.2 at 60 fps this takes about 13
        /// frames; a threshold of -1 never shows it.
        /// </summary>
        public void Update() {
            if (!modalDialog.activeInHierarchy && !App.isActiveModal() && currentRequest != null && currentRequest.active && currentRequest.loadingThreshold != -1) {
                if (!loadingShowing && currentRequest.timer > currentRequest.loadingThreshold) {
                    ShowLoading(true);
                }
                else {
                    currentRequest.timer += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// True while the retry dialog or the spinner is visible, which callers can use to hold
        /// back another request.
        /// </summary>
        public bool isRequestActive() {
            return (modalDialog.activeInHierarchy || spinner.activeInHierarchy);
        }

        /// <summary>
        /// With darkBackground false the blocker stays fully transparent but still intercepts
        /// input; true gives alpha 0.75. If the background has no Image its alpha is left as it
        /// was.
        /// </summary>
        public void ShowLoading(bool status, bool darkBackground = false) {
            loadingShowing = status;
            background.SetActive(status);
            var bkgImage = background.GetComponent<Image>();
            if (bkgImage) {
                var c = bkgImage.color;
                if (darkBackground) c.a = 0.75f; else c.a = 0.0f;
                bkgImage.color = c;
            }
            spinner.SetActive(status);
        }

        /// <summary>
        /// Toggles only the input blocker, without the spinner, and keeps whatever alpha the
        /// blocker last had.
        /// </summary>
        public void LockUI(bool status) {
            background.SetActive(status);
        }

        public bool IsUILocked() {
            return background.activeInHierarchy;
        }

        /// <summary>
        /// Shows or hides the retry dialog over a blocker at alpha 0.3; hiding also returns the
        /// alpha to 0. The error paths of OnNetworkResponseEx open it and RetryConnection closes
        /// it.
        /// </summary>
        public void ShowModal(bool status) {
            var backgroundImage = background.GetComponent<Image>();
            Color c = backgroundImage.color;
            c.a = (status == false ? 0f : 0.3f);
            backgroundImage.color = c;

            background.SetActive(status);

            modalDialog.SetActive(status);
        }

        /// <summary>
        /// Returns false and leaves the status unchanged when newStatus is ordered below the
        /// current one, unless forced. An equal value is accepted and returns true.
        /// </summary>
        private bool SetLoginStatus(LoginStatus newStatus, bool forceStatus = false) {
            if (!forceStatus && newStatus < loginStatus) return false;
            loginStatus = newStatus;
            return true;
        }

        // Eventos de estado de GameSpark
        private void OnGameSparksAvailable(bool newStatus) {
            // A disconnect assigns DISCONNECTED directly, because SetLoginStatus would refuse to
            // move backward from a higher status.
            if (!newStatus) {
                Debug.Log("<color=red>GameSpark Disconnected!</color>\n");
                loginStatus = LoginStatus.DISCONNECTED;
            }
            else {
                Debug.Log("<color=green><b>GameSpark Available!</b></color>\n");
                SetLoginStatus(LoginStatus.AVAILABLE);
            }
        }

        /// <summary>
        /// The callback value is the GameSparks player id; it is stored before the status is raised
        /// to AUTHENTICATED.
        /// </summary>
        private void OnGameSparksAuthenticated(string value) {
            playerId = value;
            Debug.Log("<color=green><b>GameSpark Authenticated!</b></color>\n:" + value);
            SetLoginStatus(LoginStatus.AUTHENTICATED);
        }

        /*
        *
        * GameSparks CALLS
        * 
        */

        public void queryChangeDisplayName(string newName) {
            // While disconnected, shows an error panel whose retry button calls this method again
            // with the same name. Otherwise the reply goes to the changeDisplayName branch, which
            // stores the server's displayName and forwards the result to the Runner.
            if (loginStatus == LoginStatus.DISCONNECTED) {
                Log("<color=red>GameSpark Still Disconnected (queryChangeDisplayName)</color>");
                App.ShowModalPanel(App.T("error"), App.T("disconnectedError"), App.T("retry"), () => { queryChangeDisplayName(newName); }, ModalPanelManager.Avatar.COLONELERROR);
                return;
            }
            ChangeUserDetailsRequest request = new ChangeUserDetailsRequest();
            request.SetDisplayName(newName);
            request.Send((response) => {
                OnNetworkResponse("changeDisplayName", response);
            });
        }

        public void queryRegisterPushToken() {
            // Silently skipped while disconnected or without a token. The registration is durable,
            // and its reply only writes to the log.
            if (loginStatus == LoginStatus.DISCONNECTED) return;
            if (String.IsNullOrEmpty(pushToken)) return;
            new PushRegistrationRequest().SetDurable(true).SetPushId(pushToken).Send((response) => {
                if (response.HasErrors) Log("Error registering for Push."); else {
                    String registrationId = response.RegistrationId;
                    GSData scriptData = response.ScriptData;
                    Log("Device Registered for notifications:" + registrationId);
                }
            });
        }

        /// <summary>
        /// Synchronous despite the callback shape: it reads the current server auth code and
        /// reports Success with the code, or Error when it is null or empty.
        /// </summary>
        internal void GetServerAuthCodePlatformSocial(Action<GooglePlayGames.BasicApi.CommonStatusCodes, string> _callback) {
            var code = PlayGamesPlatform.Instance.GetServerAuthCode();
            var result = GooglePlayGames.BasicApi.CommonStatusCodes.Success;
            if (string.IsNullOrEmpty(code)) result = GooglePlayGames.BasicApi.CommonStatusCodes.Error;
            _callback.Invoke(result, code);
        }

        /// <summary>
        /// Device-credential sign-in. The username is the stored player UUID, lower-cased, and the
        /// password is its last 15 characters upper-cased, matching the first-boot registration in
        /// iQueryAuthentication. The reply goes to the authentication branch with uid Device.
        /// </summary>
        public void Authentication() {
            string userName = App.getPlayerUUID();

            // Migrate to new GameSparks reconnect policy. Remove separators.
            if (userName.ContainsIgnoreCase(Constants.GAMESPARKS_UUID_SEPARATOR)) {
                // Only the last two dash-separated segments are kept. If the UUID splits on '-'
                // into x, y and z, the username becomes gb2-y-z; the stored preference itself is
                // not changed here.
                string[] segments = userName.Split('-');
                string newPattern = "gb2-" + segments[segments.Length - 2] + "-" + segments[segments.Length - 1];
                userName = newPattern;
                Debug.Log("<b><color=green>Detected legacy Player UUID. Migrate to: </color></b>\n >> " + userName);
            }

            userName = userName.ToLowerInvariant();

            AuthenticationRequest request = new AuthenticationRequest();
            request.SetUserName(userName);
            // Taken after lower-casing the username, so the password is its upper-cased tail; a
            // username under 15 characters would make Substring throw.
            string password = userName.Substring(userName.Length - 15, 15).ToUpperInvariant();
            request.SetPassword(password);
            Debug.Log("<b>Send Authentication UserPass:</b>\nuserName: " + userName);
            request.Send((response) => {
                OnNetworkResponse("authentication", response, "Device");
            });
        }

        // Cierra la sesion en FaceBook
        public void FacebookLogout() {
            // Logs out of the SDK and tells the Runner; it does not change loginStatus or the
            // GameSparks session.
            FB.LogOut();
            if (runner) {
                runner.OnAction("facebookLogout");
            }
        }

        internal void SetDebugTimeOutSeconds(double v) {
            Debug.Log("Set TimeOut Seconds:" + v);
            timeOutSeconds = v;
        }

        /// <summary>
        /// When Facebook is initialized and logged in, facebookGetInfo only asks the server whether
        /// the Facebook user already has a player, and any other query sends a
        /// FacebookConnectRequest. Otherwise only the authentication query falls back to device
        /// credentials; every other query just logs and does nothing.
        /// </summary>
        public void FacebookAuthentication(string query, bool skipLinkProfile = false) {
            if (App.verbose) {
                Debug.Log("FacebookAuthentication(" + query + "," + skipLinkProfile + ")\n");
            }


            if (FB.IsInitialized && FB.IsLoggedIn) {
                if (query == "facebookGetInfo") {
                    Dictionary<string, System.Object> p = new Dictionary<string, System.Object>();
                    p.Add("command", "facebookGetInfo");
                    // Sends the Facebook user id; the socialManager reply decides whether to
                    // switch to an existing player or to link Facebook to the current one.
                    p.Add("params", AccessToken.CurrentAccessToken.UserId);
                    queryEvent("socialManager", p, "facebookGetInfo");
                    return;
                }

                Log("Send FB Authentication Query (" + query + ") ...");

                // Only the sign-in the user started shows the spinner at once; the facebookLogin
                // reply branch hides it again.
                if (query == "facebookLogin") {
                    ShowLoading(true);
                }

                FacebookConnectRequest request = new FacebookConnectRequest().SetAccessToken(AccessToken.CurrentAccessToken.TokenString);
                request.SetSyncDisplayName(false);
                // With skipLinkProfile true GameSparks is asked not to link Facebook to the
                // current player, and the uid Facebook_switch marks the reply; both uids start
                // with Facebook for the StartsWith checks.
                request.SetDoNotLinkToCurrentPlayer(skipLinkProfile);
                string uid = !skipLinkProfile ? "Facebook" : "Facebook_switch";

                request.Send((response) => {
                    OnNetworkResponse(query, response, uid);
                });
                return;
            }

            // During start-up sign-in a missing Facebook session is not an error: the flow moves
            // on to device credentials so the player still gets in.
            if (!string.IsNullOrEmpty(query) && query.CompareTo("authentication") == 0) {
                Debug.Log("<b>FacebookAuthentication not ready.</b>\nFallBack to normal Authentication");
                Authentication();
                return;
            }

            Debug.Log("<b>FacebookAuthentication fail</b>\nFB not initialized!");
        }

        /*
        *
        * GameSparks Queries & Event Request
        * 
        */

        public void queryAvatarFB(string userID, string fbID, bool isAlliance = false) {
            // Downloads a profile picture in a coroutine; the result only reaches the UI if the
            // avatar cache already holds an item for userID.
            StartCoroutine(iQueryAvatarFB(userID, fbID, isAlliance));
        }

        IEnumerator iQueryAvatarFB(string playerID, string fbID, bool isAlliance) {
            // Asks the public Graph API for a 100 by 100 picture, which matches the Rect used for
            // the sprite below.
            string url = "https://graph.facebook.com/" + fbID + "/picture?width=100&height=100";

            WWW query = new WWW(url);
            yield return query;
            if (!string.IsNullOrEmpty(query.error)) {
                Debug.LogWarning("Error getting FB image for userID:" + playerID + "\n" + query.error);
                yield break;
            }

            // The sprite covers the full 100 by 100 texture with its pivot at the bottom-left
            // corner (a zero Vector2).
            Sprite avatar = Sprite.Create(query.texture, new Rect(0, 0, 100, 100), new Vector2());
            var cacheItem = App.getAvatarCache().getItem(playerID);
            // Nothing is cached or announced when the cache has no item for this player, so
            // callers must create the item before asking.
            if (cacheItem != null) {
                cacheItem.jpg = query.bytes;
                cacheItem.cacheSprite = avatar;
                // Alliance avatars notify the AllianceManager, all others the Runner; a handler
                // that is not registered is skipped.
                if (isAlliance) {
                    AllianceManager uAllianceManager = GetAllianceManager();
                    if (uAllianceManager) uAllianceManager.OnAvatarUpdated(playerID, avatar);
                }
                else {
                    Runner uRunner = GetRunner();
                    if (uRunner) uRunner.OnAvatarUpdated(playerID, avatar);
                }
            }



            yield break;
        }

        public string getInternalSceneName() {
            return internalSceneName;
        }

        public string getDisplayName() {
            // Falls back to the translated guest label whenever displayName is null or empty.
            return !string.IsNullOrEmpty(displayName) ? displayName : App.T("guest");
        }

        /// <summary>
        /// Scene-owned handlers register themselves through these setters; OnNetworkResponseEx
        /// forwards replies to whichever are set, and CleanShop drops the shop reference when that
        /// screen goes away.
        /// </summary>
        public void SetShop(ShopManager s) {
            shopOverlay = s;
        }

        public ShopManager GetShop() {
            return shopOverlay;
        }

        public void CleanShop() {
            shopOverlay = null;
        }

        public bool isShopActive() {
            return (shopOverlay != null && shopOverlay.gameObject.activeInHierarchy == true);
        }

        public void SetRunner(Runner r) {
            runner = r;
        }

        public Runner GetRunner() {
            return runner;
        }

        public void SetAllianceManager(AllianceManager alliance) {
            allianceManager = alliance;
        }

        public AllianceManager GetAllianceManager() {
            return allianceManager;
        }

        public void SetPlayerDetailInfoManager(PlayerDetailInfo playerInfo) {
            playerInfoManager = playerInfo;
        }

        public PlayerDetailInfo GetPlayerDetailInfoManager() {
            return playerInfoManager;
        }


        /// <summary>
        /// Log and LogGS print only when their verbose flag is on; LogWarning always prints.
        /// </summary>
        public static void Log(String s) {
            if (App.verbose) {
                Debug.Log("<b><color=#000055>Network Manager</color></b>\n" + s);
            }
        }

        public static void LogWarning(String s) {
            Debug.LogWarning("<b><color=#880000>Network Manager Warning</color></b>\n" + s);
        }

        public static void LogGS(String s) {
            if (verboseInternal) {
                Debug.Log("<b>Network Manager (GS)</b>\n" + s);
            }
        }

        /// <summary>
        /// Snapshot of the last event sent through queryEvent. Update uses timer, loadingThreshold
        /// and active for the delayed spinner, and RetryConnection resends it from key, parameters
        /// and uid. LogEventRequest is the only request type.
        /// </summary>
        public class NetworkRequest {
            public enum RequestType {
                LogEventRequest
            }
            public RequestType type;
            public string key;
            public Dictionary<string, System.Object> parameters;
            public string uid;
            public float loadingThreshold;
            public float timer;
            public bool active;
            public string eventID;

            /// <summary>
            /// A new request always starts active with its timer at 0; eventID starts null because
            /// queryEvent writes the event id into parameters instead.
            /// </summary>
            public NetworkRequest(RequestType type, string key, Dictionary<string, System.Object> parameters, string uid, float loadingThreshold) {
                this.type = type;
                this.key = key;
                this.parameters = parameters;
                this.uid = uid;
                this.loadingThreshold = loadingThreshold;
                this.eventID = null;
                timer = 0;
                active = true;
            }
        }

        /// <summary>
        /// Flattened view of a GameSparks reply handed to the handlers. A non-empty errorKey under
        /// scriptData.result marks it as failed even when GameSparks itself reported success, and
        /// Data holds result.data as JSON, or null when that path is missing.
        /// </summary>
        public class NetworkResponse {
            public bool HasErrors;
            public string JSONString;
            public string Error;
            public string Data;

            public NetworkResponse(GSTypedResponse response) {
                HasErrors = response.HasErrors;
                JSONString = response.JSONString;
                Error = getError(response);
                if (!String.IsNullOrEmpty(Error)) {
                    HasErrors = true;
                }
                Data = NetworkManager.TryGetResponseJSON(response, "result", "data");
            }

            /// <summary>
            /// Returns result.errorKey from the script data, or null when the response, its script
            /// data or its result is missing.
            /// </summary>
            private string getError(GSTypedResponse response) {
                if (response != null) {
                    var data = response.ScriptData;
                    if (data != null) {
                        var result = data.GetGSData("result");
                        if (result != null) {
                            return result.GetString("errorKey");
                        }
                    }
                }
                return null;
            }
        }

        public IAP getIAP() {
            // The IAP component must sit on this same GameObject; the login branch calls its Init
            // after each successful login.
            return GetComponent<IAP>();
        }

        /// <summary>
        /// Returns false when the same event key and uid got a successful reply less than
        /// minSeconds ago. With minSeconds 60, a stamp of 1000 and a current time of 1030, the
        /// difference 30 is below 60, so the query is skipped; with no stamp it always returns
        /// true. Math.Abs also treats a stamp from the future as recent.
        /// </summary>
        public bool checkSendOptimized(int minSeconds, string eventKey, string uid) {
            if (queryHistory == null) queryHistory = new Dictionary<string, long>();
            long outVal = 0;
            long curSeconds = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
            string fullKey = eventKey + uid;

            if (queryHistory.TryGetValue(fullKey, out outVal)) {
                if (Math.Abs(curSeconds - outVal) < minSeconds) return false;
            }
            return true;
        }

        /// <summary>
        /// Forgets one stamp so the next optimized query goes through; it returns true when there
        /// is no history yet, otherwise whether a stamp was removed.
        /// </summary>
        public bool clearQueryCache(string eventKey, string uid) {
            if (queryHistory == null) return true;
            return queryHistory.Remove(eventKey + uid);
        }

        /// <summary>
        /// Drops every stamp; the login branch calls it so the first screen after login fetches
        /// everything afresh.
        /// </summary>
        public void clearQueryCache() {
            if (queryHistory != null) {
                queryHistory.Clear();
            }
            if (App.verbose) Debug.Log("CLEAR QUERY CACHE");
        }

        /// <summary>
        /// The four ranking queries are keyed by the ArenaManager event plus their uid; removing
        /// them forces the next optimized ranking requests to reach the server.
        /// </summary>
        public void clearQueryCacheRankings() {
            clearQueryCache("ArenaManager", "getRanking_Top50");
            clearQueryCache("ArenaManager", "getRanking_MyRank");
            clearQueryCache("ArenaManager", "getRanking_TopAlliances");
            clearQueryCache("ArenaManager", "getRanking_MyAllies");
        }

        /// <summary>
        /// Returns false both when throttled and when queryEvent refuses. Stamps are written only
        /// when a successful reply arrives, so a query still waiting for its reply is not
        /// throttled.
        /// </summary>
        public bool queryEventOptimized(int minSeconds, string eventKey, Dictionary<string, System.Object> parameters = null, string uid = "", float loadingThreshold = 0.2f) {
            if (!checkSendOptimized(minSeconds, eventKey, uid)) return false;
            return queryEvent(eventKey, parameters, uid, loadingThreshold);
        }

        /// <summary>
        /// Sends a GameSparks log event and routes its reply to OnNetworkResponseEx. It returns
        /// false, after showing a retry panel, only when disconnected; otherwise it returns true as
        /// soon as the request is sent, before any reply arrives.
        /// </summary>
        public bool queryEvent(string eventKey, Dictionary<string, System.Object> parameters = null, string uid = "", float loadingThreshold = 0.2f) {
            if (App.verbose) {
                if (parameters != null) {
                    Log("Send Query: " + eventKey + "\n" + parameters.JSON_Serialize());
                }
                else {
                    Log("Send Query: " + eventKey + "\n");
                }
            }

            // The panel's retry button calls queryEvent again with the same arguments, so the
            // request goes out once the player retries after reconnecting.
            if (loginStatus == LoginStatus.DISCONNECTED) {
                Log("<color=red>GameSpark Still Disconnected</color>");
                App.ShowModalPanel(App.T("error"), App.T("disconnectedError"), App.T("retry"), () => { queryEvent(eventKey, parameters, uid, loadingThreshold); }, ModalPanelManager.Avatar.COLONELERROR);
                return false;
            }

            // The caller's dictionary is changed in place. Because eventID is only added when
            // missing, a resend through RetryConnection reuses the same event id.
            if (parameters != null) {
                if (eventKey == "ArenaManager") {
                    parameters["sid"] = arenaVersion;
                    parameters["clientVersion"] = Constants.APP_VERSION;
                }
                if (eventKey == "clan") {
                    parameters["appPlatform"] = Application.platform.ToString();
                    parameters["clientVersion"] = Constants.APP_VERSION;
                }
                if (!parameters.ContainsKey("eventID")) {
                    // Every event gets an id made of "NR" and App.getNID() unless the caller
                    // supplied one.
                    string rndName = "NR" + App.getNID();
                    parameters["eventID"] = rndName;
                }

                if (eventKey == "login") {
                    parameters["language"] = Util.getLanguageCode();
                }
                if (eventKey == "claimHero") {
                    parameters["appPlatform"] = Application.platform.ToString();
                }
            }
            // Solo algunos remote events pasan por dentro del NetworkManager
            if (eventKey != "forensic") {
                currentRequest = new NetworkRequest(NetworkRequest.RequestType.LogEventRequest, eventKey, parameters, uid, loadingThreshold);
            }

            LogEventRequest request = new LogEventRequest().SetEventKey(eventKey);

            if (parameters != null) {
                // Only int and string values become event attributes; values of any other type,
                // including long, bool and nested objects, are not sent.
                foreach (KeyValuePair<string, System.Object> entry in parameters) {
                    string key = entry.Key;
                    if (entry.Value is int) {
                        int val = (int)entry.Value;
                        request.SetEventAttribute(key, val);
                    }
                    if (entry.Value is string) {
                        string val = (string)entry.Value;
                        request.SetEventAttribute(key, val);
                    }
                }
            }
            if (eventKey == "login") {
                request.Send((response) => {
                    // The timeout is given in milliseconds, so the default 30 seconds becomes
                    // 30000.
                    OnNetworkResponse(eventKey, response, uid);
                }, (int)(timeOutSeconds * 1000));// In milliseconds!
            }
            else {
                request.Send((response) => {
                    OnNetworkResponse(eventKey, response, uid);
                }, (int)(timeOutSeconds * 1000));// In milliseconds!
            }
            return true;
        }

        /// <summary>
        /// Sends an already built request after Constants.DEBUG_QUERY_DELAY seconds of scaled time
        /// and routes its reply like queryEvent does, but without recording it in currentRequest.
        /// </summary>
        public IEnumerator iQueryDelay(LogEventRequest request, string eventKey, String uid) {
            yield return new WaitForSeconds(Constants.DEBUG_QUERY_DELAY);
            request.Send((response) => {
                OnNetworkResponse(eventKey, response, uid);
            }, (int)(timeOutSeconds * 1000));// In milliseconds!
        }

        /// <summary>
        /// Each of the ten passes waits half a second of real time only while App.testAB is still
        /// 0, so the send is delayed by at most 5 seconds, and once testAB changes the remaining
        /// passes finish without waiting.
        /// </summary>
        public IEnumerator iStartLogin(LogEventRequest request, string eventKey, String uid) {
            //Wait up to 2.5 sec:
            for (int q = 0; q < 10; q++) {
                if (App.testAB == 0) { // Si es 0 (json no leido)
                    Debug.Log("Waiting TestAB response (" + q + "/5)...");
                    yield return new WaitForSecondsRealtime(0.5f);
                }
            }

            request.Send((response) => {
                OnNetworkResponse(eventKey, response, uid);
            }, (int)(timeOutSeconds * 1000));// In milliseconds!
            yield break;
        }


        /// <summary>
        /// Builds the login event. stamp carries the md5 of each locally held definition set plus
        /// the testAB value, and the login branch loads whichever PAK fields the reply contains. A
        /// loadingThreshold of -1 keeps the delayed spinner off for this request.
        /// </summary>
        private bool queryLogin() {
            Dictionary<string, System.Object> p = new Dictionary<string, System.Object>();
            Dictionary<string, string> stamp = new Dictionary<string, string>();
            stamp["heroes"] = App.getHeroList().md5;
            stamp["gameConfig"] = App.getGameConfig().md5;
            stamp["campaign"] = App.getChapterList().md5;
            stamp["quests"] = App.getQuests().md5;
            stamp["dailyReward"] = App.getDailyReward().md5;
            stamp["tutorial"] = App.getTutorialDef().md5;
            stamp["shop"] = App.getShopDef().md5;
            stamp["events"] = App.getEvents().md5;
            stamp["testAB"] = App.testAB.ToString();
            stamp["story"] = App.getStory().md5;
            stamp["language"] = "0";

            p.Add("appLogin", "160");
            p.Add("appVersion", Constants.APP_VERSION);
            p.Add("appPlatform", Application.platform.ToString());
            // The stamps travel as one JSON string because queryEvent only forwards string and int
            // attributes.
            p.Add("hash", stamp.JSON_Serialize());


            return queryEvent("login", p, string.Empty, -1f);
        }

        // Attempt to get a JSON string from a TypedResponse, providing "path" in keys sequence
        public static string TryGetResponseJSON(GSTypedResponse response, params string[] values) {
            if (response == null) return null;
            try {
                GSData obj = response.ScriptData;
                foreach (string key in values) {
                    obj = obj.GetGSData(key);
                }
                return obj.JSON;
            }
            catch (System.Exception) { // <- Must catch everything or game die without go HostPage.
            }
            return null;
        }

        // Attempt to get a PAK string from a TypedResponse,
        public static string TryGetResponsePAK(GSTypedResponse response, string key) {
            // Returns the raw string stored under key, or null when it is absent; a null
            // ScriptData throws, and the catch also turns that into null.
            try {
                // Perform sanity checks
                var gsPAK = response.ScriptData.GetString(key);
                if (gsPAK == null) {
                    return null;
                }
                else {
                    return gsPAK; // PAK
                }
            }
            catch (System.Exception) { // <- Must catch everything or game die without go HostPage.
            }
            return null;
        }

        public void OnChatMessage(GameSparks.Api.Messages.ScriptMessage message) {
            // Script messages are only written to the log; they are not routed to any handler.
            Debug.Log("<b>MENSAJE DE GAME-SPARK RECIBIDO</b>\nData: <" + message.JSONString + ">");
        }

        /// <summary>
        /// Esta rutina es llamada solo en el MenuManager.
        /// Si estamos en batalla, el mensaje solo se rutea y se muestra cuando regresemos.
        /// ATENCION: Ojo si el mensaje esta pendiente y llegan varios mensajes back to back, podria tener
        /// una performance lenta dependiendo como manejemos la pila.
        /// </summary>
        /// <param name="message">Message.</param>
        public void OnTeamChatMessage(GameSparks.Api.Messages.TeamChatMessage message) {
            // Si el chat esta abierto, debe refrescarse
            ChatCanvas.OnNewMessage(message);
            // The chat canvas always receives the message; after that exactly one handler does,
            // the AllianceManager when one is registered, otherwise the Runner.
            if (allianceManager) {
                allianceManager.OnNewMessage(message);
            }
            else if (runner) {
                runner.OnNewMessage(message);
            }
        }

        /// <summary>
        /// Same routing as the team chat overload, for chat items built on the client.
        /// </summary>
        public void OnChatMessage(ChatLog.Item message) {
            // Si el chat esta abierto, debe refrescarse
            ChatCanvas.OnNewMessage(message);
            if (allianceManager) {
                allianceManager.OnNewMessage(message);
            }
            else if (runner) {
                runner.OnNewMessage(message);
            }
        }

        /// <summary>
        /// Single funnel for every GameSparks reply; iOnNetworkResponseDelay offers the same
        /// handling after 0.1 s of real time.
        /// </summary>
        private void OnNetworkResponse(string query, GSTypedResponse response, String uid = "") {
            OnNetworkResponseEx(query, response, uid);
        }

        private IEnumerator iOnNetworkResponseDelay(string query, GSTypedResponse response, String uid = "") {
            float debugServerDelay = 0.1f;
            yield return new WaitForSecondsRealtime(debugServerDelay);
            OnNetworkResponseEx(query, response, uid);
        }

        /// <summary>
        /// Dispatches a reply by event key and uid. Many branches return, but socialManager,
        /// syncPlayer, the purchase group, checkStatus, ClanManager and getPlayerInfo fall through
        /// to the generic section at the end. Their replies are therefore also checked for errors,
        /// reward data and the Runner. Any exception is caught at the bottom, shown as an error
        /// panel and reported as forensic.
        /// </summary>
        private void OnNetworkResponseEx(string query, GSTypedResponse response, String uid = "") {
            bool checkReward = true;

            if (App.verbose && !String.IsNullOrEmpty(response.JSONString)) {
                Debug.LogFormat("<< Response for query:<b>{0}</b> uid:<b>{1}</b> = {2} bytes\n{3}", query, uid, response.JSONString.Length, response.JSONString.ToStringNullOk());
            }

            // Forensic replies are ignored, so a failing report cannot lead back into
            // SendForensic.
            if (query == "forensic") {
                return;
            }

            try {
                // The debug flag is cleared before throwing, so exactly one reply takes the
                // exception path.
                if (debug_FailNextQuery) {
                    debug_FailNextQuery = false;
                    throw new Exception("<b>DEBUG FORCE FAIL QUERY:</b>\n>> " + query);
                }

                // Procesar el ReSyc no aplica a Login...
                if (query != "login" && query != "authentication" && query != "facebookLogin" && query != "googleLogin"
                    && response != null && response.ScriptData != null) {
                    // Outside the sign-in replies, an errorKey of resync abandons the current
                    // request, hides the spinner and restarts the game with a clean cache instead
                    // of handling the reply.
                    GSData obj = response.ScriptData.GetGSData("result");
                    if (obj != null) {
                        var errorKey = obj.GetString("errorKey");
                        if (errorKey == "resync") {
                            Log("Resync needed!");
                            if (currentRequest != null) currentRequest.active = false;
                            ShowLoading(false);
                            App.RestartGameAndCleanCache(); // <= do not use GameSparks.Core.GS.Reset();
                            return;
                        }
                    }
                }

                // These error replies are dropped silently: ArenaManager with menuInfo,
                // ClanManager with MenuInfo, checkStatus and checkSignupBonus. No modal is shown,
                // and the spinner and currentRequest are left as they are.
                if (response != null && response.HasErrors) {
                    bool isBypassError = false;
                    switch (query) {
                        case "ArenaManager":
                            if (uid == "menuInfo")
                                isBypassError = true;
                            break;
                        case "ClanManager":
                            if (uid == "MenuInfo")
                                isBypassError = true;

                            break;
                        case "checkStatus": // Command = Check Market Status
                            isBypassError = true;
                            break;
                        case "checkSignupBonus":
                            isBypassError = true;
                            break;
                    }

                    if (isBypassError) {
                        Debug.LogWarningFormat("ByPass Error query:{0}, uid: {1}\nNo fatal error", query, uid);
                        return;
                    }
                }

                // Login reply. An error sets ERROR and offers a full retry of authentication.
                // Success checks for a newer app and a server lock, then sets LOGGEDIN and loads
                // definitions, the save game, the inbox and the server time before notifying the
                // Runner.
                if (query == "login") {
                    if (response.HasErrors) {
                        LogWarning("Error while processing Login: " + response.JSONString);
                        loginStatus = LoginStatus.ERROR;
                        // retryLogin restarts the whole iQueryAuthentication sequence, not just
                        // this event.
                        App.ShowModalPanel(App.T("networkError"), App.T("serverLoginErrorSupport"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                    }
                    else {
                        retries = 0; // On Success authenticating. clear reentry counter.
                        Log("<<< LoggedIn >> " + displayName + " | " + response.BaseData.JSON.Length + " bytes");
                        var newAppURL = response.ScriptData.GetString("newAppVersion");
                        // When a newer version is announced the login stops here: the button opens
                        // the given address and starts authentication again, and loginStatus has
                        // not yet been raised to LOGGEDIN.
                        if (newAppURL != null) {
                            App.ShowModalPanel(App.T("newAppVersion_header"), App.T("newAppVersion_body"), App.T("downloadApp"), () => {
                                Application.OpenURL(newAppURL);
                                retryLogin();
                            }, ModalPanelManager.Avatar.COLONEL);
                            return;
                        }

                        // New serverLock pull operation.
                        string serverLock = TryGetResponseJSON(response, "serverLock");
                        // A server lock message is chosen by the device language and falls back to
                        // en; for example a missing es entry shows the en text, and when both are
                        // missing msg stays null. Confirming the panel exits the app.
                        if (serverLock != null && serverLock.Length > 0) {
                            Dictionary<string, string> serverLockDic = serverLock.JSON_Deserialize<Dictionary<string, string>>();
                            string msg;
                            if (!serverLockDic.TryGetValue(Util.getLanguageCode(), out msg)) {
                                serverLockDic.TryGetValue("en", out msg);
                            }
                            loginStatus = LoginStatus.DISCONNECTED;
                            App.ShowModalPanel("Team Z", msg, App.T("ok"), () => { App.ExitApplication(); }, ModalPanelManager.Avatar.WORKER);
                            return;
                        }

                        loginStatus = LoginStatus.LOGGEDIN;

                        // resetDaily is read before the quests PAK is loaded but applied after it,
                        // so the reset works on the newly loaded quest definitions.
                        bool doResetDailyQuestStatus = (bool)response.ScriptData.GetBoolean("resetDaily");

                        // Catch New PAK info.
                        string gsHeroesPAK = TryGetResponsePAK(response, "heroesPAK");
                        string gsCampaignPAK = TryGetResponsePAK(response, "campaignPAK");
                        string gsGameConfigPAK = TryGetResponsePAK(response, "gameConfigPAK");
                        string gsQuests = TryGetResponsePAK(response, "questsPAK");
                        string gsShopPAK = TryGetResponsePAK(response, "shopPAK");
                        string gsTutorialPAK = TryGetResponsePAK(response, "tutorialPAK");
                        string gsPAKDaily = TryGetResponsePAK(response, "dailyRewardPAK");
                        string gsPAKEvents = TryGetResponsePAK(response, "eventsPAK");
                        string gsPAKStory = TryGetResponsePAK(response, "storyPAK");
                        string gsPAKLanguage = TryGetResponsePAK(response, "languagePAK");
                        serverVersion = response.ScriptData.GetString("sv");
                        arenaVersion = response.ScriptData.GetString("sid");
                        string lversion = response.ScriptData.GetString("loginVersion");
                        App.adStatus = response.ScriptData.GetString("adStatus");

                        App.playerConfigList = null; // Latest player configurations.
                        // A missing or unreadable PCL leaves playerConfigList null; it was cleared
                        // first so no list from an earlier login survives.
                        try {
                            string pcl = response.ScriptData.GetString("PCL");
                            if (!string.IsNullOrEmpty(pcl)) {
                                App.playerConfigList = Util.JSON_DeserializeSafe<Dictionary<string, string>>(pcl);
                                if (App.verbose) Debug.Log("<b><color=yellow>PlayerConfigList =\n</color></b>" + pcl);
                            }
                        }
                        catch (Exception) {
                            App.playerConfigList = null;
                        }

                        // New PAK pull operation.
                        if (gsGameConfigPAK != null) {
                            // Each PAK present in the reply is unpacked and loaded, then saved as
                            // received under its file name; an absent key leaves the current
                            // definitions untouched. Game config is loaded first.
                            App.loadConfig(Util.Unpack(gsGameConfigPAK));
                            App.SavePersistentPAK("gameConfig.pak", gsGameConfigPAK);
                        }
                        if (gsHeroesPAK != null) {
                            App.loadHeroes(Util.Unpack(gsHeroesPAK));
                            App.SavePersistentPAK("heroes.pak", gsHeroesPAK);
                        }
                        if (gsCampaignPAK != null) {
                            App.loadCampaign(Util.Unpack(gsCampaignPAK));
                            App.SavePersistentPAK("campaign.pak", gsCampaignPAK);
                        }
                        if (gsQuests != null) {
                            App.loadQuests(Util.Unpack(gsQuests));
                            App.SavePersistentPAK("quests.pak", gsQuests);
                        }
                        if (gsShopPAK != null) {
                            App.loadShop(Util.Unpack(gsShopPAK));
                            App.SavePersistentPAK("shop.pak", gsShopPAK);
                        }
                        if (gsTutorialPAK != null) {
                            App.loadTutorial(Util.Unpack(gsTutorialPAK));
                            App.SavePersistentPAK("tutorial.pak", gsTutorialPAK);
                        }
                        if (gsPAKDaily != null) {
                            App.loadDailyRewards(Util.Unpack(gsPAKDaily));
                            App.SavePersistentPAK("dailyReward.pak", gsPAKDaily);
                        }
                        if (gsPAKEvents != null) {
                            App.loadEvents(Util.Unpack(gsPAKEvents));
                            App.SavePersistentPAK("events.pak", gsPAKEvents);
                        }
                        if (gsPAKStory != null) {
                            App.loadStory(Util.Unpack(gsPAKStory));
                            App.SavePersistentPAK("story.pak", gsPAKStory);
                        }
                        if (gsPAKLanguage != null) {
                            App.loadLanguage(Util.Unpack(gsPAKLanguage));
                            App.SavePersistentPAK("language.pak", gsPAKLanguage);
                        }
                        if (doResetDailyQuestStatus) {
                            App.getQuests().ResetDailyProgress();
                        }

                        // RequestProductsInfo or reset products variables
                        App.getNetworkManager().getIAP().Init();

                        App.Trace("loadSaveGAME");
                        // The save game and inbox must be loaded before the quest checks and the
                        // time sync, which read the save data; the sync uses its lastLoginMS.
                        App.loadSavedGame(TryGetResponseJSON(response, "saveGame"));
                        App.loadInbox(TryGetResponseJSON(response, "inbox"));
                        if (App.getSaveGame().getData() == null) {
                            Debug.LogError("No se ha podido cargar la partida descargada de la red.\nVerificar Log de GameSpark.");
                        }
                        App.getQuests().checkPlayerID();
                        App.getQuests().OnUpdateCollectors();

                        // Sync time...
                        App.getTime().SyncServerMS(App.getSaveGame().getData().lastLoginMS);
                        App.Trace("loadTutorialManager");
                        App.loadTutorialManager();

                        // The Runner is told only after all data are loaded, and the query cache
                        // and arena data are reset after that.
                        if (runner) {
                            runner.OnNetworkResponse(query, new NetworkResponse(response), uid);
                        }


                        // Clear ALL networkQueryHistory so the HostPage
                        // has completely fresh data after a game restart
                        clearQueryCache();
                        App.getArenaPlayer().clearArena();
                        return;
                    }
                }

                // Authentication reply. Errors go to showAuthError unless they carry details or a
                // taken username. Success handles server locks, account status, push registration,
                // auto-login and account switches, then either releases the first-boot wait or
                // sends the login event.
                if (query == "authentication") {
                    // When the error carries DETAILS or a USERNAME of TAKEN the flag is cleared,
                    // which sends the reply down the success path below and on to queryLogin.
                    bool isErrorDisplayed = response.HasErrors;
                    if (isErrorDisplayed) {
                        Debug.LogWarning("Auth Status >> ERROR.1");
                        string errorDetails = response.Errors.GetString("DETAILS");
                        string errorUsername = response.Errors.GetString("USERNAME");
                        Debug.LogWarning("Auth Status >> ERROR.2");
                        if (!String.IsNullOrEmpty(errorDetails)) {
                            isErrorDisplayed = false;
                        }
                        Debug.LogWarning("Auth Status >> ERROR.3");
                        if (!String.IsNullOrEmpty(errorUsername)) {
                            var errorType = response.Errors.GetString("USERNAME");
                            if (errorType == "TAKEN") {
                                Debug.LogWarning("AUTH. TAKEN ERROR FOUND:" + errorDetails);
                                isErrorDisplayed = false; // Activa el modal de forma natural!
                            }
                        }
                    }
                    if (isErrorDisplayed) {
                        string errorType = null;
                        if (response.Errors != null) {
                            errorType = response.Errors.GetString("accessToken");
                        }
                        Debug.LogWarning("Auth Status >> B.1");

                        // When showAuthError has already handled the case (account linked
                        // elsewhere, or a Google failure) the Runner is not told; after a full
                        // reset it falls through and the Runner is told.
                        if (showAuthError(errorType, uid, response.JSONString, response)) {
                            return;
                        }
                        Debug.LogWarning("Auth Status >> B.2");
                    }
                    else {
                        // displayName is set to a default first and then overwritten by the value
                        // in the reply when present.
                        retries = 0; // On Success authenticating. clear reentry counter.

                        displayName = "Mystery Hero";
                        if (response.JSONData.TryGetValue("displayName", out displayName)) {
                            Log("<color=green>Authenticated: </color>" + displayName + " | userId:" + playerId);
                        }

                        string _serverLock = TryGetResponseJSON(response, "serverLock");
                        // Same server lock handling as in the login branch: the message is shown
                        // in the device language or in en, and the app exits on OK.
                        if (_serverLock != null && _serverLock.Length > 0) {
                            Dictionary<string, string> serverLockDic = _serverLock.JSON_Deserialize<Dictionary<string, string>>();
                            string msg;
                            if (!serverLockDic.TryGetValue(Util.getLanguageCode(), out msg)) {
                                serverLockDic.TryGetValue("en", out msg);
                            }
                            loginStatus = LoginStatus.DISCONNECTED;
                            App.ShowModalPanel("Team Z", msg, App.T("ok"), () => { App.ExitApplication(); }, ModalPanelManager.Avatar.WORKER);
                            return;
                        }

                        if (response.ScriptData != null) {
                            // This local variable shadows the loginStatus field, which is why the
                            // cases below write this.loginStatus.
                            var loginStatus = response.ScriptData.GetString("status");
                            if (loginStatus != null) {
                                switch (loginStatus) {
                                    case "LOCKED":
                                    case "UNRECOGNISED":
                                        Debug.LogWarning("<b>Auth Status</b>\nCUENTA INEXISTENTE O BLOQUEADA");
                                        break;
                                    case "MIGRATION":
                                        // Post-increment: the stored values 0 to 3 each schedule
                                        // another attempt, so four retries one second apart; on
                                        // the fifth MIGRATION the counter reads 4, is reset to 0
                                        // and the error panel appears.
                                        if (migrationRetries++ > 3) {
                                            migrationRetries = 0;
                                            this.loginStatus = LoginStatus.ERROR;
                                            App.ShowModalPanel(App.T("networkError"), App.T("serverLoginErrorSupport"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                                        }
                                        else {
                                            Debug.LogWarning("<b>MIGRATION IN PROGRESS...</b>\nReAuth GameSpark...");
                                            // Invoke by name runs Authentication again after 1
                                            // second, with device credentials whatever the
                                            // original sign-in path was.
                                            Invoke("Authentication", 1);
                                        }
                                        return;
                                    case "NOTFOUND":
                                        this.loginStatus = LoginStatus.ERROR;
                                        App.ShowModalPanel(App.T("networkError"), App.T("serverLoginErrorSupport"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                                        return;
                                    case "ERROR":
                                        this.loginStatus = LoginStatus.ERROR;
                                        App.ShowModalPanel(App.T("networkError"), App.T("serverLoginErrorSupport"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                                        return;

                                    default:
                                        Log("AUTH STATUS UNKNOWN");
                                        break;
                                }
                            }
                        }

                        // Push registration runs on every successful authentication, including the
                        // first-boot registration.
                        queryRegisterPushToken();

                        if (!string.IsNullOrEmpty(uid)) {
                            if (App.verbose) {
                                Debug.Log("<b>AUTHENTICATION MODE </b>\n" + uid);
                            }
                            // A Google sign-in that reached success is remembered as True under
                            // the auto-login key.
                            if (uid.StartsWith("GooglePlay")) {
                                GoogleSaveAutoLogin(true);
                            }
                        }

                        if (response.ScriptData != null) {
                            userName = response.ScriptData.GetString("userName");
                            if (!string.IsNullOrEmpty(userName)) {
                                // UpdatePlayerPrefs returns true only when the stored UUID
                                // changed; the other social network is then signed out so it does
                                // not stay tied to the previous player.
                                if (UpdatePlayerPrefs(userName)) {
                                    Debug.Log("<b><color=purple>ACCOUNT SWITCH DETECTED!</color></b>\nNew UserName: " + userName);
                                    if (uid.StartsWith("GooglePlay")) FacebookLogout();
                                    if (uid.StartsWith("Facebook")) GoogleLogout();
                                }
                            }
                            else {
                                Debug.Log("<b>NULL AUTHENTICATED USERNAME</b>");
                            }
                        }

                        // The first-boot registration ends here without logging in;
                        // iQueryAuthentication resumes and carries on with the social sign-in.
                        if (uid == "DeviceFirstRegister") {
                            DeviceFirstRegister_Wait = false;
                            return;
                        }

                        queryLogin();
                    }

                    // Reached on success after queryLogin and on errors that showAuthError did not
                    // fully handle.
                    if (runner) {
                        runner.OnNetworkResponse(query, new NetworkResponse(response), uid);
                    }
                    return;
                }

                // socialManager reply to a getInfo query. If the server returns a player with a
                // display name, the warning text is filled with that name, level and hero count
                // and the user may switch to that player or cancel. Otherwise the social account
                // is linked to the current player.
                if (query == "socialManager") {
                    if (response.HasErrors) {
                        LogWarning("Error Facebook Authenticating Device: " + response.JSONString);
                        App.ShowModalPanel(App.T("networkError"), App.T("serverLoginError"), ModalPanelManager.Avatar.COLONELERROR);
                    }
                    else {
                        String msg = null;
                        var respBody = TryGetResponseJSON(response, "result", "data");
                        if (!String.IsNullOrEmpty(respBody)) {
                            var socialPlayerInfo = respBody.JSON_Deserialize<SocialPlayerInfo>();
                            if (!string.IsNullOrEmpty(socialPlayerInfo.displayName)) {
                                msg = App.T("syncWarningInfo")
                                        .Replace(@"{name}", "<color=#AAFFAA>" + socialPlayerInfo.displayName + "</color>")
                                        .Replace(@"{level}", "<color=#AAFFAA>" + socialPlayerInfo.level + "</color>")
                                        .Replace(@"{heroes}", "<color=#AAFFAA>" + socialPlayerInfo.heroesCount + "</color>");
                            }
                        }
                        switch (uid) {
                            case "facebookGetInfo":
                                Debug.Log("RESULT SOCIAL FACEBOOK GETINFO: " + response.JSONString);
                                if (msg != null) {
                                    App.ShowModalPanel(App.T("attention"), msg, App.T("yes"), () => {
                                        // Yes switches to the existing player: skipLinkProfile
                                        // true tells GameSparks not to link Facebook to the
                                        // current one.
                                        FacebookAuthentication("facebookLogin", true);
                                        if (runner) {
                                            runner.OnAction("facebookLogin");
                                        }
                                        Debug.Log("OK ( FB socialManager)");
                                    }, App.T("no"), () => {
                                        // No signs out of Facebook, so the current player stays
                                        // unlinked.
                                        FacebookLogout();
                                        Debug.Log("CANCEL (FB socialManager)");
                                    }, ModalPanelManager.Avatar.COLONEL);

                                }
                                else {
                                    // No existing player was found, so Facebook is linked to the
                                    // current player.
                                    FacebookAuthentication("facebookLogin", false);
                                    Debug.Log("OK (socialManager - New account)");
                                }
                                break;

                            case "googleGetInfo":
                                Debug.Log("RESULT SOCIAL GOOGLE GETINFO: \n" + response.JSONString);
                                if (msg != null) {
                                    App.ShowModalPanel(App.T("attention"), msg, App.T("yes"), () => {
                                        // Yes switches to the existing Google player without
                                        // linking; the googleLogin reply branch then reloads
                                        // StartScreen if the UUID changed.
                                        PlatformSocial_Authentication("googleLogin", true);
                                        if (runner) {
                                            runner.OnAction("googleLogin");
                                        }
                                        Debug.Log("OK (socialManager)");
                                    }, App.T("no"), () => {
                                        GoogleLogout();
                                        Debug.Log("CANCEL (socialManager)");
                                    }, ModalPanelManager.Avatar.COLONEL);

                                }
                                else {
                                    Debug.Log("OK (socialManager - New account).\nGOTO PlatformSocial Auth...");
                                    PlatformSocial_Authentication("googleLogin", false);
                                }
                                break;

                            default:
                                Debug.Log("SOCIAL MANAGER. UNKNOWN - " + uid);
                                break;
                        }
                    }
                }

                // Facebook connect reply. An account already linked elsewhere gets its own
                // message, and every failure signs out of Facebook. On success a changed UUID
                // reloads StartScreen after signing out of Google; otherwise the tutorial rechecks
                // its social step and a signup-bonus check is sent.
                if (query == "facebookLogin") {
                    ShowLoading(false);
                    if (response.HasErrors) {
                        LogWarning("Error Facebook Authenticating Device: " + response.JSONString);
                        var errorType = response.Errors.GetString("accessToken");
                        if (!string.IsNullOrEmpty(errorType) && errorType.CompareTo(Constants.GAMESPARKS_ERROR_ACCOUNT_ALREADY_LINKED) == 0) {
                            App.ShowModalPanel(App.T("error"), App.T("accountAlreadyLinked").Replace(@"{social}", uid), ModalPanelManager.Avatar.COLONELERROR);
                        }
                        else {
                            App.ShowModalPanel(App.T("networkError"), App.T("serverLoginError"), ModalPanelManager.Avatar.COLONELERROR);
                        }
                        FacebookLogout();
                    }
                    else {
                        if (runner) {
                            runner.OnAction("facebookLogin");
                        }

                        if (response.ScriptData != null) {
                            userName = response.ScriptData.GetString("userName");
                            if (!string.IsNullOrEmpty(userName)) {
                                Debug.Log("AUTHENTICATED USERNAME (FB): " + userName);
                                // UpdatePlayerPrefs returns true when the connect switched to
                                // another player; the scene reload then rebuilds everything for
                                // the new account.
                                if (UpdatePlayerPrefs(userName)) {
                                    GoogleLogout();
                                    App.getTutorialManager().hideTutorial();
                                    SceneManager.LoadScene("StartScreen");
                                    return;
                                }
                                else {
                                    if (App.getTutorialManager().isActive()) {
                                        App.getTutorialManager().checkWelcomeSocialStatus();
                                    }
                                }
                            }
                        }
                        Dictionary<string, System.Object> p = new Dictionary<string, System.Object>();
                        p.Add("signMethod", "FB");
                        // The reply goes to the checkSignupBonus branch; its errors are among
                        // those dropped silently, and -1 keeps the spinner off.
                        App.getNetworkManager().queryEvent("checkSignupBonus", p, "FB", -1f);

                    }
                    return;
                }

                // Google connect reply. Any failure signs out of Google. Success marks the social
                // login, stores auto-login and, when the UUID changed, signs out of Facebook, sets
                // skip_authentication and reloads StartScreen so the next sign-in pass goes
                // straight to login.
                if (query == "googleLogin") {
                    ShowLoading(false);
                    if (response.HasErrors) {
                        LogWarning("Error Google Authenticating Device: " + response.JSONString);
                        var errorType = response.Errors.GetString("accessToken");
                        if (!string.IsNullOrEmpty(errorType) && errorType.CompareTo(Constants.GAMESPARKS_ERROR_ACCOUNT_ALREADY_LINKED) == 0) {
                            App.ShowModalPanel(App.T("error"), App.T("accountAlreadyLinked").Replace(@"{social}", uid), ModalPanelManager.Avatar.COLONELERROR);
                        }
                        else {
                            Debug.Log("ERROR RECEIVED IN: googleLogin.");
                            App.ShowModalPanel(App.T("networkError"), App.T("googlePlayError"), ModalPanelManager.Avatar.COLONELERROR);
                        }
                        GoogleLogout();
                    }
                    else {
                        // Without script data a successful reply changes nothing, not even
                        // isSocialLoggedIn.
                        if (response.ScriptData != null) {
                            isSocialLoggedIn = true;
                            if (runner) {
                                runner.OnAction("googleLogin");
                            }
                            GoogleSaveAutoLogin(true);

                            userName = response.ScriptData.GetString("userName");
                            if (!string.IsNullOrEmpty(userName)) {
                                Debug.Log("AUTHENTICATED PLATFORMSOCIAL USERNAME: " + userName);
                                if (UpdatePlayerPrefs(userName)) {
                                    FacebookLogout();
                                    App.getTutorialManager().hideTutorial();
                                    skip_authentication = true;
                                    if (response.JSONData != null && response.JSONData.TryGetValue("displayName", out displayName)) {
                                        Log("<color=green>Authenticated with PLATFORMSOCIAL: </color>" + displayName + " | userId:" + playerId);
                                    }
                                    SceneManager.LoadScene("StartScreen");
                                    return;
                                }
                                else {
                                    if (App.getTutorialManager().isActive()) {
                                        App.getTutorialManager().checkWelcomeSocialStatus();
                                    }
                                }
                            }
                        }
                    }
                    return;
                }

                // The bonus check stamps its history entry on success, and reloads the inbox and
                // tells the Runner only when the reply carries an inbox.
                if (query == "checkSignupBonus") {
                    if (response.HasErrors) {
                        Debug.LogWarning("Network issue(checkSignupBonus)\n" + response.JSONString);
                    }
                    else {
                        if (queryHistory != null) {
                            queryHistory[query + uid] = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
                        }
                        var inbox = TryGetResponseJSON(response, "inbox");
                        if (!string.IsNullOrEmpty(inbox)) {
                            App.loadInbox(TryGetResponseJSON(response, "inbox"));
                            if (runner) {
                                runner.OnNetworkResponse(query, new NetworkResponse(response), uid);
                            }
                        }
                    }
                    return;
                }

                // Same inbox handling as the signup bonus, but no history stamp is written.
                if (query == "fbLike") {
                    if (response.HasErrors) {
                        Debug.LogWarning("Network issue(fbLike)\n" + response.JSONString);
                    }
                    else {
                        var inbox = TryGetResponseJSON(response, "inbox");
                        if (!string.IsNullOrEmpty(inbox)) {
                            App.loadInbox(TryGetResponseJSON(response, "inbox"));
                            if (runner) {
                                runner.OnNetworkResponse(query, new NetworkResponse(response), uid);
                            }
                        }
                    }
                    return;
                }

                // syncPlayer reply. A changed server version clears the cache and reloads
                // StartScreen. Otherwise result data are applied as rewards and a new events PAK
                // is loaded and shown. The reply then also runs through the generic section.
                if (query == "syncPlayer") {
                    if (response.HasErrors) {
                        Debug.LogWarning("Network issue(syncPlayer)\n" + response.JSONString);
                    }
                    else {
                        NetworkResponse networkResponse = new NetworkResponse(response);
                        if (String.IsNullOrEmpty(networkResponse.Error)) {

                            bool isServerUpdated = false;

                            //Player Response:
                            var responseSV = response.ScriptData.GetString("sv");
                            // For example a stored version of 12 and a reply of 13 counts as an
                            // update; an empty sv in the reply never does.
                            if (!String.IsNullOrEmpty(responseSV) && responseSV != serverVersion) {
                                Log("Server Updated: " + responseSV + "!=" + serverVersion);
                                serverVersion = responseSV;
                                isServerUpdated = true;
                            }

                            if (isServerUpdated) {
                                clearQueryCache();
                                App.CloseSplash();
                                SceneManager.LoadScene("StartScreen");
                                return;
                            }

                            if (networkResponse.Data != null) {
                                ServerRewards updateRewards = networkResponse.Data.JSON_Deserialize<ServerRewards>();
                                // Any quest data in the sync resets daily quest progress before
                                // the rewards are applied.
                                if (updateRewards.syncDB.quests != null) {
                                    App.getQuests().ResetDailyProgress();
                                }
                                App.getSaveGame().applyRewards(updateRewards);
                                if (runner) {
                                    runner.SyncUI(updateRewards, false);
                                }
                            }

                            // New PAK pull operation.
                            string gsPAKEvents = TryGetResponsePAK(response, "eventsPAK");
                            // Unlike at login, the events PAK is only loaded and shown here, not
                            // saved to persistent storage.
                            if (gsPAKEvents != null) {
                                App.loadEvents(Util.Unpack(gsPAKEvents));
                                EventCanvas.Open(null);
                            }
                        }
                    }
                }

                // Friends reply: the history stamp is written even when the data turn out empty,
                // and friends are synced only without an errorKey and with non-empty data.
                if (query == "getFriends") {
                    if (response.HasErrors) {
                        Debug.LogWarning("Network issue(getFriends)\n" + response.JSONString);
                    }
                    else {
                        if (queryHistory != null) {
                            queryHistory[query + uid] = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
                        }
                        NetworkResponse networkResponse = new NetworkResponse(response);
                        if (String.IsNullOrEmpty(networkResponse.Error) && !String.IsNullOrEmpty(networkResponse.Data)) {
                            ServerRewards updateFriends = networkResponse.Data.JSON_Deserialize<ServerRewards>();
                            if (updateFriends != null && updateFriends.friends != null) {
                                App.getSaveGame().SyncFriends(updateFriends.friends);
                            }
                        }
                    }
                    return;
                }

                // Se enviara el Error al Handler
                if (
                    query == "buyItem" || query == "buyItemIAP" || query == "marketManager"
                     || (query == "TowerManager" && (uid.CompareTo("getShop") == 0 || uid.StartsWith("buy")))
                    ) {
                    // Purchase replies; TowerManager counts only for getShop or uids starting with
                    // buy. A transport error opens the retry dialog. An errorKey shows its
                    // translation in a panel and still informs the shop. Otherwise the rewards are
                    // recorded for analytics, applied and passed to the shop. All of these then
                    // reach the generic section as well.
                    if (response.HasErrors) {
                        Debug.LogWarning("Network issue(syncPlayer)\n" + response.JSONString);
                        ShowModal(true);
                    }
                    else {
                        NetworkResponse networkResponse = new NetworkResponse(response);
                        var errorKey = networkResponse.Error;
                        if (!string.IsNullOrEmpty(errorKey)) {
                            // Fatal Buy/Merit Error
                            App.ShowModalPanel(App.T("purchase"), string.Format(App.T(errorKey)), ModalPanelManager.Avatar.COLONEL, string.Empty);
                            if (shopOverlay != null) {
                                shopOverlay.OnNetworkResponse(query, networkResponse, uid);
                            }
                        }
                        else {
                            // Response: costCurrency, cost, expandHeroSlots
                            ServerRewards updateRewards = null;
                            if (networkResponse.Data != null) {
                                updateRewards = networkResponse.Data.JSON_Deserialize<ServerRewards>();
                            }
                            // fromQuery tells applyRewards which command produced the rewards;
                            // updateRewards stays null when the reply has no data and is passed on
                            // as null.
                            if (updateRewards != null) updateRewards.fromQuery = query;
                            switch (query) {
                                case "buyItem":
                                case "buyItemIAP":
                                case "marketManager":
                                case "TowerManager":
                                    Analytics.send_Transaction(updateRewards);
                                    break;
                            }

                            App.getSaveGame().applyRewards(updateRewards);
                            if (shopOverlay != null) {
                                shopOverlay.OnNetworkResponse(query, networkResponse, uid, updateRewards);
                            }
                        }
                    }
                }


                // The new display name is taken from the server reply, and the Runner is told
                // whether or not the change succeeded.
                if (query == "changeDisplayName") {
                    if (response.HasErrors) {
                        Debug.LogWarning("Error cambiando el nombre del player\n" + response.JSONString);
                    }
                    else {
                        displayName = response.ScriptData.GetString("displayName");
                    }

                    if (runner) {
                        runner.OnNetworkResponse(query, new NetworkResponse(response), uid);
                    }

                    return;
                }

                // Market status check: creates the market manager from the first reply that
                // carries market data, refreshes its timestamps, and processes any clan join
                // request included in the same reply.
                if (query == "checkStatus") {
                    bool hasError = response.HasErrors;
                    var resultData = TryGetResponseJSON(response, "result", "data");
                    if (hasError) return;
                    ServerRewards updateRewards = resultData.JSON_Deserialize<ServerRewards>();
                    if (!hasError) {
                        if (updateRewards != null) {
                            if (updateRewards.market != null) {
                                // The market manager is created on demand, so the UpdateTS call
                                // below always has one to work on.
                                if (App.getMarketManager() == null) { // There is no market manager yet...
                                    App.loadMarket(updateRewards.market);
                                }

                                App.getMarketManager().UpdateTS(updateRewards.market);
                            }

                            // Ya que llega el pedido de updateo de DB, le agregamos la respuesta del clan request (si existe)
                            if (updateRewards.clanJoinRequest != null && App.getSaveGame() != null) {
                                // A clan join request can ride along on this reply and is applied
                                // to the save game here.
                                App.getSaveGame().ProcessClanJoinRequest(updateRewards);
                            }
                        }
                    }
                }

                // Tutorial events need no handling and skip the generic section.
                if (query == "tutorialEvent") {
                    return;
                }

                // Chat log replies are used only while the chat canvas exists. An error closes the
                // chat and ends the request, and data replace the message list.
                if (query == "ClanManager" && uid == "ChatLog") {
                    if (ChatCanvas.runtimeChatCanvas) {
                        bool gsHasErrors = response.HasErrors;
                        if (gsHasErrors) {
                            ShowLoading(false);
                            ChatCanvas.Close();
                            if (currentRequest != null) currentRequest.active = false;
                            return;
                        }

                        var gsRespData = TryGetResponseJSON(response, "result", "data");
                        if (gsRespData == null) {
                            Debug.LogWarning("Network empty response:" + query);
                            return;
                        }

                        ServerRewards updateRewards = gsRespData.JSON_Deserialize<ServerRewards>();
                        ChatCanvas.OnNewMessageList(updateRewards.clanChatLog, new NetworkResponse(response));
                    }
                }
                else if (query == "ClanManager") {
                    // Other ClanManager replies go to the AllianceManager after any join request
                    // and rewards are applied; CleanJoinRequest also clears the stored request.
                    if (response.HasErrors) {
                        Debug.LogWarning("<b><color=#992222>ClanManager - Server Error</color></b>\n" + response.JSONString);
                        ShowModal(true);
                    }
                    else {
                        NetworkResponse networkResponse = new NetworkResponse(response);
                        if (networkResponse == null || networkResponse.Data == null) {
                            Debug.LogWarning("Network empty response:" + query);
                            return;
                        }

                        ServerRewards updateRewards = networkResponse.Data.JSON_Deserialize<ServerRewards>();

                        // Ya que llega el pedido de updateo de DB, le agregamos la respuesta del clan request (si existe)
                        if (updateRewards.clanJoinRequest != null && App.getSaveGame() != null) {
                            App.getSaveGame().ProcessClanJoinRequest(updateRewards);
                        }

                        // Rewards are tagged with the uid rather than the event key, so
                        // applyRewards sees which clan action produced them.
                        if (updateRewards.rewards != null) {
                            updateRewards.fromQuery = uid;
                            App.getSaveGame().applyRewards(updateRewards);
                        }

                        if (allianceManager) {
                            allianceManager.OnNetworkResponse(query, networkResponse, uid, updateRewards);
                        }

                        if (uid.CompareTo("CleanJoinRequest") == 0) {
                            App.getSaveGame().ResetClanJoinRequest();
                        }
                    }
                }

                // Player detail replies are passed with their parsed data to the PlayerDetailInfo
                // handler when one is registered.
                if (query == "getPlayerInfo") {
                    if (response.HasErrors) {
                        Debug.LogWarning("<b><color=#992222>getPlayerInfo - Server Error</color></b>\n" + response.JSONString);
                        ShowModal(true);
                    }
                    else {
                        NetworkResponse networkResponse = new NetworkResponse(response);
                        if (networkResponse == null || networkResponse.Data == null) {
                            Debug.LogWarning("Network empty response:" + query);
                            return;
                        }

                        ServerRewards updateRewards = networkResponse.Data.JSON_Deserialize<ServerRewards>();

                        if (playerInfoManager) {
                            playerInfoManager.OnNetworkResponse(query, networkResponse, uid, updateRewards);
                        }
                    }
                }

                /**************** GENERIC *****************/
                if (query == "ArenaManager" && uid != null && uid.StartsWith("getRanking")) { // ALLOW SILENCE CACHE
                    // Ranking replies skip the error modal: an error still goes down the path
                    // below, where the Runner receives it and no history stamp is written.
                    checkReward = false;
                }

                // Generic section. An error opens the retry dialog and leaves currentRequest
                // active for RetryConnection. Otherwise the request is closed, the spinner is
                // hidden, and rewards, tutorial steps, config packs and arena data are applied
                // before the Runner is told.
                if (response.HasErrors && checkReward != false) {
                    Debug.LogWarning("Network issue\n" + response.JSONString);
                    ShowModal(true);
                }
                else {
                    ServerRewards updateRewards = null;
                    if (currentRequest != null) currentRequest.active = false;
                    ShowLoading(false);
                    var gsData = TryGetResponseJSON(response, "result", "data");
                    if (!string.IsNullOrEmpty(gsData)) {
                        updateRewards = gsData.JSON_Deserialize<ServerRewards>();

                        //Reward section "updateRewards" attribute + hasServerReward == true
                        if (updateRewards != null) {
                            // Only commands listed in rewardsCommands have their rewards applied
                            // here.
                            if (hasServerReward.Contains(query)) {
                                updateRewards.fromQuery = query;
                                // For RuneManager the uid names the action, so it replaces the
                                // event key as the reward source.
                                if (query.CompareTo("RuneManager") == 0) {
                                    updateRewards.fromQuery = uid;
                                }
                                Log("Command <b>" + query + "</b> has ServerRewards");
                                App.getSaveGame().applyRewards(updateRewards);
                            }

                            // Each step the server reports is set in the tutorial manager; the
                            // flag values come from the call and are not interpreted here.
                            if (updateRewards.tutorialSteps != null && updateRewards.tutorialSteps.Count > 0) {
                                TutorialManager tutorialManager = App.getTutorialManager();
                                if (tutorialManager != null) {
                                    foreach (TutorialManager.MainSteps step in updateRewards.tutorialSteps) {
                                        tutorialManager.SetStatus(step, false, false, true);
                                    }
                                }
                            }
                        }
                    }

                    // A config pack replaces heroes and game config from nested JSON; these are
                    // loaded directly, not unpacked or saved.
                    if (query == "getConfigPack" && !response.HasErrors) {
                        App.loadHeroes(TryGetResponseJSON(response, "configPack", "heroes"));
                        App.loadConfig(TryGetResponseJSON(response, "configPack", "gameConfig"));
                    }

                    if (!response.HasErrors && updateRewards != null && updateRewards.arena != null) {
                        App.getArenaPlayer().applyServerRewards(updateRewards);
                    }

                    if (runner) {
                        NetworkResponse auxRN = new NetworkResponse(response);

                        if (auxRN.HasErrors) {
                            Debug.LogWarning("<b><color=#992222>NetworkManager - Server Error</color></b>\n" + auxRN.JSONString);
                        }
                        else {
                            // The history stamp that queryEventOptimized checks is written here,
                            // and only for successful replies while a Runner is registered.
                            if (queryHistory != null) {
                                queryHistory[query + uid] = Facebook.Unity.Utilities.TotalSeconds(System.DateTime.UtcNow);
                            }
                        }
                        runner.OnNetworkResponse(query, auxRN, uid, updateRewards);
                        if (!auxRN.HasErrors) {
                            // currentRequest is cleared only after a successful reply handled by a
                            // Runner; otherwise it stays for RetryConnection.
                            ClearCurrentRequest();
                        }
                    }
                }
            }
            catch (Exception e) { // <- Must catch everything or game die without go HostPage.
                // The inner try makes sure an error while reporting cannot escape the response
                // callback. The spinner is hidden and the Runner's fade is cleared before the
                // panel is shown.
                try {
                    var strE = e.ToString();
                    Debug.LogErrorFormat("<b>NetworkManager - Error processing {0} response</b>\n{1}", query, strE);
                    ShowLoading(false);
                    if (GetRunner()) {
                        GetRunner().SetFadeLevel(0);
                    }
                    // Sign-in failures offer a full authentication retry; other failures open the
                    // retry dialog for the current request.
                    if (query == "login" || query == "authentication") {
                        App.ShowModalPanel(App.T("networkError"), App.T("serverLoginError"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                    }
                    else {
                        ShowModal(true);
                    }
                    // Every other failure is reported through SendForensic, which uses the
                    // forensic event so currentRequest is kept.
                    if (query != "authentication") { // can't process valid auth empty message
                        Debug.Log("FORENSIC SEND:\n" + strE);
                        SendForensic(query, response, e, uid);
                    }
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Returns true when the error is fully handled. An account already linked to another
        /// player shows a message and falls back one step: Google to Facebook, Facebook to device.
        /// A Google failure signs out and offers a retry. Anything else resets GameSparks, sets
        /// ERROR and offers a full retry, then returns false.
        /// </summary>
        bool showAuthError(string errorType, string uid, string logInfo, GSTypedResponse response) {
            LogWarning("Error Authenticating Device: " + logInfo + ". UID " + uid);
            if (!string.IsNullOrEmpty(errorType) && errorType.CompareTo(Constants.GAMESPARKS_ERROR_ACCOUNT_ALREADY_LINKED) == 0) {
                App.ShowModalPanel(App.T("error"), App.T("accountAlreadyLinked").Replace(@"{social}", uid), ModalPanelManager.Avatar.COLONELERROR);
                if (!string.IsNullOrEmpty(uid)) {
                    if (uid.StartsWith("GooglePlay")) {
                        GoogleLogout();
                        FacebookAuthentication("authentication", false);
                    }
                    if (uid.StartsWith("Facebook")) {
                        FacebookLogout();
                        Authentication();
                    }
                }
                return true;
            }

            // The case-insensitive match accepts uid GooglePlay but not GooglePlay_switch, which
            // goes on to the full reset below.
            if (String.Compare(uid, "googlePlay", true) == 0) {
                GoogleLogout();
                Debug.LogWarning("! Error Authenticating with GooglePlay. Force Logout.");
                App.ShowModalPanel(App.T("networkError"), App.T("googlePlayError"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
                return true;
            }
            loginStatus = LoginStatus.ERROR;
            GS.Reset();
            authToken = null;
            Log("TRY FULL RECONNECTION");
            App.ShowModalPanel(App.T("networkError"), App.T("serverLoginError"), App.T("retry"), retryLogin, ModalPanelManager.Avatar.COLONELERROR);
            return false;
        }

        /// <summary>
        /// Stops any running authentication coroutine before starting a fresh one, so two sign-in
        /// sequences never run at once.
        /// </summary>
        private void retryLogin() {
            StopCoroutine("iQueryAuthentication");
            StartCoroutine("iQueryAuthentication");
        }

        /// <summary>
        /// Reports a failed reply with the tag and uid, the exception, the raw JSON, the tutorial
        /// step, the scene, the app version and the device model. It goes out through queryEvent as
        /// forensic, whose reply is ignored, and any error while reporting is swallowed.
        /// </summary>
        public void SendForensic(string tag, GSTypedResponse response, Exception e, string uid = "") {
            try {
                Dictionary<string, System.Object> parameters = new Dictionary<string, object>();
                if (e != null && e.Message != null) {
                    parameters.Add("text", tag + "(" + uid + ") - " + e.Message.ToString());
                    parameters.Add("stack", e.ToString());
                }
                else {
                    parameters.Add("text", tag);
                }
                if (response != null && response.JSONString != null) {
                    parameters.Add("json", response.JSONString.ToString());
                }

                TutorialManager.MainSteps myTutorialStep;
                // The tutorial step is included only when the manager exists and reports a valid
                // step.
                if (App.getTutorialManager() != null && App.getTutorialManager().validStatus(out myTutorialStep)) {
                    parameters.Add("tutorialStep", myTutorialStep.ToString());
                }

                // internalSceneName is preferred because overlay screens all run inside
                // SharedScreen.
                string sceneName = getInternalSceneName();
                if (String.IsNullOrEmpty(sceneName)) {
                    sceneName = SceneManager.GetActiveScene().name;
                }
                parameters.Add("scene", sceneName);
                parameters.Add("version", Constants.APP_VERSION);
                parameters.Add("model", SystemInfo.deviceModel + "_" + SystemInfo.deviceType);

                queryEvent("forensic", parameters, string.Empty, -1f);
            }
            catch (Exception) { // <- Must catch everything or game die without go HostPage.
            }
        }

        //
        // Display modal dialog with the available options
        //__________________________________________________

        public void ShowRetryModal() {
            // Opens the same retry dialog that failed replies use.
            ShowModal(true);
        }

        public void ExitApplication() {
            App.ExitApplication();
        }

        /// <summary>
        /// Forgets the last request so Update stops counting toward the spinner and RetryConnection
        /// has nothing to resend.
        /// </summary>
        public void ClearCurrentRequest() {
            currentRequest = null;
        }

        /// <summary>
        /// Closes the dialog, reactivates the stored request and sends it again with its original
        /// parameters, including the same eventID.
        /// </summary>
        public void RetryConnection() {
            ShowModal(false);
            if (currentRequest != null) {
                currentRequest.active = true;
                switch (currentRequest.type) {
                    case NetworkRequest.RequestType.LogEventRequest:
                        queryEvent(currentRequest.key, currentRequest.parameters, currentRequest.uid, currentRequest.loadingThreshold);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true and stores the new UUID when the username from the server, reduced to its
        /// canonical form, differs case-insensitively from the stored one. Nothing changes when no
        /// UUID is stored yet, and then newName stays "?".
        /// </summary>
        private bool UpdatePlayerPrefs(string userName) {
            string uidKey = Constants.PLAYER_PREFS_UUID_KEY;
            string oldName = "?";
            string newName = "?";
            bool reResult = false;

            if (PlayerPrefs.HasKey(uidKey)) {
                oldName = PlayerPrefs.GetString(uidKey);
                if (App.verbose && !String.IsNullOrEmpty(oldName) && !String.IsNullOrEmpty(userName) && oldName.ToUpper() != userName.ToUpper()) {
                    Debug.Log("<b>====>> TRY UPDATE PLAYER PREFS UID:</b>\n Old:" + oldName + ", NEW:" + userName);
                }
                // The part after the separator is kept with the separator in front: a name of the
                // form prefix, separator, rest becomes separator plus rest.
                if (userName.ContainsIgnoreCase(Constants.GAMESPARKS_UUID_SEPARATOR)) {
                    var nameParts = userName.Split(new string[] { Constants.GAMESPARKS_UUID_SEPARATOR_LCASE, Constants.GAMESPARKS_UUID_SEPARATOR }, StringSplitOptions.None);
                    newName = Constants.GAMESPARKS_UUID_SEPARATOR + nameParts[1];
                    if (String.Compare(oldName, newName, true) != 0) {
                        reResult = true;
                    }
                }
                else if (userName.ContainsIgnoreCase("gb2-")) {
                    // For gb2-abc-def the split gives an empty string and abc-def, so newName is
                    // gb2-abc-def again; any text before the first gb2- is dropped.
                    var nameParts = userName.Split(new string[] { "gb2-" }, StringSplitOptions.None);
                    newName = "gb2-" + nameParts[1];
                    if (String.Compare(oldName, newName, true) != 0) {
                        reResult = true;
                    }
                }
                else {
                    reResult = false; // No update from server... never update from server on this case...
                }
            }

            if (reResult) {
                PlayerPrefs.SetString(uidKey, newName);
                PlayerPrefs.Save();
            }

            return reResult;
        }

        // Updates the Local Notifications
        public void UpdateLocalNotifications(bool paused) {

            // On resume all local notifications are cancelled. On pause, energy and arena tickets
            // compete and only the sooner of the two is scheduled at the end. Free cubes, training
            // and the flying island are each sent at once if they fall before that pick, and the
            // alliance season notice is sent whenever it is more than 10 s away. Any exception is
            // only logged.
            SaveGame save = App.getSaveGame();
            UserSettings options = App.getSettings();

            // Logic Protection
            if (save == null || options == null) return;

            try {
                Debug.Log("<b>Team Z - Update Local Notifications</b>\nPause Status:" + paused);
                if (!paused) {
                    // Cancel all
                    LocalNotification.CancelAllNotifications();
                }
                else {
                    // Only send the smaller notification, cancel others...
                    string deltaNotificationTitle = null;
                    string deltaNotificationBody = null;
                    int delaySmall = 9999999;

                    // Check if notifications are disabled
                    if (!options.NotificationsEnabled) {
                        Debug.Log("Notifications are disabled!");
                        return;
                    }

                    // For example a maximum energy of 10, a current energy of 7 and a reload of
                    // 300 give a delay of 900 seconds; delays of 10 seconds or less are ignored.
                    int delta = save.getMaxEnergy() - save.getEnergy();
                    int delay = save.getEnergyReload() * delta;
                    if (delay > 10) {
                        if (App.verbose) Debug.Log("Left Energy:" + delta);
                        if (delay < delaySmall) {
                            deltaNotificationTitle = App.T("notify_energy");
                            deltaNotificationBody = App.T("notify_energyBody");
                            delaySmall = delay;
                        }
                    }

                    // Arena tickets use the game config reload interval; a shorter delay replaces
                    // the energy choice.
                    delta = save.getMaxArenaTickets() - save.getArenaTickets();
                    delay = App.getGameConfig().getData().arena.reloadInterval * delta;
                    if (delay > 10) {
                        if (App.verbose) Debug.Log("Left Arena Ticket:" + delta);
                        if (delay < delaySmall) {
                            deltaNotificationTitle = App.T("notify_arenaTicket");
                            deltaNotificationBody = App.T("notify_arenaTicketBody");
                            delaySmall = delay;
                        }
                    }

                    int _ts;
                    // Both the stored timestamp and the remaining seconds must exceed 10. This
                    // notification is sent right away rather than competing for the final pick,
                    // and it is compared against the energy and ticket choice made so far.
                    _ts = App.getSaveGame().getTimer("freeCube", false);
                    delay = (int)App.getTime().SecondsTo(_ts);
                    if (_ts > 10 && delay > 10) {
                        if (App.verbose) Debug.Log("Left FreeCube:" + delay);
                        if (delay < delaySmall) {
                            LocalNotification.Send(delay, App.T("notify_freeCube"), App.T("notify_freeCubeBody"));
                        }
                    }
                    else {
                        if (App.verbose) Debug.Log("No seconds to Left FreeCube. Delay = " + delay + ", TS:" + _ts);
                    }
                    _ts = App.getSaveGame().getTimer("freeSuperCube", false);
                    delay = (int)App.getTime().SecondsTo(_ts);
                    if (_ts > 10 && delay > 10) {
                        if (App.verbose) Debug.Log("Left FreeSuperCube:" + delay);
                        if (delay < delaySmall) {
                            LocalNotification.Send(delay, App.T("notify_freeSuperCube"), App.T("notify_freeSuperCubeBody"));
                        }
                    }
                    else {
                        if (App.verbose) Debug.Log("No seconds to Left FreeSuperCube. Delay = " + delay + ", TS:" + _ts);
                    }

                    // Training completion follows the same rule as the cubes: sent at once if over
                    // 10 seconds and sooner than the current pick.
                    delay = Mathf.FloorToInt(App.getSaveGame().secondsToTrainingComplete());
                    if (delay > 10) {
                        if (App.verbose) Debug.Log("Left Training Complete:" + delay);
                        if (delay < delaySmall) {
                            LocalNotification.Send(delay, App.T("notify_trainingComplete"), App.T("notify_trainingCompleteBody"));
                        }
                    }
                    else {
                        if (App.verbose) Debug.Log("No seconds to Left TrainingComplete. Delay = " + delay);
                    }

                    string unusedText = string.Empty; //Evito poluir datos aqui, ya que las notificaciones no usan esta data
                    // The flying island notice is considered only while it is locked, counting
                    // down to its timer.
                    if (App.getSaveGame().isFlyingIslandLocked()) {
                        int flyingExitsAt = App.getSaveGame().getFlyingTimer();
                        delay = (int)App.getTime().SecondsTo(flyingExitsAt, ref unusedText, true);
                        if (delay > 10) {
                            if (App.verbose) Debug.Log("Left Atlantis Open:" + delay);
                            if (delay < delaySmall) {
                                LocalNotification.Send(delay, App.T("notify_atlantisOpen"), App.T("notify_atlantisOpenBody"));
                            }
                        }
                        else {
                            if (App.verbose) Debug.Log("No seconds to Open Atlantis. Delay = " + delay);
                        }
                    }
                    else {
                        if (App.verbose) Debug.Log("Atlantis is Open. Skip Notification...");
                    }

                    // The alliance season notice needs a clan with season info, an unlocked
                    // alliance and a closed season; it ignores the energy and ticket pick.
                    if (ClanManager.clan != null && ClanManager.clan.seasonInfo != null && !App.getSaveGame().isAllianceLocked() && !ClanManager.IsSeasonOpen()) {
                        string tText = string.Empty;
                        long seconds = (long)App.getTime().SecondsTo(ClanManager.clan.seasonInfo.seasonID, ref tText, false);
                        if (seconds > 10) {
                            Debug.Log("CLAN NOTIFICATION TIME:" + tText);
                            LocalNotification.Send(seconds, App.T("_notify_allianceOpen"), App.T("_notify_allianceOpenBody"));
                        }
                    }

                    // The initial value 9999999 acts as "nothing chosen", so the final
                    // notification is sent only when energy or tickets produced a delay.
                    if (delaySmall > 10 && delaySmall < 9999999 && deltaNotificationTitle != null) {
                        if (App.verbose) {
                            Debug.Log("SELECTED NOTIFICATION:" + deltaNotificationTitle);
                        }
                        LocalNotification.Send(delaySmall, deltaNotificationTitle, deltaNotificationBody);
                    }
                }
            }
            catch (System.Exception e) {
                Debug.Log("NOTIFY EXCEPTION:" + e.ToString());
            }
        }

        /// <summary>
        /// On pause, notifications are scheduled and the time is recorded. On resume, notifications
        /// are cancelled, and a background stay longer than maxBackground restarts the game.
        /// Analytics are uploaded in both cases, even after an exception.
        /// </summary>
        void OnApplicationPause(bool paused) {
            try {
                leftApp = paused;
                float secondsAway = 0;
                if (!paused) { // If were you plugged and pause...
                    // Time away is measured only on resume, from the realtime stored at the
                    // previous pause.
                    secondsAway = Time.realtimeSinceStartup - lastFocusTime;
                }

                UpdateLocalNotifications(paused);
                lastFocusTime = Time.realtimeSinceStartup;

                if (!paused) {
                    Scene scene = SceneManager.GetActiveScene();
                    string sn = scene.name.ToLower();
                    // Time spent away is ignored while StartScreen is active, so that screen never
                    // triggers a restart.
                    if (sn == "startscreen") secondsAway = 0;  // Skip from crash.

                    // on resume, check time, reset if needed...
                    float maxBk = 900; // 15 min.
                    if (App.getGameConfig() != null) {
                        maxBk = App.getGameConfigData().maxBackground;
                    }

                    // The limit defaults to 900 seconds and is raised to at least 60; for example
                    // with a configured 600 s and 1000 s away the game restarts, and with a
                    // configured 30 s the limit becomes 60.
                    if (maxBk < 60) maxBk = 60; // Secure value (cant be lower than 60 seconds)
                    if (secondsAway > maxBk) {
                        App.RestartGameAndCleanCache();
                    }

                    lastFocusTime = Time.realtimeSinceStartup;
                }
            }
            catch (System.Exception) {
                lastFocusTime = Time.realtimeSinceStartup;
            }
            App.getAnalytics().UploadNow(); //Send pending Analytics connection
        }

        /// <summary>
        /// Starts the scene coroutine and sets App.loadingScene, which the coroutine clears when it
        /// finishes. Only errors while starting the coroutine are caught here.
        /// </summary>
        public void LoadSceneAsync(string sceneName, bool forceUnload = false, float startDelay = 0f) {
            // These four scene names are lower-cased before use; all other names pass through
            // unchanged.
            if (sceneName == "Azotea" || sceneName == "tower_1" || sceneName == "tower_2" || sceneName == "tower_3") {
                sceneName = sceneName.ToLower();
            }

            App.loadingScene = true;
            try {
                StartCoroutine(iLoadSceneAsync(sceneName, forceUnload, startDelay));
            }
            catch (System.Exception x) {
                Debug.LogError("LOAD SCENE ASYNC ERROR: " + x.ToStringNullOk());
                Debug.LogError("LOAD SCENE ASYNC ERROR: " + x.StackTrace.ToStringNullOk());
            }
        }

        /// <summary>
        /// Only the menu scene counts as resident: loads from it join the new scene additively, and
        /// it is never unloaded.
        /// </summary>
        private bool isResidentScene(string name) {
            name = name.ToLower();
            if (name.CompareTo("menu") == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a screen name, ignoring case, to the prefab that is loaded into SharedScreen; any
        /// other name returns null and is loaded as a real scene.
        /// </summary>
        private string getOverlaySceneResource(string name) {
            name = name.ToLower();
            if (name.CompareTo("map") == 0) {
                return "MapScreen";
            }
            else if (name.CompareTo("characters") == 0) {
                return "CharactersScreen";
            }
            else if (name.CompareTo("fuse") == 0) {
                return "FuseScreen";
            }
            else if (name.CompareTo("arena") == 0) {
                return "ArenaScreen";
            }
            else if (name.CompareTo("creation") == 0) {
                return "CreationScreen";
            }
            else if (name.CompareTo("artefacts") == 0) {
                return "ArtefactsScreen";
            }
            else if (name.CompareTo("gym") == 0) {
                return "GymScreen";
            }
            return null;
        }

        /// <summary>
        /// Moves to a scene in three ways. An overlay screen instantiates its prefab into
        /// SharedScreen. A scene already in memory is reactivated. Anything else is loaded from an
        /// asset bundle or the build, additively when joining. A fade runs first, and errors
        /// restart the game with a clean cache.
        /// </summary>
        private IEnumerator iLoadSceneAsync(String sceneName, bool forceUnload, float startDelay) {
            Runner myRunner = GetRunner();
            Scene currentScene = SceneManager.GetActiveScene();
            GameObject[] currentSceneObjects = currentScene.GetRootGameObjects();
            Analytics.Send_NavigationBySceneName(sceneName);
            App.CloseModalPanel();
            bool joinScene = false;
            var overlayScene = getOverlaySceneResource(sceneName);
            // Overlay screens all use SharedScreen, which GetSharedScene creates when it is
            // missing, so overlay loads always take the in-memory path below; for example map
            // becomes MapScreen with internalSceneName Map.
            if (overlayScene != null) {
                sceneName = "SharedScreen";
                joinScene = true;
                GetSharedScene();
                internalSceneName = overlayScene.Replace("Screen", string.Empty);

                if (currentSceneObjects != null) {
                    foreach (GameObject task in currentSceneObjects) {
                        if (task == null || task.name == null) continue;
                        // Only the global modal panel is destroyed at this point; the remaining
                        // roots are dealt with once the target scene is chosen.
                        if (task.name == "Global - ModalPanel") {
                            Destroy(task);
                        }
                    }
                }

            }
            else {
                internalSceneName = sceneName;
            }

            // Leaving the resident menu joins the next scene additively so the menu stays loaded;
            // forceUnload below overrides this.
            if (isResidentScene(currentScene.name)) {
                joinScene = true;
            }

            if (forceUnload) {
                joinScene = false;
            }


            Scene newScene = SceneManager.GetSceneByName(sceneName);



            int doFadeOut = 1;

            // The animation always start from previous scene to current isfadein = true
            if (myRunner != null && myRunner.name != null) {
                string myRunnerName = myRunner.name.ToLower();
            }
            string mySceneName = internalSceneName.ToLower();

            // Fade args: DOAFTER_UNLOAD=0, DOAFTER_LOAD=1, DOAFTER_LOAD_WITH_SPLASH=2
            if (mySceneName != null) {
                // Menu skips the fade when it is already loaded and uses the splash otherwise.
                // Gym, characters, map and arena always use the splash. Fuse and creation use it
                // only when their resource is not already held by VResources, and every other
                // scene fades without the splash.
                switch (mySceneName) {
                    case "menu":
                        doFadeOut = 0;
                        if (!newScene.isLoaded) {
                            doFadeOut = 2;
                        }
                        break;
                    case "gym":
                    case "characters":
                    case "map":
                    case "arena":
                        doFadeOut = 2;
                        if (MenuManager.getSceneInstance()) {
                            MenuManager.getSceneInstance().disableFading = false; // Reset on leave scene in case new scene is gym
                            // return to default in next scene.
                        }
                        break;
                    case "fuse":
                    case "creation":
                        if (!VResources.Contains(getOverlaySceneResource(mySceneName))) {
                            doFadeOut = 2;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Waits until the Runner's fade reaches 0.99, sets it to exactly 1, then lets two more
            // frames render before any scene work; useSplash is true only for the splash case.
            if (doFadeOut != 0) {
                myRunner.useSplash = doFadeOut == 2;
                myRunner.BeginFade(1);
                while (myRunner.alpha < 0.99f) {
                    yield return 0;
                }
                myRunner.alpha = 1.0f;
                // Wait for first frame render...
                for (int title = 0; title < 2; title++) // change to 2 for latest unity version. Prevent bad graphics.
                {
                    yield return 0;
                }
            }

            // Add a wait-to-load time
            if (startDelay > 0.1f) {
                // Optional extra wait in real time; values of 0.1 s or less are ignored.
                yield return new WaitForSecondsRealtime(startDelay);
            }

            // In-memory path: the old roots named Global… are destroyed and the rest deactivated,
            // the target becomes the active scene, its roots are reactivated, and the last Runner
            // found among them gets OnStartFromMemory.
            if (newScene.IsValid()) {
                // Scene is present in memory.
                try {
                    joinScene = true;
                    if (currentSceneObjects != null) {
                        foreach (GameObject task in currentSceneObjects) {
                            if (task == null) continue;
                            if (task.name == null) continue;
                            if (task.name.StartsWith("Global")) {
                                Destroy(task);
                            }
                            else {
                                task.SetActive(false);
                            }
                        }
                    }
                    SceneManager.SetActiveScene(newScene);

                    GameObject[] gameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
                    if (gameObjects != null) {
                        Runner xRunner = null;
                        foreach (GameObject task in gameObjects) {
                            Runner tRunner = task.GetComponent<Runner>();
                            if (tRunner != null) xRunner = tRunner;
                            task.SetActive(true);
                        }
                        if (xRunner) xRunner.OnStartFromMemory();
                    }
                }
                catch (System.Exception ex) {
                    Debug.LogError("ERROR LOADING SCENE(A):" + ex.ToString());
                    App.RestartGameAndCleanCache();
                    yield break;
                }

                // If the overlay resource is still loading asynchronously, the coroutine waits for
                // it before instantiating.
                if (overlayScene != null) {
                    ResourceRequest task = VResources.getPendingAsync(overlayScene);
                    if (task != null) {
                        App.Trace("<b>Wait until end of load...</b>\n" + overlayScene);
                        yield return task; //  wait for end of load aditional resources...
                    }
                }

                try {
                    if (overlayScene != null) {
                        var resource = VResources.Load<GameObject>(overlayScene);
                        var overlayResource = Instantiate(resource);
                        if (overlayResource) {
                            // The Global prefix marks the instance for destruction on the next
                            // scene change.
                            overlayResource.name = "Global " + overlayScene;
                        }
                        Color renderColor = Color.white;
                        // Arena, artefacts and gym get darker flat ambient light; every other
                        // overlay uses white.
                        switch (internalSceneName.ToLower()) {
                            case "arena":
                                renderColor = new Color(0.7f, 0.7f, 0.7f);
                                break;
                            case "artefacts":
                                renderColor = new Color(0.4f, 0.4f, 0.4f);
                                break;
                            case "gym":
                                renderColor = new Color(0.6f, 0.6f, 0.6f);
                                break;
                        }
                        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
                        RenderSettings.ambientLight = renderColor;
                        RenderSettings.ambientSkyColor = renderColor;
                    }

                    // The previous scene is unloaded only when it is neither resident, nor an
                    // overlay screen, nor SharedScreen itself.
                    if (!isResidentScene(currentScene.name) && getOverlaySceneResource(currentScene.name) == null && currentScene.name != "SharedScreen") {
                        SceneManager.UnloadSceneAsync(currentScene.name);
                    }
                }
                catch (System.Exception ex) {
                    Debug.LogError("ERROR LOADING SCENE(B):" + ex.ToString());
                    App.RestartGameAndCleanCache();
                    yield break;

                }

                App.loadingScene = false;
                if (App.doPlayBackSoundAfterLoad) {
                    App.PlayUI(AudioCommon.ui_back_click);
                    App.doPlayBackSoundAfterLoad = false;
                }
                yield break;
            }

            // Loading path for scenes not yet in memory. When joining, the old roots named Global…
            // are destroyed and the old EventSystem is disabled, so the incoming scene's own
            // EventSystem takes input.
            AssetBundleManager.FileMap m = null;

            try {
                // Loading assets from asset bundles
                if (App.doPlayBackSoundAfterLoad) {
                    App.PlayUI(AudioCommon.ui_back_click);
                    App.doPlayBackSoundAfterLoad = false;
                }

                if (joinScene) {
                    for (int i = 0; i < currentSceneObjects.Length; i++) {
                        GameObject task = currentSceneObjects[i];
                        if (task.name.StartsWith("Global")) {
                            Destroy(task);
                        }
                        if (task.name.CompareTo("EventSystem") == 0) {
                            task.SetActive(false);
                        }
                    }
                }

            }
            catch (System.Exception ex) {
                Debug.LogError("ERROR LOADING SCENE(C):" + ex.ToString());
                App.RestartGameAndCleanCache();
                yield break;
            }


            if (string.IsNullOrEmpty(overlayScene)) {
                internalSceneName = sceneName;
            }
            else {
                internalSceneName = overlayScene.Replace("Screen", string.Empty);
            }
            // A scene listed in the asset bundle map is loaded from its bundle; otherwise it is
            // loaded from the build, replacing everything unless joinScene asks for an additive
            // load.
            m = AssetBundleManager.GetSceneInfo(sceneName);

            if (App.getTutorialManager() != null) {
                App.getTutorialManager().hideTutorial();
            }

            if (m != null) {
                AssetBundleLoadOperation operation = AssetBundleManager.LoadLevelAsync(m.assetBundle, sceneName, joinScene);
                while (!operation.IsDone()) {
                    yield return null; // wait for load from bundle...
                }
            }
            else {
                // Load From CD or DevFolder
                AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, joinScene == false ? LoadSceneMode.Single : LoadSceneMode.Additive);
                while (!operation.isDone) {
                    yield return null;
                }
            }

            try {
                // After an additive load the new scene becomes active and every old root is
                // deactivated; App.loadingScene is cleared here and again at the end.
                if (joinScene) {
                    newScene = SceneManager.GetSceneByName(sceneName);
                    if (newScene.IsValid()) {
                        SceneManager.SetActiveScene(newScene);
                    }
                    App.loadingScene = false;
                    if (currentSceneObjects != null) {
                        foreach (GameObject task in currentSceneObjects) {
                            if (task == null) continue;
                            task.SetActive(false);
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                Debug.LogError("ERROR LOADING SCENE(C):" + ex.ToString());
                App.RestartGameAndCleanCache();
                yield break;
            }

            // The target frame rate is reapplied after every loaded scene.
            Application.targetFrameRate = Constants.FPS;
            App.loadingScene = false;
        }

        /// <summary>
        /// Returns the loaded SharedScreen or creates an empty one with that name, which makes it
        /// valid for the in-memory path of iLoadSceneAsync.
        /// </summary>
        public Scene GetSharedScene() {
            Scene newScene = SceneManager.GetSceneByName("SharedScreen");
            if (!newScene.isLoaded) {
                newScene = SceneManager.CreateScene("SharedScreen");
            }
            return newScene;
        }


        /// <summary>
        /// Opens the Facebook page and sends the fbLike event, whose reply reloads the inbox when
        /// it carries one. The flag is cleared right after opening, so it only guards against a
        /// call arriving while OpenURL runs.
        /// </summary>
        public void FBLike() {
            try {
                if (!fbLikeRunning) {
                    fbLikeRunning = true;
                    Debug.Log("FBLIKE: Intentando abrir facebook web");
                    Application.OpenURL(Constants.FACEBOOK_PAGE_WEB);
                    fbLikeRunning = false;
                    App.getNetworkManager().queryEvent("fbLike", null, string.Empty, -1f);
                }
            }
            catch (Exception ex) {
                fbLikeRunning = false;
                Debug.LogError("ERROR FBLIKE: " + ex.ToString());
            }
        }

        /// <summary>
        /// Android only: asks the current activity's PackageManager for every installed package and
        /// returns true on an exact, case-sensitive packageName match.
        /// </summary>
        private bool checkPackageAppIsPresent(string package) {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject uo = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject pm = uo.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject list = pm.Call<AndroidJavaObject>("getInstalledPackages", 0);
            int size = list.Call<int>("size");
            for (int i = 0; i < size; i++) {
                AndroidJavaObject item = list.Call<AndroidJavaObject>("get", i);
                string pkg = item.Get<string>("packageName");
                if (pkg.CompareTo(package) == 0) {
                    return true;
                }
            }
            return false;
        }
    }
}
