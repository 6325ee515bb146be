// Stand-in for the Unity engine's animation and particle types (UnityEngine): Animator keeps its parameters
// and the state last played (there are no animator controllers here, so states change only through Play),
// AnimatorStateInfo, StateMachineBehaviour, AnimationEvent and ParticleSystem as holders. Nothing moves.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool> ();
		readonly Dictionary<int, float> floats = new Dictionary<int, float> ();
		readonly HashSet<int> triggers = new HashSet<int> ();
		AnimatorStateInfo state;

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
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex)
		{
			return state;
		}

		// The controllers are not in the repo, so every state the game names is taken to be there.
		public bool HasState (int layerIndex, int stateID)
		{
			return true;
		}

		// There is no state machine to step: states change only through Play.
		public void Update (float deltaTime)
		{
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

		internal float normalizedTime {
			get { return m_NormalizedTime; }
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

	public sealed class AnimationEvent
	{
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
