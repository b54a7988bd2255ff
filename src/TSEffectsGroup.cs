using UnityEngine;

namespace TSGUI
{
	// A group of UI effects, its children, that run while the group is shown.
	public class TSEffectsGroup : MonoBehaviour
	{
		public void Play()
		{
			gameObject.SetActive(true);
		}
	}
}
