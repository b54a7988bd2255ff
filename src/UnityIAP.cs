using UnityEngine.Purchasing;

// The game's access to the store's products.
public static class UnityIAP
{
	// The store's product with that id, null while the store does not hold it.
	public static Product GetProductByIAPId(string iap)
	{
		return StandInStore.products.WithID(iap);
	}
}
