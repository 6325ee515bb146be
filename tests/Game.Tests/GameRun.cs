using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Starts the game as the host does, in its own data folder and with its own server replies.
	public sealed class GameRun : IDisposable
	{
		public readonly string DataDir = Directory.CreateTempSubdirectory("game-data-").FullName;
		public readonly string RepliesDir = Directory.CreateTempSubdirectory("game-replies-").FullName;

		// The shipped reply of the server stand-in, for a test to change and write as its own.
		public static string ShippedReply(string eventKey)
		{
			return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameSparks", "replies", eventKey + ".json"));
		}

		public void Reply(string eventKey, string json)
		{
			File.WriteAllText(Path.Combine(RepliesDir, eventKey + ".json"), json);
		}

		// Boots from the first scene and runs until the menu has started.
		// The process's settings are set here, not when the run is made, so that tests running beside it in their own
		// processes (RunHost) do not change them.
		public MenuManager StartToMenu()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
			Environment.SetEnvironmentVariable("GAME_SERVER_REPLIES", RepliesDir);
			EngineHost.SceneTable = Host.Scenes.Table;
			GameSparks.Core.GS.SentRequests.Clear();
			EngineHost.Start("boot");
			Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<MenuManager>() != null, 120f), "the menu did not start");
			EngineHost.RunFrames(2);
			return UnityEngine.Object.FindObjectOfType<MenuManager>();
		}

		// Runs the program itself in its own process on this run's folders (from that debug scene, when one is named);
		// its standard output.
		public string RunHost(string commands, string scene = "")
		{
			var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll") + " " + scene)
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			start.Environment["GAME_DATA_DIR"] = DataDir;
			start.Environment["GAME_SERVER_REPLIES"] = RepliesDir;
			using (var host = System.Diagnostics.Process.Start(start))
			{
				host.StandardInput.Write(commands);
				host.StandardInput.Close();
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}

		// The program started and printed no error or exception.
		public static void NoErrors(string output)
		{
			Assert.Contains(" started; commands", output);
			Assert.DoesNotContain("[Error]", output);
			Assert.DoesNotContain("[Exception]", output);
		}

		public void Dispose()
		{
			Directory.Delete(DataDir, true);
			Directory.Delete(RepliesDir, true);
		}
	}
}
