/*
 * Drives the arena through GameRun: each test registers the login and arena server replies by key,
 * runs a host script of commands and waits, and checks the text the game printed. Arena and
 * UnlockedLogin build the run from the shipped replies with one played campaign chapter added, and
 * a test may replace a reply before or between RunHost calls so the next start sees new data.
 * Screens cuts the output into the dumps of each Screen step in script order, so an assertion
 * names the step by index. Every test ends with GameRun.NoErrors on all the output it ran.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
	// GameRun sets the process's data and replies folders, which a test that starts the game in this process reads:
	// these tests run apart from the others.
	[CollectionDefinition("Arena", DisableParallelization = true)]
	public class ArenaCollection { }

	// Jobs 18, 19, 29: the arena, the artefacts screen and the reward chests, from the host start.
	[Collection("Arena")]
	public class ArenaTests
	{
		/// <summary>
		/// Clicks the menu's Arena button and waits 3 before the next command, giving the arena
		/// time to load.
		/// </summary>
		const string Open = "MenuManager.OnClickButton Arena\nwait 3\n";
		// `wait 0` marks where the next `screen` output starts (Screens).
		const string Screen = "wait 0\nscreen\n";

		[Fact]
		public void TheArenaShowsTheServersArenaSavesDefendersAndLeadsADuelToTeamSelection()
		{
			using (var run = Arena())
			{
				string output = run.RunHost(Open + Screen + "UnityEngine.GameObject.Find statusEndGO\n"
					+ "ArenaManager.SetDefenders False\nArenaManager.OnHeroClick thor.blue\nwait 2\n" + Screen
					+ "ArenaManager.SetDefenders True\nUnityEngine.UI.Button[okButton].OnPointerClick null\nwait 2\n" + Screen
					+ "ArenaManager.OpenEnemies\nwait 2\n" + Screen + "MatchupManagerV2.clickRefresh\nwait 2\n" + Screen
					+ "MatchupManagerV2.OnClickBattle\nwait 2\n" + Screen);
				// screens[0] is the arena as opened, [1] the hero list while choosing defenders,
				// [2] after the OK that saves them, [3] the enemies, [4] after a refresh and [5]
				// team selection after OnClickBattle.
				string[] screens = Screens(output);

				Assert.Contains("seasonPanel/RankScore: 12", screens[0]);
				Assert.Contains("seasonPanel/GamesRemaining: 35", screens[0]);
				// The shipped season (seasonID 3, 10 days) has ended: the panel shows it closed.
				Assert.DoesNotContain("seasonPanel/TimeOut: Ends in", screens[0]);
				Assert.Contains("[Host] UnityEngine.GameObject.Find = statusEndGO", output);
				// Capitalised tags such as [Warning] or [Host] never match, since the first letter
				// inside the brackets must be lower case.
				Assert.DoesNotMatch(@"\[[a-z]\w*\]", screens[0]); // no key missing from the language file, as [seasonClosed]
				Assert.Contains("arenaTicketPanel/currentTicketsText: 4", screens[0]);
				// The hero list is absent on opening and only appears in screens[1], after
				// SetDefenders False and a hero click.
				Assert.DoesNotContain("uiHeroes", screens[0]);
				Assert.Contains("uiHeroes/heroesContent/thor.blue/level: 5", screens[1]);
				// Saving defenders is a log line, not part of a dump, so it is searched in the
				// whole output.
				Assert.Contains("Saving defenders", output);
				Assert.DoesNotContain("uiHeroes", screens[2]);
				Assert.Contains("matchupManager/playerMMR: 1,250", screens[3]);
				Assert.Contains("matchupManager/enemyName: Rival Lancer", screens[3]);
				// After clickRefresh the enemies show Iron Duchess, and the battle in screens[5]
				// is against her.
				Assert.Contains("matchupManager/enemyName: Iron Duchess", screens[4]);
				Assert.Contains("heroSelectionManager/mission: Iron Duchess", screens[5]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void LogRevengeRankingSafeBackToTheMenuAndAgain()
		{
			using (var run = Arena())
			{
				// The two Backs after the safe step out of the safe and then the arena, so
				// screens[6] is the main menu; Open then loads the arena once more for screens[7].
				string output = run.RunHost(Open
					+ "ArenaManager.OpenLog\nwait 2\n" + Screen + "LogManager.OnClickRevenge Night\nwait 1\n" + Screen + "HeroSelectionManager.Close\nArenaManager.Back\n"
					+ "ArenaManager.OpenRanking\nwait 2\n" + Screen + "RankingManagerV2.SetTab 2\nwait 2\n" + Screen + "RankingManagerV2.SetTab 1\nwait 2\n" + Screen
					+ "ArenaManager.Back\n"
					+ "ArenaManager.OpenSafe\nwait 1\nCore.SafeManager.CollectGold\nwait 1\nUnityEngine.UI.Button[cancelButton].OnPointerClick null\nwait 2\n" + Screen
					+ "ArenaManager.Back\nArenaManager.Back\nwait 3\n" + Screen + "wait 20\n" + Open + Screen);
				// screens: [0] log, [1] revenge team selection, [2] first ranking, [3] tab 2, [4]
				// tab 1, [5] safe after collecting and Cancel, [6] menu, [7] the arena reopened.
				string[] screens = Screens(output);

				Assert.Contains("logContent/template(Clone)/opponentName: Night Raider", screens[0]);
				Assert.Contains("heroSelectionManager/mission: Night Raider", screens[1]);
				Assert.Contains("rankingContent/itemTemplate(Clone)/userName: Top Gun", screens[2]);
				// Each tab shows its own reply's rows, also when shown again from the kept ranking.
				Assert.Contains("top50/rankingContent/itemTemplate(Clone)/userName: Queen Bee", screens[3]);
				// Top Gun is a MyRank row (screens[4]) and Queen Bee a Top50 row, so each tab must
				// drop the other's rows.
				Assert.DoesNotContain("Top Gun", screens[3]);
				Assert.Contains("myRank/rankingContent/itemTemplate(Clone)/userName: Top Gun", screens[4]);
				Assert.DoesNotContain("Queen Bee", screens[4]);
				// After CollectGold the safe reads 0 of its 6,000.
				Assert.Contains("safeManager/currentGoldText: 0/6,000", screens[5]);
				Assert.Contains("MenuManager/playerName", screens[6]);
				Assert.DoesNotContain("ArenaScreen", screens[6]);
				// Loading the arena again (as a duel's end does) shows the server's arena anew.
				Assert.Contains("seasonPanel/RankScore: 12", screens[7]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ArtefactsAreLockedBelowTheSelloLevelElseTheirScreenLoads()
		{
			// Level 4 through the levelInfo text, one below the level 5 that the lock modal names.
			using (var run = Arena("\"levelInfo\": {\"level\": 4"))
			{
				string locked = run.RunHost(Open + "ArenaManager.OpenArtefacts\nwait 1\n" + Screen);
				// Replaces the login reply for the next RunHost, which starts the game again at
				// level 6; the arena replies registered by Arena stay as they were.
				run.Reply("login", UnlockedLogin("\"levelInfo\": {\"level\": 6"));
				string open = run.RunHost(Open + "ArenaManager.OpenArtefacts\nwait 3\n" + Screen);

				Assert.Contains("ModalPanel/modalText: The artefacts unlock at level 5.", Screens(locked)[0]);
				// The second run's dump is empty: neither the lock modal nor any of the arena's
				// panels is listed.
				Assert.Equal("", Screens(open)[0].Trim());
				GameRun.NoErrors(locked + open);
			}
		}

		[Fact]
		public void OpenChestsShowsTheSeasonChestsOfTheDivisions()
		{
			using (var run = Arena())
			{
				// OpenChests 2 lists the Silver division's chests in screens[0]; Back closes them,
				// so screens[1] has no chestsManager.
				string output = run.RunHost(Open + "ArenaManager.OpenArenaRewards\nwait 1\nArenaManager.OpenChests 2\nwait 1\n" + Screen + "ArenaManager.Back\nwait 1\n" + Screen);
				string[] screens = Screens(output);

				Assert.Contains("chestsManager/content/template(Clone)/arenaTitle: Silver division", screens[0]);
				Assert.Contains("randomContent/template(Clone)/descriptionText: Gems", screens[0]);
				Assert.DoesNotContain("chestsManager", screens[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TheSafeSaysSoWhenEmptyOrHonorIsShortAndUpgradesWithEnough()
		{
			using (var run = Arena())
			{
				// Sets lastCollectTS to 2000000000 instead of 0 in the shipped getArena reply;
				// with that value CollectGold finds nothing to collect. The edited reply stays
				// registered for the second run as well.
				run.Reply("ArenaManager-getArena", GameRun.ShippedReply("ArenaManager-getArena").Replace("\"lastCollectTS\": 0", "\"lastCollectTS\": 2000000000"));
				// Screens(empty) holds [0] after the collect and [1] after an upgrade attempt with
				// the login's honor of 0.
				string empty = run.RunHost(Open + "ArenaManager.OpenSafe\nwait 1\nCore.SafeManager.CollectGold\n" + Screen + "Core.SafeManager.UpgradeSafe\n" + Screen);
				// Second run: honor raised from 0 to 5000 for the upgrade, after which the safe
				// shows an upgrade cost of 3,000.
				run.Reply("login", UnlockedLogin("\"levelInfo\": {\"level\": 6", "\"honor\": 0", "\"honor\": 5000"));
				string upgraded = run.RunHost(Open + "ArenaManager.OpenSafe\nwait 1\nCore.SafeManager.UpgradeSafe\nwait 2\n" + Screen);

				Assert.Contains("ModalPanel/modalText: The safe is empty.", Screens(empty)[0]);
				Assert.Contains("ModalPanel/modalText: Not enough honor.", Screens(empty)[1]);
				Assert.Contains("safeManager/upgradeCostText: 3,000", Screens(upgraded)[0]);
				GameRun.NoErrors(empty + upgraded);
			}
		}

		[Fact]
		public void DefendersNeedOneAndEmptySlotsAskFirst()
		{
			using (var run = Arena())
			{
				// A tap on a defender's model (h1, thor.blue) takes it out again.
				string output = run.RunHost(Open + "ArenaManager.SetDefenders False\nArenaManager.OnHeroClick thor.blue\nwait 2\ntap h1\nwait 1\n"
					+ "ArenaManager.SetDefenders True\n" + Screen
					+ "UnityEngine.UI.Button[okButton].OnPointerClick null\nArenaManager.OnHeroClick bowman.dark\nwait 1\nArenaManager.SetDefenders True\n" + Screen);
				// screens[0]: saving with no defender after thor.blue was picked and tapped off;
				// screens[1]: saving with only bowman.dark, after OK closed the first modal.
				string[] screens = Screens(output);

				Assert.Contains("ModalPanel/modalText: Choose at least one defender.", screens[0]);
				Assert.Contains("ModalPanel/modalText: Some defender slots are empty. Save anyway?", screens[1]);
				// No save happened: the first attempt had no defender and the second stopped at
				// the question, which the script never answers.
				Assert.DoesNotContain("Saving defenders", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void WithoutTicketsADuelAsksToRecharge()
		{
			using (var run = Arena())
			{
				// syncPlayer now answers with 0 arenaTickets in its syncDB, and the test expects
				// the recharge question instead of a battle.
				run.Reply("syncPlayer", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"enterLevel\", \"sub\": \"online\", \"quantity\": -1}],"
					+ " \"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 25, \"arenaTickets\": 0, \"slots\": 20}}}}");
				string output = run.RunHost(Open + "ArenaManager.OpenEnemies\nwait 2\nMatchupManagerV2.OnClickBattle\nwait 2\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight False\nwait 3\n" + Screen);

				Assert.Contains("ModalPanel/modalText: You have no arena tickets left. Buy more?", Screens(output)[0]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void MissingTicketsAreRefilledByTheServerWhenTheirTimerIsDue()
		{
			using (var run = Arena())
			{
				// The login starts with 2 tickets, while syncPlayer answers with 3 and a
				// nextArenaTicket timer.
				run.Reply("login", UnlockedLogin("\"levelInfo\": {\"level\": 6", "\"arenaTickets\": 4,", "\"arenaTickets\": 2,"));
				run.Reply("syncPlayer", "{\"result\": {\"data\": {\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 25, \"arenaTickets\": 3, \"slots\": 20,"
					+ " \"timers\": {\"nextArenaTicket\": 2000000000}}}}}");
				string output = run.RunHost(Open + Screen);

				// 3, not the login's 2: the panel shows the count from the syncPlayer reply.
				Assert.Contains("arenaTicketPanel/currentTicketsText: 3", Screens(output)[0]);
				GameRun.NoErrors(output);
			}
		}

		// A run whose save game has the arena unlocked (chapter 1 in the campaign history), on the shipped arena replies.
		// A duel: team selection enters the online level (syncPlayer{levelEnter: online}, the reply's match), the battle
		// in the Online scene sends its end with the match, and its end action brings the arena back.
		[Fact]
		public void ADuelIsFoughtInTheOnlineSceneAndItsEndReturnsToTheArena()
		{
			using (var run = Arena())
			{
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));
				run.Reply("syncPlayer-online", GameRun.ShippedReply("syncPlayer-online"));
				// A claimLevelReward reply with an empty rewards list, enough for the duel's end
				// to be claimed.
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [], \"syncDB\": {\"gold\": 12800, \"gems\": 350, \"energy\": 25}}}}");

				// ModalPanel.okButton accepts the modal a one-hero team raises (as in the campaign
				// tests), wait 30 lets the Online scene start, and the endOnlineMatch action ends
				// the battle.
				string output = run.RunHost(Open + "ArenaManager.OpenEnemies\nwait 2\nMatchupManagerV2.OnClickBattle\nwait 2\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nModalPanel.okButton\nwait 30\n"
					+ "BattleManager.BattleManager.OnAction endOnlineMatch\nwait 10\n" + Screen);

				Assert.Contains("[GameSparks] sent syncPlayer {\"levelEnter\":\"online\",\"rivalID\":\"rival-0001\"", output);
				Assert.Contains("<color=purple>Online Arena -> Init</color>", output);
				// Takes the claim's JSON: the text after the first "[GameSparks] sent
				// claimLevelReward " up to the end of that line; indexing [1] throws if no claim
				// was sent.
				string claim = output.Split("[GameSparks] sent claimLevelReward ")[1].Split('\n')[0];
				Assert.Contains("\"arenaMatchID\":\"match-0001\"", claim);
				Assert.Contains("\"level\":\"online\"", claim);
				// The last dump is the arena again, loaded by the duel's end action.
				Assert.Contains("seasonPanel/RankScore: 12", Screens(output).Last());
				GameRun.NoErrors(output);
			}
		}

		/// <summary>
		/// Starts a run with a level-6 login (or the given levelInfo text) and the shipped reply
		/// for each ArenaManager key the arena may ask for.
		/// </summary>
		static GameRun Arena(string levelInfo = null)
		{
			var run = new GameRun();
			// The default replaces the shipped level-6 text with itself, so the level stays as
			// shipped.
			run.Reply("login", UnlockedLogin(levelInfo ?? "\"levelInfo\": {\"level\": 6"));
			foreach (string key in new[] { "getArena", "getMatches", "getLog", "getRanking_MyRank", "getRanking_Top50", "getNPCRivals", "collectSafe", "upgradeSafe" })
				run.Reply("ArenaManager-" + key, GameRun.ShippedReply("ArenaManager-" + key));
			return run;
		}

		/// <summary>
		/// Inserts one played chapter (3 stars, one 3-star mission) at the start of the history
		/// array, swaps in levelInfo, then optionally replaces replaced with by; string.Replace
		/// changes every match and does nothing when the text is missing, so each edit depends on
		/// the shipped login's exact spacing.
		/// </summary>
		static string UnlockedLogin(string levelInfo, string replaced = null, string by = null)
		{
			const string history = "\"history\": [";
			string login = GameRun.ShippedReply("login")
				.Replace(history, history + "{\"stars\": 3, \"missions\": [{\"stars\": 3}], \"startTS\": 0, \"endTS\": 0}, ")
				.Replace("\"levelInfo\": {\"level\": 6", levelInfo);
			// Example: UnlockedLogin with "\"honor\": 0" and "\"honor\": 5000" gives the unlocked
			// login with 5000 honor; with replaced null the login is returned as built.
			return replaced == null ? login : login.Replace(replaced, by);
		}

		// The output of each `screen` command (after its `wait 0` mark), in order.
		static string[] Screens(string output)
		{
			var screens = new System.Collections.Generic.List<string>();
			System.Text.StringBuilder current = null;
			foreach (string line in output.Split('\n'))
			{
				// Every "[Host] " line ends the dump being collected; only "[Host] waited 0 s",
				// which `wait 0` prints, starts a new one. Example: "[Host] waited 0 s\nA\n[Host]
				// x\nB" gives one screen, A plus a line break, and B is dropped.
				if (line.StartsWith("[Host] "))
				{
					if (current != null) screens.Add(current.ToString());
					current = line.StartsWith("[Host] waited 0 s") ? new System.Text.StringBuilder() : null;
				}
				else if (current != null) current.AppendLine(line);
			}
			// A dump still open at the end of the output is kept as well.
			if (current != null) screens.Add(current.ToString());
			return screens.ToArray();
		}

	}
}
