/*
 * Builds a lightweight hero record from a hero definition, a mission enemy, a mission reward, a
 * reward item, an inbox item or a saved hero. Each path looks up the static definition in
 * App.getHeroList() by key and copies its name, type, boss and basic flags and substance, while
 * level, tier, evolve and skills come from the source. A food hero always has its level replaced
 * with the maximum level that calculateStats reports. New records start with training −1 and xp 0,
 * while Create copies the saved training, xp, locked state and uid.
 */
using UnityEngine;
using Core.Class.SaveGame;
using Core.Class.Inbox;
using Core.Class.Chapters;

namespace Core.Class.Heroes {
	public class HeroBasicInfo {
		public string uid;
		public string key;
		public string name;
		public string type;
		public bool boss = false;
		public bool basic = false;
		public bool food = false;
		public int level;
		public int tier;
		public int xp = 0;
		public HeroSustance substance;
		public int evolve;
		public int locked;
		public int[] skills;

		public int training;

		public HeroBasicInfo() {
		}

		/// <summary>
		/// An evolved hero is one tier above its definition unless rewardTier is positive; e.g. a
		/// tier 2 definition evolves to tier 3. This path sets no boss flag.
		/// </summary>
		public HeroBasicInfo(HeroDefinition info, bool evolution = false, int rewardTier = 0) {
			basic = info.isBasic();
			if(evolution) {
				name = info.name + "-evolved";
				tier = rewardTier <= 0 ? info.tier + 1 : rewardTier;
				evolve = 1;
			} else {
				name = info.name;
				tier = rewardTier <= 0 ? info.tier : rewardTier;
				evolve = 0;
			}
			key = info.key;
			substance = info.getHeroSubstance();
			type = info.type;
			food = info.type.CompareTo("food") == 0;
			locked = 0;

			training = -1;
			if(food) {
				HeroStats stats = info.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}
		}

		public HeroBasicInfo(MissionEnemy info) {

			key = info.key;
			var heroInfo = App.getHeroList()[key];
			basic = heroInfo.isBasic();
			name = heroInfo.name;
			type = heroInfo.type;
			food = heroInfo.type.CompareTo("food") == 0;
			boss = heroInfo.isBoss;
			level = info.level;
			// A tier of 0 on the enemy falls back to the definition's tier.
			tier = info.tier != 0 ? info.tier : heroInfo.tier;
			substance = heroInfo.getHeroSubstance();
			evolve = info.evolve;
			locked = 0;
			if(info.skills != null) {
				skills = new int[info.skills.Length];
				for(int i = 0; i < skills.Length; ++i) {
					skills[i] = info.skills[i];
				}
			}
			training = -1;
			if(food) {
				HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}
		}

		public HeroBasicInfo(MissionReward info) {
			key = info.sub;
			var heroInfo = App.getHeroList()[key];
			basic = heroInfo.isBasic();
			name = heroInfo.name;
			type = heroInfo.type;
			food = heroInfo.type.CompareTo("food") == 0;
			boss = heroInfo.isBoss;
			level = 1;
			tier = info.tier <= 0 ? heroInfo.tier : info.tier;
			substance = heroInfo.getHeroSubstance();
			evolve = info.evolve;
			locked = 0;

			training = -1;
			if(food) {
				HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}
		}

		public HeroBasicInfo(RewardItem info) {
			key = info.sub;
			var heroInfo = App.getHeroList()[key];
			basic = heroInfo.isBasic();
			name = heroInfo.name;
			type = heroInfo.type;
			food = heroInfo.type.CompareTo("food") == 0;
			boss = heroInfo.isBoss;
			level = 1;
			tier = info.tier;
			substance = heroInfo.getHeroSubstance();
			evolve = info.evolve;
			locked = 0;

			training = -1;
			if(food) {
				HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}
		}

		public HeroBasicInfo(InboxItem info) {
			key = info.sub;
			var heroInfo = App.getHeroList()[key];
			basic = heroInfo.isBasic();
			name = heroInfo.name;
			type = heroInfo.type;
			food = heroInfo.type.CompareTo("food") == 0;
			boss = heroInfo.isBoss;
			level = 1;
			tier = info.tier;
			substance = heroInfo.getHeroSubstance();
			evolve = info.evolve;
			locked = 0;

			training = -1;
			if(food) {
				HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}
		}

		internal HeroBasicInfo Clone() {
			HeroBasicInfo result = new HeroBasicInfo();
			result.uid = uid;
			result.key = key;
			result.name = name;
			result.type = type;
			result.boss = boss;
			result.basic = basic;
			result.food = food;
			result.level = level;
			result.tier = tier;
			result.xp = xp;
			result.substance = substance;
			result.evolve = evolve;
			result.locked = locked;
			// Cloning the array keeps the copy's skills apart from the source's.
			result.skills = skills != null ? (int[])skills.Clone() : null;
			result.training = training;
			return result;
		}

		public bool Create(SavedHeroInfo info, string uid = "") {
			this.uid = uid;
			key = info.key;
			var heroInfo = App.getHeroList()[key];
			// A null definition logs an error and returns false, leaving uid and key already set
			// on this instance.
			if(heroInfo == null) {
				Debug.LogError("HeroBasicInfo - Invalid Hero key.\nKey:" + key);
				return false;
			}
			basic = heroInfo.isBasic();
			name = heroInfo.name;
			type = heroInfo.type;
			food = heroInfo.type.CompareTo("food") == 0;
			boss = heroInfo.isBoss;
			level = info.level;
			tier = info.tier;
			xp = info.xp;
			substance = heroInfo.getHeroSubstance();
			evolve = info.evolve;
			locked = info.locked;
			if(info.skills != null) {
				skills = new int[info.skills.Length];
				for(int i = 0; i < skills.Length; ++i) {
					skills[i] = info.skills[i];
				}
			}
			training = info.training;
			if(food) {
				HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
				level = stats.maxLevel;
			}

			return true;

		}

		internal bool isMaxLevel() {
			var heroInfo = App.getHeroList()[key];
			HeroStats stats = heroInfo.calculateStats(level, tier, null, evolve);
			// Null stats count as not maxed; otherwise the hero is maxed once its level reaches
			// maxLevel.
			return stats == null ? false : stats.level < stats.maxLevel ? false : true;
		}
	}
}
