// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUILayoutOption, GUIStyle,
// GUIStyleState, GUISkin, FontStyle, TextAnchor, ScaleMode: UnityEngine): nothing is drawn; the labels, texts and
// button captions of the last OnGUI pass are kept for the host's `screen`, and a button returns true once when the
// host presses it by its caption (EngineHost.Press); text areas return the text given, scroll views keep their
// position, windows their rect and run their function.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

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

		// The host's part: the texts of the last OnGUI pass, and the caption of the button to press in the next one.
		internal static List<string> drawn = new List<string> ();
		static List<string> pass = new List<string> ();
		internal static string pressCaption;

		internal static void RunPass (Action onGUI)
		{
			pass = new List<string> ();
			onGUI ();
			drawn = pass;
		}

		internal static void Draw (string text)
		{
			if (!string.IsNullOrEmpty (text))
				pass.Add (text.Replace ("\n", " ").Trim ());
		}

		// A button drawn now: true when its caption, without rich-text tags, holds the caption the host pressed.
		internal static bool Pressed (string text)
		{
			Draw ("[" + text + "]");
			if (pressCaption == null || text == null || !Regex.Replace (text, "<[^>]*>", "").Contains (pressCaption))
				return false;
			pressCaption = null;
			return true;
		}

		static GUISkin currentSkin = new GUISkin ();

		public static Color color { get; set; } = Color.white;

		public static int depth { get; set; }

		public static GUISkin skin {
			get { return currentSkin; }
			set { currentSkin = value ?? new GUISkin (); }
		}

		public static void Label (Rect position, string text)
		{
			Draw (text);
		}

		public static bool Button (Rect position, string text)
		{
			return Pressed (text);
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
			Draw (text);
			func (id);
			return clientRect;
		}
	}

	public static class GUILayout
	{
		public static void Label (string text, params GUILayoutOption[] options)
		{
			GUI.Draw (text);
		}

		public static bool Button (string text, params GUILayoutOption[] options)
		{
			return GUI.Pressed (text);
		}

		public static string TextArea (string text, params GUILayoutOption[] options)
		{
			GUI.Draw (text);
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
