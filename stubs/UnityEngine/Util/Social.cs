// Stand-in for the Unity engine's Social API (UnityEngine, UnityEngine.SocialPlatforms): no platform to sign
// in to; the local user is never authenticated, an authentication attempt calls back false and a progress
// report calls back false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate (Action<bool> callback);
	}

	internal class LocalUser : ILocalUser
	{
		public string userName {
			get { return ""; }
		}

		public string id {
			get { return ""; }
		}

		public bool authenticated {
			get { return false; }
		}

		public void Authenticate (Action<bool> callback)
		{
			if (callback != null)
				callback (false);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static readonly LocalUser user = new LocalUser ();

		public static ILocalUser localUser {
			get { return user; }
		}

		public static void ReportProgress (string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback (false);
		}
	}
}
