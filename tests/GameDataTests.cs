/*
 * Tests game-data lookups and the menu widgets that show them: lock badges, upgrade stat blocks,
 * store product data and recommended-stat checks. Each test starts with EngineHost.Reset and a
 * fresh GameController. The helpers wire up widgets by writing their private fields through
 * reflection and giving each referenced child its own GameObject, so a widget runs without a
 * scene. Expected values come from the data sheet that GameController exposes.
 */
using System;
using System.Reflection;
using GameContent;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class GameDataTests
{
	public GameDataTests()
	{
		EngineHost.Reset();
		new GameObject("GameController").AddComponent<GameController>();
	}

	static PlayerData Player { get { return GameController.PlayerData; } }

	static void Set(object o, string f, object v)
	{
		// Only non-public instance fields are looked up, so a public or misspelled field makes
		// GetField return null and SetValue throw NullReferenceException.
		o.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);
	}

	static T Make<T>() where T : Component
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static GameObject Child(object view, string field)
	{
		GameObject o = new GameObject(field);
		Set(view, field, o);
		return o;
	}

	static void Unlock(Unlocks unlocks, string id)
	{
		// Adding an Unlock with the id is how these tests mark an item as owned.
		unlocks.unlocks.Add(new Unlock { identifier = id });
	}

	[Fact]
	public void LockBadgeShowsTheUnlockLevelOnlyWhileLocked()
	{
		CellLockIcons icons = Make<CellLockIcons>();
		Text level = Make<Text>();
		Set(icons, "textUnlockLevel", level);
		GameObject badge = Child(icons, "objectLevelContainer");

		// char_pro, passed as not unlocked, shows the badge with its unlock level 5.
		icons.SetValues(IdentifierType.Character, "char_pro", false);
		Assert.True(badge.activeSelf);
		Assert.Equal("5", level.text);
		// With true as the third argument the badge hides, even for ride_rocket.
		icons.SetValues(IdentifierType.Ride, "ride_rocket", true);
		Assert.False(badge.activeSelf);
		icons.SetValues(IdentifierType.Ride, "ride_rocket", false);
		Assert.True(badge.activeSelf);
		Assert.Equal("8", level.text);
		// ride_board shows no badge even when passed false.
		icons.SetValues(IdentifierType.Ride, "ride_board", false);
		Assert.False(badge.activeSelf);

		// Once char_pro is in the player's unlocks its badge hides, and raising the player level
		// to 8, ride_rocket's shown level, hides that badge too.
		Unlock(Player.CharacterUnlocks, "char_pro");
		icons.SetValues(IdentifierType.Character, "char_pro", false);
		Assert.False(badge.activeSelf);
		Player.Experience.PlayerLevel = 8;
		icons.SetValues(IdentifierType.Ride, "ride_rocket", false);
		Assert.False(badge.activeSelf);
	}

	[Fact]
	public void StatBlocksShowPriceStateAndFillOverTime()
	{
		StatBlocksContainer blocks = Make<StatBlocksContainer>();
		Text name = Make<Text>(), price = Make<Text>(), enoughValue = Make<Text>(), missingValue = Make<Text>();
		Image enough = Make<Image>(), extra = Make<Image>(), missing = Make<Image>();
		CanvasGroup priceGroup = Make<CanvasGroup>();
		Set(blocks, "textStatName", name);
		Set(blocks, "textUpgradePrice", price);
		Set(blocks, "textEnoughValue", enoughValue);
		Set(blocks, "textExtraValue", Make<Text>());
		Set(blocks, "textMissingValue", missingValue);
		Set(blocks, "enoughStat", enough);
		Set(blocks, "extraStat", extra);
		Set(blocks, "missingStat", missing);
		Set(blocks, "goldPriceGroup", priceGroup);
		GameObject notOwned = Child(blocks, "objectUpgradeNotOwned"), owned = Child(blocks, "objectUpgradeOwned"),
			max = Child(blocks, "objectUpgradeMax"), notMax = Child(blocks, "objectUpgradeNotMax"),
			free = Child(blocks, "objectUpgradeFree"), alert = Child(blocks, "objectRecommendedAlert");

		// Values 3 and 5, owned and not maxed: the price reads 400, the owned and not-max parts
		// show, and the fills start at 0.
		blocks.UpdateBlocks("Speed", 3, 5, true, false);
		Assert.Equal("Speed", name.text);
		Assert.Equal("400", price.text);
		Assert.True(owned.activeSelf && notMax.activeSelf && !notOwned.activeSelf && !max.activeSelf && !free.activeSelf);
		Assert.Equal(1f, priceGroup.alpha);
		Assert.False(alert.activeSelf);
		Assert.Equal(0f, enough.fillAmount);

		// The fills grow over frames, and the test waits until the recommended alert appears
		// before reading them.
		EngineHost.RunUntil(() => alert.activeSelf);
		// 0.15 and 0.25 are 3/20 and 5/20, and 20 is the value that the next call shows as maxed,
		// with price 0.
		Assert.Equal(0.15f, enough.fillAmount, 3);
		Assert.Equal(0.25f, missing.fillAmount, 3);
		Assert.Equal(0f, extra.fillAmount);
		Assert.Equal("3", enoughValue.text);
		Assert.Equal("5", missingValue.text);

		blocks.UpdateBlocks("Speed", 20, 5, true, false);
		Assert.Equal("0", price.text);
		Assert.True(max.activeSelf && !notMax.activeSelf);

		// This call switches the block to the not-owned, free state and fades the gold price group
		// to alpha 0.
		blocks.UpdateAdAvailability(3, false, true);
		Assert.True(notOwned.activeSelf && free.activeSelf && !owned.activeSelf && !max.activeSelf && !notMax.activeSelf);
		Assert.Equal(0f, priceGroup.alpha);
	}

	[Fact]
	public void StoreProductDataFromPacksVideoAndStoreItems()
	{
		// The localized title needs the English table loaded first.
		Application.systemLanguage = SystemLanguage.English;
		EngineHost.RunUntil(() => TSLocalization.Instance.isInitialized);
		IAPPacks packs = GameController.DataSheet.IAPPacks;

		// With no store products the pack falls back to a "Buy" label and no old price.
		StoreProductData data = new StoreProductData(packs.GetById(1));
		Assert.Equal("Starter Pack", data.title);
		Assert.Equal("Buy", (string)data.moneyCost);
		Assert.Null((string)data.oldMoneyCost);

		Product starter = new Product("pack_starter", "$4.99", "Starter", 4.99m);
		StandInStore.products.Add(starter);
		// A matching pack_starter_old product supplies the old price, its decimal 9.99 formatted
		// with the current culture, which is why the expectation uses ToString.
		StandInStore.products.Add(new Product("pack_starter_old", "$9.99", "Old", 9.99m));
		data = new StoreProductData(packs.GetById(1));
		Assert.Equal(new[] { "pack_starter", "$4.99", 9.99m.ToString(), "Starter" },
			new[] { (string)data.iap, (string)data.moneyCost, (string)data.oldMoneyCost, data.description });

		StandInStore.products.Add(new Product("pack_starter_limited", "$2.99", "Limited", 2.99m));
		// A cooldown for limited_offer_pack_1 ending an hour from now switches the pack to its
		// _limited product, and the regular 4.99 becomes the old price.
		Player.CooldownTimes.keys.Add("limited_offer_pack_1");
		Player.CooldownTimes.endTimes.Add(DateTime.UtcNow.AddHours(1).Ticks);
		data = new StoreProductData(packs.GetById(1));
		Assert.Equal(new[] { "pack_starter_limited", "$2.99", 4.99m.ToString() }, new[] { (string)data.iap, (string)data.moneyCost, (string)data.oldMoneyCost });

		Assert.Equal("50", new StoreProductData(true).title);

		// For row 2 of the store items, category, value, product ids and discount come from the
		// sheet, and the second argument becomes the image path.
		data = new StoreProductData(GameController.DataSheet.StoreItems.rows[2], "chest");
		Assert.Equal(new[] { "diamonds", "500", "diamonds_500", "diamonds_500_limited", "50%", "chest" },
			new[] { data.category, data.title, (string)data.iap, (string)data.limitedOfferIap, data.discount, data.productImagePath });
		Assert.Equal(500, (int)data.value);

		Product diamonds = new Product("diamonds_100", "$0.99", "Diamonds", 0.99m);
		// The private one-product overload copies id, price and description.
		typeof(StoreProductData).GetMethod("ApplyIAPData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(data, new object[] { diamonds });
		Assert.Equal(new[] { "diamonds_100", "$0.99", "Diamonds" }, new[] { (string)data.iap, (string)data.moneyCost, data.description });
		// With two products the second gives the id and price, and the first one's price becomes
		// the old price.
		data.ApplyIAPData(diamonds, starter);
		Assert.Equal(new[] { "pack_starter", "$4.99", 0.99m.ToString() }, new[] { (string)data.iap, (string)data.moneyCost, (string)data.oldMoneyCost });
	}

	[Fact]
	public void RecommendedStatsCompareWithTheLevelAndAnswerTheFlagWhenMissing()
	{
		ParsedDataSheet sheet = GameController.DataSheet;
		// char_boy passes at 0 but not at 1, and ride_bike passes at 1 but not at 2 or 7; the
		// unknown id returns the third argument, true.
		Assert.True(sheet.Characters.CheckRecommendedStats("char_boy", 0, false));
		Assert.False(sheet.Characters.CheckRecommendedStats("char_boy", 1, true));
		Assert.True(sheet.Rides.CheckRecommendedStats("ride_bike", 1, false));
		Assert.False(sheet.Rides.CheckRecommendedStats("ride_bike", 2, true));
		Assert.True(sheet.Characters.CheckRecommendedStats("nobody", 0, true));
		Assert.False(sheet.Rides.CheckRecommendedStats("ride_bike", 7, false));
	}
}
