/*
 * Sets the install folder for a named software, either from an async folder browser or from a
 * given path. Both routes share the same normalising rules. The result is proposed and confirmed
 * through InstallLocationManager, and the static OnInstallPathSelected then reports the software
 * name. The browser route keeps the software name in a field for its callback, and queues the
 * final step through ThreadDispatcher instead of running it inline.
 */
using Quavobex.Launcher;
using Quavobex.UI;
using Crosstales.FB;
using System;
using System.IO;
using UnityEngine;

public class SetInstallLocation : MonoBehaviour
{
    public static event StringEvent OnInstallPathSelected;

    string defaultPath = "/";
    string[] extensions = new string[0];
    string installSoftware;

    /// <summary>
    /// The browser always opens at the current data path and uses a data-folder title, whatever the
    /// software.
    /// </summary>
    public void SetInstallPath(string software)
    {
        installSoftware = software;
        defaultPath = InstallLocationManager.QuavobexDataPath;
        OpenFolderBrowser(Output, "Set new data folder location", defaultPath);
    }

    public static void OpenFolderBrowser(Action<string[]> method, string title, string defaultLocation)
    {
        FileBrowser.Instance.OpenFoldersAsync(method, title, defaultLocation, false);
    }

    /// <summary>
    /// A null or empty result, or an empty first path, returns without changing anything. Only the
    /// first selected folder is used.
    /// </summary>
    void Output(string[] path)
    {
        if (path == null)
        {
            return;
        }

        if (path.Length == 0)
        {
            return;
        }

        string newPath = path[0];

        if (newPath.Length == 0)
        {
            return;
        }

        // Ensures a trailing separator. "D:\Games" becomes "D:\Games/".
        if (newPath[newPath.Length - 1] != '/' && newPath[newPath.Length - 1] != '\\')
        {
            newPath += "/";
        }

        // Very short paths, such as drive roots, get a software subfolder. With software "X",
        // "D:/" becomes "D:/X/".
        if (newPath.Length < 7)
        {
            newPath += installSoftware + "/";
        }

        // A folder holding a "version" file but no "<software>.exe" gets a subfolder. "D:/Apps/"
        // becomes "D:/Apps/X/".
        if (File.Exists(newPath + "version") &&
            !File.Exists(newPath + installSoftware + ".exe"))
        {
            newPath += installSoftware + "/";
        }

        ThreadDispatcher.AddTask(delegate
        {
            InstallLocationManager.SetProposedInstallPath(newPath);
            InstallLocationManager.ConfirmInstallPath(installSoftware);

            if (OnInstallPathSelected != null)
            {
                OnInstallPathSelected(installSoftware);
            }
        });
    }

    /// <summary>
    /// The same rules as Output, but it runs synchronously and skips the empty checks, so the path
    /// must be non-empty.
    /// </summary>
    public void SetInstallPathDirectly(string software, string path)
    {
        string newPath = path;

        if (newPath[newPath.Length - 1] != '/' && newPath[newPath.Length - 1] != '\\')
        {
            newPath += "/";
        }

        if (newPath.Length < 7)
        {
            newPath += software + "/";
        }

        if (File.Exists(newPath + "version") &&
            !File.Exists(newPath + software + ".exe"))
        {
            newPath += software + "/";
        }

        InstallLocationManager.SetProposedInstallPath(newPath);
        InstallLocationManager.ConfirmInstallPath(software);

        if (OnInstallPathSelected != null)
        {
            OnInstallPathSelected(software);
        }
    }


    void ClosedWindow()
    {
        Debug.Log("File browser window closed");
    }
}
