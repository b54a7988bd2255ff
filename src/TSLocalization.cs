using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TSLocalization : Singleton<TSLocalization>
{
  public static bool IsLocalizationEnabled = true;

  public delegate void TSLocalizationUpdateHandler();
  public event TSLocalizationUpdateHandler OnLocalizationUpdated;

  public LocalizationSettings settings;

  public bool isInitialized { get; private set; }

  public string localizationFileName = "Localization/";

  LanguageSetting activeLanguageSetting;
  /// <summary>
  /// The dictionary ignores case, and keys are also stored without spaces and in lower case.
  /// </summary>
  Dictionary<string, ParsedLocalizationRow> activeLocalizationRows = new Dictionary<string, ParsedLocalizationRow>(StringComparer.OrdinalIgnoreCase);

  static string currentLocalizationIdentifier;
  static bool useTestLocalization;

  public bool IsFallbackLanguage { get; private set; }

  void Awake()
  {
    // Loads only when no language is active yet, so a singleton that is already set up keeps its
    // data.
    if (activeLanguageSetting == null || string.IsNullOrEmpty(activeLanguageSetting.name) || activeLocalizationRows == null)
    {
      StartCoroutine(InitLocalization());
    }
  }

  internal void SetLocalization(string languageString)
  {
    currentLocalizationIdentifier = languageString;
  }

  //Gets the localization from a file that is set in the LocalizationSettings.
  private IEnumerator InitLocalization()
  {
    IsFallbackLanguage = false;
    //If there are no localization setting in it load it from the right file
    if (settings == null)
    {
      var resourceLoad = TRResources.LoadAsync("Localization/LocalizationSettings", typeof(LocalizationSettings));
      while (!resourceLoad.isDone)
        yield return null;
      settings = resourceLoad.asset as LocalizationSettings;
    }
    //if still not set then log error
    if (settings == null)
    {
      Debug.LogError("The localization settings script object is not set");
      yield break;
    }
    //if the currentLocalizationIdentifier is set load that localization
    var languageString = currentLocalizationIdentifier;
    if (!string.IsNullOrEmpty(languageString))
    {
      // A language chosen earlier takes priority over the system language.
      StartCoroutine(LoadLocalization(languageString, (bool succes) =>
      {
      }));
      yield break;
    }

    //otherwise decide what language to use by the system language and then load it. (this always runs when starting the game)
    var systemLanguage = Application.systemLanguage;

    //generic chinese is treated as simplified chinese
    if (systemLanguage == SystemLanguage.Chinese)
    {
      systemLanguage = SystemLanguage.ChineseSimplified;
    }

    // The first entry is the default when the system language is Unknown or has no match; the list
    // must not be empty.
    var setting = settings.languageSettings[0];

    if (systemLanguage != SystemLanguage.Unknown)
    {
      var fallback = settings.languageSettings.Find(l => l.unityRepresentative == systemLanguage);
      //found matching language
      if (fallback != null)
      {
        setting = fallback;
      }
      else
      {
        // Records that the system language had no entry and the default is used instead.
        IsFallbackLanguage = true;
      }
    }

    //load the right language and send callback if found
    if (setting != null)
    {
      languageString = setting.languageString;
      StartCoroutine(LoadLocalization(languageString, (bool succes) =>
     {
       if (succes)
       {
         SetLocalization(languageString);
       }
     }));
    }
  }

  // ! Called in the start. or called to load the new languagefile
  // Loads a given languagestring. 
  public IEnumerator LoadLocalization(string languageString, System.Action<bool> callback)
  {//for if no language is set
    if (string.IsNullOrEmpty(languageString))
    {
      Debug.LogError("No language string has been set in the localization!");
      callback(false);
      yield break;
    }
    //In case that the Localization settings are still empty log error
    if (settings == null)
    {
      Debug.LogError("The localization setting script object is not set");
      callback(false);
      yield break;
    }
    //if the active language setting is already the given language do not read again
    if (activeLanguageSetting != null && activeLanguageSetting.languageString == languageString)
    {
      callback(true);
      yield break;
    }
    //check to find if the selected language is in the languageSettings collection
    var languageSetting = settings.languageSettings.Find(l => l.languageString == languageString);

    //if the languageSetting is empty log error cant load language settings
    if (languageSetting == null)
    {
      Debug.LogError("Could not load language settings for given language string: " + languageString);
      callback(false);
      yield break;
    }
    //used to find the right asset based on the language string. Wait until the asset loader is done loading the localization file
    var fileName = localizationFileName + languageString.Replace("-", string.Empty).ToLower();


    var localizationLoadingRequest = TRResources.LoadAsync<TextAsset>(fileName);
    while (!localizationLoadingRequest.isDone)
    {
      yield return null;
    }
    //convert loaded file to a text asset
    var localizationAsset = localizationLoadingRequest.asset as TextAsset;
    // if the readed file is empty log an error
    if (localizationAsset == null)
    {
      Debug.LogError("LocalizationData: Could not load localization data. Name: " + fileName);
      callback(false);
      yield break;
    }
    DaltavikLocalizationData currentLocalization = null;
    //If the file is found parse the text as json
    try
    {
      currentLocalization = JsonUtility.FromJson<DaltavikLocalizationData>(localizationAsset.text);
    }
    catch (Exception e)
    {
      Debug.LogException(e);
    }
    //error if it cant convert to json
    if (currentLocalization == null)
    {
      Debug.LogError("Could not convert the asset text to DaltavikLocalizationData");
      callback(false);
      yield break;
    }
    //if it can convert the text asset set the locale settings
    activeLanguageSetting = languageSetting;
    activeLocalizationRows.Clear();
    //fill the active localisation data with the key par to the read out value
    for (int i = 0; i < currentLocalization.CONTENT.Count; i++)
    {
      var row = currentLocalization.CONTENT[i];
      //log warning if a row has no key
      if (string.IsNullOrEmpty(row.translationKey))
      {
        Debug.LogWarning("TSLocalization: data row has null \"stringName\"! Skipping entry");
        continue;
      }
      //readout key and value and add them to the list
      var key = row.translationKey.Replace(" ", string.Empty).ToLower();
      if (activeLocalizationRows.ContainsKey(key))
        continue;
      activeLocalizationRows.Add(key, row);

    }
    //invoke the delegate. used to set the font or in the case of String.Instance the pack information
    if (OnLocalizationUpdated != null)
      OnLocalizationUpdated();

    callback(true);
    //if it made it this far the loading is finished and the isInitialized bool by the instance can be set to true
    isInitialized = true;
  }

  //does the feeding of strings 
  string GetTranslationInternal(string key, bool emptyStringIfNotExists = false)
  {
    if (string.IsNullOrEmpty(key))
      return string.Empty;

    var keyClamped = key.Replace(" ", string.Empty).ToLower();
    //if emptyStringIfNotExists is true the default is an empty string, else the key
    var result = emptyStringIfNotExists ? string.Empty : keyClamped;

    if (IsLanguagesSet)
    {
      if (activeLocalizationRows.ContainsKey(keyClamped))
      {
        result = activeLocalizationRows[keyClamped].Get(emptyStringIfNotExists);
      }
      else
      {
        Debug.LogWarning("Localization: No translation found for key '" + keyClamped + "'");
      }
    }

    // Test mode masks every string with asterisks the length of the raw key.
    if (useTestLocalization)
    {
      var testString = new char[key.Length];
      for (var i = 0; i < testString.Length; i++)
        testString[i] = '*';
      result = new string(testString);
    }
    //return the default or the translation
    return result;
  }
  //Public script returning translation strings for the instance
  // ! PUBLIC CALLED
  public static string GetTranslation(string key, bool emptyStringIfNotExists = false)
  {
    //get the translation from the instance
    return Instance.GetTranslationInternal(key, emptyStringIfNotExists);
  }

  //Loads fonts based on settings. Is triggered by the localizationLabel AKA all fonts in the game
  public Font GetFont(int fontSize)
  {
    if (!IsLanguagesSet)
      return null;
    //if the loadedfonts in the settings already contain the font return it
    if (activeLanguageSetting.loadedFonts.ContainsKey(fontSize))
    {
      return activeLanguageSetting.loadedFonts[fontSize];
    }

    //based on the build platform it is running on pick which fonts can be used
    var fonts = new List<string>();
    if (Application.platform == RuntimePlatform.Android)
    {
      fonts = activeLanguageSetting.useDefaultAndroidFonts;
    }
    else if (Application.platform == RuntimePlatform.IPhonePlayer)
    {
      fonts = activeLanguageSetting.useDefaultiOSFonts;
    }
    else
    {
      fonts = activeLanguageSetting.useDefaultStandard;
    }

    var osFontString = string.Empty;
    //if the collection is not empty check to see if the internal os fonts includes the useDefaults list. If true use the first true for the font file
    if (fonts != null && fonts.Count > 0)
    {
      //this collection is a InternalOSFont list
      var systemFonts = new List<string>(Font.GetOSInstalledFontNames());
      for (var i = 0; i < fonts.Count; i++)
      {
        if (systemFonts.Contains(fonts[i]))
        {
          osFontString = fonts[i];
          break;
        }
      }
    }

    //if an os font was found create it
    if (!string.IsNullOrEmpty(osFontString))
    {
      var osFont = Font.CreateDynamicFontFromOSFont(osFontString, fontSize);
      // Created at the requested size, so each size gets its own OS font.
      activeLanguageSetting.loadedFonts.Add(fontSize, osFont);
    }
    else //if no os font has been found add the generic font
    {
      // May cache a null font when the setting has none, and labels then keep their current font.
      activeLanguageSetting.loadedFonts.Add(fontSize, activeLanguageSetting.font);
    }
    //return the font
    return activeLanguageSetting.loadedFonts[fontSize];
  }

  // ! PUBLIC CALLED

  //Gets all the loaded languages
  public List<LanguageSetting> AllLanguagesNames
  {
    get
    {
      if (settings == null)
        return new List<LanguageSetting>();
      return settings.languageSettings;
    }
  }

  //Gets the currentlanguage.
  public LanguageSetting CurrentLanguage
  {
    get
    {
      return activeLanguageSetting;
    }
  }
  public bool IsLanguagesSet
  {
    get
    {
      if (settings == null)
        return false;


      if (activeLanguageSetting == null)
        return false;

      if (activeLocalizationRows == null || activeLocalizationRows.Count == 0)
        return false;

      return true;
    }
  }

  // ! PUBLIC CALLED
  public int GetLanguageIndex(string languageName)
  {
    var languagesNames = AllLanguagesNames;
    for (int i = 0; i < languagesNames.Count; i++)
    {
      if (languagesNames[i].name == languageName)
        return i;
    }
    return -1;
  }
  public string GetNextLanguage(int currentLanguage)
  {
    var languagesNames = AllLanguagesNames;
    // Wraps from the last entry to the first, and a negative index also goes to the first.
    if (currentLanguage >= languagesNames.Count - 1)
      currentLanguage = -1;

    return languagesNames[++currentLanguage].name;
  }
  public string GetPreviousLanguage(int currentLanguage)
  {
    var languagesNames = AllLanguagesNames;

    // Wraps from the first entry to the last.
    if (currentLanguage <= 0)
      currentLanguage = languagesNames.Count;

    return languagesNames[--currentLanguage].name;
  }
}
