/*
 * Keeps per-language string tables parsed from JSON and looks up a key in the table chosen by
 * Util.getLanguageCode. Load or LoadFromFile replace the whole table set; getLanguageValue and
 * isLanguageLoaded only read it.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections.Generic;

namespace Core
{
	[System.Serializable()]
	public class LanguageConfig
	{
		
		[System.Serializable()]
		public class Property {
			public readonly Dictionary<string, string> es;
			public readonly Dictionary<string, string> en;
			public readonly Dictionary<string, string> de;
			public readonly Dictionary<string, string> fr;
			public readonly Dictionary<string, string> it;
			public readonly Dictionary<string, string> pt;
			public readonly Dictionary<string, string> xx;
			
		}
		
		public string md5;
		
		private Property _property;
		
		public LanguageConfig() {
			md5 = "0";
			// A fresh Property has every table null, so lookups return null until a Load succeeds.
			_property = new Property();
		}
		
		public bool Load(string json, string _md5)
		{
			try
			{
				App.TraceTime("-");
				_property = Util.JSON_Deserialize<Property>(json);
			}catch(System.Exception e)
			{
				// On a parse failure the whole JSON is logged and the tables reset to empty, so
				// lookups return null instead of older text.
				Debug.LogWarning("Error loading language:" + json + " = " + e);
				_property = new Property();
				return false;
			}
			md5 = "0";
			return true;
		}
		
		public bool LoadFromFile(string filename) 
		{
			var text = Util.LoadBundledText(filename);
			
			// A null text leaves the current tables untouched.
			if(text == null) 
				return false;
			
			return Load(text, null);
		}
		
		public Property get()
		{
			return _property;
		}

		internal string getLanguageValue(string vkey)
		{
			if (_property == null)
				return null;

			Dictionary<string, string> dict = null;
			switch (Util.getLanguageCode())
			{
				case "es":
					dict = _property.es;
					break;
				case "en":
					dict = _property.en;
					break;
				case "de":
					dict = _property.de;
					break;
				case "fr":
					dict = _property.fr;
					break;
				case "pt":
					dict = _property.pt;
					break;
				case "it":
					dict = _property.it;
					break;
			}

			// Codes outside the six cases, or a language with no table, fall back to xx; for
			// example "ja" reads xx.
			if (dict == null)
				dict = _property.xx;;

			if (dict == null)
				return null;

			// A missing key also yields null, so callers must handle it.
			string dvalue = null;
			if (dict.TryGetValue(vkey, out dvalue))
				return dvalue;

			return null;
		}

		internal bool isLanguageLoaded()
		{
			bool result = false;
			if (_property == null)
				return result;

			// Only the six named codes can give true; for any other code this returns false even
			// when xx is loaded.
			switch (Util.getLanguageCode())
			{
				case "es":
					if (_property.es != null)
						result = true;
					break;

				case "en":
					if (_property.en != null)
						result = true;
					break;

				case "de":
					if (_property.de != null)
						result = true;
					break;

				case "fr":
					if (_property.fr != null)
						result = true;
					break;

				case "pt":
					if (_property.pt != null)
						result = true;
					break;

				case "it":
					if (_property.it != null)
						result = true;
					break;
			}
			return result;
		}
	}
}
