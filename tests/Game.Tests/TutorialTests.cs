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
			string menuInfo = GameRun.ShippedReply("ArenaManager-menuInfo").Replace("\"data\": {", "\"data\": {\"tutorialSteps\": [\"Inbox\"], ");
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

		// The guided tutorial after the first battle: the first mission's chest gives the dog (perro1.red), whose card and
		// the end window's map lead (BasicHero) to the map's back, the menu's fuse and the fuse screen's steps; the fusion
		// of Thor with the dog is sent as the tutorial's. A refused press leaves the step: the end window's home, a
		// hero row other than the step's.
		[Fact]
		public void FirstMissionsChestLeadsThroughTheFuseTutorialToTheFusion()
		{
			using (var run = Run(LoginAt("SecondCreationConfirm")))
			{
				run.Reply("claimLevelReward-history-0-0", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"missionStars\", \"sub\": \"history-0-0\", \"quantity\": 3}, "
					+ "{\"key\": \"hero\", \"sub\": \"perro1.red\", \"quantity\": 1}], \"heroes\": {\"h4\": {\"key\": \"perro1.red\", \"level\": 1, \"tier\": 1}}, "
					+ "\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 21}}}}");
				run.Reply("heroBoostXP-h1", "{\"result\": {\"data\": {\"heroes\": {\"h1\": {\"key\": \"thor.blue\", \"level\": 8, \"tier\": 3}}, \"materials\": [\"h4\"]}}}");

				string output = run.RunHost("MenuManager.OnClickButton BattleHUB\nwait 3\nMapManager.onClick history-0\nwait 1\nMissionPanel.onClick history-0-0\nwait 2\n"
					+ "TutorialManager.onClick\nwait 1\nHeroSelectionManager.OnHeroClick h3\nHeroSelectionManager.OnHeroClick h1\nHeroSelectionManager.Fight true\nwait 20\n"
					+ "StoryScript.skipStory\nwait 3\nAutoPlayButton.onClick\nwait 60\nUnityEngine.GameObject.Find BasicHero\nTooltipReward.Close\nwait 3\n"
					+ "Core.UI.Windows.victory.VictoryWindow.onClick home\nCore.UI.Windows.victory.VictoryWindow.onClick map\nwait 3\nUnityEngine.GameObject.Find MapToFuse\n"
					+ "MapManager.Back\nwait 3\nUnityEngine.GameObject.Find MenuFusion\nMenuManager.OnClickButton Fuse\nwait 3\nUnityEngine.GameObject.Find FusionIntro\n"
					+ "TutorialManager.onClick\nwait 1\nUnityEngine.GameObject.Find FusionMainHero\nButtonEx[hotgirl.green].OnPointerClick null\n"
					+ "ButtonEx[thor.blue].OnPointerClick null\nwait 1\nUnityEngine.GameObject.Find FusionMainHeroInfo\nTutorialManager.onClick\nwait 1\n"
					+ "UnityEngine.GameObject.Find FusionMaterial\nButtonEx[perro1.red].OnPointerClick null\nwait 1\nUnityEngine.GameObject.Find Fusion\n"
					+ "FuseManager.PowerUp true\nwait 10\nUnityEngine.GameObject.Find FusionConfirm\nTutorialManager.TutorialStepInProgress FusionConfirm\n");

				Assert.Contains("\"level\":\"history-0-0\",\"tutorial\":1", output);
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
	}
}
