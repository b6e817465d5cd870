/*
 * Shows one settings page at a time. Every page in allSettingsPanels is hidden, then the page
 * matching the dropdown index (0 to 7) is shown. Any other index falls back to the general page.
 * OnEnable reapplies the dropdown's current value, so reopening the panel shows the page that was
 * last selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapSettingsPanel : MonoBehaviour
{
    public DrasavoDropdown settingsDropdown;

    /// <summary>
    /// A page left out of this list is never hidden when another page is chosen.
    /// </summary>
    public List<GameObject> allSettingsPanels;

    public GameObject generalSettings;
    public GameObject autosaveSettings;
    public GameObject gridSettings;
    public GameObject iconColourSettings;
    public GameObject layeringSettings;
    public GameObject lightingSettings;
    public GameObject overlaySettings;
    public GameObject quickAccessMenuSettings;

    private void OnEnable()
    {
        DropdownChanged(settingsDropdown.value);
    }

    /// <summary>
    /// Hiding everything first keeps exactly one page active, provided all eight pages are in
    /// allSettingsPanels.
    /// </summary>
    public void DropdownChanged(int val)
    {
        foreach (GameObject item in allSettingsPanels)
        {
            item.SetActive(false);
        }
        switch (val)
        {
            case 0:
                // General settings
                generalSettings.SetActive(true);
                break;
            case 1:
                autosaveSettings.SetActive(true);
                break;
            case 2:
                gridSettings.SetActive(true);
                break;
            case 3:
                iconColourSettings.SetActive(true);
                break;
            case 4:
                layeringSettings.SetActive(true);
                break;
            case 5:
                lightingSettings.SetActive(true);
                break;
            case 6:
                overlaySettings.SetActive(true);
                break;
            case 7:
                quickAccessMenuSettings.SetActive(true);
                break;
            default:
                generalSettings.SetActive(true);
                break;
        }
    }
}
