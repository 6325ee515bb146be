/*
 * Drives scripted host sessions through the shop, market, tower shop, events and offers, with
 * server replies that are shipped ones or edited copies of them. The host's text output is then
 * cut at its wait markers so each assert reads one screen. Each test registers its replies on the
 * run before RunHost, so they are in place when the scripted clicks send requests. In each cut,
 * index 0 is the output before the first "wait 1" and index n is the output after the nth.
 */
using Xunit;

namespace Game.Tests
{
	// Jobs 20 (shop, market, tower shop, in-app purchases) and 26 (events and offers), run as the host runs them.
	public class ShopTests
	{
		/// <summary>
		/// Host command that clicks the button named okButton; scripts append it after each step
		/// that leaves a ModalPanel message open.
		/// </summary>
		const string Ok = "UnityEngine.UI.Button[okButton].OnPointerClick null\n";

		// The shipped replies of the shop's events, for a test to use as its own; the player starts (and is refreshed)
		// with that many gems.
		static void ShopReplies(GameRun run, int gems = 350)
		{
			// Only the literal text "\"gems\": 350" is swapped, so with gems 10 the reply carries
			// "\"gems\": 10"; if the shipped text differed, the player would keep 350.
			run.Reply("login", GameRun.ShippedReply("login").Replace("\"gems\": 350", "\"gems\": " + gems));
			run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer").Replace("\"gems\": 350", "\"gems\": " + gems));
			// Tests that need an edited reply for one of these keys register it after calling
			// this, as the market tests do with marketManager-get.
			foreach (string key in new[] { "buyItem", "marketManager-get", "marketManager-renew", "marketManager-buy",
				"TowerManager-getShop", "TowerManager-buy", "fbLike", "checkStatus" })
				run.Reply(key, GameRun.ShippedReply(key));
		}


		/// <summary>
		/// Shop, then two essentials bought for gems, then the market with an added nanochip row,
		/// then the tower shop and back to the menu.
		/// </summary>
		[Fact]
		public void ShopSellsAnEssentialForGemsThenTheMarketAndTheTowerShopListAndSellTheirItems()
		{
			using (var run = new GameRun())
			{
				// A key with an item suffix is registered next to the plain buyItem reply, so only
				// the premium cube gets the edited reward.
				ShopReplies(run);
				// The premium cube's reply marks its reward as a free card.
				run.Reply("buyItem-cube_2", GameRun.ShippedReply("buyItem").Replace("{ \"key\": \"currency\", \"sub\": \"energy\", \"quantity\": 30 }",
					"{\"key\": \"freeCard\"}, {\"key\": \"hero\", \"sub\": \"bowman_dark\", \"quantity\": 1}").Replace("\"gems\": 320", "\"gems\": 20"));
				// Appends a rune row with uid m5 after the last gems-priced item; its option
				// atk_12 is what the info window later shows as +12.
				run.Reply("marketManager-get", GameRun.ShippedReply("marketManager-get").Replace("\"currency\": \"gems\" }\n",
					"\"currency\": \"gems\" }, { \"uid\": \"m5\", \"key\": \"rune\", \"cost\": 900, \"runeInfo\": {\"s\": \"atk\", \"l\": 3, \"o\": [\"atk_12\"]} }\n"));

				// Only "wait 1" leaves the "waited 1 s" marker split on below; the 1.5 s and 2 s
				// waits around the mystery card leave other markers and do not shift the screen
				// indexes. Six one-second waits give screens 1 to 6: shop, after the refill,
				// market, tower shop, after the tower energy buy, menu.
				string output = run.RunHost("MenuManager.OnClickButton Shop\nwait 1\nscreen\n"
					+ "ButtonEx[Energy refill].OnPointerClick null\n" + Ok + "wait 1\nscreen\n" + Ok
					+ "ButtonEx[Premium cube].OnPointerClick null\n" + Ok + "wait 1.5\nscreen\nMysteryCardCanvas.Close\nwait 2\nscreen\n"
					+ "ButtonEx[market].OnPointerClick null\nwait 1\nButtonEx[Nanochip].OnPointerClick null\nscreen\nShopManager.Back\n"
					+ "ButtonEx[tower].OnPointerClick null\nwait 1\nButtonEx[Energy].OnPointerClick null\n" + Ok + "wait 1\nscreen\n"
					+ "ShopManager.Back\nwait 1\nscreen\n");

				// Text after the nth one-second wait, up to the next one, is screens[n].
				string[] screens = output.Split("[Host] waited 1 s");
				Assert.Contains("ShopItem(Clone)/title: Bag of gold", screens[1]);
				Assert.Contains("ShopItem(Clone)/title: Premium cube", screens[1]);
				// Energy goes from 25 to 55 on screens[2] through the shipped buyItem reward of
				// 30.
				Assert.Contains("energyPanel/currentEnergyText: 25", screens[1]);
				Assert.Contains("ModalPanel/modalText: Thank you for your purchase!", screens[2]);
				Assert.Contains("energyPanel/currentEnergyText: 55", screens[2]);
				// The 1.5 s marker appears once, so index 1 is everything after the cube purchase;
				// the part before Close shows the card, and the missing thanks means the free card
				// took the message's place.
				string card = output.Split("[Host] waited 1.5 s")[1];
				Assert.Contains("Runtime - MysteryCardCanvas/title: x 1", card.Split("[Host] MysteryCardCanvas.Close")[0]);
				Assert.DoesNotContain("Thank you", card.Split("[Host] MysteryCardCanvas.Close")[0]);
				Assert.DoesNotContain("MysteryCardCanvas", card.Split("[Host] waited 2 s")[1]);
				Assert.Contains("ShopItem(Clone)/heroName: Thor", screens[3]);
				Assert.Contains("ShopItem(Clone)/title: Market slot", screens[3]);
				// The market lists its own rows and not the essentials.
				Assert.DoesNotContain("title: Bag of gold", screens[3]);
				Assert.Contains("nanobotInfoModal/options/0/value: +12", screens[3]);   // a nanochip row's info
				// The tower shop's energy item lifts the 55 left by the refill to 105.
				Assert.Contains("ShopItem(Clone)/heroName: Bowman", screens[5]);
				Assert.Contains("energyPanel/currentEnergyText: 105", screens[5]);
				// Back from the shop leaves no ShopManager on the menu screen.
				Assert.DoesNotContain("Runtime - ShopManager", screens[6]);
				GameRun.NoErrors(output);
			}
		}

		// A market nanochip's window buys through its own button, and closing it leaves the shop's tab buttons as they were.
		[Fact]
		public void ANanochipsWindowBuysThroughItsOwnButtonAndTheEssentialsTabSwitchesAfterItCloses()
		{
			using (var run = new GameRun())
			{
				ShopReplies(run);
				run.Reply("marketManager-get", GameRun.ShippedReply("marketManager-get").Replace("\"currency\": \"gems\" }\n",
					"\"currency\": \"gems\" }, { \"uid\": \"m5\", \"key\": \"rune\", \"cost\": 900, \"runeInfo\": {\"s\": \"atk\", \"l\": 3, \"o\": [\"atk_12\"]} }\n"));

				// Screens: 1 with the nanochip window open, 2 after closing it and switching to
				// essentials, 3 back on the market through the shopBuy click, 4 after the buy.
				string output = run.RunHost("MenuManager.OnClickButton Market\nwait 1\nButtonEx[Nanochip].OnPointerClick null\nscreen\n"
					+ "NanobotInfo.Close\nShopManager.essentials\nwait 1\nscreen\n"
					+ "ShopManager.market\nwait 1\nButtonEx[Nanochip].OnPointerClick null\nNanobotInfo.shopBuy\nwait 1\nscreen\n");

				string[] screens = output.Split("[Host] waited 1 s");
				Assert.Contains("nanobotInfoModal/nanobotItem/level: Level 3", screens[1]);
				Assert.Contains("ShopManager/infoLabel: Essentials for your adventure.", screens[2]);
				Assert.DoesNotContain("nanobotInfoModal", screens[2]);
				// The request carries the row's uid m5 and the buy command, sent from the window's
				// own button.
				Assert.Contains("[GameSparks] sent marketManager {\"uid\":\"m5\",\"command\":\"buy\"", screens[3]);
				Assert.DoesNotContain("nanobotInfoModal", screens[4]);
				// After the buy the market tab is shown, and the essentials info label is absent.
				Assert.DoesNotContain("infoLabel", screens[4]);
				GameRun.NoErrors(output);
			}
		}

		// Too few gems for an essential or for renewing the market: the recharge question, whose yes opens the gems
		// tab, and no request; too few tower coins: the message only. An in-app item ends unpaid and grants nothing.
		[Fact]
		public void PurchasesNeedTheCurrencyAndInAppItemsAreUnpaid()
		{
			using (var run = new GameRun())
			{
				// With 10 gems the market renew and the gems-priced essential below are refused.
				ShopReplies(run, 10);

				// Screens: 2 after the renew attempt, 3 after yes opens the gems tab, 4 after the
				// in-app chest fails, 6 after the tower gold buy.
				string output = run.RunHost("MenuManager.OnClickButton Market\nwait 1\nShopManager.RefreshSelectMarket True\nwait 1\nscreen\n" + Ok
					+ "wait 1\nscreen\n"
					+ "ButtonEx[Chest of gems].OnPointerClick null\nwait 1\nscreen\n" + Ok
					+ "ButtonEx[tower].OnPointerClick null\nwait 1\nButtonEx[Gold].OnPointerClick null\nwait 1\nscreen\n");

				string[] screens = output.Split("[Host] waited 1 s");
				Assert.Contains("ModalPanel/modalText: You do not have enough gems. Do you want to get more?", screens[2]);
				// The refused renew sent nothing, so the market still lists Thor.
				Assert.Contains("ShopItem(Clone)/heroName: Thor", screens[2]);
				Assert.DoesNotContain("Bowman", screens[2]);
				Assert.Contains("ShopItem(Clone)/title: Chest of gems", screens[3]);
				Assert.DoesNotContain("heroName: Thor", screens[3]);
				// The in-app failure is logged with the item key, so the whole output is searched.
				Assert.Contains("IAP: purchase failed gems_2", output);
				Assert.Contains("ModalPanel/modalText: The purchase could not be completed. Nothing was charged.", screens[4]);
				Assert.Contains("ModalPanel/modalText: You do not have enough tower coins.", screens[6]);
				Assert.DoesNotContain("Thank you for your purchase!", output);
				GameRun.NoErrors(output);
			}
		}

		/// <summary>
		/// The clock offer opens the event canvas on the weekend offer, whose in-app buy fails. The
		/// events button then lists gold cave and duels without the offer. Tab 1 shows the duels
		/// and tab 0's Play opens the gold cave mission.
		/// </summary>
		[Fact]
		public void EventsOpenFromTheMenuWithTheirTabsAndTheirButtonsActOnTheEventAndTheClockOffer()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string output = run.RunHost("MenuManager.ClockOfferClick null\nwait 1\nscreen\nUI_BuilderItem[Buy].OnClick\nwait 1\nscreen\n" + Ok
					+ "EventCanvas.Close\nMenuManager.EventsClick null\nwait 1\nscreen\nEventCanvas.SelectTab 1 False\nwait 1\nscreen\n"
					+ "EventCanvas.SelectTab 0 False\nUI_BuilderItem[Play].OnClick\nwait 1\n");

				string[] screens = output.Split("[Host] waited 1 s");
				Assert.Contains("EventCanvas/tabs/offer_weekend/label: Weekend offer", screens[1]);
				Assert.Contains("EventCanvas/eventView/offer_weekend/buy/myText: Buy $0.01", screens[1]);
				Assert.Contains("ModalPanel/modalText: The purchase could not be completed. Nothing was charged.", screens[2]);
				Assert.Contains("EventCanvas/tabs/goldcave/label: Gold cave", screens[3]);
				Assert.Contains("EventCanvas/tabs/duels/label: Arena duels", screens[3]);
				Assert.DoesNotContain("Starter pack", screens[3]);
				Assert.DoesNotContain("tabs/offer_weekend", screens[3]);
				Assert.Contains("eventView/goldcave/time/myText: Ends in", screens[3]);
				Assert.Contains("eventView/duels/fight/myText: Fight", screens[4]);
				Assert.DoesNotContain("eventView/goldcave", screens[4]);
				// Play opens the mission named event-goldcave-1, logged after the last wait.
				Assert.Contains("MapManager - Open Mission: | event-goldcave-1", output);
				GameRun.NoErrors(output);
			}
		}

		// An event whose time ran out comes after the running ones, without its countdown and its play button.
		[Fact]
		public void AnEventWhoseTimeRanOutIsListedLastAndCannotBePlayed()
		{
			using (var run = new GameRun())
			{
				// Gold cave runs 7 days from 1764900000, the duels 30 days.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"lastLoginMS\": \"1765000000000\"", "\"lastLoginMS\": \"1765600000000\""));
				run.Reply("syncPlayer", GameRun.ShippedReply("syncPlayer"));

				string output = run.RunHost("MenuManager.EventsClick null\nwait 1\nscreen\nEventCanvas.SelectTab 1 False\nwait 1\nscreen\n");

				string[] screens = output.Split("[Host] waited 1 s");
				// The expired gold cave tab comes after the running duels, so tab 1 on screens[2]
				// is the gold cave.
				Assert.True(screens[1].IndexOf("tabs/duels/label") < screens[1].IndexOf("tabs/goldcave/label"), screens[1]);
				Assert.Contains("eventView/duels/fight/myText: Fight", screens[1]);
				Assert.Contains("eventView/goldcave/info/myText: Raid the cave each day for gold.", screens[2]);
				Assert.DoesNotContain("goldcave/play", screens[2]);
				Assert.DoesNotContain("goldcave/time", screens[2]);
				GameRun.NoErrors(output);
			}
		}

		// A reply may ask for a dialog, a temporal offer or a bundle offer; the menu shows one each time it is shown.
		[Fact]
		public void ServerDialogsAndOffersThatARepliesAsksForOpenOnTheMenu()
		{
			using (var run = new GameRun())
			{
				ShopReplies(run);
				// The essential's reply asks for a rate dialog with a link parameter and for the
				// weekend offer; the market buy asks for the like dialog.
				run.Reply("buyItem", GameRun.ShippedReply("buyItem").Replace("\"syncDB\"",
					"\"showDialog\": \"CanvasRateUs,param=https://example.org/rate\", \"showTemporalOffer\": \"offer_weekend\", \"syncDB\""));
				run.Reply("marketManager-buy", GameRun.ShippedReply("marketManager-buy").Replace("\"syncDB\"", "\"showDialog\": \"CanvasFBLike\", \"syncDB\""));

				// Each OnStartFromMemory shows the menu again. Showing 1 (screens[3]) opens the
				// offer, showing 2 (screens[4]) the rate dialog, whose Rate opens the link. After
				// the market buy, showing 3 (screens[7]) opens the like dialog, and the inbox
				// follows the like.
				string output = run.RunHost("MenuManager.OnClickButton Shop\nwait 1\nButtonEx[Energy refill].OnPointerClick null\n" + Ok + "wait 1\n" + Ok
					+ "ShopManager.Back\nMenuManager.OnStartFromMemory\nwait 1\nscreen\n"
					+ "EventCanvas.Close\nMenuManager.OnStartFromMemory\nwait 1\nscreen\nCanvasRateUs.Rate\n"
					+ "MenuManager.OnClickButton Market\nwait 1\nButtonEx[Energy].OnPointerClick null\n" + Ok + "wait 1\nShopManager.Back\n"
					+ "MenuManager.OnStartFromMemory\nwait 1\nscreen\nCanvasFBLike.Like\nwait 1\nscreen\nMenuManager.inboxClick\nwait 1\nscreen\n");

				string[] screens = output.Split("[Host] waited 1 s");
				Assert.Contains("EventCanvas/eventView/offer_weekend/title/myText: Weekend offer", screens[3]);
				Assert.DoesNotContain("CanvasRateUs", screens[3]);
				Assert.Contains("[Application] OpenURL https://example.org/rate", screens[4]);
				Assert.DoesNotContain("Weekend offer", screens[4]);
				Assert.Contains("CanvasFBLike(Clone)/rewardAmount: x20", screens[7]);
				// While the like dialog is open, the inbox has already loaded one item.
				Assert.Contains("Loaded Inbox</b> | Items: 1", screens[7]);
				Assert.DoesNotContain("CanvasFBLike(Clone)", screens[8]);
				Assert.Contains("InboxItem/message: Thanks for your like!", screens[9]);
				GameRun.NoErrors(output);
			}
		}
	}
}
