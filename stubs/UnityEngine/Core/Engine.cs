// Stand-in for the Unity engine's player loop (UnityEngine, internal): the world's objects and scenes, the frame
// (scene loads, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines, destroys),
// the MonoBehaviour messages found by reflection, Instantiate's deep copy, and the scene/prefab data stand-in that
// fills a component's serialized fields (DESIGN.md). Not Unity's API: the host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static SceneData activeScene;
		internal static SceneData ddol = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static readonly HashSet<GameObject> declared = new HashSet<GameObject>();   // objects made by manifest child lines
		static readonly HashSet<KeyValuePair<object, string>> keptEmpty = new HashSet<KeyValuePair<object, string>>();  // fields a manifest leaves empty
		static int building;                 // > 0 while a scene, prefab or copy is built: no messages yet
		static bool makingTemplate;          // objects made now are prefab templates (in no scene)
		static SceneData targetScene;        // the scene new objects go into while one is built
		const float Eps = 1e-4f;
		static readonly Assembly stubs = typeof(Engine).Assembly;

		class InvokeEntry { public MonoBehaviour target; public string method; public float at, rate; }
		class PendingLoad { public string name; public LoadSceneMode mode; public AsyncOperation op; }

		// ---- world ----

		internal static void Reset()
		{
			foreach (GameObject go in objects) MarkDestroyed(go);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
			destroyQueue.Clear(); operations.Clear(); pendingLoads.Clear(); declared.Clear(); keptEmpty.Clear();
			foreach (SceneData s in scenes) s.isLoaded = false;
			scenes.Clear();
			activeScene = null;
			ddol = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
			building = 0; makingTemplate = false; targetScene = null;
			SceneManager.ClearEvents();
			Resources.ClearCache();
			Time.Reset();
		}

		static SceneData ActiveSceneOrNew()
		{
			if (activeScene == null)
			{
				activeScene = new SceneData { name = "Untitled", isLoaded = true };
				scenes.Add(activeScene);
			}
			return activeScene;
		}

		internal static void Register(GameObject go)
		{
			if (makingTemplate) return;
			go.m_Scene = targetScene ?? ActiveSceneOrNew();
			go.m_Scene.roots.Add(go);
			objects.Add(go);
		}

		internal static IEnumerable<GameObject> LiveObjects() =>
			objects.Where(g => !g.destroyed && g.m_Scene != null && g.m_Scene.isLoaded).ToArray();

		internal static IEnumerable<Transform> Hierarchy(Transform t)
		{
			var list = new List<Transform>();
			void Walk(Transform x) { list.Add(x); foreach (Transform c in x.m_Children) Walk(c); }
			Walk(t);
			return list;
		}

		internal static void ParentChanged(Transform t, Transform old)
		{
			GameObject go = t.gameObject;
			if (go.m_Scene == null) return;
			if (old == null) go.m_Scene.roots.Remove(go);
			if (t.m_Parent == null) go.m_Scene.roots.Add(go);
			else if (t.m_Parent.gameObject.m_Scene != null && t.m_Parent.gameObject.m_Scene != go.m_Scene)
				foreach (Transform x in Hierarchy(t)) x.gameObject.m_Scene = t.m_Parent.gameObject.m_Scene;
		}

		internal static int RootIndex(Transform t) => t.gameObject.m_Scene?.roots.IndexOf(t.gameObject) ?? 0;
		internal static void SetRootIndex(Transform t, int index)
		{
			List<GameObject> roots = t.gameObject.m_Scene?.roots;
			if (roots == null) return;
			roots.Remove(t.gameObject);
			roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), t.gameObject);
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// An array of the asked type (as Unity returns), so that callers may cast it to T[].
		internal static Object[] ToArray(this IEnumerable<Object> found, Type type)
		{
			Object[] list = found.ToArray();
			var arr = (Object[])Array.CreateInstance(type.IsSubclassOf(typeof(Object)) || type == typeof(Object) ? type : typeof(Object), list.Length);
			Array.Copy(list, arr, list.Length);
			return arr;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (Object.IsNull(go) || go.m_Scene == null || go.m_Scene == ddol) return;
			if (go.transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_Scene.roots.Remove(go);
			ddol.roots.Add(go);
			foreach (Transform t in Hierarchy(go.transform)) t.gameObject.m_Scene = ddol;
		}

		// ---- messages and life cycle ----

		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		// A method of any access declared on the type or a base type below MonoBehaviour, with that many parameters.
		static MethodInfo FindMethod(Type type, string name, int args)
		{
			var key = (type, name, args);
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return methods[key] = m;
		}

		static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(mb, args);
				if (r is IEnumerator e && mb.isActiveAndEnabled) StartCoroutine(mb, e, null);
				return r;
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
			catch (Exception ex) { Debug.LogException(ex); }
			return null;
		}

		static void Message(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m != null) Call(mb, m, null);
		}

		static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.IsDestroyed || !mb.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Message(mb, "Awake");
		}

		static void Enable(MonoBehaviour mb)
		{
			if (mb.onEnableCalled || !mb.awoken || mb.IsDestroyed || !mb.isActiveAndEnabled) return;
			mb.onEnableCalled = true;
			Message(mb, "OnEnable");
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.onEnableCalled) return;
			mb.onEnableCalled = false;
			Message(mb, "OnDisable");
		}

		static void Track(GameObject go, Component c)
		{
			if (c is MonoBehaviour mb && go.m_Scene != null) behaviours.Add(mb);
		}

		internal static void ComponentAdded(Component c)
		{
			Track(c.gameObject, c);
			if (building > 0 || !(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
			Awake(mb);
			Enable(mb);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (building > 0 || !(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
			if (b.m_Enabled) { Awake(mb); Enable(mb); }
			else Disable(mb);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (building > 0) return;
			foreach (Transform t in Hierarchy(go.transform))
				foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
				{
					if (nowActive) { Awake(mb); Enable(mb); }
					else if (!t.gameObject.activeInHierarchy)
					{
						Disable(mb);
						StopCoroutines(mb, c => true);
					}
				}
		}

		// ---- the frame ----

		internal static void RunFrame()
		{
			Time.Advance();
			ProcessLoads();
			RunStarts();
			// Each frame runs FixedUpdate exactly once, as one pass over the started, enabled
			// behaviours. Unity instead calls it zero, one or several times a frame, once for each
			// fixed timestep that fits into the elapsed time.
			Broadcast("FixedUpdate");
			StepCoroutines(c => c.waitFor is WaitForFixedUpdate && c.yieldFrame < Time.frameCount);
			Broadcast("Update");
			StepCoroutines(ReadyInUpdate);
			RunInvokes();
			foreach (Animator a in LiveObjects().SelectMany(g => g.components).OfType<Animator>().Where(a => a.runtimeAnimatorController != null).ToArray())
				if (!a.destroyed) a.Update(Time.deltaTime);
			Broadcast("LateUpdate");
			GUI.RunPass(() => Broadcast("OnGUI"));
			StepCoroutines(c => c.waitFor is WaitForEndOfFrame);
			ProcessDestroys();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 20; pass++)
			{
				MonoBehaviour[] due = behaviours.Where(b => !b.started && b.awoken && !b.IsDestroyed && b.isActiveAndEnabled).ToArray();
				if (due.Length == 0) return;
				foreach (MonoBehaviour mb in due)
				{
					if (mb.started || mb.IsDestroyed || !mb.isActiveAndEnabled) continue;
					mb.started = true;
					Message(mb, "Start");
				}
			}
		}

		// A message with one argument to every live, enabled behaviour that has it (as the application's messages).
		internal static void SendMessageToAll(string name, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.awoken || mb.IsDestroyed || !mb.isActiveAndEnabled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, 1);
				if (m != null) Call(mb, m, new[] { arg });
			}
		}

		static void Broadcast(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started || mb.IsDestroyed || !mb.isActiveAndEnabled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, 0);
				if (m != null) Call(mb, m, null);
			}
		}

		static void ProcessLoads()
		{
			foreach (PendingLoad p in pendingLoads.ToArray())
			{
				if (!p.op.allowSceneActivation) break;
				pendingLoads.Remove(p);
				p.op.onFinish = () => LoadSceneNow(p.name, p.mode);
				try { p.op.Finish(); }
				catch (Exception ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
			foreach (AsyncOperation op in operations.ToArray())
			{
				if (op.readyFrame > Time.frameCount) continue;
				operations.Remove(op);
				try { op.Finish(); }
				catch (Exception ex) { Debug.LogException(ex.InnerException ?? ex); }
			}
		}

		internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			pendingLoads.Add(new PendingLoad { name = name, mode = mode, op = op });
			return op;
		}

		internal static void QueueOperation(AsyncOperation op)
		{
			op.readyFrame = Time.frameCount + 1;
			operations.Add(op);
		}

		// Runs the action at the start of the next frame (the outside stand-ins' answers); a new start drops it.
		internal static void NextFrame(Action action)
		{
			QueueOperation(new AsyncOperation { onFinish = action });
		}

		static void LoadSceneNow(string name, LoadSceneMode mode)
		{
			string[] lines = EngineHost.SceneTable?.Invoke(name);
			if (lines == null)
			{
				// An unknown scene name only logs a warning and loads an empty scene. In Single
				// mode it still unloads every loaded scene first. Unity logs an error for a scene
				// missing from the build and loads nothing.
				Debug.LogWarning("Scene '" + name + "' is not in the host's scene table: loaded empty.");
				lines = new string[0];
			}
			if (mode == LoadSceneMode.Single)
				foreach (SceneData s in scenes.ToArray()) UnloadScene(s);
			var data = new SceneData { name = name, isLoaded = true };
			scenes.Add(data);
			if (mode == LoadSceneMode.Single || activeScene == null) activeScene = data;
			SceneData saved = targetScene;
			building++;
			targetScene = data;
			try { Build(null, lines); }
			finally { building--; targetScene = saved; }
			foreach (GameObject root in data.roots.ToArray())
				if (root.activeInHierarchy) ActiveChanged(root, true);
			SceneManager.RaiseLoaded(data, mode);
		}

		internal static void UnloadScene(SceneData s)
		{
			foreach (GameObject root in s.roots.ToArray()) DestroyNow(root);
			s.isLoaded = false;
			scenes.Remove(s);
			if (activeScene == s) activeScene = scenes.FirstOrDefault();
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.IsDestroyed || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, routine = routine, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static IEnumerator CallCoroutineMethod(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = (arg != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			try { return (IEnumerator)m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
		}

		internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == (object)mb && which(c)) { c.done = true; coroutines.Remove(c); }
		}

		static bool ReadyInUpdate(Coroutine c)
		{
			switch (c.waitFor)
			{
				case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
				case WaitForSeconds _: return c.yieldFrame < Time.frameCount && Time.time + Eps >= c.resumeAt;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return c.yieldFrame < Time.frameCount;
			}
		}

		static void StepCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && ready(c)) Step(c);
		}

		// Runs the coroutine to its next yield; a yielded enumerator runs nested, on top of it.
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					c.done = true; coroutines.Remove(c);
					return;
				}
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.done = true; coroutines.Remove(c);
						foreach (Coroutine parent in coroutines.ToArray()) if (parent.waitFor == c && !parent.done) Step(parent);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waitFor = y;
				c.yieldFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) =>
			invokes.Add(new InvokeEntry { target = mb, method = method, at = Time.time + time, rate = rate });

		internal static void CancelInvoke(MonoBehaviour mb, string method) =>
			invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method));

		static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.OrderBy(x => x.at).ToArray())
			{
				if (!invokes.Contains(i) || Time.time + Eps < i.at) continue;
				if (i.target.IsDestroyed) { invokes.Remove(i); continue; }
				if (i.rate < 0) invokes.Remove(i);
				else i.at += Math.Max(i.rate, Time.Step);
				MethodInfo m = FindMethod(i.target.GetType(), i.method, 0);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called."); invokes.Remove(i); continue; }
				Call(i.target, m, null);
			}
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj, float t)
		{
			if (Object.IsNull(obj)) return;
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void ProcessDestroys()
		{
			foreach (var d in destroyQueue.ToArray())
				if (d.Value <= Time.time + Eps) { destroyQueue.Remove(d); DestroyNow(d.Key); }
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.IsDestroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				Transform[] all = Hierarchy(go.transform).ToArray();
				MonoBehaviour[] mbs = all.SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToArray();
				foreach (MonoBehaviour mb in mbs) Disable(mb);
				foreach (MonoBehaviour mb in mbs) if (mb.awoken && !mb.destroyCalled) { mb.destroyCalled = true; Message(mb, "OnDestroy"); }
				go.transform.m_Parent?.m_Children.Remove(go.transform);
				go.m_Scene?.roots.Remove(go);
				foreach (Transform t in all) MarkDestroyed(t.gameObject);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					if (mb.awoken && !mb.destroyCalled) { mb.destroyCalled = true; Message(mb, "OnDestroy"); }
				}
				MarkDestroyed(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) MarkDestroyed(c);
		}

		static void MarkDestroyed(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
			}
		}

		// ---- Instantiate: a deep copy, references inside the copied hierarchy remapped to the copies ----

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<object, object>(RefComparer.Instance);
			if (src == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				// For an Object that is not a GameObject or component, every instance field is
				// copied, including private and non-serialized ones, because `all` is true.
				// Unity's Instantiate of such an asset carries over only what its serializer
				// keeps, so the clone's non-serialized fields start from their initial values
				// there.
				CopyFields(original, copy, original.GetType(), map, true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root;
			SceneData saved = targetScene;
			bool savedTemplate = makingTemplate;
			building++;
			try
			{
				makingTemplate = false;
				targetScene = parent != null && parent.gameObject.m_Scene != null ? parent.gameObject.m_Scene : saved ?? ActiveSceneOrNew();
				var pairs = new List<KeyValuePair<Component, Component>>();
				root = CloneTree(src, map, pairs);
				foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, IsStubs(p.Key.GetType()));
				root.name = src.name + "(Clone)";
				Transform rt = root.transform, st = src.transform;
				bool world = parent == null || worldStays || pos.HasValue;
				if (world) { rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation; rt.m_LocalScale = st.lossyScale; }
				if (parent != null) rt.SetParent(parent, world);
				if (pos.HasValue) rt.position = pos.Value;
				if (rot.HasValue) rt.rotation = rot.Value;
			}
			finally { building--; targetScene = saved; makingTemplate = savedTemplate; }
			if (root.activeInHierarchy) ActiveChanged(root, true);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name) { m_Active = src.m_Active, tag = src.tag, layer = src.layer };
			map[src] = go;
			// Every object's transform here is a RectTransform, so anchors, pivot and size are
			// copied for all of them. In Unity only UI objects carry a RectTransform; a plain
			// object has a Transform without these values.
			RectTransform s = src.m_Transform, d = go.m_Transform;
			map[s] = d;
			d.m_LocalPosition = s.m_LocalPosition; d.m_LocalRotation = s.m_LocalRotation; d.m_LocalScale = s.m_LocalScale;
			d.m_AnchorMin = s.m_AnchorMin; d.m_AnchorMax = s.m_AnchorMax; d.m_Pivot = s.m_Pivot; d.m_SizeDelta = s.m_SizeDelta;
			foreach (Component c in src.components.ToArray())
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				go.components.Add(copy);
				Track(go, copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in src.m_Transform.m_Children.ToArray())
			{
				GameObject cc = CloneTree(child.gameObject, map, pairs);
				cc.m_Scene?.roots.Remove(cc);
				cc.m_Transform.m_Parent = d;
				d.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static bool IsStubs(Type t) => t.Assembly == stubs;
		static bool IsCoreBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform);

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static bool HasAttr(MemberInfo m, string name) => m.GetCustomAttributes(true).Any(a => a.GetType().Name == name);

		// A field Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].
		static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || HasAttr(f, "SerializeField"))
			&& !typeof(Delegate).IsAssignableFrom(f.FieldType);

		// Engine types copy all their state; the game's types their serialized fields, as Unity does.
		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, bool all)
		{
			foreach (FieldInfo f in Fields(type))
			{
				if (f.IsStatic || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
				if (!all && !IsSerialized(f)) continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null reference stays null in the copy. Unity's serializer never leaves a field of
			// a [Serializable] class null and gives the clone a new instance of it instead.
			if (v == null || v is Delegate) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Type) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			// Dictionaries are deep-copied entry by entry. Unity's serializer does not keep
			// dictionaries, so in Unity a clone's dictionary field holds whatever its own
			// initializer makes.
			if (v is IDictionary dict)
			{
				var nd = (IDictionary)Activator.CreateInstance(t, true);
				map[v] = nd;
				foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
				return nd;
			}
			if (v is IList list && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t, true);
				map[v] = nl;
				foreach (object e in list) if (!(e is Delegate)) nl.Add(CopyValue(e, map));
				return nl;
			}
			// An object of the game's class without [Serializable] is handed over as the same
			// reference, so the original and the copy share it. Unity does not serialize such a
			// field, so there the clone keeps the value its own constructor or initializer gives.
			if (!IsStubs(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
			object n;
			try { n = Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { n = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); }
			map[v] = n;
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsStubs(t) ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerialized(f))
						f.SetValue(n, CopyValue(f.GetValue(v), map));
			return n;
		}

		sealed class RefComparer : IEqualityComparer<object>
		{
			public static readonly RefComparer Instance = new RefComparer();
			public new bool Equals(object a, object b) => ReferenceEquals(a, b);
			public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
		}

		// ---- prefab templates (Resources) ----

		internal static GameObject BuildTemplate(string name, string[] manifest)
		{
			bool saved = makingTemplate;
			makingTemplate = true;
			building++;
			try
			{
				var go = new GameObject(name);
				Build(go, manifest);
				return go;
			}
			finally { building--; makingTemplate = saved; }
		}

		// A prefab manifest under root, or a scene's entry (root null: the scene being built), one line each:
		//   <Type>                       a component on the root (in a scene: a root object of its own, named after it)
		//   (inactive)                   a prefab whose root is saved inactive
		//   <a/b>[#tag]: <Type> ...      a child object at that path, with those components (in a scene, the first name
		//                                is a root object); active unless `(inactive)` is among the names; tagged so
		//   [a/b/]<Type>.<field> = <v>   that serialized field of the component (on the child at a/b) holds: for an
		//                                object or component, the child at that path, else the prefab Resources/<v>; for
		//                                a plain type (text, number, enum, bool), that value; for an array or list, the
		//                                items separated by spaces (child paths, prefabs or assets); nothing or `null`:
		//                                the field stays empty. One line for a type sets every component of it; the
		//                                same line repeated sets its next component each time.
		// Then the data stand-in fills the fields still null; a field named as one of the manifest's child objects
		// holds that object (or its component).
		static void Build(GameObject root, string[] manifest)
		{
			var fieldLines = new List<string>();
			foreach (string raw in manifest)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line.Contains(" = ") || line.EndsWith(" =")) { fieldLines.Add(line); continue; }
				int colon = line.IndexOf(':');
				if (colon < 0)
				{
					if (line == "(inactive)" && root != null) { root.m_Active = false; continue; }
					Type t = Resources.FindType(line);
					if (t != null) (root ?? new GameObject(t.Name)).AddComponent(t);
					continue;
				}
				string[] pathAndTag = line.Substring(0, colon).Trim().Split('#');
				GameObject holder = ChildAt(root, pathAndTag[0].Split('/'));
				if (pathAndTag.Length > 1) holder.tag = pathAndTag[1];
				foreach (string name in line.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (name == "(inactive)") { holder.m_Active = false; continue; }
					Type t = Resources.FindType(name);
					if (t != null) holder.AddComponent(t);
				}
			}
			GameObject[] roots = root != null ? new[] { root } : targetScene.roots.ToArray();
			var done = new List<KeyValuePair<Component, string>>();
			// A line for a component that the data stand-in makes takes effect once it is made (second pass).
			for (int pass = 0; pass < 2; pass++)
			{
				Component[] all = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToArray();
				var later = new List<string>();
				foreach (string line in fieldLines)
				{
					string[] sides = (line + " ").Split(new[] { " = ", " =" }, 2, StringSplitOptions.None);
					string left = sides[0].Trim(), value = sides[1].Trim();
					int dot = left.LastIndexOf('.'), slash = left.LastIndexOf('/', Math.Max(dot, 0));
					Type t = dot < 0 ? null : Resources.FindType(left.Substring(slash + 1, dot - slash - 1));
					Component[] among = (slash < 0 ? all : ChildAt(root, left.Substring(0, slash).Split('/')).GetComponents<Component>())
						.Where(c => t != null && t.IsInstanceOfType(c)).ToArray();
					// One line for a type: every component of it; the same line repeated: its next component each time.
					Component[] owners = fieldLines.Count(l => l.Split(new[] { " =" }, 2, StringSplitOptions.None)[0].Trim() == left) > 1
						? among.Where(c => !done.Any(d => d.Key == c && d.Value == left)).Take(1).ToArray() : among;
					if (owners.Length == 0 && t != null && pass == 0) { later.Add(line); continue; }
					FieldInfo f = owners.Length == 0 ? null : Fields(owners[0].GetType()).FirstOrDefault(x => x.Name == left.Substring(dot + 1));
					// A writable property of a plain type (enabled) holds that value too.
					PropertyInfo p = f == null && owners.Length > 0 ? owners[0].GetType().GetProperty(left.Substring(dot + 1)) : null;
					if (p != null && p.CanWrite && !typeof(Object).IsAssignableFrom(p.PropertyType))
					{
						foreach (Component owner in owners) p.SetValue(owner, ManifestValue(root, value, p.PropertyType));
						continue;
					}
					if (f == null) { Debug.LogWarning("Manifest line names no field: " + line); continue; }
					foreach (Component owner in owners)
					{
						done.Add(new KeyValuePair<Component, string>(owner, left));
						if (value.Length == 0 || value == "null") { keptEmpty.Add(new KeyValuePair<object, string>(owner, f.Name)); f.SetValue(owner, null); continue; }
						Type element = f.FieldType.IsArray ? f.FieldType.GetElementType()
							: f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : null;
						if (element == null) { f.SetValue(owner, ManifestValue(root, value, f.FieldType)); continue; }
						string[] items = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						System.Collections.IList list = f.FieldType.IsArray ? Array.CreateInstance(element, items.Length) : (System.Collections.IList)Activator.CreateInstance(f.FieldType);
						for (int i = 0; i < items.Length; i++)
						{
							object item = ManifestValue(root, items[i], element);
							if (f.FieldType.IsArray) list[i] = item; else list.Add(item);
						}
						f.SetValue(owner, list);
					}
				}
				if (pass == 0 || fieldLines.Count > 0) FillFields(roots);
				fieldLines = later;
			}
		}

		// A field line's value of that type: a plain value parsed; an object or component: the child at that path, else
		// the prefab Resources/<path> (a manifest or a blank one), its component of that type; an asset: a placeholder.
		static object ManifestValue(GameObject root, string value, Type type)
		{
			if (type == typeof(string)) return value;
			// An item of the game's serializable class: its values as JSON (no spaces), an object field's value the child at
			// that path; the data stand-in fills the rest.
			if (value.StartsWith("{")) return Newtonsoft.Json.JsonConvert.DeserializeObject(value, type, new ChildPath(root));
			if (type.IsEnum) return Enum.Parse(type, value, true);
			if (type.IsPrimitive) return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			if (type.IsValueType) return Activator.CreateInstance(type);
			if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Resources.Load(value, type);
			GameObject go = ChildAt(root, value.Split('/'), false) ?? Resources.Load<GameObject>(value);
			return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
		}

		// A JSON item's object or component field: the manifest value of its text (ManifestValue).
		sealed class ChildPath : Newtonsoft.Json.JsonConverter
		{
			readonly GameObject root;
			public ChildPath(GameObject root) { this.root = root; }
			public override bool CanConvert(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type t, object existing, Newtonsoft.Json.JsonSerializer s) => ManifestValue(root, (string)reader.Value, t);
			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer s) => throw new NotSupportedException();
		}

		// The object at that path of names under root (in a scene: the first name is a root object), made where missing.
		static GameObject ChildAt(GameObject root, string[] path, bool make = true)
		{
			Transform t = root?.transform;
			foreach (string name in path)
			{
				Transform next = t == null
					? targetScene.roots.FirstOrDefault(g => g.name == name)?.transform
					: t.m_Children.FirstOrDefault(c => c.name == name);
				if (next == null)
				{
					if (!make) return null;
					var go = new GameObject(name);
					declared.Add(go);
					if (t != null)
					{
						go.m_Scene?.roots.Remove(go);
						go.m_Transform.m_Parent = t;
						t.m_Children.Add(go.m_Transform);
					}
					next = go.transform;
				}
				t = next;
			}
			return t.gameObject;
		}

		// ---- the scene and prefab data stand-in ----

		// Fills the null serialized fields of the game's components under these roots (one scene or one prefab).
		static void FillFields(GameObject[] roots)
		{
			var context = new List<Component>();
			foreach (GameObject r in roots)
				foreach (Transform t in Hierarchy(r.transform)) context.AddRange(t.gameObject.components);
			var queue = new Queue<Component>(context.Where(c => !IsStubs(c.GetType())));
			var filled = new HashSet<Component>();
			while (queue.Count > 0)
			{
				Component c = queue.Dequeue();
				if (filled.Add(c)) FillObject(c, c.GetType(), c, context, queue, new HashSet<Type>());
			}
		}

		static void FillObject(object target, Type type, Component owner, List<Component> context, Queue<Component> queue, HashSet<Type> path)
		{
			foreach (FieldInfo f in Fields(type))
			{
				// Items of a list of the game's serializable class (a manifest line's) are filled as a new instance is.
				if (IsSerialized(f) && f.GetValue(target) is System.Collections.IList given && f.FieldType.IsGenericType && !path.Contains(f.FieldType))
					foreach (object item in given)
						if (item != null && !IsStubs(item.GetType()) && item.GetType().IsDefined(typeof(SerializableAttribute), false) && !(item is Object))
						{
							path.Add(f.FieldType);
							FillObject(item, item.GetType(), owner, context, queue, path);
							path.Remove(f.FieldType);
						}
				if (!IsSerialized(f) || HasAttr(f, "HideInInspector") || f.FieldType.IsValueType || f.GetValue(target) != null
					|| keptEmpty.Contains(new KeyValuePair<object, string>(target, f.Name))) continue;
				object v = FillValue(f.FieldType, f.Name, owner, context, queue, path);
				if (v != null) f.SetValue(target, v);
			}
		}

		static object FillValue(Type ft, string name, Component owner, List<Component> context, Queue<Component> queue, HashSet<Type> path)
		{
			// Strings, lists, arrays and [Serializable] classes come out empty or new, as Unity's
			// serializer also gives them. The object, component and asset references that Unity
			// would leave null (None) when unassigned are filled below instead, with a named
			// child, a found component, a new child object or a placeholder.
			if (ft == typeof(string)) return "";
			// The objects that the manifest made under the field's owner with the field's name, the nearest first.
			GameObject[] namedAll = Hierarchy(owner.transform).Skip(1).Select(c => c.gameObject).Where(g => g.name == name && declared.Contains(g))
				.OrderBy(g => Depth(g.transform, owner.transform)).ToArray();
			if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
			{
				// The children of the object named after the field, when there is one, else empty.
				Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
				GameObject holder = namedAll.FirstOrDefault();
				var items = holder == null || !(et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et)) ? new List<object>()
					: holder.m_Transform.m_Children.Select(c => et == typeof(GameObject) ? c.gameObject : (object)c.GetComponent(et)).ToList();
				System.Collections.IList list = ft.IsArray ? Array.CreateInstance(et, items.Count) : (System.Collections.IList)Activator.CreateInstance(ft);
				for (int i = 0; i < items.Count; i++)
					if (ft.IsArray) list[i] = items[i]; else list.Add(items[i]);
				return list;
			}
			if (ft.IsAbstract || ft.IsInterface || ft == typeof(Object) || (ft.Namespace ?? "").StartsWith("System")) return null;
			GameObject named = namedAll.FirstOrDefault(g => ft == typeof(GameObject) || g.GetComponent(ft) != null) ?? namedAll.FirstOrDefault();
			if (ft == typeof(GameObject)) return named ?? NewChild(owner, name, context).gameObject;
			if (typeof(Component).IsAssignableFrom(ft))
			{
				if (IsCoreBase(ft) && !typeof(Transform).IsAssignableFrom(ft)) return null;
				if (IsStubs(ft))
				{
					// On the named child, else one on the owner's own object, else on a new child.
					if (named != null && typeof(Transform).IsAssignableFrom(ft)) return named.transform;
					Component given = named != null ? named.GetComponent(ft) ?? named.AddComponent(ft)
						: typeof(Transform).IsAssignableFrom(ft) ? null : owner.gameObject.GetComponent(ft);
					if (given != null) { context.Add(given); return given; }
					GameObject child = NewChild(owner, name, context);
					if (typeof(Transform).IsAssignableFrom(ft)) return child.transform;
					Component ec = child.AddComponent(ft);
					context.Add(ec);
					return ec;
				}
				// One on the named child, else one named after the field, else the first of the scene or prefab.
				Component found = named?.GetComponent(ft) ?? context.FirstOrDefault(c => c != owner && !c.destroyed && ft.IsInstanceOfType(c) && c.name == name)
					?? context.FirstOrDefault(c => c != owner && !c.destroyed && ft.IsInstanceOfType(c));
				if (found != null) return found;
				// Else a new one, on the named object when there is one, inactive until the code activates it.
				GameObject holder = named ?? NewChild(owner, name, context);
				// A component made here has no counterpart in Unity, where the field would stay
				// null. Its holder is set inactive, and Awake only runs on active objects, so the
				// new component gets no Awake or OnEnable until something activates the holder.
				holder.m_Active = false;
				Component gc = holder.AddComponent(ft);
				context.Add(gc);
				queue.Enqueue(gc);
				return gc;
			}
			// An asset reference that Unity would leave empty gets the object that
			// Resources.Placeholder returns for the field's type and name.
			if (typeof(Object).IsAssignableFrom(ft)) return Resources.Placeholder(ft, name);
			if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft) && !path.Contains(ft))
			{
				object inst;
				try { inst = Activator.CreateInstance(ft, true); }
				catch (MissingMethodException) { return null; }
				if (IsStubs(ft)) return inst;
				path.Add(ft);
				FillObject(inst, ft, owner, context, queue, path);
				path.Remove(ft);
				return inst;
			}
			return null;
		}

		static int Depth(Transform t, Transform root)
		{
			int d = 0;
			for (; t != null && t != root; t = t.m_Parent) d++;
			return d;
		}

		static GameObject NewChild(Component owner, string name, List<Component> context)
		{
			var go = new GameObject(name);
			go.m_Scene?.roots.Remove(go);
			go.m_Scene = owner.gameObject.m_Scene;
			go.m_Transform.m_Parent = owner.transform;
			owner.transform.m_Children.Add(go.m_Transform);
			context.Add(go.m_Transform);
			return go;
		}
	}
}
