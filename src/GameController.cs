using UnityEngine;
using UnityEngine.SceneManagement;

// Holds the data sheet and the player, and starts the game modes and their scenes.
public class GameController : Singleton<GameController>
{
	public static PlayerData PlayerData;
	public static ParsedDataSheet DataSheet;
	public static bool debugMessagesActive;

	public GameMode GameMode;

	private void Awake()
	{
		DataSheet = JsonUtility.FromJson<ParsedDataSheet>(TRResources.Load<TextAsset>("DataSheet").text);
		// A new player starts with the sheet's first character and ride selected.
		PlayerData = new PlayerData();
		PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier = DataSheet.Characters.rows[0].identifier;
		PlayerData.RideSkinSelections.mainSelectedSkin.identifier = DataSheet.Rides.rows[0].identifier;
	}

	public void InitializeNormalGameMode()
	{
		GameMode = GameMode.Normal;
	}

	public void InitializeMultiplayerGameMode()
	{
		GameMode = GameMode.Multiplayer;
	}

	public void InitializeDailyChallengeGameMode()
	{
		GameMode = GameMode.DailyChallenge;
	}

	public void InitializeUserCreatedGameMode()
	{
		GameMode = GameMode.UserCreated;
	}

	public void StartCampaignGameFromMenu()
	{
		SceneManager.LoadScene("Game");
	}

	/// <summary>
	/// The flags tell how the menu asks for the scene (showAd is false for the no-ad start); the
	/// scene itself is loaded the same way.
	/// </summary>
	public void LoadUserCreatedScene(bool fromMenu, bool withTransition, bool showAd)
	{
		SceneManager.LoadScene("UserCreated");
	}

	public void LoadGameEditorScene(bool fromMenu, bool withTransition)
	{
		SceneManager.LoadScene("LevelEditor");
	}
}
