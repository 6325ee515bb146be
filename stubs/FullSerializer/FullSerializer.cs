// Replacement for FullSerializer (fsSerializer, fsData, fsResult, fsJsonParser, fsJsonPrinter), on Newtonsoft.Json.
// Objects go to and from JSON by their fields as FullSerializer picks them: public fields (readonly ones too),
// non-public fields marked [SerializeField], public auto-properties; never static, [NonSerialized] or
// compiler-made fields. Dictionaries are JSON objects (keys as text), lists and arrays JSON arrays, enums their
// names. A JSON parse error or a value of the wrong shape at the top gives a failed result, not an exception; a
// member that does not fit is skipped with a message, as FullSerializer does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
	/// <summary>A JSON value.</summary>
	public sealed class fsData
	{
		internal readonly JToken Token;
		internal readonly string ParseError;

		public fsData() : this(JValue.CreateNull(), null) { }

		internal fsData(JToken token, string parseError)
		{
			Token = token ?? JValue.CreateNull();
			ParseError = parseError;
		}

		public bool IsNull
		{
			get { return Token.Type == JTokenType.Null; }
		}

		public override string ToString()
		{
			return fsJsonPrinter.CompressedJson(this);
		}
	}

	/// <summary>The outcome of a serializer call: failed or not, and the messages gathered on the way.</summary>
	public struct fsResult
	{
		private readonly bool failed;
		private readonly List<string> messages;

		private fsResult(bool failed, List<string> messages)
		{
			this.failed = failed;
			this.messages = messages;
		}

		internal static fsResult Done(bool failed, List<string> messages)
		{
			return new fsResult(failed, messages);
		}

		public bool Failed
		{
			get { return failed; }
		}

		public bool Succeeded
		{
			get { return !failed; }
		}

		/// <summary>The messages, one a line.</summary>
		public string RawMessages
		{
			get { return messages == null ? string.Empty : string.Join("\n", messages); }
		}
	}

	public class fsSerializer
	{
		public fsResult TrySerialize<T>(T instance, out fsData data)
		{
			var messages = new List<string>();
			try
			{
				JsonSerializer serializer = fsJson.Serializer(messages);
				data = new fsData(instance == null ? JValue.CreateNull() : JToken.FromObject(instance, serializer), null);
				return fsResult.Done(false, messages);
			}
			catch (Exception e)
			{
				messages.Add(e.Message);
				data = new fsData();
				return fsResult.Done(true, messages);
			}
		}

		public fsResult TryDeserialize<T>(fsData data, ref T instance)
		{
			var messages = new List<string>();
			if (data == null)
			{
				messages.Add("No data");
				return fsResult.Done(true, messages);
			}
			if (data.ParseError != null)
			{
				messages.Add(data.ParseError);
				return fsResult.Done(true, messages);
			}
			try
			{
				JsonSerializer serializer = fsJson.Serializer(messages);
				if (data.Token.Type == JTokenType.Null)
				{
					instance = default(T);
				}
				else if (instance != null && !typeof(T).IsValueType && data.Token.Type == JTokenType.Object && !(instance is System.Collections.IDictionary))
				{
					using (JsonReader reader = data.Token.CreateReader())
					{
						serializer.Populate(reader, instance);
					}
				}
				else
				{
					instance = data.Token.ToObject<T>(serializer);
				}
				return fsResult.Done(false, messages);
			}
			catch (Exception e)
			{
				messages.Add(e.Message);
				return fsResult.Done(true, messages);
			}
		}
	}

	public static class fsJsonParser
	{
		/// <summary>
		/// The JSON text as data; no text is JSON null; text that is not JSON gives data that no deserialization
		/// accepts.
		/// </summary>
		public static fsData Parse(string input)
		{
			if (string.IsNullOrWhiteSpace(input)) return new fsData();
			try
			{
				using (var reader = new JsonTextReader(new StringReader(input)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					while (reader.Read())
					{
						if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Text after the JSON value, at " + reader.Path);
					}
					return new fsData(token, null);
				}
			}
			catch (JsonException e)
			{
				return new fsData(JValue.CreateNull(), "Bad JSON: " + e.Message);
			}
		}
	}

	public static class fsJsonPrinter
	{
		public static string CompressedJson(fsData data)
		{
			return (data ?? new fsData()).Token.ToString(Formatting.None);
		}

		public static string PrettyJson(fsData data)
		{
			return (data ?? new fsData()).Token.ToString(Formatting.Indented);
		}
	}

	/// <summary>The Newtonsoft.Json set-up that follows FullSerializer's rules. (The replacement's own.)</summary>
	internal static class fsJson
	{
		private static readonly fsContractResolver resolver = new fsContractResolver();

		internal static JsonSerializer Serializer(List<string> messages)
		{
			var settings = new JsonSerializerSettings
			{
				ContractResolver = resolver,
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Double,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				TypeNameHandling = TypeNameHandling.None,
				MissingMemberHandling = MissingMemberHandling.Ignore,
			};
			settings.Converters.Add(new StringEnumConverter());
			settings.Converters.Add(new PlainObjectConverter());
			settings.Error = (sender, args) => {
				// A member that does not fit is skipped with a message; a mismatch at the top fails the call.
				if (!string.IsNullOrEmpty(args.ErrorContext.Path) && args.CurrentObject != null)
				{
					messages.Add(args.ErrorContext.Path + ": " + args.ErrorContext.Error.Message);
					args.ErrorContext.Handled = true;
				}
			};
			return JsonSerializer.Create(settings);
		}
	}

	/// <summary>Picks the members FullSerializer picks and creates objects without running other constructors.</summary>
	internal sealed class fsContractResolver : DefaultContractResolver
	{
		public fsContractResolver()
		{
			IgnoreSerializableInterface = true;
			IgnoreSerializableAttribute = true;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			JsonObjectContract contract = base.CreateObjectContract(objectType);
			if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface)
			{
				ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
					contract.DefaultCreator = () => ctor.Invoke(null);
				else
					contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
				contract.DefaultCreatorNonPublic = false;
				contract.OverrideCreator = null;
			}
			return contract;
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			var names = new HashSet<string>();
			for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (Picked(m) && names.Add(m.Name)) members.Add(m);
				}
			}
			return members;
		}

		private static bool Picked(MemberInfo m)
		{
			if (m.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
			if (HasAttribute(m, "NonSerializedAttribute") || HasAttribute(m, "fsIgnoreAttribute")) return false;
			if (m is FieldInfo f)
			{
				if (f.Name.Contains("<")) return false;
				return f.IsPublic || HasAttribute(m, "SerializeField");
			}
			if (m is PropertyInfo p)
			{
				if (p.GetIndexParameters().Length > 0 || p.GetGetMethod(true) == null || p.GetSetMethod(true) == null) return false;
				bool auto = p.GetGetMethod(true).IsDefined(typeof(CompilerGeneratedAttribute), false);
				return auto && (p.GetGetMethod(false) != null || HasAttribute(m, "SerializeField"));
			}
			return false;
		}

		private static bool HasAttribute(MemberInfo m, string name)
		{
			foreach (object a in m.GetCustomAttributes(true))
			{
				if (a.GetType().Name == name || a.GetType().Name == name + "Attribute") return true;
			}
			return false;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = true;
			property.Writable = true;
			property.Ignored = false;
			if (member is FieldInfo f && f.IsInitOnly)
			{
				// Readonly fields are filled too, as FullSerializer fills them.
				property.ValueProvider = new ReflectionValueProvider(member);
			}
			else if (member is PropertyInfo)
			{
				property.ValueProvider = new ReflectionValueProvider(member);
			}
			return property;
		}
	}

	/// <summary>A value kept as a plain object: JSON objects become dictionaries, arrays lists.</summary>
	internal sealed class PlainObjectConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ToPlain(JToken.ReadFrom(reader));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var d = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties()) d[p.Name] = ToPlain(p.Value);
					return d;
				case JTokenType.Array:
					return ((JArray)token).Select(ToPlain).ToList();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
