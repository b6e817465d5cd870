/*
 * Asks for a folder name inside the panel's selected folder and checks the reply. It rejects empty
 * names, illegal characters and existing folders, then creates the directory and reloads the
 * panel.
 */
using UnityEngine;

public class CreateFolderButton : MonoBehaviour
{
    public FolderBasePanel basePanel;

    public void CreateFolder()
    {
        PromptManager.InputPrompt("Creating new folder in directory\n" + basePanel.SelectedFolder + "\n\nEnter a name for your new folder", ConfirmFolder);
    }

    void ConfirmFolder(string name)
    {
        // A null reply returns silently, while an empty one gets an alert below.
        if(name == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(name))
        {
            PromptManager.AlertPrompt("You must enter a name for your folder");
            return;
        }

        if (!Utilities.LegalStringForOS(name))
        {
            PromptManager.AlertPrompt("Folder name contains invalid characters");
            return;
        }

        if (FilesManager.DirectoryExists(basePanel.SelectedFolder + "/" + name))
        {
            PromptManager.AlertPrompt("This folder already exists");
            return;
        }

        FilesManager.CreateDirectory(basePanel.SelectedFolder + "/" + name);
        // The panel is reloaded so the new folder appears in it.
        basePanel.LoadContent();
    }
}
