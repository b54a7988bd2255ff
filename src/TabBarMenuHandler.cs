/*
 * Highlights the selected tab and raises onTabBarSelectionChanged. Effect groups play when the
 * object is enabled or disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TSGUI;
using UnityEngine;

// This handles the different tab buttons. If one of the tabs are selected, it highlights it by showing an image behind it.
public class TabBarMenuHandler : MonoBehaviour
{
	[Serializable]
	public class TabBarObject
	{
		public GameObject selectedImage;
	}
	
	[SerializeField]
	private bool alwaysRaiseEvent;
	[SerializeField]
	private bool disableSelected = true;
	[SerializeField]
	private List<TabBarObject> selectionList = new List<TabBarObject>();
	[Header("Effects")]
	[SerializeField]
	private List<TSEffectsGroup> effectsOnEnable = new List<TSEffectsGroup>();
	[SerializeField]
	private List<TSEffectsGroup> effectsOnDisable = new List<TSEffectsGroup>();
	
	/// <summary>
	/// Starting at -1 means the first Select call with any real index always proceeds.
	/// </summary>
	private int currentSelectedIndex = -1;

	public delegate void OnTabBarSelectionEvent(int index);
	public event OnTabBarSelectionEvent onTabBarSelectionChanged;


	private void OnEnable()
	{
		StartCoroutine(ShowEnableEffectsAfterFrameDelay());
	}

	private void OnDisable()
	{
		ShowDisableEffects();
	}
	
	/// <summary>
	/// Enable effects start one frame late, through the yield null.
	/// </summary>
	private IEnumerator ShowEnableEffectsAfterFrameDelay()
    {
		yield return null;

		for (int a = 0; a < effectsOnEnable.Count; ++a)
        {
			effectsOnEnable[a].Play();
        }
    }

	private void ShowDisableEffects()
    {
		for (int a = 0; a < effectsOnDisable.Count; ++a)
        {
			effectsOnDisable[a].Play();
        }
    }

	/// <summary>
	/// Reselecting the current tab does nothing unless alwaysRaiseEvent is set. Listeners are
	/// notified after the images are updated.
	/// </summary>
	public void Select(int index)
	{
		if (currentSelectedIndex == index && !alwaysRaiseEvent)
		{
			return;
		}
		
		currentSelectedIndex = index;
		if (disableSelected)
		{
			for (int a = 0; a < selectionList.Count; ++a)
			{
				// Only the selected tab shows its image.
				selectionList[a].selectedImage.SetActive(a == index);
			}
		}
		
		if (onTabBarSelectionChanged != null)
		{
			onTabBarSelectionChanged(index);
		}
	}
}
