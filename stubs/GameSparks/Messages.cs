// Stand-in for the GameSparks Unity SDK's pushed messages (GameSparks.Api.Messages): the game registers its
// listeners; the stand-in server pushes only team chat messages (a "<reply name>.push.json" file after that reply: GS).
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
	public class ScriptMessage
	{
		public static Action<ScriptMessage> Listener;

		private readonly GSData data;

		public ScriptMessage(GSData data)
		{
			this.data = data ?? new GSData();
		}

		public string JSONString { get { return data.JSON; } }
		public GSData Data { get { return data.GetGSData("data"); } }
		public string ExtCode { get { return data.GetString("extCode"); } }
		public string MessageId { get { return data.GetString("messageId"); } }
	}

	public class TeamChatMessage
	{
		public static Action<TeamChatMessage> Listener;

		private readonly GSData data;

		public TeamChatMessage(GSData data)
		{
			this.data = data ?? new GSData();
		}

		public string JSONString { get { return data.JSON; } }
		public string ChatMessageId { get { return data.GetString("chatMessageId"); } }
		public string FromId { get { return data.GetString("fromId"); } }
		public string Message { get { return data.GetString("message"); } }
		public string MessageId { get { return data.GetString("messageId"); } }
		public string OwnerId { get { return data.GetString("ownerId"); } }
		public string TeamId { get { return data.GetString("teamId"); } }
		public string TeamType { get { return data.GetString("teamType"); } }
		public string Who { get { return data.GetString("who"); } }

		public DateTime? When
		{
			get
			{
				DateTime when;
				string text = data.GetString("when");
				return text != null && DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out when) ? when : (DateTime?)null;
			}
		}
	}
}
