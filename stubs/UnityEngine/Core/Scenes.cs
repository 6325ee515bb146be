// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): Scene, SceneManager and
// LoadSceneMode. A scene's root objects come from the host's scene table (EngineHost.SceneTable); loads are done
// at the start of the next frame (Engine.RunFrame), as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// One loaded (or unloaded) scene; Scene is a handle on it.
	internal sealed class SceneData
	{
		static int nextHandle;
		internal readonly int handle = ++nextHandle;
		internal string name;
		internal bool isLoaded;
		internal readonly List<GameObject> roots = new List<GameObject>();
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }

		public string name => data?.name;
		public bool isLoaded => data != null && data.isLoaded;
		public bool IsValid() => data != null;
		public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray();
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => new Scene(Engine.activeScene);
		public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.FirstOrDefault(s => s.name == name));

		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded) return false;
			Scene old = GetActiveScene();
			// Changing the active scene here raises no event, unlike Unity, which raises
			// SceneManager.activeSceneChanged.
			Engine.activeScene = scene.data;
			return true;
		}

		public static Scene CreateScene(string sceneName)
		{
			if (Engine.scenes.Any(s => s.name == sceneName)) throw new ArgumentException("A scene named '" + sceneName + "' is already loaded.");
			var data = new SceneData { name = sceneName, isLoaded = true };
			Engine.scenes.Add(data);
			return new Scene(data);
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneLoad(sceneName, mode);

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueSceneLoad(sceneName, mode);

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded) throw new ArgumentException("Scene to unload is invalid");
			var op = new AsyncOperation { onFinish = () => Engine.UnloadScene(scene.data) };
			Engine.QueueOperation(op);
			return op;
		}

		internal static void ClearEvents() => sceneLoaded = null;
		internal static void RaiseLoaded(SceneData s, LoadSceneMode mode) => sceneLoaded?.Invoke(new Scene(s), mode);
	}
}
