using System;
using System.IO;
using UnityEngine;

namespace Tests.Arken.Notes
{
    /// <summary>The host's part for the notes tests that need no scene: a fresh data folder and a saved world.</summary>
    static class NotesScene
    {
        public static string Fresh()
        {
            EngineHost.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "arken-notes-" + Guid.NewGuid().ToString("N")).Replace('\\', '/') + "/";
            Directory.CreateDirectory(dir);
            Application.SetDataPath(dir + "Toolkit_Data");
            FilePathLocation.SetPaths(dir);
            ConfigFileManager.Initialize();
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
            return dir;
        }
    }
}
