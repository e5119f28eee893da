// Stand-in for NGUI's Localization: keeps the selected language and, as NGUI does, saves it under
// the "Language" player pref. No text is looked up, so no language data is loaded.
using UnityEngine;

public static class Localization
{
	static string mLanguage;

	static public string language
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			mLanguage = value;
			PlayerPrefs.SetString("Language", value);
		}
	}
}
