/*
 * Holds the player's save data in memory as a SavedData tree built from JSON, and answers most
 * game-wide questions about it: currencies, heroes, runes, friends, campaign progress, timers,
 * locks and UI badges. Load repairs the parsed data and then derives state from it (daily quest
 * visibility, quest dependencies), so later getters see a padded campaign and a hero list with no
 * unknown keys. Server responses flow through applyRewards, which handles each reward item, merges
 * heroes, friends, inventory, quests, inbox and timers, applies level-ups and reports spent
 * currencies to the quest system. Most members dereference _data.player with no null check, so
 * they need a successful Load first.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using System;
using System.Linq;
using Core.Class.Inbox;
using SmartLocalization;
using Core.Class.Heroes;
using System.IO;
using Assets.Core.Class.SaveGame;
using System.Text;
using Core.Class.Quests;

namespace Core.Class.SaveGame
{
	/// <summary>
	/// Plain holder class; its state is _data plus the session-only cache fields, and several
	/// methods reach other systems through the App accessors, including App.getSaveGame() rather
	/// than this.
	/// </summary>
	[System.Serializable]
	public class SaveGame
	{
		/// <summary>
		/// Root object that Load builds from the save JSON; getData returns this same object, so
		/// changes made through it by callers are visible to every method here.
		/// </summary>
		[Serializable]
		public class SavedData
		{
			public string _id;                                          // UID de GameSparks de un player
			public string version;                                      // version - seguiremos esta version desde UnityWin
			public string lastLoginMS;                                  // Momento en que el player hizo login por última vez
			public string creationMS;                                   // Momento en que se creó el player
			public List<string> temporalOffers;                         // Lista de ofertas temporales activas en este momento para el player
			public ClockOfferInfo clockOffer;                           // Oferta exprés que tiene este player y su tiempo de expiración
			public SavedPlayer player;                                  // Información de las cosas del player
			public ClanJoinRequest clanJoinRequest;                     // Request de Join to ClanUser a ClanTeam
		}
		/// <summary>
		/// Replaced as a whole by ProcessClanJoinRequest and cleared by ResetClanJoinRequest; only
		/// status is inspected in this class, by getClanRequestStatus and showClanMsg.
		/// </summary>
		[Serializable]
		public class ClanJoinRequest {
			public string teamID;
			public string playerID;
			public string status;
			public int emblemID;
			public string name;
			public string msg;
		}

		/// <summary>
		/// Null until Load runs; only a few members (getPlayerID, the offer setters and getters,
		/// TryGetXPBoostInfo, the artefact getters) check it before use.
		/// </summary>
		private SavedData _data;
		/// <summary>
		/// Query names whose server responses are reported to Analytics in applyRewards; filled
		/// from transactionCommands by setupQueryList.
		/// </summary>
		private List<string> hasTransactions;
		/// <summary>
		/// Created on first use by getNewHeroesUIDS; syncHeroes adds the uids of heroes first seen
		/// in a server response and prunes uids that are no longer owned, and the heroes badge is
		/// on while it holds any uid.
		/// </summary>
		private MemNewHeroesUIDS _newHeroesUIDS;

		public int cacheBadgeFillSafeStatus = -1;		// Each time we ask for lockedSafe fill this status to avoid reask the same request more than once during this login
		public string cachePendingDialog;				// Pending dialog to show this session from a promo.CLIENT-PROMO-2407
		public string cachePendingOfferJSON;			// Bundle Offer Pending.JSON. To Show when app resumes. Needed to control HwWindow and tutorial
		public string cachePendingTemporalOffer;		// Temporal Offer Pendin. To Show when app resumes. Needed to Control HwWindow and tutorial.CLIENT-TEMPORALOFFERS-11/06/2015

		/// <summary>
		/// Shared by all instances; applyRewards sends equipRune through its own analytics call and
		/// every other listed query through send_Transaction.
		/// </summary>
		static string[] transactionCommands = new string[] {
		                                                   "claimHero", "claimDailyReward", "claimInbox",
		                                                   "claimQuest", "claimLevelReward", "heroTierUp",                    "heroBoostXP",
		                                                   "heroWiseUp", "combineCrystal", "expandHeroSlots", "continueGame", "sellRune",
		                                                   "equipRune", "unequipRune", "upgradeRune", "ArenaManager", "CreateClan" };

		/// <summary>
		/// setupQueryList runs before anything else so applyRewards can consult hasTransactions
		/// even when json is null; with null json _data stays null until LoadDataFromPersistentData
		/// succeeds.
		/// </summary>
		public SaveGame(string json)
		{   
			setupQueryList();
			if (json != null) { Load(json); }
		}

		public MemNewHeroesUIDS getNewHeroesUIDS()
		{
			// Built on first request, so getBadgeStatus("heroes") and syncHeroes never see null.
			if (_newHeroesUIDS == null) { _newHeroesUIDS = new MemNewHeroesUIDS(); }
			return _newHeroesUIDS;
		}

		public void setupQueryList()
		{
			// Safe to call twice: an existing list is kept, not rebuilt.
			if (hasTransactions == null) { hasTransactions = new List<string>(transactionCommands); }
		}

		public void PersistSavedGame()
		{
		}

		/// <summary>
		/// Reads the whole file from the directory given by App.internalPersistentDataPath(); a
		/// missing file returns false and leaves any data already loaded in place, otherwise the
		/// result of Load is returned.
		/// </summary>
		public bool LoadDataFromPersistentData(string filename)
		{
			var filePath = Path.Combine(App.internalPersistentDataPath(), filename);
			if (File.Exists(filePath)) { 
				string json;
				using (StreamReader strRead = new StreamReader(filePath)) {
					json = strRead.ReadToEnd();
				} 

				if (json == null) { return false; }
				return Load(json);
			}
			return false;
		}

		/// <summary>
		/// The order of steps matters: FixSaveGame may add campaign chapters and drop heroes, and
		/// SetupDailyQuest and CheckQuestDependencies then read that repaired campaign. Returns
		/// true whenever deserialization and the passes complete without throwing.
		/// </summary>
		bool Load(string json)
		{
			_data = Util.JSON_Deserialize<SavedData>(json);

			//Fix something if you need to...
			FixSaveGame();
			SetupDailyQuest();
			CheckQuestDependencies();
			getNewHeroesUIDS();

			return true;
		}

		/// <summary>
		/// Recomputes which daily quests are shown and writes the visible count into the q0_daily
		/// quest's quantity; UnlockLevel and level-ups call it again because visibility depends on
		/// unlocked chapters, player level and timers.
		/// </summary>
		private void SetupDailyQuest()
		{
			Quests.Quests quest = App.getQuests();
			if (quest == null) { return; }
			QuestItem dq = quest.GetQuest("q0_daily");
			if (dq == null) { return; }
			List<QuestItem> vec = quest.GetDailyList();
			// The count starts one below the list size and drops by one per hidden item: with 8
			// daily items and 2 hidden, q0_daily gets a quantity of 5.
			int contQuests = vec.Count-1;
			foreach (QuestItem item in vec) 
			{
				item.hide = false;
				if (item.key.CompareTo("specialMission") == 0 && item.sub.CompareTo("arena") == 0) {
					// Arena items stay visible only once history chapter 1 exists in the campaign.
					SavedChapterInfo histInfo = getChapterInfo("history",1); // Arena unlocked on 1-3
					if (histInfo == null) { // Arena locked. Hide quests related to the arena
						item.hide = true;
						--contQuests;
					}
				} 
				else if (item.key.CompareTo("islandZ") == 0 && item.sub.StartsWith ("cosmus")) 
				{
					SavedChapterInfo histInfo = getChapterInfo("history",3); // Cosmus on 4-1
					if (histInfo == null) { // Cosmus locked. Hide quests related to Cosmus
						item.hide = true;
						--contQuests;
					}else if(getTimer(item.sub)<=1){
						item.hide = true;
						--contQuests;
					}
				} 
				else if (item.key.CompareTo("islandZ") == 0 && item.sub.StartsWith ("cthulhu")) 
				{
					SavedChapterInfo histInfo = getChapterInfo("history",5); // Cthulhu on 6-1
					if (histInfo == null) { // Cthulhu locked. Hide quests related to Cthulhu
						item.hide = true;
						--contQuests;
					}
				} 
				else if (item.key.CompareTo("mission") == 0 && !string.IsNullOrEmpty(item.sub) && item.sub.CompareTo("tower") == 0 && isTowerLocked()) {
					item.hide = true;
					--contQuests;
				}
			}
			dq.quantity = contQuests;
		}

		private void CheckQuestDependencies()
		{
			// Only ever sets dependantActive to true; a quest that is already active is not turned
			// off by this pass.
			List<QuestItem> vec = App.getQuests().GetAllQuests();
			foreach (QuestItem item in vec)
			{
				if (item == null) { continue; }
				if (string.IsNullOrEmpty(item.dependant)) {
					item.dependantActive = true;
				} else {
					CheckDependencyConditions(item);
				}
			}
		}

		private void CheckDependencyConditions(QuestItem q)
		{
			if (q == null) { return; }
			if (string.IsNullOrEmpty(q.dependant)) { return; }

			// Keys starting with c_ are conditions, not quest ids. "c_level_5" splits into three
			// parts, giving key "c_level" and lev 5; "c_hardMode" splits into two parts, so the
			// key is used unchanged and lev stays 0.
			if (q.dependant.StartsWith("c_")) {
				string key = q.dependant;
				int lev = 0;
				string[] items = key.Split('_');
				if (items.Length == 3) { 
					key = Util.TryGetValue(items, 0)+"_"+Util.TryGetValue(items, 1);
					int.TryParse(Util.TryGetValue(items, 2), out lev);
				}
				switch(key) {
				case "c_hardMode":
					if (!isLocked(App.getGameConfigData().unlocks.hardMode)) {
						q.dependantActive = true;
					}
					break;
				case "c_hellMode":
					if (!isLocked(App.getGameConfigData().unlocks.hellMode)) {
						q.dependantActive = true;
					}
					break;
				case "c_level":
					if (getPlayerLevel() >= lev) {
						q.dependantActive = true;
					}
					break;
				}

			} else if (isQuestClaimed(q.dependant)) {
				q.dependantActive = true;
			}
		}
		

		// Might return bool, used in App != null..so try catch this
		public bool DependencySatified(QuestItem q)
		{
			try {
				if (q.dependant.StartsWith("c_")) {
					string key = q.dependant;
					int lev = 0;
					string[] items = key.Split('_');
					if (items.Length == 3) { 
						key = Util.TryGetValue(items, 0)+"_"+Util.TryGetValue(items, 1);
						int.TryParse(Util.TryGetValue(items, 2), out lev);
					}
					switch(key) {
					case "c_hardMode":
						if (!isLocked(App.getGameConfigData().unlocks.hardMode)) {
							return true;
						}
						break;
					case "c_hellMode":
						if (!isLocked(App.getGameConfigData().unlocks.hellMode)) {
							return true;
						}
						break;
					case "c_level":
						if (getPlayerLevel() >= lev) {
							return true;
						}
						break;
					}
				} else if (isQuestClaimed(q.dependant)) {
					return true;
				}
			} catch(System.Exception e) {
				return false;
			}
			return false;
		}

		void FixSaveGame()
		{
			// Runs the hero, daily reward and collection repairs before the campaign repairs
			// below.
			FixInvalidHeroes();
			FixDailyRewards();
			CheckCollection();

			//Revisa si le faltan campañas en el grupo history y en tal caso se las pone completa
			if (_data.player.campaign == null || _data.player.campaign.Count == 0) {
				// An empty or missing campaign is rebuilt with a history group before it is
				// padded.
				_data.player.campaign = new Dictionary<string, List<SavedChapterInfo>>();
				_data.player.campaign.Add("history", new List<SavedChapterInfo>());
				// Pads history with chapters 0 to 2, each created with one mission, then grows
				// chapter 2 to ten missions (indices 0 to 9).
				SafeGetMission("history",2,9);
			}

			// Once history chapter 3 exists, cosmus chapters 0 to 4 are created with mission 0 if
			// missing, so the cosmus screens find an entry for each.
			SavedChapterInfo chapterInfo = getChapterInfo("history",3);
			if (chapterInfo != null) {
				for (int i=0; i<5; ++i) { 
					SafeGetMission("cosmus",i,0);
				}
			}
		}

		void FixInvalidHeroes()
		{
			List<string> toRemove = new List<string>(); // Lets create a List to avoid "Collection was modified" exception
			if(_data == null || _data.player == null || _data.player.heroes == null){ return; }
			foreach(KeyValuePair<string, SavedHeroInfo> entry in _data.player.heroes)
			{
				string key = entry.Value.key;
				// The hero list indexer yielding null marks a saved hero whose key is unknown to
				// the current hero definitions; such heroes are removed after the loop.
				HeroDefinition h = App.getHeroList()[key];
				if(h == null){
					toRemove.Add(entry.Key);
					Debug.LogWarningFormat("<b><color=purple>SaveGame - Remove invalid hero with key: {0}</color></b>\nUID:{1}",entry.Value.key,entry.Key);
					continue;
				}
			}
			foreach(string uid in toRemove)
			{
				_data.player.heroes.Remove(uid);
			}
		}

		void FixDailyRewards()
		{
			// The reward count from the daily reward config is the bound for the clamp below.
			int len = App.getDailyReward().get().rewards.Length;
			clampDailyRewardsStatus(len);
		}

		// Si por algún motivo está corrupto, setea hacia el final array en estado 2 == not available
		void clampDailyRewardsStatus(int length)
		{
			for(int i=length; i<_data.player.dailyRewards.status.Length; ++i){
				_data.player.dailyRewards.status[i] = 2;
			}
		}

		/// <summary>
		/// Adds a collection entry for every owned hero missing from it, so HaveHero and HaveAvatar
		/// also cover heroes gained without a collection update.
		/// </summary>
		void CheckCollection()
		{
			if(_data == null || _data.player == null || _data.player.heroes == null || _data.player.collection == null){ return; }
			foreach(SavedHeroInfo info in _data.player.heroes.Values)
			{
				// Collection keys replace dots with underscores and append the evolve level: hero
				// key "thor.blue" at evolve 1 gives "thor_blue_1".
				string key = string.Concat(info.key.Replace('.', '_'),"_",info.evolve);
				if(!_data.player.collection.Contains(key)){
					_data.player.collection.Add(key);
				}
			}
		}

		public TutorialStatus getTutorialStatus (){
			return _data.player.tutorialStatus;
		}

		public string getPlayerID(){
			if(_data == null){ return null; }
			return _data._id;
		}

		public PlayerLevelInfo getPlayerInfo (){
			return _data.player.levelInfo;
		}

		public int getPlayerLevel (){
			return _data.player.levelInfo.level;
		}

		public int getPlayerXP (){
			return _data.player.levelInfo.xp;
		}

		public string getPlayerAvatar (){
			return _data.player.avatar;
		}

		public void setPlayerAvatar(string avatar){
			_data.player.avatar = avatar;
		}

		public int getMarketSlots()
		{
			return _data.player.marketExtraSlots; 
		}

		public void setMarketSlots(int marketSlots)
		{
			_data.player.marketExtraSlots = marketSlots;
		}

		// Return true if queryBadge has something to Notify
		public bool getBadgeStatus(string badge)
		{
			int v;
			int m;
			int ts;
			string key = string.Empty;
			switch(badge)
			{
			case "freeCard":
				// freeCard is on once the nextFreeCard timer, with its 2-second padding, has been
				// reached.
				ts = App.getSaveGame().getTimer("nextFreeCard", false);
				if (App.getTime().SecondsTo(ts)<=0) { return true; }
				break;
			case "marketRefresh":
				if (App.getMarketManager()!=null && App.getMarketManager().getMarket()!=null) {
					ts = App.getMarketManager().getMarket().nextUpdateTS;
					// A refresh time of 1 or less is treated as no refresh scheduled, so the badge
					// stays off.
					if (ts <= 1) { return false; }
					long interval = App.getTime().SecondsTo(ts);
					if (interval <= 0) { return true; }
				}
				break;

			case "shop":
				if (getBadgeStatus("freeCard")) { return true; }
				if (getBadgeStatus("marketRefresh")) { return true; }
				break;

			case "map":
				break;

			case "online": // Notif on Sub
				if (getBadgeStatus("onlineSAFE")) { return true; }
				if (getBadgeStatus("onlineNPC")) { return true; }
				if (getBadgeStatus("artefacts")) { return true; }
				break;

			case "artefacts":
				GameConfig.ArtefactInfo art1 = App.getGameConfigData().getArtefact("sello");
				// The first value in the sello artefact's require list is the player level needed
				// before the artefacts badge can show at all.
				int levReqArtefact = Util.TryGetValue(art1.require,0);
				if (getPlayerLevel() < levReqArtefact)
				{
					return false; // Hide Artefacts if we havent reach their lev. 
				}

				key = Constants.PLAYER_PREFS_SEEN_ARTEFACTS;
				// On first check the seen flag is stored as 0 and the badge shows; afterwards it
				// shows while the stored flag is 0 or less.
				if(!PlayerPrefs.HasKey(key))
				{
					PlayerPrefs.SetInt(key,0);
					PlayerPrefs.Save();
					return true;
				}
				else
				{
					int seen = PlayerPrefs.GetInt(key);
					return seen <= 0;
				}

			case "onlineSAFE":
				if (isArenaLocked()) { return false; } 
				if (cacheBadgeFillSafeStatus == (int)SafeLockStatus.unlocked) { return true; }// Always request to ServerFill unlocked states. (Counter <0)
				break;

			case "onlineNPC":
				if (isArenaLocked()) { return false; }
				// Each NPC opponent only counts once the player reaches its level threshold (4, 5,
				// 7 and 9); any one whose timer has passed turns the badge on.
				if (App.getSaveGame().getPlayerLevel() >= 4){
					ts = getTimer("mrNemo", false);
					if (App.getTime().SecondsTo(ts) <= 0){return true;}
				}
				if (App.getSaveGame().getPlayerLevel() >= 5){
					ts = App.getSaveGame().getTimer("diamondGirl", false);
					if (App.getTime().SecondsTo(ts) <= 0){return true;}
				}
				if (App.getSaveGame().getPlayerLevel() >= 7){
					ts = getTimer("drZ", false);
					if (App.getTime().SecondsTo(ts) <= 0){return true;}
				}
				if (App.getSaveGame().getPlayerLevel() >= 9){
					ts = getTimer("mikeHorseman", false);
					if (App.getTime().SecondsTo(ts) <= 0){return true;}
				}
				break;

			case "onlineAttacked":
				if (isArenaLocked()) { return false; }

				// A missing key is seeded with 0 and counts as nothing seen, so any arena defense
				// reported by the arena player turns the badge on.
				int seenAttacks = 0;
				key = Constants.PLAYER_PREFS_SEEN_DEFENSES;
				if (!PlayerPrefs.HasKey(key)) { PlayerPrefs.SetInt(key,0); 
					PlayerPrefs.Save(); } else {
					seenAttacks = PlayerPrefs.GetInt(key);
				}

				return (seenAttacks < App.getArenaPlayer().GetArenaDefenses()); // lo que teníamos vistos < lo que llegó del server

			case "freeCube":
				if (freeCube("XBasic")) { return true; }
				if (freeCube("XPremium")) { return true; }
				break;

			case "creation":
				// On first check the current substance count is stored as already seen, so the
				// badge starts off and turns on only when the count later exceeds the stored
				// value; this case never updates the stored count.
				key = Constants.PLAYER_PREFS_SEEN_CREATION;
				m = CountCreationSubstances();
				if(!PlayerPrefs.HasKey(key))
				{
					v = m;
					PlayerPrefs.SetInt(key,v);PlayerPrefs.Save();
				}
				else
				{
					v = PlayerPrefs.GetInt(key);
				}
				return v < m;
			case "XBasic":
				// Unlike the generic creation case, these per-type cases store the current count
				// after comparing, so the badge fires once per increase: stored 3 and current 5
				// returns true and stores 5, and the next check returns false.
				key = Constants.PLAYER_PREFS_SEEN_CREATION_XBASIC;
				m = CountCreationSubstances("XBasic");
				if(!PlayerPrefs.HasKey(key))
				{
					v = m;
					PlayerPrefs.SetInt(key,v);PlayerPrefs.Save();
				}
				else
				{
					v = PlayerPrefs.GetInt(key);

				}PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION_XBASIC,m);
				return v < m;

			case "XPremium":
				key = Constants.PLAYER_PREFS_SEEN_CREATION_XPREMIUM;
				m = CountCreationSubstances("XPremium");
				if(!PlayerPrefs.HasKey(key))
				{
					v = m;
					PlayerPrefs.SetInt(key,v);PlayerPrefs.Save();
				}
				else
				{
					v = PlayerPrefs.GetInt(key);
				}PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION_XPREMIUM,m);
				return v < m;

			case "XToken":
				key = Constants.PLAYER_PREFS_SEEN_CREATION_XTOKEN;
				m = CountCreationSubstances("XToken");
				if(!PlayerPrefs.HasKey(key))
				{
					v = m;
					PlayerPrefs.SetInt(key,v);PlayerPrefs.Save();
				}
				else
				{
					v = PlayerPrefs.GetInt(key);
				}
				PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION_XTOKEN,m);
				return v < m;
				
			case "XGems":
				key = Constants.PLAYER_PREFS_SEEN_CREATION_XGEMS;
				m = CountCreationSubstances("XGems");
				if(!PlayerPrefs.HasKey(key))
				{
					v = m;
					PlayerPrefs.SetInt(key,v);PlayerPrefs.Save();
				}
				else
				{
					v = PlayerPrefs.GetInt(key);
				}
				PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION_XGEMS,m);
				return v < m;
				
			case "dailyReward":
				// On if any day in the status array is available to claim.
				foreach(int s in _data.player.dailyRewards.status){
					if (s == (int)DailyRewardStatus.availableToClaim) { return true; }
				}
				break;

			case "heroes":
				return (getNewHeroesUIDS().uids().Count > 0);


			case "tasks":
				int i;
				// For every missing history chapter i from 1 to 31 whose previous chapter exists,
				// the badge turns on if mission 0 of that previous chapter has no stars yet.
				for (i=1;i<32;i++) { // Chapters: Básicos+2
					if (getChapterInfo("history",i) == null){
						SavedChapterInfo ant = getChapterInfo("history",(i-1));
						if (ant != null){
							SavedMissionInfo msn = Util.TryGetValue(ant.missions,0);
							if (msn != null) {
								if (msn.stars < 1) {
									return true;
								}
							}
						} 
					}
				}
				// A missing chapter 1, or a chapter 1 whose first mission is absent or starless,
				// also turns the badge on.
				SavedChapterInfo chapter = getChapterInfo("history",1);
				if (chapter == null){
						return true;
					}
					SavedMissionInfo mission = new SavedMissionInfo();
					if (chapter != null) {
						mission = Util.TryGetValue(chapter.missions,0);
					}
					if (mission == null || mission.stars < 1) {
						return true;
					}

				break;
			case "gym":
				// Off while the gym unlock is locked; otherwise on when any training hero has
				// enough accumulated XP to level.
				if (isLocked(App.getGameConfigData().unlocks.gym)) { return false; }// Hide Fast Notification if LVL is not Reached
				return trainingComplete();
			}
            return false;
        }

        //Método que chequea en base a un requirement si está desbloqueado o no
        #region UNLOCK MANAGER
		public bool isArenaLocked()
		{
			// Arena lock is decided by the arena requirement string from the game config,
			// evaluated by isLocked.
			return App.getSaveGame().isLocked(App.getGameConfigData().unlocks.arena);
		}
		public bool isAllianceLocked()
		{
			// With no config or no unlock table, the alliance counts as unlocked.
			if (App.getGameConfigData() == null || App.getGameConfigData().unlocks == null) { return false; }
			bool islocked = App.getSaveGame().isLocked(App.getGameConfigData().unlocks.alliance);
			return islocked;
		}

		public bool checkRequirement(string key)
		{
			// Reads the number after the first underscore as a history chapter index and returns
			// true only while that chapter is missing; keys with no underscore return false, and a
			// non-numeric number part makes Convert.ToInt32 throw.
			string[] items = key.Split('_');
			if(items.Length > 1)
			{
				int i = System.Convert.ToInt32(items[1]);
				SavedChapterInfo chapter = App.getSaveGame().getChapterInfo("history",i);
				if(chapter != null) { return false; }
				return true;
			}
			return false;
		}
		#endregion

		public void UpdateHeroes(Dictionary<string, SavedHeroInfo> heroes)
		{
			if (heroes == null) { return; }
			foreach(KeyValuePair<string, SavedHeroInfo> entry in heroes){
				// Null input is ignored; entries are applied one by one through UpdateHero.
				UpdateHero(entry);
			}
		}

		public void UpdateHero(KeyValuePair<string, SavedHeroInfo> heroInfo)
		{
			// Only replaces heroes already owned; unknown uids are not added here, unlike
			// syncHeroes.
			if (_data.player.heroes.ContainsKey(heroInfo.Key)) {
				_data.player.heroes[heroInfo.Key] = heroInfo.Value;
			}
		}

		public int getHeroSlots()
		{
			return _data.player.slots;
		}

		public bool freeHeroSlots()
		{
			// True while the owned hero count is below the slot limit from the save.
			return (getHeroesCount() < _data.player.slots);
		}

		/// <summary>
		/// Defenders are skipped, so a basic hero that only serves as a defender does not count.
		/// </summary>
		public bool haveBasicHeroes(){
			bool res = false;
			if (_data.player.heroes == null) { return false; }
			foreach(KeyValuePair<string, SavedHeroInfo> entry in _data.player.heroes)
			{
				//Ignore defenders..
				if (_data.player.defenders != null) {
					if (_data.player.defenders.Contains(entry.Key)) { continue; }
				}
				
				//Calculate if is Basic?
				HeroBasicInfo hbi = new HeroBasicInfo();
				hbi.Create(entry.Value, string.Empty);
				if(hbi.basic) 
				{
				 	res = true;
					//Found One!!
					break;
				}
			}
			return res;
		}

		public Dictionary<string, SavedHeroInfo> getSavedHeroesInfo(bool excludeMaterials = false )
		{
            return SortDescHeroesInfo(_data.player.heroes, excludeMaterials);
		}

		/// <summary>
		/// Returns a new Dictionary filled in sorted order: tier descending, non-basic before
		/// basic, then level, xp and evolve descending, then key ascending. With excludeMaterials,
		/// heroes whose HeroBasicInfo reports food are left out.
		/// </summary>
		public Dictionary<string, SavedHeroInfo> SortDescHeroesInfo(Dictionary<string, SavedHeroInfo> heroesInfo, bool excludeMaterials)
		{
			List<KeyValuePair<string, SavedHeroInfo>> vec = new List<KeyValuePair<string, SavedHeroInfo>> ();
			foreach(KeyValuePair<string, SavedHeroInfo> pair in heroesInfo)
			{
				if (excludeMaterials) {
					HeroBasicInfo hbi = new HeroBasicInfo();
					hbi.Create(pair.Value, string.Empty);
					if (hbi.food) {
						continue;
					}
				}
				vec.Add(pair);
			}
			vec.Sort(delegate(KeyValuePair<string, SavedHeroInfo> pair1, KeyValuePair<string, SavedHeroInfo> pair2) 
			         {
				HeroDefinition heroInfo1 = App.getHeroList()[pair1.Value.key];
				HeroDefinition heroInfo2 = App.getHeroList()[pair2.Value.key];
				bool pair1Basic = heroInfo1.isBasic();
				bool pair2Basic = heroInfo2.isBasic();
				int res = pair2.Value.tier.CompareTo(pair1.Value.tier);
				// bool.CompareTo puts false before true, so non-basic heroes come first within a
				// tier.
				if (res == 0) { res = pair1Basic.CompareTo(pair2Basic); }
				if (res == 0) { res = pair2.Value.level.CompareTo(pair1.Value.level); }
				if (res == 0){res = pair2.Value.xp.CompareTo(pair1.Value.xp);}
				if (res == 0){res = pair2.Value.evolve.CompareTo(pair1.Value.evolve);}
				// The key comparison gives ties a fixed order, since List.Sort is not stable.
				if (res == 0){res = pair1.Value.key.CompareTo(pair2.Value.key);} // Add here to grant stability..
				return res;
			});
			
			Dictionary<string, SavedHeroInfo> final = new Dictionary<string, SavedHeroInfo> ();
			foreach(KeyValuePair<string, SavedHeroInfo> pair in vec)
			{
				final.Add(pair.Key, pair.Value);
			}

            return final;
		}

		/// <summary>
		/// Position of uid in the hero list sorted by tier, basic flag, level and xp only (no
		/// evolve or key tie-breakers), or -1 when the uid is not owned.
		/// </summary>
		public int getSortHeroIndex(string uid)
		{
			List<KeyValuePair<string, SavedHeroInfo>> vec = new List<KeyValuePair<string, SavedHeroInfo>> ();
			foreach(KeyValuePair<string, SavedHeroInfo> pair in _data.player.heroes)
			{
				vec.Add(pair);
			}
			vec.Sort(delegate(KeyValuePair<string, SavedHeroInfo> pair1, KeyValuePair<string, SavedHeroInfo> pair2) 
			         {
				HeroDefinition heroInfo1 = App.getHeroList()[pair1.Value.key];
				HeroDefinition heroInfo2 = App.getHeroList()[pair2.Value.key];
				bool pair1Basic = heroInfo1.isBasic();
				bool pair2Basic = heroInfo2.isBasic();
				int res = pair2.Value.tier.CompareTo(pair1.Value.tier);
				if (res == 0) { res = pair1Basic.CompareTo(pair2Basic); }
				if (res == 0) { res = pair2.Value.level.CompareTo(pair1.Value.level); }
				if (res == 0) { res = pair2.Value.xp.CompareTo(pair1.Value.xp); }
				return res;
			});
			
			for (int x = 0; x < vec.Count; x++)
			{
				if (vec[x].Key.CompareTo(uid) == 0) { return x; }
			}
			return -1;
		}

		/// <summary>
		/// Returns the uids of heroes that are neither basic nor food, in the same order as
		/// SortDescHeroesInfo but without the evolve key.
		/// </summary>
		public List<string> getSortNanoHeroes()
		{
			List<KeyValuePair<string, SavedHeroInfo>> vec = new List<KeyValuePair<string, SavedHeroInfo>> ();
			List<string> res = new List<string> ();
            foreach (KeyValuePair<string, SavedHeroInfo> pair in _data.player.heroes)
			{
				HeroBasicInfo hbi = new HeroBasicInfo();
                hbi.Create(pair.Value, pair.Key);

				if (!hbi.basic && !hbi.food)
				{
					vec.Add(pair);
				}
			}
			vec.Sort(delegate(KeyValuePair<string, SavedHeroInfo> pair1, KeyValuePair<string, SavedHeroInfo> pair2) 
			         {
				HeroDefinition heroInfo1 = App.getHeroList()[pair1.Value.key];
				HeroDefinition heroInfo2 = App.getHeroList()[pair2.Value.key];
				bool pair1Basic = heroInfo1.isBasic();
				bool pair2Basic = heroInfo2.isBasic();
				int res2 = pair2.Value.tier.CompareTo(pair1.Value.tier);
				if (res2 == 0) { res2 = pair1Basic.CompareTo(pair2Basic); }
				if (res2 == 0) { res2 = pair2.Value.level.CompareTo(pair1.Value.level); }
				if (res2 == 0) { res2 = pair2.Value.xp.CompareTo(pair1.Value.xp); }
				if (res2 == 0) { res2 = pair1.Value.key.CompareTo(pair2.Value.key); } // Add here to grant stability..
				return res2;
			});
			
			foreach(KeyValuePair<string, SavedHeroInfo> pair in vec)
			{
				res.Add(pair.Key);
			}
			
			return res;
		}

		public SavedHeroInfo getSavedHeroInfo(string uid)
		{
			// Uids starting with "F" refer to a friend's hero: "F123" looks up friend "123" and
			// returns that friend's hero; other uids are looked up among owned heroes, and a miss
			// returns null.
			if (string.IsNullOrEmpty(uid)) { 
				return null; 
			}
			SavedHeroInfo savedInfo = null;
			if (uid.StartsWith("F")) { 
				if (_data.player.friends == null) { return null; }
				uid = uid.Substring(1); 
				Friend f;
				_data.player.friends.TryGetValue(uid,out f);
				if (f == null) { return null; }
				savedInfo = f.hero;
			} else {
				if (_data.player.heroes == null) { return null; }
				_data.player.heroes.TryGetValue(uid,out savedInfo);
			}
			
			return savedInfo;
		}
		
		public SavedRuneInfo[] getHeroRunes(string uid)
		{
			SavedHeroInfo savedInfo = getSavedHeroInfo(uid);
			if (savedInfo == null) { return null; }
			return savedInfo.runes;
		}

		/// <summary>
		/// Owned heroes only; friend uids with the F prefix are not resolved here.
		/// </summary>
		public int[] getSavedHeroSkills(string uid)
		{
			if (_data.player.heroes == null) { return null; }
			if (string.IsNullOrEmpty(uid)) { return null; }
			SavedHeroInfo savedInfo = null;
			_data.player.heroes.TryGetValue(uid, out savedInfo);
			if (savedInfo == null) { return null; }
			return savedInfo.skills;
		}

		/// <summary>
		/// False when the hero, its skills or its hero list entry lack data; otherwise true unless
		/// some skill already unlocked by the hero's evolve level is still below its cap.
		/// </summary>
		public bool areSkillsMax(string uid)
		{
			// Revisa si los skills están en el mismo nivel de los skills del dark
			bool res = true;
			if (_data.player.heroes == null) { return false; }
			SavedHeroInfo savedInfo = null;
			_data.player.heroes.TryGetValue(uid, out savedInfo);
			if (savedInfo == null) { return false; }

			int[] skills = savedInfo.skills;
			if (skills == null) { return false; }
			HeroDefinition hero = App.getHeroList()[savedInfo.key];
			HeroStats heroStats = hero.calculateStats(savedInfo.level,savedInfo.tier, savedInfo.skills, savedInfo.evolve);
			for (int i = 0; i < heroStats.skills.Length; i++) {
				// The cap is the evolution array length plus one: with 4 evolution steps, a skill
				// unlocked at evolve 0 needs tier 5 before the hero counts as maxed.
				if (savedInfo.evolve >= heroStats.skills[i].evolveUnlock && heroStats.skills[i].tier < heroStats.skills[i].evolution.Length + 1) { return false; }
			}
			return res;

		}

		public List<string> getMyCollection()
		{
			return _data.player.collection;
		}

		/// <summary>
		/// Splits collection keys back into hero key and evolve: "thor_blue_2" gives key
		/// "thor.blue" and evolve 2, which matches a request for evolve 2 or lower.
		/// </summary>
		public bool HaveHero(HeroBasicInfo hb)
		{
			List<string> collection = getMyCollection();
			foreach(string col in collection)
			{
				string[] items = col.Split('_');
				string key = items[0] + "." + items[1];
				int evolve = System.Convert.ToInt32(items[2]);
				if(key == hb.key && evolve >= hb.evolve) { return true; }
			}
			return false;
		}
		
		/// <summary>
		/// Compares only the part before the first dot, so owning "thor_red_1" satisfies an avatar
		/// request for "thor.blue" at evolve 0 or 1.
		/// </summary>
		public bool HaveAvatar(HeroBasicInfo hb)
		{
			List<string> collection = getMyCollection();
			foreach(string col in collection)
			{
				string[] items = col.Split('_');
				string[] itemsheroinfo = hb.key.Split('.');
				string key = items[0];
				int evolve = System.Convert.ToInt32(items[2]);
				if (key == itemsheroinfo[0] && evolve >= hb.evolve) { return true; }
			}
			return false;
		}

		public List<string> GetDefenders()
		{
			return _data.player.defenders;
		}

		/// <summary>
		/// The old list is cleared before being replaced, so a caller still holding the list from
		/// an earlier GetDefenders call sees it emptied; the new list is a copy of the argument.
		/// </summary>
		public void SetDefenders(List<string> defenders)
		{
			if (_data.player.defenders != null) { _data.player.defenders.Clear(); }
			_data.player.defenders = new List<string>(defenders);
		}

		public Dictionary<string, SavedRuneInfo> getRunes()
		{
			return _data.player.runes;
		}

		/// <summary>
		/// True if any inventory rune has p equal to 5; a null rune dictionary gives false.
		/// </summary>
		public bool hasTutorialNanochips()
		{
			bool res = false;
			if(_data.player.runes != null){
				foreach(SavedRuneInfo sri in _data.player.runes.Values){
					if(sri.p == 5){
						res = true;
					}
				}
			}
			return res;
		}

		public bool hasNanochips()
		{
			bool res = false;
			// Counts inventory runes only; runes equipped on heroes are in their hero records
			// instead.
			if (_data.player.runes != null && (_data.player.runes.Count > 0))
			{
				return true;
			}
			return res;
		}

		public SavedRuneInfo getRune(string uid)
		{
			SavedRuneInfo runeInfo = null;
			_data.player.runes.TryGetValue(uid, out runeInfo);
			return runeInfo;
		}
		
		/// <summary>
		/// Index of uid in the rune inventory sorted by t descending, then o length descending,
		/// then l descending, or -1 if not found; null rune entries are skipped.
		/// </summary>
		public int getSortRuneIndex(string uid)
		{
			if (_data.player.runes == null) {
				return -1;
			}
			List<KeyValuePair<string, SavedRuneInfo>> vec = new List<KeyValuePair<string, SavedRuneInfo>> ();
			foreach(KeyValuePair<string, SavedRuneInfo> pair in _data.player.runes)
			{
				if (pair.Value == null) { continue; }
				vec.Add(pair);
			}
			vec.Sort(delegate(KeyValuePair<string, SavedRuneInfo> pair1, KeyValuePair<string, SavedRuneInfo> pair2) 
			         {
				int res1 = pair1.Value.o.Length;
				int res2 = pair2.Value.o.Length;
				int res = pair2.Value.t.CompareTo(pair1.Value.t);
				if (res == 0) { res = res2.CompareTo(res1); }
				if (res == 0) { res = pair2.Value.l.CompareTo(pair1.Value.l); }
				return res;
			});
			
			for (int x = 0; x < vec.Count; x++)
			{
				if (vec[x].Key.CompareTo(uid) == 0) { return x; }
			}
			return -1;
		}
		
		public Dictionary<string, SavedRuneInfo> getSortedRunes()
		{
			return SortDescRuneInfo(_data.player.runes);
		}
		/// <summary>
		/// Returns a new Dictionary in sorted order: t descending, o length descending, then s and
		/// p ascending, then l descending. Null input returns null and null values are dropped.
		/// </summary>
		public Dictionary<string, SavedRuneInfo> SortDescRuneInfo(Dictionary<string, SavedRuneInfo> runes)
		{
			if (runes == null) { return null; }
			List<KeyValuePair<string, SavedRuneInfo>> vec = new List<KeyValuePair<string, SavedRuneInfo>> ();
			foreach(KeyValuePair<string, SavedRuneInfo> pair in runes)
			{
				if (pair.Value == null) { continue; }
				vec.Add(pair);
			}
			vec.Sort(delegate(KeyValuePair<string, SavedRuneInfo> pair1, KeyValuePair<string, SavedRuneInfo> pair2) 
			         {
				int res1 = pair1.Value.o.Length;
				int res2 = pair2.Value.o.Length;
				int res = pair2.Value.t.CompareTo(pair1.Value.t);
				if (res == 0) { res = res2.CompareTo(res1); }
				if (res == 0) { res = pair1.Value.s.CompareTo(pair2.Value.s); }
				if (res == 0) { res = pair1.Value.p.CompareTo(pair2.Value.p); }
				if (res == 0) { res = pair2.Value.l.CompareTo(pair1.Value.l); }
				return res;
			});
			
			Dictionary<string, SavedRuneInfo> final = new Dictionary<string, SavedRuneInfo> ();
			foreach(KeyValuePair<string, SavedRuneInfo> pair in vec)
			{
				final.Add(pair.Key, pair.Value);
			}
			return final;
		}

		/// <summary>
		/// Copies t, l and o from the server copy into the owned rune; the uid must be in the
		/// inventory, since the indexer is used.
		/// </summary>
		public void updateRuneInfo(string uid, SavedRuneInfo serverRuneInfo)
		{
			SavedRuneInfo runeInfo = _data.player.runes[uid];
			runeInfo.t = serverRuneInfo.t;
			// Quest events fire only when the level actually rises, and the extra "max" event only
			// when the new level equals the configured maximum.
			if (runeInfo.l < serverRuneInfo.l) {
				App.getQuests().OnEvent("levelup","rune",1,null,true);
				App.getQuests().SaveProgress();

				GameConfig.Runes runeData = App.getGameConfigData().runes;
				if (serverRuneInfo.l == runeData.maxLevel)
				{
					List<string> param = new List<string>();
					param.Add ("max");
					App.getQuests().OnEvent("levelup","rune",1,param, true);
					App.getQuests().SaveProgress();
				}
			}
			runeInfo.l = serverRuneInfo.l;
			// The server array is cloned so later edits to the reward object do not reach the
			// save.
			if (serverRuneInfo.o != null) { runeInfo.o = (string[])serverRuneInfo.o.Clone(); }
			Debug.LogFormat("<b><color=green>SaveGame - Update Rune Info {0} #{1}</color></b>\nLevel {2} Tier {3}",runeInfo.s, uid, runeInfo.l, runeInfo.t);
		}

		public bool freeRuneSlots()
		{
			// Compares the inventory size with maxRunes from the game config.
			return (_data.player.runes.Count < App.getGameConfigData().runes.maxRunes);
		}

		public Dictionary<string, Friend> getFriends()
		{
			return _data.player.friends;
		}

		public Dictionary<string, Friend> getSortedFriends()
		{
			if (_data.player.friends == null) { return null; }
			return SortDescFriendsInfo(_data.player.friends);
		}

		/// <summary>
		/// Friends without a hero are dropped. Friends whose next-use time is more than a second
		/// away sort after ready ones, then by hero tier and level descending and hero key
		/// ascending.
		/// </summary>
		private Dictionary<string, Friend> SortDescFriendsInfo(Dictionary<string, Friend> friends)
		{
			List<KeyValuePair<string, Friend>> vec = new List<KeyValuePair<string, Friend>> ();
			foreach(KeyValuePair<string, Friend> pair in friends)
			{
				if (pair.Value.hero == null) { continue; }
				vec.Add(pair);
			}
			vec.Sort(delegate(KeyValuePair<string, Friend> pair1, KeyValuePair<string, Friend> pair2) 
			         {
				HeroDefinition heroInfo1 = App.getHeroList()[pair1.Value.hero.key];
				HeroDefinition heroInfo2 = App.getHeroList()[pair2.Value.hero.key];
				bool pair1Active = (App.getTime().SecondsTo(pair1.Value.nextUseTS) > 1);
				bool pair2Active = (App.getTime().SecondsTo(pair2.Value.nextUseTS) > 1);
				int res = pair1Active.CompareTo(pair2Active);
				if (res == 0) { res = pair2.Value.hero.tier.CompareTo(pair1.Value.hero.tier); }
				if (res == 0) { res = pair2.Value.hero.level.CompareTo(pair1.Value.hero.level); }
				if (res == 0) { res = pair1.Value.hero.key.CompareTo(pair2.Value.hero.key); }
				return res;
			});
			
			Dictionary<string, Friend> final = new Dictionary<string, Friend> ();
			foreach(KeyValuePair<string, Friend> pair in vec)
			{
				final.Add(pair.Key, pair.Value);
			}
			return final;
		}
		
		public Friend getFriend(string userID)
		{
			if (_data.player.friends == null) { return null; }
			// Always drops the first character, expecting the same F-prefixed form that
			// getSavedHeroInfo accepts.
			userID = userID.Substring(1); 
			Friend f = null;
			_data.player.friends.TryGetValue(userID,out f);
			return f;
		}

		public int getDifficulty()
		{
			return _data.player.difficulty;
		}

		public void setDifficulty(int difficulty)
		{
			_data.player.difficulty = difficulty;
		}

		public bool hasPlayedCosmus()
		{
			List<SavedChapterInfo> list;
			// True once any cosmus chapter's first mission has at least one star; SafeGetMission
			// is used, so it may add mission entries while checking.
			if (!_data.player.campaign.TryGetValue("cosmus", out list)) { return false; }
			if (list == null) { return false; }
			for (int i=0;i<list.Count;++i){
				SavedMissionInfo savedMission = SafeGetMission("cosmus", i, 0);
				if ((savedMission != null) && (savedMission.stars > 0)) { return true; }
			}
			return false;
		}

		public bool hasPlayedCthulhu()
		{
			// SafeGetMission creates cthulhu chapter 0 and mission 0 if absent, so this check can
			// add an empty entry to the campaign.
			SavedMissionInfo savedMission = SafeGetMission("cthulhu", 0, 0);
			if ((savedMission != null) && (savedMission.stars > 0)) { return true; }
			return false;
		}

		/*
         * Solo funcionará para missiones del Historial
	*/
		public bool isLastMissionUnlocked(string levelKey)
		{
			// Only history keys are evaluated: "history-2-5" is the last unlocked mission when
			// neither chapter 3 nor mission 6 of chapter 2 exists. Other groups or incomplete keys
			// return false, and non-numeric parts make Convert.ToInt32 throw.
			string[] items = levelKey.Split('-');
			string group = Util.TryGetValue(items, 0);
			string chapt = Util.TryGetValue(items, 1);
			string miss = Util.TryGetValue(items, 2);
			
			if (!string.IsNullOrEmpty(group) && group.CompareTo("history") == 0)
			{
				if (!string.IsNullOrEmpty(chapt))
				{
					int intChapt = System.Convert.ToInt32(chapt);
					
					if (!string.IsNullOrEmpty(miss))
					{
						int intMiss = System.Convert.ToInt32(miss);
						//Revisar si existe el siguiente capitulo desbloqueado
						if (getChapterInfo(group,intChapt+1) != null) { return false; }
						//Revisar si existe la misión siguiente desbloqueada
						if (getMission(group,intChapt,intMiss+1) != null) { return false; }
						
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Returns the chapter at chapterID, creating the group and every missing chapter up to
		/// that index; each created chapter holds one empty mission. Example: a group with 2
		/// chapters and chapterID 4 gets chapters 2, 3 and 4 added, and chapter 4 is returned.
		/// </summary>
		private SavedChapterInfo SafeGetChapter(string chapterGroup, int chapterID)
		{
			SavedChapterInfo savedChapter = null;
			List<SavedChapterInfo> list;
			_data.player.campaign.TryGetValue(chapterGroup, out list);
			if (list == null) { list = new List<SavedChapterInfo>(); }
			savedChapter = Util.TryGetValue(list, chapterID);
			if (savedChapter == null){
				int currCount = list.Count;
				for (int i=currCount; i<=chapterID; ++i){
					SavedMissionInfo savedMission = new SavedMissionInfo();
					savedChapter = new SavedChapterInfo();
					savedChapter.missions = new List<SavedMissionInfo>();
					savedChapter.missions.Add(savedMission);
					list.Add(savedChapter);
				}
			}
			// A group that was not present is registered only here, after padding, so the new list
			// is kept in the campaign.
			if (!_data.player.campaign.ContainsKey(chapterGroup)) {
				_data.player.campaign.Add(chapterGroup,list);
			}
			return savedChapter;
		}

		/// <summary>
		/// Like SafeGetChapter but also pads the chapter's mission list up to missionID, so the
		/// returned mission is never missing for a non-negative id.
		/// </summary>
		private SavedMissionInfo SafeGetMission(string chapterGroup, int chapterID, int missionID)
		{
			SavedMissionInfo savedMission = null;
			SavedChapterInfo savedChapter = SafeGetChapter(chapterGroup, chapterID);
			if (savedChapter != null){
				int currCount = savedChapter.missions.Count;
				for (int i=currCount; i<=missionID; ++i){
					savedChapter.missions.Add(new SavedMissionInfo());
				}
				savedMission = Util.TryGetValue(savedChapter.missions, missionID);
			}

			return savedMission;
		}

		/// <summary>
		/// Read-only check that changes nothing: false when the group, chapter or mission is
		/// absent.
		/// </summary>
		private bool wasMissionUnlocked(string chapterGroup, int chapterID, int missionID)
		{
			List<SavedChapterInfo> list;
			if (!_data.player.campaign.TryGetValue(chapterGroup, out list)) { return false; }
			SavedChapterInfo savedChapter = Util.TryGetValue(list, chapterID);
			if (savedChapter == null){ return false;}
			SavedMissionInfo savedMission = Util.TryGetValue(savedChapter.missions, missionID);
			if (savedMission == null){ return false;}
			return true;
		}

		/// <summary>
		/// Makes sure the server-unlocked mission exists locally, refreshes daily quests and, on a
		/// first unlock, advances tutorial steps and quest progress. Null input or a null group is
		/// ignored.
		/// </summary>
		public void UnlockLevel (ServerUnlock levelInfo){
			if (levelInfo == null || levelInfo.chapterGroup == null) { return; }
			// Computed before SafeGetMission, which would create the entry and make every unlock
			// look old.
			bool isNewUnlock = !wasMissionUnlocked (levelInfo.chapterGroup,levelInfo.chapter, levelInfo.mission);

			SavedMissionInfo savedMission = SafeGetMission(levelInfo.chapterGroup,levelInfo.chapter, levelInfo.mission);
			SetupDailyQuest ();
			if (savedMission != null) {
				// A mission that already has stars was played before, so it is not treated as a
				// new unlock.
				if (savedMission.stars > 0) {
					isNewUnlock = false;
				}
			}
			Debug.LogFormat("<b>SaveGame</b> Procesando UnlockLevel.\nGroup:{0} / Chapter:{1} / Mission:{2} / isNewUnlock:{3}",
			                levelInfo.chapterGroup,
			                levelInfo.chapter,
			                levelInfo.mission,
			                isNewUnlock);
			// Mission 0 of a history chapter is the chapter's own unlock; only then are the arena,
			// chapter and island tutorial steps raised.
			if (levelInfo.chapterGroup.CompareTo("history") == 0 && levelInfo.mission == 0) {
				// Unlock Arena-Tutorial
				if (isNewUnlock) {
					if (!App.getSaveGame ().isLocked(App.getGameConfigData().unlocks.arena)) {
						if(!App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ArenaUnlocked)){
							App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaUnlocked,false,true,true);
						}
						if(!App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ArenaName))
						{
							App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaName, false, true,true);
						}
					}
					switch (levelInfo.chapter){
					case 1: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter2Unlocked,false,true,true);
						break;
					case 2: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter3Unlocked,false,true,true);
						break;
					case 3: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter4Unlocked,false,true,true);
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.CosmusUnlocked,false,true,true);
						break;
					case 4: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter5Unlocked,false,true,true);
						break;
					case 5: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter6Unlocked,false,true,true);
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.CthulhuUnlocked,false,true,true);
						break;
					case 6: 
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.Chapter7Unlocked,false,true,true);
						break;
					}

					// Quests on Chapter Unlock //
					App.getQuests().OnEvent("mission",(string.Concat(("history"),"-",(levelInfo.chapter-1))), 1, null, false);
					App.getQuests().SaveProgress();
				}
			}
			// Unlocking history chapter 0 mission 4 queues the Facebook sync tutorial step, unless
			// the Facebook SDK is initialized and already logged in.
			if (levelInfo.chapterGroup.CompareTo("history") == 0 && levelInfo.chapter == 0 && levelInfo.mission == 4) {
				if (isNewUnlock) {
					if(FB.IsInitialized){
						if(!FB.IsLoggedIn){
							App.getTutorialManager().SetStatus(TutorialManager.MainSteps.FacebookSync, false, true,true);
						}
					}else{
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.FacebookSync, false, true,true);
					}
				}
			}
		}

		/// <summary>
		/// Replays chapter progress into quests for every history group, sending one event per
		/// chapter with stars and an extra 3Stars event for fully starred chapters; any exception
		/// is logged and swallowed.
		/// </summary>
		public void checkChaptersCompleted()
		{
            
			try{
				foreach(string group in _data.player.campaign.Keys){
					if(!group.StartsWith("history")){continue;}
					List<SavedChapterInfo> list;
					_data.player.campaign.TryGetValue(group, out list);
					if (list == null || list.Count == 0) { continue; }
					for(int i = 0; i < list.Count;++i)
					{
						if(list[i].stars > 0) {
							App.getQuests().OnEvent("mission",(string.Concat((group),"-",i)), 1, null, false);}
						if(list[i].stars == 3){
							App.getQuests().OnEvent("mission",(string.Concat((group),"-",i)), 1, new List<string>{"3Stars"}, false);}
					}
				}
				App.getQuests().SaveProgress();
			}catch(System.Exception e){			
                UnityEngine.Debug.Log("<b>Error al chequear los capitulos completados para desbloquear los retos respectivos</b>\n");	
			}
		}
		#region GET-MISSION-INFO
		public List<SavedChapterInfo> getChapterGroupInfo(string chapterGroup)
		{
			List<SavedChapterInfo> savedChapters = new List<SavedChapterInfo>();
			// TryGetValue replaces the empty list with null on a miss, so callers get null for an
			// unknown group.
			_data.player.campaign.TryGetValue(chapterGroup,out savedChapters);
			return savedChapters;
		}

		public SavedData getData()
		{
			return _data;
		}

        /// <summary>
        /// Tries three key forms in order: the name with "$" turned into ".", the name passed
        /// through Constants.Add_IAP_Header with "." turned into "$", and the header form as
        /// returned. A missing purchase list or no match gives 0.
        /// </summary>
        public int getPurchaseList(string iap_name0)
        {

            string filtered = iap_name0;
            if (filtered != null) { 
                filtered = iap_name0.Replace("$", ".");
            }
            if (_data == null || _data.player == null || _data.player.purchaseList == null) { return 0; }
            int quantity;
            if (_data.player.purchaseList.TryGetValue(filtered, out quantity))
            {
                return quantity;
            }
            if (filtered != null) { filtered = Constants.Add_IAP_Header(iap_name0).Replace(".", "$"); }
            if (_data.player.purchaseList.TryGetValue(filtered, out quantity))
            {
                return quantity;
            }
            if (filtered != null) { filtered = Constants.Add_IAP_Header(iap_name0); }
            if (_data.player.purchaseList.TryGetValue(filtered, out quantity))
            {
                return quantity;
            }
            return 0;
        }
		/// <summary>
		/// Returns the stored timer plus 2, or the raw value when trueValue is set; a missing timer
		/// gives 0 with no padding. Names starting with "cosmus-" return the multicosmus event
		/// timeout instead while that timeout is still in the future.
		/// </summary>
		public int getTimer(string name, bool trueValue = false)
		{
			int timer = 0;
			if(_data.player.timers == null){ return timer; } 
			if(_data.player.timers.TryGetValue(name, out timer) && !trueValue){
				timer += 2; // Agregamos 2 segundos al temporizador para contrarrestar lag de comunicación
			}

			// Verificar si es un multicosmus. Si es asi, el timer de las cosmus
			//es el del evento multicosmus
			if (name.StartsWith ("cosmus-")) {
				EventList.Item ev=App.getEvents().GetByName(Constants.EVENT_MULTICOSMUS);
				if(ev!=null && ev.definition!=null){
					long timerStart=0;
					bool gotIt=ev.definition.TryGetTimeOut(out timerStart);
					if(gotIt && App.getTime().SecondsTo(timerStart)>0){
						return (int)timerStart;
					}
				}
			}
		
			return timer;
		}

		/// <summary>
		/// Counts cosmus-0 to cosmus-4 whose timer is above 1, and 0 before history chapter 3
		/// exists; the multicosmus override inside getTimer still applies to each call.
		/// </summary>
		public int CountCosmusOpen(){
			//Revisa cuantas cosmus(multicosmus) estan disponibles
			//NO CUENTA el timer multicosmus

			SavedChapterInfo savedChapter = getChapterInfo("history",3);
			if(savedChapter==null){return 0;}
			int countCosmus=0;
			for (int i=0; i<5; ++i) { 
				int cosmusTimer = getTimer("cosmus-"+i, false);
				if (cosmusTimer > 1) {
					countCosmus++;
				}
			}
			return countCosmus;
		}

		// My Library
		public int CountHeroes(){
			int res = 0;
			// The count goes through the sorted copy, so it equals the number of owned heroes.
			Dictionary<string, SavedHeroInfo> list = getSavedHeroesInfo();
			foreach (string key in list.Keys){
					res++;
			}
			return res;
		}

		/// <summary>
		/// With no type, sums every cube count, all tokens that can pay for a creation (specials
		/// included) and how many XGems creations the gems cover. Example: 250 gems at an XGems
		/// cost of 100 adds 2.
		/// </summary>
		public int CountCreationSubstances(string type = "")
		{
			int res = 0;
			// Count all Types
			if (string.IsNullOrEmpty(type)) {
				foreach (int cubes in _data.player.inventory.cubes.Values) {
					res += cubes;
				}
				// Add XTokens
				res += CountTokensAvailable(false);
				// Sumar Cansinas
				res += (int) Mathf.Floor(getGems() / App.getGameConfigData().creationCubes["XGems"].cost);
			}else {
				int v = 0;
				switch (type)
				{
				case "XBasic":
					_data.player.inventory.cubes.TryGetValue("XBasic", out v);
					break;
				case "XPremium":
					_data.player.inventory.cubes.TryGetValue("XPremium", out v);
					break;
				case "XToken":
					v = CountTokensAvailable();
					break;
				case "XGems":
					v = (int) Mathf.Floor(getGems() / App.getGameConfigData().creationCubes[type].cost);
					break;
				}
				res += v;
			}
			return res;
		}

		/// <summary>
		/// Counts how many creations each token stack can pay for, skipping specials unless
		/// excludeSpecials is false. Example: 7 tokens at a cost of 3 count as 2.
		/// </summary>
		public int CountTokensAvailable(bool excludeSpecials = true)
		{
			int res = 0;
			foreach(KeyValuePair<string, int> pair in _data.player.inventory.tokens)
			{
				int cost;
				if (pair.Key.CompareTo("special") == 0) {
					if (excludeSpecials) { continue; }
					cost = App.getGameConfigData().creationTokens.getSpecialCost();
				} else {
					int rarity;
					string lookForKey = pair.Key.Replace('_','.');
					HeroDefinition roster = App.getHeroList()[lookForKey];
					// Token keys are hero keys with underscores; a key with no hero definition is
					// skipped.
					if (roster == null) { continue; } // Random
					App.getGameConfigData().creationTokens.getCost(roster.tier, out cost, out rarity);
				}

				//División iterativa
				for (int i = pair.Value; i >= cost; i -= cost)
				{
					res++;
				}
			}
			
			return res;
		}

		/// <summary>
		/// True when the player can afford the fuse cost given by getGoldInfo(2,2), owns a
		/// thor.blue below max level, and owns a perro1.red that is neither a defender nor locked.
		/// Any exception is logged and gives false.
		/// </summary>
		public bool hasFuseTutorialRequirements()
		{
			// El player tiene suficientes golds?
			try {
				int cost = App.getGameConfigData().fuse.getGoldInfo(2,2);
				if (getGold() < cost) { return false; }
				// El player tiene un thor blue sin maxlevel?
				Dictionary<string, SavedHeroInfo> list = getSavedHeroesInfo();
				bool foundThor = false;
				bool foundTutorialCrimson = false;
				if (list == null) { 
					return false; 
				}
				foreach (KeyValuePair<string, SavedHeroInfo> entry in list) {
					if (entry.Value.key.CompareTo("thor.blue") == 0) {
						HeroDefinition roster = App.getHeroList () [entry.Value.key];
						HeroStats statsroster = roster.calculateStats (entry.Value.level, entry.Value.tier, null, entry.Value.evolve);
						if (statsroster.level < statsroster.maxLevel) {
							foundThor = true;
						}
					}
					if (entry.Value.key.CompareTo("perro1.red") == 0) {
						List<string> myDefenders = App.getSaveGame().GetDefenders();
						bool isDefender = (myDefenders != null) && myDefenders.Contains(entry.Key);
						if(!isDefender && entry.Value.locked == 0)
						{
							foundTutorialCrimson = true;
						}
					}
					if (foundThor) {
						if (foundTutorialCrimson) {
							break;
						}
					}
				}
				return (foundThor && foundTutorialCrimson);
			} catch(System.Exception e) {
				Debug.Log("Excepción comprobando fuse tutorial:" + e.ToString());
				return false;
			}

		}

		/// <summary>
		/// Same shape as the fuse check, but needs a bowman.dark below max level whose skills are
		/// not maxed and a free bowman.blue.
		/// </summary>
		public bool hasFuseSkillTutorialRequirements()
		{
			// El player tiene suficientes golds?
			try {
				int cost = App.getGameConfigData().fuse.getGoldInfo(2,2);
				if (getGold() < cost) { return false; }
				// El player tiene un bowman dark sin maxlevel?
				Dictionary<string, SavedHeroInfo> list = getSavedHeroesInfo();
				bool foundDark = false;
				bool foundTutorialCrimson = false;
				if (list == null) { 
					return false; 
				}
				foreach (KeyValuePair<string, SavedHeroInfo> entry in list) {
					if (entry.Value.key.CompareTo("bowman.dark") == 0) {
						HeroDefinition roster = App.getHeroList () [entry.Value.key];
						HeroStats statsroster = roster.calculateStats (entry.Value.level, entry.Value.tier, null, entry.Value.evolve);
						if (statsroster.level < statsroster.maxLevel && !areSkillsMax (entry.Key)) {
							foundDark = true;
						}
					}
					if (entry.Value.key.CompareTo("bowman.blue") == 0) {
						List<string> myDefenders = App.getSaveGame().GetDefenders();
						bool isDefender = (myDefenders != null) && myDefenders.Contains(entry.Key);
						if(!isDefender && entry.Value.locked == 0)
						{
							foundTutorialCrimson = true;
						}
					}
					if (foundDark) {
						if (foundTutorialCrimson) {
							break;
						}
					}
				}
				return foundDark && foundTutorialCrimson;
			} catch(System.Exception e) {
				Debug.Log("Excepción comprobando fuse skill tutorial:" + e.ToString());
				return false;
			}
			
		}

		/// <summary>
		/// True when a bowman.dark with evolve below 1 exists and every crystal requirement in that
		/// hero's evolve table is met; an empty requirement table leaves the crystal check false.
		/// </summary>
		public bool hasEvolveTutorialRequirementes() {
			try {
				SaveGame saveGame = App.getSaveGame ();
				bool foundToTransmute = false;
				bool foundCrystalRequirement = false;
				Dictionary<string, SavedHeroInfo> myHeroes = getSavedHeroesInfo ();
				if (myHeroes == null) {	return false; }
				foreach (KeyValuePair<string, SavedHeroInfo> entryHero in myHeroes) {
					if (entryHero.Value.key.CompareTo ("bowman.dark") == 0) {
						foundToTransmute = entryHero.Value.evolve < 1;
						if (foundToTransmute) {
							break;
						}
					}
				}
				if (foundToTransmute) {
					HeroDefinition roster = App.getHeroList()["bowman.dark"];
					Dictionary<string, int> req = roster.evolve;
					foreach (KeyValuePair<string, int> cr in req) {
						foundCrystalRequirement = saveGame.getCrystal(cr.Key) >= cr.Value;
						if (!foundCrystalRequirement) {
							break;
						}
					}
				}
				return foundToTransmute && foundCrystalRequirement;
			} catch(System.Exception e) {
				Debug.Log("Excepción comprobando fuse skill tutorial:" + e.ToString());
				return false;
			}
			
		}

		public SavedInventory getSavedInventoryInfo()
		{
			return _data.player.inventory;
		}
		
        /// <summary>
        /// Star count of the first missionStars reward item, or 0 when there is none.
        /// </summary>
        public int getRewardsStars(ServerRewards serverRewards)
        {
            RewardItem rri = getRewardsStarsItem(serverRewards);
            if (rri != null) { return rri.quantity; }
            return 0;
        }
			
		public RewardItem getRewardsStarsItem(ServerRewards serverRewards)
		{
			
			if (serverRewards.rewards == null) { return null; }
			
			foreach(RewardItem rri in serverRewards.rewards)
			{
				if (rri.key == "missionStars")
					return rri;
			}
			
			return null;
		}
        #endregion

        #region APPLY REWARDS
        /// <summary>
        /// Sums only positive level gains of heroes already owned; must run before syncHeroes
        /// overwrites the local levels. Example: one hero 10 to 12 and another unchanged gives 2.
        /// </summary>
        public int getHeroLevelsUp(Dictionary<string, SavedHeroInfo> serverHeroes)
		{
            int levelUpCounter = 0;
            if(serverHeroes != null)
            {
                foreach(KeyValuePair<string, SavedHeroInfo> pair in serverHeroes)
                {
                    SavedHeroInfo newData = pair.Value;
                    if (_data.player.heroes.ContainsKey (pair.Key)) {
                        int diff = newData.level - _data.player.heroes [pair.Key].level;
                        levelUpCounter += diff <= 0 ? 0 : diff;
                    }
                }
            }

            return levelUpCounter;
        }

        /// <summary>
        /// Central merge of a server response. The order matters: currency values are read before
        /// syncDB overwrites them so spending can be measured, reward items are handled before
        /// syncHeroes replaces hero runes, and pending offers are cached last for
        /// showPendingOffers.
        /// </summary>
        public bool applyRewards(ServerRewards serverRewards)
		{
            if (!string.IsNullOrEmpty(serverRewards.serverTS)) {
                App.getTime().SyncServerMS(serverRewards.serverTS);
            }
			if(serverRewards.fromQuery != null)
			{
				// fromQuery is cleared after reporting so passing the same response again does not
				// send the transaction twice.
				if (hasTransactions.Contains(serverRewards.fromQuery)) {
					if(serverRewards.fromQuery.CompareTo("equipRune") == 0){
						Analytics.send_EquipRune(serverRewards);
					}else{
					Analytics.send_Transaction(serverRewards);
					}
					serverRewards.fromQuery = null;
				}
			}
			int oldG = getGold (),oldGem = getGems (),oldHon = getHonor (), oldEnergy = getEnergy (), oldArenaTicket = getArenaTickets();
			
			// UnlockLevel returns immediately when no unlock is attached.
			UnlockLevel (serverRewards.unlocked);
            
			if (serverRewards.rewards != null)
			{
                foreach (RewardItem rri in serverRewards.rewards)
				{
					string key = rri.key;

                    switch (key)
					{
                        case "SyncIAP":
						{
                            break;
						}
                        case "IAP":
						{
							{
								//Close IAPPurchase
								App.getNetworkManager().getIAP().CloseTransaction(rri.uid);
							}
                            break;
						}
                        case "clockOffer":// Clock Offer. Override values with playerDB
						{
							// The clock offer is sent as JSON text in sub and replaces any stored
							// offer.
							ClockOfferInfo co = Util.JSON_Deserialize<ClockOfferInfo>(rri.sub);
							App.getSaveGame().setClockOffer(co);
							break;
						}
                        case "temporalOffers":// Temporal Offer. set active offers...
						{
							if (!string.IsNullOrEmpty(rri.sub)) {
								List<string> offers = Util.JSON_Deserialize<List<string>>(rri.sub);
								if (offers != null) {
									App.getSaveGame().setTemporalOffers(offers);
								}
							}
							break;
						}
                        case "beginnerReward":
						{
							break;
						}
                        case "dailyReward":
						{
							// consumed marks the day index in quantity as claimed; consumedBR
							// moves the beginner reward pointer to the next id.
							if (rri.sub == "consumed"){
								App.getSaveGame().setDailyRewardStatus(rri.quantity,(int)DailyRewardStatus.clamed);
							}
							if (rri.sub == "consumedBR"){
								App.getSaveGame().setNextBeginnerReward(rri.quantity+1);
							}
							break;
						}
                        case "missionStars":
						{
							// sub is either "group-chapter-mission" (for example "history-2-5"),
							// "online" or "onlineNPC-name"; event missions are ignored.
							string[] items = rri.sub.Split('-');
							if (items.Length == 3)
							{
								if (items[0] == "event")
								{
									// Event missions are not tracked here
								}else{
									int iChapter;
									int iMission;
									if (int.TryParse(items[1], out iChapter) && int.TryParse(items[2], out iMission)) {
										SavedMissionInfo savedMission = App.getSaveGame().getMission(items[0],iChapter,iMission);
										if (savedMission != null) {
											// Stars only go up: a replay with fewer stars keeps
											// the best score, and the chapter total is recomputed
											// after.
											savedMission.stars = System.Math.Max(savedMission.stars, rri.quantity);
										}
										syncChapterStars(items[0],iChapter);
									}
								}
							}
							if (items.Length == 1) 
							{
								if (items[0] == "online")
								{
									// Arena results always raise the arena quest event, with a
									// "win" parameter when quantity is positive.
									if (rri.quantity > 0) { // Ganó la arena
										List<string> data = new List<string>();
										data.Add("win");
										App.getQuests().OnEvent("specialMission","arena",1,data,true);
									} else {
										App.getQuests().OnEvent("specialMission","arena",1,null,true);
									}
								}
							}
							if (items.Length == 2) 
							{
								if (items[0] == "onlineNPC")
								{
									List<string> data = new List<string>();
									if (rri.quantity > 0) { // Ganó la arena
										data.Add ("win");
										App.getQuests().OnEvent("specialMission","arena",1,data,false);
									}
									data.Clear();
									data.Add(items[1]);
									// The NPC name from the sub is sent as its own arena event
									// after the optional win event.
									App.getQuests().OnEvent ("specialMission", "arena", 1, data,true);
								}
							}
							break;
						}
                        case "rune":
						{
							if (!string.IsNullOrEmpty(rri.sub) && rri.sub.CompareTo("equip") == 0)
							{
								string uid = rri.uid;
								Dictionary<string, SavedRuneInfo> sriList = App.getSaveGame().getRunes();
								// Equipping removes the rune from the inventory dictionary, since
								// equipped runes live in hero records.
								if (rri.quantity == 1) //Le assignaron runas a un dude. ya no estan en inventario
								{ 
									sriList.Remove(uid);
								} else if (rri.quantity == -1) { // Le quitaron a un dude las runas. vuelven al invenario
									SavedRuneInfo sri = null;
									foreach(string heroUID in serverRewards.heroes.Keys)
									{
										SavedHeroInfo heroInfo = App.getSaveGame().getSavedHeroInfo(heroUID);
										if (heroInfo == null) { continue; }
										if (heroInfo.runes != null) {
											for (int x=0; x<heroInfo.runes.Length; x++) {
												if (heroInfo.runes[x] != null && heroInfo.runes[x].uid == uid) {
													sri = heroInfo.runes[x];
													// The slot index the rune was found in is stored in
													// p before the rune goes back into the inventory.
													sri.p = x;
													break;
												}
											}
										}
										if (sri != null) { break; }
									}
									if (sri != null) {
										if (sriList == null) { sriList = new Dictionary<string, SavedRuneInfo>(); }
										sriList[sri.uid] = sri;
									}
								}
							}
							else if (!string.IsNullOrEmpty(rri.sub) && rri.sub.CompareTo("upgrade") == 0)
							{
								if (rri.runeInfo != null) {
									if(_data.player.runes != null) {
										if(_data.player.runes != null) {
											if(_data.player.runes.ContainsKey(rri.uid)) {
												// Upgrades only touch runes already in the
												// inventory.
												updateRuneInfo(rri.uid, rri.runeInfo);
											}
										}
									}
								}
							}
							else if (!string.IsNullOrEmpty(rri.sub) && rri.sub.CompareTo("sell") == 0)
							{
								_data.player.runes.Remove (rri.uid);
								// Sold runes are also removed from the inbox in case the rune was
								// still pending there.
								App.getInbox().RemoveItem(rri.uid);
							}
							else if (!string.IsNullOrEmpty(rri.sub) && rri.sub.CompareTo("equipBroken") == 0)
							{
								_data.player.runes.Remove (rri.uid);
							}
							else if (!string.IsNullOrEmpty(rri.uid)){

								if (rri.runeInfo != null) {
									//Revisar que la runa no esté en el inbox..
									if (serverRewards.syncDB != null && serverRewards.syncDB.inbox != null && serverRewards.syncDB.inbox.ContainsKey(rri.uid)) {
										if (App.verbose) {
											Debug.Log ("La runa que viene como recompensa se encuentra en el Inbox del player");
										}
									} else {
										_data.player.runes [rri.uid] = rri.runeInfo;
									}
								}  else if(rri.quantity == -1){
							         // With no rune data, a quantity of -1 removes the uid from
							         // the inventory.
							         App.getSaveGame().getRunes().Remove(rri.uid);
								}
							}
                            break;
						}
					}
				}
			}
			// Heroes, friends and the tower are merged after the reward items, so item handling
			// sees the local state from before this response.
			syncHeroes (serverRewards.heroes,serverRewards.materials);
			SyncFriends (serverRewards.friends);
			App.getTower ().syncTower (serverRewards.tower);
			if (serverRewards.syncDB != null) {
				// syncDB values replace local currencies outright rather than adding to them.
				_data.player.inventory.gold = serverRewards.syncDB.gold;
				_data.player.inventory.gems = serverRewards.syncDB.gems;
				_data.player.inventory.honor = serverRewards.syncDB.honor;
				_data.player.inventory.towerCoins = serverRewards.syncDB.towerCoins;
				_data.player.inventory.quickKey = serverRewards.syncDB.quickKey;
				_data.player.inventory.energy = serverRewards.syncDB.energy;
				_data.player.inventory.arenaTickets = serverRewards.syncDB.arenaTickets;
				_data.player.slots = serverRewards.syncDB.slots;
				// A maxEnergy of -1 leaves the local cap unchanged.
				if (serverRewards.syncDB.maxEnergy != -1) {
					_data.player.inventory.maxEnergy = serverRewards.syncDB.maxEnergy;
				}
				syncTokens (serverRewards.syncDB.tokens);
				syncArtefacts (serverRewards.syncDB.artefacts);
				syncCubes (serverRewards.syncDB.cubes);
				syncCrystals (serverRewards.syncDB.crystals);
				syncQuests (serverRewards.syncDB.quests);
				syncInbox (serverRewards.syncDB.inbox);
				syncXpBoosters(serverRewards.syncDB.xpBoost);
				syncPurchaseList(serverRewards.syncDB.purchaseList);
			}
			// Runs after the syncDB merge so level-up handling sees the new currencies and
			// inventory.
			consumeRewardPlayerLevel (ref serverRewards);
			App.getQuests ().OnUpdateCollectors ();

			// Negative differences are spending: gold going from 500 to 350 reports consume gold
			// 150; gains report nothing.
			int gold = getGold () - oldG;
			int gems = getGems () - oldGem;
			int hon = getHonor () - oldHon;
			int energy = getEnergy() - oldEnergy;
			int arenaErticket = getArenaTickets () - oldArenaTicket;
			if(gold<0){
				App.getQuests().OnEvent("consume","gold",-gold);
			}
			if(gems<0){
				App.getQuests().OnEvent("consume","gem",-gems);
			}
			if(hon<0){
				App.getQuests().OnEvent("consume","glory",-hon);
			}
			if(energy<0){
				App.getQuests().OnEvent("consume","energy",-energy);
			}
			if(arenaErticket<0){
				App.getQuests().OnEvent("consume","arenaTicket",-arenaErticket);
			}
			


			App.getQuests().SaveProgress();
			if (serverRewards.syncDB != null) {
				if(serverRewards.syncDB.timers != null){
					foreach(KeyValuePair<string, int> pair in serverRewards.syncDB.timers)
					{
						// Timers are merged key by key, so timers absent from the response keep
						// their old values.
						_data.player.timers[pair.Key] = pair.Value;
					}
				}
				if(serverRewards.syncDB.eventsProgress != null){
					_data.player.eventsProgress =serverRewards.syncDB.eventsProgress;
				}
				_data.player.PBL = serverRewards.syncDB.playerPBL;
			}
            // Offers and dialogs are only cached here; showPendingOffers opens them later, one per
            // call, and the fields on the response are cleared.
            if(serverRewards.showOfferJSON != null){
                Debug.Log("OFERTA! Size:"+serverRewards.showOfferJSON.Length);
                cachePendingOfferJSON = serverRewards.showOfferJSON;
                serverRewards.showOfferJSON = null;
            }

			if (serverRewards.showTemporalOffer != null) {
				Debug.Log ("OFERTA TEMPORAL! :" + serverRewards.showTemporalOffer);
				cachePendingTemporalOffer = serverRewards.showTemporalOffer;
				serverRewards.showTemporalOffer = null;
			}

            if (!string.IsNullOrEmpty(serverRewards.showDialog))
            {
                Debug.Log("SERVER - MUESTRA PETICIÓN DE DIÁLOGO:" + serverRewards.showDialog);
                cachePendingDialog = serverRewards.showDialog;
                serverRewards.showDialog = null;
            }

			Analytics.isDirtyCache = true;
            return true;
		}
        #endregion

        /// <summary>
        /// Ignores a request addressed to another player id; a request with an empty player id is
        /// accepted and replaces the stored one.
        /// </summary>
        internal void ProcessClanJoinRequest(ServerRewards sReward)
		{
			if(_data == null || sReward == null || sReward.clanJoinRequest == null) { return; }
			if(sReward != null &&
			   sReward.clanJoinRequest != null &&
			   !string.IsNullOrEmpty(sReward.clanJoinRequest.playerID) &&
			   sReward.clanJoinRequest.playerID.CompareTo(getPlayerID()) != 0) { return; }
			ClanJoinRequest cs = _data.clanJoinRequest;
			ClanJoinRequest cs2 = sReward.clanJoinRequest;
			Debug.Log ("Received new ClanJoinRequest Data:\n"+ JsonUtility.ToJson(cs2));
			_data.clanJoinRequest = cs2;

		}

		void syncPurchaseList(Dictionary<string, int> purchaseList)
		{
			if (purchaseList == null) { return; }
			_data.player.purchaseList = purchaseList;
		}
		/// <summary>
		/// Replaces the level info from syncDB; on a level change it refreshes daily quests,
		/// creates the first hard and hell mode missions once unlocked, reports analytics and quest
		/// events, opens the level-up canvas and returns true.
		/// </summary>
		public bool consumeRewardPlayerLevel (ref ServerRewards serverRewards)
		{
			if (serverRewards.syncDB != null && serverRewards.syncDB.playerLevelInfo != null) {
				int currLevel = _data.player.levelInfo.level;
				_data.player.levelInfo = serverRewards.syncDB.playerLevelInfo;
				int newLevel = _data.player.levelInfo.level;
				
				if (newLevel != currLevel) {
					SetupDailyQuest ();
					if(!isLocked(App.getGameConfigData().unlocks.hardMode)) {
						// The history_1 and history_2 groups hold hard and hell mode;
						// SafeGetMission creates their chapter 0 mission 0 when the mode is
						// unlocked.
						bool isNewUnlock = !wasMissionUnlocked ("history_1",0, 0);
						SavedMissionInfo savedMission = SafeGetMission("history_1",0, 0);
						if (savedMission != null) {
							if (savedMission.stars > 0) {
								isNewUnlock = false;
							}
						}
						Debug.LogFormat("<b>SaveGame</b> Procesando UnlockLevel.\nGroup:{0} / Chapter:{1} / Mission:{2} / isNewUnlock:{3}",
						                "history_1",
						                0,
						                0,
						                isNewUnlock);
					}
					
					if(!isLocked(App.getGameConfigData().unlocks.hellMode)) {
						bool isNewUnlock = !wasMissionUnlocked ("history_2",0, 0);
						SavedMissionInfo savedMission = SafeGetMission("history_2",0, 0);
						if (savedMission != null) {
							if (savedMission.stars > 0) {
								isNewUnlock = false;
							}
						}
						Debug.LogFormat("<b>SaveGame</b> Procesando UnlockLevel.\nGroup:{0} / Chapter:{1} / Mission:{2} / isNewUnlock:{3}",
						                "history_2",
						                0,
						                0,
						                isNewUnlock);
					}
					
					// Only for Analytics
					ServerRewards sr = new ServerRewards ();
					// Builds a reward record only for the analytics call; nothing here is applied
					// to the inventory.
					sr.source = new SourceInfo ("levelUp_" + newLevel, "reward");
					sr.rewards = new List<RewardItem> ();
					GameConfig.PlayerLeveling plevel = App.getGameConfigData ().playerLeveling;
					sr.rewards.Add (new RewardItem (string.Empty, "currency", "energyCap", 1));
					sr.rewards.Add (new RewardItem (string.Empty, "currency", "gems", plevel.gems));
					sr.rewards.Add (new RewardItem (string.Empty, "currency", "gold", plevel.gold));
					Analytics.send_Transaction (sr);
					
					Debug.LogFormat ("<b>SaveGame - Player Level Up!</b>\n{0} >> {1}", currLevel, newLevel);
					App.getQuests ().OnEvent ("levelup", "player", newLevel, null, true);
					App.getQuests ().SaveProgress ();

					LevelUpCanvas.Open (newLevel);
					return true;
				} 
				// Only reached when the level did not change; the level info is then cleared from
				// the response.
				serverRewards.syncDB.playerLevelInfo = null;
			}
			return false;
		}

		/// <summary>
		/// A position is locked only when its stored value is exactly 1.
		/// </summary>
		public bool isTrainLocked(int pos)
		{
			return (Util.TryGetValue (_data.player.trainLocked, pos) == 1);
		}

		public void unlockTreadmill(int pos)
		{
			if (_data.player.trainLocked != null) { _data.player.trainLocked [pos] = 0; }
		}

		public int getGold()
		{
			return _data.player.inventory.gold;
		}
		
		public int getGems()
		{
			return _data.player.inventory.gems;
		}
		
		public int getHonor()
		{
			return _data.player.inventory.honor;
		}
		
		public int getTowerCoins()
		{
			return _data.player.inventory.towerCoins;
		}
		
		public int getArenaTickets()
		{
			return _data.player.inventory.arenaTickets;
		}
		
		public int getEnergy()
		{
			return _data.player.inventory.energy;
		}
		
		public int getMaxEnergy()
		{
			return _data.player.inventory.maxEnergy;
		}

		public int getMaxArenaTickets()
		{
			return _data.player.inventory.maxArenaTickets;
		}

		public int getQuickKeys()
		{
			return _data.player.inventory.quickKey;
		}

		/// <summary>
		/// Sums every crystal type; getCubesCount and getTokensCount below total their dictionaries
		/// the same way.
		/// </summary>
		public int getCrystalsCount()
		{
			int ret=0;
			foreach(KeyValuePair<string, int> pair in _data.player.inventory.crystals)
			{
				ret+=pair.Value;
			}
			return ret;
		}

		public int getCubesCount()
		{
			int ret=0;
			foreach(KeyValuePair<string, int> pair in _data.player.inventory.cubes)
			{
				ret+=pair.Value;
			}
			return ret;
		}

		public int getTokensCount()
		{
			int ret=0;
			foreach(KeyValuePair<string, int> pair in _data.player.inventory.tokens)
			{
				ret+=pair.Value;
			}
			return ret;
		}

		public Dictionary<string, int> getArtefacts()
		{
			// Returns a fresh empty dictionary when data is missing, so additions made to it by
			// callers are not stored.
			if (_data == null || _data.player == null || _data.player.inventory == null || _data.player.inventory.artefacts == null) { return new Dictionary<string, int>(); }
			return _data.player.inventory.artefacts;
		}

		/// <summary>
		/// -1 means the artefact is not owned; getEnergyReload relies on this to skip the bonus.
		/// </summary>
		public int getArtefactLevel(string name)
		{
			if (_data == null || _data.player == null || _data.player.inventory == null || _data.player.inventory.artefacts == null) { return -1; }
			int lev;
			if (!_data.player.inventory.artefacts.TryGetValue(name, out lev)){return -1;}
			return lev;
		}
		
		public int getHeroesCount()
		{
			return _data.player.heroes.Count;
		}

		public bool freeCube(string cubeClass)
		{
			// TryGetValue writes 0 on a miss, so a missing cube timer is compared as 0 rather than
			// the initial -1; other cube classes return false.
			int nextFreeCubeTime = -1;
			switch(cubeClass)
			{
			case "XBasic":
				_data.player.timers.TryGetValue("freeCube", out nextFreeCubeTime);
				break;
			case "XPremium":
				_data.player.timers.TryGetValue("freeSuperCube", out nextFreeCubeTime);
				break;
			default:
				return false;
			}
			return (App.getTime().SecondsTo(nextFreeCubeTime) < 1);
		}

		public int getCubes(string cubeClass)
		{
			int cubes = 0;
			// A missing cube type logs a warning and returns 0.
			if(!_data.player.inventory.cubes.TryGetValue(cubeClass, out cubes)) { Debug.LogWarningFormat("<b>SavedGame-getCubes:</b>\nNo se ha encontrado el cubo de tipo {0} en el diccionario",cubeClass); }
			return cubes;
		}

		/// <summary>
		/// Only cube types already in the inventory are updated; unknown types from the server are
		/// skipped.
		/// </summary>
		public void syncCubes(Dictionary<string, int> serverCubes)
		{
			if (serverCubes != null) {
				foreach(KeyValuePair<string, int> pair in serverCubes)
				{
					int currentCubesValue;
					if(_data.player.inventory.cubes.TryGetValue(pair.Key, out currentCubesValue))
					{
						_data.player.inventory.cubes[pair.Key] = pair.Value;
					}
				}
			}
		}

		public int getSpecialTokens(){
			int r=0;
			_data.player.inventory.tokens.TryGetValue("special",out r);
			return r;
		}

		public int getCrystal(string crystalClass)
		{
			int crystal = 0;
			_data.player.inventory.crystals.TryGetValue(crystalClass, out crystal);
			return crystal;
		}

		/// <summary>
		/// The indexer adds new crystal types as well as updating existing ones.
		/// </summary>
		public void syncCrystals(Dictionary<string, int> serverCrystals)
		{
			if (serverCrystals != null) {
				foreach(KeyValuePair<string, int> pair in serverCrystals)
				{
					_data.player.inventory.crystals[pair.Key] = pair.Value;
				}
			}
		}

		/// <summary>
		/// Returns a new dictionary holding only token types with a positive count.
		/// </summary>
		public Dictionary<string, int> getTokenList()
		{
			Dictionary<string, int> tokens = new Dictionary<string, int>();
			foreach(KeyValuePair<string, int> item in _data.player.inventory.tokens)
			{
				if (item.Value > 0) {
					tokens.Add(item.Key, item.Value);
				}
			}
			return tokens;
		}

		public int getTokens(string heroKey)
		{
			// Token keys use underscores: hero "thor.blue" reads token "thor_blue".
			string key = heroKey.Replace('.','_');
			int num = 0;
			_data.player.inventory.tokens.TryGetValue(key, out num);
			return num;
		}
		
		public void syncTokens(Dictionary<string, int> serverTokens)
		{
			// Existing token types are overwritten and new ones added; syncArtefacts below follows
			// the same rule.
			if (serverTokens != null) {
				foreach(KeyValuePair<string, int> pair in serverTokens)
				{
					int res = 0;
					if (_data.player.inventory.tokens.TryGetValue (pair.Key, out res)) {
						_data.player.inventory.tokens [pair.Key] = pair.Value;
					} else {
						_data.player.inventory.tokens.Add(pair.Key, pair.Value);
					}
				}
			}
		}

		public void syncArtefacts(Dictionary<string, int> serverArtefacts)
		{
			if (serverArtefacts != null) {
				foreach(KeyValuePair<string, int> pair in serverArtefacts)
				{
					int res = 0;
					if (_data.player.inventory.artefacts.TryGetValue (pair.Key, out res)) {
						_data.player.inventory.artefacts [pair.Key] = pair.Value;
					} else {
						_data.player.inventory.artefacts.Add(pair.Key, pair.Value);
					}
				}
			}
		}

		/// <summary>
		/// Updates owned heroes, adds new ones and records them in the new-hero UID memory, keeps
		/// the collection complete, removes consumed materials and prunes new-hero uids no longer
		/// owned; the UID memory is saved only if something changed.
		/// </summary>
		public void syncHeroes(Dictionary<string, SavedHeroInfo> serverHeroes, List<string> materials)
		{
			bool hasSomeConflict = false;
			if (serverHeroes != null) 
			{
				string newKey = string.Empty;
				foreach(KeyValuePair<string, SavedHeroInfo> pair in serverHeroes)
				{
					SavedHeroInfo newData = pair.Value;
					if(_data.player.heroes.ContainsKey(pair.Key))
					{
						updateHeroInfo(pair.Key, newData);
					}else{

							Debug.Log (" + HERO UID:" + pair.Key);
							hasSomeConflict = true;
							getNewHeroesUIDS().AddHero(pair.Key);
							_data.player.heroes.Add(pair.Key, newData);

					}
					
					// Collection
					newKey = string.Concat(newData.key, ".", newData.evolve);
					// Same format as CheckCollection: "thor.blue" at evolve 2 becomes
					// "thor_blue_2".
					newKey = newKey.Replace('.', '_');
					if((!_data.player.collection.Contains(newKey)))
					{
						_data.player.collection.Add(newKey);
					}
				}
			}
			
			// Materials are removed by uid, and the new-hero memory is then cleaned so the heroes
			// badge does not count consumed heroes.
			if(materials != null && materials.Count > 0) // Consumed materials not relayed to NewQueryUID.
			{
				foreach(string uid in materials)
				{
					if(_data.player.heroes.ContainsKey(uid)){
						_data.player.heroes.Remove(uid);
					}
				}
				List<string> query = getNewHeroesUIDS().uids();
				List<string> toClean = new List<string>();
				if (query != null && query.Count > 0) {
					foreach(string uid in query) {
						Debug.Log ("Check "+uid);
						if (!_data.player.heroes.ContainsKey(uid)) { 
							Debug.Log(" - HERO UID:"+uid);
							hasSomeConflict = true;
							toClean.Add(uid);
						} 
					}
					if (toClean != null && toClean.Count > 0) {
						foreach(string toCleanUID in toClean) {
							getNewHeroesUIDS().RemoveHero(toCleanUID);
						}
					}
				}
			}
			if (hasSomeConflict) {
				getNewHeroesUIDS().Save();
			}
		}

		/// <summary>
		/// The uid must already be owned. Fires tier-up and level-up quest events only on increases
		/// before copying every server field; skills and runes arrays are cloned.
		/// </summary>
		public void updateHeroInfo(string uid, SavedHeroInfo serverHeroInfo)
		{
			SavedHeroInfo info = _data.player.heroes[uid];
			if(info.tier < serverHeroInfo.tier)
			{
				App.getQuests().OnEvent("tierup",null);
				App.getQuests().SaveProgress();
			}
			info.tier = serverHeroInfo.tier;
			if(info.level < serverHeroInfo.level)
			{
				// The normal hero level-up event is skipped while a tutorial is active, but the
				// max-level event below still fires.
				if (!App.getTutorialManager().isActive()) {
					App.getQuests ().OnEvent ("levelup", "hero", 1, null, true);
					App.getQuests ().SaveProgress ();
				}
				HeroDefinition heroInfo = App.getHeroList()[serverHeroInfo.key];
				HeroStats customStat =heroInfo.calculateStats(serverHeroInfo.level, serverHeroInfo.tier, null, serverHeroInfo.evolve);
				if (customStat.level == customStat.maxLevel) { 
					List<String> param = new List<string>();
					param.Add ("max");
					App.getQuests().OnEvent("levelup","hero",1,param, true);
					App.getQuests().SaveProgress();
				}
			}
			info.level = serverHeroInfo.level;
			info.xp = serverHeroInfo.xp;
			info.evolve = serverHeroInfo.evolve;
			info.locked = serverHeroInfo.locked;
			info.training = serverHeroInfo.training;
			if (serverHeroInfo.skills != null) { info.skills = (int[])serverHeroInfo.skills.Clone(); }
			if (serverHeroInfo.runes != null) { info.runes = (SavedRuneInfo[])serverHeroInfo.runes.Clone(); }
			Debug.LogFormat("<b><color=green>SaveGame - Update Hero Info {0} #{1}</color></b>\nLevel {2} Tier {3} WiseUp {4}",info.key, uid, info.level, info.tier, info.evolve);
		}

		/// <summary>
		/// A quest counts as claimed when its value in the daily or the other-quest table is above
		/// 0.
		/// </summary>
		public bool isQuestClaimed(string quid)
		{
			if (_data.player.quests == null) { return false; }
			int r;
			if (_data.player.quests.daily.TryGetValue(quid, out r))
			{
				if (r > 0) { return true; }
			}
			
			if (_data.player.quests.others.TryGetValue(quid, out r))
			{
				if (r > 0) { return true; }
			}
			return false;
		}

		public void syncQuests(SavedQuestsInfo quests)
		{
			// DIARIAS
			if (quests == null) { 
				return; }
			// The next daily reset time is replaced; quest entries are merged key by key, so
			// entries the server omits keep their local values.
			_data.player.quests.dailyTS = quests.dailyTS; // TimeStamp siguiente cambio de reto diario
			foreach(KeyValuePair<string, int> pair in quests.daily){
				if(_data.player.quests.daily.ContainsKey(pair.Key)){
					_data.player.quests.daily[pair.Key] = pair.Value;
				}else{
					_data.player.quests.daily.Add(pair.Key, pair.Value);
				}
			}

			foreach(KeyValuePair<string, int> pair in quests.others){
				if(_data.player.quests.others.ContainsKey(pair.Key)){
					_data.player.quests.others[pair.Key] = pair.Value;
				}else{
					_data.player.quests.others.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Base reload interval from the game config minus the bonus at the owned generador level.
		/// Example: an interval of 300 with a bonus of 30 gives 270.
		/// </summary>
		public int getEnergyReload()
		{
			int energyReload = (int)App.getGameConfig().getData().energy.reloadInterval;
			int lvArt = getArtefactLevel("generador");
			if (lvArt >= 0)
			{
				GameConfig.ArtefactInfo artDef = App.getGameConfigData().getArtefact("generador");
				GameConfig.ArtefactInfo.LevelStatus lvDef = artDef.getInfo(lvArt);
				if (lvDef != null) { energyReload -= lvDef.iBonus; }
			}

			return energyReload;
		}

		/// <summary>
		/// Returns null when the group is absent and otherwise the chapter at chapterID from
		/// Util.TryGetValue; unlike SafeGetChapter it never creates entries.
		/// </summary>
		public SavedChapterInfo getChapterInfo(string chapterGroup, int chapterID)
		{
			List<SavedChapterInfo> savedChapters;
			_data.player.campaign.TryGetValue(chapterGroup,out savedChapters);
			if(savedChapters == null) { 
				return null; 
			}
			SavedChapterInfo savedChapter;
			savedChapter = Util.TryGetValue(savedChapters, chapterID);
			if(savedChapters == null) {
				Debug.LogErrorFormat("Unable to Get Missions.\nKey:{0} ID:{1}",chapterGroup,chapterID);
				return null;
			}
			return savedChapter;
		}

		public SavedMissionInfo getMission(string levelKey)
		{
			// Parses keys like the group-chapter-mission form used in missionStars; an invalid key
			// returns null.
			Util.MissionKeyParser mk = new Util.MissionKeyParser(levelKey);
			if (mk.isValid) {
				return getMission (mk.chapterGroup, mk.chapterID, mk.missionID);
			}
			return null;
		}

		public SavedMissionInfo getMission(string chapterGroup, int chapterID, int missionID)
		{
			SavedChapterInfo chapterInfo = getChapterInfo(chapterGroup,chapterID);
			if(chapterInfo == null) { 
				return null; 
			}
			SavedMissionInfo missionInfo = Util.TryGetValue(chapterInfo.missions, missionID);
			return missionInfo;
		}
		
		public int getMissionStars(string chapterGroup, int chapterID, int missionID)
		{
			SavedMissionInfo mission = getMission (chapterGroup, chapterID, missionID);
			if (mission == null) { return 0; }
			return mission.stars;
		}

		/// <summary>
		/// Sets a history, history_1 or history_2 chapter's stars to the lowest mission star count
		/// and sends a 3Stars quest event the first time it reaches 3. Example: missions with 3, 2
		/// and 3 stars give 2; a chapter with no missions gets -1.
		/// </summary>
		private void syncChapterStars(string chapterGroup, int chapterID){
			if(chapterGroup.CompareTo("history") == 0 || chapterGroup.CompareTo("history_1") == 0 || chapterGroup.CompareTo("history_2") == 0)
			{
				SavedChapterInfo chapter = App.getSaveGame().getChapterInfo(chapterGroup,chapterID);
				int minStars = -1;
				if(chapter == null){
					return;
				}
				int oldStars = chapter.stars;
				if(chapter.missions == null) { return; }

				foreach(SavedMissionInfo mission in chapter.missions){
					if(minStars == -1) { minStars = mission.stars; }
					else { minStars = System.Math.Min(mission.stars, minStars);}
				}
				chapter.stars = minStars;
				if(oldStars < 3 && minStars == 3){
					List<string> param = new List<string>();
					param.Add ("3Stars");
					App.getQuests().OnEvent("mission",string.Concat(chapterGroup,"-",chapterID), 1, param, false);
				}
			}
		}

		#region DAILY REWARDS
		public string getMonthDailyRewards(){
			// Looks up the translation key "month" followed by the stored month value.
			return App.T("month"+_data.player.dailyRewards.month);
		}

		public int getDailyRewardStatus(int day0){
			return Util.TryGetValue(_data.player.dailyRewards.status, day0);
		}

		public int getDailyRewardLoginCount(){
			return _data.player.dailyRewards.loginCount;
		}

		public void setDailyRewardStatus(int day0, int status){
			// Out-of-range statuses (outside 0 to 2) or day indices are ignored silently.
			if (status < 0 || status > 2){return;}
			if (day0 < 0 || day0 >= _data.player.dailyRewards.status.Length){return;}
			_data.player.dailyRewards.status[day0] = status;
		}

		public void setNextBeginnerReward(int id){
			DailyRewardConfig.Property def = App.getDailyReward().get();
			// Does nothing unless the daily reward config has beginner rewards and the save has
			// daily reward data.
			if (def == null || def.beginnerRewards == null || _data == null || _data.player == null || _data.player.dailyRewards == null) { return; }
			_data.player.dailyRewards.beginnerRewardID = id;
		}

		public int getNextBeginnerRewardID(){
			DailyRewardConfig.Property def = App.getDailyReward().get();
			if (def == null || def.beginnerRewards == null || _data == null || _data.player == null || _data.player.dailyRewards == null) { return -1; }
			int id = _data.player.dailyRewards.beginnerRewardID;
			return id;
		}

		/// <summary>
		/// Returns null when the config or save data is missing, and otherwise whatever
		/// Util.TryGetValue gives for the stored id.
		/// </summary>
		public RewardItem getNextBeginnerReward(){
			DailyRewardConfig.Property def = App.getDailyReward().get();
			int id = getNextBeginnerRewardID();
			if (id < 0) { return null; }
			RewardItem r = Util.TryGetValue(def.beginnerRewards, id);
			return r;
		}
		#endregion

		public int getQuestTS()
		{
			return _data.player.quests.dailyTS;
		}

		public void syncInbox(Dictionary<string, InboxItem> inbox)
		{
			if(inbox == null){ return; }
			foreach(InboxItem item in inbox.Values)
			{
				// Every item is added to the inbox; a chapter reward for "history-2" also queues
				// the evolve menu tutorial step.
				App.getInbox().AddItem(item);
				if (item.chapterReward) {
					if(item.message.CompareTo("history-2") == 0){
						App.getTutorialManager().SetStatus(TutorialManager.MainSteps.EvolveMenu, false, true,true);
					}
				}
			}
		}

		/// <summary>
		/// Known friends get only their next-use time when the server sends a non-zero one, and
		/// otherwise their name, levels and hero; unknown friends are added whole.
		/// </summary>
		public void SyncFriends(Dictionary<string,Friend> friends)
		{
			if (friends == null) { return; }
			if (getFriends () == null) { _data.player.friends = new Dictionary<string, Friend>(); }
			Friend localFriend;
			foreach(KeyValuePair<string, Friend> pair in friends)
			{
				if (getFriends ().TryGetValue (pair.Key, out localFriend)) {
					if (pair.Value.nextUseTS != 0) {
						localFriend.nextUseTS = pair.Value.nextUseTS;
					} else {
						localFriend.name = pair.Value.name;
						localFriend.level = pair.Value.level;
						localFriend.unlockLvl = pair.Value.unlockLvl;
						localFriend.hero = pair.Value.hero;
					}
				}else{
					_data.player.friends.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// True when any training hero's current XP plus the training XP accumulated so far reaches
		/// its next-level XP.
		/// </summary>
		public bool trainingComplete(){
			bool ret = false;
			foreach(SavedHeroInfo savedInfo in _data.player.heroes.Values)
			{
				if (savedInfo.training > 0){
					int calcXP = App.getGameConfigData().getXPTraining(savedInfo.training, savedInfo.tier,savedInfo.level,savedInfo.xp);
					int nextXP = App.getGameConfigData().leveling.getInfo(savedInfo.tier, savedInfo.level,savedInfo.xp).nextXP;
					ret = ((savedInfo.xp+calcXP) >= nextXP);
					if (ret) {
						break;
					}
				}
			}
			return ret;
		}

		// In secs
		public float secondsToTrainingComplete(){
			float secs = -1;
			foreach(SavedHeroInfo savedInfo in _data.player.heroes.Values)
			{
				if (savedInfo.training > 0){
					float calcXP = App.getGameConfigData().getXPTrainingFloat(savedInfo.training, savedInfo.tier,savedInfo.level,savedInfo.xp);
					float nextXP = App.getGameConfigData().leveling.getInfo(savedInfo.tier, savedInfo.level,savedInfo.xp).nextXP - (savedInfo.xp+calcXP);
					float nextSecs = getTrainingHeroDelay(nextXP);
					secs = (secs != -1) ? Mathf.Min(secs, nextSecs) : nextSecs;
				}
			}
			return secs;
		}
    
	// In secs
	public float getTrainingHeroDelay(float xpNeeded){
		float numSecs = 0.0f;
		float gymTrainingXPHour = App.getGameConfigData().gameData.trainingXPHour;
		float gymTrainingXPHourCurr = gymTrainingXPHour;
		XPBoostInfo gymBoost = TryGetXPBoostInfo("gym");
		if (gymBoost != null)
		{
			if (gymBoost.tsInterval != null && gymBoost.xpAmount > 0)
			{
				int now = Mathf.FloorToInt((App.getTime().Now() / 1000));
				int endtime = Util.TryGetValue(gymBoost.tsInterval, 1);
				
				if (endtime > now)
				{
					float hoursLeft = (endtime - now) / 3600.0f;
					gymTrainingXPHourCurr *= (1+(gymBoost.xpAmount/100.0f)); // + xp %
					numSecs = hoursLeft * gymTrainingXPHourCurr; // secsLeftToTrain with boost
				}
			}
		}
		
		if (xpNeeded <= numSecs)
		{
			return  3600.0f * (xpNeeded/gymTrainingXPHourCurr); // total remaining time with boost
		}
		else
		{
			xpNeeded -= numSecs;
			return 3600.0f * (xpNeeded/gymTrainingXPHour) + 3600.0f * (numSecs / gymTrainingXPHourCurr); // total remaining time combining boost and non boost
		}
	}

		public List<int> getProgressEvent(string eventName)
		{
			// Null when the event has no progress entry.
			List<int> done;
			_data.player.eventsProgress.TryGetValue(eventName,out done);
			return done;
		}

		public long getEventLeftToStart(string eventName, ref string str, bool shortStringToDay=true){
			// str is reset to "00:00" only when the caller passes a non-null string; SecondsTo
			// then fills it. Unknown events or events without a start time return 0.
			if (str != null) {
				str = "00:00";
			}
			EventList.Item ev = App.getEvents().GetByName(eventName);
			if (ev == null) {
				return 0;
			}
			if (ev.definition == null) {
				return 0;
			}
			long startTime=0;
			if(ev.definition.TryGetStartTime(out startTime)){
				long interval = App.getTime().SecondsTo(startTime, ref str, shortStringToDay);
				return interval;
			}
			return 0;
		}

		/// <summary>
		/// First day index whose progress value is 1, or -1 when none is; missing events and events
		/// of a type other than 0 return 0.
		/// </summary>
		public int getEventNextOpenDay(string eventName){
			int nextOpenDay = -1;
			EventList.Item ev = App.getEvents().GetByName(eventName);
			if (ev == null){
				return 0;
			}
			if (ev.definition == null){
				return 0;
			}
			List<int> done = App.getSaveGame().getProgressEvent(eventName);
			if ((int)ev.definition.type != 0){
				return 0; // 0 == kEventWindow original
			}
			for (int i=0;i<ev.definition.len;++i){
				if (Util.TryGetValue(done, i) == 1){
					nextOpenDay = i;
					break;
				}
			}
			return nextOpenDay;
		}

		/// <summary>
		/// Mirror of getEventNextOpenDay that looks for the first day whose progress value is 0.
		/// </summary>
		public int getEventFirstCloseDay(string eventName)
		{
			int firstCloseDay = -1;
			EventList.Item ev = App.getEvents().GetByName(eventName);
			List<int> done = App.getSaveGame().getProgressEvent(eventName);
			if (ev == null){
				return 0;
			}
			if (ev.definition == null){
				return 0;
			}
			if ((int)ev.definition.type != 0){
				return 0; // 0 == kEventWindow original
			}
			for (int i=0;i<ev.definition.len;++i){
				if (Util.TryGetValue(done, i) == 0){
					firstCloseDay = i;
					break;
				}
			}
			return firstCloseDay;
		}

		/// <summary>
		/// Counts history missions with at least one star; the two methods below do the same for
		/// history_1 and history_2. Exceptions are swallowed and the count so far is returned.
		/// </summary>
		public int getProgressLevels()
		{
			int powerScore = 0;
			try{
				List<SavedChapterInfo> history;
				if(_data.player.campaign.TryGetValue("history", out history)){
					foreach(SavedChapterInfo chapter in history)
					{
						if(chapter.missions != null){
							for(int im = 0; im < chapter.missions.Count; ++im){
								if(chapter.missions[im] != null && chapter.missions[im].stars > 0){
									++powerScore;
								}
							}
						}
					}
				}
			}catch(System.Exception e){
			}
			return powerScore;
		}

		public int getProgressHardLevels()
		{
			int powerScore = 0;
			try{
				List<SavedChapterInfo> history;
				if(_data.player.campaign.TryGetValue("history_1", out history)){
					if (history == null) { return powerScore; }
					foreach(SavedChapterInfo chapter in history)
					{
						if(chapter != null && chapter.missions != null){
							for(int im = 0; im < chapter.missions.Count; ++im){
								if(chapter.missions[im] != null && chapter.missions[im].stars > 0){
									++powerScore;
								}
							}
						}
					}
				}
			}catch(System.Exception e){
			}
			return powerScore;
		}

		public int getProgressHellLevels()
		{
			int powerScore = 0;
			try{
				List<SavedChapterInfo> history;
				if(_data.player.campaign.TryGetValue("history_2", out history)){
					if (history == null) { return powerScore; }
					foreach(SavedChapterInfo chapter in history)
					{
						if(chapter != null && chapter.missions != null){
							for(int im = 0; im < chapter.missions.Count; ++im){
								if(chapter.missions[im] != null && chapter.missions[im].stars > 0){
									++powerScore;
								}
							}
						}
					}
				}
			}catch(System.Exception e){
			}
			return powerScore;
		}

		public int getProgressMaxHeroPower()
		{
			int powerScore = 0;
			try{
				foreach(SavedHeroInfo info in _data.player.heroes.Values)
				{
					// Tier weighs a hundred times a level: tier 3 at level 45 scores 345, the
					// highest score across heroes is returned.
					int individualPower = info.tier*100+info.level;
					powerScore = System.Math.Max(powerScore, individualPower);
				}
			}catch(System.Exception e){
			}
			return powerScore;
		}

		public int getUnlockedHeroes()
		{
			// The number of collection entries, so each evolve step of a hero counts separately.
			try{
				if (_data.player.collection != null) {
					return _data.player.collection.Count;
				}
			}catch(System.Exception e){
			}
			return 0;
		}

		public int getDailyMissionsAvailable()
		{
			try{
			// Total daily quests minus daily entries whose value is not -1; exceptions give 0.
			int totalDailyMissions = App.getQuests().GetDailyList().Count;
				int closedDailyMissions = 0;

				//devolver la cantidad de quests cerradas--> Revisar que estén cerradas y sean daily
				foreach(int closedQuest in _data.player.quests.daily.Values)
				{
					if(closedQuest != -1){
						++closedDailyMissions;
					}
				}

				int dailyQuests = totalDailyMissions - closedDailyMissions;
				return dailyQuests;
			}catch(System.Exception e){
			}
			return 0;
		}
		#region IS LOCKED
		/// <summary>
		/// Requirements are separated by ";" and each is "kind_value"; any failing part locks.
		/// Example: "level_10;chapter_3" is locked below level 10 or while history chapter 3 is
		/// missing. Unknown kinds are ignored, a bad number unlocks, and an exception (for example
		/// null input) locks.
		/// </summary>
		public bool isLocked(string lockInfo)
		{
			try{
				string[] items = lockInfo.Split(';'); 
				foreach(string item in items)
				{
					string[] prop = item.Split('_');
					string key = prop[0];
					int l;
					switch(key)
					{
					case "level": {
							if(!int.TryParse(prop[1], out l)) { return false; }
							if(getPlayerLevel() < l) { return true; }
						}break;
					case "chapter":{
							int c;
							if(!int.TryParse(prop[1], out c)) { return false; }
							SavedChapterInfo chapter = getChapterInfo("history", c);
							if(chapter == null) { return true; }
						}break;
					case "q0": case "q1": case "q2": {
							// Quest requirements pass once the quest is completed or claimed.
							if (!App.getQuests().isCompleted(item) && !App.getQuests().isClaimed(item)){
								return true;
							}
						}break;
					}
				}
			}catch(System.Exception e){
				Debug.LogWarningFormat("SaveGame - IS LOCKED EXCEPTION {0}!\n{1}",lockInfo, e.ToString());
				return true;
			}
			
			return false;
		}
        #endregion

        /// <summary>
        /// False whenever the name, data or offer list is missing.
        /// </summary>
        public bool isTemporalOfferActive(string name){
			if (name == null || _data == null || _data.temporalOffers == null) { return false; }
			return _data.temporalOffers.Contains(name);
		}

		public void setTemporalOffers(List<string> offers){
			if (_data == null) { return; }
			_data.temporalOffers = offers;
		}

        public void setClockOffer(ClockOfferInfo offer)
        {
            if (_data == null) { return; }
            _data.clockOffer = offer;
        }

        /// <summary>
        /// Does nothing during an active tutorial; otherwise shows one pending item per call, in
        /// the order bundle offer, temporal offer, server dialog, and clears the cache it used.
        /// </summary>
        internal void showPendingOffers()
        {
            if (App.getTutorialManager() != null && App.getTutorialManager().isActive()) { return; }
			
            if (!string.IsNullOrEmpty(cachePendingOfferJSON))
            {
                EventCanvas.Open( new string[] {"offer",cachePendingOfferJSON} ); 
                cachePendingOfferJSON = null;
			}else if (!string.IsNullOrEmpty(cachePendingTemporalOffer)){
				EventCanvas.Open( new string[] {"temporalOffer",cachePendingTemporalOffer} );

                cachePendingTemporalOffer = null;
            }else if(!string.IsNullOrEmpty(cachePendingDialog)){
                // The dialog string is a prefab name followed by parameters:
                // "Name,param=a,param=b" splits into Name, a and b.
                string[] split = cachePendingDialog.Split(new string[] {",param="}, System.StringSplitOptions.RemoveEmptyEntries);
                cachePendingDialog = null;
                if (split.Length > 0)
                {

                    // A rate-us dialog is skipped when the stored preference says it was already
                    // shown.
                    if (split[0] == "CanvasRateUs" && PlayerPrefs.HasKey(Constants.PLAYER_PREFS_RATEUS) && PlayerPrefs.GetInt(Constants.PLAYER_PREFS_RATEUS) == 1)
                    {
                        UnityEngine.Debug.Log("SKIP RATEUS DIALOG....(ALREADY SHOWN)");
                        return;
                    }
                    
                    GameObject dialog = Resources.Load("UI/Windows/Server/" + split[0]) as GameObject;
                    if (dialog != null)
                    {
						ServerDialog dd = dialog.GetComponent<ServerDialog>();
						if (dd != null) {
							// Parameters are set on the loaded prefab before Instantiate, so the
							// created copy starts with them.
							dd.setParamList(split);
						}

                        GameObject inst= (GameObject)GameObject.Instantiate(dialog);

                        if (inst != null) { inst.gameObject.SetActive(true); }
                    }
                    
                }
            }
		}

		public bool isTowerOpen()
		{
			// Open once the padded tower timer has been reached.
			return (App.getTime().SecondsTo(getTimer("tower", false)) <= 0);
		}
		
		public bool towerJustOpened()
		{
			// Reads the raw timer, so a stored value of exactly -1 never counts as just opened.
			return ((getTimer ("tower", true) != -1) && isTowerOpen ());
		}

		public bool isTowerLocked()
		{
			return App.getSaveGame().isLocked(App.getGameConfigData().unlocks.tower);
		}

		public bool isFlyingIslandLocked(){
			// Locked until the guided tutorial is done and flyingIsland chapter 0 exists, and
			// outside its window: before startTS or once endTS is no longer in the future.
			if (!App.getSaveGame().getTutorialStatus().IsGuidedTutorialCompleted()) {
				return true;
			}
			SavedChapterInfo chapterInfo = getChapterInfo("flyingIsland", 0);
			if (chapterInfo == null) {return true;}// Not unlocked yet
			return ((App.getTime().SecondsTo(chapterInfo.startTS) > 0) || !(App.getTime().SecondsTo(chapterInfo.endTS) > 0));
		}
		
		public int getFlyingTimer(){ // In seconds
			// Default result is five days from now in seconds, via
			// Facebook.Unity.Utilities.TotalSeconds; it is used before unlock and after the island
			// window ends. While open it returns endTS, before opening startTS.
			int res;System.DateTime dt=System.DateTime.Now;
			res=(int)Facebook.Unity.Utilities.TotalSeconds(dt.AddDays(5));
			if (!App.getSaveGame().getTutorialStatus().IsGuidedTutorialCompleted()) {
				return res;
			}
			SavedChapterInfo chapterInfo = getChapterInfo("flyingIsland", 0);
			if (chapterInfo == null) {return res;}// Not unlocked yet
			int startTime = (int)App.getTime().SecondsTo(chapterInfo.startTS);
			if(startTime <= 0)
			{
				int endTime = (int)App.getTime().SecondsTo(chapterInfo.endTS);
				if(endTime <= 0)
				{
					return res;
				}
				return chapterInfo.endTS;
			}
			// Not started > next start
			return chapterInfo.startTS;
		}

		public void syncXpBoosters(Dictionary<string, XPBoostInfo> xpBoosters)
		{
			if (xpBoosters == null) { return; }
			// Boosters are merged by type; types absent from the server keep their local entry.
			if (_data.player.xpBoost == null) { _data.player.xpBoost = new Dictionary<string, XPBoostInfo>(); }
			foreach (KeyValuePair<string, XPBoostInfo> entry in xpBoosters) {
				_data.player.xpBoost[entry.Key] = entry.Value;
			}
		}
		
		public XPBoostInfo TryGetXPBoostInfo(string type) {
			if (_data == null) {
				return null;
			}
			if (_data.player == null) {
				return null;
			}
			if (_data.player.xpBoost == null) { 
				return null; 
			}
			XPBoostInfo xpBoostInfo = null;
			_data.player.xpBoost.TryGetValue(type, out xpBoostInfo);
			return xpBoostInfo;
		}
		
		public bool isXPBoosterActive(string type) {
			XPBoostInfo xpBoostInfo = TryGetXPBoostInfo(type);
			if (xpBoostInfo == null) { return false; }
			if (xpBoostInfo.tsInterval == null) { return false; }
			// Active while the second value of tsInterval, the end time, is later than the current
			// time divided by 1000 and floored.
			if (Util.TryGetValue(xpBoostInfo.tsInterval, 1) > Mathf.FloorToInt((App.getTime().Now() / 1000))) { return true; }
			return false;
		}

		public List<SpecialTokens> getAllSpecialTokens()
		{
			return _data.player.specialTokens;
		}

		public SpecialTokens getCurrentSpecialTokens()
		{
			if (_data.player.specialTokens == null) { return null; }
			// Returns the first special token period whose start and end bounds both include the
			// current time, or null.
			int now = Mathf.FloorToInt((App.getTime().Now() / 1000));
			foreach(SpecialTokens st in _data.player.specialTokens){
				if (st.startTS <= now && now <= st.endTS) {
					return st;
				}
			}
			return null;
		}

		/// <summary>
		/// Null input keeps the current list; otherwise a new list copied from the argument
		/// replaces it.
		/// </summary>
		public void setSpecialTokens(List<SpecialTokens> specialTokens)
		{
			if (specialTokens == null) { return; }
			_data.player.specialTokens = new List<SpecialTokens>();
			_data.player.specialTokens.AddRange(specialTokens);
		}

		internal ClockOfferInfo getClockOffer()
		{
			if (_data == null) { return null; }
			return _data.clockOffer;
		}
		/// <summary>
		/// timeLeft stays -1 when there is no data or no offer; otherwise it is the seconds until
		/// the offer's endTS.
		/// </summary>
		internal ClockOfferInfo getClockOffer(out int timeLeft)
		{
			timeLeft = -1;
			if (_data == null) { return null; }
			if (_data.clockOffer != null)
			{
				timeLeft = (int)App.getTime().SecondsTo(_data.clockOffer.endTS);
			}
			return _data.clockOffer;
		}

		public string getClanRequestStatus(){
			if (_data.clanJoinRequest != null) {
				return _data.clanJoinRequest.status;
			}
			return null;
		}

		public ClanJoinRequest getClanRequest(){
			return _data.clanJoinRequest;
		}

		public void ResetClanJoinRequest(){
			if (_data == null) { return; }
			if (_data.clanJoinRequest == null) { return; }
			_data.clanJoinRequest = null;
		}

		public bool showClanMsg(){
			if (_data == null) { return false; }
			if (_data.clanJoinRequest == null) { 
				return false; 
			}
			if (string.IsNullOrEmpty(_data.clanJoinRequest.status)) { 
				return false; 
			}
			// Only final request outcomes and role actions warrant a message; pending or unknown
			// statuses return false.
			string st = _data.clanJoinRequest.status;
			switch (st) {
			case "accepted" :
			case "denied" :
			case "action_kick" :
			case "action_commander" :
			case "action_officer" :
			case "action_soldier" : 
				return true;
			default :
				return false;
			}

		}


		/// <summary>
		/// Returns "-1" instead of null when nothing is loaded, unlike getPlayerID.
		/// </summary>
		internal string getGameSparkID()
		{
			if (_data == null) { return "-1"; }
			return _data._id;
		}

	}


}
