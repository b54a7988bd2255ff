/*
 * Sends gameplay, economy, tutorial, purchase and popup events to Firebase Analytics, and many of
 * them also to Unity Analytics. Each public method builds Firebase Parameters, mostly through
 * GetNewFirebaseParameter, which turns empty string values into "None". It passes them to
 * LogCustomFirebaseEvent, which appends a user id parameter read from PlayerData and calls
 * FirebaseAnalytics.LogEvent. Methods that also report to Unity put the raw values in a Dictionary
 * afterwards. Every Firebase event reads GameController.Instance through the static properties, so
 * events can only be sent once that instance exists.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Analytics;
using Firebase.Analytics;

/// <summary>
/// All known events within the game
/// </summary>
public static class UREvents
{
    /// <summary>
    /// These pass-through properties re-read GameController.Instance on every access and cache
    /// nothing, so they always reflect the current controller, player data and data sheet.
    /// </summary>
    private static PlayerData PlayerData { get { return GameController.PlayerData; } }
    private static GameController GameController { get { return GameController.Instance; } }
    private static ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

    /// <summary>
    /// Event names. The same constant is used as the Firebase event name and, where a method also
    /// reports to Unity, as the Unity custom event name, so changing one value renames the event in
    /// both streams.
    /// </summary>
    private const string C_LEVELSTART_EVENT = "UR_levelStart";
    private const string C_LEVELQUIT_EVENT = "UR_levelQuit";
    private const string C_LEVELRESTART_EVENT = "UR_levelRestart";
    private const string C_LEVELCOMPLETE_EVENT = "UR_levelComplete";
    private const string C_LEVELFAILED_EVENT = "UR_levelFailed";
    private const string C_EARNCURRENCY_EVENT = "UR_earnVirtualCurrency";
    private const string C_SPENDCURRENCY_EVENT = "UR_spendVirtualCurrency";
    private const string C_TUTORIALSTEP_EVENT = "UR_tutorialStep";
    private const string C_ACHIEVEMENT_EVENT = "UR_unlockAchievement";
    private const string C_IAPPURCHASE_EVENT = "UR_iapPurchase";
    private const string C_IAPRESTORED_EVENT = "UR_iapRestored";
    private const string C_TRACKTRANSITIONTOGAME_EVENT = "UR_trackTransitionToGameplay";
    private const string C_TRACKTRANSITIONTOMENU_EVENT = "UR_trackTransitionToMenu";
    private const string C_TRYOUTRIDE_EVENT = "UR_tryoutRide";
    private const string C_TRYOUTCHARACTER_EVENT = "UR_tryoutCharacter";
    private const string C_SELECTEDCHARORRIDE_EVENT = "UR_selectedLockedCharacterOrRide";
    private const string C_OPENEDCHEST = "UR_openedChest";
    private const string C_SUBSCRIPTIONPOPUP_EVENT = "UR_subscriptionPopupClick";
    private const string C_SHOWAD = "UR_showAd";
    private const string C_TRACKBUYPACKPOPUPEVENT = "UR_trackBuyPackPopup";
    private const string C_TRACKPREVIEWPACKPOPUPEVENT = "UR_trackPreviewPackPopup";
    private const string C_TRACKBOUGHTITEMINPOPUP = "UR_boughtItemInPopup";

    /// <summary>
    /// Parameter keys shared by the Firebase Parameters and the Unity dictionaries, so both
    /// backends use identical key names for the same value.
    /// </summary>
    private const string C_REASON = "Reason";
    private const string C_LOCATION = "Location";
    private const string C_STEP = "Step";
    private const string C_IAP = "iap";
    private const string C_TransactionID = "transactionId";
    private const string C_PurchaseToken = "purchaseToken";
    private const string C_SelectedGender = "selectedCharacterGender";
    private const string C_OriginalTransactionID = "originalTransactionId";
    private const string C_OriginalPurchaseDate = "originalPurchaseDate";
    private const string C_GameMode = "GameMode";
    private const string C_Score = "Score";
    private const string C_Stars = "Stars";
    private const string C_Distance = "Distance";
    private const string C_Segment = "Segment";
    private const string C_CharacterName = "CharacterName";
    private const string C_RideName = "RideName";
    private const string C_ACTION = "Action";
    private const string C_PackID = "PackID";
    private const string C_CLICKEDCHARACTERORRIDE = "ClickedCharacterOrRideId";
    private const string C_POPUPTYPE = "PopupType";
    private const string C_OPTIONALITEMID = "OptionalItemIdentifier";
    private const string C_PARAMETERVIRTUALCURRENCYNAME = "ParameterVirtualCurrencyName";
    private const string C_AMOUNT = "Amount";
    /// <summary>
    /// The only two values sent under selectedCharacterGender by the purchase events.
    /// </summary>
    private const string C_MALE = "male";
    private const string C_FEMALE = "female";

    /// <summary>
    /// Public strings that code outside this class can refer to.
    /// </summary>
    public const string C_CLICKED_CLOSE = "Close Button";
    public const string C_CLICKED_PURCHASE = "Purchase Button";
    public const string C_CLICKED_PREVIEW = "Preview Button";

    public const string C_ACTION_PREVIEW = "Preview Button";

    /// <summary>
    /// TrackBoughtItemInPopup sends these as the PopupType value for the two popup kinds it maps.
    /// </summary>
    public const string C_POPUP_INSTANT = "InstantBuyPopup";
    public const string C_POPUP_PREVIEW = "PreviewPopup";

    /// <summary>
    /// Currency names, used both in the shared static parameters below and in the Unity
    /// dictionaries of the earn and spend events.
    /// </summary>
    private const string C_GOLD = "gold";
    private const string C_DIAMONDS = "diamond";

    /// <summary>
    /// These are built once and reused by every gold or diamond earn and spend event, instead of a
    /// new Parameter being made on each call.
    /// </summary>
    static Parameter parameterCurrencyNameGold = new Parameter(C_PARAMETERVIRTUALCURRENCYNAME, C_GOLD);
    static Parameter parameterCurrencyNameDiamond = new Parameter(C_PARAMETERVIRTUALCURRENCYNAME, C_DIAMONDS);

    /// <summary>
    /// If a reward is earned in gold
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="reason"></param>
    /// <param name="location"></param>
    public static void AddGoldEvent(int amount, string reason, string location)
    {
        // Firebase gets the amount under its standard value key, while Unity gets it under Amount.
        // Reason and location go through the helper, so empty text reads "None" in Firebase, but
        // the dictionary below keeps the raw strings.
        Parameter goldParameter = new Parameter(FirebaseAnalytics.ParameterValue, amount);

        Parameter reasonParameter = GetNewFirebaseParameter(C_REASON, reason);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);

        // The shared gold currency parameter is placed first. LogCustomFirebaseEvent adds the user
        // id after the location.
        LogCustomFirebaseEvent(C_EARNCURRENCY_EVENT, parameterCurrencyNameGold, goldParameter, reasonParameter, locationParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_PARAMETERVIRTUALCURRENCYNAME, C_GOLD);
        parameters.Add(C_REASON, reason);
        parameters.Add(C_AMOUNT, amount);

        AnalyticsEvent.Custom(C_EARNCURRENCY_EVENT, parameters);
    }

    /// <summary>
    /// When spending gold in the game
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="reason"></param>
    /// <param name="location"></param>
    /// <param name="itemId"></param>
    public static void SpendGoldEvent(int amount, string reason, string location, string itemId = "")
    {
        // Firebase receives the reason twice. It goes under the standard item-name key, built
        // directly so no "None" substitution applies, and again under Reason through the helper.
        Parameter reasonparameter = new Parameter(FirebaseAnalytics.ParameterItemName, reason);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter reasonNoGaParameter = GetNewFirebaseParameter(C_REASON, reason);
        Parameter goldParameter = new Parameter(FirebaseAnalytics.ParameterValue, amount);

        // itemId defaults to empty, which the helper turns into "None" on the Firebase side.
        Parameter itemIdParameter = GetNewFirebaseParameter(C_OPTIONALITEMID, itemId);

        LogCustomFirebaseEvent(C_SPENDCURRENCY_EVENT, reasonparameter, parameterCurrencyNameGold, goldParameter, locationParameter, reasonNoGaParameter, itemIdParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_PARAMETERVIRTUALCURRENCYNAME, C_GOLD);
        parameters.Add(C_REASON, reason);
        // In the Unity dictionary an omitted itemId stays an empty string.
        parameters.Add(C_OPTIONALITEMID, itemId);
        parameters.Add(C_AMOUNT, amount);

        AnalyticsEvent.Custom(C_SPENDCURRENCY_EVENT, parameters);
    }

    /// <summary>
    /// Add diamond
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="reason"></param>
    /// <param name="location"></param>
    public static void AddDiamondEvent(int amount, string reason, string location)
    {
        // This mirrors AddGoldEvent. It differs only in using the shared diamond currency
        // parameter and the diamond name in the dictionary.
        Parameter diamondParameter = new Parameter(FirebaseAnalytics.ParameterValue, amount);

        Parameter reasonParameter = GetNewFirebaseParameter(C_REASON, reason);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_EARNCURRENCY_EVENT, parameterCurrencyNameDiamond, diamondParameter, reasonParameter, locationParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_PARAMETERVIRTUALCURRENCYNAME, C_DIAMONDS);
        parameters.Add(C_REASON, reason);
        parameters.Add(C_AMOUNT, amount);

        AnalyticsEvent.Custom(C_EARNCURRENCY_EVENT, parameters);
    }

    /// <summary>
    /// Remove diamond
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="reason"></param>
    /// <param name="location"></param>
    /// <param name="itemId"></param>
    public static void SpendDiamondEvent(int amount, string reason, string location, string itemId = "")
    {
        // This mirrors SpendGoldEvent, with the diamond currency parameter and name in place of
        // gold.
        Parameter reasonparameter = new Parameter(FirebaseAnalytics.ParameterItemName, reason);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter reasonNoGaParameter = GetNewFirebaseParameter(C_REASON, reason);

        Parameter itemIdParameter = GetNewFirebaseParameter(C_OPTIONALITEMID, itemId);
        Parameter diamondParameter = new Parameter(FirebaseAnalytics.ParameterValue, amount);

        LogCustomFirebaseEvent(C_SPENDCURRENCY_EVENT, reasonparameter, parameterCurrencyNameDiamond, diamondParameter, locationParameter, reasonNoGaParameter, itemIdParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_PARAMETERVIRTUALCURRENCYNAME, C_DIAMONDS);
        parameters.Add(C_REASON, reason);
        parameters.Add(C_OPTIONALITEMID, itemId);
        parameters.Add(C_AMOUNT, amount);

        AnalyticsEvent.Custom(C_SPENDCURRENCY_EVENT, parameters);
    }

    /// <summary>
    /// First step in the tutorial
    /// </summary>
    public static void TrackTutorialBegin()
    {
        // Firebase's predefined tutorial-begin event is used here rather than a UR_ constant. Its
        // only parameter is the user id appended by LogCustomFirebaseEvent, which gets a
        // one-element array.
        LogCustomFirebaseEvent(FirebaseAnalytics.EventTutorialBegin);
        AnalyticsEvent.TutorialStart();
    }

    /// <summary>
    /// Last step of the tutorial
    /// </summary>
    public static void TrackTutorialComplete()
    {
        // The Firebase side again carries only the appended user id.
        LogCustomFirebaseEvent(FirebaseAnalytics.EventTutorialComplete);
        AnalyticsEvent.TutorialComplete();
    }

    /// <summary>
    /// Step in tutorial
    /// </summary>
    /// <param name="step"></param>
    public static void TrackTutorialStep(int step)
    {
        // The step goes to Firebase as an integer under Step, and to Unity through its built-in
        // tutorial step event.
        Parameter stepParameter = new Parameter(C_STEP, step);
        LogCustomFirebaseEvent(C_TUTORIALSTEP_EVENT, stepParameter);

        AnalyticsEvent.TutorialStep(step);
    }

    /// <summary>
    /// Achievement unlocked
    /// </summary>
    /// <param name="achievementName"></param>
    public static void TrackUnlockAchievement(string achievementName)
    {
        // This is sent only to Firebase. The achievement name goes under Firebase's achievement id
        // key, and an empty name becomes "None".
        Parameter achievementParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterAchievementId, achievementName);
        LogCustomFirebaseEvent(C_ACHIEVEMENT_EVENT, achievementParameter);
    }

    /// <summary>
    /// Level up
    /// </summary>
    /// <param name="level"></param>
    public static void TrackLevelUp(int level)
    {
        // This is sent only to Firebase, using its predefined level-up event and level key with
        // the integer level.
        Parameter levelParameter = new Parameter(FirebaseAnalytics.ParameterLevel, level);
        LogCustomFirebaseEvent(FirebaseAnalytics.EventLevelUp, levelParameter);
    }

    /// <summary>
    /// Logs a completed purchase together with the gender of the currently selected character skin.
    /// Firebase receives the product id, transaction id, purchase token and gender. The Unity
    /// custom event carries only the product id. Any Sex value other than Male is reported as
    /// female.
    /// </summary>
    public static void TrackIAPPurchaseWithSelectedGender(string iap, string transactionId, string purchaseToken)
    {
        Parameter iapParameter = GetNewFirebaseParameter(C_IAP, iap);
        Parameter transactionParameter = GetNewFirebaseParameter(C_TransactionID, transactionId);
        Parameter purchaseTokenParameter = GetNewFirebaseParameter(C_PurchaseToken, purchaseToken);
        Sex sex = PlayerData.CharacterSkinSelections.GetSelectedGender();
        string genderPurchased = (sex == Sex.Male) ? C_MALE : C_FEMALE;
        Parameter genderParameter = GetNewFirebaseParameter(C_SelectedGender, genderPurchased);

        LogCustomFirebaseEvent(C_IAPPURCHASE_EVENT, iapParameter, genderParameter, transactionParameter, purchaseTokenParameter);
        Dictionary<string, object> parameters = new Dictionary<string, object> { { C_IAP, iap } };
        AnalyticsEvent.Custom(C_IAPPURCHASE_EVENT, parameters);
    }

    /// <summary>
    /// This Firebase-only counterpart handles restored purchases. It reports the original
    /// transaction id and original purchase date where the purchase event sends the token.
    /// </summary>
    public static void TrackIAPRestoredWithSelectedGender(string iap, string originalTransactionId, DateTime originalPurchaseDate)
    {
        Parameter iapParameter = GetNewFirebaseParameter(C_IAP, iap);
        Parameter transactionParameter = GetNewFirebaseParameter(C_OriginalTransactionID, originalTransactionId);
        // Invariant culture keeps the text independent of the device locale. The K specifier
        // appends "Z" for a UTC DateTime, the local offset for a Local one and nothing for
        // Unspecified.
        Parameter purchaseDateParameter = GetNewFirebaseParameter(C_OriginalPurchaseDate, originalPurchaseDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", System.Globalization.CultureInfo.InvariantCulture));
        Sex sex = PlayerData.CharacterSkinSelections.GetSelectedGender();
        string genderPurchased = (sex == Sex.Male) ? C_MALE : C_FEMALE;
        Parameter genderParameter = GetNewFirebaseParameter(C_SelectedGender, genderPurchased);

        LogCustomFirebaseEvent(C_IAPRESTORED_EVENT, iapParameter, genderParameter, transactionParameter, purchaseDateParameter);
    }

    /// <summary>
    /// Reports a level start with the display names of the main selected character and ride, found
    /// in the data sheet by their skin identifiers. If either lookup returns null, that name is
    /// sent empty to Unity and as "None" to Firebase.
    /// </summary>
    public static void TrackLevelStartEvent(GameMode levelType)
    {
        string levelName = GetEventLevelName(levelType);
        string char_Identifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        string ride_Identifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
        DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(char_Identifier);
        DataRide ride = DataSheet.Rides.GetRideByIdentifier(ride_Identifier);
        string characterName = string.Empty;
        string rideName = string.Empty;
        if (character != null)
        {
            characterName = character.name;
        }
        if (ride != null)
        {
            rideName = ride.name;
        }

        Parameter characterNameParameter = GetNewFirebaseParameter(C_CharacterName, characterName);
        Parameter rideNameParameter = GetNewFirebaseParameter(C_RideName, rideName);
        Parameter levelnameParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelName);

        LogCustomFirebaseEvent(C_LEVELSTART_EVENT, levelnameParameter, characterNameParameter, rideNameParameter);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_CharacterName, characterName);
        parameters.Add(C_RideName, rideName);

        // Unity's built-in LevelStart takes the level name as its own argument, so only the
        // character and ride names go in the extra dictionary.
        AnalyticsEvent.LevelStart(levelName, parameters);
    }

    /// <summary>
    /// This uses the same character and ride lookup as TrackLevelStartEvent but reports only to
    /// Firebase.
    /// </summary>
    public static void TrackRestartEvent(GameMode levelType)
    {
        var levelName = GetEventLevelName(levelType);
        string char_Identifier = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
        string ride_Identifier = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
        DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(char_Identifier);
        DataRide ride = DataSheet.Rides.GetRideByIdentifier(ride_Identifier);
        string characterName = string.Empty;
        string rideName = string.Empty;
        if (character != null)
        {
            characterName = character.name;
        }
        if (ride != null)
        {
            rideName = ride.name;
        }

        Parameter characterNameParameter = GetNewFirebaseParameter(C_CharacterName, characterName);
        Parameter rideNameParameter = GetNewFirebaseParameter(C_RideName, rideName);
        Parameter levelnameParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelName);

        LogCustomFirebaseEvent(C_LEVELRESTART_EVENT, levelnameParameter, characterNameParameter, rideNameParameter);
    }

    /// <summary>
    /// This is Firebase-only. The caller supplies the game-mode text, which is not derived from the
    /// GameMode enum.
    /// </summary>
    public static void TrackTransitionToGame(string gameModeType)
    {
        Parameter gameModeTypeParameter = GetNewFirebaseParameter(C_GameMode, gameModeType);

        LogCustomFirebaseEvent(C_TRACKTRANSITIONTOGAME_EVENT, gameModeTypeParameter);
    }

    /// <summary>
    /// This is Firebase-only. It is keyed under GameMode like the transition into gameplay, so the
    /// two events share one parameter name.
    /// </summary>
    public static void TrackTransitionToMenu(string fromGameModeType)
    {
        Parameter fromGameModeTypeParameter = GetNewFirebaseParameter(C_GameMode, fromGameModeType);

        LogCustomFirebaseEvent(C_TRACKTRANSITIONTOMENU_EVENT, fromGameModeTypeParameter);
    }

    public static void TrackLevelQuitEvent()
    {
        // The level name comes from GameController's game mode at call time, not from an argument,
        // so it names whatever mode is current when this runs.
        var levelName = GetEventLevelName(GameController.GameMode);
        Parameter levelnameParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelName);
        LogCustomFirebaseEvent(C_LEVELQUIT_EVENT, levelnameParameter);
        AnalyticsEvent.LevelQuit(levelName);
    }

    /// <summary>
    /// The int cast truncates the score toward zero, so 1234.9 is sent as 1234. starsEarned is 0
    /// when omitted.
    /// </summary>
    public static void TrackLevelCompleteEvent(bool succes, float score, int starsEarned = 0)
    {
        var levelName = GetEventLevelName(GameController.GameMode);
        Parameter levelnameParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelName);

        Parameter scoreParameter = new Parameter(C_Score, (int)score);
        Parameter starsParameter = new Parameter(C_Stars, starsEarned);
        LogCustomFirebaseEvent(C_LEVELCOMPLETE_EVENT, levelnameParameter, scoreParameter, starsParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        
        parameters.Add(C_Score, (int)score);
        parameters.Add(C_Stars, starsEarned);
        AnalyticsEvent.LevelComplete(levelName, parameters);
    }

    public static void TrackLevelFailedEvent()
    {
        var levelName = GetEventLevelName(GameController.GameMode);
        // Distance is measured along the x axis only, from the track's starting position to the
        // player rigidbody's position. A missing TrackManager or player leaves that end at the
        // origin.
        Vector3 startingPosition = Vector3.zero;
        Vector3 finalPosition = Vector3.zero;
        if (TrackManager.Instance != null)
            startingPosition = TrackManager.Instance.GetStartingPosition(null);
        if (LevelManager.Instance != null && LevelManager.Instance.PhysicalPlayer != null)
            finalPosition = LevelManager.Instance.PhysicalPlayer.Rigidbody.position;

        // Worked example: with a start x of 10 and the player at x 255.3, the distance is 245.3.
        // That gives 246 meters by ceiling and segment ceil(2.453) = 3. A player behind the start
        // is clamped to 0, which gives 0 meters and segment 0.
        float distanceTravelled = finalPosition.x - startingPosition.x;
        distanceTravelled = Mathf.Max(0, distanceTravelled);
        int distanceInMeters = Mathf.CeilToInt(distanceTravelled);
        // Segments are 100 units long and counted by ceiling, so 0.5 gives segment 1, 100 gives 1
        // and 100.2 gives 2.
        int sectionLength = 100;
        int segment = Mathf.CeilToInt(distanceTravelled / sectionLength);

        Parameter distanceParameter = new Parameter(C_Distance, distanceInMeters);
        Parameter segmentParameter = new Parameter(C_Segment, segment);
        Parameter levelnameParameter = GetNewFirebaseParameter(FirebaseAnalytics.ParameterLevelName, levelName);

        LogCustomFirebaseEvent(C_LEVELFAILED_EVENT, levelnameParameter, distanceParameter, segmentParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_Distance, distanceInMeters);
        parameters.Add(C_Segment, segment);

        AnalyticsEvent.LevelFail(levelName, parameters);
    }

    public static void TrackTryoutRide(string tryoutRideName, string location)
    {
        Parameter rideNameParameter = GetNewFirebaseParameter(C_RideName, tryoutRideName);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_TRYOUTRIDE_EVENT, rideNameParameter, locationParameter);
    }

    public static void TrackTryoutCharacter(string tryoutCharacterName, string location)
    {
        Parameter characterNameParameter = GetNewFirebaseParameter(C_CharacterName, tryoutCharacterName);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_TRYOUTCHARACTER_EVENT, characterNameParameter, locationParameter);
    }

    /// <summary>
    /// Both backends receive the name under the literal key "CharacterOrRide", which has no
    /// constant.
    /// </summary>
    public static void TrackSelectedLockedCharacterOrRide(string nameOfCharacterOrRide)
    {
        Parameter nameOfCharacterOrRideParameter = GetNewFirebaseParameter("CharacterOrRide", nameOfCharacterOrRide);

        LogCustomFirebaseEvent(C_SELECTEDCHARORRIDE_EVENT, nameOfCharacterOrRideParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("CharacterOrRide", nameOfCharacterOrRide);
        // This calls Analytics.CustomEvent directly, where the currency events use
        // AnalyticsEvent.Custom.
        Analytics.CustomEvent(C_SELECTEDCHARORRIDE_EVENT, parameters);
    }

    /// <summary>
    /// Track what kind of chest has been opened
    /// </summary>
    /// <param name="chestType"></param>
    public static void TrackOpenedChestType(ChestType chestType)
    {
        // Maps the chest enum to a label for a Firebase-only event. Any value not listed leaves
        // typeString empty, which the helper sends as "None".
        string typeString = string.Empty;
        switch (chestType)
        {
            case ChestType.Unknown:
                typeString = "Unkown";
                break;
            case ChestType.Time:
                typeString = "Time";
                break;
            case ChestType.Race:
                typeString = "Race";
                break;
            case ChestType.Bronze:
                typeString = "Bronze";
                break;
            case ChestType.Silver:
                typeString = "Silver";
                break;
            case ChestType.Gold:
                typeString = "Gold";
                break;
        }

        // The literal key contains a space and is not declared among the constants.
        Parameter chestTypeParameter = GetNewFirebaseParameter("Chest Type", typeString);

        LogCustomFirebaseEvent(C_OPENEDCHEST, chestTypeParameter);
    }

    public static void TrackClickedSubscriptionPopup(string actionString)
    {
        // The caller's action text is sent unchanged to both backends, with "None" for empty text
        // only on the Firebase side.
        Parameter actionParameter = GetNewFirebaseParameter(C_ACTION, actionString);

        LogCustomFirebaseEvent(C_SUBSCRIPTIONPOPUP_EVENT, actionParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_ACTION, actionString);
        Analytics.CustomEvent(C_SUBSCRIPTIONPOPUP_EVENT, parameters);
    }

    public static void TrackShowVideoAdEvent(string reason)
    {
        // The reason goes to both backends under Reason. Firebase substitutes "None" for empty
        // text, and Unity keeps it as given.
        Parameter reasonParameter = GetNewFirebaseParameter(C_REASON, reason);

        LogCustomFirebaseEvent(C_SHOWAD, reasonParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_REASON, reason);
        Analytics.CustomEvent(C_SHOWAD, parameters);
    }

    public static void TrackBoughtItemInPopup(string iap, string location, PopupEventType popupType)
    {
        // Popup kinds other than the two handled fall to default and leave popupString empty. That
        // is sent as "None" to Firebase and as an empty string to Unity.
        string popupString = string.Empty;
        switch (popupType)
        {
            case PopupEventType.InstantBuyPopup:
                popupString = C_POPUP_INSTANT;
                break;
            case PopupEventType.PreviewPopup:
                popupString = C_POPUP_PREVIEW;
                break;
            default:
                break;
        }
        Parameter iapParameter = GetNewFirebaseParameter(C_IAP, iap);
        Parameter popupTypeParameter = GetNewFirebaseParameter(C_POPUPTYPE, popupString);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);

        LogCustomFirebaseEvent(C_TRACKBOUGHTITEMINPOPUP, iapParameter, popupTypeParameter, locationParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_IAP, iap);
        parameters.Add(C_POPUPTYPE, popupString);
        parameters.Add(C_LOCATION, location);
        Analytics.CustomEvent(C_TRACKBOUGHTITEMINPOPUP, parameters);
    }

    /// <summary>
    /// Track a clicked action in the buy pack popup
    /// </summary>
    /// <param name="pack"></param>
    /// <param name="clickAction"></param>
    /// <param name="previousClickedRideOrCharacter"></param>
    /// <param name="location"></param>
    public static void TrackBuyPackPopupClick(string pack, string clickAction, string previousClickedRideOrCharacter, string location)
    {
        // The same four keys go to both backends. Empty values appear as "None" only in Firebase,
        // because the dictionary holds the raw arguments.
        Parameter packParameter = GetNewFirebaseParameter(C_PackID, pack);
        Parameter actionParameter = GetNewFirebaseParameter(C_ACTION, clickAction);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter clickedParameter = GetNewFirebaseParameter(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);
        LogCustomFirebaseEvent(C_TRACKBUYPACKPOPUPEVENT, packParameter, actionParameter, locationParameter, clickedParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_PackID, pack);
        parameters.Add(C_ACTION, clickAction);
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);

        Analytics.CustomEvent(C_TRACKBUYPACKPOPUPEVENT, parameters);
    }

    /// <summary>
    /// Track a clicked action in the preview pack popup
    /// </summary>
    /// <param name="pack"></param>
    /// <param name="clickAction"></param>
    /// <param name="previousClickedRideOrCharacter"></param>
    /// <param name="location"></param>
    public static void TrackPreviewPackPopupClick(string pack, string clickAction, string previousClickedRideOrCharacter, string location)
    {
        // The payload matches TrackBuyPackPopupClick, so dashboards can compare the two popups key
        // by key. Only the event name differs.
        Parameter packParameter = GetNewFirebaseParameter(C_PackID, pack);
        Parameter actionParameter = GetNewFirebaseParameter(C_ACTION, clickAction);
        Parameter locationParameter = GetNewFirebaseParameter(C_LOCATION, location);
        Parameter clickedParameter = GetNewFirebaseParameter(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);
        LogCustomFirebaseEvent(C_TRACKPREVIEWPACKPOPUPEVENT, packParameter, actionParameter, locationParameter, clickedParameter);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(C_PackID, pack);
        parameters.Add(C_ACTION, clickAction);
        parameters.Add(C_LOCATION, location);
        parameters.Add(C_CLICKEDCHARACTERORRIDE, previousClickedRideOrCharacter);

        Analytics.CustomEvent(C_TRACKPREVIEWPACKPOPUPEVENT, parameters);
    }

    /// <summary>
    /// Getting event level name
    /// </summary>
    /// <param name="levelType"></param>
    /// <returns></returns>
    private static string GetEventLevelName(GameMode levelType)
    {
        // The default label shares the Normal branch, so any mode not listed yields "Level " plus
        // the selected index, for example "Level 3" for index 3. That index is read from
        // PlayerData at call time.
        switch (levelType)
        {
            default:
            case GameMode.Normal:
                return "Level " + PlayerData.selectedLevelIndex;
            case GameMode.Multiplayer:
                return "Multiplayer";
            case GameMode.UserCreated:
                return "User Created";
            case GameMode.DailyChallenge:
                return "Daily Challenge";
        }
    }

    public static void SetCurrentScreen(string screenName)
    {
        // Null is passed as the screen class override, so only the name is set. The log line
        // appears only when GameController's debug flag is on.
        FirebaseAnalytics.SetCurrentScreen(screenName, null);
        if (GameController.debugMessagesActive)
        {
            Debug.Log("Setting screen to : " + screenName);
        }
    }

    /// <summary>
    /// Replacement for FirebaseAnalytics.LogEvent that adds the user id
    /// </summary>
    /// <param name="eventName"></param>
    /// <param name="parameters"></param>
    public static void LogCustomFirebaseEvent(string eventName, params Parameter[] parameters)
    {
        // The user id is appended after the caller's parameters, so every event logged through
        // here carries it. That includes events that pass no parameters, which end up with a
        // one-element array. It reads PlayerData, so GameController.Instance must exist.
        Parameter spilUserIdParameter = GetNewFirebaseParameter("spil_user_id", PlayerData.SpilUserId);

        // A new array one slot longer is filled, which leaves the caller's params array
        // unmodified.
        Parameter[] spilIdParameters = new Parameter[parameters.Length + 1];
        for (int i = 0; i < parameters.Length; i++)
        {
            spilIdParameters[i] = parameters[i];
        }
        spilIdParameters[parameters.Length] = spilUserIdParameter;

        FirebaseAnalytics.LogEvent(eventName, spilIdParameters);
    }

    /// <summary>
    /// Always use this function to create a parameter
    /// </summary>
    /// <param name="parameterName"></param>
    /// <param name="parameterValue"></param>
    /// <returns></returns>
    private static Parameter GetNewFirebaseParameter(string parameterName, string parameterValue)
    {
        // A null or empty name throws ArgumentNullException, so every key passed in must be
        // non-empty.
        if (string.IsNullOrEmpty(parameterName))
        {
            throw new System.ArgumentNullException();
        }
        if (string.IsNullOrEmpty(parameterValue))
        {
            // Null or empty values are replaced so the parameter is still sent with a visible
            // placeholder rather than blank text.
            parameterValue = "None";
        }
        return new Parameter(parameterName, parameterValue);
    }
}
