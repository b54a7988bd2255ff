/*
 * Chooses which start button the level selection view shows, and starts the chosen game mode when
 * one is pressed. Init must run first. Until it does, every refresh and start call returns early.
 * UpdateDisplay records the selection type and recomputes the buttons. The recommended-stat result
 * and the daily challenge ante are cached for the click handlers. A click may play a rewarded
 * video, charge the ante, or open a try-out popup. The selected mode launches only once, because
 * ignoreButtons latches.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SpilGames.Unity.Base.SDK;
using UnityEngine;

// Controller script for start button and stats display in the level selection view.
public class SelectionStartController : MonoBehaviour
{
	#region Suclasses

	/// <summary>
	/// Wraps one button object so a missing reference is skipped instead of being dereferenced.
	/// </summary>
	[System.Serializable]
	public class StartButton
	{
		public GameObject gameObject;


		public void UpdateValues(bool activeState)
		{
			if (gameObject != null)
			{
				gameObject.SetActive(activeState);
			}
		}
	}

	#endregion

	[Header("Start buttons")]
	[SerializeField]
	private StartButton startGreenNormal;
	[SerializeField]
	private StartButton startGreenVideo;
	[SerializeField]
	private StartButton startRedNormal;
	[SerializeField]
	private StartButton startRedVideo;
	[SerializeField]
    private StartButton startDailyChallengeGold;
	[Header("External elements")]
	[SerializeField]
	private SelectWorldViewController selectWorldViewController;
	[SerializeField]
    private IAPInstantBuyCurrencyPopupView instantBuyCurrencyPopup;

	private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
	private PlayerData PlayerData { get { return GameController.PlayerData; } }
	private GameController GameController { get { return Singleton<GameController>.Instance; } }

	/// <summary>
	/// Cached by UpdateStartButton and read by OnStartLevelButtonClicked to decide whether to offer
	/// a recommended ride or character.
	/// </summary>
	private bool hasRecommendedStats;
	private bool charRecommended;
	private bool rideRecommended;
    /// <summary>
    /// Set to -1 when no ante applies. Otherwise it holds the gold charged to enter the daily
    /// challenge.
    /// </summary>
    private int dailyChallengeAnteAmount = -1;

	/// <summary>
	/// Set once a start begins so repeated clicks cannot launch the mode twice. In this class only
	/// ShowWorldViewController clears it.
	/// </summary>
	private bool ignoreButtons;

	private SelectionViewController selectionViewController;
	/// <summary>
	/// Set only through UpdateDisplay. It drives both the button choice and which game mode a start
	/// launches.
	/// </summary>
	private LevelSelectionType currentType;


	public void Init(SelectionViewController selectionViewController)
	{
		this.selectionViewController = selectionViewController;
	}

	/// <summary>
	/// Applies overrides in order to the recommended-stats flag and the video flag, then activates
	/// exactly one button. An ante in daily challenge mode always wins and shows the gold button.
	/// Otherwise the green or red colour follows the stats, and the video variant follows the video
	/// flag. Example: stats not recommended and a video available gives startRedVideo.
	/// </summary>
	public void UpdateStartButton(bool isVideoAvailable)
	{
		if (selectionViewController == null)
		{
			return;
		}

		string characterId = PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
		string rideId = PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
		charRecommended = DataSheet.Characters.CheckRecommendedStats(characterId, PlayerData.selectedLevelIndex, true);
		rideRecommended = DataSheet.Rides.CheckRecommendedStats(rideId, PlayerData.selectedLevelIndex, true);
        dailyChallengeAnteAmount = DataSheet.DailyChallengeLeagues.GetAnteAmountForLeague(Singleton<DailyChallengeController>.Instance.League);

		hasRecommendedStats = charRecommended && rideRecommended;
		// Modes other than normal, daily challenge and endless never show the red "not
		// recommended" buttons.
		if (currentType != LevelSelectionType.Normal && currentType != LevelSelectionType.DailyChallenge && currentType != LevelSelectionType.Endless)
		{
			hasRecommendedStats = true;
		}

		// For free normal ad run, free start and cost of free start, only apply for normal game and when not an editor level
		bool personalizedAdsEnabled = DataSheet.Settings.GetBool("show_watch_ad_start_level_button")
			&& SpilAds.HasPersonalizedAdsEnabled;
		// Free starts without an ad apply only while the counter is under the configured count.
		// Example: with a count of 3 and a counter of 2, the video button is suppressed. With a
		// counter of 3 it can appear.
		if (currentType != LevelSelectionType.LevelEditorCreate && !PlayerData.purchasedAnyIAP && personalizedAdsEnabled)
		{
			// Check if they should get the free start, otherwise set the flag back to false
			string numberOfTimesToShow = DataSheet.Settings.Get("ad_normal_playforfree_count");
            // This default of 5 is used when the setting is empty. A setting that fails to parse
            // leaves 0, so the counter never drops below it and no free start is granted.
            int numberOfTimes = 5;
			if (!string.IsNullOrEmpty(numberOfTimesToShow))
			{
				int.TryParse(numberOfTimesToShow, out numberOfTimes);
			}

			if (PlayerData.normalFreeStartCounter < numberOfTimes)
			{
				// Disable the video button, this makes the free run without any ads playable
				isVideoAvailable = false;
			}
		}
		if (PlayerData.purchasedAnyIAP)
		{
			isVideoAvailable = false;
		}

        bool hasDailyChallengeAnteToBePaid = (currentType == LevelSelectionType.DailyChallenge && dailyChallengeAnteAmount != -1);

        // During the tutorial the player is never warned about stats and is never offered a video.
        if (TutorialManager.TutorialState != -1)
		{
			hasRecommendedStats = true;
			isVideoAvailable = false;
		}

		if (!personalizedAdsEnabled)
		{
			isVideoAvailable = false;
		}

		// Reset start buttons
		startGreenNormal.UpdateValues(false);
		startGreenVideo.UpdateValues(false);
		startRedNormal.UpdateValues(false);
		startRedVideo.UpdateValues(false);
        startDailyChallengeGold.UpdateValues(false);

        if (hasDailyChallengeAnteToBePaid)
        {
            startDailyChallengeGold.UpdateValues(true);
        }
        else
        {
            // Set active state for one of the buttons
            startGreenNormal.UpdateValues(hasRecommendedStats && !isVideoAvailable);
            startGreenVideo.UpdateValues(hasRecommendedStats && isVideoAvailable);
            startRedNormal.UpdateValues(!hasRecommendedStats && !isVideoAvailable);
            startRedVideo.UpdateValues(!hasRecommendedStats && isVideoAvailable);
        }
	}

    private void ShowInstantBuyDiamondsPopup(int nrOfDiamonds)
    {
        if (instantBuyCurrencyPopup != null)
        {
            instantBuyCurrencyPopup.ShowBuyDiamondsPopup(nrOfDiamonds);
        }
    }

	#region Action triggers

	/// <summary>
	/// The type must be stored before the refresh, because UpdateStartButton reads currentType.
	/// </summary>
	public void UpdateDisplay(LevelSelectionType levelSelectedType, bool forced)
	{
		currentType = levelSelectedType;

		if (selectionViewController != null)
		{
			UpdateStartButton(selectionViewController.IsVideoAvailable);
		}
	}

	public void OnStartLevelButtonVideoClicked()
	{
		OnStartLevelButtonClicked(true); // watchVideo
	}

	public void OnStartLevelButtonNormalClicked()
	{
		OnStartLevelButtonClicked(false); // watchVideo
	}

    /// <summary>
    /// Charges the ante by adding a negative gold amount. If the add fails, the buy-gold popup
    /// opens and the level does not start. That popup can in turn open the diamonds popup. With no
    /// ante, the level starts directly.
    /// </summary>
    public void OnStartDailyChallengeWithGoldButtonClicked()
    {
        if (dailyChallengeAnteAmount != -1)
        {
            // Remove gold for daily challenge type ante
            if (!PlayerData.Currencies.AddGold(-dailyChallengeAnteAmount, "Daily Challenge Ante",
                "DailyChallenge", string.Empty, true, true))
            {
                instantBuyCurrencyPopup.ShowBuyGoldPopup(dailyChallengeAnteAmount, ShowInstantBuyDiamondsPopup);
                return;
            }
            else
            {
                SpilWalletUtil.SendWalletEvent("Daily Challenge Ante");
            }
        }

        OnStartLevelButtonClicked(false);
    }

    /// <summary>
    /// Checks run in this order: rewarded video, the daily forced try-out, the recommended-stats
    /// popups, then the launch. A video defers everything to OnStartWithFreeVideoWatched.
    /// skipRecommendedStatsCheck lets that callback bypass both popups.
    /// </summary>
    public void OnStartLevelButtonClicked(bool watchVideo, bool skipRecommendedStatsCheck = false)
	{
		if (selectionViewController == null)
		{
			return;
		}

		if (watchVideo && selectionViewController.IsVideoAvailable)
		{
			// The ad placement name is logged right after the show request. Modes without a case
			// here log an empty placement.
			SpilAds.Show(enumAdType.RewardVideo, OnStartWithFreeVideoWatched);
			string placement = string.Empty;
			switch (currentType)
			{
				case LevelSelectionType.Normal:
					placement = "Start Normal Game";
					break;
				case LevelSelectionType.Endless:
					placement = "Start Endless Game";
					break;
                case LevelSelectionType.DailyChallenge:
                    placement = "Start Daily Challenge Race";
                    break;
				default:
					break;
			}
			UREvents.TrackShowVideoAdEvent(placement);
			FabricEvents.LogShowVideoAdEvent(placement);
			return;
		}

		// The forced try-out fires when the normal race start count is a multiple of the
		// configured frequency. Example: with frequency 3, counts 3 and 6 show it. A frequency of
		// -1 disables it.
		if (!skipRecommendedStatsCheck)
		{
			int showFrequency = DataSheet.Settings.GetInt("show_forced_recommended_ride_or_character_after_levels");
			bool showForcedController = false;

			// Check if we should show the popup for forced try out of recommended character, but not if it is disabled using the setting, or today already done by the player
			if (showFrequency != -1 && !PlayerData.HasUsedForcedTryoutToday)
			{
				string maleId = DataSheet.Settings.Get("forced_recommended_ride_or_character_male");
				string femaleId = DataSheet.Settings.Get("forced_recommended_ride_or_character_female");

				// If the player already has any of these unlocked, don't show and act as if they already used the popup for today
				bool hasRideUnlocked = PlayerData.RideUnlocks.HasUnlocked(maleId) || PlayerData.RideUnlocks.HasUnlocked(femaleId);
				bool hasCharacterUnlocked = PlayerData.CharacterUnlocks.HasUnlocked(maleId) || PlayerData.CharacterUnlocks.HasUnlocked(femaleId);

				// If either configured id is already unlocked as a ride or a character, the popup
				// is skipped.
				if (!hasRideUnlocked && !hasCharacterUnlocked)
				{
					showForcedController = PlayerData.NumberOfTimesStartedNormalRace % showFrequency == 0;
				}
			}

			if (showForcedController)
			{
				selectionViewController.ShowTryOutRecommendedCharacter();
				return;
			}


			// If player has not chosen a character or ride that has the recommended stats, show that popup
			if (!hasRecommendedStats)
			{
				Sex genderType = PlayerData.CharacterSkinSelections.GetSelectedGender();
				string recommendedRideId = DataSheet.Levels.GetRecommendedRideById(PlayerData.selectedLevelIndex);
				string recommendedCharId = (genderType == Sex.Male ?
											DataSheet.Levels.GetRecommendedMaleCharacterById(PlayerData.selectedLevelIndex) :
											DataSheet.Levels.GetRecommendedFemaleCharacterById(PlayerData.selectedLevelIndex));

				bool hasRideUnlocked = PlayerData.RideUnlocks.GetRideById(recommendedRideId) != null;
				bool hasCharacterUnlocked = PlayerData.CharacterUnlocks.GetCharacterById(recommendedCharId) != null;
				// The ride popup takes priority over the character popup. Each popup is offered
				// only when that item is not recommended and the level's recommended one is not
				// yet unlocked.
				if (!rideRecommended && !hasRideUnlocked)
				{
					selectionViewController.ShowTryOutRecommendedRide();
					return;
				}
				else if (!charRecommended && !hasCharacterUnlocked)
				{
					selectionViewController.ShowTryOutRecommendedCharacter();
					return;
				}
			}
		}

		if (ignoreButtons)
		{
			return;
		}
		// The latch is set only after every popup branch has returned, so declining a popup leaves
		// the buttons usable.
		ignoreButtons = true;

        // Add the watched free ride to the currect counter value
        if (currentType != LevelSelectionType.LevelEditorCreate)
        {
            // Counts starts toward the free-start limit read in UpdateStartButton.
            PlayerData.normalFreeStartCounter++;
        }

        switch (currentType)
		{
			case LevelSelectionType.Normal:
				GameController.InitializeNormalGameMode();
				GameController.StartCampaignGameFromMenu();
				break;
			case LevelSelectionType.Endless:
				GameController.InitializeMultiplayerGameMode();
				GameController.StartCampaignGameFromMenu();
				break;
			case LevelSelectionType.DailyChallenge:
				GameController.InitializeDailyChallengeGameMode();
				GameController.StartCampaignGameFromMenu();
				break;
			case LevelSelectionType.UserCreated:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadUserCreatedScene(true, true, true);
				break;
			case LevelSelectionType.UserCreatedNoAd:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadUserCreatedScene(true, true, false);
				break;
			case LevelSelectionType.LevelEditorCreate:
				GameController.InitializeUserCreatedGameMode();
				ShowWorldViewController();
				break;
			case LevelSelectionType.LevelEditorEdit:
				GameController.InitializeUserCreatedGameMode();
				GameController.LoadGameEditorScene(true, true);
				break;
		}
	}

	/// <summary>
	/// Clears ignoreButtons so the editor-create flow can start again later. The push is skipped
	/// while navigation is mid-transition.
	/// </summary>
	public void ShowWorldViewController()
	{
		ignoreButtons = false;
		if (selectWorldViewController != null && selectionViewController.NavigationController != null && !selectionViewController.NavigationController.IsInTransition)
		{
			selectionViewController.NavigationController.PushViewController(selectWorldViewController, true);
		}
	}

	/// <summary>
	/// On success the counter is reset and the level restarts without the stats checks. The launch
	/// then increments the counter, so it ends at 1. On failure the video flag is cleared, and for
	/// players without a purchase it is re-requested asynchronously.
	/// </summary>
	private void OnStartWithFreeVideoWatched(bool success)
	{
		if (success)
		{
			if (currentType != LevelSelectionType.LevelEditorCreate)
			{
				// Reset the counter
				PlayerData.normalFreeStartCounter = 0;
			}
			
			// Start level without any showing the recommend TryOut popup
			OnStartLevelButtonClicked(watchVideo: false, skipRecommendedStatsCheck: true);
		} else {
			if (selectionViewController != null) {
				selectionViewController.IsVideoAvailable = false;
			}
			if (!PlayerData.purchasedAnyIAP) {
				SpilAds.RequestAvailable(enumAdType.RewardVideo, (bool success2) => {
					if (selectionViewController != null) {
						selectionViewController.IsVideoAvailable = success2;
					}
				});
			}
		}
	}

	#endregion
}
