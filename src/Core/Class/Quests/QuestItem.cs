/*
 * Turns quest definitions into the strings, icons and ids the quest screens show, and displays
 * queued quest alerts. QuestItem reads its key, sub, extra and quantity to pick translation keys
 * through App.T and fill their placeholders. generateUID has to run first, because the fallback
 * title and the analytics type both read the uid it builds. QuestAlertManager loads the alert
 * prefab once, creates its object on the first Show and queues each quest on it, while
 * QuestProgress holds per-uid counts for the player who owns them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;

namespace Core.Class.Quests
{
	public class QuestAlertManager
	{
		GameObject _prefab;
		GameObject _instance;
		QuestAlert _questAlert;

		public QuestAlertManager()
		{
			var path = "UI/Windows/Quest/QuestAlert";
			_prefab = Resources.Load(path) as GameObject;
		}

		public void Show(QuestItem quest)
		{
			// Unity's bool check on a GameObject is false once the object has been destroyed, so
			// the alert object is created again after a destroy, not just on the first call.
			if (!_instance)
			{
				_instance = Object.Instantiate(_prefab) as GameObject;
				_instance.name = "Global - QuestAlert";
				_questAlert = _instance.GetComponent<QuestAlert>();
			}

			_questAlert.Queue(quest);
		}
	}

	[Serializable]
	public class QuestItem
	{
		public string uid;
		public string key;
		public string sub;
		/// <summary>
		/// Qualifiers such as "3Stars", "max", "win" or an NPC name; each one is appended to the
		/// uid by generateUID.
		/// </summary>
		public List<string> extra;
		/// <summary>
		/// Target count; it is also part of the uid and fills the {quantity} placeholders.
		/// </summary>
		public int quantity = 1;
		public List<RewardItem> rewards;
		public string GoogleKey;
		public string dependant;
		public int order;
		public bool hide;
		public bool dependantActive;

		public QuestItem()
		{
			extra = new List<string>();
			rewards = new List<RewardItem>();
		}

		public string getTitle()
		{
			// Plain story quest, e.g. sub "history-0": the number after '-' plus one gives the
			// ordinal I, and dropping the last two characters gives the key
			// "q_mission_history_title".
			if (key.CompareTo("mission") == 0 && !string.IsNullOrEmpty(sub) && sub.StartsWith("history") && quantity == 1 && extra.Count == 0)
			{
        var ordinal = Util.NumberToRoman(Convert.ToInt32(sub.Split('-')[1]) + 1);
				return App.T("q_" + key + "_" + sub.Remove(sub.Length - 2) + "_title").Replace("{ordinal}", ordinal);
			}
			else if (key.CompareTo("mission") == 0 && !string.IsNullOrEmpty(sub) && sub.StartsWith("history") && quantity == 1 && extra.Contains("3Stars"))
			{
        // Story quest that requires three stars: the first extra goes into the key, giving
        // "q_mission_history_3Stars_title" for sub "history-0".
        var ordinal = Util.NumberToRoman(Convert.ToInt32(sub.Split('-')[1]) +  1);
				return App.T("q_" + key + "_" + sub.Remove(sub.Length - 2) + "_" + Util.TryGetValue(extra, 0) + "_title").Replace("{ordinal}", ordinal);
			}
			else if (key.CompareTo("arenaPromo") == 0)
			{
				string romanNumeral = string.Empty;
				// seasonDivision2 maps to III, down to seasonDivision0 as I; any other sub leaves
				// {ordinal} replaced by nothing.
				switch (sub)
				{
					case "seasonDivision2":
							romanNumeral = Util.NumberToRoman(3);
						break;
					case "seasonDivision1":
							romanNumeral = Util.NumberToRoman(2);
						break;
					case "seasonDivision0":
							romanNumeral = Util.NumberToRoman(1);
						break;
				}

				return App.T("q_" + key + "_title").Replace("{ordinal}", romanNumeral);
			}
			else if (key.CompareTo("arenaTitle") == 0)
			{
				string romanNumeral = string.Empty;
				// Same mapping as arenaPromo plus a fourth division, seasonDivision3 as IV.
				switch (sub)
				{
					case "seasonDivision3":
							romanNumeral = Util.NumberToRoman(4);
						break;
					case "seasonDivision2":
							romanNumeral = Util.NumberToRoman(3);
						break;
					case "seasonDivision1":
							romanNumeral = Util.NumberToRoman(2);
						break;
					case "seasonDivision0":
							romanNumeral = Util.NumberToRoman(1);
						break;
				}

				return App.T("q_" + key + "_title").Replace("{ordinal}", romanNumeral);
			}
			else
			{
				// Other quests use their uid as the translation key.
				return App.T(uid + "_title");
			}
		}

		public string getInfo()
		{
			string info = "";
			// An unknown key, or a rune or tower sub not handled below, returns the empty string.
			switch (key)
			{
				case "daily":
				{
					info = App.T("q_daily");
					break;
				}
				case "collect":
				{
					info = App.T("q_collect");
					if (sub.CompareTo("hero") == 0 && quantity > 1)
					{
						info = App.T("q_collect_hero");
						// N0 prints the count without decimals and with the app culture's group
						// separator, e.g. 1500 as "1,500" in an English culture.
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{item}", App.T("heroes"));
					}
					else if (sub.CompareTo("gold") == 0)
					{
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{item}", App.T("q-gold"));
					}
					else
					{
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{item}", App.T(sub));
					}
					break;
				}
				case "create":
				{
					info = App.T("q_create");
					info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					break;
				}
				case "levelup":
				{
					if (sub.CompareTo("player") == 0)
					{
						info = App.T("q_levelup_player");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}
					else
					{
						if (extra.Contains("max"))
						{
							info = App.T("q_levelup_max");
						}
						else
						{
							info = App.T("q_levelup");
						}
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}
					break;
				}
				case "tierup":
				{
					info = App.T("q_tierup");
					info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					break;
				}
				case "defeat":
				{
					info = App.T("q_defeat_hero");
					info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{hero}", App.T(sub));
					break;
				}
				case "mission":
				{
					if (string.IsNullOrEmpty(sub))
					{
						info = App.T("q_mission");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}
					else if (sub.StartsWith("history"))
					{
						string mission = "";
						string mode = "";

						// Sub "history_1-3" splits into "history" and "1-3", giving mission
						// "history-3" and mode "hard"; any first digit other than 1 gives "hell".
						// A sub with no '_' is itself the mission in normal mode, and one with '_'
						// but no '-' leaves both empty.
						var split = sub.Split('_');
						if (split.Length > 1)
						{
							var split2 = split[1].Split('-');
							if (split2.Length > 1)
							{
								mission = split[0] + "-" + split2[1];
								mode = (split2[0] == "1") ? "hard" : "hell";
							}
						}
						else
						{
							mission = split[0];
							mode = "normal";
						}

						if (extra.Contains("3Stars"))
						{
							info = App.T("q_mission_3Stars").Replace("{mission}", App.T(mission)).Replace("{mode}", App.T(mode));
						}
						else if (sub.CompareTo("history-0") == 0)
						{
							// The first two story missions name their boss instead of a mode.
							info = App.T("q_mission_defeat").Replace("{mission}", App.T(mission)).Replace("{boss}", App.T("cabrito"));
						}
						else if (sub.CompareTo("history-1") == 0)
						{
							info = App.T("q_mission_defeat").Replace("{mission}", App.T(mission)).Replace("{boss}", App.T("roboto"));
						}
						else
						{
							info = App.T("q_mission_mode");
							info = info.Replace("{mission}", App.T(mission)).Replace("{mode}", App.T(mode));
						}

					}
					else if (sub.CompareTo("tower") == 0)
					{
						info = App.T("q_mission_tower");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}
					else
					{
						info = App.T("q_mission_specific");
						info = info.Replace("{mission}", App.T(sub));
					}
					break;
				}
				case "specialMission":
				{
					var npc = string.Empty;
					if (extra.Contains("win"))
					{
						info = App.T("q_specialMission_win");
					}
					else if (extra.Exists(NPCsName))
					{
						info = App.T("q_specialMission_npc");
						// The NPC name is read from the first extra once any extra is a known NPC.
						npc = extra[0];
					}
					else
					{
						info = App.T("q_specialMission");
					}
					info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{mission}", App.T(sub)).Replace("{npc}", App.T(npc));
					break;
				}
				case "islandZ":
				{
					var boss = App.T(sub);
					// These two bosses show a fixed name instead of a translation.
					if (sub.CompareTo("cosmus") == 0) boss = "Cosmus";
					if (sub.CompareTo("cthulhu") == 0) boss = "Cthulhu";
					info = App.T("q_islandZ");
					info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{boss}", boss);
					break;
				}
				case "consume":
				{
					if (sub.CompareTo("shop") == 0)
					{
						info = App.T("q_consume_shop");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}
					else
					{
						info = App.T("q_consume");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo())).Replace("{currency}", App.T(sub));
					}
					break;
				}
				case "rune":
				{
					if (sub.CompareTo("enhance") == 0)
					{
						if (extra.Contains("max"))
						{
							info = App.T("q_rune_enhance_max");
							info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
						}
						else
						{
							info = App.T("q_rune_enhance");
							info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
						}
					}
					else if (sub.CompareTo("set") == 0)
					{
						info = App.T("q_rune_set");
						info = info.Replace("{quantity}", quantity.ToString("N0", App.getCultureInfo()));
					}

					break;
				}
				case "tower":
				{
					if (sub.CompareTo("complete") == 0)
					{
						info = App.T("q_tower_complete");
					}

					break;
				}
				case "arenaPromo":
				{
					info = App.T("q_arenaPromo");
					info = info.Replace("{division}", App.T(sub));

					break;
				}
				case "arenaTitle":
				{
					info = App.T("q_arenaTitle");
					info = info.Replace("{division}", App.T(sub));

					break;
				}
			}

			return info;
		}

		/// <summary>
		/// Predicate for List.Exists matching the NPC names a specialMission extra can carry.
		/// </summary>
		private static bool NPCsName(string s)
		{
			return s == "mrNemo" || s == "diamondGirl" || s == "drZ" || s == "mikeHorseman";
		}

		public string getAnalyticsQuestType()
		{
			// The uid prefix written by generateUID, q0, q1 or q2, selects the analytics type; an
			// empty or different prefix gives none, and the result is upper-cased.
			var uidParts = uid.Split('_');
			var questTypeUID = Util.TryGetValue(uidParts, 0);
			var questType = Analytics.paramQuestType.none.ToString();
			if (!string.IsNullOrEmpty(questTypeUID))
			{
				switch (questTypeUID)
				{
					case "q0": questType = Analytics.paramQuestType.daily.ToString(); break;
					case "q1": questType = Analytics.paramQuestType.mission.ToString(); break;
					case "q2": questType = Analytics.paramQuestType.achievement.ToString(); break;
					default: questType = Analytics.paramQuestType.none.ToString(); break;
				}
			}

			return questType.ToUpper();
		}

		public Sprite getIcon()
		{
			Sprite sprite = null;
			// Each key maps to a sprite under UI/Windows/Quest/Data; tower missions share the
			// tower icon, and an islandZ quest whose sub starts with neither boss gets no sprite.
			switch (key)
			{
				case "collect":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/01");
					break;
				}
				case "create":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/02");
					break;
				}
				case "levelup":
				case "tierup":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/03");
					break;
				}
				case "defeat":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/04");
					break;
				}
				case "mission":
				{
					if (!string.IsNullOrEmpty(sub) && sub.CompareTo("tower") == 0)
						sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/13");
					else
						sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/05");
					break;
				}
				case "consume":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/06");
					break;
				}
				case "islandZ":
				{
					if (sub.StartsWith("cosmus"))
					{
						sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/07");
					}
					else if (sub.StartsWith("cthulhu"))
					{
						sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/08");
					}
					break;
				}
				case "daily":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/10");
					break;
				}
				case "rune":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/12");
					break;
				}
				case "specialMission":
				case "arenaPromo":
				case "arenaTitle":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/11");
					break;
				}
				case "tower":
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/13");
					break;
				}
				default:
				{
					sprite = VResources.Load<Sprite>("UI/Windows/Quest/Data/00");
					break;
				}
			}

			return sprite;
		}

		/// <summary>
		/// Example: category "1", key "mission", sub "history-0", quantity 1 and extra ["3Stars"]
		/// give "q1_mission_history-0_1_3Stars", while a daily-key quest in category "0" is just
		/// "q0_daily". A null sub is left out, and quests with equal fields get equal uids.
		/// </summary>
		public void generateUID(string category)
		{
			string uid = string.Empty;
			if (key.CompareTo("daily") == 0)
			{
				uid = string.Format("q{0}_{1}", category, key);
			}
			else
			{
				uid = string.Format("q{0}_{1}{2}_{3}", category, key, (sub == null) ? string.Empty : "_" + sub, quantity);
				foreach (string c in extra)
				{
					uid = uid + "_" + c;
				}
			}
			this.uid = uid;
		}
	}

	[Serializable]
	public class QuestProgress
	{
		public string playerID;
		/// <summary>
		/// Current count per quest uid.
		/// </summary>
		public Dictionary<string, int> progress;
		/// <summary>
		/// How many times each quest uid has reached its target.
		/// </summary>
		public Dictionary<string, int> completedCount;
		public QuestProgress()
		{
			// The owner comes from the save game when there is one; otherwise playerID stays null.
			if (App.getSaveGame() != null)
			{
				playerID = (App.getSaveGame()).getPlayerID();
			}
			progress = new Dictionary<string, int>();
			completedCount = new Dictionary<string, int>();
		}
	}
}
