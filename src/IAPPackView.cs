using UnityEngine;

// A button or popup that offers one pack.
public class IAPPackView : MonoBehaviour
{
	private int packId;

	public bool IsShowing { get { return gameObject.activeSelf; } }
	public int PackId { get { return packId; } }

	public void ShowPurchaseButton(int packId)
	{
		ShowPurchaseButton(packId, string.Empty);
	}

	// source names the place the pack was opened from.
	public void ShowPurchaseButton(int packId, string source)
	{
		this.packId = packId;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
