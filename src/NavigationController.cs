using System.Collections;
using UnityEngine;

// Shows one view at a time: the pushed view replaces the one on top.
public class NavigationController : MonoBehaviour
{
	private ViewController topView;
	private bool isInTransition;

	public bool IsInTransition { get { return isInTransition; } }

	public void PushViewController(ViewController view, bool animated)
	{
		if (topView != null)
		{
			topView.gameObject.SetActive(false);
		}
		topView = view;
		view.NavigationController = this;
		view.gameObject.SetActive(true);
		if (animated)
		{
			StartCoroutine(Transition());
		}
	}

	// An animated push lasts until the next frame.
	private IEnumerator Transition()
	{
		isInTransition = true;
		yield return null;
		isInTransition = false;
	}
}
