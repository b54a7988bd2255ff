/*
 * Tests the level-selection start flow, the limited-time offer buttons and the tab bar. Scene
 * builds the selection view, its start controller, the five start buttons and the tryout popups,
 * and pushes the view onto a navigation controller. Offers builds the offer view with its pack and
 * store buttons. Components get their fields while inactive through Make, and outcomes are read
 * back from player data, the game mode, the active scene name and the recorded ad, analytics and
 * wallet events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fabric.Answers;
using Firebase.Analytics;
using SpilGames.Unity.Base.SDK;
using TSGUI;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;
using static LevelSelectionType;

public class MenuTests
{
	/// <summary>
	/// These are filled in by Scene and Offers; each test uses only those its builders set.
	/// </summary>
	GameController gc;
	SelectionStartController start;
	SelectionViewController view;
	SelectWorldViewController world;
	NavigationController nav;
	IAPInstantBuyCurrencyPopupView buyPopup;
	GameObject[] buttons, popups;
	LimitedTimeOfferView offers;
	IAPPackView pack1, pack2, fallback, packPopup;
	IAPStoreView store, storePopup;

	public MenuTests() { Fresh(); }

	void Fresh()
	{
		EngineHost.Reset();
		// -1 is the tutorial state these tests return to after checking tutorial cases.
		TutorialManager.TutorialState = -1;
		gc = GameController.Instance;
	}

	static PlayerData P { get { return GameController.PlayerData; } }
	static string SceneName { get { return SceneManager.GetActiveScene().name; } }

	static void Set(object o, string f, object v) { o.GetType().GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v); }

	/// <summary>
	/// Find returns null for an unknown key, so a misspelled key throws NullReferenceException.
	/// </summary>
	static void Setting(string key, string value) { GameController.DataSheet.Settings.rows.Find(r => r.key == key).value = value; }

	static GameObject Off() { var g = new GameObject(); g.SetActive(false); return g; }

	// Fields are set while the object is inactive, as a scene loads them before Awake.
	static T Make<T>(bool active, params object[] f) where T : Component
	{
		T c = Off().AddComponent<T>();
		// Field names and values come in pairs.
		for (int i = 0; i < f.Length; i += 2) Set(c, (string)f[i], f[i + 1]);
		c.gameObject.SetActive(active);
		return c;
	}

	// The level selection view with its start controller and buttons, pushed onto the menu's navigation.
	void Scene()
	{
		// Button names and start-controller fields line up by index, and Shown reports buttons by
		// these names.
		string[] names = { "GN", "GV", "RN", "RV", "Gold" }, fields = { "startGreenNormal", "startGreenVideo", "startRedNormal", "startRedVideo", "startDailyChallengeGold" };
		world = Make<SelectWorldViewController>(false);
		buyPopup = Make<IAPInstantBuyCurrencyPopupView>(false);
		start = Make<SelectionStartController>(true, "selectWorldViewController", world, "instantBuyCurrencyPopup", buyPopup);
		buttons = names.Select(n => new GameObject(n)).ToArray();
		for (int i = 0; i < 5; i++) Set(start, fields[i], new SelectionStartController.StartButton { gameObject = buttons[i] });
		popups = new[] { Off(), Off() };
		view = Make<SelectionViewController>(false, "startController", start, "tryOutRecommendedRidePopup", popups[0], "tryOutRecommendedCharacterPopup", popups[1]);
		nav = Make<NavigationController>(true);
		nav.PushViewController(view, false);
	}

	/// <summary>
	/// Joining the active names shows at once whether exactly one start button is on.
	/// </summary>
	string Shown() { return string.Join(",", buttons.Where(b => b.activeSelf).Select(b => b.name)); }

	string Show(LevelSelectionType type) { start.UpdateDisplay(type, false); return Shown(); }

	[Fact]
	public void UpdateDisplayShowsOneStartButton()
	{
		Scene();
		Assert.Equal("GN", Show(Normal));
		// A free-start counter of 3 switches the normal start to its video variant.
		P.normalFreeStartCounter = 3;
		Assert.Equal("GV", Show(Normal));
		// At level index 1, Endless shows the red video start, while UserCreated stays green.
		P.selectedLevelIndex = 1;
		Assert.Equal("RV", Show(Endless));
		Assert.Equal("GV", Show(UserCreated));
		Singleton<DailyChallengeController>.Instance.League = League.Silver;
		// A daily challenge in the Silver league shows the gold-ante button.
		Assert.Equal("Gold", Show(DailyChallenge));
		// Tutorial state 2 forces the plain green start.
		TutorialManager.TutorialState = 2;
		Assert.Equal("GN", Show(Normal));
		TutorialManager.TutorialState = -1;
		// A player who has bought anything, or one without personalized ads, gets the red start
		// without video.
		P.purchasedAnyIAP = true;
		Assert.Equal("RN", Show(Normal));
		P.purchasedAnyIAP = false;
		SpilAds.HasPersonalizedAdsEnabled = false;
		Assert.Equal("RN", Show(Normal));
	}

	[Fact]
	public void FreeStartsComeFromTheSettingButNotInTheEditor()
	{
		Scene();
		P.normalFreeStartCounter = 4;
		// An empty setting and then a non-numeric one must still let the display pick a button.
		Setting("ad_normal_playforfree_count", "");
		Assert.Equal("GN", Show(Normal));
		Setting("ad_normal_playforfree_count", "x");
		P.normalFreeStartCounter = 0;
		Assert.Equal("GV", Show(Normal));
		Setting("ad_normal_playforfree_count", "3");
		// The level-editor type keeps the video start at counter 0, even with the setting at 3.
		Assert.Equal("GV", Show(LevelEditorCreate));
	}

	[Fact]
	public void StartLevelRunsEachSelectionTypeOnce()
	{
		var cases = new (LevelSelectionType, GameMode, string)[] { (Normal, GameMode.Normal, "Game"), (Endless, GameMode.Multiplayer, "Game"),
			(DailyChallenge, GameMode.DailyChallenge, "Game"), (UserCreated, GameMode.UserCreated, "UserCreated"), (UserCreatedNoAd, GameMode.UserCreated, "UserCreated"),
			(LevelEditorEdit, GameMode.UserCreated, "LevelEditor"), (LevelEditorCreate, GameMode.UserCreated, "") };
		// Fresh and Scene run for every case so state from the previous case cannot leak.
		foreach (var (type, mode, scene) in cases)
		{
			Fresh();
			Scene();
			// Marking the forced tryout as used keeps its popup from blocking the start.
			P.HasUsedForcedTryoutToday = true;
			Show(type);
			start.OnStartLevelButtonNormalClicked();
			// The second click must change nothing, so the free-start counter ends at 1, not 2.
			start.OnStartLevelButtonNormalClicked();
			Assert.Equal(mode, gc.GameMode);
			Assert.Equal(scene, SceneName);
			// LevelEditorCreate loads no scene and leaves the counter at 0.
			Assert.Equal(type == LevelEditorCreate ? 0 : 1, P.normalFreeStartCounter);
		}
		// These checks read the last case: LevelEditorCreate pushes the world selection onto the
		// same navigation and hides the selection view, and the transition ends after one frame.
		Assert.True(world.gameObject.activeSelf);
		Assert.False(view.gameObject.activeSelf);
		Assert.Same(nav, world.NavigationController);
		Assert.True(nav.IsInTransition);
		EngineHost.RunFrame();
		Assert.False(nav.IsInTransition);
	}

	[Fact]
	public void RecommendedRideThenCharacterTryOutComeBeforeTheStart()
	{
		Scene();
		P.HasUsedForcedTryoutToday = true;
		P.selectedLevelIndex = 1;
		Show(Normal);
		start.OnStartLevelButtonNormalClicked();
		// At level 1 the first click shows only the recommended-ride popup and does not start.
		Assert.Equal(new[] { true, false }, popups.Select(p => p.activeSelf));
		P.RideUnlocks.unlocks.Add(new Unlock { identifier = "ride_bike" });
		// Once ride_bike is owned the character popup comes next, and after char_pro the Game
		// scene loads.
		start.OnStartLevelButtonNormalClicked();
		Assert.True(popups[1].activeSelf);
		Assert.Equal("", SceneName);
		P.CharacterUnlocks.unlocks.Add(new Unlock { identifier = "char_pro" });
		start.OnStartLevelButtonNormalClicked();
		Assert.Equal("Game", SceneName);
	}

	[Fact]
	public void ForcedTryOutShowsEveryFrequencyRacesUntilUsedOrOwned()
	{
		Scene();
		Show(Normal);
		// The helper hides the character popup, clicks start and reports whether the forced tryout
		// came back.
		bool Forced() { popups[1].SetActive(false); start.OnStartLevelButtonNormalClicked(); return popups[1].activeSelf; }
		Assert.True(Forced());
		// With 4 normal races started no forced popup shows, and with 3 it does.
		P.NumberOfTimesStartedNormalRace = 4;
		Assert.False(Forced());
		P.NumberOfTimesStartedNormalRace = 3;
		Assert.True(Forced());
		// Owning char_star, having used the tryout today or a setting of -1 each keep the popup
		// away.
		P.CharacterUnlocks.unlocks.Add(new Unlock { identifier = "char_star" });
		Assert.False(Forced());
		P.CharacterUnlocks.unlocks.Clear();
		P.HasUsedForcedTryoutToday = true;
		Assert.False(Forced());
		P.HasUsedForcedTryoutToday = false;
		Setting("show_forced_recommended_ride_or_character_after_levels", "-1");
		Assert.False(Forced());
	}

	[Fact]
	public void VideoStartShowsTheAdAndStartsWhenWatched()
	{
		Scene();
		P.HasUsedForcedTryoutToday = true;
		P.normalFreeStartCounter = 3;
		Assert.Equal("GV", Show(Normal));
		SpilAds.IsAdAvailable = false;
		// Without an ad the click falls back to the plain green start, RequestCount reaches 2, and
		// no scene loads.
		start.OnStartLevelButtonVideoClicked();
		Assert.Equal("GN", Shown());
		Assert.Equal(2, SpilAds.RequestCount);
		Assert.Equal("", SceneName);
		SpilAds.IsAdAvailable = true;
		// Turning the view off and on refreshes the buttons, which show the video start again now
		// that an ad is available.
		view.gameObject.SetActive(false);
		view.gameObject.SetActive(true);
		Assert.Equal("GV", Shown());
		start.OnStartLevelButtonVideoClicked();
		// Watching the reward video starts the game and sets the counter to 1.
		Assert.Equal(new[] { enumAdType.RewardVideo }, SpilAds.Shown);
		Assert.Equal("Game", SceneName);
		Assert.Equal(1, P.normalFreeStartCounter);
		// The Start Normal Game placement is logged twice in each of Firebase, Unity Analytics and
		// Answers, once for each video click.
		Assert.Equal(2, FirebaseAnalytics.Events.Count(e => e.Name == "UR_showAd" && "Start Normal Game".Equals(e.Parameters[0].Value)));
		Assert.Equal(2, AnalyticsEvent.Events.Count(e => e.Name == "UR_showAd" && "Start Normal Game".Equals(e.Parameters["Reason"])));
		Assert.Equal(2, Answers.Events.Count(e => "Start Normal Game".Equals(e.Attributes["Placement"])));
	}

	[Fact]
	public void DailyChallengeAnteIsPaidInGold()
	{
		Scene();
		P.HasUsedForcedTryoutToday = true;
		Singleton<DailyChallengeController>.Instance.League = League.Silver;
		P.Currencies.gold = 50;
		Assert.Equal("Gold", Show(DailyChallenge));
		start.OnStartDailyChallengeWithGoldButtonClicked();
		Assert.True(buyPopup.gameObject.activeSelf);
		// With 50 gold against the 100-gold Silver ante, the buy popup opens for the whole 100,
		// not for the 50 missing.
		Assert.Equal(100, buyPopup.Amount);
		Assert.Equal("", SceneName);
		P.Currencies.gold = 150;
		start.OnStartDailyChallengeWithGoldButtonClicked();
		// With 150 gold the ante is paid, leaving 50; the payment is logged as one wallet event,
		// and the daily challenge starts.
		Assert.Equal(50, P.Currencies.gold);
		Assert.Equal(new[] { "Daily Challenge Ante" }, SpilWalletUtil.Events);
		Assert.Equal(GameMode.DailyChallenge, gc.GameMode);
		Assert.Equal("Game", SceneName);
	}

	void Offers()
	{
		offers = Make<LimitedTimeOfferView>(true, "packButtonView1", pack1 = Make<IAPPackView>(true), "packButtonView2", pack2 = Make<IAPPackView>(true),
			"storeButtonView", store = Make<IAPStoreView>(true), "fallbackPackbuttonView", fallback = Make<IAPPackView>(true),
			"packItemPopup", packPopup = Make<IAPPackView>(false), "storeItemPopup", storePopup = Make<IAPStoreView>(false));
		// One frame runs so the offer view and its pack views have started before use.
		EngineHost.RunFrame();
	}

	static void Cooldown(params string[] keys)
	{
		P.CooldownTimes.keys.AddRange(keys);
		// keys and endTimes are parallel lists, so one end time an hour from now is added for each
		// key.
		P.CooldownTimes.endTimes.AddRange(keys.Select(k => DateTime.UtcNow.AddHours(1).Ticks));
	}

	/// <summary>
	/// The string lists the pack ids of the showing pack and fallback buttons, then the store
	/// item's iap, with "-" for each hidden one.
	/// </summary>
	string Offered() { return string.Join(",", new[] { pack1, pack2, fallback }.Select(p => p.IsShowing ? p.PackId.ToString() : "-")) + "," + (store.IsShowing ? store.Iap : "-"); }

	string ShowOffers() { offers.ShowButtons(); EngineHost.RunFrame(); return Offered(); }

	[Fact]
	public void LimitedOffersShowWhileTheirTimersRun()
	{
		Offers();
		GameObject glow = Off();
		Make<PackHighlightEffect>(true, "highlight", glow);
		Cooldown("limited_offer_pack_1", "limited_offer_pack_2", "limited_offer_diamonds");
		// Running cooldowns for packs 1 and 2 and for the diamonds offer show those three, hide
		// the fallback and turn on the highlight glow.
		Assert.Equal("1,2,-,diamonds_500", ShowOffers());
		Assert.True(glow.activeSelf);
		// Each popup button loads its own item into the shared popup view.
		offers.OnOpenPack2PopupClicked();
		Assert.Equal(2, packPopup.PackId);
		offers.OnOpenPack1PopupClicked();
		Assert.Equal(1, packPopup.PackId);
		offers.OnOpenStorePopupClicked();
		Assert.Equal("diamonds_500", storePopup.Iap);
		// Hide hides every button and deactivates the view.
		offers.Hide();
		Assert.Equal("-,-,-,-", Offered());
		Assert.False(offers.gameObject.activeSelf);
		P.CooldownTimes.keys.Clear();
		// With no cooldown key left, the fallback pack 4 shows.
		Assert.Equal("-,-,4,-", ShowOffers());
		offers.OnOpenFallbackPackPopupClicked();
		Assert.Equal(4, packPopup.PackId);
	}

	[Fact]
	public void OwnedPacksAndTheTutorialKeepOffersAway()
	{
		Offers();
		Cooldown("limited_offer_pack_1");
		// Tutorial state 0 hides all offers, and so does having bought pack 1, even with its
		// cooldown running.
		TutorialManager.TutorialState = 0;
		Assert.Equal("-,-,-,-", ShowOffers());
		TutorialManager.TutorialState = -1;
		P.Packs.boughtPackIds.Add(1);
		Assert.Equal("-,-,-,-", ShowOffers());
		P.CooldownTimes.keys.Clear();
		// With the char_girl skin selected the fallback becomes pack 3; owning both char_star and
		// ride_bike then removes the fallback too.
		P.CharacterSkinSelections.mainSelectedSkin.identifier = "char_girl";
		offers.Hide();
		Assert.Equal("-,-,3,-", ShowOffers());
		P.CharacterUnlocks.unlocks.Add(new Unlock { identifier = "char_star" });
		P.RideUnlocks.unlocks.Add(new Unlock { identifier = "ride_bike" });
		offers.Hide();
		Assert.Equal("-,-,-,-", ShowOffers());
	}

	[Fact]
	public void TabBarShowsTheSelectedTabsImage()
	{
		GameObject[] images = { Off(), Off(), Off() };
		TSEffectsGroup onEnable = Make<TSEffectsGroup>(false), onDisable = Make<TSEffectsGroup>(false);
		TabBarMenuHandler bar = Make<TabBarMenuHandler>(false, "selectionList", images.Select(i => new TabBarMenuHandler.TabBarObject { selectedImage = i }).ToList(),
			"effectsOnEnable", new List<TSEffectsGroup> { onEnable }, "effectsOnDisable", new List<TSEffectsGroup> { onDisable });
		int raised = 0;
		bar.onTabBarSelectionChanged += i => raised++;
		// The enable effects turn on one frame after activation.
		bar.gameObject.SetActive(true);
		Assert.False(onEnable.gameObject.activeSelf);
		EngineHost.RunFrame();
		Assert.True(onEnable.gameObject.activeSelf);
		bar.Select(1);
		// Selecting the current tab again raises no event until alwaysRaiseEvent is set.
		bar.Select(1);
		Assert.Equal(new[] { false, true, false }, images.Select(i => i.activeSelf));
		Assert.Equal(1, raised);
		Set(bar, "alwaysRaiseEvent", true);
		bar.Select(1);
		Assert.Equal(2, raised);
		// Deactivating the bar turns on the disable effects.
		bar.gameObject.SetActive(false);
		Assert.True(onDisable.gameObject.activeSelf);
	}
}
