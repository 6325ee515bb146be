// Stand-in for the GameSparks Unity SDK's GS (GameSparks.Core), the game server that is not rebuilt here.
// Registration and authentication succeed locally (the user id comes from the user name). A LogEventRequest is
// answered with the reply file "<eventKey>-<X>.json" where X is the request's "command" attribute, else the value
// or else the name of one of its attributes (the first such file that exists: what sets a request apart, as
// heroTraining's train, claimDailyReward's type or syncPlayer's levelEnter), or "<eventKey>.json", from the folder
// named by GAME_SERVER_REPLIES (default: GameSparks/replies
// beside the program); the file holds the response's scriptData. Without a file the reply is an empty success.
// Every answer, and the service becoming available, comes one frame later. A file "<reply name>.push.json" there is
// pushed as a team chat message right after that reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using GameSparks.Api.Messages;

namespace GameSparks.Core
{
	public static class GS
	{
		/// <summary>A request the game sent. (The stand-in's own, for tests.)</summary>
		public class SentRequest
		{
			public string RequestType;
			public string EventKey;
			public Dictionary<string, object> Attributes;
		}

		/// <summary>Every request sent, oldest first (the stand-in's own, for tests); an event is also logged, one line.</summary>
		public static readonly List<SentRequest> SentRequests = new List<SentRequest>();

		public static event Action<bool> GameSparksAvailable;
		public static event Action<string> GameSparksAuthenticated;

		public static bool Available { get; private set; }
		public static bool Authenticated { get; private set; }

		private static bool initialised;
		private static string userId;
		private static readonly Dictionary<string, string> displayNames = new Dictionary<string, string>();

		/// <summary>Called by GameSparksUnity when it starts: the service becomes available one frame later.</summary>
		internal static void Initialise()
		{
			// A new start of the engine: what the earlier run left is gone.
			initialised = true;
			Available = false;
			Authenticated = false;
			userId = null;
			Reconnect();
		}

		public static void Reconnect()
		{
			if (!initialised || Available) return;
			Engine.NextFrame(() => {
				if (Available) return;
				Available = true;
				GameSparksAvailable?.Invoke(true);
				if (Authenticated) GameSparksAuthenticated?.Invoke(userId);
			});
		}

		public static void Disconnect()
		{
			if (!Available) return;
			Available = false;
			GameSparksAvailable?.Invoke(false);
		}

		/// <summary>Forgets the signed-in player and connects again.</summary>
		public static void Reset()
		{
			Authenticated = false;
			userId = null;
			Disconnect();
			Reconnect();
		}

		internal static void Send(string requestType, string eventKey, Dictionary<string, object> attributes, Action<GSData> answer)
		{
			var copy = new Dictionary<string, object>(attributes);
			SentRequests.Add(new SentRequest { RequestType = requestType, EventKey = eventKey, Attributes = copy });
			if (eventKey != null) Debug.Log("[GameSparks] sent " + eventKey + " " + Newtonsoft.Json.JsonConvert.SerializeObject(copy));
			Engine.NextFrame(() =>
			{
				answer(new GSData(Answer(requestType, eventKey, copy)));
				if (eventKey != null) PushTeamChat(eventKey, ReplyNames(copy));
			});
		}

		// After the reply to a LogEventRequest, the file "<eventKey>-<name>.push.json" (or "<eventKey>.push.json") of the
		// replies folder, named as the reply files are, is pushed to the game as a team chat message (message, who,
		// fromId, teamId...).
		private static void PushTeamChat(string eventKey, IEnumerable<string> names)
		{
			string file = ReplyFile(eventKey, names, ".push.json");
			if (file == null || TeamChatMessage.Listener == null) return;
			TeamChatMessage.Listener(new TeamChatMessage(new GSData(GSJson.ReadObject(File.ReadAllText(file)))));
		}

		// What names a reply file beside the event key, in order: the request's command, its attributes' values, their names.
		private static IEnumerable<string> ReplyNames(Dictionary<string, object> attributes)
		{
			return new[] { Text(attributes, "command") }.Concat(attributes.Values.Select(v => v?.ToString())).Concat(attributes.Keys);
		}

		private static string ReplyFile(string eventKey, IEnumerable<string> names, string extension)
		{
			string folder = Environment.GetEnvironmentVariable("GAME_SERVER_REPLIES");
			if (string.IsNullOrEmpty(folder)) folder = Path.Combine(AppContext.BaseDirectory, "GameSparks", "replies");
			return names.Where(n => !string.IsNullOrEmpty(n)).Select(n => Path.Combine(folder, eventKey + "-" + n + extension))
				.Append(Path.Combine(folder, eventKey + extension)).FirstOrDefault(File.Exists);
		}

		private static Dictionary<string, object> Answer(string requestType, string eventKey, Dictionary<string, object> attributes)
		{
			var response = new Dictionary<string, object>();
			response["@class"] = "." + requestType.Replace("Request", "Response");
			switch (requestType)
			{
				case "RegistrationRequest":
				case "AuthenticationRequest":
					SignIn(response, Text(attributes, "userName"), Text(attributes, "displayName"), requestType == "RegistrationRequest");
					break;
				case "FacebookConnectRequest":
				case "GooglePlayConnectRequest":
					// No social account is ever signed in here.
					response["@class"] = ".AuthenticationResponse";
					response["error"] = new Dictionary<string, object> { { requestType == "FacebookConnectRequest" ? "accessToken" : "code", "NOTAUTHENTICATED" } };
					break;
				case "ChangeUserDetailsRequest":
					string name = Text(attributes, "displayName");
					if (Authenticated && name != null) displayNames[userId] = name;
					response["scriptData"] = new Dictionary<string, object> { { "displayName", name } };
					break;
				case "PushRegistrationRequest":
					response["registrationId"] = Id("push:" + Text(attributes, "pushId"));
					break;
				case "LogEventRequest":
					ReadReply(response, eventKey, ReplyNames(attributes));
					break;
			}
			return response;
		}

		private static void SignIn(Dictionary<string, object> response, string userName, string displayName, bool register)
		{
			if (string.IsNullOrEmpty(userName))
			{
				response["error"] = new Dictionary<string, object> { { "USERNAME", "REQUIRED" } };
				return;
			}
			// User names are case-insensitive: the game registers a device and then signs in with its name in lower case.
			userId = Id(userName.ToLowerInvariant());
			if (register || !displayNames.ContainsKey(userId)) displayNames[userId] = displayName;
			Authenticated = true;
			response["authToken"] = Id("token:" + userName);
			if (displayNames[userId] != null) response["displayName"] = displayNames[userId];
			response["newPlayer"] = register;
			response["userId"] = userId;
			GameSparksAuthenticated?.Invoke(userId);
		}

		private static void ReadReply(Dictionary<string, object> response, string eventKey, IEnumerable<string> names)
		{
			string file = ReplyFile(eventKey, names, ".json");
			// No reply file: an empty success, the game's reply shape with no data in its result.
			if (file == null)
			{
				response["scriptData"] = new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "data", new Dictionary<string, object>() } } } };
				return;
			}
			try
			{
				IDictionary<string, object> scriptData = GSJson.ReadObject(File.ReadAllText(file));
				if (scriptData != null) response["scriptData"] = scriptData;
			}
			catch (Exception e)
			{
				response["error"] = new Dictionary<string, object> { { "DETAILS", "Bad reply file " + file + ": " + e.Message } };
			}
		}

		private static string Text(Dictionary<string, object> attributes, string key)
		{
			object value;
			return attributes.TryGetValue(key, out value) && value != null ? value.ToString() : null;
		}

		// A GameSparks-like id (24 hex digits) that always comes out the same for the same text.
		private static string Id(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
				var sb = new StringBuilder();
				for (int i = 0; i < 12; i++) sb.Append(hash[i].ToString("x2"));
				return sb.ToString();
			}
		}
	}
}

/// <summary>Stand-in for the GameSparks Unity SDK's GameSparksUnity component: starting it starts GS.</summary>
public class GameSparksUnity : MonoBehaviour
{
	private void Start()
	{
		GameSparks.Core.GS.Initialise();
	}
}

/// <summary>Stand-in for the GameSparks Unity SDK's GameSparksSettings: the settings the game sets.</summary>
public class GameSparksSettings
{
	public static bool PreviewBuild { get; set; }
}
