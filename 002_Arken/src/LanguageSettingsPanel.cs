/*
 * Fills the dropdown with every language and preselects the current one by matching option text. A
 * choice is passed back to the localisation manager by its text, not its index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Quavobex.UI;
using Quavobex;

public class LanguageSettingsPanel : MonoBehaviour
{
    public ArkenDropdown languageDropdown;

    void Start()
    {
        languageDropdown.AddOptions(LocalisationManager.AllLanguages);

        // Stays at index 0 if the selected language is not found. AddOptions appends, so indices
        // count from any options already in the dropdown.
        var index = 0;
        for(int i = 0; i < languageDropdown.options.Count; i++)
        {
            if(languageDropdown.options[i].text == LocalisationManager.SelectedLanguage)
            {
                index = i;
                break;
            }
        }

        languageDropdown.value = index;
        languageDropdown.RefreshShownValue();
    }

    public void LanguageSelected(int value)
    {

        LocalisationManager.SelectLanguage(languageDropdown.options[value].text);
    }
}
