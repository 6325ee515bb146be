/*
 * Carries one server sync as plain public fields marked [Serializable] and has no behaviour of its
 * own. Only maxEnergy starts at a sentinel; on an object built with new, the other counters and
 * playerPBL are 0, and every dictionary, quests and playerLevelInfo are null until they are
 * filled.
 */
using System;
using System.Collections.Generic;
using Core.Class.Inbox;
using Core.Class.SaveGame;

namespace Core
{
	/// <summary>
	/// Player values the server sends back to overwrite the local ones (SaveGame.applyRewards).
	/// </summary>
	[Serializable]
	public class SyncDB
	{
		public int gold;
		public int gems;
		public int honor;
		public int towerCoins;
		public int quickKey;
		public int energy;
		public int arenaTickets;
		public int slots;
		/// <summary>
		/// -1 means unchanged.
		/// </summary>
		public int maxEnergy = -1;

		public Dictionary<string, int> tokens;
		public Dictionary<string, int> artefacts;
		public Dictionary<string, int> cubes;
		public Dictionary<string, int> crystals;
		public SavedQuestsInfo quests;
		public Dictionary<string, InboxItem> inbox;
		public Dictionary<string, XPBoostInfo> xpBoost;
		public Dictionary<string, int> purchaseList;
		public Dictionary<string, int> timers;
		public Dictionary<string, List<int>> eventsProgress;
		public float playerPBL;
		public PlayerLevelInfo playerLevelInfo;
	}
}
