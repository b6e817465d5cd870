/*
 * Drives the launch button for the one application named by mySoftware. Update runs every frame:
 * it decides whether the button is usable from account, authorisation, install and network state,
 * then sets the label and logo greyscale. OnApplicationFocus polls the process list to learn
 * whether the application is running. OnPress launches, does nothing, or hands the install path to
 * SetInstallLocation. Launching writes a user file and a config entry, checks pack authentication,
 * logs an analytics event and asks Launcher to start the program, and the button then stays marked
 * as launched until the process is seen to exit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System.IO;

public class PlayButton : MonoBehaviour
{
    public Launcher launcher;
    public SetInstallLocation installPath;

    public string mySoftware;
    public string softwareNiceName;

    private Button mybutton;
    public DrasavoText buttonText;
    public Image logo;
    public TextButton trialText;

    /// <summary>
    /// Holds the result of the latest process check in OnApplicationFocus.
    /// </summary>
    private bool toolkitRunning;
    /// <summary>
    /// Set after a launch. It is cleared only when a focus check sees the process go from running
    /// to not running.
    /// </summary>
    private bool launched;

    // Use this for initialization
    void Start ()
    {
        toolkitRunning = false;
        launched = false;
        mybutton = GetComponent<Button>();

        // A private material copy keeps the greyscale change off any other user of the shared
        // material.
        logo.material = Instantiate(logo.material);
    }

    void OnApplicationFocus(bool focus)
    {
        bool wasRunning = toolkitRunning;

        // The beta build is started as MastersToolkit.exe (Launcher.OverrideSettings).
        toolkitRunning = (Process.GetProcessesByName(mySoftware == "MastersToolkitTest" ? "MastersToolkit" : mySoftware).Length > 0);

        // After a launch, focus checks that find the process still starting leave launched true.
        // Once a check has seen it running and a later one no longer finds it, launched resets and
        // the button can be used again.
        if (wasRunning && toolkitRunning == false)
        {
            launched = false;
        }

        ((DrasavoTextImageButton)mybutton).toggledOn = toolkitRunning;
        ((DrasavoTextImageButton)mybutton).RefreshButton();
    }

    // Update is called once per frame
    void Update ()
    {
        bool authenticated = AccountManager.validUser && PackAuthManager.ItemIsValid(mySoftware);

        // Both toolkit variants need an account, a valid item, known products, no update in
        // progress, no earlier launch and no running process, plus either an installed copy or a
        // network connection. Any software name not listed here keeps its current interactable
        // state.
        if (mySoftware == "MastersToolkit")
        {
            mybutton.interactable = launcher.CurrentSoftwareThread != mySoftware && AccountManager.validUser && PackAuthManager.ItemIsValid(mySoftware) && PackAuthManager.ProductsKnown() && !launched && !toolkitRunning && (InstallLocationManager.IsInstalled("MastersToolkit") || NetworkTest.connected);
        }
        else if(mySoftware == "MastersToolkitTest")
        {
            mybutton.interactable = launcher.CurrentSoftwareThread != mySoftware && AccountManager.validUser && PackAuthManager.ItemIsValid(mySoftware) && PackAuthManager.ProductsKnown() && !launched && !toolkitRunning && (InstallLocationManager.IsInstalled("MastersToolkitTest") || NetworkTest.connected);
        }else if (mySoftware == "MTTouchClient" )
        {
            // The touch client only needs an installed copy or a network connection.
            mybutton.interactable = InstallLocationManager.IsInstalled("MTTouchClient") || NetworkTest.connected;
        }

            SetVariableButtonText();

        // The logo is full colour when the software is installed and fully grey otherwise.
        logo.material.SetFloat("_GrayscaleAmount", InstallLocationManager.IsInstalled(mySoftware) ? 0 : 1);
    }

    private void SetVariableButtonText()
    {
        // The label is chosen by the first matching state: launched (Running or Launching,
        // depending on the process check), then updating, then not installed (Install), and
        // otherwise Launch.
        if (launched)
        {
            if (toolkitRunning)
            {
                buttonText.Text = LocalisationManager.Translation("Running") + " " + LocalisationManager.Translation(softwareNiceName);
            }
            else
            {
                buttonText.Text = LocalisationManager.Translation("Launching") + " " + LocalisationManager.Translation(softwareNiceName);
            }
        }
        else if (launcher.CurrentSoftwareThread == mySoftware)
        {
            buttonText.Text = LocalisationManager.Translation("Updating") + " " + LocalisationManager.Translation(softwareNiceName);
        }
        else if (!InstallLocationManager.IsInstalled(mySoftware))
        {
            buttonText.Text = LocalisationManager.Translation("Install") + " " + LocalisationManager.Translation(softwareNiceName);
        }
        else if(PackAuthManager.ItemIsValid(mySoftware))
        {
            buttonText.Text = LocalisationManager.Translation("Launch") + " " + LocalisationManager.Translation(softwareNiceName);
        }else if (!PackAuthManager.TrialHasBeenActivated(mySoftware) )
        {
            buttonText.Text = LocalisationManager.Translation("Launch") + " " + LocalisationManager.Translation(softwareNiceName);
        }
        else
        {
            buttonText.Text = LocalisationManager.Translation("Launch") + " " + LocalisationManager.Translation(softwareNiceName);
        }
    }

    public void OnPress()
    {
        UnityEngine.Debug.Log("Play Button Pressed - " + mySoftware);
        // The press is ignored while a right-click menu is open.
        if (RightClickMenu2.rightClickMenuOpen)
        {
            return;
        }

        // An installed, valid item launches. An item that is neither valid nor on an activated
        // trial does nothing. Everything else falls through to setting the install path.
        if (InstallLocationManager.IsInstalled(mySoftware) && PackAuthManager.ItemIsValid(mySoftware))
        {
            LaunchToolkit();
        }
        else if (!PackAuthManager.TrialHasBeenActivated(mySoftware) && !PackAuthManager.ItemIsValid(mySoftware))
        {
            UnityEngine.Debug.Log("Item isn't valid: " + mySoftware);
            return;
        }
        else
        {
            UnityEngine.Debug.Log("Setting install path");
            installPath.SetInstallPathDirectly(mySoftware, InstallLocationManager.SoftwarePath(mySoftware));
            // The chosen path is stored in PlayerPrefs under the software's own name, and Save
            // writes it out immediately.
            PlayerPrefs.SetString(mySoftware, InstallLocationManager.GetPath(mySoftware));
            PlayerPrefs.Save();
        }
    }

    private void LaunchToolkit()
    {
        //remove the app from the update pile
        UpdateManager.RemoveSoftware(mySoftware);

        //create user file
        StreamWriter writer = new StreamWriter(InstallLocationManager.SoftwarePath(mySoftware) + "user");
        // The user file holds three lines in this order: current user, packs base path, data path.
        // The name "user" is appended directly to SoftwarePath, so that path must end with a
        // separator.
        writer.WriteLine(AccountManager.currentUser);
        writer.WriteLine(InstallLocationManager.PacksBasePath);
        writer.WriteLine(InstallLocationManager.QuavobexDataPath);
        writer.Close();

        if(mySoftware == "MastersToolkit")
        {
            //Legacy support for the ambience folder in MasterToolkit included packs
            LegacySupport();
        }

        // The data path is also written into the software's config before the authentication check
        // runs.
        ConfigFileManager.SetConfigVariable(mySoftware, "datapath", InstallLocationManager.QuavobexDataPath);

        //run auth scripts to make sure selected packs are genuine
        if (!PackAuthManager.AuthenticateAllAllowedPacks())
        {
            // A failed check stops here, before analytics and launch, so launched stays false and
            // the button remains usable.
            PromptManager.AlertPrompt("There is a problem with at least one of your installed content packs.\nPlease resolve this issue by deleting or reinstalling the affected pack(s)\nbefore running the Quavobex Toolkit");
            return;
        }

        //log analytics the toolkit being launched
        if(mySoftware == "MastersToolkit")
        {
            // The trial label applies when the trial is active and the product is not purchased.
            // The beta variant below uses the same MastersToolkit trial and purchase state.
            if (PackAuthManager.TrialHasBeenActivated("MastersToolkit") && !PackAuthManager.ItemPurchased("MastersToolkit"))
            {
                SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("MastersToolkit"), "Masters Toolkit Trial"));
            }
            else
            {
                SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("MastersToolkit"), "Masters Toolkit"));
            }
        }
        else if(mySoftware == "MastersToolkitTest")
        {
            if (PackAuthManager.TrialHasBeenActivated("MastersToolkit") && !PackAuthManager.ItemPurchased("MastersToolkit"))
            {
                SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("MastersToolkitTest"), "Masters Toolkit Beta Trial"));
            }
            else
            {
                SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("MastersToolkitTest"), "Masters Toolkit Beta"));
            }
        }
        else if(mySoftware == "MTTouchClient")
        {
            SendAnalytics.AddEvent(new LoggedEvent("Software Launch", Launcher.instance.GetCurrentVersion("MTTouchClient"), "MT Touch Client"));
        }

        //launch app
        launcher.LaunchButton_click(mySoftware);
        // Setting launched keeps the button disabled and labelled Launching or Running until a
        // focus check sees the process exit.
        launched = true;
    }

    /// <summary>
    /// Deletes any SFX/Ambience folder under every allowed pack's path and under MyAssets in the
    /// data path, so the toolkit starts without earlier copies of that folder.
    /// </summary>
    private void LegacySupport()
    {
        //remove all previous copies of the ambience folder to prevent duplicates

        //packs
        foreach (string pack in PackAuthManager.GetAllowedProducts())
        {
            if (Directory.Exists(InstallLocationManager.PackPath(pack) + "SFX/Ambience"))
            {
                FileUtilities.RecursiveDelete(InstallLocationManager.PackPath(pack) + "SFX/Ambience", true);
            }
        }

        //my assets
        if (Directory.Exists(InstallLocationManager.QuavobexDataPath + "MyAssets/SFX/Ambience"))
        {
            FileUtilities.RecursiveDelete(InstallLocationManager.QuavobexDataPath + "MyAssets/SFX/Ambience", true);
        }
    }
}
