using System.Linq;
using Core;
using Core.Class.Chapters;
using GameSparks.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The engine in this test process (its boot loads scenes) is shared with BattleTests' own objects: not at once.
	[Collection("engine")]
	public class StartTests
	{
		[Fact]
		public void BootRegistersLogsInAndOpensTheMenuWithTheSaveGame()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login")
					.Replace("\"gold\": 12500", "\"gold\": 4321")
					.Replace("\"levelInfo\": {\"level\": 6", "\"levelInfo\": {\"level\": 17"));

				MenuManager menu = run.StartToMenu();

				Assert.Contains(GS.SentRequests, r => r.RequestType == "RegistrationRequest");
				Assert.Contains(GS.SentRequests, r => r.EventKey == "login");
				Assert.Equal(4321, menu.goldCounter.value);
				Assert.Equal("17", menu.playerLvl.text);
				Assert.Equal(0, EngineHost.ErrorCount);
			}
		}

		[Fact]
		public void TheSameDeviceLogsInAgainWithoutRegistering()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));

				string first = run.RunHost("screen\n");
				string second = run.RunHost("screen\n");

				Assert.Contains("Device First Registration Complete", first);
				Assert.DoesNotContain("Device First Registration Complete", second);
				Assert.Equal(UserName(first), UserName(second));
				Assert.Contains("MenuManager/playerLvl: 6", second);
				GameRun.NoErrors(first);
				GameRun.NoErrors(second);
			}
		}

		[Fact]
		public void AFailingLoginShowsTheNetworkDialogWhoseRetrySendsItAgain()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", "{not json");

				string output = run.RunHost("screen\nCore.Network.NetworkManager.RetryConnection\n");

				Assert.Contains("[Host] the menu did not start; commands", output);
				Assert.Contains("Global - NetworkManager/modalDialog/retry: Retry", output);
				Assert.Equal(3, output.Split("[GameSparks] sent login ").Length);
				Assert.DoesNotContain("[Error]", output);
				Assert.DoesNotContain("[Exception]", output);
			}
		}

		// The campaign of a login's reply (App.loadCampaign, as the start loads it) derives its harder tiers: an enemy
		// missing from the hero list leaves the rest loaded, the impossible tier's balance grows with the chapter once a
		// mission (not once an enemy), and the rocks group's missions are found.
		[Fact]
		public void TheCampaignLoadsItsHarderTiersAndEveryGroup()
		{
			App.loadConfig(null);
			App.loadHeroes(null);
			string chapter = "{\"missions\": [{\"rewards\": [], \"enemies\": [{\"key\": \"thor.blue\", \"level\": 1, \"tier\": 1, \"boss\": true}, "
				+ "{\"key\": \"bowman.dark\", \"level\": 1, \"tier\": 1}, {\"key\": \"nobody.red\", \"level\": 1, \"tier\": 1}]}]}";

			App.loadCampaign("{\"history\": [" + chapter + ", " + chapter + "], \"rocks\": [" + chapter + "]}");

			ChapterMission impossible = App.getChapterList().getMissionInfo("history_2-1-0", out _, out _);
			Assert.Equal(1.1f, impossible.GetBalance().minions, 3);
			Assert.True(App.getChapterList().checkExistMission("rocks-0-0"));
		}

		// The account the device logs in with.
		static string UserName(string output)
		{
			return output.Split('\n').First(l => l.Contains("Send Authentication UserPass")).Split("userName: ")[1].Trim();
		}
	}
}
