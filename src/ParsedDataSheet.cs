using System;
using System.Collections.Generic;
using GameBalance;
using GameContent;

// The game's data sheet: each tab a list of rows, loaded from Resources/DataSheet.json.
[Serializable]
public class ParsedDataSheet
{
	public Characters Characters;
	public Rides Rides;
	public Levels Levels;
	public Settings Settings;
	public IAPPacks IAPPacks;
	public StoreItems StoreItems;
	public StatUpgrades StatUpgrades;
	public General General;
	public DailyChallengeLeagues DailyChallengeLeagues;
}

[Serializable]
public class DataCharacter
{
	public string identifier;
	public string name;
	public int goldUnlockLevel;
	public Sex gender;
	public int stat;
}

[Serializable]
public class DataRide
{
	public string identifier;
	public string name;
	public int goldUnlockLevel;
	public int stat;
}

namespace GameContent
{
	[Serializable]
	public class Characters
	{
		public List<DataCharacter> rows;

		public DataCharacter GetCharacterByIdentifier(string identifier)
		{
			return rows.Find(r => r.identifier == identifier);
		}

		/// <summary>
		/// The character's stat is at least the level's recommended one; answers whenMissing when
		/// the character or the level is not in the sheet.
		/// </summary>
		public bool CheckRecommendedStats(string identifier, int levelIndex, bool whenMissing)
		{
			DataCharacter character = GetCharacterByIdentifier(identifier);
			DataLevel level = GameController.DataSheet.Levels.GetLevel(levelIndex);
			if (character == null || level == null)
			{
				return whenMissing;
			}
			return character.stat >= level.recommendedCharacterStat;
		}
	}

	[Serializable]
	public class Rides
	{
		public List<DataRide> rows;

		public DataRide GetRideByIdentifier(string identifier)
		{
			return rows.Find(r => r.identifier == identifier);
		}

		// As Characters.CheckRecommendedStats, with the level's recommended ride stat.
		public bool CheckRecommendedStats(string identifier, int levelIndex, bool whenMissing)
		{
			DataRide ride = GetRideByIdentifier(identifier);
			DataLevel level = GameController.DataSheet.Levels.GetLevel(levelIndex);
			if (ride == null || level == null)
			{
				return whenMissing;
			}
			return ride.stat >= level.recommendedRideStat;
		}
	}

	[Serializable]
	public class DataLevel
	{
		public int recommendedCharacterStat;
		public int recommendedRideStat;
		public string recommendedRide;
		public string recommendedMaleCharacter;
		public string recommendedFemaleCharacter;
	}

	// One row a level, in level index order.
	[Serializable]
	public class Levels
	{
		public List<DataLevel> rows;

		// The level's row, null past the sheet.
		public DataLevel GetLevel(int index)
		{
			return index >= 0 && index < rows.Count ? rows[index] : null;
		}

		public string GetRecommendedRideById(int index)
		{
			return rows[index].recommendedRide;
		}

		public string GetRecommendedMaleCharacterById(int index)
		{
			return rows[index].recommendedMaleCharacter;
		}

		public string GetRecommendedFemaleCharacterById(int index)
		{
			return rows[index].recommendedFemaleCharacter;
		}
	}

	[Serializable]
	public class DataSetting
	{
		public string key;
		public string value;
	}

	[Serializable]
	public class Settings
	{
		public List<DataSetting> rows;

		// The setting's value, empty when missing.
		public string Get(string key)
		{
			DataSetting setting = rows.Find(r => r.key == key);
			return setting != null ? setting.value : string.Empty;
		}

		public int GetInt(string key)
		{
			return int.Parse(Get(key));
		}

		public bool GetBool(string key)
		{
			return Get(key) == "true";
		}
	}

	[Serializable]
	public class DataIAPPack
	{
		public int id;
		public string titleKey;
		public string iap;
		// The iap whose price is shown struck through as the pack's old price.
		public string iapOldPrice;
		public string limitedOfferKey;
		public string limitedOfferIap;
		public List<string> characters;
		public List<string> rides;
	}

	[Serializable]
	public class IAPPacks
	{
		public List<DataIAPPack> rows;

		public DataIAPPack GetById(int id)
		{
			return rows.Find(r => r.id == id);
		}

		// The id of the pack with that limited offer key, -1 when none.
		public int GetPackIdByLimitedOfferKey(string key)
		{
			DataIAPPack pack = rows.Find(r => r.limitedOfferKey == key);
			return pack != null ? pack.id : -1;
		}
	}

	[Serializable]
	public class DataStoreItem
	{
		public string category;
		public int value;
		public string description;
		public int costDiamonds;
		public int costGold;
		public string iap;
		public string limitedOfferKey;
		public string limitedOfferIap;
		public string discount;
	}

	[Serializable]
	public class StoreItems
	{
		public List<DataStoreItem> rows;

		// The iap of the item with that limited offer key, null when none.
		public string GetStoreIAPByLimitedOffeyKey(string key)
		{
			DataStoreItem item = rows.Find(r => r.limitedOfferKey == key);
			return item != null ? item.iap : null;
		}
	}

	[Serializable]
	public class RewardData
	{
		public int goldAmount;
	}

	[Serializable]
	public class DataGeneral
	{
		public string id;
		public RewardData rewardData;
	}

	[Serializable]
	public class General
	{
		public List<DataGeneral> rows;

		public DataGeneral GetById(string id)
		{
			return rows.Find(r => r.id == id);
		}
	}
}

namespace GameBalance
{
	[Serializable]
	public class DataStatUpgrade
	{
		public int level;
		public int goldCost;
	}

	[Serializable]
	public class StatUpgrades
	{
		public List<DataStatUpgrade> rows;

		// The gold an upgrade to that stat level costs, int.MaxValue past the last row.
		public int GetGoldCostForUpgrade(int level)
		{
			DataStatUpgrade upgrade = rows.Find(r => r.level == level);
			return upgrade != null ? upgrade.goldCost : int.MaxValue;
		}
	}

	[Serializable]
	public class DataLeague
	{
		public League league;
		public int ante;
	}

	[Serializable]
	public class DailyChallengeLeagues
	{
		public List<DataLeague> rows;

		// The gold a daily challenge race in that league costs, -1 when the league has no ante.
		public int GetAnteAmountForLeague(League league)
		{
			DataLeague row = rows.Find(r => r.league == league);
			return row != null ? row.ante : -1;
		}
	}
}
