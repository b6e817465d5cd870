using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsModel
{
    /// <summary>Map editor jobs in the running main scene, started behind the gate, reached through the map menu's own controls.</summary>
    public class MapsModelSceneTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapsModelSceneTests()
        {
            BeforeStart();
            StartMainScene();
            AfterStart();
            KeepOneOfEachHandler(typeof(InputManager), typeof(RightClickButton2));
        }

        /// <summary>
        /// Each start of the main scene in this test process adds the managers' static handlers to
        /// these static events again (as TileManager.Initialize does); one start's set is kept, as
        /// in a program run.
        /// </summary>
        internal static void KeepOneOfEachHandler(params System.Type[] types)
        {
            foreach (System.Type t in types)
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                    if (f.GetValue(null) is System.Delegate d)
                        f.SetValue(null, System.Delegate.Combine(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(d.GetInvocationList()))));
        }

        /// <summary>The Maps tab's blank map opens unnamed with nothing written; once edited, another blank map first asks about the unsaved changes, and opens cleared when they are dropped; the next edited map is asked about again.</summary>
        [Fact]
        public void BlankMapOpensUnnamedAndUnsavedChangesAreAskedAbout()
        {
            MapObjectUpgrade crate = PlacedCrate(); // on a blank map
            ArkenMapUpgrade blank = MapManagerUpgrade.CurrentMap;
            Assert.Equal("", blank.Name);
            // Only the blank "New Map" the start writes is on disk.
            Assert.Empty(System.Array.FindAll(Directory.GetFiles(FilePathLocation.ReturnMapBasePath(), "*.rwmap"), f => Path.GetFileName(f) != "New Map.rwmap"));

            PressKey(KeyCode.Escape);
            ClickIn(Menu.t1Maps, "BlankMap");
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            Assert.Same(blank, MapManagerUpgrade.CurrentMap);

            // "No": the edits are dropped and the new blank map opens, cleared of the old one's objects.
            PressKey(KeyCode.N);
            Assert.NotSame(blank, MapManagerUpgrade.CurrentMap);
            Assert.Empty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.False(crate.gameObject.activeInHierarchy);

            // The answer is used up: the next edited map is asked about again.
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
            ClickIn(Menu.t1Maps, "BlankMap");
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
        }

        /// <summary>The New Map tab (opened from the Maps tab) writes the named map with the grid chosen, opens it and turns to the Assets tab; a second map of that name asks before overwriting, and once allowed opens in place of the first.</summary>
        [Fact]
        public void NewMapPanelWritesAndOpensTheNamedMap()
        {
            OpenTab(Menu.t1Maps);
            Transform panel = OpenTab(Menu.t2MapsNewMap);
            panel.Find("MapName").GetComponent<DrasavoInputField>().text = "Crypt";
            Click(panel.Find("HexGrid").gameObject);
            Click(panel.Find("CreateMap").gameObject);
            EngineHost.RunFrames(30);

            string map = FilePathLocation.ReturnMapBasePath() + "Crypt";
            Assert.Equal("Crypt", ((ArkenMapMeta)FilesManager.LoadFile(map + ".rwmeta")).Name);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(MapOptions.GridType.Hex, MapOptions.gridType); // the opened map's grid
            Assert.True(Menu.t2MapBuildingAssets.MyTabActive);

            ArkenMapUpgrade first = MapManagerUpgrade.CurrentMap;
            panel = OpenTab(Menu.t2MapsNewMap);
            panel.Find("MapName").GetComponent<DrasavoInputField>().text = "Crypt";
            Click(panel.Find("SquareGrid").gameObject);
            Click(panel.Find("CreateMap").gameObject);
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());

            // "Yes": the open map's files are overwritten, and the new map is opened in its place.
            PressKey(KeyCode.Y);
            EngineHost.RunFrames(30);
            Assert.NotSame(first, MapManagerUpgrade.CurrentMap);
            Assert.Equal(MapOptions.GridType.Square, MapOptions.gridType);
        }

        /// <summary>A grid opacity and "no grid" saved as the defaults in the New Map tab (written to config by the save loop) are the grid of the "New Map" the next start opens.</summary>
        [Fact]
        public void GridSavedAsDefaultIsTheNextStartsMapGrid()
        {
            OpenTab(Menu.t1Maps);
            Transform panel = OpenTab(Menu.t2MapsNewMap);
            panel.Find("GridOpacity").GetComponent<DrasavoSlider>().value = 0.8f;
            Click(panel.Find("NoGrid").gameObject);
            Click(panel.Find("SaveAsDefault").gameObject);
            EngineHost.FrameDeltaTime = 1f;
            EngineHost.RunFrames(302);

            BeforeStart();
            StartAgain();
            AfterStart();
            Assert.Equal("New Map", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(0.8f, MapOptions.gridTransparency);
            Assert.False(MapOptions.gridEnabled);
        }

        /// <summary>A blank map with the pack object "Crate" picked in the content browser and placed with a click at (300, 200).</summary>
        internal static MapObjectUpgrade PlacedCrate()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single"); // whatever mode a former test left
            ClickMapAt(300f, 200f);
            return Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
        }

        /// <summary>The Assets tab's browser button opens the content browser; the pack's creator folder lists its objects as buttons; clicking one picks it for building, and a click on the map places it.</summary>
        [Fact]
        public void ContentPickedInTheBrowserIsBuiltWith()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            Assert.Equal("Crate", SelectedContentManager.CurrentlySelectedPreset.PresetName);
            Assert.True(SelectedContentManager.BuildMode);

            InputManager.ExternalHotkeyPress("Placement: Object Single"); // whatever mode a former test left
            ClickMapAt(300f, 200f);
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
        }

        /// <summary>A picked pack object placed with a click is built on the map and added to it; the undo hotkey hides it and redo shows it again.</summary>
        [Fact]
        public void PickedObjectIsPlacedWhereClickedAndUndoHidesIt()
        {
            MapObjectUpgrade obj = PlacedCrate();
            ArkenMapUpgrade map = MapManagerUpgrade.CurrentMap;
            DrasavoMapTileUpgradeBase placed = Assert.Single(map.AllTilesPlaced);
            Assert.Same(placed, obj.MyTile);
            Assert.Equal((Vector2)Camera.main.ScreenToWorldPoint(new Vector3(300f, 200f, 0f)), placed.TileInfo.Position.ToVector2());
            Assert.True(map.UnsavedChanges);

            InputManager.ExternalHotkeyPress("Undo");
            Assert.False(obj.gameObject.activeSelf);
            InputManager.ExternalHotkeyPress("Redo");
            Assert.True(obj.gameObject.activeSelf);
        }

        /// <summary>The Assets tab's object brush mode shows its brush width (kept as the brush size), shows its brush dot and scatters the picked object along a drag, without an error each frame.</summary>
        [Fact]
        public void ObjectBrushScattersAlongADrag()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            Transform assets = Menu.t2MapBuildingAssets.objs[0].transform;
            Click(assets.Find("PlacementModes/ObjectModes/ObjectBrush").gameObject);
            EngineHost.RunFrame();
            Assert.Equal(MapOptions.PlacementType.Brush, MapOptions.placementType);
            var width = assets.Find("PlacementOptions/ObjectBrushWidth").GetComponent<DrasavoSlider>();
            Assert.True(width.gameObject.activeInHierarchy);
            width.value = 0.5f;
            Assert.Equal(1.28f, MapPlacementOptions.objectBrushSize, 3);
            DrasavoLogger.errorOccurred = false;
            DragAlong(500f);

            Assert.False(DrasavoLogger.errorOccurred);
            Assert.NotEmpty(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.All(MapManagerUpgrade.CurrentMap.AllTilesPlaced, t => Assert.Equal("Crate", t.TileInfo.PresetName));
        }

        /// <summary>A second fill dragged while the first is still placing its objects; each fill is one undo, so two undos hide every object, and no fill area is left on the map.</summary>
        [Fact]
        public void FillStartedWhileAnotherIsPlacingIsUndoneWithIt()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            Click(Menu.t2MapBuildingAssets.objs[0].transform.Find("PlacementModes/ObjectModes/ObjectFill").gameObject);
            EngineHost.RunFrame();
            DragAlong(1200f); // a row of objects, placed one a frame
            ClickMapAt(300f, 500f); // while that row is still being placed
            EngineHost.RunFrames(120);

            InputManager.ExternalHotkeyPress("Undo");
            InputManager.ExternalHotkeyPress("Undo");
            Assert.True(MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull.Count > 2);
            Assert.All(MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull, t => Assert.False(t.MyObject.activeSelf));
            Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("SelectionArea"));
        }

        /// <summary>A major placement mode's button on the Assets tab sets its mode and shows its own row of modes in place of the other rows; a mode in that row is then set within it.</summary>
        [Fact]
        public void MajorPlacementModeButtonShowsItsRowOfModes()
        {
            NewBlankMap();
            Transform modes = OpenTab(Menu.t2MapBuildingAssets).Find("PlacementModes");
            Click(modes.Find("Line").gameObject);
            EngineHost.RunFrame();
            Assert.Equal(MapOptions.ObjectPlacementType.Line, MapOptions.objectPlacementType);
            Click(modes.Find("Tile").gameObject);
            EngineHost.RunFrame();

            Assert.Equal(MapOptions.ObjectPlacementType.Tile, MapOptions.objectPlacementType);
            Assert.True(modes.Find("TileModes").gameObject.activeSelf);
            Assert.False(modes.Find("ObjectModes").gameObject.activeSelf);
            Assert.False(modes.Find("LineModes").gameObject.activeSelf);
            Click(modes.Find("TileModes/TileBrush").gameObject);
            Assert.Equal(MapOptions.PlacementType.Brush, MapOptions.placementType);
            Assert.Equal(MapOptions.ObjectPlacementType.Tile, MapOptions.objectPlacementType);
        }

        /// <summary>The Eyedropper tab's eyedropper clicked on a placed object picks its content, ready to build in the object's own placement mode; the next click places a copy.</summary>
        [Fact]
        public void EyedroppedObjectIsBuiltAgain()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            SelectedContentManager.RemoveAllSelectedContent();
            OpenTab(Menu.t2MapBuildingEyedropper);
            ClickMapAt(300f, 200f);
            Assert.Equal("Crate", SelectedContentManager.CurrentlySelectedPreset.PresetName);
            Assert.Equal(MapOptions.ObjectPlacementType.Object, MapOptions.objectPlacementType);

            ClickMapAt(400f, 200f);
            Assert.Equal(new[] { "Crate", "Crate" }, MapManagerUpgrade.CurrentMap.AllTilesPlaced.ConvertAll(t => t.TileInfo.PresetName));
        }

        /// <summary>Content placed as a token, with the Assets tab's generic item preset (its item kind chosen first), writes a note of that preset beside the map's notes and places a token linked to it.</summary>
        [Fact]
        public void TokenPlacedWithANewLinkedNote()
        {
            NewBlankMap();
            PackTile("Goblin", MapOptions.ObjectPlacementType.ContentLink);
            Pick("Goblin");
            Transform options = Menu.t2MapBuildingAssets.objs[0].transform.Find("PlacementOptions");
            Click(options.Find("ItemNotes").gameObject);
            Click(options.Find("GenericItem/GenericItemPreset").gameObject);
            ClickMapAt(300f, 200f);

            string note = FilePathLocation.ReturnNotesPath() + "Map Notes/New Map/Goblin";
            var written = (ArkenNoteUpgrade)FilesManager.LoadFile(note + ".rwnote");
            Assert.Contains("Properties", written.Fields.AllFields.ConvertAll(f => f.Name)); // the item preset's stats
            Assert.Equal("Goblin", ((ArkenNoteUpgradeMeta)FilesManager.LoadFile(note + ".rwmeta")).Name);
            var token = Assert.IsType<DrasavoTilePresetContentLink>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.EndsWith("Map Notes/New Map/Goblin.rwmeta", token.ContentPath);
        }

        /// <summary>The map's right-click menu "Create note here|Empty note", named at the prompt, writes the note beside the map's notes and places a token linked to it where the map was clicked.</summary>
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

        internal static RightClickButton2 Row(RightClickMenu2 menu, string text)
        {
            return System.Array.Find(menu.buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == text);
        }

        /// <summary>The Optimise tab's button renders the map's level, square by 40.96 square, each to a JPG in the temp folder named by map and square.</summary>
        [Fact]
        public void OptimisedMapIsWrittenAsJpgSquares()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            ClickIn(Menu.t2MapToolsOptimise, "Optimise");
            EngineHost.RunFrames(20);
            string square = Assert.Single(Directory.GetFiles(FilePathLocation.tempPath, "*.jpg")); // one crate: one square
            Assert.Equal(FilePathLocation.tempPath + "-0-0.jpg", square); // an unnamed map, square (0, 0)
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new System.ArraySegment<byte>(File.ReadAllBytes(square), 0, 2));
        }

        /// <summary>The Map Building tab's eraser button picks the eraser and opens its options; with objects ticked there, a drag over an object hides it, as one undoable delete.</summary>
        [Fact]
        public void EraserDragHidesTheObjectUnderItAsOneUndoableDelete()
        {
            MapObjectUpgrade crate = PlacedCrate();
            ClickIn(Menu.t1MapBuilding, "Eraser");
            UnityEngine.UI.Toggle objects = Menu.t1MapBuilding.objs[0].transform.Find("EraserPanel/Objects").GetComponent<UnityEngine.UI.Toggle>();
            Assert.True(objects.gameObject.activeInHierarchy);
            if (!objects.isOn)
                Click(objects.gameObject);
            Assert.True(MapOptions.eraserOptions.HasFlag(MapOptions.EraserOptions.Objects));

            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(30); // held past the click threshold: a drag
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
            Assert.False(crate.gameObject.activeSelf);
            InputManager.ExternalHotkeyPress("Undo");
            Assert.True(crate.gameObject.activeSelf);
        }

        /// <summary>With placing ended, a click on a placed object selects it (the scene's map raycast), and a click on empty map deselects it.</summary>
        [Fact]
        public void ClickedObjectIsSelected()
        {
            MapObjectUpgrade crate = PlacedCrate();
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(300f, 200f);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));

            EngineHost.RunFrames(30);
            ClickMapAt(600f, 500f);
            Assert.Empty(TileHolder.instance.SelectedTiles);
        }

        /// <summary>With placing ended, "Select All" selects the placed object, "Duplicate" adds a copy to the map, and the Delete key hides the selection as one undoable delete.</summary>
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
            InputManager.ExternalHotkeyPress("Undo");
            Assert.True(crate.gameObject.activeSelf && copy.gameObject.activeSelf);
        }

        /// <summary>The clicked object moved with the Layering tab's "to top" above one placed after it; undo puts it back.</summary>
        [Fact]
        public void SelectedObjectMovedToTheTopLayerAndBack()
        {
            MapObjectUpgrade first = PlacedCrate();
            ClickMapAt(400f, 200f);
            MapObjectUpgrade second = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o != first);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(300f, 200f);
            DrasavoTilePresetBase a = first.MyTile.TileInfo, b = second.MyTile.TileInfo;
            int below = a.LayerOrder;
            Assert.True(below < b.LayerOrder);

            ClickIn(Menu.t2LayerLayering, "MoveToTop");
            Assert.True(a.LayerOrder > b.LayerOrder);
            InputManager.ExternalHotkeyPress("Undo");
            Assert.Equal(below, a.LayerOrder);
            Assert.True(a.LayerOrder < b.LayerOrder);
        }

        /// <summary>The Layer Stack tab lists the level's objects (here selected), one row each; a row added for an object placed while it is open.</summary>
        [Fact]
        public void LayerStackListsThePlacedObjects()
        {
            PlacedCrate();
            ClickMapAt(400f, 200f);
            ClickMapAt(500f, 200f);
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            Transform stack = OpenTab(Menu.t2LayerStack);
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { "Crate", "Crate", "Crate" }, System.Array.ConvertAll(stack.GetComponentsInChildren<LayerStackItemUI>(), r => r.myBtn.Text));

            Pick("Crate");
            OpenTab(Menu.t2LayerStack);
            ClickMapAt(600f, 200f);
            EngineHost.RunFrames(5);
            Assert.Equal(4, stack.GetComponentsInChildren<LayerStackItemUI>().Length);
        }

        /// <summary>With the Layering settings' reversed layer stack, an object placed while the Layer Stack tab is open gets its row above the row of the object under it.</summary>
        [Fact]
        public void ReversedLayerStackListsANewObjectAboveTheOneUnderIt()
        {
            var reverse = OpenTab(Menu.t2SettingsLayering).Find("ReverseLayerStackOrder").gameObject;
            Click(reverse);
            try
            {
                Assert.True(MapOptions.reverseLayerStack);
                MapObjectUpgrade first = PlacedCrate();
                Transform stack = OpenTab(Menu.t2LayerStack);
                EngineHost.RunFrames(5);
                Pick("Crate");
                OpenTab(Menu.t2LayerStack);
                ClickMapAt(400f, 200f);
                EngineHost.RunFrames(5);
                LayerStackItemUI[] rows = stack.GetComponentsInChildren<LayerStackItemUI>();
                Assert.Equal(2, rows.Length);
                Assert.Same(first.MyTile.TileInfo, rows[1].MyPreset);
            }
            finally
            {
                Click(reverse); // the option is kept for the process, as in a program run
            }
        }

        /// <summary>A click on a placed object draws its selection box; "Select All" draws one per object.</summary>
        [Fact]
        public void ClickedAndAllSelectedObjectsAreBoxed()
        {
            PlacedCrate();
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(300f, 200f);
            EngineHost.RunFrames(3);
            Assert.Single(Object.FindObjectsOfType<ObjSeelctionHighlight>());

            InputManager.ExternalHotkeyPress("Select All");
            EngineHost.RunFrames(3);
            Assert.Equal(2, Object.FindObjectsOfType<ObjSeelctionHighlight>().Length);
        }

        /// <summary>A click on a Layer Stack row selects its object on the map, with no error.</summary>
        [Fact]
        public void LayerStackRowClickSelectsItsObject()
        {
            MapObjectUpgrade first = PlacedCrate();
            ClickMapAt(400f, 200f);
            MapObjectUpgrade second = System.Array.Find(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o != first);
            PressKey(KeyCode.Escape);
            Transform stack = OpenTab(Menu.t2LayerStack);
            EngineHost.RunFrames(5);
            DrasavoLogger.errorOccurred = false;
            Click(System.Array.Find(stack.GetComponentsInChildren<LayerStackItemUI>(), r => r.MyPreset == second.MyTile.TileInfo).gameObject);
            EngineHost.RunFrames(2);
            Assert.Same(second, Assert.Single(TileHolder.instance.SelectedTiles));
            Assert.False(DrasavoLogger.errorOccurred);
        }

        /// <summary>With the Layer Stack tab closed an object is placed; the tab opened again lists every object.</summary>
        [Fact]
        public void LayerStackOpenedAgainListsEveryObject()
        {
            PlacedCrate();
            Transform stack = OpenTab(Menu.t2LayerStack);
            EngineHost.RunFrames(5);
            OpenTab(Menu.t2LayerLayering);
            ClickMapAt(400f, 200f);
            Assert.Equal(2, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);
            OpenTab(Menu.t2LayerStack);
            EngineHost.RunFrames(5);
            Assert.Equal(2, stack.GetComponentsInChildren<LayerStackItemUI>().Length);
        }

        /// <summary>The map level widget's down button shows level -1 with a ground-level object above it (not clickable); its up button brings the view back to the object's level.</summary>
        [Fact]
        public void LevelWidgetMovesTheViewDownAndUpALevel()
        {
            MapObjectUpgrade crate = PlacedCrate();
            Transform widget = WidgetManager.instance.levelsWidget.transform;
            Assert.True(widget.gameObject.activeInHierarchy);

            Click(widget.Find("MoveDown").gameObject);
            Assert.Equal(-1, MapOptions.mapLevel);
            Assert.Equal("-1", widget.GetComponent<MapLevelPanel>().currentLevelText.Text);
            Assert.False(crate.GetComponent<MapClickableObject>().enabled);

            Click(widget.Find("MoveUp").gameObject);
            Assert.Equal(0, MapOptions.mapLevel);
            Assert.Equal("0", widget.GetComponent<MapLevelPanel>().currentLevelText.Text);
            Assert.True(crate.GetComponent<MapClickableObject>().enabled);
        }

        /// <summary>The Maps tab's save button is on once the start's blank map has loaded.</summary>
        [Fact]
        public void SaveButtonIsOnAfterTheStartsMap()
        {
            Assert.True(OpenTab(Menu.t1Maps).Find("SaveMap").GetComponent<UnityEngine.UI.Button>().interactable);
        }

        /// <summary>The Maps tab's unload of an edited map asks to confirm, then about saving; declined, the map's objects are cleared and no map is open, with nothing written.</summary>
        [Fact]
        public void UnloadingClearsTheMapWithoutSavingWhenDeclined()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            ClickIn(Menu.t1Maps, "UnloadMap");
            PressKey(KeyCode.Y);
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());
            PressKey(KeyCode.N);
            EngineHost.RunFrames(30);

            Assert.Null(MapManagerUpgrade.CurrentMap);
            Assert.Empty(Object.FindObjectsOfType<MapObjectUpgrade>());
            Assert.Empty(System.Array.FindAll(Directory.GetFiles(FilePathLocation.ReturnMapBasePath(), "*.rwmap", SearchOption.AllDirectories), f => Path.GetFileName(f) != "New Map.rwmap"));
        }

        /// <summary>An unnamed map saved with the Maps tab's save button asks for a name and writes .rwmap and .rwmeta (with a thumbnail) to the map folder; another object placed, unloaded declining the save and opened again from the map browser, it holds the saved object only, built where it was.</summary>
        [Fact]
        public void SavedMapOpensAgainWithItsObject()
        {
            Vector3 position = PlacedCrate().transform.position;
            PressKey(KeyCode.Escape);
            string meta = SaveAs("Crypt");
            Assert.True(File.Exists(Path.ChangeExtension(meta, ".rwmap")));
            Assert.NotNull(((ArkenMapMeta)FilesManager.LoadFile(meta)).Thumbnail);
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Pick("Crate");
            ClickMapAt(400f, 200f);
            Assert.Equal(2, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);

            Unload(save: false);
            Assert.Empty(Object.FindObjectsOfType<MapObjectUpgrade>());
            OpenInMapBrowser("Crypt");
            MapObjectUpgrade crate = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            Assert.Equal("Crate", crate.MyTile.TileInfo.PresetName);
            Assert.Equal(position, crate.transform.position);
        }

        /// <summary>
        /// The whole round by clicks: a map made in the New Map tab, filled with a picked object, a
        /// painted terrain stroke and a text, saved with the save button, unloaded and opened again
        /// from the map browser with all three.
        /// </summary>
        [Fact]
        public void MapMadeFilledSavedUnloadedAndReopenedByClicks()
        {
            OpenTab(Menu.t1Maps);
            Transform panel = OpenTab(Menu.t2MapsNewMap);
            panel.Find("MapName").GetComponent<DrasavoInputField>().text = "Crypt";
            Click(panel.Find("CreateMap").gameObject);
            EngineHost.RunFrames(30);
            PackTile("Crate");
            PackTile("Flagstones");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single"); // whatever mode a former test left
            ClickMapAt(300f, 200f);
            Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Pick("Flagstones");
            InputManager.ExternalHotkeyPress("Placement: Tile Tiled");
            DragAlong(500f);
            Assert.Equal(2, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);
            OpenTab(Menu.t2MapBuildingText).Find("Text").GetComponent<DrasavoInputField>().text = "Here be dragons";
            ClickMapAt(300f, 400f);
            PressKey(KeyCode.Escape);

            ClickIn(Menu.t1Maps, "SaveMap");
            EngineHost.RunFrames(5);
            Assert.Null(Object.FindObjectOfType<TextEntryPrompt>()); // a named map saves under its name
            Unload(save: false);
            Assert.Null(MapManagerUpgrade.CurrentMap);
            OpenInMapBrowser("Crypt");

            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(new[] { "Crate", "Flagstones", "" }, MapManagerUpgrade.CurrentMap.AllTilesPlaced.ConvertAll(t => t.TileInfo is DrasavoTilePresetText ? "" : t.TileInfo.PresetName));
            Assert.Equal("Here be dragons", ((DrasavoTilePresetText)MapManagerUpgrade.CurrentMap.AllTilesPlaced[2].TileInfo).Text);
            Assert.Equal(3, Object.FindObjectsOfType<MapObjectUpgrade>().Length);
        }

        /// <summary>The text typed in the Text tab, placed with a click, becomes a text object on the map holding that text, with no exception logged.</summary>
        [Fact]
        public void TextIsPlacedWhereClicked()
        {
            NewBlankMap();
            OpenTab(Menu.t2MapBuildingText).Find("Text").GetComponent<DrasavoInputField>().text = "Here be dragons";
            string errors = "";
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            try { ClickMapAt(300f, 200f); EngineHost.RunFrames(10); }
            finally { Application.logMessageReceived -= logged; }
            Assert.Equal("", errors);

            var text = Assert.IsType<DrasavoTilePresetText>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.Equal("Here be dragons", text.Text);
            Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
        }

        /// <summary>The Barrier tab's wall draws a blocking line through the clicked points, its preview following the cursor; ending it (Escape) puts it on the map as one undoable create.</summary>
        [Fact]
        public void BarrierDrawnThroughClickedPointsBlocks()
        {
            NewBlankMap();
            DrasavoLogger.errorOccurred = false;
            ClickIn(Menu.t2MapBuildingBarrier, "Wall");
            ClickMapAt(200f, 200f);
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            Assert.False(DrasavoLogger.errorOccurred); // the barrier's preview mark follows the cursor

            var barrier = Assert.IsAssignableFrom<ArkenTilePresetRepeatable>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.Equal(2, barrier.Points.Count);
            Assert.True(barrier.Blocking.BlockingEnabled);
            Assert.True(barrier.Blocking.Light); // a wall, unlike a window, stops light and sight
            Assert.True(barrier.Blocking.Vision);
            MapObjectUpgrade wall = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            InputManager.ExternalHotkeyPress("Undo");
            Assert.False(wall.gameObject.activeSelf);
        }

        /// <summary>A left-button drag along y = 200 from x = 200 to toX, held first for half a second.</summary>
        internal static void DragAlong(float toX)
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

        /// <summary>"Placement: Tile Tiled" paints the picked pack tile over the cells a drag crosses, as one terrain object.</summary>
        [Fact]
        public void TerrainStrokeIsOneTiledObject()
        {
            NewBlankMap();
            PackTile("Flagstones");
            Pick("Flagstones");
            InputManager.ExternalHotkeyPress("Placement: Tile Tiled");
            DragAlong(500f);

            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal(MapOptions.ObjectPlacementType.Tile, terrain._placementType);
            Assert.Equal("Flagstones", terrain.TileInfo.PresetName);
            Assert.True(terrain.MyObject.GetComponent<SpriteRenderer>().size.x > 2.56f); // wider than one 2.56 cell
        }

        /// <summary>On the iso grid, "Placement: Tile Tiled" paints an unturned terrain object, even with content eyedropped from a turned object.</summary>
        [Fact]
        public void IsoTerrainStrokeIsUnturned()
        {
            PlacedCrate();
            PressKey(KeyCode.Escape);
            Click(OpenTab(Menu.t2MapToolsGrid).GetComponentInChildren<MapGridSettingsPanel>(true).isoGridBtn.gameObject);
            Assert.Equal(MapOptions.GridType.Iso, MapOptions.gridType);
            MoveMouseAway();
            ClickMapAt(300f, 200f);
            InputManager.ExternalHotkeyPress("Rotate 45 CW");
            EngineHost.RunFrames(3);
            OpenTab(Menu.t2MapBuildingEyedropper);
            MoveMouseAway();
            ClickMapAt(300f, 200f);
            Assert.Equal(315f, Mathf.Repeat(SelectedContentManager.CurrentlySelectedPreset.Rotation, 360f), 2);

            InputManager.ExternalHotkeyPress("Placement: Tile Tiled");
            DragAlong(500f);

            DrasavoMapTileUpgradeBase terrain = MapManagerUpgrade.CurrentMap.AllTilesPlaced[1];
            Assert.Equal(MapOptions.GridType.Iso, terrain._gridType);
            Assert.Equal(0f, terrain.TileInfo.Rotation);
        }

        /// <summary>A move of the cursor off the map's objects, so the next click on an object is not taken as a repeat.</summary>
        static void MoveMouseAway()
        {
            Input.SetMousePosition(new Vector3(700f, 500f, 0f));
            EngineHost.RunFrame();
        }

        /// <summary>"Placement: Tile Polygon" takes a corner per click; ending it (Escape) puts one terrain object with those corners on the map.</summary>
        [Fact]
        public void TerrainPolygonTakesTheClickedCorners()
        {
            NewBlankMap();
            PackTile("Flagstones");
            Pick("Flagstones");
            InputManager.ExternalHotkeyPress("Placement: Tile Polygon");
            DrasavoLogger.errorOccurred = false;
            ClickMapAt(200f, 200f);
            ClickMapAt(400f, 200f);
            ClickMapAt(300f, 400f);
            PressKey(KeyCode.Escape);

            Assert.False(DrasavoLogger.errorOccurred);
            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal("Flagstones", terrain.TileInfo.PresetName);
            Assert.Equal(3, ((ArkenTilePresetTileable)terrain.TileInfo).Points.Count);
        }

        /// <summary>A flat colour picked with the Colour tab's swatch paints the terrain with the Toolkit's built-in colour tile, tinted that colour.</summary>
        [Fact]
        public void FlatColourPaintsTintedTerrain()
        {
            NewBlankMap();
            ClickIn(Menu.t2MapBuildingColour, "Colour");
            Object.FindObjectOfType<SixThreeZero.UI.UI_ColorPicker>().SetSelectedColor(Color.red);
            DragAlong(400f);

            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Assert.Equal(MapOptions.ObjectPlacementType.Tile, terrain._placementType);
            Assert.True(LoadedTiles.IsBuiltInAsset(terrain.TileInfo));
            Assert.Equal(Color.red, terrain.TileInfo.Tint);
        }

        /// <summary>On a new blank map, lays the "Rope" pack line straight from (200, 200) to the given screen point.</summary>
        internal static void LayRope(Vector3 to)
        {
            NewBlankMap();
            PackTile("Rope", MapOptions.ObjectPlacementType.Line);
            Pick("Rope");
            InputManager.ExternalHotkeyPress("Placement: Line Straight");
            Input.SetMousePosition(new Vector3(200f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(30);
            Input.SetMousePosition(to);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>"Placement: Line Straight" lays the picked pack tile along a drag, spanning it.</summary>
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

        /// <summary>"Placement: Line Polygon" takes a point per click, the first too when it falls on the map's origin; ending it (Escape) lays the line.</summary>
        [Fact]
        public void PolygonLineStartedOnTheOriginKeepsItsFirstPoint()
        {
            NewBlankMap();
            PackTile("Rope", MapOptions.ObjectPlacementType.Line);
            Pick("Rope");
            InputManager.ExternalHotkeyPress("Placement: Line Polygon");
            Vector3 origin = Camera.main.WorldToScreenPoint(Vector3.zero);
            ClickMapAt(origin.x, origin.y);
            ClickMapAt(origin.x + 200f, origin.y);
            PressKey(KeyCode.Escape);

            var line = Assert.IsAssignableFrom<ArkenTilePresetRepeatable>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo);
            Assert.Equal(2, line.Points.Count);
        }

        /// <summary>A selected line's right-click "Split Line Here" cuts it at the cursor into two polygon lines meeting there, as one undoable edit.</summary>
        [Fact]
        public void SelectedLineIsSplitWhereRightClicked()
        {
            LayRope(new Vector3(400f, 200f, 0f));
            PressKey(KeyCode.Escape);
            MapObjectUpgrade line = Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>());
            ClickMapAt(250f, 200f);
            Assert.Same(line, Assert.Single(TileHolder.instance.SelectedTiles));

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
            InputManager.ExternalHotkeyPress("Undo");
            Assert.False(cut.gameObject.activeSelf);
        }

        /// <summary>"Placement: Replace" with another pack object picked turns the clicked object into it; undo turns it back.</summary>
        [Fact]
        public void ClickedObjectIsReplacedByThePickedOne()
        {
            MapObjectUpgrade crate = PlacedCrate();
            PackTile("Barrel");
            Pick("Barrel");
            InputManager.ExternalHotkeyPress("Placement: Replace");
            ClickMapAt(300f, 200f);

            Assert.Equal("Barrel", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
            InputManager.ExternalHotkeyPress("Undo");
            Assert.Equal("Crate", Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo.PresetName);
            // The replace was one step: the next undo takes back the crate's placing.
            InputManager.ExternalHotkeyPress("Undo");
            Assert.False(crate.gameObject.activeSelf);
        }

        /// <summary>A group's right-click "Create Group Preset", named at the prompt, writes the group preset to the media folder; picked in the content browser ("Your Content"), a click places the group's objects again.</summary>
        [Fact]
        public void GroupPresetIsWrittenAndPlacedAgain()
        {
            PlacedCrate();
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");
            InputManager.doubleRightClicked = false;
            Input.SetMousePosition(new Vector3(300f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();
            Click(Row(Object.FindObjectOfType<RightClickMenu2>(), "Create Group Preset").gameObject);
            EngineHost.RunFrames(2);
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Camp";
            PressKey(KeyCode.Return);
            EngineHost.RunFrames(5);
            string preset = FilePathLocation.ReturnCartographerMediaPath("", "") + "Camp.rwmeta";
            Assert.Equal(DrasavoTileUpgrade.TileCategory.Group, ((ArkenTileMeta)FilesManager.LoadFile(preset)).TileCategory);

            Pick("Camp", "Your Content");
            ClickMapAt(300f, 500f);
            Assert.Equal(4, MapManagerUpgrade.CurrentMap.AllTilesPlaced.Count);
            Assert.All(MapManagerUpgrade.CurrentMap.AllTilesPlaced, t => Assert.Equal("Crate", t.TileInfo.PresetName));
        }

        /// <summary>A checkbox of the Map settings tab shows the kept option; clicked, it sets the map option and keeps it in the config file.</summary>
        [Fact]
        public void SettingsCheckboxSetsAndKeepsTheMapOption()
        {
            MapOptions.SetAutoScroll(false);
            Transform settings = OpenTab(Menu.t2SettingsMap);
            EngineHost.RunFrame();
            var box = settings.Find("AutoScrollEncounter").GetComponent<UnityEngine.UI.Toggle>();
            Assert.False(box.isOn);

            Click(box.gameObject);
            Assert.True(MapOptions.autoScroll);
            Assert.True(ConfigFileManager.GetVariable("AutoScrollEncounter", false));
        }

        /// <summary>A click on one object of a group selects the group; the other object gets its selection box drawn over it, with no error.</summary>
        [Fact]
        public void GroupSelectedByAClickIsBoxed()
        {
            PlacedCrate();
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");
            EngineHost.RunFrames(30);
            ClickMapAt(600f, 500f);
            EngineHost.RunFrames(30);
            DrasavoLogger.errorOccurred = false;
            ClickMapAt(300f, 200f);
            EngineHost.RunFrames(3);
            Assert.Equal(2, TileHolder.instance.SelectedTiles.Count);
            Assert.False(DrasavoLogger.errorOccurred);
            Assert.True(((RectTransform)Object.FindObjectOfType<ObjSeelctionHighlight>().transform).sizeDelta.x > 0f);
        }

        /// <summary>"Group" joins the selected objects in one group; "Ungroup" takes them out again.</summary>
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

        /// <summary>An object Ctrl-clicked out of a selected group in the Layer Stack is left in it while the rest is ungrouped; selected with the others again, all are grouped anew.</summary>
        [Fact]
        public void ObjectLeftOutOfAnUngroupingIsGroupedAgain()
        {
            MapObjectUpgrade first = PlacedCrate();
            ClickMapAt(400f, 200f);
            PressKey(KeyCode.Escape);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");
            Transform stack = OpenTab(Menu.t2LayerStack);
            EngineHost.RunFrames(5);
            Input.SetKey(KeyCode.LeftControl, true);
            EngineHost.RunFrame();
            Click(System.Array.Find(stack.GetComponentsInChildren<LayerStackItemUI>(), r => r.MyPreset == first.MyTile.TileInfo).gameObject);
            Input.SetKey(KeyCode.LeftControl, false);
            EngineHost.RunFrame();
            InputManager.ExternalHotkeyPress("Ungroup");
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");

            Assert.Equal(2, TileManager.GetAllObjectsInGroup(first.MyTile.TileInfo.GroupID).Count);
        }
    }
}
