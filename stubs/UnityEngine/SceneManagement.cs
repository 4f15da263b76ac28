// Stand-in for the Unity engine's SceneManager (not Unity's code): scenes are not written, so
// loading one destroys every object not kept by DontDestroyOnLoad and raises sceneLoaded, where
// the host builds that scene.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode
	{
		Single
	}

	public static class SceneManager
	{
		private static Scene active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName)
		{
			EngineHost.objects.Where(go => go.transform.parent == null && !go.kept).ToList().ForEach(go => go.Kill());
			active = new Scene { name = sceneName };
			sceneLoaded?.Invoke(active, LoadSceneMode.Single);
		}

		public static Scene GetActiveScene() => active;
	}
}
