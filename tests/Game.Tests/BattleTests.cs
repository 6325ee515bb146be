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
	// Job 17, the battle, from the menu through the map and team selection (job 13) to its end, in the program itself.
	[Collection("engine")]
	public class BattleTests
	{
		// The commands from the menu to a mission's battle with h1 and h2, OK to empty slots, and the battle's start.
		static string ToBattle(string mission)
		{
			return "MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick " + mission + "\nwait 1\n"
				+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nModalPanel.okButton\nwait 25\n";
		}

		// The shipped save game with both heroes at that level.
		static string Login(int level)
		{
			return GameRun.ShippedReply("login").Replace("\"level\": 5,", "\"level\": " + level + ",").Replace("\"level\": 4,", "\"level\": " + level + ",");
		}

		[Fact]
		public void ABattleWonWithAutoplaySendsTheVictoryAndShowsTheReply()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("syncPlayer-levelEnter", GameRun.ShippedReply("syncPlayer-levelEnter"));
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"missionStars\", \"sub\": \"history-0-0\", \"quantity\": 3},"
					+ " {\"key\": \"currency\", \"sub\": \"gold\", \"quantity\": 77}], \"syncDB\": {\"gold\": 12577, \"gems\": 350, \"energy\": 25}}}}");

				// The first hero's turn by hand (a skill, then a tap on an enemy), then speed, the pause window and autoplay.
				// The mission's story shows first (the shipped story.pak has one for history-0-0) and is skipped.
				string output = run.RunHost(ToBattle("history-0-0") + "screen\nStoryScript.skipStory\nwait 5\n"
					+ "BattleManager.UI.BattleButton[Skill0].onClick\ntap Enemy-0\nwait 5\n"
					+ "SpeedButton.onClick\nscreen\nBattleManager.UI.LevelCanvas.ShowConfigCanvas true\nConfigWindow.Close\n"
					+ "AutoPlayButton.onClick\nwait 200\nscreen\nCore.UI.Windows.victory.VictoryWindow.onClick map\nwait 5\nscreen\n");

				Assert.Contains("[GameSparks] sent syncPlayer {\"levelEnter\":\"history-0-0\"", output);
				Assert.Contains("LevelCanvas/story/LeftPanel/leftTxt: The city is under attack. Follow me!", output.Split("StoryScript.skipStory")[0]);
				Assert.Contains("Speed/Label: x2", output);
				string claim = output.Split("[GameSparks] sent claimLevelReward ")[1].Split('\n')[0];
				Assert.Contains("\"level\":\"history-0-0\"", claim);
				Assert.Contains("\"completed\":100", claim);
				Assert.Contains("\"heroList\":\"{\\\"h1\\\":1,\\\"h2\\\":1}\"", claim);
				Assert.Contains("nodeVictory/resultText: Victory!", output);
				Assert.Contains("nodeVictory/gold: 12,577", output);
				Assert.Contains("Global MapScreen/mapGroup/map/history-0/Title: Chapter I: The City", output.Split("VictoryWindow.onClick")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ALostBattleOffersAContinueThenADeclinedOneEndsInDefeat()
		{
			using (var run = new GameRun())
			{
				// h1 alone at level 1, its nanochip without its bonus, in the mission's own scene (its group BG_220: two enemies
				// a wave), so that it loses again after the continue; the reply lowers the gems.
				run.Reply("login", Login(1).Replace("\"o\": [\"atk_23\", \"def_4\"]", "\"o\": []"));
				run.Reply("syncPlayer-levelEnter", GameRun.ShippedReply("syncPlayer-levelEnter").Replace("S1_City", "S2_City"));
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));
				run.Reply("continueGame", GameRun.ShippedReply("continueGame"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [], \"syncDB\": {\"gold\": 12577, \"gems\": 200, \"energy\": 20}}}}");

				string output = run.RunHost(ToBattle("history-0-2").Replace("HeroSelectionManager.OnHeroClick h2\n", "") + "AutoPlayButton.onClick\nwait 200\nscreen\nResurrectionDialog.OnBuyWithGems\nwait 200\nscreen\n"
					+ "ResurrectionDialog.OnCancelBuy\nwait 10\nscreen\n");

				string[] continues = output.Split("[Host] ResurrectionDialog.OnBuyWithGems");
				Assert.Contains("CanvasResurrection(Clone)/Dialog/gemsText: 10", continues[0]);
				Assert.Contains("[GameSparks] sent continueGame {\"Continues\":0", output);
				Assert.Contains("CanvasResurrection(Clone)/Dialog/gemsText: 20", continues[1]);
				string claim = output.Split("[GameSparks] sent claimLevelReward ")[1].Split('\n')[0];
				Assert.Contains("\"heroList\":\"{\\\"h1\\\":0}\"", claim);
				Assert.Contains("\"abandon\":0", claim);
				Assert.DoesNotContain("\"completed\":100", claim);
				Assert.Contains("nodeVictory/resultText: Defeat", output);
				Assert.Contains("nodeVictory/gems: 200", output);
				GameRun.NoErrors(output);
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

	}
}
