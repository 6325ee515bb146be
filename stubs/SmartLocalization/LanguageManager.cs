// Replacement for SmartLocalization's LanguageManager and SmartCultureInfo: the languages are the text files
// Resources/Languages/<code> (loaded with Resources.Load as TextAsset) in the game's own language format, a JSON
// object {"<code>": {"<key>": "<text>", ...}} (see Core/LanguageConfig.cs); the device language comes from
// Application.systemLanguage when a file for it is there; texts are looked up by key.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public string englishName;
		public string nativeName;
		public bool isRightToLeft;

		public SmartCultureInfo(string languageCode, string englishName, string nativeName, bool isRightToLeft)
		{
			this.languageCode = languageCode;
			this.englishName = englishName;
			this.nativeName = nativeName;
			this.isRightToLeft = isRightToLeft;
		}

		internal static SmartCultureInfo For(string code)
		{
			string english = code, native = code;
			bool rightToLeft = false;
			try
			{
				var culture = new CultureInfo(code);
				english = culture.EnglishName;
				native = culture.NativeName;
				rightToLeft = culture.TextInfo.IsRightToLeft;
			}
			catch (CultureNotFoundException)
			{
			}
			return new SmartCultureInfo(code, english, native, rightToLeft);
		}
	}

	public class LanguageManager : MonoBehaviour
	{
		private const string LanguagesFolder = "Languages/";
		private const string DefaultLanguage = "en";

		private static LanguageManager instance;

		private Dictionary<string, string> texts;
		private SmartCultureInfo loadedCulture;

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
				}
				return instance;
			}
		}

		public static void SetDontDestroyOnLoad()
		{
			if (instance != null)
			{
				DontDestroyOnLoad(instance.gameObject);
			}
		}

		/// <summary>The loaded language; English until another one is loaded.</summary>
		public SmartCultureInfo CurrentlyLoadedCulture
		{
			get
			{
				EnsureLoaded();
				return loadedCulture;
			}
		}

		/// <summary>The culture of the device language when a language file for it is there, else null.</summary>
		public SmartCultureInfo GetDeviceCultureIfSupported()
		{
			string code = CodeOf(Application.systemLanguage.ToString());
			if (code == null || Read(code) == null) return null;
			return SmartCultureInfo.For(code);
		}

		public void ChangeLanguage(SmartCultureInfo cultureInfo)
		{
			if (cultureInfo != null) ChangeLanguage(cultureInfo.languageCode);
		}

		/// <summary>Loads the language with that code; without a file for it the loaded language stays.</summary>
		public void ChangeLanguage(string languageCode)
		{
			Dictionary<string, string> loaded = string.IsNullOrEmpty(languageCode) ? null : Read(languageCode);
			if (loaded == null)
			{
				Debug.LogWarning("LanguageManager: no language file for \"" + languageCode + "\"");
				EnsureLoaded();
				return;
			}
			texts = loaded;
			loadedCulture = SmartCultureInfo.For(languageCode);
		}

		public bool HasKey(string key)
		{
			EnsureLoaded();
			return key != null && texts.ContainsKey(key);
		}

		/// <summary>The text of that key in the loaded language, null when it has none.</summary>
		public string GetTextValue(string key)
		{
			EnsureLoaded();
			string value;
			return key != null && texts.TryGetValue(key, out value) ? value : null;
		}

		private void EnsureLoaded()
		{
			if (texts != null) return;
			texts = Read(DefaultLanguage) ?? new Dictionary<string, string>();
			loadedCulture = SmartCultureInfo.For(DefaultLanguage);
		}

		// The texts of one language file: the object under its code, else the file's own top-level texts.
		private static Dictionary<string, string> Read(string code)
		{
			var asset = Resources.Load<TextAsset>(LanguagesFolder + code);
			if (asset == null || string.IsNullOrEmpty(asset.text)) return null;
			JObject root;
			try
			{
				root = JObject.Parse(asset.text);
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				Debug.LogWarning("LanguageManager: language file \"" + code + "\" is not JSON: " + e.Message);
				return null;
			}
			JObject language = root[code] as JObject ?? root;
			var result = new Dictionary<string, string>();
			foreach (JProperty p in language.Properties())
			{
				if (p.Value.Type == JTokenType.String) result[p.Name] = (string)p.Value;
			}
			return result;
		}

		// The ISO 639-1 code of a Unity SystemLanguage name.
		private static string CodeOf(string systemLanguage)
		{
			switch (systemLanguage)
			{
				case "Afrikaans": return "af";
				case "Arabic": return "ar";
				case "Basque": return "eu";
				case "Belarusian": return "be";
				case "Bulgarian": return "bg";
				case "Catalan": return "ca";
				case "Chinese": return "zh";
				case "ChineseSimplified": return "zh-CHS";
				case "ChineseTraditional": return "zh-CHT";
				case "Czech": return "cs";
				case "Danish": return "da";
				case "Dutch": return "nl";
				case "English": return "en";
				case "Estonian": return "et";
				case "Faroese": return "fo";
				case "Finnish": return "fi";
				case "French": return "fr";
				case "German": return "de";
				case "Greek": return "el";
				case "Hebrew": return "he";
				case "Hungarian": return "hu";
				case "Icelandic": return "is";
				case "Indonesian": return "id";
				case "Italian": return "it";
				case "Japanese": return "ja";
				case "Korean": return "ko";
				case "Latvian": return "lv";
				case "Lithuanian": return "lt";
				case "Norwegian": return "no";
				case "Polish": return "pl";
				case "Portuguese": return "pt";
				case "Romanian": return "ro";
				case "Russian": return "ru";
				case "SerboCroatian": return "sh";
				case "Slovak": return "sk";
				case "Slovenian": return "sl";
				case "Spanish": return "es";
				case "Swedish": return "sv";
				case "Thai": return "th";
				case "Turkish": return "tr";
				case "Ukrainian": return "uk";
				case "Vietnamese": return "vi";
				default: return null;
			}
		}
	}
}

namespace SmartLocalization.Settings
{
	/// <summary>SmartLocalization's settings namespace, imported by the game; nothing in it is used.</summary>
	internal static class LocalizationSettings
	{
	}
}
