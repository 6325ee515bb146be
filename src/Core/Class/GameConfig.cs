/*
 * Holds game-balance settings read from a JSON text and turns them into derived numbers such as XP
 * thresholds, fuse, rune and slot costs, currency drops and unlock labels. GameConfig.Load
 * deserializes the text into a Data tree, computes a hash, and copies each artefact dictionary key
 * into its ArtefactInfo.key so ArtefactInfo.getInfo can switch on it; LoadFromFile reads bundled
 * text and hands it to Load. Data carries methods that combine several sections, such as training
 * XP from gameData and leveling plus the save game's gym boost. Most formulas have the form base ×
 * scale^(tier−1) × scale^(level−1), then rounded or floored to a step.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using Assets.Core.Class.SaveGame;


namespace Core.Class {

	/// <summary>
	/// Maneja el archivo gameconfig.js
	/// </summary>
	[Serializable]
	public class GameConfig {

		/// <summary>
		/// Root of the parsed config; the constructor sets version to a not-loaded marker, so an
		/// instance not filled from JSON still carries that text.
		/// </summary>
		[Serializable]
		public class Data {
			public readonly string version;
			public readonly double[] evolution;
			public readonly double[] tierBaseFactor;
			public readonly Leveling leveling;
			public readonly Fuse fuse;
			public readonly Combine combine;
			public readonly PlayerLeveling playerLeveling;
			public readonly HeroDrop[] heroDrop;
			public readonly InboxConfig inbox;
			public readonly Dictionary<string, CreationCube> creationCubes;
			public readonly CreationTokens creationTokens;
			public readonly HeroSlots heroSlots;
			public readonly GameData gameData;
			public readonly HellBalance hellBalance;
			public readonly Safe safe;
			public readonly Arena arena;
			public readonly EnergyInfo energy;
			public readonly Dictionary<string, ArtefactInfo> artefacts;
			public readonly Runes runes;
			public readonly Tokens tokens;
			public readonly UnlockData unlocks;
			public readonly int maxBackground;
			public readonly TestAB testAB;
			public readonly ClanData clan;

			public SeasonPanel.LeagueDefinition leagueDefinition;

			public Data() {
				version = "WARNING: Not loaded";
			}

			/// <summary>
			/// Rolls every HeroDrop entry on its own: Unity's integer Random.Range excludes its
			/// maximum, so the roll is 0..99 and an entry fires when p ≥ roll. Its amount is a roll
			/// in [range[0], range[1]) scaled by tierScale^(tier−1) and rounded, then by
			/// levelScale^(level−1) and rounded; e.g. roll 15, tierScale 1.5, tier 3 gives
			/// 33.75→34, then levelScale 1.1, level 2 gives 37.4→37. Entries that round to 0 are
			/// left out, so the list can be empty.
			/// </summary>
			public List<RewardItem> getHeroDrop(string key, int level, int tier) {
				List<RewardItem> res = new List<RewardItem>();
				foreach(HeroDrop i in heroDrop) {
					if(i.p >= UnityEngine.Random.Range(0, 100)) {
						int uniRes = UnityEngine.Random.Range(Util.TryGetValue<int>(i.range, 0), Util.TryGetValue<int>(i.range, 1));

						double tierApply = Math.Round(uniRes * Math.Pow(i.tierScale, (double)(tier - 1)));
						int levelApply = (int)Math.Round(tierApply * Math.Pow(i.levelScale, (double)(level - 1)));
						RewardItem r = null;
						if(levelApply > 0) {
							r = new RewardItem(null, "currency", i.key, levelApply);
							res.Add(r);
						}
					}
				}
				return res;
			}

			/// <summary>
			/// Calcula el acumulado del XP de entrenamiento
			/// </summary>
			/// <returns>Puntos de XP</returns>
			public int getXPTraining(int trainingTime, int tier, int level, int xp) {
				// A trainingTime of 0 or less means the hero is not training and earns nothing;
				// trainingTime and the boost interval are timestamps in seconds.
				if(trainingTime > 0) {
					int trainXP = gameData.trainingXPHour;
					int potentialXP = trainXP;

					//obtener el tiempo que lleva en el gimnasio
					int secondsElapsed = (int)App.getTime().SecondsElapsed(trainingTime);
					int secondsBoostedElapsed = 0;
					int noBoostSecondsElapsed = 0;
					int resultXP = 0;

					if(App.getSaveGame() == null)
						return 0;

					XPBoostInfo gymBoost = App.getSaveGame().TryGetXPBoostInfo("gym");
					if(gymBoost != null && gymBoost.tsInterval != null && gymBoost.xpAmount > 0) {
						// Now() is divided by 1000 so it can be compared with the second-based
						// trainingTime and tsInterval values.
						int Now = UnityEngine.Mathf.FloorToInt((float)(App.getTime().Now() / 1000));
						// 1 - gymBoost.tsInterval expiró o gymBoost.tsInterval no existe
						if(Util.TryGetValue<int>(gymBoost.tsInterval, 0) < Now ||
							Util.TryGetValue<int>(gymBoost.tsInterval, 1) <= Now) {
							//2 - el refuerzo <hizo o hará> efecto sobre el tiempo de entrenamiento 
							if(Util.TryGetValue<int>(gymBoost.tsInterval, 0) >= trainingTime ||
								Util.TryGetValue<int>(gymBoost.tsInterval, 1) > trainingTime) {
								// Boosted seconds are the overlap of [trainingTime, Now] with
								// [tsInterval[0], tsInterval[1]]; e.g. training from 1000, boost
								// 1500–2500, now 3000 gives min(3000,2500) − max(1000,1500) = 1000
								// seconds.
								secondsBoostedElapsed = Math.Min(Now, Util.TryGetValue<int>(gymBoost.tsInterval, 1)) - Math.Max(trainingTime, Util.TryGetValue<int>(gymBoost.tsInterval, 0));
								// The boost raises the hourly rate by xpAmount percent and is
								// truncated to an int; e.g. 60 XP/h with xpAmount 50 becomes 90
								// XP/h.
								potentialXP = (int)(potentialXP * (1f + (gymBoost.xpAmount / 100f)));
								// The rate is spread per second and floored: 90/3600 × 1000 s = 25
								// XP.
								resultXP += UnityEngine.Mathf.FloorToInt((potentialXP / 3600f) * secondsBoostedElapsed);
							}
						}
					}
					// The rest of the elapsed time earns the base rate; continuing the example
					// with 2000 s elapsed, 1000 s × 60/3600 = 16.67, floored to 16, for a total of
					// 41.
					noBoostSecondsElapsed = (secondsElapsed - secondsBoostedElapsed);
					//calcular el acumulado en segunodos, una vez pasadas las N horas el acumulado se limita
					resultXP += UnityEngine.Mathf.FloorToInt((trainXP / 3600f) * noBoostSecondsElapsed);

					// calcular XP para el siguiente nivel
					int XP2NextLevel = leveling.getInfo(tier, level, xp).nextXP - xp + 1;

					// The result is capped at nextXP − xp + 1, the XP left to reach the next
					// level; at the tier's last level Leveling.getInfo returns nextXP −1, so the
					// cap becomes −xp.
					return UnityEngine.Mathf.Min(resultXP, XP2NextLevel);
				}
				return 0;
			}

			/// <summary>
			/// Calcula el acumulado del XP de entrenamiento
			/// </summary>
			/// <returns>Puntos de XP</returns>
			public float getXPTrainingFloat(int trainingTime, int tier, int level, int xp) {
				// Same steps as getXPTraining, but nothing is floored or truncated, so the boosted
				// rate, both partial sums and the result keep their fractions.
				if(trainingTime > 0) {
					int trainXP = gameData.trainingXPHour;
					float potentialXP = trainXP;

					//obtener el tiempo que lleva en el gimnasio
					int secondsElapsed = (int)App.getTime().SecondsElapsed(trainingTime);
					int secondsBoostedElapsed = 0;
					int noBoostSecondsElapsed = 0;
					float resultXP = 0;

					if(App.getSaveGame() == null)
						return 0f;

					XPBoostInfo gymBoost = App.getSaveGame().TryGetXPBoostInfo("gym");
					if(gymBoost != null && gymBoost.tsInterval != null && gymBoost.xpAmount > 0) {
						int Now = UnityEngine.Mathf.FloorToInt((float)(App.getTime().Now() / 1000));
						// 1 - gymBoost.tsInterval expiró o gymBoost.tsInterval no existe
						if(Util.TryGetValue<int>(gymBoost.tsInterval, 0) < Now ||
							Util.TryGetValue<int>(gymBoost.tsInterval, 1) <= Now) {
							//2 - el refuerzo <hizo o hará> efecto sobre el tiempo de entrenamiento 
							if(Util.TryGetValue<int>(gymBoost.tsInterval, 0) >= trainingTime ||
								Util.TryGetValue<int>(gymBoost.tsInterval, 1) > trainingTime) {
								secondsBoostedElapsed = Math.Min(Now, Util.TryGetValue<int>(gymBoost.tsInterval, 1)) - Math.Max(trainingTime, Util.TryGetValue<int>(gymBoost.tsInterval, 0));
								potentialXP *= 1f + (gymBoost.xpAmount / 100f);
								resultXP += (potentialXP / 3600f) * secondsBoostedElapsed;
							}
						}
					}
					noBoostSecondsElapsed = (secondsElapsed - secondsBoostedElapsed);
					//calcular el acumulado en segunodos, una vez pasadas las N horas el acumulado se limita
					resultXP += (trainXP / 3600f) * noBoostSecondsElapsed;

					// calcular XP para el siguiente nivel
					int XP2NextLevel = leveling.getInfo(tier, level, xp).nextXP - xp + 1;
					return UnityEngine.Mathf.Min(resultXP, (float)XP2NextLevel);
				}
				return 0f;
			}

			/// <summary>
			/// Busca la cantidad de oro necesaria para crear un cubo de x categoria.
			/// </summary>
			/// <param name="xCube">Categoria</param>
			/// <returns>El costo en oro</returns>
			public int getCubeCost(string xCube) {
				CreationCube result;
				bool res;

				// A category missing from creationCubes yields −1 instead of a cost; a null
				// dictionary makes TryGetValue throw.
				res = creationCubes.TryGetValue(xCube, out result);
				if(!res)
					return -1;

				return result.cost;
			}

			public ArtefactInfo getArtefact(string artefactName) {
				if(artefacts == null)
					return null;

				ArtefactInfo value;
				// TryGetValue leaves value null when the name is unknown, so a missing artefact
				// and a missing dictionary both give null.
				artefacts.TryGetValue(artefactName, out value);
				return value;
			}

			public string getUnlockText(string key) {
				int n = 0;
				// Each unlock string is split on ';', its first part split on '_', and the second
				// token returned; e.g. "level_12;extra" gives "12". A null key, a key with no case
				// here, or a missing token yields an empty string or null from TryGetValue.
				if(key != null) {
					switch(key) {
						case "arena":
							var x = unlocks.arena.Split(new char[] { ';' });
							var y = x[0].Split(new char[] { '_' });
							string z = Util.TryGetValue<string>(y, 1);
							// TryParse leaves n at 0 when the token is not a number, so the
							// translation key becomes "history--1".
							int.TryParse(z, out n);
							n -= 1;   //Arena is starting at level 1
							return App.T("history-" + n.ToString());
						case "gym":
							x = unlocks.gym.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						case "dailyQuest":
							x = unlocks.dailyQuest.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						case "hardMode":
							x = unlocks.hardMode.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						case "hellMode":
							x = unlocks.hellMode.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						case "tower":
							x = unlocks.tower.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						case "alliance":
							x = unlocks.alliance.Split(new char[] { ';' });
							y = x[0].Split(new char[] { '_' });
							return Util.TryGetValue<string>(y, 1);
						default:
							break;
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Per-level artefact values: cost, power and require are indexed by level, and key is
		/// filled in by GameConfig.Load from the artefacts dictionary key.
		/// </summary>
		[Serializable]
		public class ArtefactInfo {

			public List<int> cost;
			public List<int> power;
			public List<int> require;
			public string currency;
			public string key;

			/// <summary>
			/// Display data for one artefact level; the defaults of "-" bonus and "honor" currency
			/// stay in place when getInfo returns early.
			/// </summary>
			public class LevelStatus {
				public int iRequire;
				public int iBonus;
				public int iCost;
				public string sBonus;
				public string currency;
				public string sRequire;

				public LevelStatus() {
					iRequire = 0;
					iBonus = 0;
					iCost = 0;
					sBonus = "-";
					currency = "honor";
					sRequire = null;
				}
			}

			/// <summary>
			/// A negative level is valid only for "generador", where it shows the base reload
			/// interval as m:ss (330 becomes "5:30"). Any other negative level, a level beyond
			/// power, or power and cost lists of different length give null; require, when present,
			/// must have an entry for every level in power.
			/// </summary>
			public LevelStatus getInfo(int level) {

				LevelStatus result = new LevelStatus();
				int buffer;

				if(level < 0 && key == "generador") {
					buffer = (int)App.getGameConfigData().energy.reloadInterval;
					result.sBonus = string.Format("{0}:{1:00}", buffer / 60, buffer % 60);
					return result;
				}

				if(level < 0 || level >= power.Count) {
					return null;
				}

				if(power.Count != cost.Count) {
					UnityEngine.Debug.LogWarning("Invalid power <-> cost count!!");
					return null;
				}

				result.iCost = cost[level];
				result.iBonus = power[level];
				result.currency = currency;
				if(require != null) {
					result.iRequire = require[level];
					result.sRequire = string.Format("{0} {1}", App.T("requireLvl"), result.iRequire);
				}
				switch(key) {
					case "balsamo":
						result.sBonus = string.Format("{0} % <color=#00ff00ff>HP</color>", result.iBonus);
						break;
					case "pila":
						result.sBonus = string.Format("{0} MAX +{1}", App.T("energy").ToUpper(), result.iBonus);
						break;
					case "generador":
						// RELOAD BONUS, result from the base value
						// Conversion in this point because I will be displaying the info, 
						//		if I do that in the ArtifactPanel I will have to changed.
						buffer = (int)App.getGameConfigData().energy.reloadInterval - result.iBonus;
						// Worked example: reloadInterval 300 with a bonus of 30 leaves 270
						// seconds, shown as "4:30".
						result.sBonus = string.Format("{0}:{1:00}", buffer / 60, buffer % 60);
						break;
					case "guante":
						result.sBonus = string.Format(" + {0}% <color=#ffa500ff>ATK</color>", result.iBonus);
						break;
					case "medallon":
						result.sBonus = string.Format(" + {0}% <color=#ffa500ff>DEF</color>", result.iBonus);
						break;
					case "sello":
						// "N0" with the app's culture prints the bonus with thousands grouping and
						// no decimals.
						result.sBonus = string.Format(" {0} <color=#ffa500ff>ATK</color>", result.iBonus.ToString("N0", App.getCultureInfo()));
						break;
					default:
						// Keys without a case still return cost and bonus, but the text is "?".
						result.sBonus = "?";
						break;
				}

				return result;
			}


		}

		[Serializable]
		public class EnergyInfo {

			/// <summary>
			/// Read as seconds: ArtefactInfo.getInfo splits it into minutes and seconds.
			/// </summary>
			public readonly double reloadInterval;

			public EnergyInfo() {
				reloadInterval = 0;
			}
		}


		[Serializable]
		public class GameConfigEvolution {
			public readonly double level;
			public readonly double tier;

			public GameConfigEvolution() {
				level = 0;
				tier = 0;
			}
		}

		/// <summary>
		/// Result of the getInfo calls: nextXP is the XP a level needs, −1 once Leveling's level
		/// cap is reached, and nextProgress is a percent held to 0..99.
		/// </summary>
		[Serializable]
		public class XPInfo {
			public int tier;
			public int level;
			public int XP;
			public int nextXP;
			public int nextProgress;

			public XPInfo() { }

			public override string ToString() {
				return Util.JSON_Serialize(this, false);
			}
		}

		/// <summary>
		/// Hero XP curve; the constructor values are defaults used when the JSON does not set them.
		/// </summary>
		[Serializable]
		public class Leveling {
			public readonly int baseXP;
			public readonly int maxLevels;
			public readonly int tierLevels;
			public readonly double levelScale;
			public readonly double tierScale;

			public Leveling() {
				baseXP = 100;
				tierLevels = 5;
				maxLevels = 20;
				levelScale = 1.12;
				tierScale = 1.22;
			}

			/// <summary>
			/// Convenience overload that fills and returns a new XPInfo.
			/// </summary>
			public XPInfo getInfo(int _Tier, int _Level, int _XP) {
				XPInfo r = new XPInfo();
				return getInfo(_Tier, _Level, _XP, ref r);
			}

			/// <summary>
			/// Worked example with defaults, tier 2, level 3, 80 XP: round(100 × 1.22) = 122,
			/// round(122 × 1.12²) = 153, progress floor(8000/153) = 52. The level is held to
			/// 1..getTierLevels(tier), and progress is computed before nextXP becomes −1 at the
			/// cap.
			/// </summary>
			public XPInfo getInfo(int _Tier, int _Level, int _XP, ref XPInfo result) {
				result.XP = _XP;
				result.tier = _Tier;
				int maxLevels = getTierLevels(_Tier);
				result.level = MathUtil.Clamp(_Level, 1, maxLevels);
				double tierApply = Math.Round(baseXP * Math.Pow(tierScale, (double)(_Tier - 1)));
				result.nextXP = (int)Math.Round(tierApply * Math.Pow(levelScale, (double)(result.level - 1)));
				result.nextProgress = MathUtil.Clamp(((int)Math.Floor(_XP * 100 / (double)result.nextXP)), 0, 99);
				if(result.level >= maxLevels)
					result.nextXP = -1;
				return result;
			}

			/// <summary>
			/// Tier is held to 1..10 and each tier above 1 adds tierLevels; with defaults tier 1
			/// allows 20 levels, tier 3 allows 30, and tier 10 or above 65.
			/// </summary>
			public int getTierLevels(int _Tier) {
				_Tier = MathUtil.Clamp(_Tier, 1, 10);
				return maxLevels + ((_Tier - 1) * tierLevels);
			}
		}

		[Serializable]
		public class PlayerLeveling {
			public readonly int baseXP;
			public readonly double levelScale;
			public readonly int incEnergy;
			public readonly int gems;
			public readonly int gold;

			public PlayerLeveling() {
				baseXP = 100;
				levelScale = 1.12;
			}

			/// <summary>
			/// Player XP curve with no level cap: with defaults level 1 needs 100 and level 5
			/// round(100 × 1.12⁴) = 157.
			/// </summary>
			public XPInfo getInfo(int _Level, int _XP) {
				XPInfo r = new XPInfo();
				return getInfo(_Level, _XP, ref r);
			}

			public XPInfo getInfo(int _Level, int _XP, ref XPInfo result) {
				result.XP = _XP;
				result.level = _Level;
				double levelApply = levelScale;
				result.nextXP = (int)Math.Round(baseXP * Math.Pow(levelApply, (double)(result.level - 1)));
				result.nextProgress = MathUtil.Clamp(((int)Math.Floor(_XP * 100 / (double)result.nextXP)), 0, 99);
				return result;
			}
		}

		[Serializable]
		public class Fuse {
			public readonly int baseGold;
			public readonly double tierGoldScale;
			public readonly int baseXP;
			public readonly double tierXPScale;
			public readonly double levelXPScale;
			public readonly int evolveBase;
			public readonly double evolveTierScale;
			public readonly double foodScale;
			public readonly double foodColorPlusScale;

			public Fuse() {
				baseGold = 150;
				tierGoldScale = 1.675;
				baseXP = 800;
				tierXPScale = 1.95;
				levelXPScale = 1.025;
				evolveBase = 2000;
				evolveTierScale = 2.25;
				foodScale = 2;
				foodColorPlusScale = 1.5;
			}

			/// <summary>
			/// Material-tier gold is floored to a multiple of 10, then multiplied by the main tier;
			/// with defaults, material tier 2 gives 251.25 → 250, and main tier 3 makes 750.
			/// </summary>
			public int getGoldInfo(int mainTier, int materialTier) {
				int gold = (int)(Math.Floor((baseGold * Math.Pow(tierGoldScale, (double)(materialTier - 1))) / 10) * 10) * mainTier;
				return gold;
			}

			public int getXPInfo(int level, int tier, bool isFood, bool colorPlus) {
				// The tier part is rounded, but the product with the level scale is truncated by
				// the int cast; with defaults tier 2, level 1 gives 1560.
				int playerXP = (int)(Math.Round(baseXP * Math.Pow(tierXPScale, (double)(tier - 1))) * Math.Pow(levelXPScale, (double)(level - 1)));
				// Food doubles and colorPlus multiplies by 1.5, in that order, then an active fuse
				// boost adds xpAmount percent: 1560 → 3120 → 4680 → 5616 with a 20% boost.
				if(isFood)
					playerXP = (int)Math.Round(foodScale * playerXP);

				if(colorPlus)
					playerXP = (int)Math.Round(foodColorPlusScale * (double)playerXP);

				if(App.getSaveGame() != null && App.getSaveGame().isXPBoosterActive("fuse")) {
					XPBoostInfo fuseBoost = App.getSaveGame().TryGetXPBoostInfo("fuse");
					if(fuseBoost != null && fuseBoost.xpAmount > 0) {
						playerXP = (int)Math.Round((double)(playerXP * (1f + fuseBoost.xpAmount / 100f)));
					}
				}
				return playerXP;
			}

			public int getEvolveInfo(int tier) {
				// Floored to a multiple of 100: with defaults tier 2 costs 4500 and tier 3 costs
				// 10125 → 10100.
				int gold = (int)(Math.Floor((evolveBase * Math.Pow(evolveTierScale, (double)(tier - 1))) / 100) * 100);
				return gold;
			}
		}

		[Serializable]
		public class Tokens {
			public readonly int[] baseSell;
			public readonly float[] tierScaleSell;

			public Tokens() {
			}

			public int getSellCoins(int tier) {
				// Both arrays are indexed by tier − 1, so tier must be between 1 and their length;
				// the per-tier scale is raised to tier − 1 and the result floored.
				int goldSell = (int)Math.Floor(baseSell[tier - 1] * Math.Pow((double)tierScaleSell[tier - 1], (double)(tier - 1)));
				return goldSell;
			}
		}

		[Serializable]
		public class Runes {
			public readonly int maxRunes;
			public readonly int maxLevel;
			public readonly int mainBonusMaxLvl;
			public readonly int[] successRate;
			public readonly int baseCostRemove;
			public readonly double tierScaleRemove;
			public readonly int[] baseCostUpgrade;
			public readonly double tierScaleUpgrade;
			public readonly int[] baseSell;
			public readonly double[] tierScaleSell;

			public readonly Dictionary<string, int> setEffects;
			public readonly Dictionary<string, int> setPieces;
			public readonly Dictionary<string, List<string>> mainStats;

			public Runes() {
			}

			public int getRemoveCost(int tier) {
				// Gold is floored to a multiple of 100, e.g. baseCostRemove 1000 and
				// tierScaleRemove 1.5 at tier 2 give 1500.
				int goldCost = (int)(Math.Floor((baseCostRemove * Math.Pow(tierScaleRemove, (double)(tier - 1))) / 100) * 100);
				return goldCost;
			}

			public int getSellCoins(int tier) {
				int goldSell = (int)(Math.Floor((baseSell[tier - 1] * Math.Pow(tierScaleSell[tier - 1], (double)(tier - 1))) / 100) * 100);
				return goldSell;
			}

			public int getNextMainOption(SavedRuneInfo rune) {

				// o[0] holds the main stat as "stat_value". At level maxLevel − 1 or above the
				// value is raised by mainBonusMaxLvl percent and floored (40 with 25 gives 50).
				// Otherwise the mainStats entry for tier t − 1, "init_grow", gives init + grow ×
				// l, floored ("10_2.5" at level 3 gives 17). Missing parts give −1.
				string buffer = rune.o[0];
				string[] split = buffer.Split(new char[] { '_' });
				string current;                           // mainStat
				string current_value;                    // base Value

				current = Util.TryGetValue<string>(split, 0);
				current_value = Util.TryGetValue<string>(split, 1);
				if(String.IsNullOrEmpty(current) || String.IsNullOrEmpty(current_value))
					return -1;



				float result = (float)Convert.ToDouble(current_value);

				if(rune.l >= maxLevel - 1) {        //Last level

					result = Mathf.FloorToInt(result * (1f + mainBonusMaxLvl / 100f));
				} else {
					// The dictionary indexer throws KeyNotFoundException for a stat that mainStats
					// does not list.
					List<String> sList = mainStats[current];
					if(sList != null) {
						String sBuffer = Util.TryGetValue(sList, rune.t - 1);
						if(String.IsNullOrEmpty(sBuffer) == false) {
							split = sBuffer.Split(new char[] { '_' });
							String initBufffer = Util.TryGetValue<string>(split, 0);
							string grow = Util.TryGetValue<string>(split, 1);
							if(String.IsNullOrEmpty(initBufffer) || String.IsNullOrEmpty(grow))
								return -1;

							result = Mathf.FloorToInt(Convert.ToInt32(initBufffer) + (float)Convert.ToDouble(grow) * rune.l);
						} else
							return -1;
					} else
						return -1;
				}


				return (int)result;
			}

			public int getUpgradeCost(int lvl, int tier) {
				int baseCost = baseCostUpgrade[tier - 1];
				// Cost is base + base × (lvl−1) × (tierScaleUpgrade − 0.01 × (tier−1))^(lvl−1),
				// floored to a multiple of 100; e.g. base 1000, scale 1.1, tier 1, lvl 3 gives
				// 1000 + 2000 × 1.21 = 3420 → 3400, and lvl 1 gives the base alone.
				int goldCost = (int)(Math.Floor((baseCost + (baseCost * ((lvl - 1) * Math.Pow(tierScaleUpgrade - 0.01f * (tier - 1), (double)(lvl - 1))))) / 100) * 100);
				return goldCost;
			}

			public int getSetEffect(string set) {
				int base_value = 0;
				// An unknown set leaves base_value at 0 through TryGetValue.
				setEffects.TryGetValue(set, out base_value);
				return base_value;
			}

			public int getSetPieces(string set) {
				int base_value = 0;
				setPieces.TryGetValue(set, out base_value);
				return base_value;
			}
		}

		[Serializable]
		public class Combine {
			public readonly int mediumGoldCost;
			public readonly int highGoldCost;
			public readonly int mediumCrystalCost;
			public readonly int highCrystalCost;

			public Combine() {
				mediumGoldCost = 10000;
				highGoldCost = 50000;
				mediumCrystalCost = 10;
				highCrystalCost = 10;
			}
		}

		[Serializable]
		public class Safe {
			public readonly int baseCost;
			public readonly int maxCapUpgrade;
			public readonly int prodPercUpgrade;
			public readonly int upgradeCost;
			public readonly int baseMaxCap;
			public readonly int baseProd;
			public readonly int maxUpgrade;
			public readonly int adMultiplier;
		}

		[Serializable]
		public class Arena {
			public readonly int nextUpdate;
			public readonly int updateCost;
			public readonly int reloadInterval;
			public readonly int defenseSpeed;
		}

		[Serializable]
		public class InboxConfig {
			public readonly int expiration;
		}

		/// <summary>
		/// One currency drop rule read by Data.getHeroDrop: p is a percent chance, range holds the
		/// lower and exclusive upper roll bounds, and the two scales grow the amount with tier and
		/// level.
		/// </summary>
		[Serializable]
		public class HeroDrop {
			public readonly string key;
			public readonly int[] range;
			public readonly float p;
			public readonly double levelScale;
			public readonly double tierScale;
		}

		[Serializable]
		public class GameData {
			public readonly int revivalCostGems; // Costo de gemas que se cobra por reanimar Héroes en el inventario
			public readonly int renewMarketCostGems; // Costo en gemas de renovar el mercado
			public readonly int renewTowerShopCostGems; // Costo de gemas de renovar la tienda de la torre
			public readonly int revivalMinLevel; //Nivel mínimo que tiene que tener un héroe para poder reanimarlo
			public readonly string paulovRequirement; // Requerimientos que tiene que cumplir el jugador para desbloquear publicidad
			public readonly int singleGemsCreation; // Cuantas gemas se recibe de un cubo de creación simple
			public readonly int multipleGemsCreation;
			public readonly int multipleBasicGemsCreation; // Cubo de creacion basico
			public readonly int enemyDistributionMode; // Define la forma en la que se distribuyen los enemigos en el tablero
									  // 0 = enemigo de cada tirp por mundo | 1 = enemigos de cada tipo
			public readonly int trainingXPHour;
			public readonly int trainUnlockCost;
			public readonly int playerMaxLvl;
			public readonly int fbLikeReward;
			public readonly float hellBalanceBoss;
			public readonly float hellBalanceMinions;
			public readonly string forceModalHelp;
			public readonly bool secondDownload;
			public readonly float atlantisDefenseSpeed;
			public readonly int showXPGymCounter; // Cantidad de XP a partir de la cual el contador de XP en gym sea verde
			public readonly int showXPFuseCounter; // Cantidad de XP a partir de la cual el contador de XP en fuse sea verde
			public readonly int marketBaseSlots;
			public readonly int marketMaxSlots;
			public readonly int marketSlotCostScale;
			public readonly bool showQuestAtStartup;
		}

		[Serializable]
		public class HellBalance {
			public readonly float baseMinions;
			public readonly float baseBoss;
			public readonly float minionsScale;
			public readonly float bossScale;
		}

		/// <summary>
		/// Unlock strings parsed by Data.getUnlockText, which has no case for cosmus or cthulhu, so
		/// those keys give an empty string there.
		/// </summary>
		[Serializable]
		public class UnlockData {
			public readonly string gym;
			public readonly string hardMode;
			public readonly string hellMode;
			public readonly string arena;
			public readonly string dailyQuest;
			public readonly string tower;
			public readonly string alliance;
			public readonly string cosmus;
			public readonly string cthulhu;
		}

		[Serializable]
		public class CreationCube {
			public readonly int minTier;
			public readonly int maxTier;
			public readonly int cost;
		}

		[Serializable]
		public class CreationTokens {
			public readonly int baseCost;
			public readonly int tierTokensMultiplier;
			public readonly int tierCostMultiplier;
			public readonly int specialCost;

			/// <summary>
			/// Both costs grow linearly with tier: tier 3, tierTokensMultiplier 2,
			/// tierCostMultiplier 5, baseCost 100 gives 6 tokens and 1500 gold.
			/// </summary>
			public void getCost(int tier, out int tokens, out int gold) {
				tokens = tier * tierTokensMultiplier;
				gold = tier * tierCostMultiplier * baseCost;
			}

			public int getSpecialCost() {
				return specialCost;
			}
		}

		[Serializable]
		public class ClanData {
			public readonly int creationCost;
			public readonly int basePoints;
			public readonly float levelPointsScale;
			public readonly int maxMembers;
			public readonly int maxOfficers;
			public readonly int maxChestLevel;

			public int getMaxPoints(int chestLvl) {
				// The float result is cast to int before the integer division, which floors it to
				// a multiple of 100; basePoints 1000, scale 1.5, chest level 3 gives 2250 → 2200.
				return ((int)Mathf.Floor(basePoints * Mathf.Pow(levelPointsScale, chestLvl - 1)) / 100) * 100;
			}
		}

		[Serializable]
		public class TestAB {
			public readonly bool missionProgress;
		}

		[Serializable]
		public class HeroSlots {
			public readonly int baseSlots;
			public readonly int baseGold;
			public readonly int baseGems;
			public readonly int goldMultiplier;
			public readonly int slotsIncrease;
			public readonly int maxSlots;

			/// <summary>
			/// Slot price rises per purchased increment above baseSlots: with 30 slots, baseSlots
			/// 20 and slotsIncrease 5, two purchases were made, so gold is 2 × goldMultiplier +
			/// baseGold. Needs a loaded save game.
			/// </summary>
			public int getGoldCost() {
				int slotsNumber = (App.getSaveGame().getHeroSlots() - baseSlots) / slotsIncrease;
				return slotsNumber * goldMultiplier + baseGold;
			}

			public int getGemsCost() {
				int slotsNumber = (App.getSaveGame().getHeroSlots() - baseSlots) / slotsIncrease;
				// Gems cost (purchases + 1) × baseGems, so with two purchases made the next costs
				// 3 × baseGems.
				return slotsNumber * baseGems + baseGems;
			}
		}

		/// <summary>
		/// Null until Load succeeds; getData returns it as is.
		/// </summary>
		private Data _data;
		public string md5;

		public GameConfig() {
			// md5 holds "0" until a successful Load replaces it with the computed hash.
			md5 = "0";
		}

		public bool LoadFromFile(string filename) {
			//recoger supuesto archivo de backup interno
			string result = Util.LoadBundledText(filename);
			if(result == null) {
				return false;
			}
			return Load(result, null);
		}

		public bool Load(string json, string _md5) {
			try {
				// Any exception while parsing, hashing or tagging artefacts, including a config
				// with no artefacts section, is logged and turned into false.
				_data = Util.JSON_Deserialize<Data>(json);
				md5 = Util.CalculateHASH(_md5, json);
				foreach(var pair in _data.artefacts) {
					pair.Value.key = pair.Key;
				}
				return true;
			} catch(Exception e) {
				UnityEngine.Debug.LogWarning("<b><color=red>Corrupted File: GameConfig</color></b>\n" + e.ToString());
				return false;
			}
		}

		public Data getData() {
			return _data;
		}
	}
}
