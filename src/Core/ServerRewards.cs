using System;
using System.Collections.Generic;
using Assets.Core.Class.Tower;
using Core.Class;
using Core.Class.Market;
using Core.Class.SaveGame;

namespace Core
{
	/// <summary>
	/// The data of a server reply (scriptData result.data): rewards and every part of the player
	/// state the reply brings back. Only the parts the reply holds are set.
	/// </summary>
	[Serializable]
	public class ServerRewards
	{
		public string fromQuery;                                        // Query that produced this reply
		public SourceInfo source;                                       // Event and object that caused it
		public string serverTS;                                         // Server time (ms)

		public List<RewardItem> rewards;
		public Dictionary<string, SavedHeroInfo> heroes;
		public List<string> materials;                                  // Hero UIDs consumed
		public Dictionary<string, int> training;                        // XP earned training, by hero UID
		public ServerUnlock unlocked;
		public SyncDB syncDB;
		public Dictionary<string, Friend> friends;
		public List<SpecialTokens> specialTokens;
		public List<TutorialManager.MainSteps> tutorialSteps;

		public MarketManager.Market market;
		public Tower.Data tower;
		public TowerShopManager.TowerShop towerShop;

		public ArenaPlayer.Data arena;
		public ArenaMatchDataResult matchData;
		public List<ArenaPlayer.ArenaNPCRival> npcRivals;
		public List<ArenaPlayer.ArenaPlayerInfo> ranking;
		public List<ArenaPlayer.ArenaPlayerInfo> ranking_MyRank;
		public List<ArenaPlayer.ArenaPlayerInfo> ranking_TopAlliances;
		public PlayerInfo playerInfo;

		public ClanManager.ClanData clan;
		public ChatLog clanChatLog;
		public SaveGame.ClanJoinRequest clanJoinRequest;
		public List<ClanExtraData> clanSearch;

		public string showDialog;                                       // Dialog to show (cached in SaveGame)
		public string showOfferJSON;                                    // Bundle offer to show
		public string showTemporalOffer;                                // Temporal offer to show

		/// <summary>
		/// First reward with that key.
		/// </summary>
		public bool FindKey(string key, out RewardItem item)
		{
			item = null;
			if (rewards == null) { return false; }
			foreach (RewardItem r in rewards)
			{
				if (r != null && r.key == key)
				{
					item = r;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// First reward with that key and sub, or null.
		/// </summary>
		public RewardItem FindKeyAndSub(string key, string sub)
		{
			if (rewards == null) { return null; }
			foreach (RewardItem r in rewards)
			{
				if (r != null && r.key == key && r.sub == sub)
				{
					return r;
				}
			}
			return null;
		}

		bool HasReward(string key, string sub = null)
		{
			if (rewards == null) { return false; }
			foreach (RewardItem r in rewards)
			{
				if (r == null || r.quantity <= 0 || r.key != key) { continue; }
				if (sub == null || r.sub == sub) { return true; }
			}
			return false;
		}

		public bool gotNewHero()
		{
			return HasReward(Constants.ITEM_HERO);
		}

		/// <summary>
		/// A hero that did not fit in the roster goes to the inbox: an "inbox" reward whose sub is
		/// the hero key.
		/// </summary>
		public bool gotNewHeroInbox()
		{
			return HasReward("inbox", Constants.ITEM_HERO);
		}

		public bool gotNanochip()
		{
			return HasReward(Constants.ITEM_RUNE);
		}

		public bool gotTutorialCube()
		{
			return HasReward(Constants.ITEM_CURRENCY_CUBE);
		}
	}
}
