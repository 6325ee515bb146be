using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	// Job 28: the tutorial of a new player, through the host's commands. A message shown is its object active
	// (`UnityEngine.GameObject.Find <step>` names it); a refused handler leaves the step as it was.
	public class TutorialTests
	{
		// The shipped save game at that tutorial step, with no tutorial events recorded.
		static string LoginAt(string main)
		{
			return Regex.Replace(GameRun.ShippedReply("login"), "\"tutorialStatus\": \\{.*?\\]\\s*\\}",
				"\"tutorialStatus\": {\"main\": \"" + main + "\", \"events\": []}", RegexOptions.Singleline);
		}

		static GameRun Run(string login)
		{
			var run = new GameRun();
			run.Reply("login", login);
			run.Reply("claimHero", GameRun.ShippedReply("claimHero"));
			run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));
			run.Reply("syncPlayer-levelEnter", GameRun.ShippedReply("syncPlayer-levelEnter"));
			run.Reply("claimLevelReward-undefined", GameRun.ShippedReply("claimLevelReward-undefined"));
			return run;
		}


		// A shipped reply whose result.data also sets that tutorial step (tutorialSteps).
		static string ShippedReplySetting(string eventKey, string step)
		{
			return GameRun.ShippedReply(eventKey).Replace("\"data\": {", "\"data\": {\"tutorialSteps\": [\"" + step + "\"], ");
		}

		static string Shown(string step)
		{
			return "[Host] UnityEngine.GameObject.Find = " + step + " (UnityEngine.GameObject)";
		}

		[Fact]
		public void NewPlayerIsLedThroughTheFirstCreationToTheTutorialBattle()
		{
			using (var run = Run(LoginAt("None")))
			{
				string output = run.RunHost("TutorialManager.TutorialStepInProgress Welcome\nUnityEngine.GameObject.Find Welcome\n"
					+ "MenuManager.OnClickButton Characters\nwait 2\nscreen\nTutorialManager.onClick\nwait 2\n"
					+ "UnityEngine.GameObject.Find MenuFirstCreation\nMenuManager.OnClickButton Map\nwait 2\nTutorialManager.TutorialStepInProgress MenuFirstCreation\n"
					+ "MenuManager.OnClickButton Creation\nwait 3\nUnityEngine.GameObject.Find FirstCreation\n"
					+ "ButtonEx[freeCubeBtn].OnPointerClick null\nwait 8\n"
					+ "UnityEngine.GameObject.Find FirstCreationConfirm\nTutorialManager.TutorialStepInProgress FirstBattle\n"
					+ "TutorialManager.onClick\nwait 20\nTutorialManager.TutorialStepInProgress FreeCards\n"
					+ "BattleManager.ActorInstance[hero-1].IsTurnActive\nBattleManager.UI.BattleButton[Skill0].onClick\ntap Enemy-0\nwait 1\nscreen\n"
					+ "AutoPlayButton.onClick\nwait 200\nscreen\nTooltipReward.Close\nwait 2\nUnityEngine.GameObject.Find FreeCards\n"
					+ "TutorialManager.onClick\nwait 5\nTutorialManager.TutorialStepInProgress MenuSecondCreation\nscreen\n");

				Assert.Contains("[Host] TutorialManager.TutorialStepInProgress = True", output.Split("MenuManager.OnClickButton\n")[0]);
				Assert.Contains(Shown("Welcome"), output);
				// Refused: the characters screen does not open and the menu waits for the welcome's button.
				Assert.DoesNotContain("CharactersScreen", output);
				Assert.Contains(Shown("MenuFirstCreation"), output);
				Assert.DoesNotContain("MapScreen", output);
				Assert.Contains(Shown("FirstCreation"), output);
				Assert.Contains("[GameSparks] sent claimHero {\"source\":\"XBasic\",\"currency\":\"XBasic\",\"tutorial\":1,\"free\":1", output);
				Assert.Contains(Shown("FirstCreationConfirm"), output);
				// The tutorial battle: the scene's heroes fight the waves (the fastest, bowman, takes the first turn and hits),
				// its won claim gives the cube, FreeCards shows, and its press leads back to the menu for the second creation.
				Assert.Contains("<b>BattleManager</b> | Using BattleGroup", output);
				Assert.Contains("[Host] BattleManager.ActorInstance.IsTurnActive = True", output);
				Assert.Matches("runtimeHUD/HUDText\\(Clone\\)/textNode: \\d+", output.Split("tapped Enemy-0")[1].Split("AutoPlayButton")[0]);
				Assert.Contains("\"level\":\"undefined\",\"tutorial\":1", output.Split("[GameSparks] sent claimLevelReward ")[1].Split('\n')[0]);
				Assert.Contains("nodeVictory/resultText: Victory!", output);
				Assert.Contains(Shown("FreeCards"), output);
				Assert.Contains("[Host] TutorialManager.TutorialStepInProgress = True", output.Split("[Host] TutorialManager.onClick").Last());
				Assert.Contains("MenuManager/playerName", output.Split("[Host] TutorialManager.onClick").Last());
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void AfterTheBattleTheSecondCreationLeadsToTheFirstMission()
		{
			using (var run = Run(LoginAt("FreeCardsConfirm").Replace("\"XBasic\": 0", "\"XBasic\": 1")))
			{
				string output = run.RunHost("UnityEngine.GameObject.Find MenuSecondCreation\nMenuManager.OnClickButton Creation\nwait 3\n"
					+ "UnityEngine.GameObject.Find SecondCreation\nButtonEx[cubeButtonCreation].OnPointerClick null\nwait 3\n"
					+ "wait 5\nUnityEngine.GameObject.Find SecondCreationConfirm\nCreationManager.ResetScene true\n"
					+ "CreationManager.Back\nwait 3\nUnityEngine.GameObject.Find MenuMap\nMenuManager.OnClickButton BattleHUB\nwait 3\n"
					+ "UnityEngine.GameObject.Find Map\nMapManager.onClick history-0\nwait 1\nUnityEngine.GameObject.Find Mission\n"
					+ "MissionPanel.onClick history-0-0\nwait 2\nUnityEngine.GameObject.Find RewardsHeroSelection\nTutorialManager.onClick\nwait 1\n"
					+ "UnityEngine.GameObject.Find HeroSelection\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.OnHeroClick h3\n"
					+ "HeroSelectionManager.Fight true\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nwait 3\n"
					+ "TutorialManager.TutorialStepInProgress BasicHero\n");

				foreach (string step in new[] { "MenuSecondCreation", "SecondCreation", "SecondCreationConfirm", "MenuMap", "Map", "Mission", "RewardsHeroSelection", "HeroSelection" })
					Assert.Contains(Shown(step), output);
				Assert.Contains("[GameSparks] sent claimHero {\"source\":\"XBasic\",\"currency\":\"XBasic\",\"tutorial\":1,\"free\":0", output);
				// The heroes are taken in the order the tutorial shows them; one syncPlayer, after the second.
				Assert.Single(Regex.Matches(output, "sent syncPlayer \\{\"levelEnter\":\"history-0-0\""));
				Assert.Contains("<b>BattleManager</b> | Using BattleGroup", output);
				Assert.EndsWith("[Host] TutorialManager.TutorialStepInProgress = True", output.Trim());
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ArenaNameStepChecksAndChangesTheDisplayName()
		{
			string login = GameRun.ShippedReply("login")
				.Replace("\"history\": [", "\"history\": [{\"stars\": 3, \"missions\": [{\"stars\": 3}], \"startTS\": 0, \"endTS\": 0}, ")
				.Replace("\"ArenaNameConfirm\",", "").Replace("\"ArenaDefendersConfirm\",", "").Replace("\"ArenaSafeConfirm\",", "");
			using (var run = Run(login))
			{
				run.Reply("ArenaManager-getArena", GameRun.ShippedReply("ArenaManager-getArena"));

				string output = run.RunHost("MenuManager.OnClickButton Arena\nwait 3\nUnityEngine.GameObject.Find ArenaName\n"
					+ "UnityEngine.UI.InputField[ArenaNameInput].set_text Bob\nTutorialManager.onClick nameEntered\nwait 1\nscreen\n"
					+ "TutorialManager.onClick ok\nwait 1\nUnityEngine.GameObject.Find ArenaNameConfirm\nCore.Network.NetworkManager.getDisplayName\n");

				Assert.Contains(Shown("ArenaName"), output);
				Assert.Contains("[GameSparks] sent checkDisplayName {\"displayName\":\"Bob\"", output);
				Assert.Contains("Global - TutorialManager/ArenaName/NameCheck: Name available", output);
				// OK sends ChangeUserDetailsRequest: the server's name comes back and the next step shows.
				Assert.Contains(Shown("ArenaNameConfirm"), output);
				Assert.Contains("[Host] Core.Network.NetworkManager.getDisplayName = Bob", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void StepsSetByAReplyAreKeptForTheNextStartOfThatPlayer()
		{
			string menuInfo = ShippedReplySetting("ArenaManager-menuInfo", "Inbox");
			using (var run = Run(GameRun.ShippedReply("login")))
			{
				run.Reply("ArenaManager-menuInfo", menuInfo);
				string first = run.RunHost("TutorialManager.TutorialStepInProgress Inbox\nMenuManager.OnClickButton Characters\nwait 2\n"
					+ "CharacterManager.Close\nwait 2\nTutorialManager.isActive\nMenuManager.inboxClick\nwait 1\n");

				Assert.Contains("[Host] TutorialManager.TutorialStepInProgress = True", first);
				Assert.Contains("[Host] TutorialManager.isActive = True", first);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"Inbox\"", first);
				GameRun.NoErrors(first);

				// A new start, without the reply's step: the completed step is kept in the data folder.
				run.Reply("ArenaManager-menuInfo", GameRun.ShippedReply("ArenaManager-menuInfo"));
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", run.RunHost("TutorialManager.TutorialStepCompleted Inbox\n"));

				// Another player's save game does not take it.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"_id\": \"player-0001\"", "\"_id\": \"player-0002\""));
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = False", run.RunHost("TutorialManager.TutorialStepCompleted Inbox\n"));
			}
		}

		[Fact]
		public void SaveGameStepCompletesTheChainBeforeItAndResetsTheStepsAfter()
		{
			using (var run = Run(LoginAt("SecondCreationConfirm")))
			{
				string output = run.RunHost("TutorialManager.TutorialStepCompleted Welcome\nTutorialManager.TutorialStepCompleted FirstBattle\n"
					+ "TutorialManager.TutorialStepCompleted SecondCreation\nTutorialManager.TutorialStepInProgress MenuMap\n"
					+ "TutorialManager.TutorialStepNotStarted Map\nTutorialManager.TutorialStepNotStarted MenuFusion\n"
					+ "UnityEngine.GameObject.Find MenuMap\nMenuManager.OnClickButton Creation\nwait 2\nTutorialManager.TutorialStepInProgress MenuMap\n");

				Assert.Equal(7, Regex.Matches(output, "\\[Host\\] TutorialManager\\.TutorialStep\\w+ = True").Count);
				Assert.Contains(Shown("MenuMap"), output);
				// Creation is not what MenuMap waits for.
				Assert.DoesNotContain("CreationScreen", output);
				GameRun.NoErrors(output);
			}
		}

		// The arena after its name (a save game with ArenaNameConfirm and without the later arena events): defenders, the
		// safe, the duel against the tutorial's rival john_doe, whose match comes back won (arena UPDATEMATCH) and sets the
		// season message for the arena's next start.
		[Fact]
		public void ArenaStepsLeadThroughDefendersAndSafeToTheFirstDuelAndTheSeasonMessage()
		{
			string login = GameRun.ShippedReply("login").Replace("\"history\": [", "\"history\": [{\"stars\": 3, \"missions\": [{\"stars\": 3}], \"startTS\": 0, \"endTS\": 0}, ")
				.Replace("\"ArenaDefendersConfirm\",", "").Replace("\"ArenaSafeConfirm\",", "");
			using (var run = Run(login))
			{
				run.Reply("ArenaManager-getArena", GameRun.ShippedReply("ArenaManager-getArena").Replace("rival-0001", "john_doe"));
				run.Reply("ArenaManager-collectSafe", GameRun.ShippedReply("ArenaManager-collectSafe"));
				run.Reply("syncPlayer-online", GameRun.ShippedReply("syncPlayer-online").Replace("rival-0001", "john_doe"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [], \"arena\": {\"serverTag\": \"UPDATEMATCH\", "
					+ "\"matches\": [{\"info\": {\"userID\": \"john_doe\", \"name\": \"John Doe\"}, \"result\": \"W\"}]}}}}");

				string output = run.RunHost("MenuManager.OnClickButton Arena\nwait 3\nUnityEngine.GameObject.Find ArenaNameConfirm\nArenaManager.OpenLog\n"
					+ "ArenaManager.SetDefenders False\nUnityEngine.GameObject.Find ArenaDefenders\nArenaManager.OnHeroClick thor.blue\nArenaManager.SetDefenders True\n"
					+ "ModalPanel.okButton\nwait 1\nUnityEngine.GameObject.Find ArenaDefendersConfirm\nArenaManager.OpenSafe\nwait 1\nUnityEngine.GameObject.Find ArenaSafe\n"
					+ "Core.SafeManager.CollectGold\nwait 1\nUnityEngine.GameObject.Find ArenaSafeConfirm\nArenaManager.Back\nArenaManager.OpenEnemies\nwait 2\n"
					+ "UnityEngine.GameObject.Find ArenaBattle\nMatchupManagerV2.OnClickBattle\nwait 2\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\n"
					+ "ModalPanel.okButton\nwait 30\nBattleManager.BattleManager.OnAction endOnlineMatch\nwait 10\nUnityEngine.GameObject.Find ArenaSeasonInfo\nscreen\n"
					+ "TutorialManager.onClick\nArenaManager.OpenLog\nwait 1\nTutorialManager.TutorialStepCompleted ArenaBattle\n");

				foreach (string step in new[] { "ArenaNameConfirm", "ArenaDefenders", "ArenaDefendersConfirm", "ArenaSafe", "ArenaSafeConfirm", "ArenaBattle", "ArenaSeasonInfo" })
					Assert.Contains(Shown(step), output);
				Assert.Contains("sent ArenaManager {\"command\":\"setDefenders\",\"defenders\":\"[\\\"h1\\\",null,null,null]\",\"tutorial\":1", output);
				Assert.Contains("sent ArenaManager {\"tutorial\":1,\"command\":\"collectSafe\"", output);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"ArenaSeasonInfo\"", output);
				Assert.Contains("Global - TutorialManager/ArenaSeasonInfo: You won! Keep climbing in the arena season.", output);
				// The log is refused while a step shows, and opens once the season message is closed.
				Assert.Single(Regex.Matches(output, "sent ArenaManager \\{\"command\":\"getLog\""));
				Assert.Contains("\"command\":\"getLog\"", output.Split("[Host] TutorialManager.onClick")[1]);
				Assert.EndsWith("[Host] TutorialManager.TutorialStepCompleted = True", output.Trim());
				GameRun.NoErrors(output);
			}
		}

		// A won mission whose reply opens the next chapter (result.data.unlocked, SaveGame.UnlockLevel): back on the map its
		// message shows (the map refused meanwhile), then the arena's, open from that chapter on; each closes with its button.
		[Fact]
		public void AChapterOpenedByAMissionShowsItsMessageAndTheArenasOnTheMap()
		{
			using (var run = Run(GameRun.ShippedReply("login")))
			{
				run.Reply("claimLevelReward", GameRun.ShippedReply("claimLevelReward").Replace("\"data\": {", "\"data\": {\"unlocked\": {\"chapterGroup\": \"history\", \"chapter\": 1, \"mission\": 0}, "));

				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-1\nwait 1\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nwait 20\nAutoPlayButton.onClick\nwait 120\n"
					+ "Core.UI.Windows.victory.VictoryWindow.onClick map\nwait 5\nUnityEngine.GameObject.Find Chapter2Unlocked\nMapManager.onClick history-0\nwait 1\nscreen\n"
					+ "TutorialManager.onClick\nUnityEngine.GameObject.Find ArenaUnlocked\nTutorialManager.onClick\nMapManager.onClick history-0\nwait 1\nscreen\n");

				Assert.Contains(Shown("Chapter2Unlocked"), output);
				Assert.Contains(Shown("ArenaUnlocked"), output);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"ArenaUnlocked\"", output);
				Assert.DoesNotContain("MissionText", output.Split("[Host] TutorialManager.onClick")[0]);
				Assert.Contains("MissionText", output.Split("[Host] TutorialManager.onClick")[2]);
				GameRun.NoErrors(output);
			}
		}

		// The tower's step, set by a floor's reply (result.data.tutorialSteps): the battle's end brings the tower back (its
		// data kept: the save's tower timer at -1) with the message; the complete button ends the step and asks to
		// complete the run.
		[Fact]
		public void TowerCompleteShowsWhenAFloorsBattleBringsTheTowerBack()
		{
			string login = GameRun.ShippedReply("login").Replace("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 20").Replace("\"timers\": {", "\"timers\": {\"tower\": -1, ");
			using (var run = Run(login))
			{
				run.Reply("TowerManager-get", GameRun.ShippedReply("TowerManager-get"));
				run.Reply("syncPlayer-tower-0", GameRun.ShippedReply("syncPlayer-tower-0"));
				run.Reply("claimLevelReward", ShippedReplySetting("claimLevelReward", "TowerComplete"));

				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick mysteriousIsland\nwait 3\nTowerManager.Fight\nwait 1\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nwait 20\nAutoPlayButton.onClick\nwait 120\n"
					+ "BattleManager.BattleManager.OnAction endTower\nwait 5\nUnityEngine.GameObject.Find TowerComplete\nMapManager.CloseTower\n"
					+ "TowerManager.CompleteRun\nscreen\n");

				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"TowerComplete\"", output);
				Assert.Contains(Shown("TowerComplete"), output);
				Assert.Contains("modalText: Claim the rewards and end this run?", output.Split("[Host] TowerManager.CompleteRun")[1]);
				GameRun.NoErrors(output);
			}
		}

		// A lost mission (the heroes at level 1, a reply without stars, the continue declined) while history chapter 3 is
		// not open (gameConfig paulovRequirement): the battle shows a tip and refuses the end window until its "n".
		[Fact]
		public void ALostBattleShowsADefeatTipWhoseNoFreesTheEndWindow()
		{
			string output = LoseAMission(string.Empty, "Core.UI.Windows.victory.VictoryWindow.onClick home\nwait 2\nscreen\n"
				+ "TutorialManager.onClick n\nCore.UI.Windows.victory.VictoryWindow.onClick home\nwait 3\nscreen\n");

			Assert.Contains(Shown("DefeatTip"), output);
			string[] closed = output.Split("[Host] TutorialManager.onClick");
			Assert.Contains("Global - TutorialManager/DefeatTip: Equip nanochips to make your heroes stronger. Go to the nanochips?", closed[0]);
			Assert.Contains("nodeVictory/resultText: Defeat", closed[0]);
			Assert.Contains("MenuManager/playerName", closed[1]);
			GameRun.NoErrors(output);
		}

		// The tutorial's dog perro1.red has no evolve definition: a basic hero, so with it in the roster (not a defender)
		// the tip is Fuse, and its "y" opens the fuse screen.
		[Fact]
		public void ALostBattleWithTheDogInTheRosterOffersTheFuseTip()
		{
			string output = LoseAMission("\"h4\": {\"key\": \"perro1.red\", \"level\": 1, \"xp\": 0, \"tier\": 1, \"evolve\": 0, \"locked\": 0, "
				+ "\"training\": 0, \"skills\": [1], \"runes\": []},", "screen\nTutorialManager.onClick y\nwait 3\nscreen\n");

			Assert.Contains("Global - TutorialManager/DefeatTip: Power up your heroes with a fuse. Go to Fuse?", output);
			Assert.Contains("FuseScreen/heroesContent/perro1.red/level: 1", output.Split("[Host] TutorialManager.onClick")[1]);
			GameRun.NoErrors(output);
		}

		// Loses history-0-2 with h1 alone (the heroes at level 1, a reply without stars, the continue declined), with
		// extraHero written before the save's h3, then runs the commands with the end window and the tip showing.
		static string LoseAMission(string extraHero, string commands)
		{
			string login = GameRun.ShippedReply("login").Replace("\"level\": 5,", "\"level\": 1,").Replace("\"level\": 4,", "\"level\": 1,")
				.Replace("\"o\": [\"atk_23\", \"def_4\"]", "\"o\": []").Replace("\"h3\": {", extraHero + "\"h3\": {");
			using (var run = Run(login))
			{
				run.Reply("syncPlayer-levelEnter", GameRun.ShippedReply("syncPlayer-levelEnter").Replace("S1_City", "S2_City"));
				run.Reply("claimLevelReward", "{\"result\": {\"data\": {\"rewards\": [], \"syncDB\": {\"gold\": 12577, \"gems\": 350, \"energy\": 20}}}}");

				return run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-2\nwait 1\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nModalPanel.okButton\nwait 25\nAutoPlayButton.onClick\nwait 200\n"
					+ "ResurrectionDialog.OnCancelBuy\nwait 10\nUnityEngine.GameObject.Find DefeatTip\n" + commands);
			}
		}

		// The friends' step, set by a reply (result.data.tutorialSteps, here the menu's ArenaManager{menuInfo}): in the team
		// selection of the last open mission, with a friend to take (the row Fnpc1 of the friend npc1), only that row is taken.
		[Fact]
		public void FriendsStepLeadsToTheFriendInTeamSelection()
		{
			using (var run = Run(GameRun.ShippedReply("login")))
			{
				run.Reply("ArenaManager-menuInfo", ShippedReplySetting("ArenaManager-menuInfo", "FriendsUnlocked"));
				run.Reply("getFriends", GameRun.ShippedReply("getFriends").Replace("friend-0001", "npc1"));

				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-2\nwait 1\n"
					+ "UnityEngine.GameObject.Find FriendsUnlocked\nHeroSelectionManager.OnHeroClick h1\nButtonEx[Fnpc1].OnPointerClick null\nHeroSelectionManager.OnHeroClick h1\nscreen\n");

				Assert.Contains(Shown("FriendsUnlocked"), output);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"FriendsUnlocked\"", output);
				Assert.Contains("heroesTopPanel/Fnpc1/selected/level: 8", output);
				// The first h1 was refused: the second takes it.
				Assert.Contains("heroesBottomPanel/h1/selected/level: 5", output);
				GameRun.NoErrors(output);
			}
		}

		// The gym's step, set by a reply (the menu's ArenaManager{menuInfo}), shows in the gym (level 8 and up) while its first
		// treadmill is free; the gym waits for its button, which sends the step.
		[Fact]
		public void GymInfoShowsInTheGymUntilItsButton()
		{
			using (var run = Run(GameRun.ShippedReply("login").Replace("\"level\": 6, \"xp\": 80", "\"level\": 9, \"xp\": 80")))
			{
				run.Reply("ArenaManager-menuInfo", ShippedReplySetting("ArenaManager-menuInfo", "GymInfo"));

				string output = run.RunHost("MenuManager.OnClickButton Gym\nwait 2\nUnityEngine.GameObject.Find GymInfo\nGymManager.Close\nwait 2\nscreen\n"
					+ "TutorialManager.onClick\nGymManager.Close\nwait 2\nscreen\n");

				Assert.Contains(Shown("GymInfo"), output);
				string[] closed = output.Split("[Host] TutorialManager.onClick");
				Assert.Contains("GymScreen/heroesContent", closed[0]);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"GymInfo\"", output);
				Assert.Contains("MenuManager/playerName", closed[1]);
				GameRun.NoErrors(output);
			}
		}

		// The guided tutorial after the first battle: the first mission's chest gives the dog (perro1.red), whose card and
		// the end window's map lead (BasicHero) to the map's back, the menu's fuse and the fuse screen's steps; the fusion
		// of Thor with the dog is sent as the tutorial's. A refused press leaves the step: the end window's home, a
		// hero row other than the step's.
		[Fact]
		public void FirstMissionsChestLeadsThroughTheFuseTutorialToTheFusion()
		{
			using (var run = Run(LoginAt("SecondCreationConfirm")))
			{
				run.Reply("claimLevelReward-history-0-0", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"missionStars\", \"sub\": \"history-0-0\", \"quantity\": 3}, {\"key\": \"crystal\", \"sub\": \"blue1\", \"quantity\": 2}, "
					+ "{\"key\": \"hero\", \"sub\": \"perro1.red\", \"quantity\": 1}], \"heroes\": {\"h4\": {\"key\": \"perro1.red\", \"level\": 1, \"tier\": 1}}, "
					+ "\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 21}}}}");
				run.Reply("heroBoostXP-h1", "{\"result\": {\"data\": {\"heroes\": {\"h1\": {\"key\": \"thor.blue\", \"level\": 8, \"tier\": 3}}, \"materials\": [\"h4\"]}}}");

				string output = run.RunHost("MenuManager.OnClickButton BattleHUB\nwait 3\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-0\nwait 2\n"
					+ "TutorialManager.onClick\nwait 1\nHeroSelectionManager.OnHeroClick h3\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nwait 20\n"
					+ "StoryScript.skipStory\nwait 3\nAutoPlayButton.onClick\nwait 60\nscreen\nTooltipReward.Close\nwait 1\nUnityEngine.GameObject.Find BasicHero\nTooltipReward.Close\nwait 3\n"
					+ "Core.UI.Windows.victory.VictoryWindow.onClick home\nCore.UI.Windows.victory.VictoryWindow.onClick map\nwait 3\nUnityEngine.GameObject.Find MapToFuse\n"
					+ "MapManager.Back\nwait 3\nUnityEngine.GameObject.Find MenuFusion\nMenuManager.OnClickButton Fuse\nwait 3\nUnityEngine.GameObject.Find FusionIntro\n"
					+ "TutorialManager.onClick\nwait 1\nUnityEngine.GameObject.Find FusionMainHero\nButtonEx[hotgirl.green].OnPointerClick null\n"
					+ "ButtonEx[thor.blue].OnPointerClick null\nwait 1\nUnityEngine.GameObject.Find FusionMainHeroInfo\nTutorialManager.onClick\nwait 1\n"
					+ "UnityEngine.GameObject.Find FusionMaterial\nButtonEx[perro1.red].OnPointerClick null\nwait 1\nUnityEngine.GameObject.Find Fusion\n"
					+ "FuseManager.PowerUp true\nwait 10\nUnityEngine.GameObject.Find FusionConfirm\nTutorialManager.TutorialStepInProgress FusionConfirm\n");

				Assert.Contains("\"level\":\"history-0-0\",\"tutorial\":1", output);
				// The chest's crystal card before the dog's says what the crystal is for.
				Assert.Contains("TMP-CanvasToolTipReward/body: Evolves blue heroes.", output);
				foreach (string step in new[] { "BasicHero", "MapToFuse", "MenuFusion", "FusionIntro", "FusionMainHero", "FusionMainHeroInfo", "FusionMaterial", "Fusion", "FusionConfirm" })
					Assert.Contains(Shown(step), output);
				Assert.Contains("[GameSparks] sent heroBoostXP {\"heroUID\":\"h1\",\"materials\":\"[\\\"h4\\\"]\",\"tutorial\":1", output);
				Assert.EndsWith("[Host] TutorialManager.TutorialStepInProgress = True", output.Trim());
				GameRun.NoErrors(output);
			}
		}

		// The third mission (a save game after the third creation): the map's chapter and mission, the three heroes in the
		// order shown (another row or an early Fight is refused), the battle claimed as the tutorial's; its end window
		// shows ThirdMissionConfirm, the guided tutorial is completed and the end window's home goes on.
		[Fact]
		public void ThirdMissionsEndCompletesTheGuidedTutorial()
		{
			using (var run = Run(LoginAt("ThirdCreationConfirm")))
			{
				run.Reply("syncPlayer-history-0-2", GameRun.ShippedReply("syncPlayer-history-0-2"));
				run.Reply("claimLevelReward", GameRun.ShippedReply("claimLevelReward"));

				string output = run.RunHost("UnityEngine.GameObject.Find MenuThirdMission\nMenuManager.OnClickButton BattleHUB\nwait 3\nUnityEngine.GameObject.Find MapThirdMission\n"
					+ "MapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-1\nMissionPanel.onClick history-0-2\nwait 2\n"
					+ "UnityEngine.GameObject.Find HeroSelectionThirdMission\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h3\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nwait 20\n"
					+ "AutoPlayButton.onClick\nwait 100\nUnityEngine.GameObject.Find ThirdMissionConfirm\nTutorialManager.TutorialStepCompleted ThirdMissionConfirm\n"
					+ "Core.UI.Windows.victory.VictoryWindow.onClick home\nwait 3\nTutorialManager.isActive\nscreen\n");

				foreach (string step in new[] { "MenuThirdMission", "MapThirdMission", "HeroSelectionThirdMission", "ThirdMissionConfirm" })
					Assert.Contains(Shown(step), output);
				Assert.Single(Regex.Matches(output, "sent syncPlayer \\{\"levelEnter\":\"history-0-2\""));
				Assert.Contains("\"level\":\"history-0-2\",\"tutorial\":1", output);
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", output);
				Assert.Contains("[Host] TutorialManager.isActive = False", output);
				Assert.Contains("MenuManager/playerName", output.Split("VictoryWindow.onClick")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void QuestTutorialLeadsFromTheQuestInfoToTheChapterQuestsClaim()
		{
			string menuInfo = ShippedReplySetting("ArenaManager-menuInfo", "QuestTask");
			using (var run = Run(GameRun.ShippedReply("login").Replace("\"QuestConfirm\",", "")))
			{
				run.Reply("ArenaManager-menuInfo", menuInfo);
				run.Reply("claimQuest", GameRun.ShippedReply("claimQuest"));
				string output = run.RunHost("MenuManager.OnClickButton Characters\nwait 2\nCharacterManager.Close\nwait 2\nUnityEngine.GameObject.Find QuestTask\n"
					+ "MenuManager.questClick daily\nTutorialManager.TutorialStepInProgress QuestTask\nMenuManager.questClick achievement\nwait 1\n"
					+ "UnityEngine.GameObject.Find QuestItem\nMenuManager.ClosePopUp quest\nQuestScreenManager.OnClickItem q1_mission_history-0_1\nwait 2\n"
					+ "UnityEngine.GameObject.Find QuestConfirm\nTutorialManager.TutorialStepCompleted QuestConfirm\nMenuManager.ClosePopUp quest\nwait 1\nscreen\n");

				Assert.Contains(Shown("QuestTask"), output);
				// The daily tab is refused; the achievements' tab completes QuestTask and the chapter quest's claim is the tutorial's.
				Assert.Contains("[Host] TutorialManager.TutorialStepInProgress = True", output);
				Assert.Contains(Shown("QuestItem"), output);
				Assert.Contains("[GameSparks] sent claimQuest {\"quid\":\"q1_mission_history-0_1\",\"tutorial\":1", output);
				Assert.Contains(Shown("QuestConfirm"), output);
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", output);
				// The window closes at the end only.
				Assert.DoesNotContain("QuestContent/q1_", output.Split("[Host] TutorialManager.TutorialStepCompleted")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void HeroesTutorialShowsTheSkillsAndEvolvePanels()
		{
			using (var run = Run(GameRun.ShippedReply("login").Replace("\"Characters\",", "")))
			{
				string output = run.RunHost("MenuManager.OnClickButton Characters\nwait 2\nUnityEngine.GameObject.Find CharactersIntro\n"
					+ "CharacterManager.SwitchPanel evolve\nTutorialManager.TutorialStepInProgress CharactersIntro\nCharacterManager.SwitchPanel skills\n"
					+ "UnityEngine.GameObject.Find CharactersSkills1\nCharacterManager.SwitchPanel evolve\nUnityEngine.GameObject.Find CharactersEvolve1\n"
					+ "CharacterManager.Close\nwait 2\nTutorialManager.TutorialStepInProgress CharactersEvolve1\nTutorialManager.onClick\n"
					+ "TutorialManager.TutorialStepCompleted Characters\nCharacterManager.Close\nwait 2\nscreen\n");

				Assert.Contains(Shown("CharactersIntro"), output);
				foreach (string step in new[] { "CharactersSkills1", "CharactersEvolve1" })
					Assert.Contains(Shown(step), output);
				// The evolve tab before the skills and the way back before the last message are refused.
				Assert.Equal(2, Regex.Matches(output, "TutorialStepInProgress = True").Count);
				Assert.Contains("[GameSparks] sent tutorialEvent {\"tutorialStep\":\"Characters\"", output);
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", output);
				Assert.Contains("MenuManager/playerName", output.Split("[Host] TutorialManager.TutorialStepCompleted")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void EvolveTutorialLeadsFromTheChapterRewardToTheEvolvedBowman()
		{
			string login = GameRun.ShippedReply("login");
			string inbox = string.Join(", ", new[] { "hero bowman.dark", "crystal dark1", "crystal dark2", "crystal blue1" }.Select((r, i) => "\"e" + i
				+ "\": {\"uid\": \"e" + i + "\", \"key\": \"" + r.Split(' ')[0] + "\", \"sub\": \"" + r.Split(' ')[1] + "\", \"quantity\": 1, \"message\": \"history-2\", \"chapterReward\": true, \"expireTS\": -1}"));
			using (var run = Run(Regex.Replace(login, ",\\s*\"EvolveMenu\",\\s*\"EvolveMenuToHeroes\",\\s*\"EvolveHeroConfirm\"", "")))
			{
				run.Reply("claimQuest", GameRun.ShippedReply("claimQuest").Replace("\"quests\": {", "\"inbox\": {" + inbox + "}, \"quests\": {"));
				run.Reply("claimInbox", GameRun.ShippedReply("claimInbox"));
				string first = run.RunHost("MenuManager.questClick achievement\nQuestScreenManager.OnClickItem q1_mission_history-0_1\nwait 2\nMenuManager.ClosePopUp quest\nwait 1\n"
					+ "UnityEngine.GameObject.Find EvolveMenu\nMenuManager.OnClickButton Characters\nMenuManager.inboxClick\nwait 1\n"
					+ "UnityEngine.GameObject.Find EvolveInbox\nInboxManager.OnClickItem #1\nwait 1\n");

				Assert.Contains(Shown("EvolveMenu"), first);
				Assert.DoesNotContain("CharactersScreen", first);
				Assert.Contains(Shown("EvolveInbox"), first);
				Assert.Contains("\"tutorial\":1", first.Split("[GameSparks] sent claimInbox ")[1].Split('\n')[0]);
				GameRun.NoErrors(first);

				// The server keeps EvolveMenu; at the next start the chain goes on to the heroes.
				run.Reply("login", Regex.Replace(Regex.Replace(login, ",\\s*\"EvolveMenuToHeroes\",\\s*\"EvolveHeroConfirm\"", "")
					.Replace("\"dark1\": 3, \"dark2\": 1", "\"dark1\": 10, \"dark2\": 5"), "(\"bowman.dark\",\\s*\"level\": 4,\\s*\"xp\": 20,\\s*\"tier\": )2", "${1}3"));
				run.Reply("heroWiseUp-h2", "{\"result\": {\"data\": {\"heroes\": {\"h2\": {\"key\": \"bowman.dark\", \"level\": 4, \"tier\": 4, \"evolve\": 1, \"skills\": [1, 1]}}}}}");
				string output = run.RunHost("UnityEngine.GameObject.Find EvolveMenuToHeroes\nMenuManager.OnClickButton Characters\nwait 3\n"
					+ "UnityEngine.GameObject.Find EvolveCharacters\nCharacterMenuItem[h2].button\nwait 1\nCharacterManager.SwitchPanel evolve\nwait 1\n"
					+ "UnityEngine.GameObject.Find EvolveHeroAction\nCharacterManagerEvolve.Evolve\nwait 15\nUnityEngine.GameObject.Find EvolveHeroConfirm\n"
					+ "TutorialManager.TutorialStepCompleted EvolveHeroConfirm\nCharacterManager.Close\nwait 2\nscreen\n");

				foreach (string step in new[] { "EvolveMenuToHeroes", "EvolveCharacters", "EvolveHeroAction", "EvolveHeroConfirm" })
					Assert.Contains(Shown(step), output);
				Assert.Contains("[GameSparks] sent heroWiseUp {\"uid\":\"h2\",\"tutorial\":1", output);
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", output);
				Assert.Contains("MenuManager/playerName", output.Split("[Host] CharacterManager.Close")[1]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void NanochipTutorialLeadsFromTheBattlesChipToItsUpgrade()
		{
			string rune = "{\"uid\": \"r9\", \"s\": \"atk\", \"p\": 5, \"l\": 1, \"t\": 1, \"o\": [\"atk_5\"]}";
			using (var run = Run(GameRun.ShippedReply("login")))
			{
				run.Reply("claimLevelReward", GameRun.ShippedReply("claimLevelReward").Replace("\"rewards\": [",
					"\"tutorialSteps\": [\"NanoChipReward\"], \"rewards\": [{\"key\": \"rune\", \"sub\": \"atk\", \"quantity\": 1, \"uid\": \"r9\", \"runeInfo\": " + rune + "}, "));
				run.Reply("RuneManager-equip", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"rune\", \"sub\": \"equip\", \"uid\": \"r9\", \"quantity\": 1}], \"heroes\": {\"h3\": "
					+ "{\"key\": \"hotgirl.green\", \"level\": 7, \"tier\": 3, \"skills\": [1, 1], \"runes\": [null, null, null, null, null, " + rune + "]}}}}}");
				run.Reply("RuneManager-upgrade", GameRun.ShippedReply("RuneManager-upgrade").Replace("\"r2\"", "\"r9\""));
				string output = run.RunHost("MenuManager.OnClickButton Map\nwait 2\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-1\nwait 1\n"
					+ "HeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.OnHeroClick h2\nHeroSelectionManager.Fight true\nwait 20\nAutoPlayButton.onClick\nwait 120\n"
					+ "UnityEngine.GameObject.Find NanoChipReward\nTooltipReward.Close\nwait 3\nCore.UI.Windows.victory.VictoryWindow.onClick map\nwait 1\n"
					+ "Core.UI.Windows.victory.VictoryWindow.onClick home\nwait 5\nUnityEngine.GameObject.Find MenuNanoChip\nMenuManager.OnClickButton Characters\nwait 3\n"
					+ "UnityEngine.GameObject.Find NanoChipIntro\nCharacterManager.SwitchPanel rune\nUnityEngine.GameObject.Find NanoChipEquipIntro\n"
					+ "CharacterManagerRunes.SelectNanobot 5\nCharacterManager.CloseRuneCanvas\nNanobotItem[TopLeft].button\nwait 1\nUnityEngine.GameObject.Find NanoChipEquip\n"
					+ "NanobotItem[Level 1].button\nwait 1\nRuneManager.EquipRune true\nwait 2\nUnityEngine.GameObject.Find NanoChipImprove\nRuneManager.UpgradeRune current\n"
					+ "wait 1\nUnityEngine.GameObject.Find NanoChipImproveAction\nRuneUpgradeManager.UpgradeRune\nwait 5\nUnityEngine.GameObject.Find NanoChipConfirm\n"
					+ "TutorialManager.onClick\nwait 3\nTutorialManager.TutorialStepCompleted NanoChipConfirm\nscreen\n");

				foreach (string step in new[] { "NanoChipReward", "MenuNanoChip", "NanoChipIntro", "NanoChipEquipIntro", "NanoChipEquip", "NanoChipImprove", "NanoChipImproveAction", "NanoChipConfirm" })
					Assert.Contains(Shown(step), output);
				// The end window's map and the nanochip screen's back are refused; the chip goes on the hero in slot 5 and is upgraded.
				Assert.Contains("[GameSparks] sent RuneManager {\"command\":\"equip\",\"tutorial\":1,\"runeUID\":\"r9\"", output);
				Assert.Contains("[GameSparks] sent RuneManager {\"command\":\"upgrade\",\"runeUID\":\"r9\"", output);
				// Its confirm opens the next mission on the map.
				Assert.Contains("[Host] TutorialManager.TutorialStepCompleted = True", output);
				Assert.Contains("HeroSelectionManager/mission: Rooftops", output);
				GameRun.NoErrors(output);
			}
		}
	}
}
