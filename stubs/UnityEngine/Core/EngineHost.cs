// The engine stand-in's own API (not Unity's): how the host (host/) and the tests drive the stand-in. It starts a
// fresh world, loads scenes from the host's table and runs frames. Never called from src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Scene name -> that scene's manifest lines (Engine.Build: one root GameObject per component type, named after
		// the type; named child objects; prefab fields). An unknown name (null answer) loads an empty scene with a warning.
		public static Func<string, string[]> SceneTable;

		// A fresh world: every object destroyed, scenes and DontDestroyOnLoad cleared, time and frame count 0,
		// Debug's error count 0, PlayerPrefs reloaded; then firstScene is loaded (Single) and one frame runs.
		public static void Start(string firstScene)
		{
			Engine.Reset();
			Debug.errorCount = 0;
			PlayerPrefs.Reset();
			SceneManagement.SceneManager.LoadScene(firstScene);
			RunFrame();
		}

		public static void RunFrame() => Engine.RunFrame();

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Engine.RunFrame();
		}

		// Frames for that much time at the fixed step (1/30 s of unscaled time each).
		public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Time.Step - 1e-3));

		// Runs frames until the condition holds (checked before each frame); false when maxSeconds pass first.
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!condition())
			{
				if (Time.unscaledTime >= end - 1e-4f) return false;
				Engine.RunFrame();
			}
			return true;
		}

		// The app goes to the background for that long and comes back: OnApplicationPause(true), the real time passes
		// (no frames), OnApplicationPause(false), then one frame.
		public static void Pause(float seconds)
		{
			Engine.SendMessageToAll("OnApplicationPause", true);
			Time.unscaledTime += seconds;
			Engine.SendMessageToAll("OnApplicationPause", false);
			RunFrame();
		}

		// Presses the IMGUI button whose caption holds that text in the next OnGUI pass (one frame); false when none did.
		public static bool Press(string caption)
		{
			GUI.pressCaption = caption;
			RunFrame();
			bool pressed = GUI.pressCaption == null;
			GUI.pressCaption = null;
			return pressed;
		}

		// The labels, texts and button captions ("[caption]") that the last OnGUI pass drew.
		public static IEnumerable<string> GuiTexts() => GUI.drawn;

		// A tap on the screen where that object is: in the next frame the left button goes down and a ray hits its
		// collider (the first of it or its children); then that frame runs.
		public static void Tap(GameObject target)
		{
			Physics.tapped = target.GetComponentInChildren<Collider>();
			Input.tapFrame = Time.frameCount + 1;
			RunFrame();
		}

		// Debug errors and exceptions since Start.
		public static int ErrorCount => Debug.errorCount;

		// Every live object (active or not) of every loaded scene and of DontDestroyOnLoad.
		public static IEnumerable<GameObject> AllObjects() => Engine.LiveObjects();

	}
}
