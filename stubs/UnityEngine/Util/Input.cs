// Stand-in for the Unity engine's Input and KeyCode (UnityEngine): there is no keyboard, mouse or touch
// screen here, so no key is ever down and the pointer stays at the screen's corner; the host's tap on an object
// (EngineHost.Tap) is the left button going down for one frame, its ray hitting that object (Physics).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public static class Input
	{
		public static Vector3 mousePosition {
			get { return Vector3.zero; }
		}

		public static bool anyKeyDown {
			get { return false; }
		}

		public static bool GetKeyDown (KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButton (int button)
		{
			return false;
		}

		internal static int tapFrame = -1;

		public static bool GetMouseButtonDown (int button)
		{
			return button == 0 && Time.frameCount == tapFrame;
		}

		public static void ResetInputAxes ()
		{
		}
	}
}
