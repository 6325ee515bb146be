/*
 * Checks the menu's panels and the alliance and chat overlays by running the game host on scripted
 * commands and matching its log. Each test queues replies by request name on a GameRun, often
 * edited copies of the shipped ones, runs a script built by Lines, and checks the sent-request
 * lines, the dumped UI paths and the toast or modal texts. A GameRun can be run more than once,
 * and replies registered again before a later run replace what that run receives, as in the quest
 * lock and alliance naming tests.
 */
using System;
using Xunit;

namespace Game.Tests
{
	// Apart from the other classes: a GameRun sets the test process's folders, which a test that starts the game in
	// this process reads.
	[CollectionDefinition("Panels", DisableParallelization = true)]
	public class PanelsCollection
	{
	}

	// Jobs 21-25 and 27: the menu panels (quests, daily and beginner rewards, settings, inbox) and the alliance and
	// chat overlays, run as the program runs (GameRun.RunHost) on each test's own replies.
	[Collection("Panels")]
	public class PanelTests
	{
		[Fact]
		public void QuestsListClaimAndLeadToTheirPlace()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("claimQuest", GameRun.ShippedReply("claimQuest"));

				// The achievement quest q1 is claimable, so clicking it sends claimQuest. The
				// daily q0_create_1 is not done yet, so clicking it leads to its place without
				// sending a claim, as the missing claim line shows.
				string output = run.RunHost(Lines(
					"MenuManager.questClick achievement", "screen",
					"QuestScreenManager.OnClickItem q1_mission_history-0_1", "wait 1", "screen", "wait 3",
					"QuestScreenManager.SwitchTab Daily true", "screen",
					"QuestScreenManager.OnClickItem q0_create_1", "wait 1", "screen"));

				Assert.Contains("Global - QuestAlert/title: Finish chapter I", output);
				// The three-second wait before SwitchTab gives the alert time to leave the log
				// after that echo.
				Assert.DoesNotContain("Global - QuestAlert", output.Split("[Host] QuestScreenManager.SwitchTab")[1]);   // its clip ended
				Assert.Contains("Content/q1_mission_history-0_1/buttonText: Collect", output);
				Assert.Contains("Content/q2_levelup_player_10/buttonText: In progress", output);
				Assert.Contains("[GameSparks] sent claimQuest {\"quid\":\"q1_mission_history-0_1\"", output);
				Assert.Contains("Content/q1_mission_history-0_1/buttonText: Completed", output);
				Assert.Contains("Runtime - ToastCanvas/msg: Quest reward collected!", output);
				Assert.Contains("Content/q0_create_1/title: Create a hero", output);
				Assert.DoesNotContain("[GameSparks] sent claimQuest {\"quid\":\"q0_create_1\"", output);
				// Last limits the check to the end of the log, so the quest list may appear in
				// earlier dumps but not there.
				Assert.DoesNotContain("QuestManager/ScrollQuest/QuestContent", Last(output));
				GameRun.NoErrors(output);

				// Below level 3 the daily tab shows the lock instead of the list.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 2"));
				string locked = run.RunHost(Lines("MenuManager.questClick daily", "screen"));

				Assert.Contains("MenuManager/QuestManager/locked: Daily quests unlock at level 3.", locked);
				Assert.DoesNotContain("QuestManager/ScrollQuest/QuestContent", locked);
				GameRun.NoErrors(locked);
			}
		}

		[Fact]
		public void TheTaskTooltipGoesToTheOpenMission()
		{
			using (var run = new GameRun())
			{
				// Adds a timer entry for cosmus-0, which the task tooltip then names as open and
				// GoToMission goes to.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"timers\": {", "\"timers\": {\"cosmus-0\": 2000000000, "));

				string output = run.RunHost(Lines("MenuManager.questClick daily", "MenuManager.crystalsClick #1", "screen", "TaskToolTip.GoToMission", "wait 1"));

				Assert.Contains("MenuManager/taskToolTip/uiText: Cosmus is open: defeat it!", output);
				Assert.Contains("GOTO cosmus-0", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ClaimedDailyQuestsHideAndTheDailyResetRefreshesThem()
		{
			using (var run = new GameRun())
			{
				// All five daily quests are saved as claimed (1), so the first dump lists none of
				// them; the syncPlayer reply sets them back to 0 with a new dailyTS.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"daily\": {},",
					"\"daily\": {\"q0_daily\": 1, \"q0_mission_3\": 1, \"q0_create_1\": 1, \"q0_tierup_1\": 1, \"q0_consume_gold_1000\": 1},"));
				run.Reply("syncPlayer", "{\"result\": {\"data\": {\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 25, \"arenaTickets\": 4, \"slots\": 20,"
					+ " \"quests\": {\"dailyTS\": 4102444800, \"daily\": {\"q0_daily\": 0, \"q0_mission_3\": 0, \"q0_create_1\": 0, \"q0_tierup_1\": 0, \"q0_consume_gold_1000\": 0}, \"others\": {}}}}}}");

				// During the three-second wait the daily reset sends syncPlayer, and its reply
				// brings q0_create_1 back with a Go button.
				string output = run.RunHost(Lines("MenuManager.questClick daily", "screen", "wait 3", "screen"));

				string first = output.Split("[Host] waited")[0];
				Assert.DoesNotContain("Content/q0_create_1", first);
				Assert.Contains("[GameSparks] sent syncPlayer", output);
				Assert.Contains("Content/q0_create_1/buttonText: Go", Last(output));
				Assert.DoesNotContain("/timer: ", Last(output));   // the daily reset's timer hides with its panel
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void DailyRewardsOpenOnStartAndClaimTodayAndTheBeginnerReward()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", UnclaimedSecondDay(GameRun.ShippedReply("login")));
				run.Reply("claimDailyReward", GameRun.ShippedReply("claimDailyReward"));
				run.Reply("claimDailyReward-beginnerReward", GameRun.ShippedReply("claimDailyReward-beginnerReward"));

				// The first screen shows the daily panel opened on start with Claim all; clicking
				// the second reward sends claimDailyReward for day 1, and BeginnerRewards is
				// clicked twice.
				string output = run.RunHost(Lines(
					"screen", "DailyRewardObject[2].onClick 1", "wait 1",
					"DailyRewardManager.ClaimAll", "MenuManager.rewardsClick", "wait 1", "screen",
					"BeginnerRewards.OnClick", "wait 1", "BeginnerRewards.OnClick", "wait 1", "screen"));

				Assert.Contains("MenuManager/DailyRewardManager/claimText: Claim all", output.Split("[Host] DailyRewardObject")[0]);
				Assert.Contains("Content/DailyRewardItem(Clone)/amount: x 1,000", output);
				Assert.Contains("[GameSparks] sent claimDailyReward {\"day\":1,", output);
				Assert.DoesNotContain("\"day\":999", output);
				Assert.Contains("MenuManager/DailyRewardManager/claimText: Close", output);
				// [1..] drops the text before the first match, so Single means exactly one
				// beginner claim went out despite two clicks.
				Assert.Single(output.Split("[GameSparks] sent claimDailyReward {\"day\":0,\"type\":\"beginnerReward\"")[1..]);
				Assert.Contains("Runtime - ToastCanvas/msg: Reward collected!", output);
				// Matching only 01:00:0 leaves the last digit of the seconds free.
				Assert.Contains("MenuManager/beginnerRewards/timeOut: 01:00:0", Last(output));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void DaysBeyondTheMonthsRewardsAreNeverClaimable()
		{
			using (var run = new GameRun())
			{
				// Nine days saved for a month of seven rewards: the two extra days are closed, so nothing opens.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"status\": [2, 0, 0, 0, 0, 0, 0]", "\"status\": [2, 0, 0, 0, 0, 0, 0, 0, 1]"));

				// Nothing opens on start; rewardsClick opens the panel with Close only, and
				// ClaimAll then sends no claim.
				string output = run.RunHost(Lines("screen", "MenuManager.rewardsClick", "wait 1", "screen", "DailyRewardManager.ClaimAll"));

				Assert.DoesNotContain("DailyRewardManager", output.Split("[Host] MenuManager.rewardsClick")[0]);
				Assert.Contains("MenuManager/DailyRewardManager/claimText: Close", output);
				Assert.DoesNotContain("[GameSparks] sent claimDailyReward", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void SettingsAvatarSignInsAndContactUs()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("setAvatar", GameRun.ShippedReply("setAvatar"));

				// Sound and music are switched off and avatar #2 is chosen, which sends setAvatar
				// with bowman.dark_0. The two social sign-ins end as cancelled and as unavailable,
				// Contact us is filled in and sent, and Help opens a page.
				string output = run.RunHost(Lines(
					"MenuManager.ConfigClick", "screen", "PlayerConfigManager.SoundCheck False", "PlayerConfigManager.MusicCheck False",
					"PlayerConfigManager.OpenAvatarsDialog", "PlayerConfigManager.SetAvatar #2", "wait 1",
					"PlayerConfigManager.FacebookLogin False", "wait 1", "PlayerConfigManager.GoogleLogin", "wait 1", "screen",
					"MenuManager.ShowContactUs", "UnityEngine.UI.InputField[info].set_text Hello",
					"UnityEngine.UI.InputField[userName].set_text Ann", "UnityEngine.UI.InputField[eMail].set_text a@b.c",
					"ContactUsDialog.OnSend", "screen", "MenuManager.ShowHelp"));

				Assert.Contains("MenuManager/PlayerConfigManager/facebook/status: Disconnected", output);
				Assert.Contains("[GameSparks] sent setAvatar {\"id\":\"bowman.dark_0\"", output);
				Assert.Contains("User cancelled login", output);
				Assert.Contains("Global - ModalPanel/modalText: Google Play Games is not available right now.", output);
				Assert.Contains("[GameSparks] sent contactUs {\"info\":\"Hello\",\"name\":\"Ann\",\"email\":\"a@b.c\"", output);
				Assert.Contains("Global - ModalPanel/modalTitle: Thank you", output);
				Assert.Contains("[Application] OpenURL http://help-portal.example", output);
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void SettingsAreKeptAndAShortMessageIsNotSent()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				// Two runs on one GameRun: the first turns sound and notifications off and closes
				// the panel; the second reads the three toggles back and sends a two-letter
				// message.
				string first = run.RunHost(Lines("MenuManager.ConfigClick", "PlayerConfigManager.SoundCheck False", "PlayerConfigManager.NotificationsCheck False",
					"MenuManager.ClosePopUp config", "screen"));
				string second = run.RunHost(Lines("MenuManager.ConfigClick", "UnityEngine.UI.Toggle[sound].get_isOn",
					"UnityEngine.UI.Toggle[music].get_isOn", "UnityEngine.UI.Toggle[notifications].get_isOn",
					"MenuManager.ShowContactUs", "UnityEngine.UI.InputField[info].set_text Hi", "ContactUsDialog.OnSend", "screen"));

				// Replace strips carriage returns so the three echo lines match with either line
				// ending; the values read back, False, True, False, are what the first run left.
				Assert.Contains("[Host] UnityEngine.UI.Toggle.get_isOn = False\n[Host] UnityEngine.UI.Toggle.get_isOn = True\n[Host] UnityEngine.UI.Toggle.get_isOn = False", second.Replace("\r", ""));
				Assert.DoesNotContain("PlayerConfigManager", Last(first));
				// The message Hi is too short to be sent, so there is neither a contactUs request
				// nor a thank-you modal.
				Assert.DoesNotContain("[GameSparks] sent contactUs", second);
				Assert.DoesNotContain("Thank you", second);
				GameRun.NoErrors(first + second);
			}
		}

		[Fact]
		public void InboxListsAndClaimsGoldAHeroAChestAndAPack()
		{
			using (var run = new GameRun())
			{
				// Adds an alliance chest, in5, after the pack item, so the list also shows a
				// level-3 chest row.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"inboxPack\", \"expireTS\": -1}", "\"inboxPack\", \"expireTS\": -1},"
					+ " {\"uid\": \"in5\", \"key\": \"chest\", \"sub\": \"alliance\", \"quantity\": 3, \"expireTS\": -1}"));
				foreach (string reply in new[] { "claimInbox", "claimInbox-in2", "claimInbox-in3", "claimInbox-in4" })
					run.Reply(reply, GameRun.ShippedReply(reply));

				// #1 claims the gold item in1 and Thor claims in2, adding hero h4; Arena and
				// WelcomePack send claims for in3 and in4. The pack shows the cards screen with
				// 1,500, and Back returns to the menu.
				string output = run.RunHost(Lines(
					"MenuManager.inboxClick", "screen", "InboxManager.OnClickItem #1", "wait 1", "screen",
					"InboxManager.OnClickItem Thor", "wait 1", "InboxManager.OnClickItem Arena", "wait 3",
					"MenuManager.inboxClick", "InboxManager.OnClickItem WelcomePack", "wait 3", "screen", "CardsManager.Back", "wait 3", "screen"));

				Assert.Contains("Content/InboxItem/message: New hero: Thor", output);
				Assert.Contains("Content/WelcomePack/message: Welcome pack", output);
				Assert.Contains("Content/InboxItem/message: Alliance chest: Level 3", output);
				Assert.Contains("[GameSparks] sent claimInbox {\"uid\":\"in1\"", output);
				Assert.Contains("Runtime - ToastCanvas/msg: Collected!", output);
				// The part after the first OnClickItem echo, taken after its waited line, holds
				// the screen dumped once in1 was claimed, and the 2,000 gold row must be gone from
				// it.
				Assert.DoesNotContain("Content/InboxItem/amount: x2,000", output.Split("[Host] InboxManager.OnClickItem")[1].Split("[Host] waited")[1]);
				Assert.Contains("[GameSparks] sent claimInbox {\"uid\":\"in2\"", output);
				Assert.Contains(" + HERO UID:h4", output);
				Assert.Contains("[GameSparks] sent claimInbox {\"uid\":\"in3\"", output);
				Assert.Contains("[GameSparks] sent claimInbox {\"uid\":\"in4\"", output);
				Assert.Contains("CardsManager/content/template(Clone)/quantity: x1,500", output);
				Assert.Contains("MenuManager/playerLvl: 6", Last(output));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void AHeroIsNotClaimedIntoAFullRoster()
		{
			using (var run = new GameRun())
			{
				// Roster slots drop to 2 while three heroes are saved, so the hero cannot fit and
				// no claim is sent.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"slots\": 20,", "\"slots\": 2,"));

				string output = run.RunHost(Lines("MenuManager.inboxClick", "InboxManager.OnClickItem Thor", "wait 1", "screen"));

				Assert.DoesNotContain("[GameSparks] sent claimInbox", output);
				Assert.Contains("Content/InboxItem/message: New hero: Thor", Last(output));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ChatShowsTheLogSendsAndShowsPushedMessages()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				// The clan reply supplies the team id that the ChatLog request then carries.
				run.Reply("ClanManager-MenuInfo", "{\"result\": {\"data\": {\"clan\": {\"teamId\": \"team-0001\", \"teamName\": \"Night Owls\"}}}}");
				// A name ending in .push registers a message pushed by the server; the chat icon
				// shows this one before chat is opened.
				run.Reply("ClanManager-MenuInfo.push", "{\"who\": \"Ann\", \"message\": \"Ready for the season?\"}");
				// A hero news row after the log's two.
				run.Reply("ClanManager-ChatLog", GameRun.ShippedReply("ClanManager-ChatLog").Replace("1764990060000}", "1764990060000}, {\"Who\": \"Mia\","
					+ " \"Message\": \"{\\\"l\\\": {\\\"xx\\\": \\\"Mia got ${heroInfo}\\\"}, \\\"hero\\\": {\\\"key\\\": \\\"bowman.dark\\\", \\\"tier\\\": 2}}\", \"When\": 1764990120000}"));
				// This pushed Chat message comes from the player's own name, so it shows as a
				// templateMe row and on the chat icon.
				run.Reply("ClanManager-Chat.push", "{\"who\": \"Guest Hero\", \"message\": \"Hello there\"}");

				// The empty Chat sends nothing, which leaves exactly one Chat request, the one for
				// Hello there.
				string output = run.RunHost(Lines("screen", "MenuManager.ChatClick", "wait 1", "screen",
					"ChatCanvas.Chat \"\"", "ChatCanvas.Chat \"Hello there\"", "wait 1", "screen", "ChatCanvas.CloseMe", "wait 1", "screen"));

				Assert.Contains("MenuManager/chatIcon/Message: Ready for the season?", output.Split("[Host] MenuManager.ChatClick")[0]);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"ChatLog\",\"params\":\"{\\\"teamID\\\":\\\"team-0001\\\"}\"", output);
				Assert.Contains("ChatCanvas(Clone)/templateOther(Clone)/message: Welcome to the alliance!", output);
				// The news row's ${heroInfo} is filled from the hero entry and rendered as BOWMAN
				// in italics and colour.
				Assert.Contains("ChatCanvas(Clone)/templateOtherNews(Clone)/message: Mia got <i><color=yellow>BOWMAN</color></i>", output);
				Assert.Single(output.Split("[GameSparks] sent ClanManager {\"command\":\"Chat\"")[1..]);
				Assert.Contains("\\\"text\\\":\\\"Hello there\\\"", output);
				Assert.Contains("ChatCanvas(Clone)/templateMe(Clone)/message: Hello there", output);
				Assert.Contains("MenuManager/chatIcon/Message: Hello there", output);
				Assert.DoesNotContain("ChatCanvas(Clone)", Last(output));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void AllianceSearchJoinCreateAndManageMembers()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Level12WithGold(GameRun.ShippedReply("login")));
				foreach (string reply in new[] { "ClanManager-GetClan", "ClanManager-GetClanRequestInfo", "ClanManager-SearchClan",
					"ClanManager-GetClanMembers", "ClanManager-JoinClan", "ClanManager-CreateClan", "ClanManager-PlayerAction",
					"ClanManager-JoinRequestResponse", "getPlayerInfo" })
					run.Reply(reply, GameRun.ShippedReply(reply));

				// Searches for Wolves and opens Iron Wolves, team-0003, lists its members and asks
				// to join. It then creates Owls after a name check, opens the members, promotes
				// player-0003 to captain, accepts player-0004's request, leaves through the
				// profile and closes the message.
				string output = run.RunHost(Lines(
					"MenuManager.allianceClick", "wait 2", "AllianceManager.FindAlliance", "wait 1",
					"UnityEngine.UI.InputField[searchInput].set_text Wolves", "AllianceSearchManager.Search", "wait 1", "screen",
					"AllianceSearchManager.ShowAlliance Wolves", "AllianceJoinManager.SwitchTab Members True", "wait 1", "screen",
					"AllianceJoinManager.Join", "wait 1", "screen", "AllianceMsgManager.Close False", "AllianceManager.Close", "AllianceManager.Close",
					"AllianceManager.CreateAlliance", "UnityEngine.UI.InputField[nameInput].set_text Owls", "AllianceCreateManager.CheckName Owls", "wait 1",
					"UnityEngine.UI.InputField[infoInput].set_text Hi", "AllianceCreateManager.CreateAlliance", "wait 1", "screen",
					"AllianceMsgManager.OpenAllianceMainPanel allianceCreation False", "wait 1", "AllianceManager.OpenAllianceMembers", "wait 1",
					"AllianceMembersManager.ShowMemberInfo Bob", "wait 1", "PlayerDetailInfo.Promote", "wait 1", "screen",
					"AllianceMembersManager.SwitchTab Requests True", "AllianceMembersManager.ShowMemberInfo Cleo", "wait 1",
					"PlayerDetailInfo.AcceptRequest", "wait 1", "AllianceManager.Close", "AllianceManager.OpenAllianceProfile", "wait 1",
					"AllianceProfileManager.QuitAlliance False", "wait 1", "screen", "AllianceMsgManager.CloseAlliance False", "wait 1", "screen"));

				Assert.Contains("search/elementsPanel/content/template(Clone)/allianceNameText: Iron Wolves", output);
				Assert.Contains("Runtime - AllianceCanvas/join/allianceMsg: Arena players only", output);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"GetClanMembers\",\"params\":\"team-0003\"", output);
				Assert.Contains("join/content/template(Clone)/playerName: Bob", output);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"JoinClan\",\"params\":\"team-0003\"", output);
				Assert.Contains("Runtime - AllianceMsgCanvas/titleText: Request sent", output);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"CheckClanName\",\"params\":\"Owls\"", output);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"CreateClan\"", output);
				Assert.Contains("Runtime - AllianceMsgCanvas/titleText: Alliance created!", output);
				Assert.Contains("[GameSparks] sent getPlayerInfo {\"id\":\"player-0003\"", output);
				// These params are escaped JSON inside the command's params string, hence the
				// triple backslashes.
				Assert.Contains("\\\"playerID\\\":\\\"player-0003\\\",\\\"action\\\":\\\"officer\\\"", output);
				Assert.Contains("members/contentPanel/template(Clone)/rank: Captain", output);
				Assert.Contains("\\\"playerID\\\":\\\"player-0004\\\",\\\"mode\\\":\\\"accepted\\\"", output);
				Assert.Contains("[GameSparks] sent ClanManager {\"command\":\"ExitClan\"", output);
				Assert.Contains("Runtime - AllianceMsgCanvas/titleText: You left the alliance", output);
				Assert.DoesNotContain("AllianceCanvas", Last(output));
				GameRun.NoErrors(output);
			}
		}

		[Fact]
		public void ClanNamesAreCheckedAndASoldierManagesNoOne()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Level12WithGold(GameRun.ShippedReply("login")));
				run.Reply("ClanManager-GetClan", GameRun.ShippedReply("ClanManager-GetClan"));
				run.Reply("ClanManager-CheckClanName", "{\"result\": {\"data\": {}, \"errorKey\": \"invalidTeamName\"}}");
				// An empty name followed by CreateAlliance gives the fill-in modal and sends no
				// name check. After it is closed, Owls is checked against an invalidTeamName
				// reply, shown as Name taken, and the create is refused.
				string naming = run.RunHost(Lines("MenuManager.allianceClick", "wait 2", "AllianceManager.CreateAlliance",
					"AllianceCreateManager.CheckName \"\"", "AllianceCreateManager.CreateAlliance", "screen", "Core.ModalPanelManager.CloseNow",
					"UnityEngine.UI.InputField[nameInput].set_text Owls", "UnityEngine.UI.InputField[infoInput].set_text Hi",
					"AllianceCreateManager.CheckName Owls", "wait 1", "AllianceCreateManager.CreateAlliance", "screen"));

				// Ann commands, Bob is a captain, the player a soldier.
				run.Reply("ClanManager-GetClan", "{\"result\": {\"data\": {\"clan\": {\"teamId\": \"team-0003\", \"teamName\": \"Iron Wolves\","
					+ " \"owner\": {\"id\": \"player-0002\", \"displayName\": \"Ann\", \"scriptData\": {\"sharedInfo\": {\"level\": 14}}},"
					+ " \"members\": [{\"id\": \"player-0002\", \"displayName\": \"Ann\", \"scriptData\": {\"sharedInfo\": {\"level\": 14}}},"
					+ " {\"id\": \"player-0003\", \"displayName\": \"Bob\", \"scriptData\": {\"sharedInfo\": {\"level\": 9}}},"
					+ " {\"id\": \"player-0001\", \"displayName\": \"Guest Hero\", \"scriptData\": {\"sharedInfo\": {\"level\": 12}}}],"
					+ " \"extraData\": {\"_id\": \"team-0003\", \"emblemID\": 5, \"info\": \"Arena players only\", \"officers\": {\"player-0003\": {\"ts\": 1}}, \"joinRequests\": {}}}}}}");
				// The player, player-0001, is neither owner nor officer: the Requests tab is
				// refused with a modal, and the captain's detail shows no information and no Kick
				// out.
				string soldier = run.RunHost(Lines("MenuManager.allianceClick", "wait 2", "AllianceManager.OpenAllianceMembers", "wait 1", "screen",
					"AllianceMembersManager.SwitchTab Requests True", "screen", "Core.ModalPanelManager.CloseNow",
					"AllianceMembersManager.ShowMemberInfo Bob", "wait 1", "screen"));

				Assert.Contains("Global - ModalPanel/modalText: Fill in the name, the emblem and the message.", naming);
				Assert.Single(naming.Split("\"command\":\"CheckClanName\"")[1..]);
				Assert.Contains("Runtime - AllianceCanvas/create/nameCheck: Name taken", naming);
				Assert.Contains("Global - ModalPanel/modalText: Choose another name.", naming);
				Assert.DoesNotContain("\"command\":\"CreateClan\"", naming);
				Assert.Contains("Runtime - AllianceCanvas/title: Iron Wolves", soldier);
				Assert.Contains("members/contentPanel/template(Clone)/rank: Captain", soldier);
				Assert.Contains("Global - ModalPanel/modalText: Only the commander and captains can do this.", soldier);
				Assert.Contains("Runtime - PlayerDetailInfo/emptyPanel/emptyText: No information about this player.", soldier);
				Assert.DoesNotContain("Kick out", soldier);
				GameRun.NoErrors(naming + soldier);
			}
		}

		[Fact]
		public void AKickedSoldierLeavesTheMembersAndTheCount()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", Level12WithGold(GameRun.ShippedReply("login")));
				run.Reply("getPlayerInfo", GameRun.ShippedReply("getPlayerInfo"));
				// The player commands, Bob is a captain, Eve a soldier.
				const string info = ", \"scriptData\": {\"sharedInfo\": {\"level\": 9}}}";
				// info supplies each member's level and closes that member's object; cachedMembers
				// 3 is the count before the kick.
				run.Reply("ClanManager-GetClan", "{\"result\": {\"data\": {\"clan\": {\"teamId\": \"team-0009\", \"teamName\": \"Owls\","
					+ " \"owner\": {\"id\": \"player-0001\", \"displayName\": \"Guest Hero\"" + info + ", \"members\": [{\"id\": \"player-0001\", \"displayName\": \"Guest Hero\"" + info + ","
					+ " {\"id\": \"player-0003\", \"displayName\": \"Bob\"" + info + ", {\"id\": \"player-0005\", \"displayName\": \"Eve\"" + info + "],"
					+ " \"extraData\": {\"_id\": \"team-0009\", \"cachedMembers\": 3, \"officers\": {\"player-0003\": {\"ts\": 1}}, \"joinRequests\": {}}}}}}");
				// The PlayerAction reply confirms action_kick for player-0005, so that member
				// leaves the list.
				run.Reply("ClanManager-PlayerAction", "{\"result\": {\"data\": {\"clanJoinRequest\": {\"teamID\": \"team-0009\", \"playerID\": \"player-0005\", \"status\": \"action_kick\"}}}}");

				string output = run.RunHost(Lines("MenuManager.allianceClick", "wait 2", "AllianceManager.OpenAllianceMembers", "wait 1",
					"AllianceMembersManager.ShowMemberInfo Eve", "wait 1", "PlayerDetailInfo.Kick False", "wait 1", "screen",
					"AllianceManager.Close", "AllianceManager.OpenAllianceProfile", "wait 1", "screen"));

				Assert.Contains("\\\"playerID\\\":\\\"player-0005\\\",\\\"action\\\":\\\"kick\\\"", output);
				Assert.Contains("members/contentPanel/template(Clone)/playerName: Bob", output);
				Assert.DoesNotContain("playerName: Eve", output);
				// The 2 is the three cached members less the kicked one.
				Assert.Contains("Runtime - AllianceCanvas/profile/membersText: 2/30", output);
				GameRun.NoErrors(output);
			}
		}

		static string Level12WithGold(string login)
		{
			// Raises the level from 6 to 12 and the gold from 12,500 to 60,000 by text
			// replacement; if the shipped texts differ in any way, Replace changes nothing.
			return login.Replace("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 12").Replace("\"gold\": 12500", "\"gold\": 60000");
		}

		// The second day of the month is today's and not yet claimed.
		static string UnclaimedSecondDay(string login)
		{
			// loginCount goes from 1 to 2, and the second status entry from 0 to 1.
			return login.Replace("\"loginCount\": 1,", "\"loginCount\": 2,").Replace("\"status\": [2, 0, 0, 0, 0, 0, 0]", "\"status\": [2, 1, 0, 0, 0, 0, 0]");
		}

		static string Lines(params string[] commands)
		{
			// The trailing newline ends the last command as a complete line; with no commands the
			// result is just a newline.
			return string.Join("\n", commands) + "\n";
		}

		// What the last command printed.
		static string Last(string output)
		{
			// Starts at the final "[Host] " marker, compared ordinally; a log with no marker gives
			// -1, and Substring then throws.
			return output.Substring(output.LastIndexOf("[Host] ", StringComparison.Ordinal));
		}

	}
}
