// Stand-in for the Unity engine's Application (UnityEngine): a desktop player (WindowsPlayer) on a local
// network; persistentDataPath is the folder named by GAME_DATA_DIR (default: "userdata" in the current
// directory), created when asked for; systemLanguage follows LC_ALL/LANG (default English); OpenURL and Quit
// only log (Quit sets quitRequested, it never ends the process).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Hungarian = 18,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public static class Application
	{
		static int frameRate = -1;

		// Set by Quit(); the engine host may stop running frames when it sees it.
		internal static bool quitRequested;

		public static RuntimePlatform platform {
			get { return RuntimePlatform.WindowsPlayer; }
		}

		public static NetworkReachability internetReachability {
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int targetFrameRate {
			get { return frameRate; }
			set { frameRate = value; }
		}

		/// <summary>
		/// Unlike Unity, whose folder lies under the user's profile and is named after the company
		/// and product, this folder depends only on GAME_DATA_DIR or the current directory, so runs
		/// started in different directories see different data.
		/// </summary>
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable ("GAME_DATA_DIR");
				if (string.IsNullOrEmpty (dir))
					dir = Path.Combine (Directory.GetCurrentDirectory (), "userdata");
				dir = Path.GetFullPath (dir);
				Directory.CreateDirectory (dir);
				return dir;
			}
		}

		public static SystemLanguage systemLanguage {
			get {
				string locale = Environment.GetEnvironmentVariable ("LC_ALL");
				if (string.IsNullOrEmpty (locale))
					locale = Environment.GetEnvironmentVariable ("LANG");
				return LanguageOf (locale);
			}
		}

		public static void OpenURL (string url)
		{
			Console.Out.WriteLine ("[Application] OpenURL " + url);
		}

		public static void Quit ()
		{
			Console.Out.WriteLine ("[Application] Quit");
			quitRequested = true;
		}

		// "es_ES.UTF-8" -> Spanish; "C", "POSIX", empty or unknown -> English.
		static SystemLanguage LanguageOf (string locale)
		{
			if (string.IsNullOrEmpty (locale))
				return SystemLanguage.English;
			string code = locale.ToLowerInvariant ();
			int cut = code.IndexOfAny (new[] { '.', '@' });
			if (cut >= 0)
				code = code.Substring (0, cut);
			string region = "";
			cut = code.IndexOfAny (new[] { '_', '-' });
			if (cut >= 0) {
				region = code.Substring (cut + 1);
				code = code.Substring (0, cut);
			}
			switch (code) {
			case "af": return SystemLanguage.Afrikaans;
			case "ar": return SystemLanguage.Arabic;
			case "eu": return SystemLanguage.Basque;
			case "be": return SystemLanguage.Belarusian;
			case "bg": return SystemLanguage.Bulgarian;
			case "ca": return SystemLanguage.Catalan;
			case "zh": return region == "tw" || region == "hk" || region == "mo" ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
			case "cs": return SystemLanguage.Czech;
			case "da": return SystemLanguage.Danish;
			case "nl": return SystemLanguage.Dutch;
			case "en": return SystemLanguage.English;
			case "et": return SystemLanguage.Estonian;
			case "fo": return SystemLanguage.Faroese;
			case "fi": return SystemLanguage.Finnish;
			case "fr": return SystemLanguage.French;
			case "de": return SystemLanguage.German;
			case "el": return SystemLanguage.Greek;
			case "he": case "iw": return SystemLanguage.Hebrew;
			case "hu": return SystemLanguage.Hungarian;
			case "is": return SystemLanguage.Icelandic;
			case "id": case "in": return SystemLanguage.Indonesian;
			case "it": return SystemLanguage.Italian;
			case "ja": return SystemLanguage.Japanese;
			case "ko": return SystemLanguage.Korean;
			case "lv": return SystemLanguage.Latvian;
			case "lt": return SystemLanguage.Lithuanian;
			case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
			case "pl": return SystemLanguage.Polish;
			case "pt": return SystemLanguage.Portuguese;
			case "ro": return SystemLanguage.Romanian;
			case "ru": return SystemLanguage.Russian;
			case "sh": case "sr": case "hr": case "bs": return SystemLanguage.SerboCroatian;
			case "sk": return SystemLanguage.Slovak;
			case "sl": return SystemLanguage.Slovenian;
			case "es": return SystemLanguage.Spanish;
			case "sv": return SystemLanguage.Swedish;
			case "th": return SystemLanguage.Thai;
			case "tr": return SystemLanguage.Turkish;
			case "uk": return SystemLanguage.Ukrainian;
			case "vi": return SystemLanguage.Vietnamese;
			// An unrecognized language code gives English here, so Unknown is never returned,
			// while Unity reports Unknown for a language it cannot place.
			default: return SystemLanguage.English;
			}
		}
	}
}
