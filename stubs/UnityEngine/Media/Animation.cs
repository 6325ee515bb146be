// Stand-in for the Unity engine's animation and particle types (UnityEngine): Animator keeps its parameters
// and the state last played; with a RuntimeAnimatorController (a Resources data file, below) it also plays that
// controller's states each frame: the entry state, transitions on triggers and bools, a state's exit at its end,
// and its clip's animation events sent to the components of its object, as Unity does. Without one, states
// change only through Play. AnimatorStateInfo, StateMachineBehaviour, AnimationEvent and ParticleSystem as holders.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool> ();
		readonly Dictionary<int, float> floats = new Dictionary<int, float> ();
		readonly HashSet<int> triggers = new HashSet<int> ();
		AnimatorStateInfo state;
		string stateName;
		public RuntimeAnimatorController runtimeAnimatorController;

		public float speed { get; set; } = 1f;

		public bool isInitialized {
			get { return true; }
		}

		public void SetTrigger (string name) { SetTrigger (StringToHash (name)); }
		public void SetTrigger (int id) { triggers.Add (id); }

		public void SetBool (string name, bool value) { bools[StringToHash (name)] = value; }

		public void SetFloat (string name, float value) { floats[StringToHash (name)] = value; }

		public void Play (string stateName)
		{
			Play (stateName, -1, float.NegativeInfinity);
		}

		// A normalizedTime of -infinity keeps the time of the state already playing, as in Unity.
		public void Play (string stateName, int layer, float normalizedTime)
		{
			int hash = StringToHash (stateName);
			float time = normalizedTime;
			if (float.IsNegativeInfinity (time))
				time = hash == state.shortNameHash ? state.normalizedTime : 0f;
			state = new AnimatorStateInfo (hash, StringToHash ("Base Layer." + stateName), time);
			this.stateName = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex)
		{
			if (stateName == null && runtimeAnimatorController != null)
				Play (runtimeAnimatorController.entry, 0, 0f);
			return state;
		}

		// With a controller, the states it has; without one, every state the game names is taken to be there.
		public bool HasState (int layerIndex, int stateID)
		{
			return runtimeAnimatorController == null || runtimeAnimatorController.states.Keys.Any (n => StringToHash (n) == stateID);
		}

		// One frame of the controller (the engine calls it after Update): the first transition whose condition holds
		// (a trigger set, consumed; a bool as wanted), else the time moves on, firing the events passed, and a state
		// that is not a loop goes to its exit state at its end.
		public void Update (float deltaTime)
		{
			RuntimeAnimatorController c = runtimeAnimatorController;
			if (c == null || !isActiveAndEnabled)
				return;
			GetCurrentAnimatorStateInfo (0);
			foreach (RuntimeAnimatorController.Transition t in c.transitions) {
				if (t.from != "*" && t.from != stateName || t.to == stateName && t.trigger == null)
					continue;
				if (t.trigger != null ? triggers.Remove (StringToHash (t.trigger)) : t.@bool != null && GetBool (t.@bool) == t.value) {
					Play (t.to, 0, 0f);
					return;
				}
			}
			RuntimeAnimatorController.State s;
			if (!c.states.TryGetValue (stateName, out s) || s.length <= 0f)
				return;
			float from = state.normalizedTime, to = from + deltaTime * speed / s.length;
			state = new AnimatorStateInfo (state.shortNameHash, state.fullPathHash, to);
			string at = stateName;
			foreach (AnimationEvent e in s.events)
				if (e.time / s.length >= from && e.time / s.length < to && stateName == at)
					Fire (e);
			if (stateName == at && to >= 1f) {
				if (s.loop)
					state = new AnimatorStateInfo (state.shortNameHash, state.fullPathHash, to - 1f);
				else if (s.exit != null)
					Play (s.exit, 0, 0f);
			}
		}

		public bool GetBool (string name)
		{
			bool b;
			return bools.TryGetValue (StringToHash (name), out b) && b;
		}

		// An animation event: the named method of each behaviour of this object, with no argument or the event's own
		// (AnimationEvent, float, int or string); none that has it is an error, as in Unity.
		void Fire (AnimationEvent e)
		{
			bool received = false;
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour> ()) {
				MethodInfo m = mb.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault (x => x.Name == e.functionName && x.GetParameters ().Length <= 1);
				if (m == null)
					continue;
				received = true;
				ParameterInfo[] p = m.GetParameters ();
				object arg = p.Length == 0 ? null : p[0].ParameterType == typeof(AnimationEvent) ? e : p[0].ParameterType == typeof(float) ? e.floatParameter
					: p[0].ParameterType == typeof(int) ? e.intParameter : (object)e.stringParameter;
				try {
					m.Invoke (mb, p.Length == 0 ? null : new[] { arg });
				} catch (TargetInvocationException ex) {
					Debug.LogException (ex.InnerException ?? ex);
				}
			}
			if (!received)
				Debug.LogError ("AnimationEvent '" + e.functionName + "' on animation '" + stateName + "' has no receiver!");
		}

		// Unity hashes names with CRC-32.
		public static int StringToHash (string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes (name ?? "")) {
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}
	}

	public struct AnimatorStateInfo
	{
		readonly int m_Name;
		readonly int m_FullPath;
		readonly float m_NormalizedTime;

		internal AnimatorStateInfo (int name, int fullPath, float normalizedTime)
		{
			m_Name = name;
			m_FullPath = fullPath;
			m_NormalizedTime = normalizedTime;
		}

		public int shortNameHash {
			get { return m_Name; }
		}

		public float normalizedTime {
			get { return m_NormalizedTime; }
		}

		public int fullPathHash {
			get { return m_FullPath; }
		}

		// Matches the state's own name or its "Layer.State" path; no state played matches nothing.
		public bool IsName (string name)
		{
			if (m_Name == 0 && m_FullPath == 0)
				return false;
			int hash = Animator.StringToHash (name);
			return hash == m_Name || hash == m_FullPath;
		}
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	// An animator controller: its entry state, its states (a clip's length in seconds, whether it loops, the state it
	// exits to at its end, its animation events) and transitions (from a state or "*", Any State, on a trigger or a
	// bool's value). Resources loads it from a data file (JSON) at its path.
	public class RuntimeAnimatorController : Object
	{
		public string entry = "Idle";
		public Dictionary<string, State> states = new Dictionary<string, State> ();
		public List<Transition> transitions = new List<Transition> ();

		public class State
		{
			public float length;
			public bool loop;
			public string exit;
			public List<AnimationEvent> events = new List<AnimationEvent> ();
		}

		public class Transition
		{
			public string from = "*";
			public string to;
			public string trigger;
			public string @bool;
			public bool value = true;
		}

		internal static RuntimeAnimatorController FromText (string json)
		{
			return JsonConvert.DeserializeObject<RuntimeAnimatorController> (json);
		}
	}

	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public string stringParameter { get; set; } = "";
	}

	public sealed class ParticleSystem : Component
	{
		public float startDelay { get; set; }
		public bool loop { get; set; } = true;
		public bool isPlaying { get; private set; }

		public void Play ()
		{
			isPlaying = true;
		}

		public void Stop (bool withChildren)
		{
			isPlaying = false;
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem> ())
					p.isPlaying = false;
		}

		// There are no particles to clear.
		public void Clear (bool withChildren)
		{
		}
	}
}
