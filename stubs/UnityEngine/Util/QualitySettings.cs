// Stand-in for the Unity engine's QualitySettings (UnityEngine): holds what is set on it.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int vSync = 1;

		public static int vSyncCount {
			get { return vSync; }
			set { vSync = value; }
		}
	}
}
