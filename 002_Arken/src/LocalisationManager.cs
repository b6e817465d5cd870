/*
 * Loads a tab-separated table from the Resources asset "Languages/Localisation" and translates
 * strings into the language chosen in config. The first row names the languages. Each later row is
 * keyed by its first cell and turned into a LocalisedText that maps each language name to its
 * cell. Translation looks the text up as a key and falls back to the text itself when there is no
 * row or no cell for the selected language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalisationManager : MonoBehaviour
{
    static Dictionary<string, LocalisedText> translations;
    static List<string> languages;
    static string selectedlanguage;

    static TextAsset languageReference;

    public static event StringEvent OnLanguageChanged;

  
    void Awake()
    {
       languageReference = Resources.Load("Languages/Localisation") as TextAsset;

        // Until this runs, translations is null and Translation returns every text unchanged.
        BuildLocalisation();

       selectedlanguage = ConfigFileManager.GetVariable("Language", "English");

    }

    static void BuildLocalisation()
    {

        languages = new List<string>();
        translations = new Dictionary<string, LocalisedText>();

        string[] allTextLines = languageReference.text.Split('\n');

        string languageLine = allTextLines[0];
        string[] allLanguages = languageLine.Split('\t');

        for (int i = 0; i < allLanguages.Length; i++)
        {
            languages.Add(allLanguages[i].Trim());
        }

        // The first row with a given key wins, and later duplicates are skipped. The key is also
        // the first language's text: with header "English\tFrench" and row "Save\tEnregistrer",
        // "Save" maps to "Save" in English and "Enregistrer" in French.
        for (int i = 1; i < allTextLines.Length; i++)
        {
            string[] split = allTextLines[i].Split('\t');

            if(!translations.ContainsKey(split[0]))
            {
                LocalisedText txt = new LocalisedText(allTextLines[i], languageLine);
                translations.Add(split[0], txt);
            }
        }

    }

    public static void SelectLanguage(string l)
    {
        selectedlanguage = l;


        // Config gets the trimmed name. Lookups trim the language anyway, so surrounding spaces
        // don't change results.
        ConfigFileManager.SetConfigVariable("Language", selectedlanguage.Trim());

       if (OnLanguageChanged != null)
            OnLanguageChanged(selectedlanguage);

        UISettings.RefreshUI();

    }

    public static string SelectedLanguage
    {
        get
        {
            return selectedlanguage;
        }
    }

    public static List<string> AllLanguages
    {
        get
        {
            return languages;
        }
    }

    public static string Translation(string text)
    {
        if (translations == null)
            return text;

        if (string.IsNullOrEmpty(text))
            return text;

        if (translations.ContainsKey(text))
        {
            string words = translations[text].Translation(selectedlanguage);
            if (string.IsNullOrEmpty(words))
                return text;

            return words;
        }
        return text;

    }

    public class LocalisedText
    {
        Dictionary<string, string> translations;

        public LocalisedText(string text, string languageLine)
        {
            translations = new Dictionary<string, string>();

            string[] words = text.Split('\t');
            string[] languages = languageLine.Split('\t');

            for (int i = 0; i < languages.Length; i++)
            {
                // Empty cells and missing trailing cells are skipped. For those languages
                // Translation returns null, and the outer Translation then falls back to the key.
                if (i >= words.Length || string.IsNullOrEmpty(languages[i]) || string.IsNullOrEmpty(words[i]))
                    continue;

                translations.Add(languages[i].Trim(), words[i].Trim());
            }
        }

        public string Translation(string language)
        {
            if (translations.ContainsKey(language.Trim()))
                return translations[language.Trim()];

            return null;
        }


    }
}
