/*
 * Drives the game host through scripted command lines to exercise the Characters screen, then
 * checks the screens it prints. Each test registers server replies on a GameRun by request name,
 * mostly the shipped ones or edited copies, passes one newline-separated script to RunHost and
 * gets back the whole log. The script inserts Look wherever a screen dump is wanted. Screens cuts
 * the log into those dumps, so screens[i] is the dump of the i-th Look, and Rows reads the rune
 * list's rows out of one dump. Assertions match substrings of dumped paths and texts, and every
 * test ends with GameRun.NoErrors on the whole log.
 */
using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Jobs 5-8: the Characters screen (roster and hero info, evolve and crystals, runes, the collection), run as
	// the program itself from the menu with this test's own server replies.
	public class HeroTests
	{
		/// <summary>
		/// Every script begins here: the menu button opens Characters, and the two-second wait
		/// separates that from the first command addressed to the screen.
		/// </summary>
		const string Open = "MenuManager.OnClickButton Characters\nwait 2\n";

		[Fact]
		public void TheRosterListsTheSavedHeroesAndShowsTheSelectedHerosInfoSkillsAndLock()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("lockHero", GameRun.ShippedReply("lockHero"));

				// Six Looks give screens 0 to 5: the roster, hero h2 selected, its first skill,
				// after the lock request, the train attempt's modal, and the menu after the modal
				// is dismissed and the screen closed.
				string output = run.RunHost(Open + Look
					+ "CharacterMenuItem[h2].button\n" + Look
					+ "CharacterManager.SwitchPanel skills\nCharacterManagerSkills.SelectSkill 0\n" + Look
					+ "CharacterManager.SwitchPanel info\nCharacterManagerInfo.lockHero\nwait 1\n" + Look
					+ "CharacterManagerInfo.trainHero\n" + Look
					+ "ModalPanel.okButton\nCharacterManager.Close\nwait 3\n" + Look);
				string[] screens = Screens(output);

				// Roster rows are keyed by hero uid under content, so each level line belongs to
				// one saved hero of the login reply.
				Assert.Contains("CharacterUI/content/h1/level: 5", screens[0]);
				Assert.Contains("CharacterUI/content/h2/level: 4", screens[0]);
				Assert.Contains("CharacterUI/content/h3/level: 7", screens[0]);
				Assert.Contains("CharacterUI/nameTxt: Bowman", screens[1]);
				Assert.Contains("InfoPanel/type: Ranger", screens[1]);
				Assert.Contains("InfoPanel/xpPercentage: 11 %", screens[1]);
				Assert.Contains("InfoPanel/lockText: Lock", screens[1]);
				Assert.Contains("SkillPanel/Title: Arrow", screens[2]);
				// Once lockHero is answered, the button text turns from Lock to Unlock and a toast
				// appears, both read from the same dump.
				Assert.Contains("InfoPanel/lockText: Unlock", screens[3]);
				Assert.Contains("Runtime - ToastCanvas/msg: Hero locked", screens[3]);
				// The player is level 6, as screens[5] shows, so training is refused by the gym's
				// level-8 lock instead of being sent.
				Assert.Contains("modalText: The gym unlocks at level 8.", screens[4]);
				Assert.Contains("MenuManager/playerLvl: 6", screens[5]);
				// Closing the Characters screen removes every CharacterUI path from the dump.
				Assert.DoesNotContain("CharacterUI", screens[5]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void CombiningCrystalsShowsTheNewCountsAndEvolvingAppliesTheReply()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("combineCrystal", GameRun.ShippedReply("combineCrystal"));
				run.Reply("heroWiseUp", GameRun.ShippedReply("heroWiseUp"));

				// Six Looks: h1's evolve panel, the combine dialog for the 5/5 material, after the
				// combine reply, the evolve confirmation, fifteen seconds after confirming, and
				// the crystal shop.
				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel evolve\n" + Look
					+ "CharacterEvolveMaterial[5/5].button\n" + Look
					+ "CombineCrystals.Combine\nwait 1\n" + Look
					+ "CombineCrystals.Close\nCharacterManagerEvolve.Evolve\n" + Look
					+ "ModalPanel.okButton\nwait 15\n" + Look
					+ "CharacterManagerEvolve.OpenShopCrystals\nwait 1\n" + Look);
				string[] screens = Screens(output);

				// The text is owned over required; the 22 is blue1 in the shipped login, the value
				// the refusal test below edits.
				Assert.Contains("evolveMaterials/EvolveMaterial(Clone)/amountText: 22/10", screens[0]);
				Assert.Contains("combine/crystal1AmountText: You have 22", screens[1]);
				Assert.Contains("combine/goldCostText: 10,000", screens[1]);
				// After the shipped combine reply 10 of the first crystal are gone, 22 - 10 = 12,
				// and the second kind rises from 5 to 6; the evolve panel's rows show the same
				// counts.
				Assert.Contains("combine/crystal1AmountText: You have 12", screens[2]);
				Assert.Contains("amountText: 12/10", screens[2]);
				Assert.Contains("amountText: 6/5", screens[2]);
				Assert.Contains("modalText: Evolve this hero?", screens[3]);
				// The evolve reply is checked in the log line rather than a dump: hero h1 ends at
				// tier 4 with WiseUp 1.
				Assert.Contains("Update Hero Info thor.blue #h1</color></b> | Level 5 Tier 4 WiseUp 1", output);
				// Fifteen seconds after confirming, neither the material rows nor the modal remain
				// in the dump.
				Assert.DoesNotContain("amountText", screens[4]);
				Assert.DoesNotContain("ModalPanel", screens[4]);
				Assert.Contains("EventCanvas/eventView/crystalpack_blue/title/myText: Blue crystal pack", screens[5]);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void RunesAreFilteredEquippedUpgradedUnequippedAndSold()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("RuneManager-equip", GameRun.ShippedReply("RuneManager-equip"));
				run.Reply("RuneManager-upgrade", GameRun.ShippedReply("RuneManager-upgrade"));
				// This unequip reply is written out in full: a -1 rune reward takes r3 off, and
				// hero h1 is left with only r1, a level-4 tier-2 rune whose single option is
				// atk_23.
				run.Reply("RuneManager-unequip", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"rune\", \"sub\": \"equip\", \"uid\": \"r3\", \"quantity\": -1}], "
					+ "\"heroes\": {\"h1\": {\"key\": \"thor.blue\", \"level\": 5, \"tier\": 3, \"skills\": [1, 1], \"runes\": [{\"uid\": \"r1\", \"s\": \"atk\", \"p\": 0, \"l\": 4, \"t\": 2, \"o\": [\"atk_23\"]}]}}}}}");
				run.Reply("RuneManager-sell", GameRun.ShippedReply("RuneManager-sell"));

				// Ten Looks give screens 0 to 9. The first FilterRunes press shows Type 2 and the
				// second Type 3; the four further presses bring back a list holding the Level 5
				// rune, which is then equipped into slot 1.
				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel rune\n" + Look
					+ "CharacterManagerRunes.SelectNanobot 1\nwait 1\n" + Look
					+ "RuneManager.FilterRunes\n" + Look
					+ "RuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\n"
					+ "NanobotItem[Level 5].button\nRuneManager.EquipRune true\nwait 1\n" + Look
					+ "NanobotItem[Level 2].button\nRuneManager.UpgradeRune selected\nRuneUpgradeManager.UpgradeRune\nwait 2\n" + Look
					+ "CharacterManager.CloseRuneCanvas\nNanobotItem[Level 5].button\nRuneManager.UnEquipRune false\n" + Look
					+ "ModalPanel.okButton\nwait 1\n" + Look
					+ "NanobotItem[Level 2].button\nRuneManager.SellRune true\nModalPanel.okButton\nwait 1\n" + Look
					+ "CharacterManager.CloseRuneCanvas\n" + Look + "CharacterManager.SwitchPanel info\n" + Look);
				string[] screens = Screens(output);

				Assert.Contains("CharacterUI/RunePanel/0/filled/level: Level 4", screens[0]);
				Assert.Contains("runeManager/filterButton: Type 2", screens[1]);
				// Rows returns only rune list rows, so the Type 2 filter leaves exactly one, Level
				// 5.
				Assert.Equal(new[] { "Level 5" }, Rows(screens[1]));
				Assert.Contains("runeManager/filterButton: Type 3", screens[2]);
				Assert.Equal(new[] { "Level 10" }, Rows(screens[2]));
				Assert.Contains("nanobotsEquipped/1/filled/level: Level 5", screens[3]);
				Assert.Contains("runeManager/currentNanobots: 2", screens[3]);
				// Equipping moves the Level 5 rune into slot 1 and out of the list, and
				// currentNanobots counts the two left; the rows are sorted because their order is
				// not asserted.
				Assert.Equal(new[] { "Level 10", "Level 2" }, Rows(screens[3]).OrderBy(r => r));
				Assert.Contains("runeUpgrade/currentLvlText: Level 3", screens[4]);
				// The upgrade takes r2 from level 2 to 3, as both the upgrade panel and the log
				// line show.
				Assert.Contains("Update Rune Info atk #r2</color></b> | Level 3 Tier 1", output);
				// Unequipping first asks with the gold cost; the removal happens only after
				// okButton, in screens[6], where slot 1 is empty and the count is back to 3.
				Assert.Contains("modalText: Removing this nanochip costs 1,500 gold.", screens[5]);
				Assert.DoesNotContain("nanobotsEquipped/1/", screens[6]);
				Assert.Contains("runeManager/currentNanobots: 3", screens[6]);
				Assert.Equal(new[] { "Level 10", "Level 5" }, Rows(screens[7]).OrderBy(r => r));
				// With the rune canvas closed, the rune panel still shows the level-4 r1 from the
				// unequip reply in slot 0, and no runeManager path remains.
				Assert.Contains("CharacterUI/RunePanel/0/filled/level: Level 4", screens[8]);
				Assert.DoesNotContain("runeManager", screens[8]);
				// r1's atk_23 option has no p marker, so it adds a flat 23 to damage in the info
				// panel.
				Assert.Contains("InfoPanel/dmg: 175 <color=#17f90ffF>+23</color>", screens[9]);
				Assert.DoesNotContain("Short]", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void TheCollectionShowsEveryHeroByElementWithItsDetailAndClosesBackToTheRoster()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string output = run.RunHost(Open + "CharacterManager.Collection\nwait 2\n" + Look
					+ "CollectionManager.SwitchSustance green false\nwait 1\n" + Look
					+ "ButtonEx[Hotgirl (evolved)].onClick\nwait 1\n" + Look
					+ "CollectionDetailManager.MoveTo 1\n" + Look
					+ "CollectionDetailManager.ToggleSprite\n" + Look
					+ "CollectionManager.CloseCollectionDetail\n" + Look
					+ "CharacterManager.CloseCollection\n" + Look);
				string[] screens = Screens(output);

				Assert.Contains("collectionManager/current: 3", screens[0]);
				Assert.Contains("collectionManager/total: 8", screens[0]);
				Assert.Contains("Card(Clone)/heroName: Thor (evolved)", screens[0]);
				Assert.DoesNotContain("CharacterUI", screens[0]);
				Assert.Contains("Card(Clone)/heroName: Hotgirl", screens[1]);
				Assert.DoesNotContain("heroName: Thor", screens[1]);
				Assert.Contains("collectionDetailManager/heroName: Hotgirl (evolved)", screens[2]);
				Assert.Contains("collectionDetailManager/maxLvl: 30", screens[2]);
				Assert.Contains("collectionDetailManager/heroName: Hotgirl", screens[3]);
				Assert.Contains("collectionDetailManager/maxLvl: 25", screens[3]);
				Assert.Contains("collectionDetailManager/heroName: Hotgirl (evolved)", screens[4]);
				Assert.DoesNotContain("collectionDetailManager", screens[5]);
				Assert.Contains("collectionManager/total: 8", screens[5]);
				Assert.Contains("CharacterUI/content/h1/level: 5", screens[6]);
				Assert.DoesNotContain("collectionManager", screens[6]);
				GameRun.NoErrors(output);
			}
		}

		// The evolve requirement: owned crystals count at most up to each requirement, so an excess of one kind
		// does not make up for a shortfall in another, and the evolve is refused without a request.
		[Fact]
		public void AnExcessOfOneCrystalDoesNotMakeUpForAnotherAndTheEvolveIsRefused()
		{
			using (var run = new GameRun())
			{
				// The edit gives 30 of the first crystal against a need of 10 and 4 of the second
				// against a need of 5. A plain sum, 34 against 15, would pass; counting each kind
				// only up to its need gives 10 + 4 = 14, one short of 15.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"blue1\": 22, \"blue2\": 5", "\"blue1\": 30, \"blue2\": 4"));
				// A heroWiseUp reply is ready, so the missing Update Hero Info line shows that the
				// request was never made, not that it went unanswered.
				run.Reply("heroWiseUp", GameRun.ShippedReply("heroWiseUp"));

				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel evolve\n"
					+ "CharacterManagerEvolve.Evolve\nwait 1\n" + Look);

				Assert.Contains("amountText: 30/10", output);
				Assert.Contains("modalText: You don't have enough crystals to evolve this hero.", Screens(output)[0]);
				Assert.DoesNotContain("Update Hero Info", output);
				GameRun.NoErrors(output);
			}
		}

		// The rune checks before a request: equipping into a taken slot asks first and sends nothing when
		// cancelled; unequipping with a full nanochip inventory is refused.
		[Fact]
		public void ATakenSlotAsksBeforeEquippingAndAFullInventoryRefusesTheUnequip()
		{
			using (var run = new GameRun())
			{
				// Three more runes, r5 to r7, are inserted before r2 in the saved list, which
				// raises the unequipped count to the 6 that screens[0] shows, where the unequip is
				// refused.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"r2\": {", "\"r5\": {\"s\": \"atk\", \"p\": 3, \"l\": 7, \"t\": 1, \"o\": [\"atk_10\"]},\n"
					+ "\"r6\": {\"s\": \"atk\", \"p\": 4, \"l\": 8, \"t\": 1, \"o\": [\"atk_10\"]},\n"
					+ "\"r7\": {\"s\": \"atk\", \"p\": 5, \"l\": 9, \"t\": 1, \"o\": [\"atk_10\"]},\n\"r2\": {"));
				run.Reply("RuneManager-equip", GameRun.ShippedReply("RuneManager-equip"));
				run.Reply("RuneManager-unequip", GameRun.ShippedReply("RuneManager-unequip"));

				// Slot 0 already holds the level-4 rune, so equipping Level 2 into it asks to
				// replace it. Cancelling sends nothing, and UnEquipRune on the same slot then
				// meets the full inventory.
				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel rune\nCharacterManagerRunes.SelectNanobot 0\nwait 1\n"
					+ "NanobotItem[Level 2].button\nRuneManager.EquipRune true\n" + Look
					+ "ModalPanel.cancelButton\nwait 1\nRuneManager.UnEquipRune false\n" + Look);
				string[] screens = Screens(output);

				Assert.Contains("runeManager/currentNanobots: 6", screens[0]);
				Assert.Contains("modalText: This slot already holds a nanochip. Replace it?", screens[0]);
				Assert.Contains("modalText: You have no free nanochip slots.", screens[1]);
				Assert.Contains("nanobotsEquipped/0/filled/level: Level 4", screens[1]);
				// No hero update in the log means neither the equip reply nor the unequip reply
				// was applied.
				Assert.DoesNotContain("Update Hero Info", output);
				GameRun.NoErrors(output);
			}
		}

		// The rune upgrade checks: a nanochip at the maximum level does not open the upgrade, and an upgrade that
		// costs more gold than the player has is refused without a request.
		[Fact]
		public void AMaxLevelRuneIsNotUpgradedNorOneThatCostsMoreGoldThanThePlayerHas()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("RuneManager-upgrade", GameRun.ShippedReply("RuneManager-upgrade").Replace("r2", "r3"));

				// Six filter presses show both the Level 10 and the Level 5 rune. Level 10 is at
				// its maximum and opens only a modal; Level 5 opens the upgrade panel at 13,200,
				// more than the shipped 12,500 gold, so the upgrade is refused.
				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel rune\nCharacterManagerRunes.SelectNanobot 0\nwait 1\n"
					+ "RuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\n"
					+ "NanobotItem[Level 10].button\nRuneManager.UpgradeRune selected\n" + Look
					+ "ModalPanel.okButton\nNanobotItem[Level 5].button\nRuneManager.UpgradeRune selected\nRuneUpgradeManager.UpgradeRune\nwait 1\n" + Look);
				string[] screens = Screens(output);

				Assert.Contains("modalText: This nanochip is at its maximum level.", screens[0]);
				Assert.DoesNotContain("runeUpgrade", screens[0]);
				Assert.Contains("runeUpgrade/upgradeCostText: 13,200", screens[1]);
				Assert.Contains("modalText: You don't have enough gold. Get more?", screens[1]);
				Assert.DoesNotContain("Update Rune Info", output);
				GameRun.NoErrors(output);
			}
		}

		// An upgrade reply whose rune reward names no known nanochip shows the error and lets the next upgrade be sent.
		[Fact]
		public void AnUpgradeReplyWithoutTheNanochipShowsTheErrorAndTheNextUpgradeIsSent()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				// The reply's only reward names r9, which is none of the player's runes, so the
				// client has no nanochip to update.
				run.Reply("RuneManager-upgrade", "{\"result\": {\"data\": {\"rewards\": [{\"key\": \"rune\", \"sub\": \"upgrade\", \"uid\": \"r9\", \"quantity\": 1}]}}}");

				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\nCharacterManager.SwitchPanel rune\nCharacterManagerRunes.SelectNanobot 1\nwait 1\n"
					+ "RuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\nRuneManager.FilterRunes\n"
					+ "NanobotItem[Level 2].button\nRuneManager.UpgradeRune selected\nRuneUpgradeManager.UpgradeRune\nwait 2\n" + Look
					+ "ModalPanel.okButton\nRuneUpgradeManager.UpgradeRune\nwait 2\n");

				Assert.Contains("modalText: The nanochip could not be updated.", Screens(output)[0]);
				// Splitting gives one more part than there are matches, so 3 parts means two
				// upgrade requests went out: the first one and the retry after the error was
				// dismissed.
				Assert.Equal(3, output.Split("sent RuneManager {\"command\":\"upgrade\"").Length);
				GameRun.NoErrors(output);
			}
		}

		// A nanochip option is a percentage only with the p marker: a tier-3 attack option adds its value.
		[Fact]
		public void ANanochipOptionIsAPercentageOnlyWithThePMarker()
		{
			using (var run = new GameRun())
			{
				// The shipped r1 options atk_23 and def_4 become atk-t3_23 and def-p_4: the tier
				// marker leaves the first a flat value, and the p marker makes the second a
				// percentage.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"o\": [\"atk_23\", \"def_4\"]", "\"o\": [\"atk-t3_23\", \"def-p_4\"]"));

				string output = run.RunHost(Open + "CharacterMenuItem[h1].button\n" + Look
					+ "CharacterManager.SwitchPanel rune\nCharacterManagerRunes.SelectNanobot 0\nwait 1\nNanobotItem[Level 4].button\nwait 1\n" + Look);
				string[] screens = Screens(output);

				Assert.Contains("InfoPanel/dmg: 175 <color=#17f90ffF>+23</color>", screens[0]);
				// Defence gains +3, not +4, so the p-marked 4 is applied as a percentage of the
				// stat instead of being added.
				Assert.Contains("InfoPanel/def: 87 <color=#17f90ffF>+3</color>", screens[0]);
				// The newline after +23 pins the end of the value, so a trailing % would fail the
				// match.
				Assert.Contains("options/0/value: +23\n", screens[1]);
				Assert.Contains("options/1/value: +4 %", screens[1]);
				GameRun.NoErrors(output);
			}
		}

		// Before each screen the test runs "wait 0", so that each printed screen can be found.
		const string Look = "wait 0\nscreen\n";

		static string[] Screens(string output)
		{
			// The host prints a command's echo after that command's output, so the text between a
			// "waited 0 s" line and the next "[Host] " line is exactly the dump printed by the
			// following screen command. Skip(1) drops the log before the first Look.
			return output.Split("[Host] waited 0 s").Skip(1).Select(s => s.Split("\n[Host] ")[0]).ToArray();
		}

		// The texts of the rune list's rows, in their order.
		static string[] Rows(string screen)
		{
			// Each row line reads path: text, and the element after the first ": " is the row's
			// level text, such as Level 5.
			return screen.Split('\n').Where(l => l.Contains("nanoContent/template(Clone)/filled/level: "))
				.Select(l => l.Split(": ")[1].Trim()).ToArray();
		}

	}
}
