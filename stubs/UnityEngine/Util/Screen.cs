// Stand-in for the Unity engine's Screen and SleepTimeout (UnityEngine): a 1280x720 window whose size
// SetResolution changes; sleepTimeout is held.
namespace UnityEngine
{
	public static class Screen
	{
		static int screenWidth = 1280;
		static int screenHeight = 720;
		static int timeout = SleepTimeout.SystemSetting;

		public static int width {
			get { return screenWidth; }
		}

		public static int height {
			get { return screenHeight; }
		}

		public static int sleepTimeout {
			get { return timeout; }
			set { timeout = value; }
		}

		public static void SetResolution (int width, int height, bool fullscreen)
		{
			screenWidth = width;
			screenHeight = height;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
