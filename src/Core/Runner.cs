/*
 * Base MonoBehaviour for a scene's controller. On start it raises the EventSystem drag threshold
 * on small screens, initialises App and registers itself with the network manager, and sends a
 * player with no save game to StartScreen. About 0.1 s later it builds a pool of ten audio sources
 * and shows any chat message left pending. Each OnGUI call moves the alpha of a full-screen black
 * overlay in the current fade direction, or hands the screen to LoadingSplash, and draws a
 * developer menu in dev mode. Subclasses override the virtual callbacks for network responses,
 * actions, ads, overlays and UI sync; here they return defaults.
 */
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using Core.Network;
using SmartLocalization;

namespace Core
{
	/// <summary>
	/// Only one per GameObject; getActiveRunner returns whichever runner most recently ran
	/// BaseStart.
	/// </summary>
	[DisallowMultipleComponent]
	public class Runner : MonoBehaviour {
		#region VARIABLES

		[Header("Runner")]

		public AudioClip music;
		public AudioClip moodMusic;
		public bool stopMusic;
		public List<GameObject> hideOnOverlays;

		public Camera runnerCamera;
		public ChatIcon chatIcon;

		[HideInInspector]
		public bool disableFading = false;

		/// <summary>
		/// Alpha change per unit of fixedDeltaTime; SetFadeSpeed and iFadeInOut restore this value.
		/// </summary>
		private static float DEFAULT_FADE_SPEED = 64.0f;

		/// <summary>
		/// Pool of ten sources filled by InitAudio; it stays null until iDelayInit runs, so
		/// PlaySound and PlayUI return null before then.
		/// </summary>
		private List <AudioSource> audioSource;
		public bool useSplash = false;

		public bool alwaysScreenOn = true;

		private float accum;
		private int frames;
		private float fadeSpeed = DEFAULT_FADE_SPEED;
		/// <summary>
		/// A very low GUI.depth draws the fade overlay in front of other OnGUI content.
		/// </summary>
		private int drawDepth = -1000;
		/// <summary>
		/// Overlay opacity in 0..1; it starts at 1 with fadeDir -1, so every scene opens black and
		/// fades in.
		/// </summary>
		public float alpha = 1f;
		/// <summary>
		/// -1 fades in (alpha falls), 1 fades out to black, 0 holds the current level.
		/// </summary>
		private int fadeDir = -1;

		private GUIStyle style;
		private Rect startRect = new Rect (10, 10, 150, 50);

		private bool devToolsOpen = false;
		private string sFPS = string.Empty;
		private static string debugInfo;

		/// <summary>
		/// Level shown by the LEVEL UP dev button; it is incremented before each open, so the first
		/// press opens level 2.
		/// </summary>
		private static int _debug_levelUp = 1;
		public static bool showDebugMenu = false;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// True when BaseStart redirected to StartScreen; StartCheck returns its negation.
		/// </summary>
		public bool hasError { get; private set; }

		#endregion

		/// <summary>
		/// Snaps the screen to black, then fades it in.
		/// </summary>
		public virtual void OnStartFromMemory()
		{
			alpha = 1.0f;
			BeginFade (-1);
		}

		public virtual void Awake()
		{
			if (alwaysScreenOn) {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			} else {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			hasError = false;
			disableFading = false;
		}

		/// <summary>
		/// Runs the start sequence and returns false if it redirected to StartScreen.
		/// </summary>
		public bool StartCheck()
		{
			BaseStart ();
			return !hasError;
		}

		public virtual void Start() {
			BaseStart ();
		}

		void BaseStart()
		{
			// updates the configurationn of the Eventsystem for
			// low resolution mobile. this prevent some touch
			// to fail at this resolutions.
			EventSystem system = EventSystem.current;
			if (system && Screen.height <= 720) {
				system.pixelDragThreshold = 16;
			}
		
			hasError = false;
			App.Init ();
			App.getNetworkManager().SetRunner (this);
			App.getAvatarCache().GC();

			// With no save game, any scene other than StartScreen or Splash is stored in
			// App.nextScene and replaced by StartScreen. hasError is set and the delayed audio
			// init is skipped.
			if (App.getSaveGame () == null) {
				string scene = SceneManager.GetActiveScene().name;
				if (scene.CompareTo("StartScreen") != 0 && scene.CompareTo("Splash") != 0){
					App.nextScene = scene;
					SceneManager.LoadScene("StartScreen");
					hasError = true;
					return;
				}
			} else {
				// The tutorial manager is created lazily, then told which runner is current.
				if (App.getTutorialManager () == null) {
					App.loadTutorialManager();
				}
				App.getTutorialManager ().SetRunner (this);
			}

			// Audio, music and pending chat are set up 0.1 s later in iDelayInit.
			StartCoroutine (iDelayInit ());
		}

		IEnumerator iDelayInit()
		{
			yield return new WaitForSeconds (0.1f);

			InitAudio();

			if (stopMusic) {
				App.getMusicManager ().Stop ();
			}

			// Time.timeScale carries over between scenes, so a pause or dev speed left over is
			// reset here.
			Time.timeScale = 1.0f;

			// check if exists a pending chat message
			if (App.getNetworkManager() && App.getNetworkManager().chatPending != null && chatIcon != null) {
				OnNewMessage(App.getNetworkManager().chatPending);
				App.getNetworkManager ().chatPending = null;
			}
		}

		/// <summary>
		/// Returns the runner held by the network manager, which BaseStart sets.
		/// </summary>
		public static Runner getActiveRunner()
		{
			return App.getNetworkManager().GetRunner();
		}

		//Apply the SFX efects
		public bool ApplySettings(){
			UserSettings us = App.getSettings();

			// Disabled SFX means volume 0 on every pooled source; music volume is left to the
			// music manager.
			float vol = us.SFXVolume;
			if (!us.SFXEnabled) {
				vol = 0.0f;
			}

			// Needs InitAudio to have run, since it walks audioSource.
			foreach (AudioSource src in audioSource) {
				src.volume = vol;
			}

			App.getMusicManager().ApplySettings();
			return true;
		}

		public virtual bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards serverReward = null)
		{
			return false;
		}

		public virtual bool OnAvatarUpdated(string playerID, Sprite newSprite){
			return false;
		}

		/// <summary>
		/// Base handling only logs the action and reports it as handled.
		/// </summary>
		public virtual bool OnAction(string key, GameObject sender = null){
			Debug.LogFormat ("<b>Runner - {0} Event Received\n</b>Action: {1} from {2}", name, key, sender == null ? "?" : sender.name);
			return true;
		}

		public virtual bool OnEventAD(string key, string status, string param){
			//evento generico
			if (!string.IsNullOrEmpty(key)){
				//fin del video
				if (key.CompareTo("Finished") == 0){
					// Only a Finished event unmutes audio and hides loading. Unless the video was
					// skipped, a rewarded status is reported as success, an aborted one as cancel
					// and anything else as fail.
					App.SetAudioMute(false);
					App.getNetworkManager().ShowLoading(false, false);
					if (!App.getAnalytics().isVideoSkipped(status)){
						if (App.getAnalytics().isVideoRewarded(status)){
							Analytics.Send_CustomAdSuccess(param, "REWARDED_VIDEO");
						}
						else if (App.getAnalytics().isVideoAborted(status)){
							Analytics.Send_CustomAdCancel(param, "REWARDED_VIDEO");
						}
						else {
							Analytics.Send_CustomAdFail(param, "REWARDED_VIDEO");
						}
					}
				}			
			}
		
			Debug.LogFormat ("<b>Runner - {0} Event AD Received\n</b>status: {1} param {2}", key, status, param);
			try{

			// While the shop is open, its result is returned. An exception from it is logged and
			// the method falls back to true.
			if (App.getNetworkManager().isShopActive()){
				return App.getNetworkManager().GetShop().OnEventAD(key, status, param);
			}

			}catch(System.Exception e){Debug.LogWarning("Error processing OnEventAD (ShopManager)" + e.ToString());}


			return true;
		}

		public virtual bool isValid(TutorialManager.MainSteps step){
			return false;
		}

		public virtual void SyncUI(ServerRewards serverRewards, bool showFX){
		
		}

		public virtual void OnOverlayEvent(string eventName, string overlayType = ""){
			try{
				if (hideOnOverlays == null){
					return;
				}

				// Only "open" hides the listed objects and "close" shows them again; other names
				// and any exception are ignored.
				if (eventName.CompareTo ("open") == 0) {
					for (int i=0; i<hideOnOverlays.Count; ++i){
						hideOnOverlays[i].SetActive(false);
					}	
				}
				else if (eventName.CompareTo ("close") == 0) {
					for (int i=0; i<hideOnOverlays.Count; ++i){
						hideOnOverlays[i].SetActive(true);
					}	
				}
			}catch(System.Exception){}
		}

		#region FADE

		void OnGUI(){
			DrawDEV_GUI();

			// Each OnGUI call (Unity may make several per frame) moves alpha by
			// fadeDir*fadeSpeed*fixedDeltaTime. With a fixedDeltaTime of 0.02, the default speed
			// gives 1.28 per call, so a fade finishes in one call; speed 8 gives 0.16 per call.
			alpha += fadeDir * fadeSpeed * Time.fixedDeltaTime;
			alpha = Mathf.Clamp01(alpha);

			// Once fully faded in, the splash is hidden and nothing is drawn.
			if (alpha < 0.01f){
				if (LoadingSplash.Instance){
					LoadingSplash.Instance.HideSplash();
				}
				return;
			}

			if (disableFading) {
				if (LoadingSplash.Instance){
					LoadingSplash.Instance.HideSplash();
				}
				return;
			}
			
			// With useSplash, LoadingSplash replaces the black overlay while alpha is 0.01 or
			// more.
			if (useSplash) {
				if (LoadingSplash.Instance){
					LoadingSplash.Instance.ShowSplash();
				}
			} else {

				if (LoadingSplash.Instance){
					LoadingSplash.Instance.HideSplash();
				}

				// Black tinted by alpha, stretched over the whole screen.
				GUI.color = new Color (0, 0, 0, alpha);
				GUI.depth = drawDepth;
				GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), Util.loadTexture, ScaleMode.StretchToFill, true);
			}
		}

		/// <summary>
		/// Only sets the direction; OnGUI applies the change.
		/// </summary>
		public void BeginFade(int direction)
		{
			fadeDir = direction;
		}

		public void SetFadeSpeed(float f = 0.0f)
		{
			// Zero (the default) or any value under 0.001 restores DEFAULT_FADE_SPEED.
			if (f < 0.001f) {
				f = DEFAULT_FADE_SPEED;
			}

			fadeSpeed = f;
		}

		public void FadeInOut(float fadeSpeed = 8.0f)
		{
			StartCoroutine (iFadeInOut (fadeSpeed));
		}

		/// <summary>
		/// Fades to black, polling every 0.1 s until alpha reaches 0.99, then fades back in. The
		/// speed is reset right after BeginFade(-1), so the fade-in runs at DEFAULT_FADE_SPEED.
		/// </summary>
		IEnumerator iFadeInOut(float speed)
		{
			fadeSpeed = speed;
			BeginFade (1);
			while (alpha < 0.99f) {
				yield return new WaitForSeconds(0.1f);
			}

			BeginFade(-1);
			fadeSpeed = DEFAULT_FADE_SPEED;
		}

		/// <summary>
		/// Holds the overlay at the given opacity by setting the direction to 0.
		/// </summary>
		public void SetFadeLevel(float a){
			alpha = a;
			fadeDir = 0;
		}

		#endregion

		public virtual void OpenShop(string tab){
			App.PlayUI(AudioCommon.ui_generic_click);
			// The click plays first; the shop opens only if the tutorial manager accepts a Shop
			// event.
			if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop)){
				return;
			}

			ShopManager.Open(tab);
		}

		public virtual void Update()
		{
			// targetFrameRate is honoured only with vSync off, so both are set every frame.
			Application.targetFrameRate = Constants.FPS;
			QualitySettings.vSyncCount = 0;
		}

		public static void SetDebugInfo(string s)
		{
			debugInfo = s;
		}

		public void DrawDEV_GUI()
		{
			// Drawn only in dev mode with showDebugMenu set.
			if (!App.isDevMode)
				return;

			if (!showDebugMenu)
				return;

			if (style == null) {
				style 					= new GUIStyle (GUI.skin.window);
				style.normal.textColor	= Color.yellow;
				style.onNormal.background = null;
				style.fontStyle 		= FontStyle.Bold;
			}

			int w 		= 256;
			int h 		= 336;
			float top 	= Screen.height - 32;

			// F9, F10 and F11 set both Time.timeScale and App.gameTimeScale to 9, 1 and 0.01.
			if (Input.GetKeyDown(KeyCode.F9)){
				Time.timeScale = App.gameTimeScale = 9;
			}
			if (Input.GetKeyDown(KeyCode.F10)){
				Time.timeScale = App.gameTimeScale = 1;
			}
			if (Input.GetKeyDown(KeyCode.F11)){
				Time.timeScale = App.gameTimeScale = 0.01f;
			}

			
			// When collapsed, only a bottom-left button with server mode and data version is
			// drawn; pressing it opens the window on the next call.
			if (!devToolsOpen) {
				if (GUI.Button(new Rect(0, top, w, 24), App.serverMode + " " + App.dataVersion)){
					devToolsOpen = true;
				}

				return;
			}
			else {
				// The rect is rebuilt on every call, anchored above the button, so dragging the
				// window does not persist.
				startRect = new Rect(-16, top - h - 16, w + 64, h + 48);
			}

			startRect = GUI.Window(0, startRect, DEVWindow, App.serverMode + " " + App.dataVersion, style);
		}

		private void DEVWindow(int windowID)
		{
			float buttonH = 40;
			GUILayout.Label(debugInfo);

			if (GUILayout.Button("RESET", GUILayout.Height(buttonH))) {
				App.RestartGameAndCleanCache ();
			}

			if (GUILayout.Button("LEVEL UP:" + (_debug_levelUp + 1), GUILayout.Height(buttonH))) {
				_debug_levelUp++;
				LevelUpCanvas.Open(_debug_levelUp);
			}

			// Toggles the network manager's flag that makes its next query fail.
			if (GUILayout.Button("Fail Next Query:" + App.getNetworkManager().debug_FailNextQuery, GUILayout.Height(buttonH))) {
				App.getNetworkManager().debug_FailNextQuery = !App.getNetworkManager().debug_FailNextQuery;
			}

			if (GUILayout.Button("Language: " + App.getCultureInfo().DisplayName, GUILayout.Height(buttonH))) {
				// Cycles es, en, fr, de, pt, it and back to es. Any other language stays
				// unchanged, but the menu still closes.
				switch (App.getCultureInfo().TwoLetterISOLanguageName)
				{
				case "es": App.reloadLanguage("en-US"); break;
				case "en": App.reloadLanguage("fr-FR"); break;
				case "fr": App.reloadLanguage("de-DE"); break;
				case "de": App.reloadLanguage("pt-BR"); break;
				case "pt": App.reloadLanguage("it-IT"); break;
				case "it": App.reloadLanguage("es-ES"); break;
				}
				devToolsOpen = false;
			}

			if (GUILayout.Button("SHOW OFFER" )) {
				EventCanvas.Open(new string[]{"temporalOffer","heropack_valkiriablue"});
				devToolsOpen = false;
			}

			// Toggles the timeout between 30 s and 0.01 s, depending on whether it is under 1 s.
			if (GUILayout.Button("GAMESPARK TIMEOUT - " + App.getNetworkManager().timeOutSeconds + " secs." )) {
				if (App.getNetworkManager().timeOutSeconds < 1){
					App.getNetworkManager ().SetDebugTimeOutSeconds (30);
				}else{
					App.getNetworkManager ().SetDebugTimeOutSeconds (0.01f);
				}
			}

			if (GUILayout.Button("X9", GUILayout.Height(buttonH))) {
				Time.timeScale = App.gameTimeScale = 9;
				devToolsOpen = false;
			}

			if (GUILayout.Button("Close", GUILayout.Height(buttonH))) {
				devToolsOpen = false;
			}
		}

		#region AUDIO
		public void InitAudio()
		{
			audioSource = new List <AudioSource>();

			// Ten sources allow at most ten overlapping sounds; when all are playing, PlaySound
			// and PlayUI return null.
			for (int i = 0; i < 10; i++) {
				AudioSource src = gameObject.AddComponent <AudioSource>();
				src.playOnAwake = false;
				audioSource.Add (src);
			}

			App.getMusicManager().Play(music);
			// Settings are applied after the pool exists, so the new sources get the SFX volume.
			ApplySettings();
		}

		public AudioSource PlaySound(AudioClip clip, float delay = 0f, bool loop = false)
		{
			// this exeption must be controlled
			if (audioSource == null) {
				return null;
			}

			foreach (AudioSource src in audioSource) {
				if (!src.isPlaying) {
					src.clip = clip;
					src.loop = loop;
					// Pitch follows game speed clamped to 1..2.25: timeScale 9 plays at 2.25,
					// timeScale 0.01 at 1.
					src.pitch = Mathf.Clamp (App.gameTimeScale, 1.0f, 2.25f);
					if (src.pitch > 2.5f) {
						src.pitch = 2.5f;
					}
					if (delay > 0.001f){
						// The delay is divided by timeScale to match game time: 1 s at timeScale 9
						// starts after about 0.11 s. At timeScale 0.1 or below, the delay is used
						// as given.
						src.PlayDelayed(Time.timeScale > 0.1f ? delay / Time.timeScale : delay);
					}else{
						src.Play();
					}
					return src;
				}
			}
			return null;
		}

		public AudioSource PlaySound(AudioCommon clipID, float delay = 0f, bool loop = false)
		{
			AudioClip clip = App.getAudioCache().Get(clipID);
			return this.PlaySound(clip, delay, loop);
		}

		/// <summary>
		/// this sound will not scale at touch time 
		/// </summary>
		public AudioSource PlayUI(AudioCommon clipID, float delay = 0f, bool loop = false)
		{
			AudioClip clip	= App.getAudioCache().Get(clipID);
			if (clip == null) {
				return null;
			}

			// this exeption must be controlled
			if (audioSource == null) {
				return null;
			}

			foreach (AudioSource src in audioSource) {
				if (!src.isPlaying) {
					// Only this overload skips inactive or disabled sources.
					if (!src.isActiveAndEnabled) {
						continue;
					}

					src.clip = clip;	
					// Pitch 1 and an unscaled delay keep UI sounds independent of game speed.
					src.pitch = 1.0f;
					src.loop = loop;

					if (delay > 0.001f) {
						src.PlayDelayed (delay);
					} else {
						src.Play ();
					}
					return src;
				}
			}
			return null;
		}

		/// <summary>
		/// Like the AudioCommon overload, but takes the clip directly and does not skip inactive
		/// sources.
		/// </summary>
		public AudioSource PlayUI(AudioClip clip, float delay = 0f, bool isLoop = false)
		{
			if (clip == null) {
				return null;
			}


			if (audioSource != null) {

				foreach (AudioSource src in audioSource) {
					
					if (!src.isPlaying) {
					
						src.clip = clip;	
						src.pitch = 1.0f;
						src.loop = isLoop;

						if (delay > 0.001f) {
							src.PlayDelayed (delay);
						} else {
							src.Play ();
						}
						return src;
					}

				}

			}
			return null;
		}

		public bool FadeOutSound(AudioClip clip, float fadeSoundSpeed = 0.2f)
		{
			// Every source playing this clip starts fading at once; the method returns false in
			// every case.
			foreach (AudioSource src in audioSource) {
				if (src.isPlaying && src.clip == clip) {
					StartCoroutine (iFadeOutAudioSource (src, fadeSoundSpeed));
				}
			}

			return false;
		}

		public IEnumerator iFadeOutAudioSource(AudioSource aSrc, float fadeSoundSpeed)
		{
			float originalVolume = aSrc.volume;
			// Volume falls by fadeSoundSpeed each frame. From 1 at 0.2 it reaches zero after about
			// five frames; then the source stops and gets its original volume back for reuse.
			while (aSrc.volume > 0f) {
				aSrc.volume -= fadeSoundSpeed;
				yield return null;
			}

			aSrc.Stop();
			aSrc.volume = originalVolume;
		}
		#endregion

		public void OnApplicationPause(bool pause)
		{
			try {
				if (pause) {
				}
			} catch (System.Exception) {
			}
		}

		public void OnCommonBuyItemIAP(NetworkManager.NetworkResponse response, string uid, ServerRewards sReward){
			string err = response.Error;
			// Only an error-free response whose uid matches an IAP item shows the confirmation,
			// syncs the UI without effects and closes any open EventCanvas.
			if (string.IsNullOrEmpty (err)) {
				Class.Shop.Shop.ShopItem item = App.getShopDef().getIAPItem(uid);
				if (item != null) {
					App.ShowModalPanel(App.T("purchase"), App.T("purchasePackConfirm"), ModalPanelManager.Avatar.COLONEL, "");
					SyncUI(sReward, false);
					EventCanvas.FindAndClose();
				}
			}
		}

		#region SCENE LOAD

		public void LoadScene(string sceneName)
		{
			// The network manager, when present, records the scene name before the load.
			if (App.getNetworkManager ()) {
				App.getNetworkManager ().internalSceneName = sceneName;
			}

			SceneManager.LoadScene(sceneName);
		}

		public void LoadSceneAsync(string sceneName, bool forceUnload = false, float startDelay = 0f)
		{
			// Async loads are handled entirely by the network manager.
			App.getNetworkManager().LoadSceneAsync(sceneName, forceUnload, startDelay);
		}

		#endregion

		#region Chat Functions
		public void OnNewMessage(TeamChatMessage message){			
			try{
			// A missing or destroyed ChatIcon (Unity's object bool check) stores the message as
			// pending; the next runner's iDelayInit shows it.
			if (chatIcon == false) {
				App.getNetworkManager().chatPending = new ChatLog.Item(message);
				return;
			}

			chatIcon.ShowMessage(new ChatLog.Item(message));
			}catch(System.Exception){}
		}

		public void OnNewMessage(ChatLog.Item message)
		{			
			try{
				if (chatIcon == false) {
					App.getNetworkManager().chatPending = new ChatLog.Item(message);
					return;
				}

				chatIcon.ShowMessage(message);
			}catch(System.Exception){}
		}
		#endregion
	}
}
