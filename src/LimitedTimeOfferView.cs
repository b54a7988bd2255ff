using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//Sets the limited time offer button with a given packid to visible.
public class LimitedTimeOfferView : MonoBehaviour
{
  // Sets visibility of the first and second pack button. NOTE: only one can be visible at the same time
  [SerializeField] private IAPPackView packButtonView1;
  [SerializeField] private IAPPackView packButtonView2;
  // Sets the visibility of the store button
  [SerializeField] private IAPStoreView storeButtonView;
  // Shown when none of the limited time offers is shown
  [SerializeField] private IAPPackView fallbackPackbuttonView;

  [Header("External elements")]
  // Set the pack popup that opens when a limited time pack button is clicked
  [SerializeField] private IAPPackView packItemPopup;
  [SerializeField] private bool showPackOffer1 = true;
  [SerializeField] private bool showPackOffer2 = true;
  [SerializeField] private bool showStore = true;

  /// <summary>
  /// -1 means no pack id was found for the limited offer key; Start and the routine log an error on
  /// it.
  /// </summary>
  private int packId1 = -1;
  private int packId2 = -1;
  /// <summary>
  /// int.MinValue marks "no fallback chosen yet"; OnEnable replaces it, and the routine shows no
  /// fallback while it stays unset.
  /// </summary>
  private int packIdFallback = int.MinValue;
  private string iapToShow = string.Empty;

  [SerializeField] private IAPStoreView storeItemPopup;


  private PlayerData PlayerData
  {
    get
    {
      return GameController.PlayerData;
    }
  }
  private ParsedDataSheet DataSheet
  {
    get
    {
      return GameController.DataSheet;
    }
  }

  public bool IsShowing
  {
    get
    {
      return packButtonView1.IsShowing || packButtonView2.IsShowing || storeButtonView.IsShowing;
    }
  }

  private void Start()
  {
    packButtonView1.gameObject.SetActive(false);
    packButtonView2.gameObject.SetActive(false);
    storeButtonView.gameObject.SetActive(false);
    fallbackPackbuttonView.gameObject.SetActive(false);
    //Set the pack ids by the limited_offer_pack_1 and limited_offer_pack_2 keys in the IapPacks tab of the datasheet
    packId1 = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_1");
    packId2 = DataSheet.IAPPacks.GetPackIdByLimitedOfferKey("limited_offer_pack_2");
    //Set the store iap by the limited_offer_diamonds key in the StoreItems tab of the datasheet
    iapToShow = DataSheet.StoreItems.GetStoreIAPByLimitedOffeyKey("limited_offer_diamonds");
    //Log error if iapToShow is not set
    if (string.IsNullOrEmpty(iapToShow))
    {
      Debug.LogError("No iapToShow has been set, Please verify that het STOREITEMS tab in the datasheet has been set up correctly. ");
    }

    //Log error if packid1 is not set
    if (packId1 == -1)
    {
      Debug.LogError("No packid 1 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
    }
    //Log error if packid2 is not set
    if (packId2 == -1)
    {
      Debug.LogError("No packid 2 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
    }
  }
  /// <summary>
  /// Sets the fallback pack id based on the selected gender when the view is enabled
  /// </summary>
  private void OnEnable()
  {
    //If the selected gender is not female show the boy fallback pack by default
    if (PlayerData.CharacterSkinSelections.GetSelectedGender() == Sex.Female)
    {
      packIdFallback = DataSheet.Settings.GetInt("limited_time_is_over_girl_pack_id");
    }
    else
    {
      packIdFallback = DataSheet.Settings.GetInt("limited_time_is_over_boy_pack_id");
    }
  }
  /// <summary>
  /// Shows the buttons when the tutorial is finished
  /// </summary>
  public void ShowButtons()
  {
    // Only -1 counts as a finished tutorial; any other state leaves the buttons untouched.
    if (TutorialManager.TutorialState != -1)
    {
      return;
    }
    PackHighlightEffect.SetHighlightEffect(true);
    if (!gameObject.activeSelf)
    {
      gameObject.SetActive(true);
    }
    // The routine runs unless all three buttons are already showing.
    if (!packButtonView1.IsShowing
     || !packButtonView2.IsShowing
     || !storeButtonView.IsShowing)
    {
      StartCoroutine(ShowTimedPackRoutine());
    }
  }
  /// <summary>
  /// Shows the limited time offer buttons whose offers are still on cooldown, else the fallback pack button
  /// </summary>
  private IEnumerator ShowTimedPackRoutine()
  {
    // Waits one frame so the view activated in ShowButtons is live before any child button is
    // shown or hidden.
    yield return null;
    bool packOffer1IsShown = false;//is it being shown.
    bool packOffer2IsShown = false;//is it being shown.
    bool packStoreIsShown = false;//is it being shown.

    //Is the first pack still on cooldown and showPackOffer1 true.
    if (showPackOffer1 && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_1"))
    {
      if (packId1 == -1)//if no pack 1 has been configured break the code and log error
      {
        Debug.LogError("No packid 1 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
        // Stops the whole routine, so the later offers and the fallback are not evaluated on this
        // pass.
        yield break;
      }


      // A pack counts as owned if it was bought directly or all of its contents were bought
      // another way.
      if (!PlayerData.Packs.DidBuyPack(packId1) && !PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packId1)))
      {
        packButtonView1.ShowPurchaseButton(packId1);//Show the first pack button
      }
      else if (packButtonView1.IsShowing)//if already showing hide it
      {
        packButtonView1.Hide();//hide the first purchase button
      }
      // Marks the slot as taken even when the pack is owned and its button was hidden, which keeps
      // the fallback hidden while the timer runs.
      packOffer1IsShown = true;
    }
    else if (packButtonView1.IsShowing)//if its not on cooldown and showing it hide it
    {
      packButtonView1.Hide();//always hide the first purchasebutton
    }

    //Is the second pack still on cooldown
    if (showPackOffer2 && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_pack_2"))
    {
      if (packId2 == -1)//if no pack 2 has been configured break the code and log error
      {
        Debug.LogError("No packid 2 has been set, Please verify that het IAPPACKS tab in the datasheet has been set up correctly. ");
        yield break;
      }
      //if the pack and its contents have not been bought show the pack view
      if (!PlayerData.Packs.DidBuyPack(packId2) && !PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packId2)))
      {
        packButtonView2.ShowPurchaseButton(packId2);//show the second pack button
      }
      else if (packButtonView2.IsShowing)//if already showing hide it
      {
        packButtonView2.Hide();//hide the second purchase button
      }
      packOffer2IsShown = true;

    }
    else if (packButtonView2.IsShowing)//if its not on cooldown and showing it hide it
    {
      packButtonView2.Hide();//always hide the second purchase button
    }


    if (showStore && PlayerData.CooldownTimes.IsOnCooldown("limited_offer_diamonds"))
    {
      if (string.IsNullOrEmpty(iapToShow))
      {
        Debug.LogError("No iapToShow has been set, Please verify that het STOREITEMS tab in the datasheet has been set up correctly. ");
        yield break;
      }
      storeButtonView.ShowPurchaseButton(iapToShow, true);
      packStoreIsShown = true;
    }
    else if (storeButtonView.IsShowing)//if its not on cooldown and showing it hide it
    {
      storeButtonView.Hide();//always hide the store button
    }

    // The fallback appears only when no timed offer is running.
    if (!packOffer1IsShown && !packOffer2IsShown && !packStoreIsShown)
    {
      if (packIdFallback == int.MinValue)
      {
        yield break;
      }

      // An owned fallback is hidden rather than offered again.
      if (PlayerData.Packs.DidBuyPack(packIdFallback) || PlayerData.Packs.DidPlayerBuyPackContents(DataSheet.IAPPacks.GetById(packIdFallback)))
      {
        fallbackPackbuttonView.Hide();
        yield break;
      }

      fallbackPackbuttonView.ShowPurchaseButton(packIdFallback);
    }
  }
  /// <summary>
  /// Hides the buttons and the game object
  /// </summary>
  public void Hide()
  {
    if (packButtonView1.IsShowing)
      packButtonView1.Hide();

    if (packButtonView2.IsShowing)
      packButtonView2.Hide();

    if (storeButtonView.IsShowing)
      storeButtonView.Hide();
    // Deactivating the object also stops any running ShowTimedPackRoutine.
    gameObject.SetActive(false);
  }
  /// <summary>
  /// When for limited time offer pack 1 is clicked show the pack
  /// </summary>
  public void OnOpenPack1PopupClicked()
  {
    // The string is the source label passed to the popup with the pack id.
    packItemPopup.ShowPurchaseButton(packId1, "Bottom Limited Offer Buttons");
  }
  /// <summary>
  /// When for limited time offer pack 2 is clicked show the pack
  /// </summary>
  public void OnOpenPack2PopupClicked()
  {
    packItemPopup.ShowPurchaseButton(packId2, "Bottom Limited Offer Buttons");
  }
  /// <summary>
  /// When the fallback offer pack is clicked show the pack
  /// </summary>
  public void OnOpenFallbackPackPopupClicked()
  {
    packItemPopup.ShowPurchaseButton(packIdFallback, "Bottom Limited Offer Buttons");

  }

  public void OnOpenStorePopupClicked()
  {
    storeItemPopup.ShowPurchaseButton(iapToShow, true);
  }

}
