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

        /// <summary>A world saved in its own folder under the worlds path, as loaded content.</summary>
        public static ContentItem NewWorld(string name)
        {
            string path = FilePathLocation.ReturnWorldsPath("", "") + name + "/" + name + ".rworld";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            FilesManager.SaveFile(new World(name), path);
            return new ContentItem(path, FilesManager.LoadFile(path), false);
        }
    }
}
