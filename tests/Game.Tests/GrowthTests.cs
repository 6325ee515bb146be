using Core.Class;
using Xunit;

namespace Game.Tests
{
	// Jobs 9-11: hero creation, fuse and the gym, run from the host start on the tests' own replies, and the rules they
	// rest on.
	public class GrowthTests
	{
		const string Thor3 = "\"key\": \"thor.red\", \"level\": 2, \"xp\": 0, \"tier\": 3, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []";

		// The first hero's training time in the shipped save game.
		const string H1Training = "\"training\": 0,\n\t\t\t\t\t\"skills\": [1, 1],\n\t\t\t\t\t\"runes\": [{\"uid\": \"r1\"";

		// A reply whose result.data is that JSON.
		static string Data(string data)
		{
			return "{\"result\": {\"data\": " + data + "}}";
		}

		// The shipped save game with each (old, new) text replaced.
		static string Login(params string[] changes)
		{
			string login = GameRun.ShippedReply("login");
			for (int i = 0; i < changes.Length; i += 2)
			{
				Assert.Contains(changes[i], login);
				login = login.Replace(changes[i], changes[i + 1]);
			}
			return login;
		}


		// The creation's clips play by themselves to the hero and OK; OK plays the next hero of the reply (a female one,
		// on her own dummies), whose clips the skip jumps through at five times the speed, back to normal at OK.
		[Fact]
		public void ACubeCreatesTheRepliedHeroesAndShowsThem()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"gems\": 350,", "\"gems\": 1000,"));
				run.Reply("claimHero", Data("{\"heroes\": {\"h7\": {" + Thor3 + "}, \"h8\": {" + Thor3.Replace("thor.red", "hotgirl.green") + "}}}"));

				string output = run.RunHost("MenuManager.OnClickButton Creation\nwait 2\nscreen\n"
					+ "ButtonEx[superCubeButtonCreationMultiple].OnPointerClick null\nwait 3\nscreen\nUnityEngine.GameObject.Find okButton\n"
					+ "wait 5\nUnityEngine.GameObject.Find okButton\nCreationManager.ResetScene true\nwait 2\nscreen\n"
					+ "CreationManager.skipAnim\nwait 1\nUnityEngine.Time.get_timeScale\nUnityEngine.GameObject.Find okButton\n"
					+ "CreationManager.ResetScene true\nwait 1\nUnityEngine.GameObject.Find backButton\n");

				GameRun.NoErrors(output);
				string[] finds = output.Split("[Host] UnityEngine.GameObject.Find = ");
				Assert.StartsWith("\n", finds[1]);
				Assert.StartsWith("okButton", finds[2]);
				Assert.StartsWith("okButton", finds[3]);
				Assert.StartsWith("backButton", finds[4]);
				Assert.Contains("Global CreationScreen/heroInfo/heroName: Hotgirl", output);
				Assert.Contains("[Host] UnityEngine.Time.get_timeScale = 1", output);
				Assert.Contains("Global CreationScreen/creationGroup/substancesDialog/cubeTiers: 1-3", output);
				Assert.Contains("Global CreationScreen/creationGroup/substancesDialog/singleSuperCreationText: 100", output);
				Assert.Contains(" + HERO UID:h7", output);
				Assert.Contains("Global CreationScreen/heroInfo/heroName: Thor", output);
				Assert.Contains("Global CreationScreen/heroInfo/lvl: 2", output);
				Assert.Contains("Global CreationScreen/heroInfo/hp: 965", output);
			}
		}

		// Cubes first, then gems; without either the recharge offer; a creation that would overflow the roster offers
		// slots instead; the free cube's ad is never ready, so after its wait the code gives the cube.
		[Fact]
		public void CreationPaysWithCubesOrGemsAndNeedsRosterRoom()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"gems\": 350,", "\"gems\": 50,", "\"slots\": 20,", "\"slots\": 11,"));
				run.Reply("claimHero", Data("{\"heroes\": {\"h7\": {" + Thor3 + "}}}"));
				run.Reply("expandHeroSlots", Data("{\"syncDB\": {\"gold\": 12500, \"gems\": 50, \"honor\": 0, \"towerCoins\": 0, \"quickKey\": 0, \"energy\": 25, \"arenaTickets\": 4, \"slots\": 16}}"));

				string output = run.RunHost("MenuManager.OnClickButton Creation\nwait 2\n"
					+ "ButtonEx[superCubeButtonCreation].OnPointerClick null\nscreen\n"
					+ "ButtonEx[cubeButtonCreation].OnPointerClick null\nscreen\n"
					+ "ButtonEx[basicCubeButtonCreationMultiple].OnPointerClick null\nscreen\n"
					+ "ExpandSlotsDialog.BuyWithGems\nwait 1\nscreen\n"
					+ "ButtonEx[basicCubeButtonCreationMultiple].OnPointerClick null\nwait 3\n"
					+ "CreationManager.ResetScene true\nwait 1\nButtonEx[freeCubeBtn].OnPointerClick null\nwait 34\n");

				GameRun.NoErrors(output);
				Assert.Contains("modalText: You do not have enough gems. Do you want to get more?", output);
				Assert.Contains("modalText: You have no X-Cubes. Do you want to get more?", output);
				Assert.Contains("CanvasExpandSlots(Clone)/dialog/currentText: 3", output);
				Assert.Contains("CanvasExpandSlots(Clone)/dialog/maxText: 11", output);
				Assert.Contains("modalText: Your hero slots have been expanded.", output);
				Assert.Contains(" + HERO UID:h7", output);
				Assert.Contains("Ads TimeOut: Give the price", output);
				Assert.Contains("OnEventAD (Creation) = Finished, status= CLOSE_FINISHED,param = freeCube", output);
			}
		}

		// Tokens of the save game are listed with what their tier needs and sold at the tier price times the amount;
		// special creations are asked for, listed, left with Back and claimed.
		[Fact]
		public void TokensSellAndSpecialCreationsClaim()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login());
				run.Reply("claimHero-sell", Data("{\"syncDB\": {\"gold\": 27620, \"gems\": 350, \"honor\": 0, \"towerCoins\": 0, \"quickKey\": 0, \"energy\": 25, \"arenaTickets\": 4, \"slots\": 20, \"tokens\": {\"thor_red\": 0}}}"));
				run.Reply("getSpecialCreations", Data("{\"specialTokens\": [{\"uid\": \"s1\", \"startTS\": 1764000000, \"endTS\": 2000000000, \"heroes\": [{\"key\": \"hero\", \"sub\": \"thor.red\", \"quantity\": 1, \"tier\": 3}]}]}"));
				run.Reply("claimHero", Data("{\"heroes\": {\"h7\": {" + Thor3 + "}}}"));

				string output = run.RunHost("MenuManager.OnClickButton Creation\nwait 2\nCreationManager.OpenTokens\nwait 1\nscreen\n"
					+ "ButtonEx[thor.red].OnPointerClick null\nCreationManager.SellToken true\nscreen\n"
					+ "UnityEngine.UI.Button[okButton].OnPointerClick null\nwait 1\nscreen\n"
					+ "CreationManager.Back\nscreen\nCreationManager.OpenSpecialTokens\nwait 1\nscreen\nCreationManager.Back\nUnityEngine.GameObject.Find specialTokensDialog\n"
					+ "CreationManager.OpenSpecialTokens\nwait 1\nSpecialTokensManager.CreateHero\nwait 3\n");

				GameRun.NoErrors(output);
				Assert.Contains("tokenInstances/thor.red/currentAmount: 35", output);
				Assert.Contains("tokenInstances/thor.red/requiredAmount: 30", output);
				Assert.Contains("modalText: Sell 35 tokens for 15,120 gold?", output);
				Assert.Contains("Global CreationScreen/creationGroup/substancesDialog/tokensAmountText: 0", output);
				Assert.Contains("specialTokensDialog/heroContent/template(Clone)", output);
				Assert.Contains("specialTokensDialog/creationCost: 50", output);
				Assert.Contains("[Host] UnityEngine.GameObject.Find = \n", output);
				Assert.Contains(" + HERO UID:h7", output);
			}
		}

		[Fact]
		public void PowerUpShowsTheComputedXPAndGoldThenTheRepliedLevel()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login());
				run.Reply("heroBoostXP", Data("{\"heroes\": {\"h1\": {\"key\": \"thor.blue\", \"level\": 10, \"xp\": 230, \"tier\": 3, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []}},"
					+ " \"materials\": [\"h2\"], \"rewards\": [{\"key\": \"xp\", \"sub\": \"heroes\", \"quantity\": 1679}]}"));

				string output = run.RunHost("MenuManager.OnClickButton Fuse\nwait 2\n"
					+ "ButtonEx[thor.blue].OnPointerClick null\nwait 1\nButtonEx[bowman.dark].OnPointerClick null\nwait 1\nscreen\n"
					+ "FuseManager.PowerUp true\nUnityEngine.UI.Button[okButton].OnPointerClick null\nwait 8\nscreen\n"
					+ "FuseManager.OpenHelp\nFuseManager.CloseHelp\nFuseManager.Close\nwait 2\nscreen\n");

				GameRun.NoErrors(output);
				Assert.Contains("Global FuseScreen/xpText: 555 %", output);
				Assert.Contains("Global FuseScreen/NextInfo/lvlNext: 10", output);
				Assert.Contains("Global FuseScreen/powerUpCostText: 750", output);
				Assert.Contains("POWERUP SUCCESS", output);
				Assert.Contains("Global FuseScreen/lvlCurrent: 10", output);
				Assert.Contains("Global FuseScreen/heroesContent/thor.blue/level: 10", output);
				Assert.Contains("MenuManager/playerLvl: 6", output);
			}
		}

		// The power up's preview stops at the main hero's level cap (bowman.dark tier 2: 20), however much XP the material gives.
		[Fact]
		public void PowerUpPreviewStopsAtTheHerosLevelCap()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"level\": 4,", "\"level\": 19,", "\"level\": 5,", "\"level\": 12,"));

				string output = run.RunHost("MenuManager.OnClickButton Fuse\nwait 2\n"
					+ "ButtonEx[bowman.dark].OnPointerClick null\nwait 1\nButtonEx[thor.blue].OnPointerClick null\nwait 1\nscreen\n");

				GameRun.NoErrors(output);
				Assert.Contains("Global FuseScreen/NextInfo/lvlNext: 20", output);
				Assert.Contains("Global FuseScreen/xpText: 100 %", output);
			}
		}

		// A tier-up needs the main hero at its highest level and as many materials of its tier as the tier; at that level a
		// power up with the same hero raises a skill, and a tier up follows in the same visit.
		[Fact]
		public void TierUpNeedsTheMaxLevelAndItsTierOfMaterials()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"level\": 4,", "\"level\": 20,", "\"h2\": {", "\"h5\": {\"key\": \"bowman.dark\", \"level\": 3, \"xp\": 0, \"tier\": 2, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []},"
					+ " \"h6\": {\"key\": \"thor.red\", \"level\": 4, \"xp\": 0, \"tier\": 2, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []},"
					+ " \"h7\": {\"key\": \"bowman.dark\", \"level\": 2, \"xp\": 0, \"tier\": 1, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []}, \"h2\": {"));
				run.Reply("heroBoostXP", Data("{\"heroes\": {\"h2\": {\"key\": \"bowman.dark\", \"level\": 20, \"xp\": 0, \"tier\": 2, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [2, 1], \"runes\": []}}, \"materials\": [\"h7\"]}"));
				run.Reply("heroTierUp", Data("{\"heroes\": {\"h2\": {\"key\": \"bowman.dark\", \"level\": 1, \"xp\": 0, \"tier\": 3, \"evolve\": 0, \"locked\": 0, \"training\": 0, \"skills\": [1, 1], \"runes\": []}}, \"materials\": [\"h5\", \"h6\"]}"));

				string output = run.RunHost("MenuManager.OnClickButton Fuse\nwait 2\n"
					+ "ButtonEx[thor.blue].OnPointerClick null\nwait 1\nFuseManager.Evolve true\nscreen\nButtonEx[thor.blue].OnPointerClick null\nwait 1\n"
					+ "ButtonEx[bowman.dark].OnPointerClick null\nwait 1\nButtonEx[2].OnPointerClick null\nwait 1\nFuseManager.PowerUp true\n"
					+ "UnityEngine.UI.Button[okButton].OnPointerClick null\nwait 4\nscreen\n"
					+ "FuseManager.skipSkillUpgrade\nwait 4\nFuseManager.ResetScene\nwait 1\n"
					+ "ButtonEx[4].OnPointerClick null\nwait 1\nFuseManager.Evolve true\nscreen\n"
					+ "FuseManager.CloseHelpTierUp\nButtonEx[3].OnPointerClick null\nwait 1\nFuseManager.Evolve true\nscreen\n"
					+ "UnityEngine.UI.Button[okButton].OnPointerClick null\nwait 8\nscreen\n");

				GameRun.NoErrors(output);
				Assert.Contains("modalText: The hero must reach level 25 to tier up.", output);
				Assert.Contains("Global FuseScreen/evolveCostText: 4,500", output);
				Assert.Contains("helpTierModal/hint: Fuse 2 heroes of tier 2 into Bowman.", output);
				Assert.Contains("modalText: The chosen heroes will be used up. Go on?", output);
				Assert.Contains("[GameSparks] sent heroBoostXP {\"heroUID\":\"h2\",\"materials\":\"[\\\"h7\\\"]\"", output);
				Assert.Contains("Global FuseScreen/skillUpgraded/skillLvlText: 2", output.Split("FuseManager.skipSkillUpgrade")[0]);
				Assert.DoesNotContain("skillUpgraded", output.Split("FuseManager.skipSkillUpgrade")[1]);
				Assert.Contains("EVOLVE SUCCESS", output);
				Assert.Contains("Global FuseScreen/maxLvlCurrent: 25", output);
				Assert.DoesNotContain("heroesContent/thor.red", output.Substring(output.LastIndexOf("EVOLVE SUCCESS")));
			}
		}

		// The fuse prices and XP as the game config gives them: gold by the material's tier times the main hero's tier,
		// XP by the material's tier and level, twice for food and half again for food of the same colour.
		[Fact]
		public void FuseGoldAndXPFollowTheConfig()
		{
			var fuse = new GameConfig.Fuse();
			Assert.Equal(750, fuse.getGoldInfo(3, 2));
			Assert.Equal(450, fuse.getGoldInfo(3, 1));
			Assert.Equal(1679, fuse.getXPInfo(4, 2, false, false));
			Assert.Equal(1600, fuse.getXPInfo(1, 1, true, false));
			Assert.Equal(2400, fuse.getXPInfo(1, 1, true, true));
			Assert.Equal(4500, fuse.getEvolveInfo(2));
		}

		[Fact]
		public void TheGymLevelsUpATrainedHeroTrainsAnotherAndUnlocksATreadmill()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 9",
					H1Training, H1Training.Replace("\"training\": 0", "\"training\": 1764990000"), "\"trainLocked\": [0, 0, 1, 1]", "\"trainLocked\": [0, 0, 0, 1]"));
				run.Reply("heroTraining-1", Data("{\"heroes\": {\"h1\": {\"key\": \"thor.blue\", \"level\": 6, \"xp\": 0, \"tier\": 3, \"evolve\": 0, \"locked\": 0, \"training\": 1765000000, \"skills\": [1, 1], \"runes\": []}}}"));
				run.Reply("heroTraining-0", Data("{\"heroes\": {\"h2\": {\"key\": \"bowman.dark\", \"level\": 4, \"xp\": 20, \"tier\": 2, \"evolve\": 0, \"locked\": 0, \"training\": 1765000000, \"skills\": [1, 1], \"runes\": []}}}"));

				string output = run.RunHost("MenuManager.OnClickButton Gym\nwait 3\nscreen\n"
					+ "ButtonEx[thor.blue].OnPointerClick null\nwait 2\nButtonEx[bowman.dark].OnPointerClick null\nwait 2\nscreen\n"
					+ "GymManager.UnlockTreadmill 3\nscreen\nGymManager.UnlockTreadmillAnswer true\nwait 1\nGymManager.Close\nwait 2\nscreen\n");

				GameRun.NoErrors(output);
				Assert.Contains("Global GymScreen/trainingDialogs/0/visibleObject/levelText: Level 5", output);
				Assert.Contains("Global GymScreen/trainingDialogs/0/visibleObject/levelText: Level 6", output);
				Assert.Contains("Global GymScreen/heroesContent/thor.blue/level: 6", output);
				Assert.Contains("Global GymScreen/trainingDialogs/1/visibleObject/levelText: Level 4", output);
				Assert.Contains("Global GymScreen/trainingDialogs/1/visibleObject/xpText: 11 %", output);
				Assert.Contains("Global GymScreen/unlockInfoModal/unlockCost: 50", output);
				Assert.Contains("MenuManager/playerLvl: 9", output);
			}
		}

		// A hero (hotgirl, whose overlay follows her HUD node) trains on the first unlocked free treadmill; a treadmill is
		// unlocked only with the gems it costs.
		[Fact]
		public void TrainingTakesTheFirstUnlockedTreadmillAndUnlockingNeedsGems()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Login("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 9",
					"\"gems\": 350,", "\"gems\": 10,", "\"trainLocked\": [0, 0, 1, 1]", "\"trainLocked\": [1, 0, 0, 0]"));
				run.Reply("heroTraining-0", Data("{\"heroes\": {\"h3\": {\"key\": \"hotgirl.green\", \"level\": 7, \"xp\": 10, \"tier\": 3, \"evolve\": 0, \"locked\": 1, \"training\": 1765000000, \"skills\": [1, 1], \"runes\": []}}}"));

				string output = run.RunHost("MenuManager.OnClickButton Gym\nwait 2\n"
					+ "ButtonEx[hotgirl.green].OnPointerClick null\nwait 2\nscreen\n"
					+ "GymManager.UnlockTreadmill 0\nGymManager.UnlockTreadmillAnswer true\nscreen\n");

				GameRun.NoErrors(output);
				Assert.Contains("Global GymScreen/trainingDialogs/1/visibleObject/levelText: Level 7", output);
				Assert.DoesNotContain("trainingDialogs/0/visibleObject/levelText", output);
				Assert.Contains("modalText: You do not have enough gems. Do you want to get more?", output);
			}
		}
	}
}
