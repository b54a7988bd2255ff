/*
 * Checks what each UREvents call records in two event logs, FirebaseAnalytics.Events and
 * AnalyticsEvent.Events: event names, parameter names, order and value types, and which calls
 * reach only one of the two services. The constructor resets the engine and fixes the game mode
 * and user id, and xUnit builds a new instance for each test, so every test starts from empty
 * logs. The Firebase and Unity helpers fetch the last event with a given name, so a test that logs
 * one name twice reads the later event. Across the tests Firebase integers arrive as long and
 * missing text as "None", while Unity keeps int and the empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class AnalyticsTests
{
	public AnalyticsTests()
	{
		EngineHost.Reset();
		GameController.Instance.GameMode = GameMode.Normal;
		// This is the value that every Firebase event is expected to end with.
		GameController.PlayerData.SpilUserId = "user-1";
	}

	static Dictionary<string, object> Firebase(string name)
	{
		// Last throws InvalidOperationException when no event has the name, and ToDictionary
		// throws if one event repeats a parameter name, so either case fails the test.
		return FirebaseAnalytics.Events.Last(e => e.Name == name).Parameters.ToDictionary(p => p.Name, p => p.Value);
	}

	static IDictionary<string, object> Unity(string name)
	{
		// Unity events already hold their parameters as a dictionary, which is returned directly.
		return AnalyticsEvent.Events.Last(e => e.Name == name).Parameters;
	}

	[Fact]
	public void CurrencyEventsReachBothServicesWithTheUserIdLast()
	{
		UREvents.AddGoldEvent(50, "Chest", "Menu");
		UREvents.SpendGoldEvent(30, "Upgrade", "Garage", "ride_bike");
		UREvents.AddDiamondEvent(5, "Level Up", "");
		UREvents.SpendDiamondEvent(2, "Revive", "Game");

		Parameter[] earned = FirebaseAnalytics.Events[0].Parameters;
		// Firebase keeps the parameters in call order with spil_user_id appended last, and the
		// amount 50 is sent as the long 50L.
		Assert.Equal(new[] { "ParameterVirtualCurrencyName", "value", "Reason", "Location", "spil_user_id" }, earned.Select(p => p.Name));
		Assert.Equal(new object[] { "gold", 50L, "Chest", "Menu", "user-1" }, earned.Select(p => p.Value));
		// The Unity copy of the same event has no user id, names the amount Amount and keeps it as
		// int 50.
		Assert.Equal(new Dictionary<string, object> { { "Location", "Menu" }, { "ParameterVirtualCurrencyName", "gold" }, { "Reason", "Chest" }, { "Amount", 50 } }, AnalyticsEvent.Events[0].Parameters);

		// Both spend calls log the same name, so this reads the diamond spend: its second argument
		// appears as item_name, and its missing item identifier becomes "None".
		Dictionary<string, object> spentGold = Firebase("UR_spendVirtualCurrency");
		Assert.Equal("Revive", spentGold["item_name"]);
		Assert.Equal("diamond", spentGold["ParameterVirtualCurrencyName"]);
		Assert.Equal("None", spentGold["OptionalItemIdentifier"]);
		// The same missing identifier stays an empty string on the Unity side.
		Assert.Equal("", Unity("UR_spendVirtualCurrency")["OptionalItemIdentifier"]);
		// Unity event 1 is the gold spend, the only spend given an item identifier.
		Assert.Equal("ride_bike", AnalyticsEvent.Events[1].Parameters["OptionalItemIdentifier"]);
		// Firebase event 2 is the diamond gain, whose empty location was sent as "None".
		Assert.Equal("None", FirebaseAnalytics.Events[2].Parameters.Single(p => p.Name == "Location").Value);
		Assert.Equal("diamond", AnalyticsEvent.Events[2].Parameters["ParameterVirtualCurrencyName"]);
	}

	[Fact]
	public void TutorialAchievementAndLevelUpEvents()
	{
		UREvents.TrackTutorialBegin();
		UREvents.TrackTutorialStep(3);
		UREvents.TrackTutorialComplete();
		UREvents.TrackUnlockAchievement("first_jump");
		UREvents.TrackLevelUp(4);

		// All five calls reach Firebase in call order, with the tutorial step and the achievement
		// under UR_-prefixed names.
		Assert.Equal(new[] { "tutorial_begin", "UR_tutorialStep", "tutorial_complete", "UR_unlockAchievement", "level_up" }, FirebaseAnalytics.Events.Select(e => e.Name));
		Assert.Equal(3L, Firebase("UR_tutorialStep")["Step"]);
		Assert.Equal("first_jump", Firebase("UR_unlockAchievement")["achievement_id"]);
		Assert.Equal(4L, Firebase("level_up")["level"]);
		// Unity gets only the three tutorial events, and it names the first one tutorial_start
		// rather than tutorial_begin.
		Assert.Equal(new[] { "tutorial_start", "tutorial_step", "tutorial_complete" }, AnalyticsEvent.Events.Select(e => e.Name));
		// The step is int 3 here, against 3L on the Firebase side.
		Assert.Equal(3, Unity("tutorial_step")["step_index"]);
	}

	[Fact]
	public void PurchasesAndRestoresCarryTheSelectedGender()
	{
		// With the default skin the gender comes out as male, and the empty purchase token is sent
		// as "None".
		UREvents.TrackIAPPurchaseWithSelectedGender("pack_starter", "t-1", "");
		// Selecting the char_girl skin is what turns the restore's gender to female.
		GameController.PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier = "char_girl";
		UREvents.TrackIAPRestoredWithSelectedGender("pack_girl", "t-0", new DateTime(2026, 1, 2, 3, 4, 5, 6, DateTimeKind.Utc));

		Dictionary<string, object> purchase = Firebase("UR_iapPurchase");
		Assert.Equal("male", purchase["selectedCharacterGender"]);
		Assert.Equal("None", purchase["purchaseToken"]);
		// Unity receives the purchase with only its product id.
		Assert.Equal(new Dictionary<string, object> { { "iap", "pack_starter" } }, Unity("UR_iapPurchase"));

		Dictionary<string, object> restore = Firebase("UR_iapRestored");
		Assert.Equal("female", restore["selectedCharacterGender"]);
		// The restore date is written in UTC as year-month-day, a T, the time with three-digit
		// milliseconds, and a trailing Z.
		Assert.Equal("2026-01-02T03:04:05.006Z", restore["originalPurchaseDate"]);
		// A restore is not sent to Unity at all.
		Assert.DoesNotContain(AnalyticsEvent.Events, e => e.Name == "UR_iapRestored");
	}

	[Fact]
	public void LevelEventsNameTheLevelCharacterAndRide()
	{
		GameController.PlayerData.selectedLevelIndex = 2;
		// selectedLevelIndex 2 yields the level name "Level 2", and the character and ride names
		// come from the default selections.
		UREvents.TrackLevelStartEvent(GameMode.Normal);
		UREvents.TrackRestartEvent(GameMode.Multiplayer);
		GameController.Instance.GameMode = GameMode.DailyChallenge;
		UREvents.TrackLevelQuitEvent();
		GameController.Instance.GameMode = GameMode.UserCreated;
		UREvents.TrackLevelCompleteEvent(true, 99.9f, 2);

		Dictionary<string, object> start = Firebase("UR_levelStart");
		Assert.Equal(new object[] { "Level 2", "Max", "Board" }, new[] { start["level_name"], start["CharacterName"], start["RideName"] });
		Assert.Equal(new Dictionary<string, object> { { "level_name", "Level 2" }, { "CharacterName", "Max" }, { "RideName", "Board" } }, Unity("level_start"));
		// A multiplayer restart is named after the mode, not the selected level.
		Assert.Equal("Multiplayer", Firebase("UR_levelRestart")["level_name"]);
		// The quit call takes no mode, so its name follows GameController's current mode,
		// DailyChallenge, written "Daily Challenge".
		Assert.Equal("Daily Challenge", Unity("level_quit")["level_name"]);
		// 99.9 is cut to 99, not rounded to 100.
		Assert.Equal(99L, Firebase("UR_levelComplete")["Score"]);
		Assert.Equal(new Dictionary<string, object> { { "level_name", "User Created" }, { "Score", 99 }, { "Stars", 2 } }, Unity("level_complete"));
		// Only start, quit and complete reach Unity; the restart does not.
		Assert.Equal(3, AnalyticsEvent.Events.Count);
	}

	[Fact]
	public void LevelFailMeasuresFromTheTrackStartToThePlayer()
	{
		// With no track or player present, distance and segment both come out as 0.
		UREvents.TrackLevelFailedEvent();
		Assert.Equal(new Dictionary<string, object> { { "level_name", "Level 0" }, { "Distance", 0 }, { "Segment", 0 } }, Unity("level_fail"));

		new GameObject("Track").AddComponent<TrackManager>();
		new GameObject("Piece").AddComponent<TrackPiece>().transform.position = new Vector3(10, 0, 0);
		LevelManager level = new GameObject("Level").AddComponent<LevelManager>();
		level.PhysicalPlayer = new GameObject("Player").AddComponent<PhysicalPlayer>();
		// Only the player's Rigidbody is moved. The piece at x 10 and the player at x 260.5 are
		// 250.5 apart along x, which the test expects as 251.
		level.PhysicalPlayer.Rigidbody.position = new Vector3(260.5f, 4, 0);
		UREvents.TrackLevelFailedEvent();

		Dictionary<string, object> failed = Firebase("UR_levelFailed");
		Assert.Equal(251L, failed["Distance"]);
		Assert.Equal(3L, failed["Segment"]);
		Assert.Equal(3, Unity("level_fail")["Segment"]);
	}

	[Fact]
	public void MenuAndStoreEventsReachTheirServices()
	{
		UREvents.TrackTransitionToGame("Normal");
		// An empty game mode is sent as "None".
		UREvents.TrackTransitionToMenu("");
		UREvents.TrackTryoutRide("Bike", "Popup");
		UREvents.TrackTryoutCharacter("Rex", "Popup");
		UREvents.TrackSelectedLockedCharacterOrRide("Zoe");
		UREvents.TrackOpenedChestType(ChestType.Unknown);
		UREvents.TrackClickedSubscriptionPopup(UREvents.C_CLICKED_CLOSE);
		UREvents.TrackShowVideoAdEvent("Start Normal Game");
		UREvents.TrackBoughtItemInPopup("diamonds_100", "Store", PopupEventType.PreviewPopup);
		UREvents.TrackBuyPackPopupClick("1", UREvents.C_CLICKED_PURCHASE, "char_pro", "Menu");
		UREvents.TrackPreviewPackPopupClick("2", UREvents.C_CLICKED_PREVIEW, "", "Menu");
		UREvents.SetCurrentScreen("Store");

		Assert.Equal("Normal", Firebase("UR_trackTransitionToGameplay")["GameMode"]);
		Assert.Equal("None", Firebase("UR_trackTransitionToMenu")["GameMode"]);
		Assert.Equal("Bike", Firebase("UR_tryoutRide")["RideName"]);
		Assert.Equal("Rex", Firebase("UR_tryoutCharacter")["CharacterName"]);
		Assert.Equal("Unkown", Firebase("UR_openedChest")["Chest Type"]);
		Assert.Equal("PreviewPopup", Firebase("UR_boughtItemInPopup")["PopupType"]);
		Assert.Equal("None", Firebase("UR_trackPreviewPackPopup")["ClickedCharacterOrRideId"]);
		// Only these six calls reach Unity, in call order; the transitions, tryouts and chest stay
		// Firebase-only.
		Assert.Equal(new[] { "UR_selectedLockedCharacterOrRide", "UR_subscriptionPopupClick", "UR_showAd", "UR_boughtItemInPopup", "UR_trackBuyPackPopup", "UR_trackPreviewPackPopup" }, AnalyticsEvent.Events.Select(e => e.Name));
		Assert.Equal("Zoe", Unity("UR_selectedLockedCharacterOrRide")["CharacterOrRide"]);
		Assert.Equal("Close Button", Unity("UR_subscriptionPopupClick")["Action"]);
		Assert.Equal("Start Normal Game", Unity("UR_showAd")["Reason"]);
		Assert.Equal("char_pro", Unity("UR_trackBuyPackPopup")["ClickedCharacterOrRideId"]);
		Assert.Equal("Store", FirebaseAnalytics.CurrentScreen);
		// Every Firebase event in this test ends with the user id.
		Assert.All(FirebaseAnalytics.Events, e => Assert.Equal("user-1", e.Parameters.Last().Value));
	}

	[Fact]
	public void ParametersNeedANameAndSendEmptyValuesAsNone()
	{
		var create = typeof(UREvents).GetMethod("GetNewFirebaseParameter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
		// Reflection wraps what the method throws in TargetInvocationException, so the
		// ArgumentNullException for the empty name is found as InnerException.
		var error = Assert.Throws<System.Reflection.TargetInvocationException>(() => create.Invoke(null, new object[] { "", "x" }));
		Assert.IsType<ArgumentNullException>(error.InnerException);

		// A null user id, a null item and the undefined PopupEventType 9 each become "None" in
		// Firebase; on the Unity side the bad popup type becomes an empty string.
		GameController.PlayerData.SpilUserId = null;
		UREvents.TrackBoughtItemInPopup(null, "Store", (PopupEventType)9);
		Assert.Equal(new object[] { "None", "None", "Store", "None" }, FirebaseAnalytics.Events[0].Parameters.Select(p => p.Value));
		Assert.Equal("", Unity("UR_boughtItemInPopup")["PopupType"]);
	}
}
