// Stand-in for the Unity engine's Random (UnityEngine): Range(int, int) excludes max, Range(float, float)
// includes max, value is in [0, 1].
namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random ();

		public static float value {
			get { return (float)(generator.Next (0, 16777217) / 16777216.0); }
		}

		public static int Range (int min, int max)
		{
			if (min >= max)
				return min;
			return generator.Next (min, max);
		}

		public static float Range (float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
