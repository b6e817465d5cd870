using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Arken.Library
{
    /// <summary>The library at the Toolkit's start, on a data folder left by an older version.</summary>
    public class LibraryStartTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>Starts behind the gate on the data folder that prepare fills (given the data folder's path) once the launcher's files are written.</summary>
        void Start(System.Action<string> prepare)
        {
            LauncherFiles();
            prepare(Path.Combine(folder, "data") + "/");
            ConfigFileManager.Initialize();
            StartLauncherProcess();
            ToolkitScenes.Register();
            SceneManager.LoadScene("PreScene");
            RunUntilScene("MainMenu2", 3000);
            EngineHost.RunFrame();
        }

        /// <summary>Starts the Toolkit with Ann's pack "Forest" in the data folder (and what more puts there); true when the packs are loaded.</summary>
        bool StartWithForestPack(System.Action<string> more)
        {
            bool loaded = false;
            DrasavoLibraryUpgrade.OnAllPacksLoaded += () => loaded = true;
            Start(data =>
            {
                Directory.CreateDirectory(data + "Packs/AnnForest");
                using (FileStream f = File.Create(data + "Packs/AnnForest/Forest.rwmeta"))
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(f, new ArkenPackMeta("Forest", "Ann"));
                more(data);
            });
            return loaded;
        }

        [Fact]
        public void StartingTheToolkitMakesTheDataFoldersAndLoadsThePacks()
        {
            Assert.True(StartWithForestPack(data => { }));
            foreach (string dir in new[] { "Packs", "Export", "PackCreatorPacks", "Temp/Delete", "MyAssets/Encyclopedia/Notes", "MyAssets/Misc" })
                Assert.True(Directory.Exists(FilePathLocation.dataPath + dir), dir);
            Assert.Equal(new[] { "Ann/Forest" }, System.Linq.Enumerable.Select(DrasavoLibraryUpgrade.AllPacks(), p => p.Creator + "/" + p.Name));
        }

        // A pack's rename list that ends in a newline, as text files do
        [Fact]
        public void APackWhoseRenameListEndsInANewlineIsLoaded()
        {
            Assert.True(StartWithForestPack(data => File.WriteAllText(data + "Packs/AnnForest/renameMedia.txt", "Old Oak\tOak\n")));
            Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
            Assert.Equal(new[] { "Ann/Forest" }, System.Linq.Enumerable.Select(DrasavoLibraryUpgrade.AllPacks(), p => p.Creator + "/" + p.Name));
        }

        // The upgrade prompt of the main scene, answered yes
        [Fact]
        public void TheLegacyMapsFolderMovesIntoMyAssetsAndFinishedStepsAreSkipped()
        {
            string data = Path.Combine(folder, "data") + "/";
            Start(d =>
            {
                // The other upgrade steps are done; the legacy tiles folder makes the start offer the upgrade.
                File.AppendAllText(Path.Combine(App, "config.cfg"), "WorldsUpgradedAgain=True\nLegacySoundscapeUpgraded=True\nLegacyNoteUpgrade=True\nLegacyCartographerUpgraded=True\n");
                Directory.CreateDirectory(d + "MyAssets/Tiles");
                Directory.CreateDirectory(d + "Maps/Dungeons");
                File.WriteAllText(d + "Maps/Dungeons/Crypt.rwmap", "map");
            });

            Assert.Contains("upgrade your imported content", Object.FindObjectOfType<YesNoPrompt>().promptText.Text);
            Input.SetKey(KeyCode.Y, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Y, false);
            EngineHost.RunFrame();

            Assert.True(File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "Dungeons/Crypt.rwmap"));
            Assert.False(File.Exists(data + "Maps/Dungeons/Crypt.rwmap"));
        }
    }
}
