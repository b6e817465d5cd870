using System;
using System.IO;
using UnityEngine;

namespace Tests.Arken.Library
{
    /// <summary>Starts the engine afresh on a new data folder with the settings file, the index and a signed-in user; the folder goes at the end.</summary>
    public abstract class LibraryFolder : IDisposable
    {
        protected readonly string root;

        protected LibraryFolder(string name)
        {
            EngineHost.Reset();
            root = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Application.SetDataPath(Path.Combine(root, "Toolkit_Data"));
            FilePathLocation.SetPaths(Path.Combine(root, "Data"));
            // The install folder is found once a run, so the config file goes where the first test put it.
            Directory.CreateDirectory(FilePathLocation.LocalPath);
            ConfigFileManager.Initialize();
            DrasavoIndex.Initialize();
            AccountManager.currentUser = "player";
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
