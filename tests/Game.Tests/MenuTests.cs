/*
 * Runs the game host on scripted commands to check the main menu, the battle hub, the energy
 * timer, locked modes, a return from the background and the startup pop-ups, all by reading the
 * host's log. Each test queues replies by request name on a GameRun, runs one script with RunHost
 * and cuts the log at the "waited" lines, so each part holds what followed one wait. The host
 * prints each command's own line after what that command logged, and the pop-up order test
 * compares positions on that basis.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Jobs 3, 4 and 30: the menu hub, the battle hub, the HUD (the program in its own process, on the test's replies).
	public class MenuTests
	{
		[Fact]
		public void TheMenuAppliesItsStartRepliesAndComesBackFromAScreenWithTheSaveGame()
		{
			using (var run = new GameRun())
			{
				// The gold is set to 4321 so that the counter's 4,321 can only have come from this
				// edited login and not the shipped 12,500.
				run.Reply("login", ArenaUnlocked(GameRun.ShippedReply("login")).Replace("\"gold\": 12500", "\"gold\": 4321"));
				run.Reply("checkSignupBonus", "{\"inbox\": {\"creationTS\": \"1764000000000\", \"list\": [{\"uid\": \"b1\", \"key\": \"currency\", \"sub\": \"gems\", \"quantity\": 5}]}}");
				run.Reply("ArenaManager-menuInfo", "{\"result\": {\"data\": {\"arena\": {\"info\": {\"safeInfo\": {\"fillStatus\": 1}}, \"logs\": {\"defenses\": {}}}}}}");
				run.Reply("checkStatus", "{\"result\": {\"data\": {\"market\": {\"nextUpdateTS\": 1764000000, \"list\": []}}}}");
				run.Reply("ClanManager-MenuInfo", "{\"result\": {\"data\": {\"clan\": {\"teamId\": \"t1\", \"extraData\": {\"joinRequests\": {\"p9\": {}}}}}}}");
				run.Reply("getFriends", GameRun.ShippedReply("getFriends"));

				// LoadSceneAsync loads the Menu scene again after Artefacts; screens[3] checks
				// that the rebuilt menu keeps the login's gold and level.
				string output = run.RunHost("wait 1\nscreen\nMenuManager.OnClickButton Artefacts\nwait 1\nscreen\n"
					+ "Core.Network.NetworkManager.LoadSceneAsync Menu false 0\nwait 1\nscreen\n");
				// Part 0 is the log before the first wait, so parts 1 to 3 follow the three waits.
				string[] screens = output.Split("[Host] waited 1 s");

				Assert.Contains("MenuManager/goldCounter: 4,321", screens[1]);
				Assert.Contains("MenuManager/gemCounter: 350", screens[1]);
				Assert.Contains("MenuManager/inboxMark: !", screens[1]);           // checkSignupBonus: the inbox
				Assert.Contains("MenuManager/tooltip_SafeBox: Safe", screens[1]);  // ArenaManager{menuInfo}: the safe's fill
				Assert.Contains("MenuManager/shopMark: !", screens[1]);            // checkStatus: the market
				Assert.Contains("MenuManager/allianceMark: !", screens[1]);        // ClanManager{MenuInfo}: a join request
				Assert.DoesNotContain("MenuManager/", screens[2]);                 // the Artefacts screen (blank) is open
				Assert.Contains("MenuManager/goldCounter: 4,321", screens[3]);
				Assert.Contains("MenuManager/playerLvl: 6", screens[3]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TheBattleHubShowsEachModesLockAndTimerAndItsCellOpensTheMap()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string output = run.RunHost("MenuManager.OnClickButton BattleHUB\nscreen\nMenuManager.OnClickButton BattleHUB_Map\nwait 1\nscreen\n");
				// Part 1 runs from the BattleHUB echo to the BattleHUB_Map echo, so it holds the
				// hub's screen dump.
				string hub = output.Split("[Host] MenuManager.OnClickButton")[1];

				Assert.Contains("MenuManager/battleHub/map/headerLabel: Map", hub);
				Assert.DoesNotContain("battleHub/map/lockInfo", hub);
				Assert.Contains("MenuManager/battleHub/tower/lockInfo: Locked", hub);
				Assert.Contains("MenuManager/battleHub/arena/lockInfo: Locked", hub);
				Assert.Contains("MenuManager/battleHub/atlantis/timerLabel: <color=#99ffaa>Opens in</color>", hub);
				// One second after the map cell is clicked no MenuManager path is left, so the map
				// has replaced the menu.
				Assert.DoesNotContain("MenuManager/", output.Split("[Host] waited 1 s")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TheEnergyTimerRunsOutSendsSyncPlayerAndShowsTheReply()
		{
			using (var run = new GameRun())
			{
				// nextEnergy is moved earlier so that the energy timer runs out during the
				// ten-second wait and syncPlayer is sent.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"nextEnergy\": 1765000300", "\"nextEnergy\": 1765000004"));
				// The sync reply raises energy to 27 and the player level to 7, which brings up
				// the level-up overlay.
				run.Reply("syncPlayer", "{\"result\": {\"data\": {\"syncDB\": {\"gold\": 13000, \"gems\": 360, \"energy\": 27, \"arenaTickets\": 4, \"slots\": 20, "
					+ "\"timers\": {\"nextEnergy\": 1765000334}, \"playerLevelInfo\": {\"level\": 7, \"xp\": 0}}}}}");

				string output = run.RunHost("screen\nwait 10\nscreen\nLevelUpCanvas.Close\nwait 2\nscreen\n");
				// Three parts: before the first wait, after it with the overlay open, and after
				// the overlay is closed.
				string[] steps = output.Split("[Host] waited");
				string before = steps[0], after = steps[1], closed = steps[2];

				Assert.Contains("MenuManager/energyPanel/currentEnergyText: 25", before);
				Assert.DoesNotContain("Runtime - LevelUp", before);
				Assert.Contains("MenuManager/energyPanel/currentEnergyText: 27", after);
				Assert.Contains("MenuManager/energyPanel/timerText: 05:2", after);
				Assert.Contains("Runtime - LevelUp/textLevel: 7", after);
				Assert.Contains("MenuManager/playerLvl: 7", after);
				Assert.Contains("MenuManager/goldCounter: 12,500", after);   // the level-up overlay holds the counters
				Assert.Contains("MenuManager/goldCounter: 13,000", closed);  // until it closes
				Assert.Contains("MenuManager/gemCounter: 360", closed);
				Assert.DoesNotContain("Runtime - LevelUp", closed);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ALockedModeShowsItsLockMessageAndOpensNothing()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string output = run.RunHost("MenuManager.OnClickButton Gym\nwait 1\nscreen\n");

				Assert.Contains("Global - ModalPanel/modalText: The gym unlocks at level 8.", output);
				Assert.Contains("MenuManager/goldCounter: 12,500", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ABackgroundPastMaxBackgroundRestartsAndLogsInAgainAShorterOneDoesNot()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));

				// The 590-second pause stays under the limit and the 700-second one passes it.
				// Part 0 covers the first pause, part 1 the first wait and the second pause, and
				// part 2 the login that follows.
				string output = run.RunHost("pause 590\nwait 3\nscreen\npause 700\nwait 3\nscreen\n");
				string[] steps = output.Split("[Host] waited 3 s");

				Assert.DoesNotContain("RestartGameAndClearCache", steps[0]);        // gameConfig.maxBackground is 600 s
				Assert.Contains("MenuManager/energyPanel/currentEnergyText: 26", steps[1]);  // the timer ran out in the background
				Assert.Contains("RestartGameAndClearCache", steps[1]);
				Assert.Contains("MenuManager/energyPanel/timerText: 05:0", steps[2]);   // logged in again: the login's timer
				Assert.Contains("MenuManager/energyPanel/currentEnergyText: 25", steps[2]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TheStartupPopUpsOpenOneAtATimeDailyThenEventsThenQuests()
		{
			using (var run = new GameRun())
			{
				// The status edit leaves a daily reward unclaimed so the daily pop-up opens at
				// start, and the PCL value turns on the startup quests and events; it is escaped
				// twice because it is JSON inside a JSON string.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"status\": [2, 0", "\"status\": [2, 1")
					.Replace("\"PCL\": \"{}\"", "\"PCL\": \"{\\\"showStartupQuests\\\": \\\"1\\\", \\\"showStartupEvents\\\": \\\"2\\\"}\""));

				string output = run.RunHost("screen\nMenuManager.ClosePopUp daily\nMenuManager.ClosePopUp events\nscreen\n");
				// the host prints a command's line after what the command logged
				int daily = output.IndexOf("OPEN DAILY"), menu = output.IndexOf("[Host] menu started");
				int dailyPanel = output.IndexOf("MenuManager/DailyRewardManager/"), events = output.IndexOf("OPEN EVENTS");
				int closeDaily = output.IndexOf("[Host] MenuManager.ClosePopUp"), quest = output.IndexOf("OPEN QUEST");
				int closeEvents = output.LastIndexOf("[Host] MenuManager.ClosePopUp");

				// Daily opens before the menu reports started, the first screen dumps its panel,
				// and events opens after that but before the first ClosePopUp echo, which by the
				// echo rule belongs to closing daily.
				Assert.True(daily >= 0 && daily < menu && menu < dailyPanel && dailyPanel < events && events < closeDaily, output);
				// The quest pop-up opens while events is being closed, before that command's echo.
				Assert.True(closeDaily < quest && quest < closeEvents, output);
				Assert.Contains("MenuManager/QuestManager/", output.Substring(closeEvents));
				GameRun.NoErrors(output);
			}
		}

		// A second history chapter: the arena (unlocks.arena chapter_1) is open.
		static string ArenaUnlocked(string login)
		{
			// Appends a second chapter entry, found by the closing text of the first; if the
			// shipped login lacks that text, Replace leaves it unchanged.
			return login.Replace("\"endTS\": 0}]", "\"endTS\": 0}, {\"stars\": 0, \"missions\": [], \"startTS\": 0, \"endTS\": 0}]");
		}

	}
}
