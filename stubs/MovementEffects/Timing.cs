// Replacement for MovementEffects' Timing (More Effective Coroutines): runs IEnumerator<float> coroutines on the
// engine's frames, from a hidden object's Update. A yielded float.NegativeInfinity (or any time already past)
// resumes on the next frame; another value resumes once Time.time reaches it (WaitForSeconds gives that time).
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
	public class Timing : MonoBehaviour
	{
		private static Timing instance;
		private readonly List<Waiting> running = new List<Waiting>();

		private struct Waiting
		{
			internal IEnumerator<float> Coroutine;
			internal float Until;
			internal int Frame;
		}

		private static Timing Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("Movement Effects (Timing)");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<Timing>();
				}
				return instance;
			}
		}

		/// <summary>Starts the coroutine now: it runs to its first yield at once, as a Unity coroutine does.</summary>
		public static IEnumerator<float> RunCoroutine(IEnumerator<float> coroutine)
		{
			if (coroutine != null) Instance.Step(coroutine);
			return coroutine;
		}

		public static float WaitForSeconds(float waitTime)
		{
			if (float.IsNaN(waitTime)) waitTime = 0f;
			return Time.time + waitTime;
		}

		public static void KillCoroutines()
		{
			if (instance != null) instance.running.Clear();
		}

		private void Step(IEnumerator<float> coroutine)
		{
			bool more;
			try
			{
				more = coroutine.MoveNext();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (more) running.Add(new Waiting { Coroutine = coroutine, Until = coroutine.Current, Frame = Time.frameCount });
		}

		private void Update()
		{
			var due = running.FindAll(r => r.Frame < Time.frameCount && (float.IsNegativeInfinity(r.Until) || r.Until <= Time.time));
			running.RemoveAll(r => r.Frame < Time.frameCount && (float.IsNegativeInfinity(r.Until) || r.Until <= Time.time));
			foreach (var r in due) Step(r.Coroutine);
		}
	}
}
