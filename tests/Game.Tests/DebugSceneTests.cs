/*
 * Starts the host in the testArena scene, the second RunHost argument, with a login and a
 * two-rival getMatches reply, and checks the OnGUI text before and after pressing getMatches.
 */
using Xunit;

namespace Game.Tests
{
	public class DebugSceneTests
	{
		[Fact]
		public void TheArenaDebugSceneGoesThroughTheStartAndListsTheMatchesOfTheReply()
		{
			using (var run = new GameRun())
			{
				run.Reply("login", GameRun.ShippedReply("login"));
				run.Reply("ArenaManager-getMatches", "{\"result\": {\"data\": {\"info\": {\"mmr\": 1200}, \"matches\": ["
					+ "{\"info\": {\"name\": \"Rival One\", \"mmr\": 1150}}, {\"info\": {\"name\": \"Rival Two\", \"mmr\": 1290}}]}}}");

				string output = run.RunHost("screen\npress getMatches\nwait 1\nscreen\n", "testArena");

				// Output before the press shows the button but no rival yet.
				string before = output.Substring(0, output.IndexOf("pressed getMatches"));
				Assert.Contains("OnGUI: [getMatches]", before);
				Assert.DoesNotContain("Rival One", before);
				Assert.Contains("OnGUI: My MMR:1200", output);
				Assert.Contains("OnGUI: 1.- Rival One", output);
				Assert.Contains("OnGUI: MMR: 1290", output);
				GameRun.NoErrors(output);
			}
		}
	}
}
