using System.Collections;
using GameBalance;
using GameContent;
using UnityEngine;
using UnityEngine.UI;

// Show player stat progression as a series of blocks. MyCharacterWindow.
[System.Serializable]
public class StatBlocksContainer : MonoBehaviour
{
	[Header("Texts")]
	[SerializeField]
	private Text textStatName;
	[SerializeField]
	private Text textExtraValue;
	[SerializeField]
	private Text textUpgradePrice;
	[SerializeField]
	private Text textEnoughValue;
	[SerializeField]
	private Text textMissingValue;
	[Header("Groups")]
	[SerializeField]
	private CanvasGroup goldPriceGroup;
	[Header("Images")]
	[SerializeField]
	private Image enoughStat;
	[SerializeField]
	private Image extraStat;
	[SerializeField]
	private Image missingStat;
	[SerializeField]
	private Image maximumStatImage;
	[Header("Gameobjects")]
	[SerializeField]
	private GameObject objectUpgradeNotOwned;
	[SerializeField]
	private GameObject objectUpgradeOwned;
	[SerializeField]
	private GameObject objectUpgradeMax;
	[SerializeField]
	private GameObject objectUpgradeNotMax;
	[SerializeField]
	private GameObject objectUpgradeFree;
	[SerializeField]
	private GameObject objectRecommendedAlert;

	private Coroutine fillingBlocksRoutine;


	/// <summary>
	/// Does nothing while inactive in the hierarchy, because a coroutine cannot be started on an
	/// inactive object.
	/// </summary>
	public void UpdateBlocks(string statName, int statSelected, int statRecommended, bool playerOwned, bool showAsFree)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// Name
		if (textStatName != null)
		{
			textStatName.text = statName;
		}

		// Reset the blocks
		enoughStat.fillAmount = 0;
		extraStat.fillAmount = 0;
		missingStat.fillAmount = 0;
		if (textEnoughValue != null)
		{
			textEnoughValue.text = 0.ToString();
		}
		if (textExtraValue != null)
		{
			textExtraValue.text = 0.ToString();
		}
		if (textMissingValue != null)
		{
			textMissingValue.text = 0.ToString();
		}
		if (objectRecommendedAlert != null)
		{
			objectRecommendedAlert.SetActive(false);
		}

		// Update the cost of the next upgrade
		if (textUpgradePrice != null)
		{
			// An int.MaxValue cost is shown as 0.
			int cost = GameController.DataSheet.StatUpgrades.GetGoldCostForUpgrade(statSelected + 1);
			if (cost == int.MaxValue)
			{
				cost = 0;
			}

			textUpgradePrice.text = cost.ToString();
		}

		if (objectUpgradeNotOwned != null)
		{
			// Character/ride is not owned by the player
			objectUpgradeNotOwned.SetActive(!playerOwned);
		}
		if (objectUpgradeOwned != null)
		{
			// Character/ride is owned by the player
			objectUpgradeOwned.SetActive(playerOwned);
		}
		if (objectUpgradeMax != null)
		{
			// Ride is the max level
			objectUpgradeMax.SetActive(!showAsFree && statSelected >= 20);
		}
		if (objectUpgradeNotMax != null)
		{
			// Ride is not at the max level
			objectUpgradeNotMax.SetActive(!showAsFree && statSelected < 20);
		}
		if (objectUpgradeFree != null)
		{
			// Ride is advertisement rewarded
			objectUpgradeFree.SetActive(showAsFree);
		}

		if (goldPriceGroup != null)
		{
			goldPriceGroup.alpha = !showAsFree ? 1.0f : 0.0f;
		}

		// Fill the stat blocks
		if (fillingBlocksRoutine != null)
		{
			StopCoroutine(fillingBlocksRoutine);
			fillingBlocksRoutine = null;
		}

		fillingBlocksRoutine = StartCoroutine(UpdateBlocksRoutine(statSelected, statRecommended));
	}

	/// <summary>
	/// Fills up to 20 blocks of 0.05 each, so all 20 blocks make a full bar of 1.0. Blocks below
	/// the selected value are enough (within the recommended range) or extra (above it); blocks
	/// above the selected value but below the recommended one are missing. For example, selected 3
	/// and recommended 5 gives 3 enough blocks and 2 missing, for a fill of 0.25.
	/// </summary>
	private IEnumerator UpdateBlocksRoutine(int statSelected, int statRecommended)
	{
		yield return CoroutineUtil.WaitForSecondsRealtime(0.1f);

		bool isMissing = false;
		float currentFillAmount = 0;

		// Go thru each stat block and fill them in with the correct values
		for (int a = 0; a < 20; a++)
		{
			bool statIsEnough = false;
			bool statIsExtra = false;
			bool statIsMissing = false;

			// Determine the state
			int val = statSelected - a;
			if (val <= 0)
			{
				if (a < statRecommended)
				{
					statIsMissing = true;
				}
			}
			else if (a >= statRecommended)
			{
				statIsExtra = true;
			}
			else
			{
				statIsEnough = true;
			}

			// The first block that is neither owned nor recommended ends the fill.
			if (!statIsEnough && !statIsExtra && !statIsMissing)
			{
				break;
			}
			currentFillAmount += 0.05f;

			if (statIsEnough)
			{
				SetTextValue((a + 1).ToString(), true, false, false);
				enoughStat.fillAmount = currentFillAmount;
			}
			else if (statIsExtra)
			{
				SetTextValue((a + 1).ToString(), false, true, false);
				extraStat.fillAmount = currentFillAmount;
			}
			else if (statIsMissing)
			{
				SetTextValue((a + 1).ToString(), false, false, true);
				missingStat.fillAmount = currentFillAmount;
				isMissing = true;
			}
			yield return CoroutineUtil.WaitForSecondsRealtime(0.025f);
		}

		// Check the recommended blocks, and hide or show them depending on missing blocks
		if (objectRecommendedAlert != null)
		{
			objectRecommendedAlert.SetActive(isMissing);
		}
	}

	/// <summary>
	/// Same toggles as UpdateBlocks, with video availability in place of showAsFree.
	/// </summary>
	public void UpdateAdAvailability(int statSelected, bool playerOwned, bool isVideoAvailable)
	{
		if (objectUpgradeNotOwned != null)
		{
			// Character/ride is not owned by the player
			objectUpgradeNotOwned.SetActive(!playerOwned);
		}
		if (objectUpgradeOwned != null)
		{
			// Character/ride is owned by the player
			objectUpgradeOwned.SetActive(playerOwned);
		}
		if (objectUpgradeMax != null)
		{
			// Ride is the max level
			objectUpgradeMax.SetActive(!isVideoAvailable && statSelected >= 20);
		}
		if (objectUpgradeNotMax != null)
		{
			// Ride is not at the max level
			objectUpgradeNotMax.SetActive(!isVideoAvailable && statSelected < 20);
		}
		if (objectUpgradeFree != null)
		{
			// Ride is advertisement rewarded
			objectUpgradeFree.SetActive(isVideoAvailable);
		}
				
		if (goldPriceGroup != null)
		{
			goldPriceGroup.alpha = !isVideoAvailable ? 1.0f : 0.0f;
		}
	}

	private void SetTextValue(string val, bool enough, bool extra, bool missing)
	{
		// Values are only shown when all three texts are assigned.
		if (textEnoughValue == null || textExtraValue == null || textMissingValue == null)
		{
			return;
		}
		
		textEnoughValue.gameObject.SetActive(enough);
		textExtraValue.gameObject.SetActive(extra);
		textMissingValue.gameObject.SetActive(missing);
		if (enough)
		{
			textEnoughValue.text = val;
		}
		else if (extra)
		{
			textExtraValue.text = val;
		}
		else if (missing)
		{
			textMissingValue.text = val;
		}
	}
}
