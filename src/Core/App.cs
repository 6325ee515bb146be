/*
 * Acts as the global hub of the game, holding the single shared instance of each definition and
 * manager: config, quests, shop, tutorial, heroes, campaign, events, effects, daily rewards,
 * story, save game, network and music. Init builds them once, guarded by an in-progress flag and
 * an initialized flag, and most definitions load through the same fallback: JSON passed by the
 * caller, then a packed cache file in the persistent data path, then a bundled local file.
 * InitLanguage sets the culture and loads the texts that T reads. Modal dialogs, the loading
 * splash, audio playback and time scale go through fields created here. Persistent cache files are
 * stored under a save path that is resolved once and can be pinned in PlayerPrefs.
 */
using Assets.Core.Class.Tower;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SmartLocalization;

using Core.Class;
using Core.Class.Level;
using Core.Class.SaveGame;
using Core.Class.Shop;
using Core.Class.Market;
using Core.Class.Heroes;
using Core.Class.Quests;
using Core.Class.Chapters;
using Core.Class.Inbox;
using Core.Network;
using Core.Music;

using AssetBundles;
using GameSparks.Core;

namespace Core
{
    public static class App
    {
        /// <summary>
        /// LoadStartScreen stores its argument here just before loading the StartScreen scene;
        /// nothing in this class reads it back.
        /// </summary>
        public static string nextScene;
        public static bool isDevMode = false; //Botón de resetear el juego Y Consola para depurar comandos desde Android
        /// <summary>
        /// Gates the Trace output and the cache-file log lines in LoadPersistentRAW,
        /// SavePersistentRAW, LoadPersistentPAK and ResetTimeScale.
        /// </summary>
        public static bool verbose;
        public static VisualQuality visualQuality;
        public static int testAB = 0;


        /// <summary>
        /// Set to true only at the end of Init; getInitialized and isInitialized both report it.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Null until InitLanguage or reloadLanguage runs; afterwards it is a specific culture for
        /// the six languages InitLanguage maps, and otherwise whatever culture the device language
        /// code yields.
        /// </summary>
        private static CultureInfo _cultureInfo; //idioma para monedas,etc
        /// <summary>
        /// Both this and _tower are created with a null argument in Init and are not replaced
        /// anywhere in this class.
        /// </summary>
        private static ArenaPlayer _arena;
        private static Tower _tower;
        /// <summary>
        /// Stays null until loadSavedGame or a successful TryLoadDebugGame; ExitApplication checks
        /// for null before persisting it.
        /// </summary>
        private static SaveGame _saveGame; //Partida salvada
        private static NetworkTime _networkTime;
        private static Inbox _inbox;
        private static Quests _quests;
        private static Shop _shopDef; //Definición de la tienda
        private static MarketManager _market;
        private static TowerShopManager _towerShop;
        private static TutorialManager.Definition _tutorialDef;

        private static AudioCache _audioCache;
        private static UserSettings _settings; //ajustes del juego
        private static HeroList _heroes; //lista de héroes
        private static HeroEffectsList _effects; //lista de efectos de objetos de modificación ambiental (forcefield)
        private static ChapterList _chapters; //lista de los capítulos de la campaña
        private static EventList _events;
        private static GameConfig _gameConfig; //config del juego
        private static ModalPanelManager _modalPanel; //panel dinámico de dialogo
        private static QuestAlertManager _questAlertManager;
        private static ExpandSlotsDialog _expandSlotsDialog;
        private static DailyRewardConfig _dailyReward;
        private static StoryConfig _storyConfig;

        private static LanguageConfig _lang; // textos cargados desplegados en pedazos .i18n
        private static NetworkManager _networkManager;
        private static MusicManager _musicManager;
        private static TutorialManager _tutorialManager;
        private static LevelSetup _sharedLevelSetup; //Fijar seleccion de campaña para el lobby   
        private static AvatarCache _avatarCache;

        /// <summary>
        /// Nothing here assigns this dictionary; while it is null, getPlayerConfig answers "0" and
        /// setPlayerConfig drops the write.
        /// </summary>
        public static Dictionary<string, string> playerConfigList; // configuración de jugador(arenas,torres...)

        private static Analytics _analytics;
        /// <summary>
        /// Counter behind getNID. Init seeds it with the whole seconds elapsed since a fixed local
        /// date, so ids differ between sessions rather than restarting at 1.
        /// </summary>
        private static int _uid = 0;
        /// <summary>
        /// Loaded once, lazily, by SetGlobalTextures and then reused on every later call.
        /// </summary>
        private static Texture2D _texture_Noise;

        public static DownloadManager downloadManager;

        /**
         * Obtener un valor de la configuración de jugador ("0" si no existe)
         */
        internal static string getPlayerConfig(string key = null)
        {
            // A null key or a null playerConfigList also yields "0", so a caller cannot tell a
            // stored "0" from a missing entry.
            if (key == null)
            {
                return "0";
            }
            if (playerConfigList == null)
            {
                return "0";
            }
            string value;
            if (playerConfigList.TryGetValue(key, out value))
            {
                return value;
            }
            return "0";
        }

        /**
         * Fijar un valor de la configuración de jugador
         */
        internal static void setPlayerConfig(string key, string value)
        {
            if (key == null)
            {
                return;
            }
            if (playerConfigList == null)
            {
                return;
            }
            // The indexer adds a new key or overwrites an existing one; nothing is written while
            // playerConfigList is null.
            playerConfigList[key] = value;
        }

        public static bool getInitialized()
        {
            return _isInitialized;
        }

        public static CultureInfo getCultureInfo()
        {
            // Returns null if called before InitLanguage.
            return _cultureInfo;
        }

        public static SaveGame getSaveGame()
        {
            return _saveGame;
        }

        public static ArenaPlayer getArenaPlayer()
        {
            return _arena;
        }

        public static Tower.Data getTower()
        {
            // Reads _tower._data directly, so calling this before Init has created _tower throws a
            // NullReferenceException.
            return _tower._data;
        }

        public static Inbox getInbox()
        {
            // Lazily creates an inbox from an empty JSON object so callers never get null;
            // loadInbox later replaces it with the real content.
            if (_inbox == null)
            {
                _inbox = new Inbox("{}");
            }
            return _inbox;
        }

        public static AvatarCache getAvatarCache()
        {
            // Created on first request; later calls return the same cache.
            if (_avatarCache == null)
            {
                _avatarCache = new AvatarCache();
            }
            return _avatarCache;
        }

        public static Quests getQuests()
        {
            return _quests;
        }

        public static Shop getShopDef()
        {
            return _shopDef;
        }

        public static MarketManager getMarketManager()
        {
            return _market;
        }

        public static TowerShopManager getTowerShopManager()
        {
            return _towerShop;
        }

        public static TutorialManager.Definition getTutorialDef()
        {
            return _tutorialDef;
        }

        public static AudioCache getAudioCache()
        {
            return _audioCache;
        }

        public static UserSettings getSettings()
        {
            return _settings;
        }

        public static HeroList getHeroList()
        {
            return _heroes;
        }

        public static HeroEffectsList getEffectsList()
        {
            return _effects;
        }

        public static ChapterList getChapterList()
        {
            return _chapters;
        }

        public static DailyRewardConfig getDailyReward()
        {
            return _dailyReward;
        }

        public static StoryConfig getStory()
        {
            return _storyConfig;
        }

        public static LanguageConfig getLanguage()
        {
            return _lang;
        }

        public static EventList getEvents()
        {
            return _events;
        }

        public static NetworkManager getNetworkManager()
        {
            return _networkManager;
        }

        public static Analytics getAnalytics()
        {
            // Init returns at once when already initialized or while an Init is in progress, so
            // during a re-entrant call this can still return null.
            Init();
            return _analytics;
        }


        public static NetworkTime getTime()
        {
            return _networkTime;
        }

        public static MusicManager getMusicManager()
        {
            return _musicManager;
        }

        public static TutorialManager getTutorialManager()
        {
            return _tutorialManager;
        }

        public static GameConfig.Data getGameConfigData()
        {
            // Same guard as getAnalytics; _gameConfig is only non-null after loadConfig has run,
            // so a re-entrant call here would dereference null.
            Init();
            return _gameConfig.getData();
        }

        public static GameConfig getGameConfig()
        {
            Init();
            return _gameConfig;
        }

        public static bool HasRunnerError()
        {
            // Reports no error when either the network manager or its runner does not exist yet.
            if (_networkManager == null)
            {
                return false;
            }

            if (_networkManager.GetRunner() == null)
            {
                return false;
            }

            return _networkManager.GetRunner().hasError;
        }

        public static int getNID()
        {
            // Pre-increments, so after a seed of 1000 the calls return 1001, 1002 and so on; each
            // id is handed out once per session.
            _uid++;
            return _uid;
        }

        /// <summary>
        /// Returns the id stored in PlayerPrefs if there is one; otherwise builds a new id, stores
        /// it and saves PlayerPrefs, so every later call and every later run returns the same
        /// value.
        /// </summary>
        public static string getPlayerUUID()
        {
            string uuid = "??";
            string PLAYER_PREFS_UUID_KEY = Constants.PLAYER_PREFS_UUID_KEY;
            if (PlayerPrefs.HasKey(PLAYER_PREFS_UUID_KEY))
            {
                uuid = PlayerPrefs.GetString(PLAYER_PREFS_UUID_KEY);
                return uuid;
            }

            System.Random rand = new System.Random();
            DateTime startTime = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc); // Tiempo transcurrido desde 1970-01-01 08:00 UTC
            double ts = (DateTime.UtcNow - startTime).TotalMilliseconds;
            // The id is "gb2-", the device identifier with '-' turned into '_', then a second '-',
            // then the millisecond timestamp as 16 hex digits, the microseconds since startup as
            // 16 hex digits and a random number below 1,000,000,000 in hex. For example a
            // timestamp of 255 becomes 00000000000000FF, and the random part has no padding, so
            // its length varies up to 8 digits.
            uuid = "gb2" + "-" + (SystemInfo.deviceUniqueIdentifier.Replace('-', '_')) + "-" + $"{Convert.ToInt64(ts):X16}" + $"{Convert.ToInt64(Time.realtimeSinceStartup * 1000000):X16}" + $"{rand.Next(1000000000):X}";
            UnityEngine.Debug.Log($"<b><color=green>Generated PlayerUUID:</color></b>\n{uuid}");
            // Saving at once keeps the id if the app is killed before PlayerPrefs would otherwise
            // be flushed.
            PlayerPrefs.SetString(PLAYER_PREFS_UUID_KEY, uuid);
            PlayerPrefs.Save();
            return uuid;
        }

        public static void Trace(string v)
        {
            // When verbose is off, lastTS is not updated either, so the next verbose delta
            // measures from the last verbose call.
            if (!verbose)
            {
                return;
            }
            // A null message only restarts the delta timer without logging.
            if (v != null)
            {
                // The delta is in milliseconds: lastTS at 2.00 s and now at 2.35 s logs 350 ms.
                UnityEngine.Debug.Log("<color=gray> " + v + " </color>" + "\nDelta TS: " + ((Time.realtimeSinceStartup - lastTS) * 1000) + " ms");
            }
            lastTS = Time.realtimeSinceStartup;
        }
        public static void SetAudioMute(bool state)
        {
            // AudioListener.pause pauses every audio source in the scene, not just music.
            AudioListener.pause = state;
        }

        public static void LoadStartScreen(string scene)
        {
            nextScene = scene;
            SceneManager.LoadScene("StartScreen");
        }

        public static bool isInitialized()
        {
            return _isInitialized;
        }

        public static void InitLanguage()
        {
            App.TraceTime("INIT LANGUAGE START.");
            LanguageManager _mgr = LanguageManager.Instance;
            App.TraceTime("INIT LANGUAGE INSTANCED.");
            // Keeps the localization manager alive across scene loads, so texts stay available
            // after SceneManager.LoadScene.
            LanguageManager.SetDontDestroyOnLoad();
            // get device culture and SET IS LANGUAGE.
            SmartCultureInfo systemLanguage = _mgr.GetDeviceCultureIfSupported();
            // The manager returns a culture only when the device language is one the app ships
            // texts for; otherwise it returns null and the English fallback below runs.
            if (systemLanguage != null)
            {
                _cultureInfo = new CultureInfo(systemLanguage.languageCode);
                // A neutral culture such as "es" has no region and so cannot format currency or
                // numbers. Six languages are mapped to fixed regional cultures; for example "es"
                // becomes es-ES. Any other neutral code keeps its neutral culture.
                if (_cultureInfo.IsNeutralCulture)
                {
                    if (systemLanguage.languageCode.StartsWith("es"))
                    {
                        _cultureInfo = new CultureInfo("es-ES");
                    }
                    else if (systemLanguage.languageCode.StartsWith("en"))
                    {
                        _cultureInfo = new CultureInfo("en-US");
                    }
                    else if (systemLanguage.languageCode.StartsWith("de"))
                    {
                        _cultureInfo = new CultureInfo("de-DE");
                    }
                    else if (systemLanguage.languageCode.StartsWith("fr"))
                    {
                        _cultureInfo = new CultureInfo("fr-FR");
                    }
                    else if (systemLanguage.languageCode.StartsWith("it"))
                    {
                        _cultureInfo = new CultureInfo("it-IT");
                    }
                    else if (systemLanguage.languageCode.StartsWith("pt"))
                    {
                        _cultureInfo = new CultureInfo("pt-PT");
                    }
                    // NOTA: los clientes NO quieren individualizar los textos por sub-idiomas
                }
                // The text language follows the device language even when _cultureInfo has been
                // replaced by a regional culture.
                _mgr.ChangeLanguage(systemLanguage);
                App.TraceTime("INIT LANGUAGE LOADED.");
            }
            else
            {   // Fallback: get from lang file
                // The fallback sets both the number culture (en-US) and the text language ("en").
                UnityEngine.Debug.Log("The device language is not available in the current application. Loading default - English.");
                _cultureInfo = new CultureInfo("en-US");
                _mgr.ChangeLanguage("en");
            }

            App.TraceTime("INIT LANGUAGE LOAD START.");
            // NOTA: AQUI TIENE QUE CARGAR LOS TEXTOS LOCALES DE ESTE IDIOMA (para que T() funcione)
            loadLanguage(null);
            App.TraceTime("INIT LANGUAGE LOAD END.");
        }
        

        /* Cambiar el idioma, sin reiniciar el juego */
        internal static void reloadLanguage(string v)
        {
            // v must be a culture name that CultureInfo accepts; an unknown name throws
            // CultureNotFoundException before anything changes.
            _cultureInfo = new CultureInfo(v);
            LanguageManager _mgr = LanguageManager.Instance;
            // Only the two-letter code is passed on, so "pt-BR" and "pt-PT" both load the "pt"
            // texts.
            _mgr.ChangeLanguage(_cultureInfo.TwoLetterISOLanguageName.ToLower());
            // NOTA: AQUI TIENE QUE CARGAR LOS TEXTOS LOCALES DE ESTE IDIOMA (para que T() funcione)
            loadLanguage(null);
        }

        /// <summary>
        /// Public flag that blocks re-entry: getAnalytics, getGameConfig and getGameConfigData all
        /// call Init, so code running inside Init that reaches those getters returns at once
        /// instead of recursing.
        /// </summary>
        public static bool _isInInit = false;
        public static void Init()
        {
            if (_isInInit)
            {
                return; // Prevent re-entrancy
            }
            _isInInit = true;
            // Runs on every call, even after initialization, so the global shader texture is set
            // again each time Init is called.
            SetGlobalTextures();
            if (_isInitialized)
            {
                _isInInit = false;
                return;
            }
            
            // Gives getNID a per-session starting point of whole seconds; the cast to int holds as
            // long as that span stays below about 68 years.
            _uid = (int)(DateTime.Now - new DateTime(2015, 12, 12)).TotalSeconds;

            Application.targetFrameRate = Constants.FPS;

            // Generates and persists the player id early if this is the first launch.
            getPlayerUUID();

            {
                // Instantiates the DevConsole prefab from Resources on the first initialization.
                GameObject firstScene = GameObject.Instantiate(Resources.Load("Globals/DevConsole")) as GameObject;

                // These helpers are created before the definition loads so that anything touched
                // during loading already exists.
                _settings = new UserSettings();
                _modalPanel = new ModalPanelManager();
                _questAlertManager = new QuestAlertManager();
                _networkTime = new NetworkTime();
                _arena = new ArenaPlayer(null);
                _tower = new Tower(null);

                // Each loader gets null, so it skips the caller-JSON step and goes straight to the
                // cached PAK, then to the bundled default file. Game config is loaded first.
                loadConfig(null);
                loadQuests(null);
                loadShop(null);
                loadTutorial(null);
                loadHeroes(null);
                loadCampaign(null);
                loadEvents(null);
                loadEffects(null);
                loadDailyRewards(null);
                loadStory(null);

                // Both managers come from prefabs under Globals; loadTutorialManager and the audio
                // helpers later depend on _networkManager being set here.
                _networkManager = Util.InstanceGlobal<NetworkManager>("Globals/NetworkManager", "Global - NetworkManager", null);
                _musicManager = Util.InstanceGlobal<MusicManager>("Globals/MusicManager", "Global - MusicManager", null);

                _analytics = new Analytics();
                _audioCache = new AudioCache();
                // The audio cache is created and filled right away; TryLoadDebugGame fills it
                // again after loading a debug game.
                _audioCache.cache();

                // Resolves and memoises the save path that the persistent file helpers use.
                internalPersistentDataPath();

                // Loads the user settings into the object created above; setSettings can later
                // replace that object entirely.
                getSettings().Load();

                // The two flags are set only here, after every step above has returned.
                _isInitialized = true;
                _isInInit = false;
            }
        }

        /// <summary>
        /// Allocates blocks arrays of blockSize bytes each and then drops every reference, so the
        /// memory becomes garbage at once. With the defaults this is 1024 × 1024 bytes, about 1
        /// MiB, plus the object array.
        /// </summary>
        public static void prealloc(int blocks = 1024, int blockSize=1024)
        {
            object[] blocks_Array;

            blocks_Array = new object[blocks];

            for (int i = 0; i < blocks; i++)
            {
                blocks_Array[i] = (object)new byte[blockSize];
            }

            blocks_Array = null;
        }
        public static void processCollector()
        {
            // Only frames whose frameCount is a multiple of the interval trigger a collection.
            // Mode 0, the default, and any value other than 1 to 3 never collect.
            switch (collectorMode)
            {
                case 1: // each 60 frames (1.0 seconds)
                    if (Time.frameCount % 60 == 0)
                        System.GC.Collect();
                    break;
                case 2: // each 30 frames (0.5 seconds)
                    if (Time.frameCount % 30 == 0)
                        System.GC.Collect();
                    break;
                case 3: // each 15 frames (0.25 seconds)
                    if (Time.frameCount % 15 == 0)
                        System.GC.Collect();
                    break;
            }
        }
        public static void SetGlobalTextures()
        {
            if (_texture_Noise == null)
            {
                _texture_Noise = Resources.Load("Textures/noise") as Texture2D;
            }
            // Publishes the noise texture under the global shader name "gSliceGuide" so any shader
            // can sample it; if the resource is missing, null is set.
            Shader.SetGlobalTexture("gSliceGuide", _texture_Noise);
        }


        /* DEPURACIÓN SOLO (Cargar la partida guardada desde un archivo json de la carpeta persistentData)
         */
        public static void TryLoadDebugGame()
        {
            // The save game is created empty first, so LoadDataFromPersistentData can fill it from
            // debugGame.json in the persistent data folder.
            _saveGame = new SaveGame(null);
            if (_saveGame.LoadDataFromPersistentData("debugGame.json"))
            {
                UnityEngine.Debug.LogWarning("<b><color=purple>Encontrada partida de depuración.</color></b>\n" + "debugGame.json");
                // On success it also builds the asset file map, recreates the tutorial manager
                // (this needs _networkManager from Init) and fills the audio cache again.
                AssetBundleManager.GenerateAssetFileMap();
                loadTutorialManager();

                getAudioCache().cache();
            }
            else
            {
                // Resetting to null leaves no half-loaded save game when the debug file is missing
                // or fails to load.
                _saveGame = null;
            }
        }

        /* Cargar partida o tutorial
         */
        public static void loadSavedGame(string json)
        {
            // Replaces any earlier save game; references that callers already hold keep pointing
            // to the old object.
            _saveGame = new SaveGame(json);
        }

        /* Cargar inbox
         */
        public static void loadInbox(string json)
        {
            _inbox = new Inbox(json);
        }

        public static void loadMarket(MarketManager.Market market)
        {
            _market = new MarketManager(market);
        }

        public static void loadTowerShop(TowerShopManager.TowerShop towerShop)
        {
            _towerShop = new TowerShopManager(towerShop);
        }

        /* Cargar misiones (quests)
         */
        public static void loadQuests(string json)
        {
            // Every loader in this class starts from a fresh object, so earlier data is dropped.
            // The order is: caller JSON (loaded with a null md5), then the cached PAK (loaded with
            // the md5 of its packed text), then a bundled default file. The first Load that
            // returns true wins.
            _quests = new Quests();
            if (json != null)
            {
                if (_quests.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("quests.pak", out md5);
            if (json != null)
            {
                if (_quests.Load(json, md5))
                {
                    return; // OK!
                }
            }

            // The bundled file is the last step and its result is not checked.
            _quests.LoadFromFile("quests"); // Local por defecto
        }

        /* Cargar la tienda ( la definición, no la tienda del jugador)
         */
        public static void loadShop(string json)
        {
            _shopDef = new Shop();
            if (json != null)
            {
                if (_shopDef.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("shop.pak", out md5);
            if (json != null)
            {
                if (_shopDef.Load(json, md5))
                {
                    return; // OK!
                }
            }

            // Unlike the other loaders, the bundled default lives under _Properties.
            _shopDef.LoadFromFile("_Properties/shop"); // Local por defecto
        }

        /**
         * Cargar definición del tutorial
         */
        public static void loadTutorial(string json)
        {
            _tutorialDef = new TutorialManager.Definition();
            if (json != null)
            {
                if (_tutorialDef.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("tutorial.pak", out md5);
            if (json != null)
            {
                if (_tutorialDef.Load(json, md5))
                {
                    return; // OK!
                }
            }

            // Same three-step fallback as loadQuests, with "tutorial" as the bundled default.
            _tutorialDef.LoadFromFile("tutorial"); // Local por defecto
        }

        /* Cargar la campaña
         */
        public static void loadCampaign(string json)
        {
            _chapters = new ChapterList();
            if (json != null)
            {
                if (_chapters.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("campaign.pak", out md5);
            if (json != null)
            {
                if (_chapters.Load(json, md5))
                {
                    return; // OK!
                }
            }

            // Same fallback, with "campaign" as the bundled default.
            _chapters.LoadFromFile("campaign"); // Local por defecto
        }

        /**     Cargar eventos especiales 
         */
        public static void loadEvents(string json)
        {
            // This loader has no bundled default: if neither the JSON nor the cached PAK loads,
            // _events stays a newly constructed EventList with nothing loaded.
            _events = new EventList();
            if (json != null)
            {
                if (_events.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("events.pak", out md5);
            if (json != null)
            {
                if (_events.Load(json, md5))
                {
                    return; // OK!
                }
            }
        }

        /* Cargar la configuracion del juego
         */
        public static void loadConfig(string json)
        {
            // Called first in Init, before all other definitions. It ends with the bundled
            // "gameConfig" file when the JSON and the PAK both fail.
            _gameConfig = new GameConfig();
            if (json != null)
            {
                if (_gameConfig.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("gameConfig.pak", out md5);
            if (json != null)
            {
                if (_gameConfig.Load(json, md5))
                {
                    return; // OK!
                }
            }

            _gameConfig.LoadFromFile("gameConfig"); // Local por defecto
        }

        /* Hace visible el panel de LOADING
         */ 
        public static void ShowSplash(int id=-1)
        {
            // The object name works as a one-instance marker: while an object named
            // TMP-CanvasLoading exists, further calls do nothing.
            GameObject tmp = GameObject.Find("TMP-CanvasLoading");
            if (tmp != null)
            {
                return;
            }
            GameObject prefab = Resources.Load("UI/Loading/CanvasLoading", typeof(GameObject)) as GameObject;
            GameObject newSplash = (GameObject)GameObject.Instantiate(prefab);
            CanvasLoading spl = newSplash.GetComponent<CanvasLoading>();
            // The splash survives scene loads, so it can cover a scene transition.
            GameObject.DontDestroyOnLoad(newSplash);
            // Renamed after instantiation so that the Find above and CloseSplash can locate it.
            newSplash.name = "TMP-CanvasLoading";
            spl.Open(id);
        }

        /* Cierra el panel de LOADING (si existe)
         */
        public static void CloseSplash()
        {
            // Only calls Close on the splash component; if none exists, nothing happens.
            GameObject tmp = GameObject.Find("TMP-CanvasLoading");
            if (tmp != null)
            {
                CanvasLoading spl = tmp.GetComponent<CanvasLoading>();
                if (spl != null)
                {
                    spl.Close();
                }
            }
        }

        /**
         * Cargar definición de héroes y enemigos
         */
        public static void loadHeroes(string json)
        {
            // Same three-step fallback as loadQuests, with "heroes" as the bundled default.
            _heroes = new HeroList();
            if (json != null)
            {
                if (_heroes.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("heroes.pak", out md5);
            if (json != null)
            {
                if (_heroes.Load(json, md5))
                {
                    return; // OK!
                }
            }

            _heroes.LoadFromFile("heroes"); // Local por defecto
        }

        /**
         * Cargar definición de las recompensas diarias
         */
        public static void loadDailyRewards(string json)
        {
            // Like loadEvents, there is no bundled default; a failed load leaves an empty
            // DailyRewardConfig rather than null.
            _dailyReward = new DailyRewardConfig();
            if (json != null)
            {
                if (_dailyReward.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("dailyReward.pak", out md5);
            if (json != null)
            {
                if (_dailyReward.Load(json, md5))
                {
                    return; // OK!
                }
            }
        }

        /**
         * Cargar definición de la línea argumental (APERTURA)
         */
        public static void loadStory(string json)
        {
            // No bundled default either; getStory returns an unloaded StoryConfig when both
            // sources fail.
            _storyConfig = new StoryConfig();
            if (json != null)
            {
                if (_storyConfig.Load(json, null))
                {
                    return; // OK!
                }
            }

            string md5;
            json = LoadPersistentPAK("story.pak", out md5);
            if (json != null)
            {
                if (_storyConfig.Load(json, md5))
                {
                    return; // OK!
                }
            }
        }

        /**
         * Cargar los textos del idioma actual
         */
        public static void loadLanguage(string json)
        {
            // A new LanguageConfig is created on every call; if isLanguageLoaded reports texts
            // already present, the method stops here.
            _lang = new LanguageConfig();
            if (_lang.isLanguageLoaded())
            {
                return;
            }

            // The json argument is always overwritten, so callers' JSON is ignored; the text comes
            // from the bundled Languages file for Util.getLanguageCode().
            json = Util.LoadBundledText("Languages/" + Util.getLanguageCode());

            if (json != null)
            {
                if (_lang.Load(json, null))
                {
                    return; // OK!
                }
            }
        }

        /* Cargar efectos en runtime de cada héroe */
        public static void loadEffects(string json)
        {
            // Init passes null here, so the effects list is built from whatever HeroEffectsList
            // does with a null argument.
            _effects = new HeroEffectsList(json);
        }

        // Cargar el TutorialManager (siempre que no exista) recreandolo cada vez (para reiniciar los mensajes que ya están cerrados)
        public static void loadTutorialManager()
        {
            TutorialManager manager = getTutorialManager();
            // This uses UnityEngine.Object's bool conversion, which is false both for null and for
            // a destroyed manager.
            if (manager)
            {
                // The old manager is destroyed after 0.1 s, so for a short time the old and new
                // managers exist side by side.
                GameObject.Destroy(manager.gameObject, 0.1f);
            }

            _tutorialManager = Util.InstanceGlobal<TutorialManager>("Globals/TutorialManager", "Global - TutorialManager", null);
            // Dereferences _networkManager, so this must run after Init.
            getTutorialManager().SetRunner(_networkManager.GetRunner());
        }

        /**
         * Mostrar alerta para recordar al usuario
         */
        public static void QuestUnlocked(string uid)
        {
            // An unknown uid is logged as an error and shows no alert and sends no analytics.
            QuestItem qi = _quests.GetQuest(uid);
            if (qi == null)
            {
                UnityEngine.Debug.LogError("App.QuestUnlocked: Tratando de desbloquear una quest que no existe. UID = " + uid);
                return;
            }
            Scene scene = SceneManager.GetActiveScene();
            // On the StartScreen scene nothing happens at all, including the analytics below.
            if (scene.name.CompareTo("StartScreen") == 0)
            {
                return;
            }
            _questAlertManager.Show(qi);
            //analytics
            string questType = qi.getAnalyticsQuestType();
            // Daily quests report how often they have been completed, with 0 counted as 1; a count
            // of 3 sends 3 and a count of 0 sends 1. Other quest types always send 1.
            if (questType.CompareTo("DAILY") == 0)
            {
                int count = _quests.GetCompletedCount(uid);
                Analytics.Send_QuestCompleted(questType, uid, (count != 0)? count:1);
            }else
            {
                Analytics.Send_QuestCompleted(questType, uid, 1);
            }
        }

        /**
         * Fijar seleccion de campaña (para el lobby)
         */
        public static void SetSharedLevelData(LevelSetup setup)
        {
            // RestartGameAndCleanCache sets this back to null.
            _sharedLevelSetup = setup;
        }

        /**
         * Obtener seleccion de campaña (para el lobby)
         */
        public static LevelSetup GetSharedLevelData()
        {
            return _sharedLevelSetup;
        }

        /**
         * Mostrar dialogo para Expandir slots
         */
        public static void ShowExpandSlots()
        {
            string ExpandDialogSlots = "UI/Windows/ExpandSlots/CanvasExpandSlots";
            // Each call instantiates a new dialog; the field keeps only the most recent one, which
            // isActiveExpand and closeExpand act on.
            GameObject prefab = GameObject.Instantiate(Resources.Load(ExpandDialogSlots)) as GameObject;
            _expandSlotsDialog = prefab.GetComponentInChildren<ExpandSlotsDialog>();
        }

        public static bool isActiveExpand()
        {
            if (_expandSlotsDialog == null)
            {
                return false;
            }
            // activeInHierarchy is false if the dialog or any of its parents is inactive.
            return _expandSlotsDialog.gameObject.activeInHierarchy;
        }

        public static void closeExpand()
        {
            if (_expandSlotsDialog != null)
            {
                // Closing goes through the dialog's own NotNow handler rather than destroying the
                // object.
                _expandSlotsDialog.NotNow();
            }
        }

        /**
         * Mostrar panel de dialogo modal paar que el usuario não pueda hacer nada mas (Ask: OK)
         */
        public static void ShowModalPanel(string title, string text, ModalPanelManager.Avatar enumAvatar= ModalPanelManager.Avatar.COLONEL, string item="")
        {
            // Every ShowModalPanel overload does nothing while _modalPanel is null, that is,
            // before Init has run.
            if (_modalPanel == null)
            {
                return;
            }
            _modalPanel.Show(title, text, enumAvatar, item);
        }

        public static bool isActiveModal()
        {
            if (_modalPanel == null)
            {
                return false;
            }
            return _modalPanel.isActive();
        }

        /**
         * Mostrar panel de dialogo modal paar que el usuario no pueda hacer nada mas (Ask: OK)
         */
        public static void ShowModalPanel(string title, string text, string okButton, ModalPanelManager.Avatar enumAvatar= ModalPanelManager.Avatar.COLONEL, string item="")
        {
            if (_modalPanel == null)
            {
                return;
            }
            _modalPanel.Show(title, text, okButton, enumAvatar, item);
        }

        /**
         * Mostrar panel de dialogo modal paar que el usuario no pueda hacer nada mas (Ask: OK + CANCEL)
         */
        public static void ShowModalPanel(string title, string text, string okButton, UnityAction okEvent, ModalPanelManager.Avatar enumAvatar= ModalPanelManager.Avatar.COLONEL)
        {
            if (_modalPanel == null)
            {
                return;
            }
            UnityEngine.Debug.LogWarning("Show Modal Panel:\n");
            if (string.IsNullOrEmpty(okButton))
            {
                // An empty or null button label falls back to the translated "ok" text.
                okButton = T("ok");
            }
            _modalPanel.Show(title, text, okButton, okEvent, enumAvatar);
        }

        /**
         * Mostrar panel de dialogo modal paar que el usuario no pueda hacer nada mas (Ask: OK + CANCEL)
         * Añadimos los botones item y highlighted
         */
        public static void ShowModalPanel(string title, string text, string okButton, UnityAction okEvent, string cancelButton, UnityAction cancelEvent, ModalPanelManager.Avatar enumAvatar= ModalPanelManager.Avatar.COLONEL, string item="", string highlightBtn="")
        {
            if (_modalPanel == null)
            {
                return;
            }
            // Only the cancel label gets a default here; okButton is passed on as given.
            if (string.IsNullOrEmpty(cancelButton))
            {
                cancelButton = T("cancel");
            }
            _modalPanel.Show(title, text, okButton, okEvent, cancelButton, cancelEvent, enumAvatar, item, highlightBtn);
        }

        /**
         *  Fuerza el cierre del panel modal (sin evento, por si hay problemas de comunicación con el server)
         */
        public static void CloseModalPanel()
        {
            if (_modalPanel != null)
            {
                // CloseNow closes the panel without raising its events.
                _modalPanel.CloseNow();
            }
        }

        /**
         *  Abandonar aplicación y liberar run-time environment
         */
        public static void ExitApplication()
        {
            // 1. Desconectar y mostrar el modal para que el usuario no pueda interactuar más
            try
            {
                // The try block lets the save and the quit below run even if the network calls
                // throw, for example when the network manager is null.
                getNetworkManager().ShowModal(false);
                getNetworkManager().UpdateLocalNotifications(true);
            }
            catch (System.Exception)
            {
            }
            // 2. Persistir todo el SavedGame una última vez en local
            if (_saveGame != null)
            {
                // The save game is persisted only if one was loaded.
                _saveGame.PersistSavedGame();
            }
            // 3. Salir de la aplicación/juego
            Application.Quit();
        }

        /**
         * Guardar valores configurables por el usuario
         */
        public static bool setSettings(string json)
        {
            // Replaces the settings object; references taken earlier through getSettings keep the
            // old object, and the result is true in every case.
            _settings = Util.JSON_Deserialize<UserSettings>(json);
            return true;
        }

        /**
         * Obtener mensaje traducido de aplicación
         */
        public static string T(string txt)
        {
            // The lookup order is the loaded LanguageConfig, then the LanguageManager keys, then
            // the key itself in brackets, so a missing "ok" shows as "[ok]". An empty string comes
            // back only when no LanguageManager instance exists.
            LanguageManager _mgr = LanguageManager.Instance;
            if (_mgr == null)
            {
                return string.Empty;
            }
            string returnValue = null;

            if (_lang != null)
            {
                returnValue = _lang.getLanguageValue(txt);
            }

            // An empty value from LanguageConfig counts as missing and falls through to the
            // LanguageManager.
            if (!string.IsNullOrEmpty(returnValue))
            {
                return returnValue;
            } else if (_mgr.HasKey(txt))
            {
                return _mgr.GetTextValue(txt);
            }else
            {
                return string.Format("[{0}]", txt);
            }
        }

        /**
         * Reproducir una pista de audio de la interface del usuario
         */
        public static bool PlayUI(AudioCommon clipID, float delay = 0f)
        {
            // getNetworkManager() is dereferenced without a check, so before Init this throws; a
            // missing runner just returns false.
            Runner runner = getNetworkManager().GetRunner();
            if (runner == null)
            {
                return false;
            }
            // The runner's result is cast to bool, so the runner decides whether the clip counts
            // as played.
            return (bool)runner.PlayUI(clipID, delay, false);
        }
        public static bool PlayUI(AudioClip clip, float delay = 0f, bool loop = false)
        {
            Runner runner = getNetworkManager().GetRunner();
            if (runner == null)
            {
                return false;
            }
            return (bool)runner.PlayUI(clip, delay, loop);
        }

        /**
         * Reproducir una pista de audio de efecto/ambiente
         */
        public static bool PlaySound(AudioClip clip, float delay = 0f, bool loop = false)
        {
            // A null clip is rejected before the runner is looked up.
            if (clip == null)
            {
                return false;
            }
            Runner runner = getNetworkManager().GetRunner();
            if (runner == null)
            {
                return false;
            }
            return (bool)runner.PlaySound(clip, delay, loop);
        }
        public static bool PlaySound(AudioCommon clipID, float delay = 0f, bool loop = false)
        {
            Runner runner = getNetworkManager().GetRunner();
            if (runner == null)
            {
                return false;
            }
            return (bool)runner.PlaySound(clipID, delay, loop);
        }

        public static bool PlaySound(List<AudioClip> clipList, float delay = 0f, bool loop = false)
        {
            if (clipList == null || clipList.Count<1)
            {
                return false;
            }
            // Random.Range with int arguments excludes the upper bound, so with 3 clips idx is 0,
            // 1 or 2.
            int idx = UnityEngine.Random.Range(0, clipList.Count);
            return PlaySound(clipList[idx], delay, loop);
        }
        /** Fade Out Sound */
        public static bool FadeOutSound(AudioClip clip, float fadeOutSpeed = 0.2f)
        {
            // Returns false for a null clip or a missing runner; otherwise the runner reports the
            // result.
            if (clip == null)
            {
                return false;
            }
            Runner runner = getNetworkManager().GetRunner();
            if (runner == null)
            {
                return false;
            }
            return runner.FadeOutSound(clip, fadeOutSpeed);
        }

        /**
        * Funciones para codificar y descodificar en base64
        */

        public static string EncodeBase64(string src)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(src);
            // InsertLineBreaks adds a CRLF after every 76 output characters, so long inputs
            // produce multi-line text.
            var b64 = Convert.ToBase64String(plainTextBytes, Base64FormattingOptions.InsertLineBreaks);
            // The three replacements keep the text free of '+', '/' and '=': for example "hi"
            // encodes to "aGk=" and becomes "aGk$".
            b64 = b64.Replace('+', '-').Replace('/', '_').Replace('=', '$'); // URL Encode
            return b64;
        }

        public static string DecodeBase64(string b64)
        {
            // Reverses the replacements; the line breaks from EncodeBase64 are accepted by
            // FromBase64String. Input that is not valid base64 throws FormatException.
            b64 = b64.Replace('-', '+').Replace('_', '/').Replace('$', '='); // URL Decode
            var plainTextBytes = Convert.FromBase64String(b64);
            return System.Text.Encoding.UTF8.GetString(plainTextBytes);
        }

        /** Obtener una ruta para persistencia especial (NO LA QUE USA POR DEFECTO UNITY */
        private static string savePath = null;
        public static string internalPersistentDataPath()
        {
            // Resolved once per session and memoised; afterwards PlayerPrefs changes do not affect
            // the returned path.
            if (savePath == null) {
                if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SAVEPATH_KEY))
                {
                    // A path stored in PlayerPrefs wins over Unity's default persistentDataPath;
                    // the default argument here is never used because HasKey was checked first.
                    savePath = PlayerPrefs.GetString(Constants.PLAYER_PREFS_SAVEPATH_KEY, Application.persistentDataPath);
                } else
                {
                    savePath = Application.persistentDataPath;
                }
            }

            return savePath;
        }

        /**
         * Opcionalmente da la posibilidad de corregir la ruta de SAVE en Android (en el caso de errores encontrados)
         */
        public static void StorePersistentDataPath(bool force)
        {
            // Nothing is stored until internalPersistentDataPath has resolved the path at least
            // once.
            if (savePath == null)
            {
                return;
            }

            // Without force, a path already stored in PlayerPrefs is kept; with force, it is
            // overwritten with the current savePath.
            if (!force)
            {
                if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SAVEPATH_KEY))
                {
                    return;
                }
            }

            PlayerPrefs.SetString(Constants.PLAYER_PREFS_SAVEPATH_KEY, savePath);
            PlayerPrefs.Save();
        }

        /**
         * Opcionalmente da la posibilidad de comprobar que hay disponibilidad de espacio en disco
         */
        public static bool CheckDiskSpace(int mb)
        {
            return true;
        }

        /// <summary>
        /// Checks that the save path is writable by writing about 128 K chars (128 × 1024) to a
        /// probe file and deleting it. On success the path is stored for later runs, overwriting
        /// any stored one. On an IOException it returns false, and only when tries is 0 does it log
        /// details and the Android files dir, which is logged but not applied. An
        /// UnauthorizedAccessException also returns false, without logging. Other exceptions
        /// propagate to the caller.
        /// </summary>
        public static bool CheckDiskStatus(int tries)
        {
            internalPersistentDataPath();
            // The probe file sits in the same folder the cache helpers write to, so the check
            // covers the real save location.
            string path = Path.Combine(internalPersistentDataPath(), "teamZ.info");

            try
            {
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    int sizeMb = 128;
                    char[] data = new char[sizeMb * 1024];
                    writer.Write("TeamZ - League of Heroes v" + Constants.APP_VERSION + "\n");
                    writer.Write(data);
                }

                try
                {
                    // A failed delete is ignored; the check still counts as passed because the
                    // write succeeded.
                    File.Delete(path);
                }
                catch (System.Exception)
                {

                }

                StorePersistentDataPath(true); //Actualizar menejo persistencia
            }
            catch (IOException ioex)
            {
                if (tries == 0)
                {
                    UnityEngine.Debug.Log("UNABLE TO SAVE FILE AT:" + path);
                    UnityEngine.Debug.Log("EXCEPTION:" + ioex.ToString());

                    try
                    {
                        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                        string filesDir = activity.Call<AndroidJavaObject>("getFilesDir").Call<string>("getPath");
                        UnityEngine.Debug.Log("!!! ANDROID - SWITCH TO SYSTEM ANDROID PATH:" + filesDir);
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogWarning("CheckDiskStatus Error(2):\n " + e.ToString());
                    }
                }
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        /**
         * Carga un string de un fichero en el cache persistente (codificado en base64)
         */
        public static string LoadPersistentRAW(string filename)
        {
            // The file name itself is base64-encoded with EncodeBase64, so "hi" is stored as a
            // file named "aGk$".
            string path = Path.Combine(internalPersistentDataPath(), EncodeBase64(filename));
            // A missing file returns null rather than throwing.
            if (!File.Exists(path))
            {
                return null;
            }

            // 1. Leer en string BASE64
            string b64;
            // There is no try block in this method, so a read or decode failure reaches the caller
            // as an exception.
            using (StreamReader reader = new StreamReader(path))
            {
                b64 = reader.ReadToEnd();
            }
            {
                // 2. Decode
                string text = DecodeBase64(b64);

                if (verbose)
                    UnityEngine.Debug.LogFormat("<b>Loaded file from cache << {0}</b>\n<color=#444444>MD5 [{1}]</color>", filename, Util.GetMD5(text));
                // Devolver el JSON escrito...
                return text;
            }
        }

        /**
         * Guarda un string en un fichero en el cache persistente
         */
        public static bool SavePersistentRAW(string filename, string json)
        {
            try
            {
                // Mirrors LoadPersistentRAW: both the file name and the content are
                // base64-encoded, so only LoadPersistentRAW reads these files back as text.
                string path = Path.Combine(internalPersistentDataPath(), EncodeBase64(filename));
                string enc = EncodeBase64(json);
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    writer.Write(enc);
                }
                if (verbose)
                    UnityEngine.Debug.LogFormat("<b>Saved file to cache >> {0}</b>\n<color=#444444>MD5 [{1}]</color>", filename, Util.GetMD5(json));
            }
            catch (System.Exception)
            {
                // Any failure is only logged as a warning; the method still returns true below.
                UnityEngine.Debug.LogWarningFormat("<b>! Saved file to cache >> {0}</b>\n", filename);
            }

            return true;
        }

        /**
         * Carga un PAK del disco para ser usado como información local 
         */
        public static string LoadPersistentPAK(string filename, out string md5)
        {
            // md5 stays "0" unless the file is read and unpacked; the loaders pass this value to
            // Load together with the text.
            md5 = "0";
            try
            {
                // Unlike the RAW files, PAK file names are used as given, without base64 encoding.
                string path = Path.Combine(internalPersistentDataPath(), filename);

                if (!File.Exists(path))
                {
                    return null;
                }

                string enc;
                using (StreamReader reader = new StreamReader(path))
                {
                    enc = reader.ReadToEnd();
                }
                
                TraceTime("-");
                {
                    // The md5 is taken from the packed text as stored on disk, not from the
                    // unpacked JSON. If Unpack throws, md5 is still "0", because it is computed
                    // afterwards.
                    string text = Util.Unpack(enc);
                    md5 = Util.GetMD5(enc);

                    if (verbose)
                    {
                        UnityEngine.Debug.LogFormat("<b>Loaded file from cache << {0}</b>\n<color=#444444>MD5 [{1}]</color>", filename, md5);
                    }
                    // Devolver el JSON escrito...
                    return text;
                }
            }
            catch (System.Exception)
            {
                // Every exception is swallowed here, so callers see null and fall through to their
                // next source.
                UnityEngine.Debug.LogWarningFormat("<b>! Loaded file from cache << {0}</b>\n", filename, md5);
            }
            return null;
        }

        /**
         *  Guarda un PAK en un fichero en el cache persistente
         */
        public static bool SavePersistentPAK(string filename, string pak)
        {
            try { 
                string path = Path.Combine(internalPersistentDataPath(), filename);

                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    // The PAK text is written exactly as received, which is the packed form that
                    // LoadPersistentPAK unpacks.
                    writer.Write(pak);
                }

                UnityEngine.Debug.LogFormat("<b>Saved file PAK to cache >> {0}</b>\n<color=#444444>MD5 [{1}]</color>", filename, Util.GetMD5(pak));
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarningFormat("<b>! Saved PAK file to cache >> {0}</b>\n", filename);
                // The forensic report is sent only when a network manager exists; the method
                // returns true either way.
                if (getNetworkManager())
                {
                    getNetworkManager().SendForensic("Savefile " + filename, null, e);
                }
            }

            return true;
        }

        /***************************************************************************************************************/
        /* Control de la ventana de tiempo entre frames (establecer velocidad de la aplicación)
        */
        public static void ResetTimeScale()
        {
            if (verbose)
            {
                UnityEngine.Debug.LogFormat("<b>ResetTimeScale</b>\n");
            }
            float f = 1.0f;
            // Time.timeScale and gameTimeScale are always set together, here and in SetTimeScale.
            Time.timeScale = f;
            gameTimeScale = f;
        }
        internal static void SetTimeScale(float Speed)
        {
            // Speeds below 1.2 are raised to 1.2, so SetTimeScale(1.0f) runs at 1.2 and
            // SetTimeScale(2.0f) at 2.0; only ResetTimeScale returns to 1.0.
            if (Speed < 1.2f)
            {
                Speed = 1.2f;
            }
            Time.timeScale = Speed;
            gameTimeScale = Speed;

            UnityEngine.Debug.Log("<b>Set Time Scale=" + Speed + "</b>\n");

            // Desplegar velocidad extra en los actores
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
            if (bm)
            {
                List<BattleManager.ActorInstance> list = bm.getActiveInstances(true);
                foreach (var actor in list)
                {
                    // Each active actor gets the reciprocal of the speed; at speed 2 every actor
                    // receives 0.5.
                    actor.setTimeScale(1.0f / Speed);
                }
            }
        }
        /***************************************************************************************************************/
        public static float gameTimeScale = 1.0f; // VELOCIDAD DE JUEGO

        public static string adStatus = "all"; // Estado de anuncios (permitido ver videoanuncios)

        /// <summary>
        /// An empty status and "all" allow every ad and "none" blocks every ad. "skip_cube" blocks
        /// only key "freeCube", while "skip_cubes" blocks both "freeCube" and "freeSuperCube". Any
        /// other status or key is allowed, so "skip_cube" with "freeSuperCube" returns true.
        /// </summary>
        internal static bool areAdsActive(string key=null)
        {
            if (string.IsNullOrEmpty(adStatus))
            {
                return true;
            }

            if (adStatus=="all")
            {
                return true;
            }

            if (adStatus=="none")
            {
                return false;
            }

            if (adStatus=="skip_cube" && key == "freeCube")
            {
                return false;
            }

            if (adStatus== "skip_cubes")
            {
                if (key == "freeCube" || key == "freeSuperCube")
                {
                    return false;
                }
            }
            return true;
        }

        // COLLECTOR
        internal static int collectorMode = 0;
        internal static string dataVersion;
        internal static string serverMode;
        private static int shownLogEditor = 0;
       
        #region LOADING_SCENE

        /// <summary>
        /// Time of the last verbose Trace call, in seconds since startup.
        /// </summary>
        private static float lastTS = 0;

        internal static void RestartGameAndCleanCache()
        {
            // Failures in the tutorial, network or splash steps are swallowed so the scene reload
            // below always runs.
            try
            {
                if (getTutorialManager())
                {
                    getTutorialManager().hideTutorial();
                }

                if (getNetworkManager())
                {
                    // 0. Si ya estaba autenticado, omitir la autenticación
                    if (GS.Authenticated)
                    {
                        UnityEngine.Debug.Log("RestartGameAndClearCache - Skip Authentication");
                        getNetworkManager().skip_authentication = true;
                    }
                    getNetworkManager().ShowLoading(false, false);

                    // 2. Limpiar las CACHES de peticiones a GS
                    getNetworkManager().clearQueryCache();
                }

                App.CloseSplash();
            }
            catch (System.Exception)
            {
            }
            // A deep GC runs both before and after the StartScreen load is requested.
            VResources.TryDeepGC(true);
            App.SetSharedLevelData(null); // Desactivar el modo campaña como 'en curso'
            // Clears the loading flag before requesting StartScreen.
            loadingScene = false;
            SceneManager.LoadScene("StartScreen");
            VResources.TryDeepGC(true);
        }
        public static bool doPlayBackSoundAfterLoad = false;
        public static bool loadingScene = false;

        public static void PlayBackSoundAfterSceneLoad(bool m=true)
        {
            // Only stores the flag; nothing in this class reads it.
            doPlayBackSoundAfterLoad = m;
        }
        #endregion

        //// Trace Time/////////////////////////////////////////////////
        static DateTime startTraceTime;
        static DateTime zeroTraceTime;
        public static void TraceTimeReset()
        {
            // Both trace timestamps are set to the same moment.
            startTraceTime = DateTime.Now;
            zeroTraceTime = DateTime.Now;
        }
        public static void TraceTime(string str)
        {
        }
        /////////////////////////////////////////////////////////////
    }
}
