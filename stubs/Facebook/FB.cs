// Stand-in for the Facebook SDK for Unity (Facebook.Unity): it initialises, but no one is ever logged in; a
// log-in attempt ends cancelled (the callback is called at once with a cancelled result).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public class AccessToken
	{
		/// <summary>The signed-in player's token: never one here.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		/// <summary>The log-in dialog is closed without logging in: the result is cancelled.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			callback?.Invoke(new LoginResult());
		}

		public static void LogOut()
		{
		}

		private sealed class LoginResult : ILoginResult
		{
			public string Error { get { return null; } }
			public bool Cancelled { get { return true; } }
			public string RawResult { get { return "{\"cancelled\":true}"; } }
			public AccessToken AccessToken { get { return null; } }
		}
	}

	public static class Utilities
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Whole seconds from 1970-01-01 to that time (its clock taken as it is).</summary>
		public static long TotalSeconds(this DateTime dateTime)
		{
			return (long)(dateTime - Epoch).TotalSeconds;
		}

		public static string ToStringNullOk(this object obj)
		{
			return obj == null ? "null" : obj.ToString();
		}
	}
}
