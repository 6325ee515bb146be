using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	// Jobs 3, 5, 10, 20, 21 and 29 for a player with the gym, alliance and arena open: the menu hub's every screen
	// and back, Characters to Fuse and the Gym and back, the locked hero in a fuse (the program in its own process,
	// on the shipped replies).
	public class UnlockedPlayerTests
	{
		// The shipped replies, with the save game at level 12 (gym and alliance open), 60,000 gold and chapter 1
		// played (arena open).
		static GameRun Unlocked()
		{
			var run = new GameRun();
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "GameSparks", "replies")))
				File.Copy(file, Path.Combine(run.RepliesDir, Path.GetFileName(file)));
			run.Reply("login", GameRun.ShippedReply("login").Replace("\"level\": 6, \"xp\": 80", "\"level\": 12, \"xp\": 80")
				.Replace("\"gold\": 12500", "\"gold\": 60000")
				.Replace("\"history\": [", "\"history\": [{\"stars\": 3, \"missions\": [{\"stars\": 3}], \"startTS\": 0, \"endTS\": 0}, "));
			return run;
		}


		// Each menu target and panel button opens its screen with its texts, and its own back or close shows the
		// menu with the save game again (and the screen no more).
		[Fact]
		public void EveryMenuScreenAndPanelOpensAndComesBackToTheMenu()
		{
			string[][] screens = {
				new[] { "MenuManager.OnClickButton Map", "MapManager.Back", "MapScreen/mapGroup/map/history-0/Title: Chapter I" },
				new[] { "MenuManager.OnClickButton Characters", "CharacterManager.Close", "CharacterUI/content/h2/level: 4" },
				new[] { "MenuManager.OnClickButton Fuse", "FuseManager.Close", "FuseScreen/hint: Choose the hero to power up" },
				new[] { "MenuManager.OnClickButton Creation", "CreationManager.Back", "substancesDialog/superCubeTiers: 3-5" },
				new[] { "MenuManager.OnClickButton Arena", "ArenaManager.Back", "ArenaScreen/seasonPanel/Header: Guest Hero" },
				new[] { "MenuManager.OnClickButton Gym", "GymManager.Close", "GymScreen/heroesContent/thor.blue/level: 5" },
				new[] { "MenuManager.OnClickButton Shop", "ShopManager.Back", "ShopManager/content/ShopItem(Clone)/title: Bag of gold" },
				new[] { "MenuManager.OnClickButton Market", "ShopManager.Back", "ShopManager/refresh/refreshCost: 20" },
				new[] { "MenuManager.OnClickButton BattleHUB", "BattleHubManager.Close", "battleHub/tower/lockInfo: Locked" },
				new[] { "MenuManager.inboxClick", "MenuManager.ClosePopUp inbox", "InboxManager/Content/InboxItem/message: New hero: Thor" },
				new[] { "MenuManager.questClick daily", "MenuManager.ClosePopUp quest", "q0_daily/title: Daily quests" },
				new[] { "MenuManager.rewardsClick", "MenuManager.ClosePopUp daily", "DailyRewardManager/Title: December daily rewards" },
				new[] { "MenuManager.ConfigClick", "MenuManager.ClosePopUp config", "PlayerConfigManager/playerLvl: 12" },
				new[] { "MenuManager.allianceClick", "AllianceManager.Close", "Runtime - AllianceCanvas/title: Alliance" },
				new[] { "MenuManager.ChatClick", "ChatCanvas.CloseMe", "message: Welcome to the alliance!" },
				new[] { "MenuManager.EventsClick null", "EventCanvas.Close", "EventCanvas/tabs/goldcave/label: Gold cave" },
				new[] { "MenuManager.ClockOfferClick null", "EventCanvas.Close", "EventCanvas/tabs/offer_weekend/label: Weekend offer" },
			};
			string commands = "";
			foreach (string[] screen in screens)
				commands += screen[0] + "\nwait 2\nscreen\n" + screen[1] + "\nwait 2\nscreen\n";

			using (var run = Unlocked())
			{
				string output = run.RunHost(commands);
				string[] shown = output.Split("[Host] waited 2 s");

				for (int i = 0; i < screens.Length; i++)
				{
					Assert.Contains(screens[i][2], shown[2 * i + 1]);
					Assert.DoesNotContain(screens[i][2], shown[2 * i + 2].Split("[Host] ")[0]);
					Assert.Contains("MenuManager/goldCounter: 60,000", shown[2 * i + 2]);
					Assert.Contains("MenuManager/playerLvl: 12", shown[2 * i + 2]);
				}
				GameRun.NoErrors(output);
			}
		}

		// Power up and train from the hero info open Fuse (that hero chosen) and the Gym, and their close comes back to
		// the roster with that hero.
		[Fact]
		public void PowerUpAndTrainFromCharactersComeBackToCharacters()
		{
			using (var run = Unlocked())
			{
				string output = run.RunHost("MenuManager.OnClickButton Characters\nwait 2\nCharacterMenuItem[h2].button\n"
					+ "CharacterManagerInfo.powerUpHero\nwait 2\nscreen\nFuseManager.Close\nwait 2\nscreen\n"
					+ "CharacterManagerInfo.trainHero\nwait 2\nscreen\nGymManager.Close\nwait 2\nscreen\n");
				string[] shown = output.Split("[Host] waited 2 s");

				Assert.Contains("FuseScreen/lvlCurrent: 4", shown[2]);
				Assert.Contains("FuseScreen/hint: Choose the heroes to fuse into it", shown[2]);
				Assert.Contains("CharacterUI/nameTxt: Bowman", shown[3]);
				Assert.DoesNotContain("FuseScreen", shown[3]);
				Assert.Contains("GymScreen/heroesContent/bowman.dark/level: 4", shown[4]);
				Assert.Contains("CharacterUI/nameTxt: Bowman", shown[5]);
				Assert.DoesNotContain("GymScreen", shown[5]);
				GameRun.NoErrors(output);
			}
		}

		// A locked hero (the shipped h3, hotgirl.green) is not taken as fuse material: the code's message shows and the
		// power up still has no material.
		[Fact]
		public void ALockedHeroIsNoFuseMaterial()
		{
			using (var run = Unlocked())
			{
				string output = run.RunHost("MenuManager.OnClickButton Fuse\nwait 2\nButtonEx[thor.blue].OnPointerClick null\n"
					+ "ButtonEx[hotgirl.green].OnPointerClick null\nscreen\n");

				Assert.Contains("ModalPanel/modalText: This hero is locked. Unlock it to use it in a fuse.", output);
				Assert.Contains("FuseScreen/powerUpCostText: 0", output);
				Assert.DoesNotContain("FuseScreen/NextInfo/", output);
				GameRun.NoErrors(output);
			}
		}

		// With a clan made, its chests list their rewards by level, the chest info lists where points come from and goes
		// there (the normal campaign's row on the normal map, from a save at intense), and the alliance ranking lists the
		// top alliances; an inbox chest shows its rewards one at a time.
		[Fact]
		public void AllianceChestsAndRankingAndAnInboxChestShowTheirRewards()
		{
			using (var run = Unlocked())
			{
				run.Reply("login", File.ReadAllText(Path.Combine(run.RepliesDir, "login.json")).Replace("\"difficulty\": 0", "\"difficulty\": 1"));
				run.Reply("ClanManager-CreateClan", GameRun.ShippedReply("ClanManager-CreateClan").Replace("\"clanPoints\": {", "\"clanPoints\": {\"history_0\": [5, 10], "));
				run.Reply("claimInbox-in3", GameRun.ShippedReply("claimInbox-in3").Replace("\"quantity\": 15}", "\"quantity\": 15}, {\"key\": \"hero\", \"sub\": \"bowman_dark\", \"quantity\": 1}"));
				string output = run.RunHost("MenuManager.allianceClick\nwait 1\nAllianceManager.CreateAlliance\n"
					+ "UnityEngine.UI.InputField[nameInput].set_text Owls\nAllianceCreateManager.CheckName Owls\nwait 1\n"
					+ "UnityEngine.UI.InputField[infoInput].set_text Hi\nAllianceCreateManager.CreateAlliance\nwait 1\n"
					+ "AllianceMsgManager.OpenAllianceMainPanel allianceCreation False\n"
					+ "AllianceManager.OpenRanking\nwait 1\nscreen\nAllianceManager.Close\n"
					+ "AllianceManager.OpenChestRewards\nwait 1\nscreen\nAllianceManager.OpenChestInfo\nwait 1\nscreen\n"
					+ "ChestRewardManager.GoTo Arena\nwait 2\nscreen\nArenaManager.Back\nwait 2\n"
					+ "MenuManager.inboxClick\nInboxManager.OnClickItem Arena\nwait 1.5\nscreen\nTooltipReward.Close\nwait 1\nscreen\n"
					+ "TooltipReward.Close\nwait 1.5\nscreen\n"
					+ "MenuManager.allianceClick\nwait 1\nAllianceManager.OpenChestInfo\nwait 1\nChestRewardManager.GoTo normal\nwait 2\n"
					+ "MapManager.onClick history-0\nwait 1\nscreen\n");
				string[] shown = output.Split("[Host] waited ");

				Assert.Contains("chestRewardsGO/content/template(Clone)/chestLvlText: Level 2", shown[5]);
				Assert.Contains("randomContent/template(Clone)/descriptionText: X-Cube", shown[5]);
				Assert.Contains("chestInfoGO/rContent/rTemplate(Clone)/amount: 20-40", shown[6]);
				Assert.Contains("[GameSparks] sent ArenaManager {\"command\":\"getRanking_TopAlliances\"", output);
				Assert.Contains("rankingContent/itemTemplate(Clone)/userName: Wolves", shown[4]);
				Assert.Contains("ArenaScreen/seasonPanel/Header: Guest Hero", shown[7]);
				Assert.Contains("TMP-CanvasToolTipReward/header: Gold  x800", shown[9]);
				Assert.Contains("TMP-CanvasToolTipReward/header: Gems  x15", shown[10]);
				Assert.Contains("TMP-CanvasToolTipReward/heroWindow/heroName: Bowman", shown[11]);
				Assert.Contains("TMP-CanvasToolTipReward/heroWindow/hp: 635", shown[11]);
				Assert.Contains("MissionPanel/instances/history-0-0/MissionText: First steps", shown[15]);
				GameRun.NoErrors(output);
			}
		}

		// The shop's counters show the save game's gold, gems, keys and (in the tower shop) tower coins, and follow a
		// purchase's reply.
		[Fact]
		public void TheShopsCountersShowTheSaveGameAndFollowAPurchase()
		{
			using (var run = Unlocked())
			{
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"towerCoins\": 0", "\"towerCoins\": 500"));
				run.Reply("buyItem", GameRun.ShippedReply("buyItem").Replace("\"towerCoins\": 0", "\"towerCoins\": 500"));
				run.Reply("TowerManager-buy", GameRun.ShippedReply("TowerManager-buy").Replace("\"towerCoins\": 0", "\"towerCoins\": 380"));

				string output = run.RunHost("MenuManager.OnClickButton Shop\nwait 1\nscreen\n"
					+ "ButtonEx[Energy refill].OnPointerClick null\nUnityEngine.UI.Button[okButton].OnPointerClick null\nwait 1\nscreen\n"
					+ "UnityEngine.UI.Button[okButton].OnPointerClick null\nButtonEx[tower].OnPointerClick null\nwait 1\nscreen\n"
					+ "ButtonEx[Energy].OnPointerClick null\nUnityEngine.UI.Button[okButton].OnPointerClick null\nwait 1\nscreen\n");
				string[] shown = output.Split("[Host] waited 1 s");

				Assert.Contains("Runtime - ShopManager/goldCounter: 12,500", shown[1]);
				Assert.Contains("Runtime - ShopManager/gemCounter: 350", shown[1]);
				Assert.Contains("Runtime - ShopManager/keyCounter: 0", shown[1]);
				Assert.DoesNotContain("towerCounter", shown[1]);
				Assert.Contains("Runtime - ShopManager/gemCounter: 320", shown[2]);
				Assert.Contains("Runtime - ShopManager/towerCounter: 500", shown[3]);
				Assert.Contains("Runtime - ShopManager/towerCounter: 380", shown[4]);
				GameRun.NoErrors(output);
			}
		}
	}
}
