// Stand-in for the Unity engine's Debug and Debug.unityLogger (UnityEngine): one line per message on standard
// output ("[Warning] ", "[Error] ", "[Exception] " prefixed); errors and exceptions are counted in errorCount,
// which the engine host reads and resets. With unityLogger.logEnabled off, plain logs and warnings are dropped
// as in Unity; errors and exceptions are still written and counted so that none goes unseen.
using System;
using System.Globalization;

namespace UnityEngine
{
	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		internal static int errorCount;

		static readonly object gate = new object ();
		static readonly Logger logger = new Logger ();

		public static ILogger unityLogger {
			get { return logger; }
		}

		public static void Log (object message)
		{
			Write (LogType.Log, message);
		}

		public static void LogWarning (object message)
		{
			Write (LogType.Warning, message);
		}

		public static void LogError (object message)
		{
			Write (LogType.Error, message);
		}

		public static void LogException (Exception exception)
		{
			Write (LogType.Exception, exception);
		}

		public static void LogFormat (string format, params object[] args)
		{
			Write (LogType.Log, Format (format, args));
		}

		public static void LogWarningFormat (string format, params object[] args)
		{
			Write (LogType.Warning, Format (format, args));
		}

		public static void LogErrorFormat (string format, params object[] args)
		{
			Write (LogType.Error, Format (format, args));
		}

		/// <summary>
		/// The context argument is ignored here, as in every overload that takes one; Unity uses it
		/// to tie the message to that object in the editor.
		/// </summary>
		public static void Log (object message, Object context)
		{
			Write (LogType.Log, message);
		}

		public static void LogWarning (object message, Object context)
		{
			Write (LogType.Warning, message);
		}

		public static void LogError (object message, Object context)
		{
			Write (LogType.Error, message);
		}

		public static void LogException (Exception exception, Object context)
		{
			Write (LogType.Exception, exception);
		}

		public static void LogFormat (Object context, string format, params object[] args)
		{
			Write (LogType.Log, Format (format, args));
		}

		public static void LogWarningFormat (Object context, string format, params object[] args)
		{
			Write (LogType.Warning, Format (format, args));
		}

		public static void LogErrorFormat (Object context, string format, params object[] args)
		{
			Write (LogType.Error, Format (format, args));
		}

		static string Format (string format, object[] args)
		{
			if (format == null)
				return "Null";
			if (args == null || args.Length == 0)
				return format;
			return string.Format (CultureInfo.InvariantCulture, format, args);
		}

		internal static void Write (LogType type, object message)
		{
			bool error = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
			if (!error && !logger.logEnabled)
				return;

			string text = message == null ? "Null" : message.ToString ();
			// Line breaks become " | " so each message is exactly one line of output; Unity keeps
			// a message's line breaks.
			text = text.Replace ("\r\n", " | ").Replace ("\n", " | ").Replace ("\r", " | ");

			string prefix;
			switch (type) {
			case LogType.Warning:
				prefix = "[Warning] ";
				break;
			case LogType.Error:
			case LogType.Assert:
				prefix = "[Error] ";
				break;
			case LogType.Exception:
				prefix = "[Exception] ";
				break;
			default:
				prefix = "";
				break;
			}

			lock (gate) {
				if (error)
					errorCount++;
				Console.Out.WriteLine (prefix + text);
			}
		}
	}
}
