using System;
using UnityEngine;

// Offers the currency the player lacks.
public class IAPInstantBuyCurrencyPopupView : MonoBehaviour
{
	private int amount;

	public int Amount { get { return amount; } }

	// onLackingDiamonds is for the buy button, when the gold costs more diamonds than the player has.
	public void ShowBuyGoldPopup(int gold, Action<int> onLackingDiamonds)
	{
		amount = gold;
		gameObject.SetActive(true);
	}

	public void ShowBuyDiamondsPopup(int diamonds)
	{
		amount = diamonds;
		gameObject.SetActive(true);
	}
}
