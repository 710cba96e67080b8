/*
 * Loads a CSV table of translations at Awake and serves strings in the current language. get and
 * setLanguage both rely on the per-language dictionaries that loadLocalizationTable builds.
 * setLanguage swaps the active dictionary, raises OnLanguageChanged for listeners such as
 * LocalisedText and saves the choice through PersistenceSystem.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Localization : Singleton<Localization> {
	public TextAsset LocalizationTableAsset;

	[SerializeField]
	private string currentLanguage = "en";

	private Dictionary<string, Dictionary<string, string>> localizationTable;

	private Dictionary<string, string> strings;

	public delegate void LanguageChanged();
    public static event LanguageChanged OnLanguageChanged;

	void loadLocalizationTable() {
		// Row 0 is the header; column 0 holds the key and each column from 2 onward holds one
		// language named in the header. With header [key, x, en, fr] the loop runs twice, building
		// en from column 2 and fr from column 3; a repeated key makes Dictionary.Add throw.
		string[][] table = CSVReader.Read(LocalizationTableAsset.text);
		string[] header = table[0];

		this.localizationTable = new Dictionary<string, Dictionary<string, string>>();
		for(var i = 0; i < header.Length - 2; ++i) {
			Dictionary<string, string> localizationDictionary = new Dictionary<string, string>();
			for (var j = 1; j < table.Length; j++) {
				localizationDictionary.Add(table[j][0], table[j][2+i]);
			}
			this.localizationTable.Add(header[2+i], localizationDictionary);
		}
		strings = this.localizationTable[currentLanguage];
		print(string.Format("Loaded {0} strings for {1} languages.", table.Length, (header.Length - 2)));
	}

	public override void Awake() {
		base.Awake();
		loadLocalizationTable();
	}

	/// <summary>
	/// Returns the string for key in the current language, or an empty string with a warning when
	/// the key is absent.
	/// </summary>
	public string get(string key) {
			if (strings.ContainsKey(key)) {
				if (strings[key] == "")
					return "";
				
				return strings[key];
			}

		Debug.LogWarning("Missing localization key [" + key + "] for language [" + currentLanguage + "]!");
		return "";

	}

	public void setLanguage (string newLang) {
		// Does nothing when the language is unchanged; an unknown code throws KeyNotFoundException
		// at the lookup before listeners hear of it or it is saved.
		if (newLang != this.currentLanguage) {
			this.currentLanguage = newLang;
			this.strings = this.localizationTable[currentLanguage];
			print(newLang);
			StartCoroutine(UpdateLanguage());
			PersistenceSystem.instance.UpdateLanguage(newLang);
		}
	}

	public string getLanguage() {
		return this.currentLanguage;
	}

	private IEnumerator UpdateLanguage() {
		if (OnLanguageChanged != null)
            OnLanguageChanged();

        yield return null;
	}

}
