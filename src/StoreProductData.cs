/*
 * Holds the display and pricing data for one store cell. Each constructor fills it from a
 * different source: an IAP pack, a video reward entry, or a store item. The ApplyIAPData overloads
 * later overwrite the price fields from store products. Prices are kept as localized strings. A
 * product the store does not know falls back to the translated buy label.
 */
using System;
using GameContent;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Purchasing;

public class StoreProductData
{
	public string category;
	public string title;
	public ObscuredInt value;
	public string description;
	public ObscuredString oldMoneyCost;
	public ObscuredString moneyCost;
	public ObscuredInt diamondCost;
	public ObscuredInt goldCost;
	public string limitedOfferKey;
	public ObscuredString limitedOfferIap;
	public ObscuredString iap;
	public string productImagePath;
	public string discount;
	public DataIAPPack pack;
	public bool isVIP;

	private PlayerData PlayerData { get { return GameController.PlayerData; } }

	public StoreProductData()
	{
	}

	/// <summary>
	/// While a pack's limited-offer cooldown is active, the purchase id switches to the limited
	/// IAP. The regular IAP then becomes the crossed-out old price. oldMoneyCost takes the numeric
	/// price rather than the localized string.
	/// </summary>
	public StoreProductData(DataIAPPack pack)
	{
		ObscuredString oldPriceIap = pack.iapOldPrice;

		// Pack - Money
		category = "pack";
		title = TSLocalization.GetTranslation(pack.titleKey);

		iap = pack.iap;
		diamondCost = 0;
		goldCost = 0;
		if (!string.IsNullOrEmpty(pack.limitedOfferKey) && !string.IsNullOrEmpty(pack.limitedOfferIap) && PlayerData.CooldownTimes.IsOnCooldown(pack.limitedOfferKey))
		{
			// Because it should always be valid for the limited iaps, it does not matter which one we check
			iap = pack.limitedOfferIap;
			oldPriceIap = pack.iap;
		}

		Product iapItem = UnityIAP.GetProductByIAPId(iap);
		Product oldIapItem = UnityIAP.GetProductByIAPId(oldPriceIap);
		if (iapItem != null)
		{
			description = iapItem.metadata.localizedDescription;
			moneyCost = iapItem.metadata.localizedPriceString;

			if (oldIapItem != null)
			{
				oldMoneyCost = oldIapItem.metadata.localizedPrice.ToString();
			}
		}
		else
		{
			// With no store product, the button shows the buy label and there is no old price.
			moneyCost = TSLocalization.GetTranslation("common_buy_btn");
			oldMoneyCost = null;
		}

		this.pack = pack;
	}

	/// <summary>
	/// Only video cells are supported: passing false throws. The title is the configured gold
	/// reward, or empty when that entry is missing.
	/// </summary>
	public StoreProductData(bool isVideoCell)
	{
		if (isVideoCell)
		{
			category = "video";
			productImagePath = "video";

			DataGeneral data = GameController.DataSheet.General.GetById("advertisement_watchvideo_store");
            if (data != null)
            {
				title = data.rewardData.goldAmount.ToString();
            }
			else
            {
				title = string.Empty;
            }
		}
		else
        {
			throw new Exception("This should never be raised! You did something wrong :(");
        }
	}

	public StoreProductData(DataStoreItem item, string productImagePath, bool isVideoCell = false)
	{
		category = item.category;
		if (category == "diamonds")
		{
			title = item.value.ToString();
		}
		else if (category == "gold")
		{
			title = item.value.ToString();
		}
		else
		{
			title = item.value.ToString();
		}

		value = item.value;
		description = item.description;
		moneyCost = null;
		oldMoneyCost = null;
		diamondCost = item.costDiamonds;
		goldCost = item.costGold;
		iap = item.iap;
		limitedOfferKey = item.limitedOfferKey;
		limitedOfferIap = item.limitedOfferIap;
		discount = item.discount;
		this.productImagePath = productImagePath;
	}

	#region Set IAP data

	/// <summary>
	/// A null product resets the cell to the buy label and a null purchase id. Otherwise the cell
	/// becomes a diamonds product paid with money, so the diamond and gold costs are zeroed.
	/// </summary>
	public void ApplyIAPData(Product iapItem, Product oldIapItem)
	{
		if (iapItem == null)
		{
			description = TSLocalization.GetTranslation("common_buy_btn");
			moneyCost = TSLocalization.GetTranslation("common_buy_btn");
			oldMoneyCost = null;
			iap = null;
			return;
		}

		// Diamond
		category = "diamonds";
		description = iapItem.metadata.localizedDescription;
		if (oldIapItem != null)
		{
			// For discounts
			oldMoneyCost = iapItem.metadata.localizedPrice.ToString();
			iap = oldIapItem.definition.id;
			moneyCost = oldIapItem.metadata.localizedPriceString;
		}
		else
        {
			iap = iapItem.definition.id;
			oldMoneyCost = null;
			moneyCost = iapItem.metadata.localizedPriceString;
		}

		diamondCost = 0;
		goldCost = 0;
	}

	internal void ApplyIAPData(Product iapItem)
	{
		if (iapItem == null)
		{
			description = TSLocalization.GetTranslation("common_buy_btn");
			moneyCost = TSLocalization.GetTranslation("common_buy_btn");
			oldMoneyCost = null;
			iap = null;
			return;
		}

		// Diamond
		description = iapItem.metadata.localizedDescription;
		moneyCost = iapItem.metadata.localizedPriceString;
		diamondCost = 0;
		goldCost = 0;
		iap = iapItem.definition.id;
	}

	#endregion
}
