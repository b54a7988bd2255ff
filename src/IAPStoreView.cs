using UnityEngine;

// A button or popup that offers one store item by its iap.
public class IAPStoreView : MonoBehaviour
{
	private string iap;

	public bool IsShowing { get { return gameObject.activeSelf; } }
	public string Iap { get { return iap; } }

	// limitedOffer marks the item as a limited time offer.
	public void ShowPurchaseButton(string iap, bool limitedOffer)
	{
		this.iap = iap;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
