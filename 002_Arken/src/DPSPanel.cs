/*
 * Lets the user link a DPS install by picking its dps.exe in a file browser; the folder containing
 * it is checked and then stored in AccountManager.
 */
using UnityEngine;
using SimpleFileBrowser;
using TMPro;

public class DPSPanel : MonoBehaviour
{
    public TextMeshProUGUI dpsLocationField;

    private void OnEnable()
    {
        if (AccountManager.DPSBaseFolder != null)
        {
            dpsLocationField.text = AccountManager.DPSBaseFolder;
        }
    }

    //opens the file browser thing
    public void FindDPSDirectory()
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/UI/FileBrowser"), CanvasManager.PopupCanvas);
        FileBrowser.ShowLoadDialog(SetDPSDirectory, null);
    }

    public void UnlinkDPS()
    {
        dpsLocationField.text = "";
        AccountManager.UnlinkDPS();
    }


    void SetDPSDirectory(string[] filePaths)
    {
        // Exactly one selected path is accepted.
        if (filePaths.Length == 0)
        {
            PromptManager.AlertPrompt("No content selected");
            return;
        }
        else if (filePaths.Length > 1)
        {
            PromptManager.AlertPrompt("Please only select one file");
            return;
        }

        string dpsFullLoc = filePaths[0];
        // The last seven characters must be exactly "dps.exe", case included; e.g.
        // "D:/Apps/DPS.EXE" is rejected.
        if (dpsFullLoc.Substring(dpsFullLoc.Length - 7) != "dps.exe")
        {
            PromptManager.AlertPrompt("This is not the Dungeon Painter Studio exe file");
            return;
        }

        string dpsBase = System.IO.Path.GetDirectoryName(dpsFullLoc);
        // The install must also contain data/collections beside the exe.
        if (!System.IO.Directory.Exists(dpsBase + "/data/collections"))
        {
            PromptManager.AlertPrompt("Could not find DPS content :(");
            return;
        }

        // The field shows forward slashes, but the directory is stored as GetDirectoryName
        // returned it.
        dpsLocationField.text = dpsBase.Replace('\\', '/');
        AccountManager.SetDPSBaseFolder(dpsBase);
    }
}
