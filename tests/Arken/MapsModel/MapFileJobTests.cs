using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsModel
{
    /// <summary>The map editor's file-side jobs in the running main scene, started behind the gate.</summary>
    public class MapFileJobTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapFileJobTests() { StartMainScene(); }

        static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.RunFrame();
            Input.SetKey(key, false);
            EngineHost.RunFrames(2);
        }

        /// <summary>A new map holding one object, saved under a name (answering the name prompt); returns its meta's path.</summary>
        static string SavedMap(string name)
        {
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            MapManagerUpgrade.CurrentMap.AddTile(new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object)));
            MapManagerUpgrade.SaveMap();
            EngineHost.RunFrame();
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = name;
            PressKey(KeyCode.Return);
            EngineHost.RunFrames(5);
            return FilePathLocation.ReturnMapBasePath() + name + ".rwmeta";
        }

        /// <summary>maps-model-4: a saved map changed again is written to the Autosave folder once the autosave time has passed, its meta pointing back at the map.</summary>
        [Fact]
        public void ChangedMapIsAutosavedWithAPathBackToIt()
        {
            MapOptions.autosaveTimer = 1;
            DrasavoLogger.errorOccurred = false; // the loop stops for good after any logged exception (views of the start log some)
            string meta = SavedMap("Crypt");
            Reopen(meta); // a blank map's load stops at "already open", so only an opened map runs the loop
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();

            EngineHost.FrameDeltaTime = 61f;
            EngineHost.RunFrame();
            EngineHost.FrameDeltaTime = 1f / 60f;
            EngineHost.RunFrames(10);
            string autosave = FilePathLocation.ReturnMapBasePath() + "Autosave/Crypt";
            Assert.True(File.Exists(autosave + ".rwmap"));
            Assert.Equal(MapManagerUpgrade.CurrentMapMetaContent.FilePath, ((ArkenMapMeta)FilesManager.LoadFile(autosave + ".rwmeta")).AutosavePath);
            Assert.EndsWith("Maps/Crypt.rwmeta", MapManagerUpgrade.CurrentMapMetaContent.FilePath);
        }

        /// <summary>Unloads the open map and opens the saved one again, until its objects are built.</summary>
        static void Reopen(string meta)
        {
            MapManagerUpgrade.ClearMap();
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(meta));
            EngineHost.RunFrames(30);
        }

        /// <summary>maps-model-26: a map whose object's pack is not installed lists it in the missing content panel; "clear all", confirmed, removes it from the map.</summary>
        [Fact]
        public void MissingContentIsListedAndClearedFromTheMap()
        {
            Reopen(SavedMap("Crypt"));
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.instance.missingContent.MissingPresets).PresetName);

            var panel = new GameObject("MissingContentPanel");
            panel.SetActive(false);
            var p = panel.AddComponent<CartographerMissingContentPanel>();
            p.holder = new GameObject("Holder").transform;
            p.missingContentAutoFindSlider = new GameObject("Slider").AddComponent<DrasavoSlider>();
            p.missingContentAutoFinderUpdateText = new GameObject("Status").AddComponent<DrasavoText>();
            panel.SetActive(true);
            EngineHost.RunFrames(3);
            Assert.Equal("Crate", p.holder.GetComponentInChildren<CartographerMissingContentButton>().presetNameText.Text);

            p.ClearAllMissingAssets();
            PressKey(KeyCode.Y);
            Assert.Empty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Empty(MapManagerUpgrade.instance.missingContent.MissingPresets);
        }
    }
}
