// Stand-in for the GameSparks Unity SDK's GSData (GameSparks.Core): read access to a JSON object that the
// game server sent, as the game reads it (GetString, GetGSData, GetBoolean... and JSON).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
	public class GSData
	{
		public GSData() : this(new Dictionary<string, object>()) { }

		public GSData(IDictionary<string, object> data)
		{
			BaseData = data ?? new Dictionary<string, object>();
		}

		public IDictionary<string, object> BaseData { get; private set; }

		/// <summary>The object as compact JSON text.</summary>
		public string JSON
		{
			get { return GSJson.Write(BaseData); }
		}

		public bool ContainsKey(string name)
		{
			return BaseData.ContainsKey(name);
		}

		public string GetString(string name)
		{
			object value;
			if (!BaseData.TryGetValue(name, out value) || value == null) return null;
			if (value is string s) return s;
			if (value is bool b) return b ? "true" : "false";
			if (value is IConvertible c) return c.ToString(CultureInfo.InvariantCulture);
			return null;
		}

		public GSData GetGSData(string name)
		{
			object value;
			if (BaseData.TryGetValue(name, out value) && value is IDictionary<string, object> d) return new GSData(d);
			return null;
		}

		public List<GSData> GetGSDataList(string name)
		{
			object value;
			if (!BaseData.TryGetValue(name, out value) || !(value is IList<object> list)) return null;
			var result = new List<GSData>();
			foreach (object item in list)
			{
				if (item is IDictionary<string, object> d) result.Add(new GSData(d));
			}
			return result;
		}

		public bool? GetBoolean(string name)
		{
			object value;
			if (!BaseData.TryGetValue(name, out value) || value == null) return null;
			if (value is bool b) return b;
			if (value is string s && bool.TryParse(s, out b)) return b;
			return null;
		}

		public double? GetNumber(string name)
		{
			object value;
			if (!BaseData.TryGetValue(name, out value) || value == null || value is bool) return null;
			if (value is string s)
			{
				double d;
				return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
			}
			if (value is IConvertible c) return c.ToDouble(CultureInfo.InvariantCulture);
			return null;
		}

		public int? GetInt(string name)
		{
			double? n = GetNumber(name);
			return n.HasValue ? (int)n.Value : (int?)null;
		}

		public long? GetLong(string name)
		{
			double? n = GetNumber(name);
			return n.HasValue ? (long)n.Value : (long?)null;
		}

		public override string ToString()
		{
			return JSON;
		}
	}

	/// <summary>
	/// The JSON text of the stand-in's messages: objects become dictionaries, arrays lists, numbers long or
	/// double. (The stand-in's own helper.)
	/// </summary>
	internal static class GSJson
	{
		internal static IDictionary<string, object> ReadObject(string json)
		{
			var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
			JToken token = JsonConvert.DeserializeObject<JToken>(json, settings);
			return ToPlain(token) as IDictionary<string, object>;
		}

		internal static object ToPlain(JToken token)
		{
			if (token == null) return null;
			switch (token.Type)
			{
				case JTokenType.Object:
					var d = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties()) d[p.Name] = ToPlain(p.Value);
					return d;
				case JTokenType.Array:
					var l = new List<object>();
					foreach (JToken t in (JArray)token) l.Add(ToPlain(t));
					return l;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}

		internal static string Write(object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.None);
		}
	}

	public static class GSDataExtensions
	{
		/// <summary>A text value of a response's JSON (GSTypedResponse.JSONData), as the game reads it.</summary>
		public static bool TryGetValue(this IDictionary<string, object> data, string key, out string value)
		{
			object v;
			if (data != null && data.TryGetValue(key, out v) && v is string s)
			{
				value = s;
				return true;
			}
			value = null;
			return false;
		}
	}
}
