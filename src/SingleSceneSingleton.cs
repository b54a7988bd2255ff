using UnityEngine;

// One instance a scene: the one in the loaded scene, or null when the scene holds none.
public class SingleSceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}

	public static bool Exists { get { return Instance != null; } }
}
