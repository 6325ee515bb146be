using UnityEngine;

namespace Core
{
	public static class MathUtil
	{
		public static int Clamp(int value, int min, int max)
		{
			if (value < min) { return min; }
			if (value > max) { return max; }
			return value;
		}

		/// <summary>
		/// Roll of a percent chance that grows with each failure: the chance is multiplied by
		/// failCount + 1. failCount goes back to 0 on success and up by one on failure.
		/// </summary>
		public static bool DependentRandom(float chance, ref int failCount)
		{
			float current = chance * (failCount + 1);
			bool success = Random.Range(0f, 100f) < current;
			failCount = success ? 0 : failCount + 1;
			return success;
		}

		public static Vector3 NewVector3(this Vector3 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}

		public static Quaternion NewQuaternion(Quaternion q)
		{
			return new Quaternion(q.x, q.y, q.z, q.w);
		}

		/// <summary>
		/// "RRGGBB" or "RRGGBBAA", with or without '#'.
		/// </summary>
		public static Color hexToColor(string hex)
		{
			hex = hex.Replace("#", "").Replace("0x", "");
			byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
			byte a = 255;
			if (hex.Length >= 8)
			{
				a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
			}
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}
}
