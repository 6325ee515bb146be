// Stand-in for the Unity engine's Time (UnityEngine): frame-based and deterministic. Each frame advances a fixed
// 1/30 s of real time; the game time (time, deltaTime, WaitForSeconds) advances that step times timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 1f / 30f;
		static float m_TimeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		public static float timeScale
		{
			get => m_TimeScale;
			set => m_TimeScale = value < 0 ? 0 : value;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
			frameCount = 0;
			m_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = Step;
			unscaledTime += Step;
			deltaTime = Step * m_TimeScale;
			time += deltaTime;
		}
	}
}
