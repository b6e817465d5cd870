/*
 * A settings page that shows one section at a time, picked by a dropdown. Whenever it is enabled
 * or the dropdown changes, every panel in allSettingsPanels is hidden and only the section for the
 * current index is activated.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GeneralSettingsPanel : MonoBehaviour
{
    public DrasavoDropdown settingsDropdown;
    public List<GameObject> allSettingsPanels;

    public GameObject accessibilitySettings, audioSettings, displaySettings, qualitySettings;

    private void OnEnable()
    {
        // Restores the section for the dropdown's current value each time the page opens.
        DropdownChanged(settingsDropdown.value);
    }

    public void DropdownChanged(int val)
    {
        //Go through panels and close all
        foreach(GameObject p in allSettingsPanels)
        {
            p.SetActive(false);
        }

        //Activate selected value
        switch (val) {
            case 1:
                audioSettings.SetActive(true);
                break;
            case 2:
                displaySettings.SetActive(true);
                break;
            case 3:
                qualitySettings.SetActive(true);
                break;
            case 0:
            default:
                accessibilitySettings.SetActive(true);
                break;
        }
    }
}
