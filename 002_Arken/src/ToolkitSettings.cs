/*
 * Builds a right-click menu for one software with uninstall, repair, open-folder and close
 * entries. Each command string has the software name appended. The static button event reaches
 * every instance, and each one acts only on its own commands. Uninstall asks for confirmation,
 * then deletes the software folder, removes its stored path, shows an alert and raises
 * OnUninstall.
 */
using Quavobex;
using Quavobex.UI;
using System.IO;
using UnityEngine;

public class ToolkitSettings : MonoBehaviour
{
    public string software;
    public string softwareNiceName;

    public event VoidEvent OnUninstall;

    private void Start()
    {
        RightClickButton2.OnButtonPressed += RightClickMenuPressed;
    }

    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
    }

    public void CreateMenu()
    {
        // Does not open a second menu while one is already open.
        if (RightClickMenu2.rightClickMenuOpen)
            return;

        var menu = UIUtilities.RightClickMenu("Software options");
        menu.SetCustomButton("Uninstall", new RightClickProperty("uninstall" + software));
        menu.SetCustomButton("Repair", new RightClickProperty("repair" + software));
        menu.AddDivider();
        menu.SetCustomButton("Go to folder", new RightClickProperty("go to folder" + software));
        menu.AddDivider();
        // The empty Close command matches no branch in RightClickMenuPressed, so it does nothing
        // there.
        menu.SetCustomButton("Close", new RightClickProperty(""));

    }

    void RightClickMenuPressed(RightClickProperty prop)
    {
        if (prop.Command == "uninstall" + software)
        {
            Uninstall();
        }
        else if (prop.Command == "repair" + software)
        {
            // Repair puts the software back in the update queue.
            UpdateManager.AddSoftware(software);
        }
        else if (prop.Command == "go to folder" + software)
        {
            OpenInFileBrowser.Open(InstallLocationManager.SoftwarePath(software));
        }
    }

    public void Uninstall()
    {
        PromptManager.YesNoPrompt(LocalisationManager.Translation("Are you sure you want to uninstall") + " " + softwareNiceName + "?", ConfirmUninstall);
    }

    void ConfirmUninstall(bool confirm)
    {
        if (confirm)
        {
            FileUtilities.RecursiveDelete(InstallLocationManager.SoftwarePath(software), false);
            // For software "X", the key removed is "XPath".
            PlayerPrefs.DeleteKey(software + "Path");

            PromptManager.AlertPrompt(software + " uninstalled!");

            if (OnUninstall != null)
                OnUninstall();
        }
    }
}
