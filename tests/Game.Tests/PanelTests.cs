using System;
using Xunit;

namespace Game.Tests
{
	// Jobs 21-25 and 27: the menu panels (quests, daily and beginner rewards, settings, inbox) and the alliance and
	// chat overlays, run as the program runs (GameRun.RunHost) on each test's own replies.
	public class PanelTests
	{
		[Fact]
		public void QuestsListClaimAndLeadToTheirPlace()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("claimQuest", GameRun.ShippedReply("claimQuest"));

				string output = run.RunHost(Lines(
					"MenuManager.questClick achievement", "screen",
					"QuestScreenManager.OnClickItem q1_mission_history-0_1", "wait 1", "screen",
					"QuestScreenManager.SwitchTab Daily true", "screen",
					"QuestScreenManager.OnClickItem q0_create_1", "wait 1", "screen"));

				Assert.Contains("Global - QuestAlert/title: Finish chapter I", output);
				Assert.Contains("Content/q1_mission_history-0_1/buttonText: Collect", output);
				Assert.Contains("Content/q2_levelup_player_10/buttonText: In progress", output);
				Assert.Contains("[GameSparks] claimQuest {\"quid\":\"q1_mission_history-0_1\"", output);
				Assert.Contains("Content/q1_mission_history-0_1/buttonText: Completed", output);
				Assert.Contains("Runtime - ToastCanvas/msg: Quest reward collected!", output);
				Assert.Contains("Content/q0_create_1/title: Create a hero", output);
				Assert.DoesNotContain("[GameSparks] claimQuest {\"quid\":\"q0_create_1\"", output);
				Assert.DoesNotContain("QuestManager/Content", Last(output));
				NoErrors(output);
			}
		}

		[Fact]
		public void ClaimedDailyQuestsHideAndTheDailyResetRefreshesThem()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"daily\": {},",
					"\"daily\": {\"q0_daily\": 1, \"q0_mission_3\": 1, \"q0_create_1\": 1, \"q0_tierup_1\": 1, \"q0_consume_gold_1000\": 1},"));
				run.Reply("syncPlayer", "{\"result\": {\"data\": {\"syncDB\": {\"gold\": 12500, \"gems\": 350, \"energy\": 25, \"arenaTickets\": 4, \"slots\": 20,"
					+ " \"quests\": {\"dailyTS\": 4102444800, \"daily\": {\"q0_daily\": 0, \"q0_mission_3\": 0, \"q0_create_1\": 0, \"q0_tierup_1\": 0, \"q0_consume_gold_1000\": 0}, \"others\": {}}}}}}");

				string output = run.RunHost(Lines("MenuManager.questClick daily", "screen", "wait 3", "screen"));

				string first = output.Split("[Host] waited")[0];
				Assert.DoesNotContain("Content/q0_create_1", first);
				Assert.Contains("[GameSparks] syncPlayer", output);
				Assert.Contains("Content/q0_create_1/buttonText: Go", Last(output));
				NoErrors(output);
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

				string output = run.RunHost(Lines(
					"screen", "DailyRewardObject[2].onClick 1", "wait 1",
					"DailyRewardManager.ClaimAll", "MenuManager.rewardsClick", "wait 1", "screen",
					"BeginnerRewards.OnClick", "wait 1", "BeginnerRewards.OnClick", "wait 1", "screen"));

				Assert.Contains("MenuManager/DailyRewardManager/claimText: Claim all", output.Split("[Host] DailyRewardObject")[0]);
				Assert.Contains("Content/DailyRewardItem(Clone)/amount: x 1,000", output);
				Assert.Contains("[GameSparks] claimDailyReward {\"day\":1,", output);
				Assert.DoesNotContain("\"day\":999", output);
				Assert.Contains("MenuManager/DailyRewardManager/claimText: Close", output);
				Assert.Single(output.Split("[GameSparks] claimDailyReward {\"day\":0,\"type\":\"beginnerReward\"")[1..]);
				Assert.Contains("Runtime - ToastCanvas/msg: Reward collected!", output);
				Assert.Contains("MenuManager/beginnerRewards/timeOut: 01:00:0", Last(output));
				NoErrors(output);
			}
		}

		[Fact]
		public void DaysBeyondTheMonthsRewardsAreNeverClaimable()
		{
			using (var run = new GameRun())
			{
				// Nine days saved for a month of seven rewards: the two extra days are closed, so nothing opens.
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"status\": [2, 0, 0, 0, 0, 0, 0]", "\"status\": [2, 0, 0, 0, 0, 0, 0, 0, 1]"));

				string output = run.RunHost(Lines("screen", "MenuManager.rewardsClick", "wait 1", "screen", "DailyRewardManager.ClaimAll"));

				Assert.DoesNotContain("DailyRewardManager", output.Split("[Host] MenuManager.rewardsClick")[0]);
				Assert.Contains("MenuManager/DailyRewardManager/claimText: Close", output);
				Assert.DoesNotContain("[GameSparks] claimDailyReward", output);
				NoErrors(output);
			}
		}

		[Fact]
		public void SettingsAvatarSignInsAndContactUs()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("setAvatar", GameRun.ShippedReply("setAvatar"));

				string output = run.RunHost(Lines(
					"MenuManager.ConfigClick", "screen", "PlayerConfigManager.SoundCheck False", "PlayerConfigManager.MusicCheck False",
					"PlayerConfigManager.OpenAvatarsDialog", "PlayerConfigManager.SetAvatar #1", "wait 1",
					"PlayerConfigManager.FacebookLogin False", "wait 1", "PlayerConfigManager.GoogleLogin", "wait 1", "screen",
					"MenuManager.ShowContactUs", "UnityEngine.UI.InputField[info].set_text Hello",
					"UnityEngine.UI.InputField[userName].set_text Ann", "UnityEngine.UI.InputField[eMail].set_text a@b.c",
					"ContactUsDialog.OnSend", "screen", "MenuManager.ShowHelp"));

				Assert.Contains("MenuManager/PlayerConfigManager/facebook/status: Disconnected", output);
				Assert.Contains("[GameSparks] setAvatar {\"id\":\"bowman.dark_0\"", output);
				Assert.Contains("User cancelled login", output);
				Assert.Contains("Global - ModalPanel/modalText: Google Play Games is not available right now.", output);
				Assert.Contains("[GameSparks] contactUs {\"info\":\"Hello\",\"name\":\"Ann\",\"email\":\"a@b.c\"", output);
				Assert.Contains("Global - ModalPanel/modalTitle: Thank you", output);
				Assert.Contains("[Application] OpenURL http://help-portal.example", output);
				NoErrors(output);
			}
		}

		[Fact]
		public void SettingsAreKeptAndAShortMessageIsNotSent()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string first = run.RunHost(Lines("MenuManager.ConfigClick", "PlayerConfigManager.SoundCheck False", "PlayerConfigManager.NotificationsCheck False"));
				string second = run.RunHost(Lines("MenuManager.ConfigClick", "UnityEngine.UI.Toggle[sound].get_isOn",
					"UnityEngine.UI.Toggle[music].get_isOn", "UnityEngine.UI.Toggle[notifications].get_isOn",
					"MenuManager.ShowContactUs", "UnityEngine.UI.InputField[info].set_text Hi", "ContactUsDialog.OnSend", "screen"));

				Assert.Contains("[Host] UnityEngine.UI.Toggle.get_isOn = False\n[Host] UnityEngine.UI.Toggle.get_isOn = True\n[Host] UnityEngine.UI.Toggle.get_isOn = False", second.Replace("\r", ""));
				Assert.DoesNotContain("[GameSparks] contactUs", second);
				Assert.DoesNotContain("Thank you", second);
				NoErrors(first + second);
			}
		}

		[Fact]
		public void InboxListsAndClaimsGoldAHeroAChestAndAPack()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				foreach (string reply in new[] { "claimInbox", "claimInbox-in2", "claimInbox-in3", "claimInbox-in4" })
					run.Reply(reply, GameRun.ShippedReply(reply));

				string output = run.RunHost(Lines(
					"MenuManager.inboxClick", "screen", "InboxManager.OnClickItem #1", "wait 1", "screen",
					"InboxManager.OnClickItem Thor", "wait 1", "InboxManager.OnClickItem Arena", "wait 3",
					"MenuManager.inboxClick", "InboxManager.OnClickItem WelcomePack", "wait 3", "screen", "CardsManager.Back", "wait 3", "screen"));

				Assert.Contains("Content/InboxItem/message: New hero: Thor", output);
				Assert.Contains("Content/WelcomePack/message: Welcome pack", output);
				Assert.Contains("[GameSparks] claimInbox {\"uid\":\"in1\"", output);
				Assert.Contains("Runtime - ToastCanvas/msg: Collected!", output);
				Assert.DoesNotContain("Content/InboxItem/amount: x2,000", output.Split("[Host] InboxManager.OnClickItem")[1].Split("[Host] waited")[1]);
				Assert.Contains("[GameSparks] claimInbox {\"uid\":\"in2\"", output);
				Assert.Contains(" + HERO UID:h3", output);
				Assert.Contains("[GameSparks] claimInbox {\"uid\":\"in3\"", output);
				Assert.Contains("[GameSparks] claimInbox {\"uid\":\"in4\"", output);
				Assert.Contains("CardsManager/content/template(Clone)/quantity: x1,500", output);
				Assert.Contains("MenuManager/playerLvl: 6", Last(output));
				NoErrors(output);
			}
		}

		[Fact]
		public void AHeroIsNotClaimedIntoAFullRoster()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login").Replace("\"slots\": 20,", "\"slots\": 2,"));

				string output = run.RunHost(Lines("MenuManager.inboxClick", "InboxManager.OnClickItem Thor", "wait 1", "screen"));

				Assert.DoesNotContain("[GameSparks] claimInbox", output);
				Assert.Contains("Content/InboxItem/message: New hero: Thor", Last(output));
				NoErrors(output);
			}
		}

		// The second day of the month is today's and not yet claimed.
		static string UnclaimedSecondDay(string login)
		{
			return login.Replace("\"loginCount\": 1,", "\"loginCount\": 2,").Replace("\"status\": [2, 0, 0, 0, 0, 0, 0]", "\"status\": [2, 1, 0, 0, 0, 0, 0]");
		}

		static string Lines(params string[] commands)
		{
			return string.Join("\n", commands) + "\n";
		}

		// What the last command printed.
		static string Last(string output)
		{
			return output.Substring(output.LastIndexOf("[Host] ", StringComparison.Ordinal));
		}

		static void NoErrors(string output)
		{
			Assert.DoesNotContain("[Error]", output);
			Assert.DoesNotContain("[Exception]", output);
		}
	}
}
