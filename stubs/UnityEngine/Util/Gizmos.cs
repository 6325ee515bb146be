// Stand-in for the Unity engine's Gizmos and RenderSettings (UnityEngine): holders of what is set on them;
// nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere (Vector3 center, float radius)
		{
		}
	}

	public static class RenderSettings
	{
		public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;

		public static Color ambientLight { get; set; }

		public static Color ambientSkyColor { get; set; }
	}
}
