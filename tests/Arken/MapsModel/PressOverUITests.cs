using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsModel
{
    /// <summary>A press of the mouse over a window, a side-menu page, a prompt, a right-click menu or the Content Library's shortcuts is the UI's, not the map's: the map keeps its selection.</summary>
    public class PressOverUITests : Tests.Arken.Core.ToolkitFolder
    {
        public PressOverUITests()
        {
            try
            {
                BeforeStart();
                StartMainScene();
                AfterStart();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>Ends placing and selects the object with a click on the map where it stands.</summary>
        static void SelectWithAClick(MapObjectUpgrade obj)
        {
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            Vector3 at = Camera.main.WorldToScreenPoint(obj.transform.position);
            ClickMapAt(at.x, at.y);
            Assert.Same(obj, Assert.Single(TileHolder.instance.SelectedTiles));
        }

        /// <summary>The mouse pressed over the target, moved by the offset and let go, with the events the event system sends the target.</summary>
        internal static void PressAndDrag(GameObject target, Vector2 offset)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = target.transform.position };
            Input.SetMousePosition(data.position);
            Input.SetMouseButton(0, true);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            EngineHost.RunFrame();
            data.position += offset;
            Input.SetMousePosition(data.position);
            ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        /// <summary>With an ambience marker selected, a sound dragged from the Content Library onto Customize - Ambience's box becomes the marker's ambience.</summary>
        [Fact]
        public void ASoundDroppedOnTheAmbiencePageBecomesTheSelectedMarkersAmbience()
        {
            MapObjectUpgrade marker = Tests.Arken.Audio.MapAmbienceTests.PlaceStreamMarker();
            DrasavoAudio water = new DrasavoAudio("Water", "", "", false);
            water.AddTrack("Water 1", "Water 1.wav", new byte[44]);
            string sfx = FilePathLocation.ReturnNewSFXPath("", "") + "Water.rwmeta";
            FilesManager.SaveFile(water, System.IO.Path.ChangeExtension(sfx, ".rwfile"));
            FilesManager.SaveFile(new ArkenAudioMeta(water), sfx);
            SelectWithAClick(marker);
            Transform box = OpenTab(Menu.t2CustomizeAmbience).Find("CustomiseAmbience/DropAmbience");

            ContentLinkManager.ProcessLink("FOLDER|Audio/SFX||");
            EngineHost.RunFrames(5);
            DrasavoBaseMetaViewer row = WindowManager.WindowObjectForName("Content Library", "content library").GetComponentInChildren<DrasavoBaseMetaViewer>();
            Tests.Arken.Library.LibraryWindowTests.Drag(row.gameObject, box.gameObject);

            Assert.Same(marker, Assert.Single(TileHolder.instance.SelectedTiles));
            Assert.EndsWith("-Water.rwamb", marker.MyTile.TileInfo.Ambience.Path);
        }

        /// <summary>A click on a folder in the Content Library keeps the object selected on the map.</summary>
        [Fact]
        public void AClickOnAContentLibraryFolderKeepsTheMapSelection()
        {
            MapObjectUpgrade crate = MapsModelSceneTests.PlacedCrate();
            SelectWithAClick(crate);
            ContentLinkManager.ProcessLink("FOLDER|Audio||");
            EngineHost.RunFrames(5);

            PressAndDrag(WindowManager.WindowObjectForName("Content Library", "content library").GetComponentInChildren<ArkenFolderIconButton>().gameObject, Vector2.zero);

            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
        }

        /// <summary>Customize - Colour's hue slider dragged with the mouse keeps the object selected and changes its hue.</summary>
        [Fact]
        public void ACustomizeColourSliderDraggedWithTheMouseKeepsTheSelectionAndChangesTheObject()
        {
            MapObjectUpgrade crate = MapsModelSceneTests.PlacedCrate();
            SelectWithAClick(crate);
            ImageManipulationPanel panel = OpenTab(Menu.t2CustomizeColour).GetComponentInChildren<ImageManipulationPanel>();
            float hue = crate.MyTile.TileInfo.Hue;

            PressAndDrag(panel.hueSlider.gameObject, new Vector2(30f, 0f));

            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
            Assert.NotEqual(hue, crate.MyTile.TileInfo.Hue);
            Assert.Equal(panel.hueSlider.value, crate.MyTile.TileInfo.Hue, 3);
        }
    

        /// <summary>The tint prompt opened by its hotkey over a selected object with no swatch saved yet: Default, Add Preset and the new swatch pressed with the mouse keep the object selected; Default gives it white and the swatch is saved.</summary>
        [Fact]
        public void TheTintPromptPressedOverTheMapKeepsTheSelection()
        {
            HotkeyManager.AssignHotkey("Manipulation: Tint", new HotkeyManager.Hotkey((int)KeyCode.F9, false, false, false, false, false), true);
            MapObjectUpgrade crate = MapsModelSceneTests.PlacedCrate();
            SelectWithAClick(crate);
            PressKey(KeyCode.F9);
            AColorPicker prompt = Object.FindObjectOfType<AColorPicker>();

            PressAndDrag(prompt.transform.Find("Default").gameObject, Vector2.zero);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
            Assert.Equal(Color.white, crate.MyTile.TileInfo.Tint);
            PressAndDrag(prompt.transform.Find("AddPreset").gameObject, Vector2.zero);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
            Assert.Equal("#FFFFFFFF", ConfigFileManager.GetVariable("ColourPresets"));
            PressAndDrag(prompt.presetHolder.GetComponentInChildren<ColourPromptPreset>().gameObject, Vector2.zero);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
        }

        /// <summary>A Content Library shortcut pressed with the mouse opens its folder and keeps the map selection.</summary>
        [Fact]
        public void AContentLibraryShortcutPressedWithTheMouseOpensItsFolderAndKeepsTheSelection()
        {
            MapObjectUpgrade crate = MapsModelSceneTests.PlacedCrate();
            SelectWithAClick(crate);
            System.IO.Directory.CreateDirectory(FilePathLocation.ReturnMapBasePath("", "") + "Dungeons");
            ContentLinkManager.ProcessLink("FOLDER|Maps||");
            EngineHost.RunFrames(20);
            ContentLibraryFileBrowser browser = WindowManager.WindowObjectForName("Content Library", "content library").GetComponent<ContentLibraryFileBrowser>();
            GameObject header = browser.GetComponentInParent<ArkenWindowUI>().transform.Find("Header").gameObject;
            Tests.Arken.Core.WindowFrameTests.Drag(header, header.transform.position, new Vector2(400f - browser.shortcutPanel.transform.position.x, -400f)); // the bar on screen
            Tests.Arken.Library.LibraryWindowTests.Drag(browser.contentHolder.GetComponentInChildren<ArkenFolderIconButton>().gameObject, browser.shortcutPanel.dropBox.gameObject);
            SelectWithAClick(crate);
            ContentLinkManager.ProcessLink("FOLDER|Audio||");
            EngineHost.RunFrames(5);

            PressAndDrag(browser.shortcutPanel.holder.GetComponentInChildren<ContentLibraryFolderShortcut>().myBtn.gameObject, Vector2.zero);

            Assert.Equal("Maps/Dungeons", browser.CurrentFolderOnly);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));
        }

        /// <summary>On the map's right-click menu of one of three crates, a submenu entry pressed with the mouse keeps the crate selected, and "Select all of this item" pressed with the mouse selects all three.</summary>
        [Fact]
        public void TheMapsRightClickMenuPressedWithTheMouseActsOnTheSelection()
        {
            MapObjectUpgrade crate = MapsModelSceneTests.PlacedCrate();
            ClickMapAt(400f, 200f);
            ClickMapAt(500f, 200f);
            SelectWithAClick(crate);

            RightClickMenu2 menu = RightClickedMenu(crate);
            ExecuteEvents.Execute(MapsModelSceneTests.Row(menu, "Layering").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrame();
            PressAndDrag(MapsModelSceneTests.Row(System.Array.Find(Object.FindObjectsOfType<RightClickMenu2>(), m => m != menu), "Move to top").gameObject, Vector2.zero);
            Assert.Same(crate, Assert.Single(TileHolder.instance.SelectedTiles));

            PressAndDrag(MapsModelSceneTests.Row(RightClickedMenu(crate), "Select all of this item").gameObject, Vector2.zero);
            Assert.Equal(3, TileHolder.instance.SelectedTiles.Count);
        }

        /// <summary>The menu a right click on the selected object opens.</summary>
        static RightClickMenu2 RightClickedMenu(MapObjectUpgrade obj)
        {
            InputManager.doubleRightClicked = false;
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(obj.transform.position));
            EngineHost.RunFrames(30); // no double right click with the last
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();
            return Object.FindObjectOfType<RightClickMenu2>();
        }
    }
}
