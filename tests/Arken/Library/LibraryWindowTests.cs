using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>Jobs run from the Content Library window, opened on the main scene.</summary>
    public class LibraryWindowTests : IDisposable
    {
        readonly string root;
        readonly ContentLibraryFileBrowser browser;

        public LibraryWindowTests()
        {
            EngineHost.Reset();
            root = Path.Combine(Path.GetTempPath(), "arken-libwindow-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Application.SetDataPath(Path.Combine(root, "Toolkit_Data"));
            FilePathLocation.SetPaths(Path.Combine(root, "Data"));
            ConfigFileManager.Initialize();
            DrasavoIndex.Initialize();
            AccountManager.currentUser = "player";
            DrasavoLibraryUpgrade.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrame();
            new GameObject("References").AddComponent<GameObjectReference>().drasavoTextButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoTextButton");
            GameObject window = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Windows/Content Library"), GameObject.FindGameObjectWithTag("MainMenuCanvas").transform) as GameObject;
            window.SetActive(true);
            EngineHost.RunFrames(3);
            browser = window.GetComponent<ContentLibraryFileBrowser>();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        // library-11
        [Fact]
        public void FolderShortcutsAreSavedAndRemoved()
        {
            ContentLibraryShortcutPanel panel = browser.shortcutPanel;
            string saved = FilePathLocation.miscPath + "CLShortcuts.rwfile";

            panel.AddShortcut(new List<ContentItem> { new ContentItem("folder|Maps/Dungeons||") });
            EngineHost.RunFrame();

            var folders = (List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved);
            Assert.Equal("Maps/Dungeons", folders.Single()._filePath);
            Assert.Single(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());

            panel.RemoveShortcut(panel.ShortcutFolders[0]);
            EngineHost.RunFrame();

            Assert.Empty((List<ContentLibraryFileBrowser.FolderNavigation>)FilesManager.LoadFile(saved));
            Assert.Empty(panel.holder.GetComponentsInChildren<ContentLibraryFolderShortcut>());
        }
    }
}
