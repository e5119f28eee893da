/*
 * Picks the localization language from a saved preference, else the system language, falling back
 * to English for anything unsupported.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizationLoader
{
    private static List<string> supportedLanguage=new List<string>{"English","Chinese"};
    private static string DEFAULT_LANGUAGE="English";

    public static void SetLanguage()
    {
        if(PlayerPrefs.HasKey("Language"))
        {
            SetLanguage(PlayerPrefs.GetString("Language"));
        }else{
            SetLanguage(Application.systemLanguage.ToString());
        }
    }

    /// <summary>
    /// Only the exact names in supportedLanguage pass; any other name, such as "French", becomes
    /// English.
    /// </summary>
    public static void SetLanguage(string language)
    {
        if(supportedLanguage.Contains(language))
        {
            Localization.language=language;
        }else{
            Localization.language=DEFAULT_LANGUAGE;
        }
    }
}
