// Stand-in for the Unity engine's JsonUtility (UnityEngine), on Newtonsoft.Json with Unity's serializer rules:
// public fields and [SerializeField] non-public fields (inherited ones too), not static, const, readonly or
// [NonSerialized]; no properties; field types limited to primitives, strings, enums, [Serializable]
// classes and structs, the engine's value structs, and arrays or List<T> of those (no dictionaries, no
// nested collections, no engine objects). Writing, a null string is "", a null array or list is empty and a
// null [Serializable] class is a new instance, as Unity writes them; enums are numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new UnityFieldsResolver (),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			NullValueHandling = NullValueHandling.Include
		};

		public static string ToJson (object obj)
		{
			return ToJson (obj, false);
		}

		public static string ToJson (object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			return JsonConvert.SerializeObject (obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T> (string json)
		{
			return (T)FromJson (json, typeof (T));
		}

		public static object FromJson (string json, Type type)
		{
			if (string.IsNullOrEmpty (json))
				return null;
			if (type == null)
				throw new ArgumentNullException (nameof (type));
			return JsonConvert.DeserializeObject (json, type, settings);
		}

		class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers (Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo> ();
				List<Type> chain = new List<Type> ();
				for (Type t = objectType; t != null && t != typeof (object) && t != typeof (ValueType); t = t.BaseType) {
					// The engine's own classes (Object, Component, MonoBehaviour...) add nothing.
					if (!t.IsValueType && IsEngineType (t))
						break;
					chain.Insert (0, t);
				}
				foreach (Type t in chain) {
					foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (IsSerializedField (f))
							members.Add (f);
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty (MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty (member, memberSerialization);
				FieldInfo field = (FieldInfo)member;
				property.PropertyName = field.Name;
				property.Readable = true;
				property.Writable = true;
				property.Ignored = false;
				property.ValueProvider = new UnityValueProvider (property.ValueProvider, field.FieldType);
				return property;
			}

			protected override JsonContract CreateContract (Type objectType)
			{
				// Unity writes every serializable class or struct field by field, whatever interfaces it has.
				if (IsSerializableClass (objectType) || IsEngineValueType (objectType))
					return CreateObjectContract (objectType);
				return base.CreateContract (objectType);
			}
		}

		class UnityValueProvider : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;

			public UnityValueProvider (IValueProvider inner, Type type)
			{
				this.inner = inner;
				this.type = type;
			}

			public object GetValue (object target)
			{
				object value = inner.GetValue (target);
				if (value != null)
					return value;
				if (type == typeof (string))
					return "";
				if (type.IsArray)
					return Array.CreateInstance (type.GetElementType (), 0);
				if (IsList (type))
					return Activator.CreateInstance (type);
				if (IsSerializableClass (type) && !IsSelfContaining (type, new HashSet<Type> ()))
					return Activator.CreateInstance (type, true);
				return null;
			}

			public void SetValue (object target, object value)
			{
				inner.SetValue (target, value);
			}
		}

		static bool IsSerializedField (FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral)
				return false;
			if (f.IsDefined (typeof (NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !f.IsDefined (typeof (SerializeField), false))
				return false;
			return IsSerializableType (f.FieldType, true);
		}

		static bool IsSerializableType (Type t, bool allowCollection)
		{
			if (t.IsPrimitive)
				return t != typeof (IntPtr) && t != typeof (UIntPtr);
			if (t == typeof (string) || t.IsEnum)
				return true;
			if (t.IsArray)
				return allowCollection && t.GetArrayRank () == 1 && IsSerializableType (t.GetElementType (), false);
			if (IsList (t))
				return allowCollection && IsSerializableType (t.GetGenericArguments ()[0], false);
			return IsSerializableClass (t) || IsEngineValueType (t);
		}

		static bool IsSerializableClass (Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t.IsAbstract || t.IsInterface || t == typeof (string))
				return false;
			if (t.Assembly == typeof (object).Assembly || IsEngineType (t))
				return false;
			if (typeof (IDictionary).IsAssignableFrom (t))
				return false;
			return t.IsDefined (typeof (SerializableAttribute), false);
		}

		// Vector2/3/4, Quaternion, Color, Color32, Rect...: written by their public fields.
		static bool IsEngineValueType (Type t)
		{
			return t.IsValueType && !t.IsPrimitive && !t.IsEnum && IsEngineType (t);
		}

		static bool IsEngineType (Type t)
		{
			return t.Assembly == typeof (JsonUtility).Assembly && t.Namespace != null && t.Namespace.StartsWith ("UnityEngine", StringComparison.Ordinal);
		}

		static bool IsList (Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition () == typeof (List<>);
		}

		// True when filling a null field of this class would make new instances without end.
		static bool IsSelfContaining (Type t, HashSet<Type> path)
		{
			if (!path.Add (t))
				return true;
			for (Type b = t; b != null && b != typeof (object); b = b.BaseType) {
				foreach (FieldInfo f in b.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (IsSerializedField (f) && IsSerializableClass (f.FieldType) && IsSelfContaining (f.FieldType, path))
						return true;
				}
			}
			path.Remove (t);
			return false;
		}
	}
}
