/*
 * Holds localization rows in two shapes. DaltavikLocalizationData is a parsed file: a CONTENT list
 * of ParsedLocalizationRow entries, each with one key and one translated value.
 * DaltavikLocalizationRow keeps one column per language and picks a column by the active
 * LanguageSetting. Both Get methods fall back to the row's key when no text exists, and both cut
 * text to a positive lengthRestriction.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DaltavikLocalizationData
{
  public List<ParsedLocalizationRow> CONTENT;
}

[System.Serializable]
public class ParsedLocalizationRow
{
  public string translationKey;
  public int lengthRestriction;

  public string value;

  /// <summary>
  /// A null or empty value gives translationKey, or an empty string when emptyStringIfNotExists is
  /// set. A positive lengthRestriction trims the text, so "Settings" with 4 becomes "Sett". Zero or
  /// less keeps any length.
  /// </summary>
  public string Get(bool emptyStringIfNotExists = false)
  {
    var result = value ?? string.Empty;

    if (string.IsNullOrEmpty(result) && !emptyStringIfNotExists)
      return translationKey;

    if (lengthRestriction > 0 && result.Length > lengthRestriction)
      result = result.Substring(0, lengthRestriction);

    return result;
  }
}

[System.Serializable]
public class DaltavikLocalizationRow
{
  public string stringName;
  public int lengthRestriction;
  public string enus;
  public string engb;
  public string nlnl;
  public string frfr;
  public string dede;
  public string eses;
  public string ptbr;
  public string itit;
  public string svse;
  public string plpl;
  public string ruru;
  public string enid;
  public string jpjp;
  public string koko;
  public string chinesecn;

  public string trtr;
  public string zhtw;

  /// <summary>
  /// Only an exact languageString match selects a column. Unknown strings return stringName even
  /// when emptyStringIfNotExists is set. Unlike ParsedLocalizationRow, only null counts as missing
  /// here, so an empty column returns an empty string.
  /// </summary>
  public string Get(LanguageSetting activeLanguageSetting, bool emptyStringIfNotExists = false)
  {
    var result = string.Empty;
    switch (activeLanguageSetting.languageString)
    {
      case "en-US":
        result = enus;
        break;
      case "en-GB":
        result = engb;
        break;
      case "nl-NL":
        result = nlnl;
        break;
      case "fr-FR":
        result = frfr;
        break;
      case "de-DE":
        result = dede;
        break;
      case "es-ES":
        result = eses;
        break;
      case "pt-BR":
        result = ptbr;
        break;
      case "it-IT":
        result = itit;
        break;
      case "sv-SE":
        result = svse;
        break;
      case "pl-PL":
        result = plpl;
        break;
      case "ru-RU":
        result = ruru;
        break;
      case "en-ID":
        result = enid;
        break;
      case "jp-JP":
        result = jpjp;
        break;
      case "ko-KO":
        result = koko;
        break;
      case "CHINESE-CN":
        result = chinesecn;
        break;
      case "tr-TR":
        result = trtr;
        break;
      case "zh-TW":
        result = zhtw;
        break;
      default:
        return this.stringName;
    }

    if (result == null)
      return emptyStringIfNotExists ? string.Empty : stringName;

    if (lengthRestriction > 0 && result.Length > lengthRestriction)
      result = result.Substring(0, lengthRestriction);

    return result;
  }
}
