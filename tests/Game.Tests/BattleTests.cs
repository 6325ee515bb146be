using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BattleManager;
using Core;
using Core.Class.Chapters;
using Core.Class.Heroes;
using Core.Class.Level;
using GameSparks.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Job 17, the battle. The map and team selection (job 13) are not in this branch yet, so the battle test shares the
	// LevelSetup as HeroSelectionManager.Fight does (the mission's enemies, the chosen heroes) and loads the scene that
	// the enterLevel reward names; from there on everything is host commands. It starts the game once (App's statics
	// live for the process) and plays a won battle and then a lost one; it runs alone, not beside another test that
	// starts the game in this process.
	[CollectionDefinition("Battle", DisableParallelization = true)]
	public class BattleCollection
	{
	}

	[Collection("Battle")]
	public class BattleTests
	{
		[Fact]
		public void BattleWonWithAutoplayThenLostWithContinueDeclined()
		{
			using (var run = new GameRun())
			{
				// Heroes at level 25 win the first mission; the same heroes at level 1 lose the fourth.
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"missionStars\", \"sub\": \"history-0-0\", \"quantity\": 3},"
					+ " {\"key\": \"currency\", \"sub\": \"gold\", \"quantity\": 77}], \"syncDB\": {\"gold\": 12577, \"gems\": 350, \"energy\": 25}}}}");
				var console = new StringWriter();
				TextWriter saved = Console.Out;
				Console.SetOut(console);
				try
				{
					run.StartToMenu();
					Battle("history-0-0", 25);
					// The first hero's turn by hand: its basic attack (its second skill unlocks when it evolves), then a tap on
					// an enemy; the game computes the hit.
					var battle = UnityEngine.Object.FindObjectOfType<BattleManager.BattleManager>();
					Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<BattleManager.UI.BattleButton>()
						.Any(b => b.LinkedInstance != null && b.LinkedInstance == battle.getTurnManager().getActiveInstance()), 60), "no hero turn");
					ActorInstance hero = battle.getTurnManager().getActiveInstance();
					Assert.Equal(TeamEnum.heroes, hero.teamID);
					ActorInstance enemy = battle.iEnemies.First(a => a != null);
					float hp = enemy.stats.HP;
					Host.Program.Execute("BattleManager.UI.BattleButton[Skill0].onClick");
					Host.Program.Execute("tap " + enemy.name);
					Assert.True(RunUntil(() => enemy.IsDead() || enemy.stats.HP < hp, 10), "the tapped enemy was not hit");
					Host.Program.Execute("SpeedButton.onClick");
					Assert.Contains("Speed/Label: x2", Host.Program.Screen());
					Host.Program.Execute("BattleManager.UI.LevelCanvas.ShowConfigCanvas true");
					Assert.Equal(0f, Time.timeScale);
					Host.Program.Execute("ConfigWindow.Close");
					Assert.Equal(2f, Time.timeScale);
					Host.Program.Execute("AutoPlayButton.onClick");
					Assert.True(RunUntil(() => Sent("claimLevelReward") != null, 400), "the battle did not end");
					GS.SentRequest won = Sent("claimLevelReward");
					Assert.Equal(100, Convert.ToInt32(won.Attributes["completed"]));
					Assert.Equal("history-0-0", won.Attributes["level"]);
					Assert.Contains("\"h1\":1", (string)won.Attributes["heroList"]);
					Host.Program.Execute("wait 15");
					string screen = Host.Program.Screen();
					Assert.Contains("nodeVictory/resultText: Victory!", screen);
					Assert.Contains("12,577", screen);
					Host.Program.Execute("Core.UI.Windows.victory.VictoryWindow.onClick forward");
					Assert.Equal("history-0-1", MapManager._missionKey);

					GS.SentRequests.Clear();
					run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [], \"syncDB\": {\"gold\": 12577, \"gems\": 340, \"energy\": 20}}}}");
					run.Reply("continueGame", GameRun.ShippedReply("continueGame"));
					Battle("history-0-3", 1);
					Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<ResurrectionDialog>() != null, 400), "the heroes did not die");
					Host.Program.Execute("wait 1");
					Assert.Contains("gemsText: 10", Host.Program.Screen());
					// A continue bought with gems: continueGame, the heroes come back and the battle goes on until
					// they die again, when the next continue costs twice as much; that one is declined.
					Host.Program.Execute("ResurrectionDialog.OnBuyWithGems");
					Assert.True(RunUntil(() => Sent("continueGame") != null, 5), "no continueGame");
					Assert.Equal(0, Convert.ToInt32(Sent("continueGame").Attributes["Continues"]));
					Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<ActorInstance>().Count(a => a.teamID == TeamEnum.heroes && !a.IsDead()) == 2, 10), "the heroes did not come back");
					Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<ResurrectionDialog>() != null, 400), "the heroes did not die again");
					Host.Program.Execute("wait 1");
					Assert.Contains("gemsText: 20", Host.Program.Screen());
					Host.Program.Execute("ResurrectionDialog.OnCancelBuy");
					Assert.True(RunUntil(() => Sent("claimLevelReward") != null, 10), "the defeat was not sent");
					GS.SentRequest lost = Sent("claimLevelReward");
					Assert.InRange(Convert.ToInt32(lost.Attributes["completed"]), 0, 99);
					Assert.Equal("{\"h1\":0,\"h2\":0}", lost.Attributes["heroList"]);
					Assert.Equal(0, Convert.ToInt32(lost.Attributes["abandon"]));
					Host.Program.Execute("wait 5");
					Assert.Contains("nodeVictory/resultText: Defeat", Host.Program.Screen());
				}
				finally
				{
					Console.SetOut(saved);
				}
				Assert.DoesNotContain("[Error]", console.ToString());
				Assert.DoesNotContain("[Exception]", console.ToString());
			}
		}

		// The hit's damage (ActorInstance.calculateDamage): the skill's power from the attacker's stats, times the defence
		// factor 1000 / (1000 + 3 x defence) of the target (with its defence buff), times the whole-number category factor
		// (blue beats red: ceil(1.15) = 2; red against blue does not lower it), the fraction dropped.
		[Fact]
		public void DamageFollowsSkillPowerDefenceAndCategory()
		{
			HeroSkill skill = new HeroSkill();
			skill.multiplier.attack = 1f;
			ActorInstance blue = Actor(HeroSustance.blue, 100f, 200f), red = Actor(HeroSustance.red, 100f, 200f);

			Assert.Equal(125, blue.calculateDamage(blue.stats, red, skill).damage);
			Assert.Equal(62, red.calculateDamage(red.stats, blue, skill).damage);
			Assert.Equal(62, blue.calculateDamage(blue.stats, Actor(HeroSustance.blue, 100f, 200f), skill).damage);
			red.effects.Add(new ActorEffect(HeroEffectID.buff_defense) { power = 30f });
			Assert.Equal(112, blue.calculateDamage(blue.stats, red, skill).damage);
		}

		// The effects on a hit (ActorEvents): the attacker's attack buff and nerf scale its damage, rounded up; the
		// target's shield takes the hit while its power lasts; a weakened target takes more.
		[Fact]
		public void EffectsChangeTheHit()
		{
			ActorInstance attacker = Actor(HeroSustance.blue, 100f, 0f), target = Actor(HeroSustance.blue, 100f, 0f);
			HeroHit hit = new HeroHit(attacker, target, null) { damage = 40 };
			attacker.effects.Add(new ActorEffect(HeroEffectID.buff_attack) { power = 25f });
			attacker.actor.meEvents.onDoAttack(ref hit);
			Assert.Equal(50, hit.damage);
			attacker.effects.Clear();
			attacker.effects.Add(new ActorEffect(HeroEffectID.nerf_attack) { power = 20f });
			attacker.actor.meEvents.onDoAttack(ref hit);
			Assert.Equal(40, hit.damage);

			ActorEffect shield = new ActorEffect(HeroEffectID.buff_brand) { power = 30f };
			target.effects.Add(shield);
			hit.damage = 20;
			target.actor.meEvents.onBeforeReceiveDamage(ref hit);
			Assert.Equal(0, hit.damage);
			Assert.Equal(10f, shield.power);
			target.effects.Clear();
			target.effects.Add(new ActorEffect(HeroEffectID.nerf_weakened) { power = 50f });
			hit.damage = 9;
			target.actor.meEvents.onBeforeReceiveDamage(ref hit);
			Assert.Equal(14, hit.damage);
		}

		static ActorInstance Actor(HeroSustance sustance, float attack, float defense)
		{
			var go = new GameObject("actor");
			ActorInstance instance = go.AddComponent<ActorInstance>();
			var actor = new GameObject("model");
			actor.transform.SetParent(go.transform);
			instance.actor = actor.AddComponent<ActorScript>();
			instance.actor.meEvents = actor.AddComponent<ActorEvents>();
			instance.stats = new HeroStats { sustance = sustance, attack = attack, defense = defense, maxHP = 1000f, HP = 1000f, critical = -1f };
			instance.effects = new List<ActorEffect>();
			instance.hudEffects = new Dictionary<HeroEffectID, Transform>();
			return instance;
		}

		// What the team selection does (HeroSelectionManager.Fight, MapManager.SyncUI on enterLevel): the level of the
		// mission with the save game's two heroes at that level, shared, and the mission's scene loaded.
		static void Battle(string missionKey, int heroLevel)
		{
			string chapter, map;
			ChapterMission mission = App.getChapterList().getMissionInfo(missionKey, out chapter, out map);
			App.getSaveGame().getSavedHeroInfo("h1").level = heroLevel;
			App.getSaveGame().getSavedHeroInfo("h2").level = heroLevel;
			LevelSetup level = mission.GenerateEnemies(mission.GetKey(), mission.maxHeroSlots);
			level.AddHero("h1");
			level.AddHero("h2");
			App.SetSharedLevelData(level);
			App.getNetworkManager().GetRunner().LoadSceneAsync(mission.scene, true);
			Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<AutoPlayButton>() != null, 60), "the battle did not start");
		}

		static GS.SentRequest Sent(string eventKey)
		{
			return GS.SentRequests.LastOrDefault(r => r.EventKey == eventKey);
		}

		static bool RunUntil(Func<bool> condition, float seconds)
		{
			return EngineHost.RunUntil(condition, seconds);
		}
	}
}
