using System.Collections.Generic;
using Core;
using Core.Class.Heroes;

namespace BattleManager
{
	/// <summary>
	/// Record of a battle sent with claimLevelReward: one line per event (waves, turns, hits) and a
	/// resume with the totals of each team.
	/// </summary>
	public class BattleLog
	{
		private List<string> mLines = new List<string>();
		private Dictionary<string, int> mResume = new Dictionary<string, int>();

		public void Clear()
		{
			mLines.Clear();
			mResume.Clear();
		}

		public void add(string str)
		{
			mLines.Add(str);
		}

		public void add(HeroHit hit)
		{
			if(hit == null)
			{
				return;
			}

			string line = string.Format("HIT {0} > {1} DMG {2}",
				hit.attacker != null ? getActorInfo(hit.attacker) : "-",
				hit.target != null ? getActorInfo(hit.target) : "-",
				hit.damage);
			if(hit.skill != null)
			{
				line += " SKILL " + hit.skill.key;
			}
			if(hit.isCritical)
			{
				line += " CRITICAL";
			}
			if(hit.isFinalBlow)
			{
				line += " FINAL";
			}
			mLines.Add(line);

			// Totals are kept by the attacker's team; a hit with no attacker counts for nobody.
			if(hit.attacker == null)
			{
				return;
			}
			string team = hit.attacker.teamID.ToString();
			addResume(team + "Hits", 1);
			addResume(team + "Damage", hit.damage);
			if(hit.isCritical)
			{
				addResume(team + "Criticals", 1);
			}
			if(hit.isFinalBlow)
			{
				addResume(team + "Kills", 1);
			}
		}

		public string getActorInfo(ActorInstance instance)
		{
			if(instance == null)
			{
				return "-";
			}
			if(instance.stats == null)
			{
				return string.Format("{0}({1})", instance.heroClassKey, instance.teamID);
			}
			return string.Format("{0}({1} L{2} HP {3}/{4})", instance.heroClassKey, instance.teamID,
				instance.stats.level, instance.stats.HP, instance.stats.maxHP);
		}

		public string getJSON()
		{
			return Util.JSON_Serialize(mLines);
		}

		public string getResume()
		{
			return Util.JSON_Serialize(mResume);
		}

		private void addResume(string key, int value)
		{
			int current;
			mResume.TryGetValue(key, out current);
			mResume[key] = current + value;
		}
	}
}
