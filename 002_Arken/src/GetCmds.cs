/*
 * Watches a ToolkitURI folder beside the application's data folder and turns each newly created
 * file into an external hotkey. Start creates the folder if needed and starts the watcher. Each
 * new file's text goes to InputManager.ExternalHotkeyPress, and the file is then deleted.
 * OnDestroy detaches the handler and disposes the watcher.
 */
using UnityEngine;
using System;
using System.IO;

public class GetCmds : MonoBehaviour
{
    // Create a new FileSystemWatcher and set its properties.
     FileSystemWatcher watcher;

    void Start()
    {
        if (!FilesManager.DirectoryExists(Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/"))
        {
            FilesManager.CreateDirectory(Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/");
        }

        Debug.Log("Attempting to watch path: " + Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/");
        watcher = new FileSystemWatcher(Directory.GetParent(Application.dataPath)?.ToString() + "/ToolkitURI/");

        // Begin watching.
        watcher.EnableRaisingEvents = true;

        watcher.Created += Watcher_Created;
        
        Debug.Log("Watcher started: " + watcher.Path);

    }

    //When a file is created, read its contents as an external hotkey and delete it
    private void Watcher_Created(object sender, FileSystemEventArgs e)
    {
        // The watcher raises events off Unity's main thread, so the work is queued through
        // ThreadDispatcher.AddTask instead of being done here.
        ThreadDispatcher.AddTask(() =>
        {
            // Files whose full path contains "Registered" are skipped and left on disk.
            if (e.FullPath.Contains("Registered")) 
            {
                return;
            }

            InputManager.ExternalHotkeyPress(File.ReadAllText(e.FullPath));
            File.Delete(e.FullPath);
        });
    }

    private void OnDestroy()
    {
        watcher.Created -= Watcher_Created;
        watcher.Dispose();
    }
}
