using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsModel
{
    /// <summary>Map editor jobs in the running main scene, started behind the gate.</summary>
    public class MapsModelSceneTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapsModelSceneTests()
        {
            StartMainScene();
            KeepOneOfEachHandler(typeof(InputManager), typeof(RightClickButton2));
        }

        /// <summary>
        /// Each start of the main scene in this test process adds the managers' static handlers to
        /// these static events again (as TileManager.Initialize does); one start's set is kept, as
        /// in a program run.
        /// </summary>
        static void KeepOneOfEachHandler(params System.Type[] types)
        {
            foreach (System.Type t in types)
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                    if (f.GetValue(null) is System.Delegate d)
                        f.SetValue(null, System.Delegate.Combine(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(d.GetInvocationList()))));
        }

        /// <summary>maps-model-1: a blank map opens unnamed with nothing written; once edited, another new map first asks about the unsaved changes, and opens cleared when they are dropped; the next edited map is asked about again.</summary>
        [Fact]
        public void BlankMapOpensUnnamedAndUnsavedChangesAreAskedAbout()
        {
            MapObjectUpgrade crate = PlacedCrate(); // on a blank map
            ArkenMapUpgrade blank = MapManagerUpgrade.CurrentMap;
            Assert.Equal("", blank.Name);
            // Only the blank "New Map" the start writes is on disk.
            Assert.Empty(System.Array.FindAll(Directory.GetFiles(FilePathLocation.ReturnMapBasePath(), "*.rwmap"), f => Path.GetFileName(f) != "New Map.rwmap"));

            PressKey(KeyCode.Escape);
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            Assert.Same(blank, MapManagerUpgrade.CurrentMap);

            // "No": the edits are dropped and the new blank map opens, cleared of the old one's objects.
            PressKey(KeyCode.N);
            Assert.NotSame(blank, MapManagerUpgrade.CurrentMap);
            Assert.Empty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.False(crate.gameObject.activeInHierarchy);

            // The answer is used up: the next edited map is asked about again.
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
            MapManagerUpgrade.instance.NewMapPublic();
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
        }
    
        /// <summary>An installed pack holding one map object: the pack's meta, the tile (a 64x64 image) in .rwfile with its meta (and thumbnail) beside it, the pack loaded by the library; the preset the content browser picks for it, placed by default as asked.</summary>
        static DrasavoTilePresetBase PackTile(string name, MapOptions.ObjectPlacementType placement = MapOptions.ObjectPlacementType.Object)
        {
            string pack = FilePathLocation.ReturnPackPath("Someone", "Dungeon Pack");
            var tile = new DrasavoTileUpgrade(name, "Dungeon Pack", "Someone", DrasavoTileUpgrade.TileCategory.Image);
            var image = new DrasavoImage();
            byte[] opaque = new byte[64 * 64 * 4];
            for (int i = 0; i < opaque.Length; i++) opaque[i] = 255;
            image.SetTexRAW(opaque, 64, 64);
            tile.SetObjectContent(image);
            var meta = new ArkenTileMeta(tile);
            meta.SetThumbnail(image);
            string path = pack + "Media/Cartographer/" + name;
            FilesManager.SaveFile(new ArkenPackMeta("Dungeon Pack", "Someone"), pack + "Dungeon Pack.rwmeta", false, true);
            FilesManager.SaveFile(tile, path + ".rwfile", false, true);
            FilesManager.SaveFile(meta, path + ".rwmeta", false, true);
            DrasavoLibraryUpgrade.LoadPackMetas(pack);
            var preset = new DrasavoTilePresetBase(meta);
            preset.SetFilepath(path + ".rwmeta");
            preset.SetDefaultPlacementType(placement);
            return preset;
        }

        static void ClickMapAt(float x, float y)
        {
            Input.SetMousePosition(new Vector3(x, y, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>Unloads the map open and opens a blank one, running until its load has ended.</summary>
        static void NewBlankMap()
        {
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrames(10);
        }

        /// <summary>A blank map with a pack object picked, placed with "Placement: Object Single" and a click at (300, 200).</summary>
        static MapObjectUpgrade PlacedCrate()
        {
            NewBlankMap();
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { PackTile("Crate") });
            PlaceMapTile.instance.ProcessCommand("Placement: Object Single");
            ClickMapAt(300f, 200f);
            return Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
        }

        /// <summary>maps-model-9: the content browser lists a pack folder's tiles as buttons; clicking one picks it for building, and a click on the map places it.</summary>
        [Fact]
        public void ContentPickedInTheBrowserIsBuiltWith()
        {
            NewBlankMap();
            PackTile("Crate");
            var panel = new GameObject("ContentSelectionPanel");
            var p = panel.AddComponent<CartographerContentSelectionPanel>();
            p.holder = new GameObject("Holder").transform;
            p.searchingStatusText = new GameObject("Status").AddComponent<DrasavoText>();
            p.searchField = new GameObject("Search").AddComponent<DrasavoInputField>();
            p.scrollbar = new GameObject("Scrollbar").AddComponent<DrasavoScrollbar>();
            EngineHost.RunFrame(); // Start lists the folder viewed last
            p.FolderChanged(FilePathLocation.ReturnPackPath("Someone", "Dungeon Pack") + "Media/Cartographer");
            EngineHost.RunFrames(3);

            var button = Assert.Single(p.holder.GetComponentsInChildren<CartographerContentSelectionButton>());
            UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Assert.Equal("Crate", SelectedContentManager.CurrentlySelectedPreset.PresetName);
            Assert.True(button.GetComponent<ArkenButton>().toggledOn);
            Assert.True(SelectedContentManager.BuildMode);

            ClickMapAt(300f, 200f);
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
        }

        /// <summary>maps-model-10: a picked pack object placed with "Placement: Object Single" and a click is built on the map and added to it; undo hides it and redo shows it again.</summary>
        [Fact]
        public void PickedObjectIsPlacedWhereClickedAndUndoHidesIt()
        {
            MapObjectUpgrade obj = PlacedCrate();
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            DrasavoMapTileUpgradeBase placed = Assert.Single(map.AllTilesPlaced);
            Assert.Same(placed, obj.MyTile);
            Assert.Equal("Crate", placed.TileInfo.PresetName);
            Assert.Equal((Vector2)Camera.main.ScreenToWorldPoint(new Vector3(300f, 200f, 0f)), placed.TileInfo.Position.ToVector2());
            Assert.True(map.UnsavedChanges);

            MapManagerUpgrade.instance.Undo();
            Assert.False(obj.gameObject.activeSelf);
            MapManagerUpgrade.instance.Redo();
            Assert.True(obj.gameObject.activeSelf);
        }

        /// <summary>maps-model-20: the eyedropper clicked on a placed object picks its content, ready to build in the object's own placement mode; the next click places a copy.</summary>
        [Fact]
        public void EyedroppedObjectIsBuiltAgain()
        {
            PlacedCrate();
            PlaceMapTile.instance.ProcessCommand("Placement: Eyedropper");
            ClickMapAt(300f, 200f);
            Assert.Equal("Crate", SelectedContentManager.CurrentlySelectedPreset.PresetName);
            Assert.Equal(MapOptions.ObjectPlacementType.Object, MapOptions.objectPlacementType);

            ClickMapAt(400f, 200f);
            Assert.Equal(new[] { "Crate", "Crate" }, MapManagerUpgrade.CurrentMap.AllTilesPlaced.ConvertAll(t => t.TileInfo.PresetName));
        }

        /// <summary>maps-model-17: content placed as a token, with the panel's generic item preset, writes a note of that preset beside the map's notes and places a token linked to it.</summary>
        [Fact]
        public void TokenPlacedWithANewLinkedNote()
        {
            NewBlankMap();
            var panel = new GameObject("ContentLinkPanel");
            panel.SetActive(false);
            panel.AddComponent<ContentLinkPlacementPanel>().GenericItemPreset();
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { PackTile("Goblin", MapOptions.ObjectPlacementType.ContentLink) });
            SelectedContentManager.SetBuildMode(false);
            ClickMapAt(300f, 200f);

            string note = FilePathLocation.ReturnNotesPath() + "Map Notes/New Map/Goblin";
            var written = (ArkenNoteUpgrade)FilesManager.LoadFile(note + ".rwnote");
            Assert.Contains("Properties", written.Fields.AllFields.ConvertAll(f => f.Name)); // the item preset's stats
            Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(note + ".rwmeta")).Name);
            var token = Assert.IsType<DrasavoTilePresetContentLink>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.EndsWith("Map Notes/New Map/Goblin.rwmeta", token.ContentPath);
        }

        /// <summary>maps-model-25: the map's right-click menu "Create note here|Empty note", named at the prompt, writes the note beside the map's notes and places a token linked to it where the map was clicked.</summary>
        [Fact]
        public void NoteCreatedWhereTheMapWasRightClicked()
        {
            NewBlankMap();
            PlaceMapTile.instance.HardCancel(); // the map menu opens with nothing picked or being placed (statics a former test may leave)
            SelectedContentManager.RemoveAllSelectedContent();
            InputManager.doubleRightClicked = false; // a former test's double right-click would swallow this one
            Input.SetMousePosition(new Vector3(300f, 200f, 0f));
            EngineHost.RunFrame();
            DrasavoLogger.errorOccurred = false;
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();

            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
            RightClickMenu2 menu = Object.FindObjectOfType<RightClickMenu2>();
            Assert.False(DrasavoLogger.errorOccurred); // built whole, with its quick access entries
            UnityEngine.EventSystems.ExecuteEvents.Execute(Row(menu, "Create note here").gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrame();
            RightClickMenu2 notes = System.Array.Find(Object.FindObjectsOfType<RightClickMenu2>(), m => m != menu);
            UnityEngine.EventSystems.ExecuteEvents.Execute(Row(notes, "Empty note").gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Trapdoor";
            PressKey(KeyCode.Return);

            string note = FilePathLocation.ReturnNotesPath() + "Map Notes/New Map/Trapdoor";
            Assert.Equal("Trapdoor", ((ArkenNoteUpgrade)FilesManager.LoadFile(note + ".rwnote")).Name);
            DrasavoTilePresetBase token = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo;
            Assert.EndsWith("Map Notes/New Map/Trapdoor.rwmeta", Assert.IsType<DrasavoTilePresetContentLink>(token).ContentPath);
            Assert.Equal((Vector2)Camera.main.ScreenToWorldPoint(new Vector3(300f, 200f, 0f)), token.Position.ToVector2());
        }

        static RightClickButton2 Row(RightClickMenu2 menu, string text)
        {
            return System.Array.Find(menu.buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == text);
        }

        /// <summary>maps-model-28: the optimise panel renders the map's level, square by 40.96 square, each to a JPG in the temp folder named by map and square.</summary>
        [Fact]
        public void OptimisedMapIsWrittenAsJpgSquares()
        {
            PlacedCrate();
            new GameObject("MapOptimisePanel").AddComponent<MapOptimisePanel>().BeginOptimiseMap();
            EngineHost.RunFrames(20);
            string square = Assert.Single(Directory.GetFiles(FilePathLocation.tempPath, "*.jpg")); // one crate: one square
            Assert.Equal(FilePathLocation.tempPath + "-0-0.jpg", square); // an unnamed map, square (0, 0)
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new System.ArraySegment<byte>(File.ReadAllBytes(square), 0, 2));
        }

        /// <summary>maps-model-28: the developer's map converter (Space) stamps the placed objects with its creator and pack and saves the map so.</summary>
        [Fact]
        public void ConvertedMapIsSavedWithItsObjectsRestamped()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            string meta = SaveAs("Crypt");
            new GameObject("ConvertMap").AddComponent<ConvertMap>();
            PressKey(KeyCode.Space);
            Reopen(meta);
            DrasavoTilePresetBase crate = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>()).MyTile.TileInfo;
            Assert.Equal(new[] { "Quavobex", "Dungeons Deep" }, new[] { crate.TileCreator, crate.TilePack });
        }

        /// <summary>maps-model-19: the eraser button picks the eraser; a drag over an object hides it when objects are erasable, as one undoable delete.</summary>
        [Fact]
        public void EraserDragHidesTheObjectUnderItAsOneUndoableDelete()
        {
            MapObjectUpgrade crate = PlacedCrate();
            MapOptions.ChangeEraserOptions(MapOptions.EraserOptions.Objects, true);
            var eraser = new GameObject("Eraser").AddComponent<EraserButton>();
            eraser.eraserPanel = new GameObject("EraserPanel");
            eraser.eraserPanel.SetActive(false);
            eraser.ButtonPressed();

            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(30); // held past the click threshold: a drag
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            Assert.False(crate.gameObject.activeSelf);
            MapManagerUpgrade.instance.Undo();
            Assert.True(crate.gameObject.activeSelf);
        }

        /// <summary>maps-model-21: with placing ended, "Select All" selects the placed object, "Duplicate" adds a copy to the map, and the Delete key hides the selection as one undoable delete.</summary>
        [Fact]
        public void SelectAllDuplicateAndDeleteTheSelection()
        {
            MapObjectUpgrade crate = PlacedCrate();
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Duplicate");
            EngineHost.RunFrame();
            Assert.Equal(2, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);
            MapObjectUpgrade copy = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o != crate);
            Assert.Equal("Crate", copy.MyTile.TileInfo.PresetName);

            InputManager.ExternalHotkeyPress("Select All");
            Input.SetKey(KeyCode.Delete, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Delete, false);
            EngineHost.RunFrames(30); // the 0.15 s fade
            Assert.False(crate.gameObject.activeSelf);
            Assert.False(copy.gameObject.activeSelf);
            MapManagerUpgrade.instance.Undo();
            Assert.True(crate.gameObject.activeSelf && copy.gameObject.activeSelf);
        }

        /// <summary>maps-model-22: the selected object moved to the top of its level's layers goes above one placed after it; undo puts it back.</summary>
        [Fact]
        public void SelectedObjectMovedToTheTopLayerAndBack()
        {
            MapObjectUpgrade first = PlacedCrate();
            ClickMapAt(400f, 200f);
            MapObjectUpgrade second = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o != first);
            PressKey(KeyCode.Escape);
            TileManager.SelectTile(first);
            DrasavoTilePresetBase a = first.MyTile.TileInfo, b = second.MyTile.TileInfo;
            int below = a.LayerOrder;
            Assert.True(below < b.LayerOrder);

            ContentEditingManager.MoveToTop();
            Assert.True(a.LayerOrder > b.LayerOrder);
            MapManagerUpgrade.instance.Undo();
            Assert.Equal(below, a.LayerOrder);
            Assert.True(a.LayerOrder < b.LayerOrder);
        }

        static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.RunFrame();
            Input.SetKey(key, false);
            EngineHost.RunFrames(2);
        }

        /// <summary>maps-model-5: unloading an edited map asks to confirm, then about saving; declined, the map's objects are cleared and no map is open, with nothing written.</summary>
        [Fact]
        public void UnloadingClearsTheMapWithoutSavingWhenDeclined()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            new GameObject("Unload").AddComponent<UnloadMap>().Unload();
            PressKey(KeyCode.Y);
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            PressKey(KeyCode.N);
            EngineHost.RunFrames(30);

            Assert.Null(MapManagerUpgrade.CurrentMap);
            Assert.Empty(Object.FindObjectsOfType<MapObjectUpgrade>());
            Assert.Empty(System.Array.FindAll(Directory.GetFiles(FilePathLocation.ReturnMapBasePath(), "*.rwmap", SearchOption.AllDirectories), f => Path.GetFileName(f) != "New Map.rwmap"));
        }

        /// <summary>Saves the open unnamed map under a name, answering the name prompt; returns its meta's path.</summary>
        static string SaveAs(string name)
        {
            MapManagerUpgrade.SaveMap();
            EngineHost.RunFrame();
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = name;
            PressKey(KeyCode.Return);
            EngineHost.RunFrames(5);
            return FilePathLocation.ReturnMapBasePath() + name + ".rwmeta";
        }

        /// <summary>Unloads the open map and opens the saved one again, as the map browser does, until its objects are built.</summary>
        static void Reopen(string meta)
        {
            MapManagerUpgrade.ClearMap();
            MapManagerUpgrade.UnloadMap();
            EngineHost.RunFrame();
            Assert.Empty(Object.FindObjectsOfType<MapObjectUpgrade>());
            MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(meta));
            EngineHost.RunFrames(60);
        }

        /// <summary>maps-model-3/2: an unnamed map saved asks for a name and writes .rwmap and .rwmeta (with a thumbnail) to the map folder; unloaded and opened again, its object is built where it was.</summary>
        [Fact]
        public void SavedMapOpensAgainWithItsObject()
        {
            Vector3 position = PlacedCrate().transform.position;
            PressKey(KeyCode.Escape);
            string meta = SaveAs("Crypt");
            Assert.True(File.Exists(Path.ChangeExtension(meta, ".rwmap")));
            Assert.NotNull(((ArkenMapMeta)FilesManager.LoadFile(meta)).Thumbnail);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);

            Reopen(meta);
            MapObjectUpgrade crate = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            Assert.Equal("Crate", crate.MyTile.TileInfo.PresetName);
            Assert.Equal(position, crate.transform.position);
        }

        /// <summary>maps-model-14: the text placement panel's text, placed with a click, becomes a text object on the map holding that text.</summary>
        [Fact]
        public void TextIsPlacedWhereClicked()
        {
            NewBlankMap();
            MapPlacementOptions.placementText = "Here be dragons";
            PlaceMapTile.instance.TextPlacement();
            ClickMapAt(300f, 200f);

            var text = Assert.IsType<DrasavoTilePresetText>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.Equal("Here be dragons", text.Text);
            Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
        }

        /// <summary>maps-model-13: the barrier tool draws a blocking line through the clicked points; ending it (Escape) puts it on the map as one undoable create.</summary>
        [Fact]
        public void BarrierDrawnThroughClickedPointsBlocks()
        {
            NewBlankMap();
            PlaceMapTile.instance.BarrierPlacement();
            ClickMapAt(200f, 200f);
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);

            var barrier = Assert.IsAssignableFrom<ArkenTilePresetRepeatable>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.Equal(2, barrier.Points.Count);
            Assert.True(barrier.Blocking.BlockingEnabled);
            MapObjectUpgrade wall = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            MapManagerUpgrade.instance.Undo();
            Assert.False(wall.gameObject.activeSelf);
        }

        /// <summary>A left-button drag along y = 200 from x = 200 to toX, held first for half a second.</summary>
        static void DragAlong(float toX)
        {
            Input.SetMousePosition(new Vector3(200f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(30);
            for (float x = 200f; x <= toX; x += 10f)
            {
                Input.SetMousePosition(new Vector3(x, 200f, 0f));
                EngineHost.RunFrame();
            }
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
        }

        /// <summary>maps-model-11: "Placement: Tile Tiled" paints the picked pack tile over the cells a drag crosses, as one terrain object.</summary>
        [Fact]
        public void TerrainStrokeIsOneTiledObject()
        {
            NewBlankMap();
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { PackTile("Flagstones") });
            PlaceMapTile.instance.ProcessCommand("Placement: Tile Tiled");
            DragAlong(500f);

            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal(MapOptions.ObjectPlacementType.Tile, terrain._placementType);
            Assert.Equal("Flagstones", terrain.TileInfo.PresetName);
            Assert.True(terrain.MyObject.GetComponent<SpriteRenderer>().size.x > 2.56f); // wider than one 2.56 cell
        }

        /// <summary>maps-model-15: a flat colour picked in the colour panel paints the terrain with the Toolkit's built-in colour tile, tinted that colour.</summary>
        [Fact]
        public void FlatColourPaintsTintedTerrain()
        {
            NewBlankMap();
            PlaceMapTile.instance.FlatColourPlacement(Color.red);
            DragAlong(400f);

            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal(MapOptions.ObjectPlacementType.Tile, terrain._placementType);
            Assert.True(LoadedTiles.IsBuiltInAsset(terrain.TileInfo));
            Assert.Equal(Color.red, terrain.TileInfo.Tint);
        }

        /// <summary>On a new blank map, lays the "Rope" pack line straight from (200, 200) to the given screen point.</summary>
        static void LayRope(Vector3 to)
        {
            NewBlankMap();
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { PackTile("Rope", MapOptions.ObjectPlacementType.Line) });
            PlaceMapTile.instance.ProcessCommand("Placement: Line Straight");
            Input.SetMousePosition(new Vector3(200f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(30);
            Input.SetMousePosition(to);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>maps-model-12: "Placement: Line Straight" lays the picked pack tile along a drag, spanning it.</summary>
        [Fact]
        public void LineLaidAlongADrag()
        {
            LayRope(new Vector3(400f, 300f, 0f));

            DrasavoMapTileUpgradeBase line = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal(MapOptions.ObjectPlacementType.Line, line._placementType);
            Assert.Equal("Rope", line.TileInfo.PresetName);
            var points = Assert.IsAssignableFrom<ArkenTilePresetRepeatable>(line.TileInfo).Points;
            // The points are kept about the line's pivot: their span is the drag's.
            Vector2 drag = Camera.main.ScreenToWorldPoint(new Vector3(400f, 300f, 0f)) - Camera.main.ScreenToWorldPoint(new Vector3(200f, 200f, 0f));
            Assert.True(Vector2.Distance(drag, points[points.Count - 1].ToVector2() - points[0].ToVector2()) < 0.001f);
        }

        /// <summary>maps-model-23: a selected line's right-click "Split Line Here" cuts it at the cursor into two polygon lines meeting there, as one undoable edit.</summary>
        [Fact]
        public void SelectedLineIsSplitWhereRightClicked()
        {
            LayRope(new Vector3(400f, 200f, 0f));
            PressKey(KeyCode.Escape);
            MapObjectUpgrade line = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            TileManager.SelectTile(line);

            Input.SetMousePosition(new Vector3(250f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();
            UnityEngine.EventSystems.ExecuteEvents.Execute(Row(Object.FindObjectOfType<RightClickMenu2>(), "Split Line Here").gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);

            List<DrasavoMapTileUpgradeBase> halves = MapManagerUpgrade.CurrentMap.AllTilesPlaced;
            Assert.Equal(2, halves.Count);
            Assert.All(halves, h => Assert.Equal(MapOptions.PlacementType.Polygon, h._brushType));
            var after = ((ArkenTilePresetRepeatable)halves[0].TileInfo).Points; // the line keeps the part after the cut
            var before = ((ArkenTilePresetRepeatable)halves[1].TileInfo).Points;
            // The halves meet at the cut: where the line was right-clicked, in its own space.
            Vector2 cutPoint = Camera.main.ScreenToWorldPoint(new Vector3(250f, 200f, 0f)) - line.transform.position;
            Assert.True(Vector2.Distance(cutPoint, after[0].ToVector2()) < 0.001f);
            Assert.True(Vector2.Distance(cutPoint, before[before.Count - 1].ToVector2()) < 0.001f);
            MapObjectUpgrade cut = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o != line);
            MapManagerUpgrade.instance.Undo();
            Assert.False(cut.gameObject.activeSelf);
        }

        /// <summary>maps-model-18: "Placement: Replace" with another pack object picked turns the clicked object into it; undo turns it back.</summary>
        [Fact]
        public void ClickedObjectIsReplacedByThePickedOne()
        {
            MapObjectUpgrade crate = PlacedCrate();
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { PackTile("Barrel") });
            PlaceMapTile.instance.ProcessCommand("Placement: Replace");
            ClickMapAt(300f, 200f);

            Assert.Equal("Barrel", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
            MapManagerUpgrade.instance.Undo();
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
        }

        /// <summary>maps-model-16: "Group" joins the selected objects in one group; "Ungroup" takes them out again.</summary>
        [Fact]
        public void SelectedObjectsAreGroupedAndUngrouped()
        {
            PlacedCrate();
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");
            List<DrasavoMapTileUpgradeBase> tiles = MapManagerUpgrade.CurrentMap.AllTilesPlaced;
            Assert.NotEqual(-1, tiles[0].TileInfo.GroupID);
            Assert.Equal(tiles[0].TileInfo.GroupID, tiles[1].TileInfo.GroupID);
            Assert.Equal(2, TileManager.GetAllObjectsInGroup(tiles[0].TileInfo.GroupID).Count);

            InputManager.ExternalHotkeyPress("Ungroup");
            Assert.Equal(-1, tiles[0].TileInfo.GroupID);
            Assert.Equal(-1, tiles[1].TileInfo.GroupID);
        }
    }
}
