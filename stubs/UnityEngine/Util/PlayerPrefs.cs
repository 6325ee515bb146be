// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): keys and values kept in the JSON file
// "playerprefs.json" in Application.persistentDataPath, read on first use and written on every Set and on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.json";

		static readonly object gate = new object ();
		static Dictionary<string, JValue> values;
		static string loadedFrom;

		public static bool HasKey (string key)
		{
			lock (gate)
				return Values.ContainsKey (key);
		}

		public static int GetInt (string key)
		{
			return GetInt (key, 0);
		}

		public static int GetInt (string key, int defaultValue)
		{
			lock (gate) {
				JValue v;
				if (Values.TryGetValue (key, out v) && v.Type == JTokenType.Integer)
					return v.Value<int> ();
				return defaultValue;
			}
		}

		public static string GetString (string key)
		{
			return GetString (key, "");
		}

		public static string GetString (string key, string defaultValue)
		{
			lock (gate) {
				JValue v;
				if (Values.TryGetValue (key, out v) && v.Type == JTokenType.String)
					return v.Value<string> ();
				return defaultValue;
			}
		}

		public static void SetInt (string key, int value)
		{
			Set (key, new JValue (value));
		}

		public static void SetString (string key, string value)
		{
			Set (key, new JValue (value ?? ""));
		}

		public static void Save ()
		{
			lock (gate)
				Write ();
		}

		// Forgets the loaded values so that the next use reads the file in the current persistentDataPath.
		internal static void Reset ()
		{
			lock (gate) {
				values = null;
				loadedFrom = null;
			}
		}

		static void Set (string key, JValue value)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));
			lock (gate) {
				Values[key] = value;
				Write ();
			}
		}

		static Dictionary<string, JValue> Values {
			get {
				if (values == null) {
					loadedFrom = Path.Combine (Application.persistentDataPath, FileName);
					values = new Dictionary<string, JValue> ();
					if (File.Exists (loadedFrom)) {
						JObject data = JObject.Parse (File.ReadAllText (loadedFrom));
						foreach (KeyValuePair<string, JToken> pair in data) {
							JValue v = pair.Value as JValue;
							if (v != null)
								values[pair.Key] = v;
						}
					}
				}
				return values;
			}
		}

		static void Write ()
		{
			Dictionary<string, JValue> data = Values;
			string temp = loadedFrom + ".tmp";
			File.WriteAllText (temp, JsonConvert.SerializeObject (data, Formatting.Indented));
			if (File.Exists (loadedFrom))
				File.Delete (loadedFrom);
			File.Move (temp, loadedFrom);
		}
	}
}
