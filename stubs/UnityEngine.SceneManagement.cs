// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are not loaded, only recorded.
using System;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string sceneName;

		public string name { get { return sceneName ?? string.Empty; } }
	}

	public static class SceneManager
	{
		static string activeScene = string.Empty;

		public static Scene GetActiveScene() { return new Scene { sceneName = activeScene }; }

		public static void LoadScene(string sceneName)
		{
			activeScene = sceneName;
			Debug.Log("Scene loaded: " + sceneName);
		}

		internal static void Reset() { activeScene = string.Empty; }
	}
}
