/*
 * Builds the resolution list from the monitor's distinct modes that are at least 1280 pixels wide,
 * and preselects the current window size. A change in either dropdown applies and saves the
 * choice. Fullscreen index 0 means fullscreen and 1 means windowed.
 */
using UnityEngine;
using Quavobex;
using Quavobex.UI;
using System.Collections.Generic;
using TMPro;

public class VideoSettingsPanel : MonoBehaviour
{
    [SerializeField] TMP_Dropdown resolutions;
    [SerializeField] TMP_Dropdown fullscreenDropdown;
    [SerializeField] ArkenDropdown uiSizeOption;

    List<Vector2> supportedResolutions;

    private void Start()
    {
        PopulateResolutionDropdown(Screen.fullScreen);
        resolutions.onValueChanged.AddListener(DropdownApply);

        // The saved mode replaces the value Populate took from Screen.fullScreen, and defaults to
        // 1 (windowed). Its listener is added afterwards, so this assignment does not apply the
        // settings.
        fullscreenDropdown.value = ConfigFileManager.GetVariable("MainScreenFullscreen", 1);
        fullscreenDropdown.RefreshShownValue();
        fullscreenDropdown.onValueChanged.AddListener(DropdownApply);
    }

    void DropdownApply(int value)
    {
        ApplySettings();
    }

    public void ApplySettings()
    {
        // With no qualifying resolutions, only the fullscreen mode changes, the current size is
        // kept, and nothing is saved.
        if (supportedResolutions.Count == 0)
        {
            DisplayManager.SetMainDisplayProperties(0, Screen.width, Screen.height, fullscreenDropdown.value == 0);
            return;
        }

        ConfigFileManager.SetConfigVariable("MainScreenX", (int)supportedResolutions[resolutions.value].x);
        ConfigFileManager.SetConfigVariable("MainScreenY", (int)supportedResolutions[resolutions.value].y);
        ConfigFileManager.SetConfigVariable("MainScreenFullscreen", fullscreenDropdown.value);
        DisplayManager.SetMainDisplayProperties(0, (int)supportedResolutions[resolutions.value].x, (int)supportedResolutions[resolutions.value].y, fullscreenDropdown.value == 0);
    }

    void PopulateResolutionDropdown(bool full)
    {
        supportedResolutions = new List<Vector2>();
        foreach (Resolution resolution in Screen.resolutions)
        {
            Vector2 value = new Vector2(resolution.width, resolution.height);
            // Contains drops modes that differ only in refresh rate. 1920×1080 at 60 Hz and at 144
            // Hz give one entry, while 1024×768 is left out.
            if (!supportedResolutions.Contains(value) && value.x >= 1280)
                supportedResolutions.Add(value);
        }

        TMP_Dropdown.OptionDataList options = new TMP_Dropdown.OptionDataList();
        var selcectedValue = 0;
        for (int i = 0; i < supportedResolutions.Count; i++)
        {
            Vector2 resolution = supportedResolutions[i];
            // If the window size is not in the list, the selection stays at index 0.
            if (resolution == new Vector2(Screen.width, Screen.height))
            {
                selcectedValue = i;
            }

            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(resolution.x.ToString() + " x " + resolution.y.ToString());
            options.options.Add(option);
        }

        resolutions.options = options.options;

        fullscreenDropdown.value = Screen.fullScreen ? 0 : 1;
        resolutions.value = selcectedValue;
        resolutions.RefreshShownValue();
    }

    public void SetUISize(int value)
    {
        UISettings.SetUISize(value);
    }
}
