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
            EngineHost.RunFrames(10);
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
            Reopen(meta);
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

        /// <summary>maps-model-28: the file settings' tile list writes the map's distinct pack tiles, one row each, to &lt;export&gt;/&lt;map&gt;-AllTiles.csv.</summary>
        [Fact]
        public void TileListHasOneRowPerDistinctPackTile()
        {
            SavedMap("Crypt");
            MapManagerUpgrade.CurrentMap.AddTile(new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object)));
            var holder = new GameObject("MapFileSettings");
            holder.SetActive(false);
            holder.AddComponent<MapFileSettingsPanel>().GenerateTileList();

            string[] rows = File.ReadAllLines(FilePathLocation.exportPath + "Crypt-AllTiles.csv");
            Assert.Equal("Name|Creator|Pack|Path", rows[0]);
            Assert.StartsWith("Crate|Someone|Dungeon Pack|", Assert.Single(rows, r => r != rows[0]));
        }

        /// <summary>maps-model-6: the map browser lists the saved map; a click shows its details, an edited description is kept in its meta, and Open opens it and closes the browser.</summary>
        [Fact]
        public void MapBrowserShowsOpensAndDescribesASavedMap()
        {
            string meta = SavedMap("Crypt");
            MapManagerUpgrade.ClearMap();
            MapManagerUpgrade.UnloadMap();
            WindowManager.OpenWindow("Map Browser", "map browser");
            GameObject window = WindowManager.WindowObjectForName("Map Browser", "map browser");
            EngineHost.RunFrames(3);
            // The blank "New Map" the start writes is listed beside it.
            DrasavoFileButton file = Assert.Single(window.GetComponentsInChildren<DrasavoFileButton>(), b => b.GetComponent<TextButton>().Text != "New Map");
            Click(file.gameObject);
            MapBrowserPanel details = window.GetComponentInChildren<MapBrowserPanel>();
            Assert.Equal("Crypt", details.mapNameText.Text);

            details.mapDescriptionField.text = "A damp crypt";
            details.mapDescriptionField.onEndEdit.Invoke("A damp crypt");
            Assert.Equal("A damp crypt", ((ArkenMapMeta)FilesManager.LoadFile(meta)).Description);

            Click(details.transform.Find("Open").gameObject);
            EngineHost.RunFrames(30);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.True(window == null); // closed: destroyed
        }

        /// <summary>maps-model-7: a map file picked with the map import button is copied to the media's MapImport folder with a meta, and opens when the offer is taken.</summary>
        [Fact]
        public void ImportedMapFileIsCopiedAndOpened()
        {
            string source = Path.Combine(folder, "in", "Crypt.rwmap");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.Copy(Path.ChangeExtension(SavedMap("Crypt"), ".rwmap"), source);
            MapManagerUpgrade.ClearMap();
            MapManagerUpgrade.UnloadMap();

            Crosstales.FB.FileBrowser.QueueResult(source);
            new GameObject("ImportMap").AddComponent<ImportMapBtn>().SelectFilesForImport();
            for (int i = 0; i < 600 && Object.FindObjectOfType<YesNoPrompt>() == null; i++)
                EngineHost.RunFrame();
            PressKey(KeyCode.Y);
            EngineHost.RunFrames(30);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(FilePathLocation.ReturnCartographerMediaPath("", "") + "MapImport/Crypt.rwmeta", MapManagerUpgrade.CurrentMapMetaContent.FullFilePath);
            Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
        }

        static void Click(GameObject target)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(target, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        }

        /// <summary>maps-model-8: at the index load, a map saved before metas existed gets its .rwmeta written; an unreadable map file is removed.</summary>
        [Fact]
        public void OldMapGetsItsMetaAndACorruptMapIsRemoved()
        {
            string meta = SavedMap("Crypt");
            File.Delete(meta);
            string broken = FilePathLocation.ReturnMapBasePath() + "Broken.rwmap";
            File.WriteAllText(broken, "not a map");

            MapManagerUpgrade.UpdateRequiredMaps();
            EngineHost.FrameDeltaTime = 0.5f;
            EngineHost.RunFrames(10);
            Assert.Equal("Crypt", ((ArkenMapMeta)FilesManager.LoadFile(meta)).Name);
            Assert.False(File.Exists(broken));
        }
    }
}
