/*
 * Gathers the game's shared fixed values in one static class: debug switches, asset and download
 * settings, stored-preference key strings, icon and animation names, tint colors, physics layer
 * indices, gameplay caps, and the string keys for rewards, store items, analytics and game events.
 * The only method, Add_IAP_Header, builds a store product id by concatenation. Values declared
 * const are fixed when the code is built, while the plain static fields can be reassigned by any
 * code at run time, so readers see whatever was last written. AVATARS order must be kept; its
 * trailing numbers mark one-based positions, so the entry marked 15 sits at index 14.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
	/// <summary>
	/// Constant values
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Debug switches are plain static fields, so they can be flipped at run time; as shown
		/// they start disabled and with no delay.
		/// </summary>
		public static bool DEBUG_SKIP_TUTORIAL = false;
		public static float DEBUG_QUERY_DELAY = 0f;

		public static string APP_VERSION = "1.6.1";
		public static string APP_BUILD = "-265";
		public static string APP_NAME = "teamz";
		/// <summary>
		/// Both bucket roots end in a slash, so a relative asset path can be appended without
		/// adding one.
		/// </summary>
		public static string S3_URL = "http://assets.example/";			//Upload bucket
		public static string S3_URL_FILES = "http://assets.example/";		// Download bucket

		public static string IAP_PRODUCT_HEADER_IOS = "com.elmenex.dungeonz.leagueofheroesrpg.";
		public static string IAP_PRODUCT_HEADER_ANDROID = string.Empty;

		public static int 		FPS = 30;

		/// <summary>
		/// ICON_INGAME holds the same string as ITEM_CRYSTAL below, so the crystal reward key and
		/// the in-game icon name stay in step only while both keep that value.
		/// </summary>
		public const string ICON = "icon";
		public const string ICON_EVOLVED = "icon";
		public const string ICON_INGAME  = "ingame";
		public const string ICON_INGAME_EVOLVED = "ingame_e";
		public static bool		HAS_SECOND_DOWNLOAD = false;
		public static bool		ASSET_CACHE_ENABLED = true;
		public static string	ASSET_DOWNLOAD_PATH = "assetdownload";
		
		/// <summary>
		/// The second separator is the lowercase form of the first, for matching text that has
		/// already been lowercased; change both together.
		/// </summary>
		public static string	GAMESPARKS_UUID_SEPARATOR		= "##UUID_GUILTY##";
		public static string	GAMESPARKS_UUID_SEPARATOR_LCASE	= "##uuid_guilty##";
		/// <summary>
		/// Each PLAYER_PREFS value is a storage key, so renaming the string leaves data saved under
		/// the old key unread.
		/// </summary>
		public static string	PLAYER_PREFS_SAVEPATH_KEY		= "savePath";
		public static string 	PLAYER_PREFS_UUID_KEY			= "guiltyPlayerUUID";
		public static string 	PLAYER_PREFS_FTUE_KEY			= "guiltyFTUEStep";
		public static string 	PLAYER_PREFS_GOOGLEPLAY_KEY		= "guiltyGooglePlay";
		public static string	PLAYER_PREFS_NO_FIRST_BOOT		= "guiltyNoFirstBoot";
		public static string	PLAYER_PREFS_SEEN_HEROES_UIDS	= "playerSeenHeroesUIDS";
		public static string	PLAYER_PREFS_SEEN_CREATION		= "playerSeenCreation";
		public static string	PLAYER_PREFS_SEEN_CREATION_XBASIC = "playerSeenCreationXBasic";
		public static string	PLAYER_PREFS_SEEN_CREATION_XPREMIUM = "playerSeenCreationXPremium";
        public static string PLAYER_PREFS_SEEN_CREATION_XGEMS = "playerSeenCreationXGems";
		public static string	PLAYER_PREFS_SEEN_CREATION_XTOKEN = "playerSeenCreationXToken";
		public static string	PLAYER_PREFS_SEEN_ARTEFACTS		= "playerSeenArtefacs";
		public static string	PLAYER_PREFS_TUTORIAL_BETA		= "playerTutorialBETA";
		public static string	PLAYER_PREFS_LOCAL_NOTIFICATIONS = "localNotifications";
		public static string	PLAYER_PREFS_END_NORMALMODE		= "endNormalMode";
		public static string	PLAYER_PREFS_END_HARDMODE		= "endHardMode";
		public static string	PLAYER_PREFS_END_HELLMODE		= "endHellMode";
		public static string	PLAYER_PREFS_CURRENT_TESTAB		= "testAB";
		public static string	PLAYER_PREFS_RATEUS				= "rateUsDialog";
		public static string	PLAYER_PREFS_SEASON_REWARDS		= "playerSeenSeasonRewards";
		public static string	PLAYER_PREFS_CHEST_REWARDS		= "playerSeenChestRewards";
		public static string	PLAYER_PREFS_SEEN_DEFENSES		= "playerSeenDefenses";
		public static string	PLAYER_PREFS_SEEN_FLYINGISLAND	= "playerSeenFlyingIsland";
		public static string 	PLAYER_PREFS_SEEN_GYM			= "playerSeenGym";
		public static string 	PLAYER_PREFS_SEEN_FUSE			= "playerSeenFuse";
		public static string	PLAYER_PREFS_SEEN_INBOXGIFT		= "playerSeenInboxGift";
		public static string	PLAYER_PREFS_SEEN_INBOXCHEST		= "playerSeenInboxChest";

		public static string GAMEMODE_TOWER_SKYSCRAPER = "skyscraper";

		public static int ATLANTIS_WAVES = 6;

		public const string ICON_CARD 			= "card";
		public const string ICON_CARDLOW		= "cardlow";
		public const string ICON_TOKEN 			= "blueprint";
		public const string ICON_AVATAR 		= "avatar";

		public const string ANIM_IDLE			= "Idle";
		public const string ANIM_STUN			= "Stun";
		public const string ANIM_SPAWNMINIBOSS  = "SpawnMiniBoss";
		public const string ANIM_SPAWNMINIBOSS2 = "SpawnMiniBoss2";

		public static string FACEBOOK_PAGE_NATIVE = "fb://page/000000000000000";
		public static string FACEBOOK_PAGE_WEB = "https://www.facebook.com/examplepage";

		public const int NOTIFICATION_IDLE_MINS = 432000;

		public static float MUSIC_VOLUME = 1f;

		/// <summary>
		/// Multiplying a Color by a float scales all four channels, so this tint is grey at half
		/// alpha: (0.5, 0.5, 0.5, 0.5).
		/// </summary>
		public static Color TINT_DEFAULT            = Color.white * 0.5f;

		/// <summary>
		/// Rich-text prefix: the bold and color tags render only where rich text is enabled,
		/// elsewhere they show as literal text.
		/// </summary>
		public static string LOG_NERF 				= "<b><color=purple>[Nerf] </color></b>";

		public const string FBPREFIX = "ZB03";

		// WARNING! The next list is fixed by PlayerSkin.cs and the assets names!!
		public static readonly List<string> AVATARS = new List<string> {
			"angrydude.blue", 
			"armordude.red", 		//2
			"bowman.dark", 			//3
			"cabrito.dark", 
			"catdude.green", 		//5
			"chatarrero.blue", 
			"chicken.red", 
			"comet.blue", 
			"cubeman.green", 
			"cubewoman.blue",		//10
			"cubox.light", 
			"doubleshoot.green", 	//12
			"eastwind.light",		//13
			"fantasma.light", 
			"hotgirl.red",			//15
			"icequeen.blue", 
			"ladydragon.light", 
			"ninjasnail.red", 
			"pandillero1.dark", 
	        "pandillero2.green",	//20
	        "perro1.red", 
			"pork.dark", 
			"raydude.dark", 
			"robot.red", 
			"roboto.blue", 			//25
			"root.green", 
			"thaurus.light", 
			"thor.blue", 
			"thuy.blue", 
			"valkiria.light", 		//30
			"vamp.red",
			"weird.dark",
			"wildthing.red",
			"zeno.blue",
			"zeta.red", 			//35
			"zombie.blue"
		};

		/// <summary>
		/// static readonly rather than const: set once when the class is initialized and not
		/// reassignable afterwards.
		/// </summary>
		public static readonly int EMBLEMS_LAST_INDEX = 20;
		// END - WARNING! The next list is fixed by PlayerSkin.cs and the assets names!!

		// Special tint values
        public static Color HITCOLOR_POSITIVE 		= new Color ( 0f, 1f, 0f );
        /// <summary>
        /// The three-argument Color constructor sets alpha to 1, so these tints are opaque, unlike
        /// TINT_DEFAULT.
        /// </summary>
        public static Color HITCOLOR_NEGATIVE 		= new Color ( 1f, 0f, 0f );
        public static Color HITCOLOR_NEUTRAL		= new Color ( 1f, 1f, 1f );
		public static Color HITCOLOR_CRITICAL		= new Color(1f, 0.54f, 0f);
		public static Color HITCOLOR_FINAL			= new Color ( 1f, 0.34f, 0.54f );
        public static Color COLOR_HP_RECOVER		= new Color ( 1f, 0.85f, 0f );
		public static Color COLOR_HP_AUTODAMAGE		= new Color(1f, 0.25f, 0.1f);
        public static Color COLOR_COUNTERATTACK		= new Color ( 0f, 1f, 0.5f );
		/// <summary>
		/// Color channels are not clamped on construction, so this green of 1.1 stays above the
		/// usual 0 to 1 range.
		/// </summary>
		public static Color SELECTION_POSITIVE		= new Color ( 0f, 1.1f, 0f );
		public static Color SELECTION_NEGATIVE		= new Color ( 1f, 0.25f, 0.25f );
		public static Color SELECTION_NEUTRAL		= new Color ( 1, .9f, 1f );
		public static Color HUDBOX_LIGHT			= new Color ( .82f, .82f, .82f );
		public static Color HUDBOX_DARK				= new Color ( 0.66f, 0.14f, 0.89f );
		public static Color HUDBOX_RED				= new Color ( 1f, 0.14f, 0.14f);
		public static Color HUDBOX_GREEN			= new Color ( 0.08f, 0.71f, 0 );
		public static Color HUDBOX_BLUE			= new Color ( 0, 0.25f, 1f );

		public static Color SELECTION_CIRCLE_HERO	= new Color ( .5f, 1, .5f);
		public static Color SELECTION_CIRCLE_ENEMY	= new Color ( 1, .5f, .5f);

        public static Color COLOR_DISABLE_TAB = new Color(.5f, .5f, .5f);
        public static Color COLOR_ACTOR_STUN		= new Color ( .175f, .175f, .175f);
        public static Color COLOR_ARENA_SUCCESS		= new Color ( 0, 0.8f, 0 );
		public static Color COLOR_ARENA_FAILED	= new Color ( 1f, 0.18f, 0.18f );

        public static Color MAGIC_RUNE = new Color(0, .85f, 0);
        public static Color RARE_RUNE = new Color(0, .8f, 1);
		public static Color EPIC_RUNE = new Color(1, .25f, .86f);
        public static Color LEGEND_RUNE = new Color(1, .5f, 0);
		// END - Special tint values
		
		// Common layers grouped to make easier the use of ignoreLayers
		public const int LAYER_ACTOR 			= 8;
		/// <summary>
		/// Unity layer indices run from 0 to 31 and a layer mask sets bit 1 &lt;&lt; index; for
		/// example LAYER_ACTOR (8) gives 256 and LAYER_ACTOR_PICKABLE (9) gives 512, together 768.
		/// </summary>
		public const int LAYER_ACTOR_PICKABLE 	= 9;
		public const int LAYER_LEFT_LIGHT 		= 12;
		public const int LAYER_RIGHT_LIGHT		= 13;
		public const int LAYER_GROUND 			= 14;
		public const int LAYER_ACTORSKILL 		= 15;
		public const int LAYER_MODAL_UI 		= 19;	// Layer to use only for the roulette back.
		// END - Common layers grouped to make easier the use of ignoreLayers

		internal static string Add_IAP_Header ( string iap_name )
		{
			// Plain concatenation with no separator, so any dot between header and name must
			// already end the header; a null iap_name yields just the header.
			return IAP_PRODUCT_HEADER_ANDROID + iap_name;
		}

		/// <summary>
		/// internal: visible only within this assembly, unlike the public keys above.
		/// </summary>
		internal static string LEVELKEY_ATLANTIS = "atlantis";
		internal static string LEVELKEY_ONLINE = "online";
		internal static string LEVELKEY_ONLINE_REVENGE = "onlineRevenge";
		internal static string LEVELKEY_ONLINE_NPC = "onlineNPC";

		/// <summary>
		/// Gameplay caps declared const, so they can be used where a compile-time constant is
		/// required, such as case labels or attribute arguments.
		/// </summary>
		public const int MAX_LEVEL_DROP_GEMS = 1;
		public const int MAX_LEVEL_DROP_ENERGY = 1;
		public const int MAX_HERO_DEFENDERS = 4;
		public const int MAX_HERO_EFFECTS = 4;
		public const int MAX_LEVEL_BATTLES = 5;
		public const int MAX_BATTLE_ENEMIES = 6;
		public const int MAX_TIER = 6;
		public const int MAX_TRAIN = 4;
		public const int MAX_CHAPTERS = 32;

		public const float ENDBATTLE_HP_BONUS = 10f;
		public const int UNLOCK_FASTFORWARD = 3;

		public static string GAMESPARKS_ERROR_ACCOUNT_ALREADY_LINKED = "ACCOUNT_ALREADY_LINKED";

		public const string ERROR_PLATFORMSOCIAL = "googlePlayError";
		public const string ERROR_DISKWRITE = "errorDiskWrite";				//Similar to the SD card problem

		public static int ANALYTICS_MAX_ENEMIES = 5;

		public static string EVENT_MULTICOSMUS = "multicosmus";

		// Reward keys (RewardItem.key) and subs, as the server sends them
		public const string ITEM_HERO				= "hero";
		/// <summary>
		/// These strings must match the server's keys exactly; several equal other keys here, e.g.
		/// ITEM_TOKEN and STORE_TOKEN_TYPE are both "token", so one switch can't list both as
		/// separate cases, since C# rejects duplicate case labels.
		/// </summary>
		public const string ITEM_TOKEN				= "token";
		public const string ITEM_CRYSTAL			= "ingame";		// hero crystal: the hero's ingame icon
		public const string ITEM_STACK				= "stack";
		public const string ITEM_CLAN				= "clan";
		public const string ITEM_RUNE				= "rune";
		public const string ITEM_RUNE2				= "runeSet";
		public const string ITEM_XP					= "xp";
		public const string ITEM_PACK				= "pack";
		public const string ITEM_CURRENCY_GEMS		= "currency";
		public const string ITEM_CURRENCY_CUBE		= "cube";
		public const string ITEM_CURRENCY_CRYSTAL	= "crystal";

		// Analytics keys (same strings as the reward keys and currency subs)
		public const string HERO_KEY				= "hero";
		/// <summary>
		/// HERO_KEY and RUNE_KEY repeat ITEM_HERO and ITEM_RUNE, so changing a reward key string
		/// without its analytics twin splits the two apart.
		/// </summary>
		public const string RUNE_KEY				= "rune";
		public const string IAP_KEY					= "IAP";
		public const string ARTEFACT_KEY			= "artefact";
		public const string STORE_CURRENCY_TYPE		= "currency";
		public const string STORE_TOKEN_TYPE		= "token";
		public const string STORE_CRYSTAL_TYPE		= "crystal";
		public const string STORE_CUBE_TYPE			= "cube";
		public const string STORE_CUBE_BASIC		= "XBasic";
		public const string STORE_CUBE_PREMIUM		= "XPremium";
		public const string STORE_HONOR_TYPE		= "honor";
		/// <summary>
		/// GAME_EVENT_REWARD_CURRENCY, STORE_CURRENCY_TYPE and ITEM_CURRENCY_GEMS all hold
		/// "currency", so a compare against any one matches all three.
		/// </summary>
		public const string GAME_EVENT_REWARD_CURRENCY		= "currency";
		public const string GAME_EVENT_REWARD_GOLD			= "gold";
		public const string GAME_EVENT_REWARD_RESOURCE_GEMS	= "gems";
		public const string GAME_EVENT_REWARD_ENERGY		= "energy";
		public const string GAME_EVENT_REWARD_ENERGYCAP		= "energyCap";
		public const string GAME_EVENT_REWARD_AT			= "arenaTickets";
		public const string GAME_EVENT_REWARD_TC			= "towerCoins";
		public const string SPECIALS_KC						= "quickKey";
	}
}
