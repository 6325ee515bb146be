// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): the attribution service is not rebuilt here. The
// configuration is accepted and dropped; no session or attribution is ever reported.
using System;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production,
	}

	public enum AdjustLogLevel
	{
		Verbose = 1,
		Debug,
		Info,
		Warn,
		Error,
		Assert,
		Suppress,
	}

	public class AdjustAttribution
	{
		public string adid { get; set; }
		public string trackerName { get; set; }
		public string trackerToken { get; set; }
		public string network { get; set; }
		public string campaign { get; set; }
		public string adgroup { get; set; }
		public string creative { get; set; }
		public string clickLabel { get; set; }
	}

	public class AdjustSessionSuccess
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
	}

	public class AdjustSessionFailure
	{
		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public bool WillRetry { get; set; }

		public override string ToString()
		{
			return "AdjustSessionFailure: " + Message + " (will retry: " + WillRetry + ")";
		}
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
		{
			AppToken = appToken;
			Environment = environment;
			AllowSuppressLogLevel = allowSuppressLogLevel;
		}

		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public bool AllowSuppressLogLevel { get; private set; }
		public AdjustLogLevel LogLevel { get; private set; }
		public bool LaunchDeferredDeeplink { get; private set; }

		public void setLogLevel(AdjustLogLevel logLevel) { LogLevel = logLevel; }
		/// <summary>
		/// The log delegate is dropped, so it never gets a line, whereas the SDK passes its log
		/// messages to it.
		/// </summary>
		public void setLogDelegate(Action<string> logDelegate) { }
		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink) { LaunchDeferredDeeplink = launchDeferredDeeplink; }
		public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> sessionSuccessDelegate, string sceneName = "Adjust") { }
		public void setSessionFailureDelegate(Action<AdjustSessionFailure> sessionFailureDelegate, string sceneName = "Adjust") { }
		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust") { }
	}

	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}

		/// <summary>Null: no attribution is ever known here.</summary>
		public static AdjustAttribution getAttribution()
		{
			return null;
		}
	}
}
