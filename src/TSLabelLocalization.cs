using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Simple localization component defaults don't change unless LocalizeAutomatically is false
/// </summary>
[RequireComponent(typeof(Text))]
public class TSLabelLocalization : MonoBehaviour
{

  [SerializeField] private string key = string.Empty;//the localization key


  [SerializeField] private int fontIndex;//Set font based on language set in localization file 

  [SerializeField] private int maxCharacters;//max characters when localization is disabled
  [SerializeField] private bool forceUppercase;//force the text to uppercase

  [SerializeField] private bool localizeAutomatically = true;//localize the text automatically add else do manually

  [SerializeField] private bool automagicallyGetTextComponent = true;//get the text component on validate

  [SerializeField] private Text text;//the wanted text component

  private TSLocalization TSLocalization;

  void Start()
  {
    TSLocalization = TSLocalization.Instance;
    if (!TSLocalization.IsLocalizationEnabled)
    {
      return;
    }
    //find te text component
    if (text == null)
      text = gameObject.GetComponent<Text>();
    //return error if text cannot be found
    if (text == null)
    {
      Debug.LogError("Could not find Text component on object named: " + name);
      return;
    }

    //if new language has been set, change the text and font to the new language.
    TSLocalization.OnLocalizationUpdated += UpdateText;
    // While the languages still load, the update above sets the text and font once they are set.
    if (!TSLocalization.IsLanguagesSet)
      return;

    //If the translation key variable is set, Set the text using the given key
    if (!string.IsNullOrEmpty(key))
      SetText(text, key);
    //Set font based on language set in localization file.
    if (fontIndex > -1)
    {
      SetLabelFont(text);
    }
  }

  void OnValidate()
  {
    if (automagicallyGetTextComponent && text == null)
      text = GetComponent<Text>();
  }

  void OnDestroy()
  {
    if (TSLocalization != null)
    {
      TSLocalization.OnLocalizationUpdated -= UpdateText;
    }
  }
  //When language changed. Set the font and the text with the key
  void UpdateText()
  {
    if (!TSLocalization.IsLocalizationEnabled)
    {
      return;
    }

    SetLabelFont(text);

    if (text != null && !string.IsNullOrEmpty(key))
      SetText(text, key);
  }
  //If localization is not enabled it sets the clamped key as text
  //else, when localizing automatically, it sets the translation of the key as text
  private void SetText(Text text, string key)
  {
    // When localization is off, the key itself is shown, cut to maxCharacters.
    if (!TSLocalization.IsLocalizationEnabled)
    {
      var result = ClampText(key);

      if (forceUppercase)
        result = result.ToUpper();
      text.text = result;
      return;
    }

    // When localizeAutomatically is false, the text is left for other code to set.
    if (localizeAutomatically)
    {
      var result = TSLocalization.GetTranslation(key);

      if (forceUppercase)
        result = result.ToUpper();
      text.text = result;
    }
  }
  //Keep the text within the maxCharacters. 
  private string ClampText(string text)
  {
    // With maxCharacters left at 0, any non-empty key is cut to an empty string.
    if (text.Length > maxCharacters)
    {
      Debug.LogWarning("Translation is larger than the maximum amount of characters! Cutting off text, the key = " + key);
      text = text.Substring(0, maxCharacters);
    }

    return text;
  }
  //Set font based on language set in localization file
  private void SetLabelFont(Text text)
  {
    // Fonts are cached per size, so labels with the same fontSize share one font instance.
    var font = TSLocalization.GetFont(text.fontSize);

    if (font == null)
      return;

    text.font = font;
  }
}
