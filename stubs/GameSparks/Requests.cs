// Stand-in for the GameSparks Unity SDK's requests (GameSparks.Api.Requests): fluent setters that fill the
// request's attributes; Send hands the request to the stand-in server (GS), which answers one frame later.
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
	public abstract class GSRequestBase<TRequest, TResponse>
		where TRequest : GSRequestBase<TRequest, TResponse>
		where TResponse : GSTypedResponse
	{
		internal readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

		internal TRequest Set(string key, object value)
		{
			attributes[key] = value;
			return (TRequest)this;
		}

		public void Send(Action<TResponse> callback)
		{
			GS.Send(GetType().Name, null, attributes, data => callback?.Invoke(Answer(data)));
		}

		internal abstract TResponse Answer(GSData data);
	}

	public class LogEventRequest : GSRequestBase<LogEventRequest, LogEventResponse>
	{
		private string eventKey;

		public LogEventRequest SetEventKey(string eventKey)
		{
			this.eventKey = eventKey;
			return this;
		}

		public LogEventRequest SetEventAttribute(string key, string value) { return Set(key, value); }
		public LogEventRequest SetEventAttribute(string key, long value) { return Set(key, value); }
		public LogEventRequest SetEventAttribute(string key, GSData value) { return Set(key, value == null ? null : value.BaseData); }

		public new void Send(Action<LogEventResponse> callback)
		{
			GS.Send(GetType().Name, eventKey, attributes, data => callback?.Invoke(Answer(data)));
		}

		/// <summary>The time-out (milliseconds) does not apply: the stand-in always answers.</summary>
		public void Send(Action<LogEventResponse> callback, int timeoutMilliseconds)
		{
			Send(callback);
		}

		internal override LogEventResponse Answer(GSData data) { return new LogEventResponse(data); }
	}

	public class RegistrationRequest : GSRequestBase<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
		public RegistrationRequest SetUserName(string userName) { return Set("userName", userName); }
		public RegistrationRequest SetPassword(string password) { return Set("password", password); }

		internal override RegistrationResponse Answer(GSData data) { return new RegistrationResponse(data); }
	}

	public class AuthenticationRequest : GSRequestBase<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest SetUserName(string userName) { return Set("userName", userName); }
		public AuthenticationRequest SetPassword(string password) { return Set("password", password); }

		internal override AuthenticationResponse Answer(GSData data) { return new AuthenticationResponse(data); }
	}

	public class FacebookConnectRequest : GSRequestBase<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest SetAccessToken(string accessToken) { return Set("accessToken", accessToken); }
		public FacebookConnectRequest SetSyncDisplayName(bool syncDisplayName) { return Set("syncDisplayName", syncDisplayName); }
		public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLink) { return Set("doNotLinkToCurrentPlayer", doNotLink); }

		internal override AuthenticationResponse Answer(GSData data) { return new AuthenticationResponse(data); }
	}

	public class GooglePlayConnectRequest : GSRequestBase<GooglePlayConnectRequest, AuthenticationResponse>
	{
		public GooglePlayConnectRequest SetCode(string code) { return Set("code", code); }
		public GooglePlayConnectRequest SetRedirectUri(string redirectUri) { return Set("redirectUri", redirectUri); }
		public GooglePlayConnectRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
		public GooglePlayConnectRequest SetSyncDisplayName(bool syncDisplayName) { return Set("syncDisplayName", syncDisplayName); }
		public GooglePlayConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLink) { return Set("doNotLinkToCurrentPlayer", doNotLink); }

		internal override AuthenticationResponse Answer(GSData data) { return new AuthenticationResponse(data); }
	}

	public class ChangeUserDetailsRequest : GSRequestBase<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
	{
		public ChangeUserDetailsRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }

		internal override ChangeUserDetailsResponse Answer(GSData data) { return new ChangeUserDetailsResponse(data); }
	}

	public class PushRegistrationRequest : GSRequestBase<PushRegistrationRequest, PushRegistrationResponse>
	{
		public PushRegistrationRequest SetDurable(bool durable) { return Set("durable", durable); }
		public PushRegistrationRequest SetPushId(string pushId) { return Set("pushId", pushId); }

		internal override PushRegistrationResponse Answer(GSData data) { return new PushRegistrationResponse(data); }
	}
}
