using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using GameContent;

// The player's state.
[Serializable]
public class PlayerData
{
	public CharacterSkinSelections CharacterSkinSelections = new CharacterSkinSelections();
	public SkinSelections RideSkinSelections = new SkinSelections();
	public CharacterUnlocks CharacterUnlocks = new CharacterUnlocks();
	public RideUnlocks RideUnlocks = new RideUnlocks();
	public Experience Experience = new Experience();
	public Currencies Currencies = new Currencies();
	public CooldownTimes CooldownTimes = new CooldownTimes();
	public Packs Packs = new Packs();
	public ObscuredInt selectedLevelIndex;
	public bool purchasedAnyIAP;
	public int normalFreeStartCounter;
	public bool HasUsedForcedTryoutToday;
	public int NumberOfTimesStartedNormalRace;
	public string SpilUserId;
}

[Serializable]
public class SkinSelection
{
	public ObscuredString identifier;
}

[Serializable]
public class SkinSelections
{
	public SkinSelection mainSelectedSkin = new SkinSelection();
}

[Serializable]
public class CharacterSkinSelections : SkinSelections
{
	// The selected character's gender from the data sheet.
	public Sex GetSelectedGender()
	{
		return GameController.DataSheet.Characters.GetCharacterByIdentifier(mainSelectedSkin.identifier).gender;
	}
}

[Serializable]
public class Unlock
{
	public string identifier;
}

[Serializable]
public class Unlocks
{
	public List<Unlock> unlocks = new List<Unlock>();

	public bool HasUnlocked(string identifier)
	{
		return Get(identifier) != null;
	}

	protected Unlock Get(string identifier)
	{
		return unlocks.Find(u => u.identifier == identifier);
	}
}

[Serializable]
public class CharacterUnlocks : Unlocks
{
	public Unlock GetCharacterById(string identifier)
	{
		return Get(identifier);
	}
}

[Serializable]
public class RideUnlocks : Unlocks
{
	public Unlock GetRideById(string identifier)
	{
		return Get(identifier);
	}
}

[Serializable]
public class Experience
{
	public int PlayerLevel = 1;
}

[Serializable]
public class Currencies
{
	public int gold;

	/// <summary>
	/// False, and no change, when the gold would fall below zero. With sendEvent the change goes to
	/// analytics: earned gold, or spent gold as a positive amount. The player is kept in memory
	/// here, so save has nothing to do.
	/// </summary>
	public bool AddGold(int amount, string reason, string location, string itemId, bool sendEvent, bool save)
	{
		if (gold + amount < 0)
		{
			return false;
		}
		gold += amount;
		if (sendEvent)
		{
			if (amount < 0)
			{
				UREvents.SpendGoldEvent(-amount, reason, location, itemId);
			}
			else
			{
				UREvents.AddGoldEvent(amount, reason, location);
			}
		}
		return true;
	}
}

[Serializable]
public class CooldownTimes
{
	public List<string> keys = new List<string>();
	// The end of each key's cooldown, in UTC ticks.
	public List<long> endTimes = new List<long>();

	public bool IsOnCooldown(string key)
	{
		int index = keys.IndexOf(key);
		return index != -1 && DateTime.UtcNow.Ticks < endTimes[index];
	}
}

[Serializable]
public class Packs
{
	public List<int> boughtPackIds = new List<int>();

	public bool DidBuyPack(int id)
	{
		return boughtPackIds.Contains(id);
	}

	// Every character and ride of the pack is unlocked; false for a pack with none.
	public bool DidPlayerBuyPackContents(DataIAPPack pack)
	{
		PlayerData player = GameController.PlayerData;
		return pack.characters.Count + pack.rides.Count > 0
			&& pack.characters.TrueForAll(player.CharacterUnlocks.HasUnlocked)
			&& pack.rides.TrueForAll(player.RideUnlocks.HasUnlocked);
	}
}
