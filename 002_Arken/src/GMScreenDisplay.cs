/*
 * Settings UI for the main display, saved screen profiles and active extra displays. Start fills
 * the resolution dropdown from the monitor's modes, lists the .rwsp profile files from the misc
 * folder, and lists the active displays, which are then rebuilt whenever DisplayManager raises
 * OnDisplayUpdated until OnDestroy unsubscribes. Changing either dropdown saves the chosen size
 * and fullscreen mode to config and applies them through DisplayManager. ScreenProfile is the
 * saved profile type; it records which displays are active when it is created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;

public class GMScreenDisplay : MonoBehaviour
{
    [SerializeField]
    TMP_Dropdown resolutions;
    
    [SerializeField]
    TMP_Dropdown fullscreenDropdown;

    [SerializeField]
    DrasavoDropdown uiSizeOption;
    
    public Transform screenProfilesHolder;
    public Transform activeScreensHolder;
    /// <summary>
    /// Distinct monitor resolutions at least 1280 wide, in the same order as the resolution
    /// dropdown options, so a dropdown index can be used to index this list.
    /// </summary>
    List<Vector2> supportedResolutions;

    // Start is called before the first frame update
    void Start()
    {
        //Populate resolution options based on user's monitor
        PopulateResolutionDropdown(Screen.fullScreen);

        PopulateScreenProfiles();

        // The UI size dropdown is set from the stored value before any handler is attached here.
        uiSizeOption.value = UISettings.UISize;
        uiSizeOption.RefreshShownValue();

        DisplayManager.OnDisplayUpdated += ListDisplays;
        ListDisplays();

        // The listeners are added only after the dropdowns are filled, so setting their values
        // during population does not apply or save settings.
        resolutions.onValueChanged.AddListener(ApplySettings);
        fullscreenDropdown.onValueChanged.AddListener(ApplySettings);
    }

    /// <summary>
    /// Adapter for the dropdown events; the selected index is ignored because ApplySettings reads
    /// both dropdowns directly.
    /// </summary>
    void ApplySettings(int option)
    {
        ApplySettings();
    }

    public void ApplySettings()
    {
        // With no listed resolutions (every mode is narrower than 1280), the current screen size
        // is applied again with the chosen fullscreen mode, and nothing is written to config.
        if(supportedResolutions.Count == 0)
        {
            DisplayManager.SetMainDisplayProperties(0, Screen.width, Screen.height, fullscreenDropdown.value == 0);
            return;
        }
        // Fullscreen dropdown index 0 means fullscreen and 1 means windowed. The stored index is
        // what SetMainDisplayProperties receives as a boolean (value == 0).
        ConfigFileManager.SetConfigVariable("MainScreenX", (int)supportedResolutions[resolutions.value].x);
        ConfigFileManager.SetConfigVariable("MainScreenY", (int)supportedResolutions[resolutions.value].y);
        ConfigFileManager.SetConfigVariable("MainScreenFullscreen", fullscreenDropdown.value);
        DisplayManager.SetMainDisplayProperties(0, (int)supportedResolutions[resolutions.value].x, (int)supportedResolutions[resolutions.value].y, (fullscreenDropdown.value == 0));
    }

    public void SaveScreenProfile()
    {
        PromptManager.InputPrompt("Set a name for your screen profile:", ConfirmScreenProfile, "", TMP_InputField.ContentType.Standard);
    }

    /// <summary>
    /// Callback from the name prompt. An empty name stops here with no file written; otherwise the
    /// name is made filename-safe, saved with a .rwsp extension, and the list is rebuilt.
    /// </summary>
    void ConfirmScreenProfile(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        FilesManager.SaveFile(new ScreenProfile(name),
            FilePathLocation.miscPath + Utilities.AllowableFilenameString(name) + ".rwsp");
        PopulateScreenProfiles();
    }

    void PopulateScreenProfiles()
    {
        // The list is rebuilt from scratch: earlier buttons are cleared and one button is created
        // for each .rwsp file found.
        List<string> screenProfilePaths = FilesManager.FilesinDirectory(FilePathLocation.miscPath, "*.rwsp");
        UIUtilities.ClearButtons(screenProfilesHolder);

        foreach (string path in screenProfilePaths)
        {
            ScreenProfile profile = FilesManager.LoadFile(path) as ScreenProfile;
            GameObject profileButtonGO = Instantiate(Resources.Load("Prefabs/UI/Settings/ScreenProfileButton"), screenProfilesHolder) as GameObject;
            ScreenProfileButton profileButton = profileButtonGO.GetComponent<ScreenProfileButton>();
            profileButton.Initialize(path, profile.Name);
        }
        // The layout refresh is delayed one frame so that the buttons created above are included.
        UIUtilities.RefreshLayoutOneFrameDelay(screenProfilesHolder as RectTransform);
    }

    void PopulateResolutionDropdown(bool full)
    {
        //Establish a new list of supported resolutions. Go through our resolution list, and add each resolution that meets our criteria
        supportedResolutions = new List<Vector2>();
        
        // Screen.resolutions can list the same size more than once, for example at 60 Hz and 144
        // Hz, so Contains keeps one entry per width and height.
        foreach (Resolution res in Screen.resolutions)
        {
            Vector2 thisRes = new Vector2(res.width, res.height);
            if (!supportedResolutions.Contains(thisRes) && thisRes.x >= 1280)
            {
                supportedResolutions.Add(thisRes);
            }
        }

        //Set up dropdown properties according to the supported resolutions   
        TMP_Dropdown.OptionDataList options = new TMP_Dropdown.OptionDataList();

        // Stays 0, the first option, when the current window size is not one of the listed
        // resolutions.
        int currentResIndex = 0;

        //Populate all resolutions options
        for (int i = 0; i < supportedResolutions.Count; i++)
        {
            Vector2 res = supportedResolutions[i];
            if (res == new Vector2(Screen.width, Screen.height))
            {
                currentResIndex = i;
            }
            TMP_Dropdown.OptionData thisOption = new TMP_Dropdown.OptionData(res.x.ToString() + " x " + res.y.ToString());
            options.options.Add(thisOption);
        }
        resolutions.options = options.options;
        fullscreenDropdown.value = Screen.fullScreen ? 0 : 1;
        
        resolutions.value = currentResIndex;
        resolutions.RefreshShownValue();
    }

    void ListDisplays()
    {
        // All display entries are rebuilt on each call, so displays that are no longer active lose
        // their entries.
        UIUtilities.ClearButtons(activeScreensHolder, "ContentOpenIndicator");

        foreach (DisplayManager.ActiveDisplay d in DisplayManager.ActiveDisplays)
        {
            CreateExtendedSceenUI(d);
        }
    }

    public void SetUISize(int value)
    {
        UISettings.SetUISize(value);
    }

    void CreateExtendedSceenUI(DisplayManager.ActiveDisplay d)
    {
        GameObject screenGO = Instantiate(Resources.Load("Prefabs/UI/Settings/ActiveDisplayUI"), activeScreensHolder) as GameObject;
        ActiveDisplayUI ui = screenGO.GetComponent<ActiveDisplayUI>();
        ui.Initialize(d);
    }

    private void OnDestroy()
    {
        DisplayManager.OnDisplayUpdated -= ListDisplays;
    }
}

/// <summary>
/// Serializable snapshot of a named screen setup, holding the displays that were active when it was
/// constructed.
/// </summary>
[Serializable]
public class ScreenProfile
{
    string _name;
    List<DisplayManager.ActiveDisplay> _displays;

    public ScreenProfile(string name)
    {
        _name = name;
        _displays = new List<DisplayManager.ActiveDisplay>();
        // Only displays with Active set are recorded; the rest of DisplayManager.AvailableDisplays
        // is skipped.
        foreach(DisplayManager.ActiveDisplay d in DisplayManager.AvailableDisplays)
        {
            if (d.Active)
            {
                _displays.Add(d);
            }
        }
    }

    public string Name { get { return _name; } }
    public void SetName(string name)
    {
        _name = name;
    }

    public List<DisplayManager.ActiveDisplay> Displays { get { return _displays; } }

    public override string ToString()
    {
        // With two displays the text starts "Screens: 2", then a separator line and a blank line,
        // and then each display's text followed by its own separator.
        string profileString = "Screens: " + _displays.Count + "\n---\n\n";
        foreach(DisplayManager.ActiveDisplay d in _displays)
        {
            profileString += d.ToString() + "\n---\n";
        }
        return profileString;
    }
}
