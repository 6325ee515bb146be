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

		[Fact]
		public void QuestTutorialLeadsFromTheQuestInfoToTheChapterQuestsClaim()
		{
			string menuInfo = GameRun.ShippedReply("ArenaManager-menuInfo").Replace("\"data\": {", "\"data\": {\"tutorialSteps\": [\"QuestTask\"], ");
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
