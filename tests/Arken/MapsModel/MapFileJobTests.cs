using System.IO;
using UnityEngine;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsModel
{
    /// <summary>The map editor's file-side jobs in the running main scene, started behind the gate.</summary>
    public class MapFileJobTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapFileJobTests()
        {
            BeforeStart();
            StartMainScene();
            AfterStart();
        }

        /// <summary>A blank map holding one object of a pack not installed here (as a map made elsewhere), saved under a name with the save button; returns its meta's path.</summary>
        static string SavedMap(string name)
        {
            NewBlankMap();
            MapManagerUpgrade.CurrentMap.AddTile(new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object)));
            return SaveAs(name);
        }

        /// <summary>A saved map changed again is written to the Autosave folder once the autosave time has passed, its meta pointing back at the map; Escape pressed during its reopening (which cancels the load) leaves the autosave running.</summary>
        [Fact]
        public void ChangedMapIsAutosavedWithAPathBackToIt()
        {
            MapOptions.autosaveTimer = 1;
            DrasavoLogger.errorOccurred = false; // the loop stops for good after any logged exception (views of the start log some)
            SavedMap("Crypt");
            Unload(save: false);
            OpenInMapBrowser("Crypt", 0);
            PressKey(KeyCode.Escape); // the load is still under way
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

        /// <summary>A map opened from the map browser while the open map has unsaved changes, its newer autosave taken or turned down, still asks about those changes: saved, the open map keeps its new object; not saved, the map (or its autosave) opens after one prompt each.</summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void NewerAutosaveStillAsksAboutTheOpenMapsChanges(bool takeAutosave, bool saveChanges)
        {
            MapOptions.autosaveTimer = 1;
            DrasavoLogger.errorOccurred = false; // the loop stops for good after any logged exception (views of the start log some)
            SavedMap("Crypt");
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
            EngineHost.FrameDeltaTime = 61f;
            EngineHost.RunFrame();
            EngineHost.FrameDeltaTime = 1f / 60f;
            EngineHost.RunFrames(10);
            Assert.True(File.Exists(FilePathLocation.ReturnMapBasePath() + "Autosave/Crypt.rwmeta"));
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges(); // changed again since (the autosave counts as saved)
            Unload(save: false);

            string hall = Path.ChangeExtension(SavedMap("Hall"), ".rwmap");
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single");
            ClickMapAt(300f, 200f);
            Assert.Equal(2, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);

            OpenInMapBrowser("Crypt", 3);
            Assert.StartsWith("A more recent autosave", Object.FindObjectOfType<YesNoPrompt>()?.promptText.Text);
            PressKey(takeAutosave ? KeyCode.Y : KeyCode.N);
            Assert.StartsWith("Your map has unsaved changes", Object.FindObjectOfType<YesNoPrompt>()?.promptText.Text);
            PressKey(saveChanges ? KeyCode.Y : KeyCode.N);
            EngineHost.RunFrames(60);
            Assert.Null(Object.FindObjectOfType<YesNoPrompt>());
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(saveChanges ? 2 : 1, ((ArkenMapUpgrade)FilesManager.LoadFile(hall)).AllTilesPlaced.Count);
        }

        /// <summary>Unloads the open map with the Maps tab's unload (not saving) and opens the saved one again from the map browser.</summary>
        static void Reopen(string name)
        {
            Unload(save: false);
            OpenInMapBrowser(name);
        }

        /// <summary>A map written by an older build with three start points, the one at the origin last, and a bookmark after them opens from the map browser with one start point and the bookmark kept.</summary>
        [Fact]
        public void OldMapsExtraStartPointsGoAndItsBookmarkStays()
        {
            string path = Path.ChangeExtension(SavedMap("Crypt"), ".rwmap");
            Unload(save: false);
            var old = (ArkenMapUpgrade)FilesManager.LoadFile(path);
            old.RemoveBookmark(old.StartPointBookmark);
            old.AddBookmark(new MapBookmark("S.P", "StartPoint", new Vector2(5f, 5f), 0));
            old.AddBookmark(new MapBookmark("Start", "StartPoint", new Vector2(3f, 3f), 0));
            old.AddBookmark(new MapBookmark("S.P", "StartPoint", Vector2.zero, 0));
            old.AddBookmark(new MapBookmark("G", "Gate", new Vector2(8f, 1f), 0));
            Assert.True(FilesManager.SaveFile(old, path));

            OpenInMapBrowser("Crypt");
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Single(MapManagerUpgrade.CurrentMap.Bookmarks, b => b.Description == "StartPoint");
            Assert.Single(MapManagerUpgrade.CurrentMap.Bookmarks, b => b.Description == "Gate");
        }

        /// <summary>A map whose object's pack is not installed opens with the Missing Assets tab listing it; its "clear all", confirmed, removes it from the map.</summary>
        [Fact]
        public void MissingContentIsListedAndClearedFromTheMap()
        {
            SavedMap("Crypt");
            Reopen("Crypt");
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.instance.missingContent.MissingPresets).PresetName);
            Assert.True(Menu.t2MapToolsMissingAssets.MyTabActive);
            EngineHost.RunFrames(3);
            Transform panel = Menu.t2MapToolsMissingAssets.objs[0].transform;
            Assert.Equal("Crate", panel.Find("Holder").GetComponentInChildren<CartographerMissingContentButton>().presetNameText.Text);

            Click(panel.Find("ClearAll").gameObject);
            PressKey(KeyCode.Y);
            Assert.Empty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Empty(MapManagerUpgrade.instance.missingContent.MissingPresets);
        }

        /// <summary>A splash image dropped on the Player Screen page's map box, the dynamic fog mode and a start point set by hand on the start's New Map are the map's after Save with a name, after opening the saved file, and after a later save (the unload's, with the view moved) and reopening.</summary>
        [Fact]
        public void SplashFogModeAndStartPointOutlastTheFirstNamedSave()
        {
            PlayerMapPanel player = MapsTools.MapsToolsSceneTests.SplashBoxAndContent();
            MapsTools.MapsToolsSceneTests.DropFromLibrary<ArkenTileMeta>("Media/Cartographer", player.mapOverlayDropBox);
            MapsTools.Scene.Click(MapsTools.Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War").dynamicFogReveal);
            MapsTools.Scene.Click(MapsTools.Scene.Open<BookmarkPanel>("Menu - Map Tools - Bookmarks").transform.parent, "SetStartPoint");
            ClickMapAt(300f, 500f);
            Vector2 start = MapManagerUpgrade.CurrentMap.StartPoint;
            System.Action kept = () =>
            {
                Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
                Assert.EndsWith("Stone.rwmeta", MapManagerUpgrade.CurrentMap.PlayerSplashScreen);
                Assert.Equal(FogOfWarOptions.FogMode.Vision, FogOfWarOptions.fogMode);
                Assert.Equal(start, MapManagerUpgrade.CurrentMap.StartPoint);
            };

            SaveAs("Crypt");
            kept();
            OpenInMapBrowser("New Map");
            OpenInMapBrowser("Crypt");
            kept();
            InputManager.ExternalHotkeyPress("Map Scroll Up");
            Reopen("Crypt");
            kept();
        }

        /// <summary>A brush stroke of a pack tile, its points about the given middle, at the given position; placed on the open map.</summary>
        static ArkenTilePresetTileable Stroke(Vector2 middle, Vector2 position)
        {
            var stroke = new ArkenTilePresetTileable(new DrasavoTilePresetBase("Sand", "Dungeon Pack", "Someone", DrasavoTile.TileType.Tilable), false);
            stroke.SetPosition(position);
            stroke.SetPoints(new System.Collections.Generic.List<SVector2> { new SVector2(middle.x - 1f, middle.y - 1f), new SVector2(middle.x + 1f, middle.y + 1f) });
            MapManagerUpgrade.CurrentMap.AddTile(new DrasavoMapTileUpgradeBase(stroke, MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Brush));
            return stroke;
        }

        /// <summary>Brush strokes opened from a saved map keep their pivots where they were on the map: one an older build kept in map coordinates (at position zero, its pivot its middle) is re-centred with its pivot at its new centre, and one whose pivot was moved off its centre keeps it.</summary>
        [Fact]
        public void BrushStrokesPivotsStayPutWhenTheMapIsOpened()
        {
            NewBlankMap();
            Stroke(new Vector2(5f, 0f), Vector2.zero);
            Stroke(Vector2.zero, new Vector2(5f, 5f)).SetPivot(new Vector2(2f, 0f), false);
            SaveAs("Crypt");
            Reopen("Crypt");

            var strokes = MapManagerUpgrade.CurrentMap.AllTilesPlaced.ConvertAll(t => t.TileInfo);
            DrasavoTilePresetBase old = Assert.Single(strokes, t => t.Position.ToVector2() == new Vector2(5f, 0f));
            Assert.Equal(Vector2.zero, old.Pivot.ToVector2());
            DrasavoTilePresetBase moved = Assert.Single(strokes, t => t.Position.ToVector2() == new Vector2(5f, 5f));
            Assert.Equal(new Vector2(2f, 0f), moved.Pivot.ToVector2());
        }

        /// <summary>The Map Info tab's tile list writes the map's distinct pack tiles, one row each, to &lt;export&gt;/&lt;map&gt;-AllTiles.csv.</summary>
        [Fact]
        public void TileListHasOneRowPerDistinctPackTile()
        {
            SavedMap("Crypt");
            MapManagerUpgrade.CurrentMap.AddTile(new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Crate", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object)));
            ClickIn(Menu.t2MapToolsMapInfo, "GenerateTileList");

            string[] rows = File.ReadAllLines(FilePathLocation.exportPath + "Crypt-AllTiles.csv");
            Assert.Equal("Name|Creator|Pack|Path", rows[0]);
            Assert.StartsWith("Crate|Someone|Dungeon Pack|", Assert.Single(rows, r => r != rows[0]));
        }

        /// <summary>The Maps tab's map browser lists the saved map; a click shows its details, an edited description is kept in its meta, and Open opens it and closes the browser.</summary>
        [Fact]
        public void MapBrowserShowsOpensAndDescribesASavedMap()
        {
            string meta = SavedMap("Crypt");
            Unload(save: false);
            ClickIn(Menu.t1Maps, "MapBrowser");
            GameObject window = WindowManager.WindowObjectForName("Map Browser", "map browser");
            EngineHost.RunFrames(3);
            // The blank "New Map" the start writes is listed beside it.
            DrasavoFileButton file = Assert.Single(window.GetComponentsInChildren<DrasavoFileButton>(), b => b.GetComponent<TextButton>().Text != "New Map");
            Click(file.gameObject);
            MapBrowserPanel details = window.GetComponentInChildren<MapBrowserPanel>();
            Assert.Equal("Crypt", details.mapNameText.Text);

            details.mapDescriptionField.ActivateInputField();
            details.mapDescriptionField.text = "A damp crypt";
            details.mapDescriptionField.DeactivateInputField();
            Assert.Equal("A damp crypt", ((ArkenMapMeta)FilesManager.LoadFile(meta)).Description);

            Click(details.transform.Find("Open").gameObject);
            EngineHost.RunFrames(30);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.True(window == null); // closed: destroyed
        }

        /// <summary>A map file picked with the Maps tab's import button is copied to the media's MapImport folder with a meta, and opens when the offer is taken; an import before it in the session (of a missing file, done at once) does not stop it.</summary>
        [Fact]
        public void ImportedMapFileIsCopiedAndOpened()
        {
            string source = Path.Combine(folder, "in", "Crypt.rwmap");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.Copy(Path.ChangeExtension(SavedMap("Crypt"), ".rwmap"), source);
            Unload(save: false);
            Crosstales.FB.FileBrowser.QueueResult(Path.Combine(folder, "in", "Gone.rwmap"));
            ClickIn(Menu.t1Maps, "ImportMap");
            EngineHost.RunFrames(5);

            Crosstales.FB.FileBrowser.QueueResult(source);
            ClickIn(Menu.t1Maps, "ImportMap");
            for (int i = 0; i < 600 && Object.FindObjectOfType<YesNoPrompt>() == null; i++)
                EngineHost.RunFrame();
            PressKey(KeyCode.Y);
            EngineHost.RunFrames(30);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(FilePathLocation.ReturnCartographerMediaPath("", "") + "MapImport/Crypt.rwmeta", MapManagerUpgrade.CurrentMapMetaContent.FullFilePath);
            Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
        }

        /// <summary>At the index load, a map saved before metas existed gets its .rwmeta written; an unreadable map file is removed.</summary>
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

        /// <summary>A map of the oldest format holding a brush holder with no strokes gets its .rwmeta at the index load.</summary>
        [Fact]
        public void OldestFormatMapWithAnEmptyBrushHolderGetsItsMeta()
        {
            var legacy = new Map { _Name = "Cellar", _tiles = new System.Collections.Generic.List<MapTile>(), _brushes = new System.Collections.Generic.List<MapBrushHolder> { new MapBrushHolder { _brushes = new System.Collections.Generic.List<MapBrush>() } } };
            FilesManager.SaveFile(legacy, FilePathLocation.ReturnMapBasePath() + "Cellar.rwmap", false, true);

            MapManagerUpgrade.UpdateRequiredMaps();
            EngineHost.FrameDeltaTime = 0.5f;
            EngineHost.RunFrames(10);
            string meta = FilePathLocation.ReturnMapBasePath() + "Cellar.rwmeta";
            Assert.True(File.Exists(meta));
            Assert.Equal("Cellar", ((ArkenMapMeta)FilesManager.LoadFile(meta)).Name);
        }
    }
}
