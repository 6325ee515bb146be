// Stand-in for the GameSparks Unity SDK's responses (GameSparks.Core.GSTypedResponse and the typed responses in
// GameSparks.Api.Responses): the JSON that the stand-in server answers with, read as the game reads it.
using System.Collections.Generic;

namespace GameSparks.Core
{
	public class GSTypedResponse
	{
		protected readonly GSData response;

		public GSTypedResponse(GSData data)
		{
			response = data ?? new GSData();
		}

		/// <summary>The whole response.</summary>
		public GSData BaseData
		{
			get { return response; }
		}

		public IDictionary<string, object> JSONData
		{
			get { return response.BaseData; }
		}

		public string JSONString
		{
			get { return response.JSON; }
		}

		/// <summary>The "error" object of the response, null when there is none.</summary>
		public GSData Errors
		{
			get { return response.GetGSData("error"); }
		}

		public bool HasErrors
		{
			get { return response.ContainsKey("error"); }
		}

		/// <summary>The "scriptData" object (what the server's script added), null when there is none.</summary>
		public GSData ScriptData
		{
			get { return response.GetGSData("scriptData"); }
		}
	}
}

namespace GameSparks.Api.Responses
{
	using GameSparks.Core;

	public class AuthenticationResponse : GSTypedResponse
	{
		public AuthenticationResponse(GSData data) : base(data) { }

		public string AuthToken { get { return response.GetString("authToken"); } }
		public string DisplayName { get { return response.GetString("displayName"); } }
		public bool? NewPlayer { get { return response.GetBoolean("newPlayer"); } }
		public string UserId { get { return response.GetString("userId"); } }
	}

	public class RegistrationResponse : GSTypedResponse
	{
		public RegistrationResponse(GSData data) : base(data) { }

		public string AuthToken { get { return response.GetString("authToken"); } }
		public string DisplayName { get { return response.GetString("displayName"); } }
		public bool? NewPlayer { get { return response.GetBoolean("newPlayer"); } }
		public string UserId { get { return response.GetString("userId"); } }
	}

	public class LogEventResponse : GSTypedResponse
	{
		public LogEventResponse(GSData data) : base(data) { }
	}

	public class ChangeUserDetailsResponse : GSTypedResponse
	{
		public ChangeUserDetailsResponse(GSData data) : base(data) { }
	}

	public class PushRegistrationResponse : GSTypedResponse
	{
		public PushRegistrationResponse(GSData data) : base(data) { }

		public string RegistrationId { get { return response.GetString("registrationId"); } }
	}
}
