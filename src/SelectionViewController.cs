using SpilGames.Unity.Base.SDK;
using UnityEngine;

// The level selection screen: it holds the start controller and the try-out popups.
public class SelectionViewController : ViewController
{
	[SerializeField]
	private SelectionStartController startController;
	[SerializeField]
	private GameObject tryOutRecommendedRidePopup;
	[SerializeField]
	private GameObject tryOutRecommendedCharacterPopup;

	private bool isVideoAvailable;

	// The start button follows the ad's availability.
	public bool IsVideoAvailable
	{
		get { return isVideoAvailable; }
		set
		{
			isVideoAvailable = value;
			startController.UpdateStartButton(value);
		}
	}

	private void Awake()
	{
		startController.Init(this);
	}

	private void OnEnable()
	{
		SpilAds.RequestAvailable(enumAdType.RewardVideo, (bool available) => { IsVideoAvailable = available; });
	}

	public void ShowTryOutRecommendedRide()
	{
		tryOutRecommendedRidePopup.SetActive(true);
	}

	public void ShowTryOutRecommendedCharacter()
	{
		tryOutRecommendedCharacterPopup.SetActive(true);
	}
}
