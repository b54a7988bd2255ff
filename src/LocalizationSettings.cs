/*
 * Asset that lists the selectable languages. Each LanguageSetting pairs a language string and a
 * system language with a fallback font, per-platform OS font name lists and a cache of fonts keyed
 * by size.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "TSLocalization/Test", fileName = "LocalizationTest")]
[System.Serializable]
public class LocalizationSettings : ScriptableObject
{
  public List<LanguageSetting> languageSettings = new List<LanguageSetting>();
}

[System.Serializable]
public class LanguageSetting
{
  public string name;
  public string languageString;

  public Font font;
  public SystemLanguage unityRepresentative = SystemLanguage.Unknown;

  public List<string> useDefaultAndroidFonts = new List<string>();
  public List<string> useDefaultiOSFonts = new List<string>();
  public List<string> useDefaultStandard = new List<string>();

  /// <summary>
  /// Filled at runtime with one font per requested size.
  /// </summary>
  [HideInInspector]
  public Dictionary<int, Font> loadedFonts = new Dictionary<int, Font>();
}
