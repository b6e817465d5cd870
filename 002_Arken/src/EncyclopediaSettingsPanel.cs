/*
 * A settings page that shows one sub-panel at a time, chosen by a dropdown index. Every time the
 * page is enabled or the dropdown changes, all panels in allSettingsPanels are hidden and only the
 * panel for the current index is shown. Any panel that should be hidden this way must be listed in
 * allSettingsPanels as well as assigned to its own field.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class EncyclopediaSettingsPanel : MonoBehaviour
{
    public DrasavoDropdown settingsDropdown;
    public List<GameObject> allSettingsPanels;

    public GameObject textSettings, hLineSettings, folderSettings, mediaFrameSettings, sizeSettings, statBlockSettings,
        visionSettings,autoLinkSettings;

    private void OnEnable()
    {
        // Re-syncs the visible sub-panel to the dropdown's current index, so the page reopens on
        // the last chosen section.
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
            case 1: //Folders
                folderSettings.SetActive(true);
                break;
            case 2:
                hLineSettings.SetActive(true);
                break;
            case 3:
                mediaFrameSettings.SetActive(true);
                break;
            case 4:
                sizeSettings.SetActive(true);
                break;
            case 5:
                statBlockSettings.SetActive(true);
                break;
            case 6:
                textSettings.SetActive(true);
                break;
            case 7:
                visionSettings.SetActive(true);
                break;
            case 0: //Autolinking
            default:
                autoLinkSettings.SetActive(true);
                break;
        }
    }
}
