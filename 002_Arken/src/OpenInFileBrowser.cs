using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Shows a file or folder in the system file browser (Explorer, Finder, or the desktop's browser
/// through xdg-open).
/// </summary>
public static class OpenInFileBrowser
{
    /// <summary>
    /// A folder is opened; a file opens its folder with the file selected where the browser can
    /// do that. A path that does not exist, or a browser that cannot start, is logged and nothing
    /// else happens.
    /// </summary>
    public static void Open(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        bool isFile = File.Exists(path);
        if (!isFile && !Directory.Exists(path))
        {
            UnityEngine.Debug.Log("Cannot show missing path: " + path);
            return;
        }

        try
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                string winPath = path.Replace('/', '\\');
                Process.Start("explorer.exe", isFile ? "/select,\"" + winPath + "\"" : "\"" + winPath + "\"");
            }
            else if (Environment.OSVersion.Platform == PlatformID.MacOSX || Directory.Exists("/System/Library/CoreServices/Finder.app"))
            {
                Process.Start("open", (isFile ? "-R " : "") + "\"" + path + "\"");
            }
            else
            {
                Process.Start("xdg-open", "\"" + (isFile ? Path.GetDirectoryName(path) : path) + "\"");
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Could not open file browser for " + path + ": " + e.Message);
        }
    }
}
