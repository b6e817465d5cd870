/*
 * Offers a choice of screen profile at startup from the .rwsp files in the misc folder, then
 * destroys itself. It destroys itself at once if the user opted out or no profile files exist.
 * Choosing a dropdown entry reloads that profile by name. Activate applies the profile, and both
 * Activate and Cancel can save the opt-out.
 */
using UnityEngine;

public class StartupScreenProfilePanel : MonoBehaviour
{
    //This panel is intended to be used once when the game is first loaded, asking whether the user has a secondary window
    //It will then exit

    public DrasavoDropdown screenProfileDropdown;
    public DrasavoText screenProfileDescription;
    public DrasavoButton activateButton;
    public DrasavoCheckbox dontshowAgainCheckbox;

    ScreenProfile selectedProfile;

    // Start is called before the first frame update
    void Start()
    {
        // The flag defaults to true, so the panel keeps appearing until the checkbox is ticked and
        // Activate or Cancel is pressed.
        if (!(ConfigFileManager.GetVariable("ShowStartupScreenProfile", true)))
        {
            Destroy(gameObject);
        } else
        {
            PopulateSPDropdown();
        }
    }

    void PopulateSPDropdown()
    {
        var files = FilesManager.FilesinDirectory(FilePathLocation.miscPath, "*.rwsp");

        if (files.Count == 0)
        {
            Destroy(gameObject);
            return;
        }

        TMPro.TMP_Dropdown.OptionDataList options = new TMPro.TMP_Dropdown.OptionDataList();

        // The placeholder at index 0 stands for no profile, and SelectScreenProfile treats index 0
        // as clearing the selection.
        options.options.Add(new TMPro.TMP_Dropdown.OptionData("<NONE SELECTED>"));

        foreach (string file in files)
        {
            ScreenProfile sp = FilesManager.LoadFile(file) as ScreenProfile;

            TMPro.TMP_Dropdown.OptionData newValue = new TMPro.TMP_Dropdown.OptionData(sp.Name);

            options.options.Add(newValue);
        }
        screenProfileDropdown.options = options.options;
        screenProfileDropdown.RefreshShownValue();
    }

    public void SelectScreenProfile(int value)
    {
        if (value == 0)
        {
            screenProfileDescription.Text = "";
            selectedProfile = null;
        }
        else
        {
            // The profile is located again by turning its displayed name into a filename. It is
            // found only if its file is named after that filtered name plus .rwsp.
            selectedProfile = FilesManager.LoadFile(FilePathLocation.miscPath + Utilities.AllowableFilenameString(screenProfileDropdown.options[value].text) + ".rwsp") as ScreenProfile;

            screenProfileDescription.Text = selectedProfile.ToString();
            activateButton.interactable = true;
        }
    }

    public void Activate()
    {
        // With nothing selected, Activate does nothing and the panel stays open.
        if (selectedProfile != null)
        {
            DisplayManager.ActivateScreenProfile(selectedProfile);
            if (dontshowAgainCheckbox.isOn)
            {
                ConfigFileManager.SetConfigVariable("ShowStartupScreenProfile", false);
                PromptManager.AlertPrompt($"This prompt will not be shown again\nYou can select screen profiles from the Display settings menu");
            }
            Destroy(gameObject);
        }
    }


    public void Cancel()
    {
        if (dontshowAgainCheckbox.isOn)
        {
            ConfigFileManager.SetConfigVariable("ShowStartupScreenProfile", false);
            PromptManager.AlertPrompt($"This prompt will not be shown again\nYou can select screen profiles from the Display settings menu");
        }
        Destroy(gameObject);
    }
}
