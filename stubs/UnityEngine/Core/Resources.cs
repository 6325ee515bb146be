// Stand-in for the Unity engine's Resources (UnityEngine): a TextAsset is a file <AppContext.BaseDirectory>/Resources/
// <path>.* (null when there is none); a GameObject is a template built from the manifest Resources/<path>.prefab (one
// component type full name a line, child objects and prefab fields: Engine.Build; other fields filled by the
// scene/prefab data stand-in), else a blank placeholder; any
// other asset (sprites, textures, clips, materials...) is a blank placeholder named after the last path part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
		internal static void ClearCache() => cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			// Untyped: a data file is a TextAsset; else a GameObject (what the untyped callers load: prefabs).
			if (systemTypeInstance == typeof(Object))
				systemTypeInstance = DataFile(path) != null && !File.Exists(Path.Combine(Root, path + ".prefab")) ? typeof(TextAsset) : typeof(GameObject);
			string key = systemTypeInstance.FullName + "|" + path;
			if (cache.TryGetValue(key, out Object o) && o) return o;
			return cache[key] = LoadNew(path, systemTypeInstance);
		}

		static Object LoadNew(string path, Type type)
		{
			string name = path.Split('/').Last();
			if (type == typeof(TextAsset))
			{
				string file = DataFile(path);
				return file == null ? null : new TextAsset { name = name, data = File.ReadAllBytes(file) };
			}
			// A component type: that component on the prefab's root (null when it has none), as Unity loads it.
			if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
			if (type == typeof(GameObject))
			{
				string manifest = Path.Combine(Root, path + ".prefab");
				return Engine.BuildTemplate(name, File.Exists(manifest) ? File.ReadAllLines(manifest) : new string[0]);
			}
			if (type == typeof(RuntimeAnimatorController) && DataFile(path) != null)
			{
				RuntimeAnimatorController c = RuntimeAnimatorController.FromText(File.ReadAllText(DataFile(path)));
				c.name = name;
				return c;
			}
			return Placeholder(type, name);
		}

		static string DataFile(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(Root, path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir, name + ".*").Where(f => Path.GetFileName(f).Length > name.Length
				&& Path.GetFileName(f)[name.Length] == '.' && Path.GetFileName(f).IndexOf('.', name.Length + 1) < 0
				&& !f.EndsWith(".prefab") && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
		}

		// A blank asset of that type, named after the last path part (null for types that cannot be made).
		internal static Object Placeholder(Type type, string name)
		{
			if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
			try
			{
				var o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			catch (Exception) { return null; }
		}

		internal static Type FindType(string fullName)
		{
			if (types.TryGetValue(fullName, out Type t)) return t;
			t = Type.GetType(fullName + ", Assembly-CSharp", false)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(x => x != null);
			if (t == null) Debug.LogWarning("Prefab manifest names an unknown type: " + fullName);
			return types[fullName] = t;
		}

				public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_Asset = Load(path, type) };
			Engine.QueueOperation(r);
			return r;
		}

		// Every asset of that type in the folder Resources/<path> (text files and prefab manifests; other assets: none).
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			string rel = path.Trim('/');
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
				.Select(f => (rel.Length > 0 ? rel + "/" : "") + Path.GetFileNameWithoutExtension(f)).Distinct()
				.Select(p => type == typeof(TextAsset) || type == typeof(GameObject) || type == typeof(Object) ? Load(p, type) : null)
				.Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			Engine.QueueOperation(op);
			return op;
		}

		// Every object of that type, inactive ones and loaded assets too.
		public static Object[] FindObjectsOfTypeAll(Type type) =>
			Engine.FindObjects(type, true).Concat(cache.Values.Where(o => o && type.IsInstanceOfType(o))).ToArray(type);
	}
}
