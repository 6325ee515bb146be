// Stand-in for the Unity engine's UnityEngine.Events: UnityAction delegates and UnityEvent with its generic
// forms. Listeners added from code are kept in order; Invoke calls the ones present when it starts.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction ();
	public delegate void UnityAction<T0> (T0 arg0);
	public delegate void UnityAction<T0, T1> (T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2> (T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3> (T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	/// <summary>
	/// No persistent (inspector-set) listeners exist here, so Invoke calls only those added with
	/// AddListener, whereas Unity's Invoke also calls the serialized ones.
	/// </summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		// Listeners added at run time; like Unity's, they are not serialized, so a copy starts without them.
		[NonSerialized]
		List<Delegate> calls;

		protected void AddCall (Delegate call)
		{
			if (call == null)
				return;
			if (calls == null)
				calls = new List<Delegate> ();
			calls.Add (call);
		}

		protected void RemoveCall (Delegate call)
		{
			if (calls != null)
				calls.Remove (call);
		}

		protected Delegate[] Calls ()
		{
			return calls == null ? new Delegate[0] : calls.ToArray ();
		}

		public void RemoveAllListeners ()
		{
			if (calls != null)
				calls.Clear ();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener (UnityAction call) { AddCall (call); }
		public void RemoveListener (UnityAction call) { RemoveCall (call); }

		public void Invoke ()
		{
			foreach (var call in Calls ())
				((UnityAction)call) ();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener (UnityAction<T0> call) { AddCall (call); }
		public void RemoveListener (UnityAction<T0> call) { RemoveCall (call); }

		public void Invoke (T0 arg0)
		{
			foreach (var call in Calls ())
				((UnityAction<T0>)call) (arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener (UnityAction<T0, T1> call) { AddCall (call); }
		public void RemoveListener (UnityAction<T0, T1> call) { RemoveCall (call); }

		public void Invoke (T0 arg0, T1 arg1)
		{
			foreach (var call in Calls ())
				((UnityAction<T0, T1>)call) (arg0, arg1);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener (UnityAction<T0, T1, T2> call) { AddCall (call); }
		public void RemoveListener (UnityAction<T0, T1, T2> call) { RemoveCall (call); }

		public void Invoke (T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (var call in Calls ())
				((UnityAction<T0, T1, T2>)call) (arg0, arg1, arg2);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener (UnityAction<T0, T1, T2, T3> call) { AddCall (call); }
		public void RemoveListener (UnityAction<T0, T1, T2, T3> call) { RemoveCall (call); }

		public void Invoke (T0 arg0, T1 arg1, T2 arg2, T3 arg3)
		{
			foreach (var call in Calls ())
				((UnityAction<T0, T1, T2, T3>)call) (arg0, arg1, arg2, arg3);
		}
	}
}
