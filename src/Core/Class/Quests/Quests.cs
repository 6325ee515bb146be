using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Class.Quests
{
	/// <summary>
	/// The quest definition (daily quests, mission quests and achievements) and the player's local
	/// progress on it. Claims are kept by the server in the save game; progress is counted here
	/// from the game's events and kept in questProgress.json.
	/// </summary>
	public class Quests
	{
		[Serializable]
		public class Data
		{
			public List<QuestItem> daily;
			public List<QuestItem> quests;
			public List<QuestItem> achievements;
		}

		private const string PROGRESS_FILE = "questProgress.json";
		private const string DAILY_UID = "q0_daily";

		private Data _data;
		private QuestProgress _progress;
		private bool isDirty;
		public string md5;

		public Quests()
		{
			md5 = "0";
			_data = new Data();
			_data.daily = new List<QuestItem>();
			_data.quests = new List<QuestItem>();
			_data.achievements = new List<QuestItem>();
			LoadProgress();
		}

		/// <summary>
		/// Returns false when the bundled file cannot be read. The previous data, if any, is kept.
		/// </summary>
		public bool LoadFromFile(string filename)
		{
			string text = Util.LoadBundledText(filename);
			if (text == null)
			{
				return false;
			}
			return Load(text, null);
		}

		/// <summary>
		/// Uids are built here from the list a quest is in: q0 daily, q1 mission quests, q2
		/// achievements (see QuestItem.generateUID).
		/// </summary>
		public bool Load(string json, string _md5)
		{
			try
			{
				Data data = Util.JSON_Deserialize<Data>(json);
				if (data.daily == null) data.daily = new List<QuestItem>();
				if (data.quests == null) data.quests = new List<QuestItem>();
				if (data.achievements == null) data.achievements = new List<QuestItem>();
				Prepare(data.daily, "0");
				Prepare(data.quests, "1");
				Prepare(data.achievements, "2");
				_data = data;
				md5 = Util.CalculateHASH(_md5, json);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogWarning("<b><color=red>Corrupted File: Quests</color></b>\n" + e.ToString());
				return false;
			}
		}

		private void Prepare(List<QuestItem> list, string category)
		{
			list.RemoveAll(q => q == null);
			foreach (QuestItem q in list)
			{
				if (q.extra == null) q.extra = new List<string>();
				if (q.rewards == null) q.rewards = new List<RewardItem>();
				q.generateUID(category);
			}
		}

		#region Lists

		public List<QuestItem> GetDailyList()
		{
			return _data.daily;
		}

		public List<QuestItem> GetQuestsList()
		{
			return _data.quests;
		}

		public List<QuestItem> GetAchievementsList()
		{
			return _data.achievements;
		}

		public List<QuestItem> GetAllQuests()
		{
			List<QuestItem> all = new List<QuestItem>(_data.daily);
			all.AddRange(_data.quests);
			all.AddRange(_data.achievements);
			return all;
		}

		public QuestItem GetQuest(string uid)
		{
			if (string.IsNullOrEmpty(uid))
			{
				return null;
			}
			QuestItem q = _data.daily.Find(x => x.uid == uid);
			if (q == null) q = _data.quests.Find(x => x.uid == uid);
			if (q == null) q = _data.achievements.Find(x => x.uid == uid);
			return q;
		}

		#endregion

		#region Status

		private int GetProgressValue(string uid)
		{
			int value;
			if (uid != null && _progress.progress.TryGetValue(uid, out value))
			{
				return value;
			}
			return 0;
		}

		public void SetProgressValue(string uid, int value)
		{
			int old;
			if (_progress.progress.TryGetValue(uid, out old) && old == value)
			{
				return;
			}
			_progress.progress[uid] = value;
			isDirty = true;
		}

		public bool isCompleted(QuestItem quest)
		{
			if (quest == null)
			{
				return false;
			}
			return GetProgressValue(quest.uid) >= Math.Max(1, quest.quantity);
		}

		public bool isCompleted(string uid)
		{
			return isCompleted(GetQuest(uid));
		}

		/// <summary>
		/// Claims are the server's: a quest is claimed when the save game holds it as claimed.
		/// </summary>
		public bool isClaimed(QuestItem quest)
		{
			if (quest == null)
			{
				return false;
			}
			return isClaimed(quest.uid);
		}

		public bool isClaimed(string uid)
		{
			if (App.getSaveGame() == null || App.getSaveGame().getData() == null)
			{
				return false;
			}
			return App.getSaveGame().isQuestClaimed(uid);
		}

		/// <summary>
		/// From 0 to 1; a claimed quest is full.
		/// </summary>
		public double GetProgressPercentage(QuestItem quest)
		{
			if (quest == null)
			{
				return 0;
			}
			if (isClaimed(quest))
			{
				return 1;
			}
			double p = (double)GetProgressValue(quest.uid) / Math.Max(1, quest.quantity);
			return Math.Max(0, Math.Min(1, p));
		}

		/// <summary>
		/// How many times a quest was completed (daily quests come back every day).
		/// </summary>
		public int GetCompletedCount(string uid)
		{
			int count;
			if (uid != null && _progress.completedCount.TryGetValue(uid, out count))
			{
				return count;
			}
			return 0;
		}

		/// <summary>
		/// Quests whose row can take the player to where they are played (QuestScreenManager.ShowMe).
		/// </summary>
		public bool isShowable(QuestItem quest)
		{
			if (quest == null)
			{
				return false;
			}
			switch (quest.key)
			{
				case "collect":
				case "create":
				case "tierup":
				case "consume":
				case "mission":
				case "rune":
				case "arenaPromo":
				case "arenaTitle":
					return true;
				case "specialMission":
					return quest.sub == "arena";
				case "islandZ":
					return !string.IsNullOrEmpty(quest.sub);
			}
			return false;
		}

		private bool isActive(QuestItem quest)
		{
			if (quest.hide)
			{
				return false;
			}
			if (string.IsNullOrEmpty(quest.dependant))
			{
				return true;
			}
			return App.getSaveGame() != null && App.getSaveGame().DependencySatified(quest);
		}

		private bool isCollectable(QuestItem quest)
		{
			return isActive(quest) && isCompleted(quest) && !isClaimed(quest);
		}

		public bool getBadgeStatusDaily()
		{
			UpdateDailyQuest();
			return _data.daily.Exists(isCollectable);
		}

		public bool getBadgeStatusAchievements()
		{
			return _data.quests.Exists(isCollectable) || _data.achievements.Exists(isCollectable);
		}

		public bool getBadgeStatus()
		{
			return getBadgeStatusDaily() || getBadgeStatusAchievements();
		}

		/// <summary>
		/// True when every visible daily quest has been claimed.
		/// </summary>
		public bool DailyCompleted()
		{
			bool any = false;
			foreach (QuestItem q in _data.daily)
			{
				if (q.hide)
				{
					continue;
				}
				any = true;
				if (!isClaimed(q))
				{
					return false;
				}
			}
			return any;
		}

		#endregion

		#region Events

		/// <summary>
		/// Counts an event for every quest it matches: same key, the quest's sub empty, equal to the
		/// event's sub or to its group before the first '-' ("tower-3" counts for "tower"), and every
		/// extra of the quest among the event's extras. With accumulate the quantity is added;
		/// without it the quest is only raised to the quantity, so repeating the event changes
		/// nothing. Player levels and collected amounts are values, not counts. A quest reaching its
		/// target shows the quest alert.
		/// </summary>
		public void OnEvent(string key, string sub, int quantity = 1, List<string> extra = null, bool accumulate = true)
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}
			if (key == "collect" || (key == "levelup" && sub == "player"))
			{
				accumulate = false;
			}

			foreach (QuestItem q in GetAllQuests())
			{
				if (q.key != key || q.uid == DAILY_UID)
				{
					continue;
				}
				if (!Matches(q, sub, extra))
				{
					continue;
				}
				if (isClaimed(q))
				{
					continue;
				}

				int value = GetProgressValue(q.uid);
				int newValue = accumulate ? value + quantity : Math.Max(value, quantity);
				UpdateProgress(q, newValue);
			}

			UpdateDailyQuest();
		}

		private static bool Matches(QuestItem q, string sub, List<string> extra)
		{
			if (!string.IsNullOrEmpty(q.sub))
			{
				if (string.IsNullOrEmpty(sub))
				{
					return false;
				}
				if (q.sub != sub && q.sub != sub.Split('-')[0])
				{
					return false;
				}
			}
			foreach (string e in q.extra)
			{
				if (extra == null || !extra.Contains(e))
				{
					return false;
				}
			}
			return true;
		}

		private void UpdateProgress(QuestItem q, int newValue)
		{
			bool wasCompleted = isCompleted(q);
			SetProgressValue(q.uid, newValue);
			if (!wasCompleted && isCompleted(q))
			{
				int count = GetCompletedCount(q.uid);
				_progress.completedCount[q.uid] = count + 1;
				isDirty = true;
				if (isActive(q))
				{
					App.QuestUnlocked(q.uid);
				}
			}
		}

		/// <summary>
		/// The daily quest q0_daily counts the visible daily quests completed or claimed.
		/// </summary>
		private void UpdateDailyQuest()
		{
			QuestItem dq = GetQuest(DAILY_UID);
			if (dq == null || isClaimed(dq))
			{
				return;
			}
			int completed = 0;
			foreach (QuestItem q in _data.daily)
			{
				if (q == dq || q.hide)
				{
					continue;
				}
				if (isClaimed(q) || isCompleted(q))
				{
					completed++;
				}
			}
			if (completed != GetProgressValue(DAILY_UID))
			{
				UpdateProgress(dq, completed);
			}
		}

		/// <summary>
		/// Quests counted from the save game rather than from events: collected heroes and gold,
		/// and the player level.
		/// </summary>
		public void OnUpdateCollectors()
		{
			SaveGame.SaveGame save = App.getSaveGame();
			if (save == null || save.getData() == null)
			{
				return;
			}
			foreach (QuestItem q in GetAllQuests())
			{
				if (isClaimed(q))
				{
					continue;
				}
				int value;
				if (q.key == "collect" && q.sub == "hero")
				{
					value = save.getUnlockedHeroes();
				}
				else if (q.key == "collect" && q.sub == "gold")
				{
					value = save.getGold();
				}
				else if (q.key == "levelup" && q.sub == "player")
				{
					value = save.getPlayerLevel();
				}
				else
				{
					continue;
				}
				if (value > GetProgressValue(q.uid))
				{
					UpdateProgress(q, value);
				}
			}
			SaveProgress();
		}

		/// <summary>
		/// A new day: the daily quests start again from zero.
		/// </summary>
		public void ResetDailyProgress()
		{
			foreach (QuestItem q in _data.daily)
			{
				_progress.progress.Remove(q.uid);
			}
			SaveProgress(true);
		}

		/// <summary>
		/// Reports to Google Play the achievements that are done.
		/// </summary>
		public void checkGooglePlayAchievements()
		{
			if (!Social.localUser.authenticated || App.getNetworkManager() == null)
			{
				return;
			}
			foreach (QuestItem q in GetAllQuests())
			{
				if (!string.IsNullOrEmpty(q.GoogleKey) && (isCompleted(q) || isClaimed(q)))
				{
					App.getNetworkManager().UnlockGoogleAchievement(q.GoogleKey);
				}
			}
		}

		#endregion

		#region Progress

		private void LoadProgress()
		{
			_progress = null;
			string json = App.LoadPersistentRAW(PROGRESS_FILE);
			if (json != null)
			{
				try
				{
					_progress = Util.JSON_Deserialize<QuestProgress>(json);
				}
				catch (Exception)
				{
					_progress = null;
				}
			}
			if (_progress == null)
			{
				_progress = new QuestProgress();
			}
			if (_progress.progress == null) _progress.progress = new Dictionary<string, int>();
			if (_progress.completedCount == null) _progress.completedCount = new Dictionary<string, int>();
		}

		/// <summary>
		/// Progress kept on this device belongs to one player; another player's starts empty.
		/// </summary>
		public void checkPlayerID()
		{
			string playerID = null;
			if (App.getSaveGame() != null)
			{
				playerID = App.getSaveGame().getPlayerID();
			}
			if (_progress.playerID == null || _progress.playerID.CompareTo(playerID) != 0)
			{
				_progress = new QuestProgress();
				_progress.playerID = playerID;
				SaveProgress(true);
			}
		}

		/// <summary>
		/// The write is skipped unless something changed or forceSave is true.
		/// </summary>
		public void SaveProgress(bool forceSave = false)
		{
			if (!isDirty && !forceSave)
			{
				return;
			}
			App.SavePersistentRAW(PROGRESS_FILE, Util.JSON_Serialize<QuestProgress>(_progress));
			isDirty = false;
		}

		#endregion
	}
}
