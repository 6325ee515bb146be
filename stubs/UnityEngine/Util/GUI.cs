// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUILayoutOption, GUIStyle,
// GUIStyleState, GUISkin, FontStyle, TextAnchor, ScaleMode: UnityEngine): nothing is drawn; buttons are never
// pressed, text areas return the text given, scroll views keep their position and windows their rect.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;

		internal GUIStyleState Copy ()
		{
			return (GUIStyleState)MemberwiseClone ();
		}
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState ();
		public GUIStyleState onNormal = new GUIStyleState ();
		public FontStyle fontStyle;

		public GUIStyle ()
		{
		}

		public GUIStyle (GUIStyle other)
		{
			if (other == null)
				return;
			normal = other.normal.Copy ();
			onNormal = other.onNormal.Copy ();
			fontStyle = other.fontStyle;
		}
	}

	public class GUISkin
	{
		public GUIStyle window = new GUIStyle ();
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption (string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction (int id);

		static GUISkin currentSkin = new GUISkin ();

		public static Color color { get; set; } = Color.white;

		public static int depth { get; set; }

		public static GUISkin skin {
			get { return currentSkin; }
			set { currentSkin = value ?? new GUISkin (); }
		}

		public static void Label (Rect position, string text)
		{
		}

		public static bool Button (Rect position, string text)
		{
			return false;
		}

		public static void DrawTexture (Rect position, Texture image)
		{
		}

		public static void DrawTexture (Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
		}

		public static Vector2 BeginScrollView (Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView ()
		{
		}

		public static Rect Window (int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			return clientRect;
		}
	}

	public static class GUILayout
	{
		public static void Label (string text, params GUILayoutOption[] options)
		{
		}

		public static bool Button (string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static string TextArea (string text, params GUILayoutOption[] options)
		{
			return text;
		}

		public static void Space (float pixels)
		{
		}

		public static GUILayoutOption Width (float width)
		{
			return new GUILayoutOption ("Width", width);
		}

		public static GUILayoutOption Height (float height)
		{
			return new GUILayoutOption ("Height", height);
		}

		public static void BeginVertical (params GUILayoutOption[] options)
		{
		}

		public static void EndVertical ()
		{
		}

		public static void BeginHorizontal (params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal ()
		{
		}

		public static void BeginArea (Rect screenRect)
		{
		}

		public static void EndArea ()
		{
		}
	}
}
