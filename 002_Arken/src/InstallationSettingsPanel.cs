/*
 * Settings panel for the content library location, the auto-install toggles and content deletion.
 * MoveLibrary saves the current data path and opens a folder picker through SetInstallLocation.
 * When that picker's static event reports "QuavobexDataPath", the label updates and a yes/no
 * prompt offers to copy the data. Answering no shows the completion alert and re-runs the patch
 * check at once. Answering yes hands the old path to the launcher, whose OnDatapathChanged event
 * leads to the same completion step. The toggles are re-read from config on every enable and
 * written back on each change. Both delete actions act only after a confirming prompt.
 */
using Quavobex.Launcher;
using Quavobex.UI;
using UnityEngine;
using UnityEngine.UI;

public class InstallationSettingsPanel : MonoBehaviour
{
    public ArkenText contentLibraryText;
    public SetInstallLocation install;
    public Launcher launcher;
    public Toggle autoInstallToolkit;
    public Toggle autoInstallBelveto;
    public RectTransform installPanelTransform;

    /// <summary>
    /// This must be captured before the picker changes the data path, because the copy step needs
    /// the old location.
    /// </summary>
    string prevDataPath = "";

    private void Awake()
    {
        // The static event fires for every software whose path is chosen, so SetContentFolderText
        // filters on the name.
        SetInstallLocation.OnInstallPathSelected += SetContentFolderText;
        launcher.OnDatapathChanged += DataPathCopyComplete;
        contentLibraryText.Text = InstallLocationManager.QuavobexDataPath;
    }

    private void OnEnable()
    {
        // Both flags default to true when unset. Reading them in OnEnable means a reopened panel
        // shows the current config.
        autoInstallToolkit.isOn = ConfigFileManager.GetVariable("AutoInstallToolkit", true);
        autoInstallBelveto.isOn = ConfigFileManager.GetVariable("AutoInstallBelveto", true);

        UIUtilities.RefreshLayoutOneFrameDelay(installPanelTransform);
    }

    public void MoveLibrary()
    {
        prevDataPath = InstallLocationManager.QuavobexDataPath;
        install.SetInstallPath("QuavobexDataPath");
    }

    public void OpenContentFolder()
    {
        OpenInFileBrowser.Open(InstallLocationManager.QuavobexDataPath);
    }

    void SetContentFolderText(string software)
    {
        if (software != "QuavobexDataPath")
            return;

        contentLibraryText.text = InstallLocationManager.QuavobexDataPath;

        PromptManager.YesNoPrompt("Would you like to copy your data to the new path?", CopyDataToNewPath);
    }

    /// <summary>
    /// Only the yes path waits on the launcher. DataPathCopyComplete then arrives through the
    /// OnDatapathChanged subscription made in Awake.
    /// </summary>
    void CopyDataToNewPath(bool copyData)
    {
        if (!copyData)
        {
            DataPathCopyComplete();
            return;
        }

        launcher.ChangeDataFolderPath(prevDataPath);
    }
    
    void DataPathCopyComplete()
    {
        PromptManager.AlertPrompt("Content folder has been changed!");

        UpdateManager.RefreshPatchCheck();
    }

    public void RefreshPatchCheck()
    {
        UpdateManager.RefreshPatchCheck();
    }

    public void SetAutoInstallToolkit(bool val)
    {
        ConfigFileManager.SetConfigVariable("AutoInstallToolkit", val);
    }

    public void SetAutoInstallBelveto(bool val)
    {
        ConfigFileManager.SetConfigVariable("AutoInstallBelveto", val);
    }

    public void DeleteBelveto()
    {
        PromptManager.YesNoPrompt("Are you sure you would like to delete the Belveto pack?\nYou will need to restart your Launcher to reinstall it", ConfirmDeleteBelveto);
    }

    void ConfirmDeleteBelveto(bool delete)
    {
        if (delete)
        {
            FilesManager.DeleteContentThreaded("Belveto");
        }
    }

    public void DeleteQuavobexDataFolder()
    {
        PromptManager.YesNoPrompt("Are you sure you would like to clear the WelladexData folder?\nThis will remove all of your imported content, user created content, and content packs.", ConfirmDeleteQuavobexDataFolder);
    }

    void ConfirmDeleteQuavobexDataFolder(bool delete)
    {
        if (delete)
        {
            FilesManager.DeleteWelladexDataContents();
        }
    }
}
