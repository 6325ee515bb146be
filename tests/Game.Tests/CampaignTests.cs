/*
 * Plays the campaign map, its special maps, Atlantis, quick loot and the tower through host
 * scripts on a GameRun, checking the whole output text rather than separate screens. Run registers
 * the shipped login (or an edited one) and syncPlayer reply; a test then adds replies for the
 * calls its script leads to, such as syncPlayer-levelEnter built by EnterLevel. UnlockedLogin
 * edits the shipped login text to raise the level and open more chapters and maps. Where a check
 * must hold only after a step, the test cuts the output at that command's "[Host]" echo with
 * Substring.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Jobs 12-16: the campaign map, team selection, the special maps and Atlantis, through the host's commands.
	public class CampaignTests
	{
		/// <summary>
		/// Opens the map, chapter history-0 and its first mission history-0-1, waiting after each,
		/// which lands on team selection for that mission.
		/// </summary>
		const string OpenMission = "MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-1\nwait 1\n";

		/// <summary>
		/// Builds a syncPlayer reply whose enterLevel reward names the scene and quantity, with
		/// fixed syncDB values (21 energy). With ("S2_City", 1) that scene loads after Fight; with
		/// -1 the tests expect the energy modal and no scene.
		/// </summary>
		static string EnterLevel(string scene, int quantity)
		{
			return "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"enterLevel\", \"sub\": \"" + scene + "\", \"quantity\": " + quantity + "}], "
				+ "\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 21, \"arenaTickets\": 4, \"slots\": 20}}}}";
		}

		// The shipped save game at that level, with history chapters 0-5 played, the cosmus chapter open (its timer
		// running) and the flying island open.
		static string UnlockedLogin(int level)
		{
			// One played chapter: 3 stars and one 3-star mission.
			string chapter = "{\"stars\": 3, \"missions\": [{\"stars\": 3}], \"startTS\": 0, \"endTS\": 0}";
			// Writes the level into levelInfo, puts five played chapters before every "endTS": 0}]
			// closing bracket (the end of the history array), follows the array with cosmus and
			// flyingIsland lists and puts the cosmus-0 timer first in timers. UnlockedLogin(20)
			// thus reads "level": 20 with six history chapters.
			return GameRun.ShippedReply("login")
				.Replace("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": " + level)
				.Replace("\"startTS\": 0, \"endTS\": 0}]", "\"startTS\": 0, \"endTS\": 0}, " + string.Join(", ", Enumerable.Repeat(chapter, 5)) + "]"
					+ ", \"cosmus\": [{\"stars\": 0, \"missions\": [{\"stars\": 0}], \"startTS\": 0, \"endTS\": 0}]"
					+ ", \"flyingIsland\": [{\"stars\": 0, \"missions\": [{\"stars\": 0}], \"startTS\": 0, \"endTS\": 1900000000}]")
				.Replace("\"timers\": {", "\"timers\": {\"cosmus-0\": 1900000000, ");
		}

		// The shipped login and refresh, and the test's own replies.
		static GameRun Run(string login = null)
		{
			var run = new GameRun();
			run.Reply("login", login ?? GameRun.ShippedReply("login"));
			run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));
			return run;
		}


		[Fact]
		public void MapListsTheChapterAndATeamEntersTheRepliedScene()
		{
			using (var run = Run())
			{
				// Fight enters S2_City from this reply.
				run.Reply("syncPlayer-levelEnter", EnterLevel("S2_City", 1));

				// Picks h1 and h2, fights, then asks the host for the shared level data so its
				// JSON line can be checked.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nscreen\n"
					+ "MissionPanel.onClick history-0-1\nwait 1\nscreen\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\n"
					+ "HeroSelectionManager.Fight true\nwait 3\nCore.App.GetSharedLevelData\nscreen\n");

				Assert.Contains("Global MapScreen/mapGroup/map/history-0/Title: Chapter I: The City", output);
				Assert.Contains("instances/history-0-3/MissionText: The city boss", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/mission: Street fight", output);
				Assert.Contains("HeroSelectionManager/heroContent/h2/level: 4", output);
				// The scene of the reply is loaded, and the level shared with it holds the team and the enemies.
				Assert.Contains("<b>BattleManager</b> | Using BattleGroup", output);
				// Single throws unless exactly one output line starts with this command's echo, so
				// the script asks for it once.
				string level = output.Split('\n').Single(l => l.StartsWith("[Host] Core.App.GetSharedLevelData"));
				Assert.Contains("\"heroes\":[{\"UID\":\"h1\",\"key\":\"thor.blue\"},{\"UID\":\"h2\",\"key\":\"bowman.dark\"}]", level);
				Assert.Contains("{\"key\":\"thor.blue\",\"level\":2,\"tier\":1,\"boss\":true", level);
				Assert.Contains("\"levelKey\":\"history-0-1\"", level);
				// Nothing of the map is printed once the scene has loaded.
				Assert.DoesNotContain("Global MapScreen", output.Substring(output.IndexOf("[Host] Core.App.GetSharedLevelData")));
				// The team is kept in the settings.
				Assert.Contains("\"history-0-1\":[\"h1\",\"h2\"]", File.ReadAllText(Path.Combine(run.DataDir, "settings.json")));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void NoHeroOrNoEnergyLoadsNoScene()
		{
			using (var run = Run())
			{
				run.Reply("syncPlayer-levelEnter", EnterLevel("S2_City", -1));

				// Three attempts: Fight with no hero, with h1 picked, taken out and h2 picked, and
				// with h1 added back, which meets the -1 enterLevel reply.
				string output = run.RunHost(OpenMission + "HeroSelectionManager.Fight true\nscreen\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nscreen\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nwait 2\nscreen\n");

				Assert.Contains("modalText: Choose your heroes first.", output);
				// h1 chosen and taken out again: one hero in two slots asks first.
				Assert.Contains("modalText: Some hero slots are empty. Fight anyway?", output);
				Assert.Contains("modalText: Not enough energy. Recharge?", output);
				// No scene of the reply was loaded.
				Assert.DoesNotContain("S2_City", output);
				// After the last wait, team selection for Street fight still shows: the map stayed
				// in place.
				Assert.Contains("Global MapScreen/HeroSelectionManager/mission: Street fight", output.Substring(output.LastIndexOf("[Host] waited 2 s")));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void LockedModesAndMapsSayWhy()
		{
			using (var run = Run())
			{

				// history-0-3 is tried right after the chapter click, then difficulty 1 and
				// cosmus, each followed by a screen.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nMissionPanel.onClick history-0-3\nscreen\n"
					+ "MapManager.changeDifficulty 1\nscreen\nMapManager.onClick cosmus\nscreen\n");

				// The fourth mission has no saved result yet.
				Assert.Contains("modalText: Complete the previous missions first.", output);
				// The locked mission never reaches team selection.
				Assert.DoesNotContain("HeroSelectionManager/mission", output);
				Assert.Contains("modalText: Intense mode unlocks after chapter", output);
				Assert.Contains("modalText: Cosmus is locked.", output);
				Assert.DoesNotContain("specialMissions/contentChapters", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void SpecialMapOpensItsChapterAndAMissionLeadsToTeamSelection()
		{
			// Level 20 with cosmus open (see UnlockedLogin).
			using (var run = Run(UnlockedLogin(20)))
			{

				// SwitchTab Dark true shows the Dark lair chapter; OnClickMission Shadow opens
				// team selection for its Shadow gate mission.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick cosmus\nwait 1\n"
					+ "SpecialMissionsManager.SwitchTab Dark true\nscreen\nSpecialMissionsManager.OnClickMission Shadow\nwait 1\nscreen\n");

				Assert.Contains("specialMissions/contentChapters/chapterTemplate(Clone)/title: Dark lair", output);
				Assert.Contains("specialMissions/contentMissions/missionTemplate(Clone)/title: Shadow gate", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/chapter: Dark lair:", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/energy: 6", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void AtlantisListsItsMissionsAndLocksThoseAboveThePlayersLevel()
		{
			// Level 10: below the throne mission's level 20 and enough for the dock.
			using (var run = Run(UnlockedLogin(10)))
			{

				// BattleHUB_Atlantis opens the flying island's missions; throne is tried first and
				// must be refused.
				string output = run.RunHost("MenuManager.OnClickButton BattleHUB_Atlantis\nwait 3\nscreen\n"
					+ "FlyingIslandMissionsManager.OnClickMission throne\nscreen\nFlyingIslandMissionsManager.OnClickMission dock\nwait 1\nscreen\n");

				Assert.Contains("flyingMissions/contentMissions/FlyingMission(Clone)/title: Sky dock", output);
				Assert.Contains("modalText: This mission unlocks at level 20.", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/mission: Sky dock", output);
				GameRun.NoErrors(output);
			}
		}
	
		[Fact]
		public void QuickLootClaimsTheMissionWithAKeyAndBackReturnsToTheMenu()
		{
			// One quick key in both login and syncPlayer allows quick loot; the claim reply takes
			// it back to 0 and adds 100 gold.
			using (var run = Run(GameRun.ShippedReply("login").Replace("\"quickKey\": 0,", "\"quickKey\": 1,")))
			{
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer").Replace("\"quickKey\": 0,", "\"quickKey\": 1,"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"currency\", \"sub\": \"gold\", \"quantity\": 100}], "
					+ "\"syncDB\": {\"gold\": 12600, \"gems\": 350, \"quickKey\": 0, \"energy\": 21, \"arenaTickets\": 4, \"slots\": 20}}}}");

				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\n"
					+ "ButtonEx[quickLoot].OnPointerClick null\nwait 1\nscreen\nQuickLootManager.OnClickLoot\nwait 2\nscreen\n"
					+ "QuickLootManager.CloseQuickLoot\nMapManager.Back\nwait 3\nscreen\n");

				// The 100 gold of the claim reply shows as x100.
				Assert.Contains("Runtime - QuickLoot/dropInfoModal/instances/template(Clone)/quantity: x100", output);
				Assert.Contains("Global MapScreen/energyPanel/currentEnergyText: 21", output);
				// Cut at MapManager.Back's echo so only what follows is checked: the menu with the
				// player's level and no map.
				Assert.Contains("MenuManager/playerLvl: 6", output.Substring(output.IndexOf("[Host] MapManager.Back")));
				Assert.DoesNotContain("Global MapScreen", output.Substring(output.IndexOf("[Host] MapManager.Back")));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void WithoutQuickKeysQuickLootAsksToRecharge()
		{
			using (var run = Run())
			{
				// The shipped quickKey of 0, which the previous test raises to 1, leads to the
				// recharge question.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\n"
					+ "ButtonEx[quickLoot].OnPointerClick null\nwait 1\nscreen\n");

				Assert.Contains("modalText: Not enough quick keys. Recharge?", output);
				Assert.DoesNotContain("Runtime - QuickLoot", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TowerShowsItsFloorsLeadsToTeamSelectionAndCompletesTheRun()
		{
			using (var run = Run(UnlockedLogin(20)))
			{
				run.Reply("TowerManager-get", GameRun.ShippedReply("TowerManager-get"));
				// The completion reply's quantity is raised from 30 to 45 so a shown x45 can only
				// come from this reply.
				run.Reply("TowerManager-complete", GameRun.ShippedReply("TowerManager-complete").Replace("\"quantity\": 30", "\"quantity\": 45"));
				run.Reply("syncPlayer-tower-0", GameRun.ShippedReply("syncPlayer-tower-0"));

				// Opens the tower and its first floor's team selection, closes it, completes the
				// run with OK, closes the result and the tower, then reopens the tower and fights
				// its first floor with h1 and h2.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick mysteriousIsland\nwait 3\nscreen\n"
					+ "TowerManager.Fight\nwait 1\nscreen\nHeroSelectionManager.Close\nwait 1\n"
					+ "TowerManager.CompleteRun\nUnityEngine.UI.Button[okButton].OnPointerClick null\nwait 4\nscreen\nTowerManager.CloseTowerComplete\nwait 2\nscreen\nMapManager.CloseTower\nwait 1\nscreen\n"
					+ "MapManager.onClick mysteriousIsland\nwait 3\nTowerManager.Fight\nwait 1\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\n"
					+ "HeroSelectionManager.Fight true\nwait 5\nUnityEngine.SceneManagement.SceneManager.GetActiveScene\nTowerLevel.get_name\n");

				Assert.Contains("towerManager/floorsContent/floor2/floorTitle: Floor 3", output);
				Assert.Contains("towerManager/floorsContent/floor1/enemiesContent/enemyTemplate(Clone)/level: 12", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/chapter: Tower:", output);
				Assert.Contains("Global MapScreen/HeroSelectionManager/mission: Floor 1", output);
				Assert.Contains("towerManager/towerCompleteGO/towerCompleteContent/TowerReward(Clone)/amount: x45", output);
				Assert.DoesNotContain("towerManager/timer", output);   // the open tower hides timerGO
				// closed starts at CloseTower's echo; its part before the later onClick
				// mysteriousIsland must show the map without the tower.
				string closed = output.Substring(output.IndexOf("[Host] MapManager.CloseTower"));
				Assert.Contains("Global MapScreen/mapGroup/map/history-0/Title", closed);
				Assert.DoesNotContain("towerManager", closed.Substring(0, closed.IndexOf("[Host] MapManager.onClick")));
				// The floor's fight: the reply names the tower's scene, a TowerLevel battle.
				Assert.Contains("[GameSparks] sent syncPlayer {\"levelEnter\":\"tower-0\"", output);
				Assert.Contains("GetActiveScene = {\"name\":\"tower_1\"", output);
				Assert.Contains("[Host] TowerLevel.get_name = Battles", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TowerIsLockedBelowItsLevel()
		{
			using (var run = Run())
			{
				// The shipped login's level 6 is below the tower's 15.
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick mysteriousIsland\nwait 1\nscreen\n");

				Assert.Contains("modalText: The tower unlocks at level 15.", output);
				Assert.DoesNotContain("towerManager/floorsContent", output);
				GameRun.NoErrors(output);
			}
		}
	}
}
