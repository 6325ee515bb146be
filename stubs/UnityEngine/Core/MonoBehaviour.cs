// Stand-in for the Unity engine's MonoBehaviour and its coroutine and yield types (UnityEngine): StartCoroutine,
// StopCoroutine(s), Invoke/InvokeRepeating/CancelInvoke, Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame,
// WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, AsyncOperation, ResourceRequest. The engine's
// frame loop (Engine) sends the messages and steps the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled, destroyCalled;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Engine.CallCoroutineMethod(this, methodName, value);
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.routine == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Engine.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);

	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;           // what the last step yielded
		internal float resumeAt;           // for WaitForSeconds (scaled) and WaitForSecondsRealtime
		internal int yieldFrame;           // frame of the last step
		internal bool done;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float waitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (waitUntil < 0) waitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < waitUntil) return true;
				waitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Action onFinish;          // the work done when the operation completes (a scene load...)
		internal int readyFrame;           // the first frame on which it may complete
		bool m_Done;
		public bool isDone => m_Done;
		/// <summary>
		/// Progress here is fixed at 0.9 until the operation finishes and 1 after, while Unity
		/// reports the operation's actual progress.
		/// </summary>
		public float progress => m_Done ? 1f : 0.9f;
		public bool allowSceneActivation { get; set; } = true;
		internal void Finish()
		{
			if (m_Done) return;
			onFinish?.Invoke();
			m_Done = true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}
}
