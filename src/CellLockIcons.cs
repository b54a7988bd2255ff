/*
 * Shows or hides an unlock-level badge on a skin selection cell. SetValues looks up the character
 * or ride's gold unlock level and the player's unlocks. The badge appears only when the item is
 * still locked and the player's level is below that unlock level.
 */
using GameContent;
using UnityEngine;
using UnityEngine.UI;

// Used for displaying locks for SkinSelectionView.
public class CellLockIcons : MonoBehaviour
{
	[SerializeField]
	private Text textUnlockLevel;
	[SerializeField]
	private GameObject objectLevelContainer;

	private PlayerData PlayerData { get { return GameController.PlayerData; } }
	private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }

	/// <summary>
	/// A pack-exclusive cell skips the lookup, so levelNeeded stays 0 and the badge is hidden. An
	/// unknown identifier is treated the same way. Example: levelNeeded 10, player level 7, not
	/// unlocked: the badge shows "10". At player level 10 it is hidden.
	/// </summary>
	public void SetValues(IdentifierType type, string identifier, bool isPackExclusiveCell)
	{
		int levelNeeded = 0;
		bool hasUnlocked = false;
		bool isLocked = false;

		if (!isPackExclusiveCell)
		{
			switch (type)
			{
				case IdentifierType.Character:
					DataCharacter character = DataSheet.Characters.GetCharacterByIdentifier(identifier);
					if (character != null)
					{
						levelNeeded = character.goldUnlockLevel;
						hasUnlocked = PlayerData.CharacterUnlocks.GetCharacterById(identifier) != null;
					}
					break;

				case IdentifierType.Ride:
					DataRide ride = DataSheet.Rides.GetRideByIdentifier(identifier);
					if (ride != null)
					{
						levelNeeded = ride.goldUnlockLevel;
						hasUnlocked = PlayerData.RideUnlocks.GetRideById(identifier) != null;
					}
					break;

			}
		}

		// A zero unlock level means the item has no level requirement.
		isLocked = levelNeeded > 0;
		if (hasUnlocked)
        {
			// If the player has unlocked it, hide the level lock
			objectLevelContainer.SetActive(false);
        }
		else if (isLocked && levelNeeded > PlayerData.Experience.PlayerLevel)
		{
			objectLevelContainer.SetActive(true);
			textUnlockLevel.text = levelNeeded.ToString();
		}
		else
		{
			objectLevelContainer.SetActive(false);			
		}
	}
}
