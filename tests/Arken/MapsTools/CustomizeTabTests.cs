using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;
using Placed = Tests.Arken.MapsModel.MapsModelSceneTests;

namespace Tests.Arken.MapsTools
{
    /// <summary>The Customize tabs Colour, Blocking, Line and Tile on a placed object selected with a click, in the running main scene; each change kept in the saved map.</summary>
    public class CustomizeTabTests : Tests.Arken.Core.ToolkitFolder
    {
        public CustomizeTabTests()
        {
            try
            {
                BeforeStart();
                StartMainScene();
                AfterStart();
            }
            catch { Dispose(); throw; }
        }

        /// <summary>Ends placing, selects the object under the screen point with a click and opens the tab by its menu entry; returns the tab's panel.</summary>
        static T Customize<T>(float x, float y, SwapTabsWithGroup tab) where T : Component
        {
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(x, y);
            Assert.Single(TileHolder.instance.SelectedTiles);
            return OpenTab(tab).GetComponentInChildren<T>();
        }

        /// <summary>Saves the map under a name, unloads it and opens it again from the map browser; returns its one object's preset.</summary>
        static DrasavoTilePresetBase SavedAndReopened()
        {
            SaveAs("Crypt");
            Unload(save: false);
            OpenInMapBrowser("Crypt");
            return Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo;
        }

        /// <summary>The Colour tab's hue slider, pressed (an undo point) and moved, changes the selected object's hue as drawn; undo takes it back, redo again, and the saved map keeps it.</summary>
        [Fact]
        public void ColourTabHueSliderChangesTheObjectsHue()
        {
            MapObjectUpgrade crate = Placed.PlacedCrate();
            ImageManipulationPanel panel = Customize<ImageManipulationPanel>(300f, 200f, Menu.t2CustomizeColour);
            float hue = crate.MyTile.TileInfo.Hue;
            ExecuteEvents.Execute(panel.hueSlider.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerDownHandler);
            panel.hueSlider.value = 0.2f;
            EngineHost.RunFrames(2);
            Assert.Equal(0.2f, crate.MyTile.TileInfo.Hue, 3);
            Assert.Equal(0.2f, crate.MyTile.MyObject.GetComponent<Renderer>().material.GetColor("_HueColor").r, 3);

            InputManager.ExternalHotkeyPress("Undo");
            Assert.Equal(hue, crate.MyTile.TileInfo.Hue, 3);
            InputManager.ExternalHotkeyPress("Redo");
            Assert.Equal(0.2f, SavedAndReopened().Hue, 3);
        }

        /// <summary>On the Blocking tab, blocking switched on with "blocks movement" makes the selected object block movement, kept in the saved map.</summary>
        [Fact]
        public void BlockingTabMakesTheObjectBlockMovement()
        {
            MapObjectUpgrade crate = Placed.PlacedCrate();
            BlockingPanel panel = Customize<BlockingPanel>(300f, 200f, Menu.t2CustomizeBlocking);
            Assert.False(crate.MyTile.TileInfo.Blocking.Movement);
            Click(panel.blockingEnabledToggle.gameObject);
            Click(panel.blockMovementToggle.gameObject);
            Assert.True(crate.MyTile.TileInfo.Blocking.Movement);
            Assert.True(SavedAndReopened().Blocking.Movement);
        }

        /// <summary>The Line tab's width slider (in squares) widens the selected line, kept in the saved map.</summary>
        [Fact]
        public void LineTabWidthSliderWidensTheLine()
        {
            Placed.LayRope(new Vector3(400f, 200f, 0f));
            LinePanel panel = Customize<LinePanel>(250f, 200f, Menu.t2CustomizeLine);
            var line = (ArkenTilePresetRepeatable)Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo;
            panel.lineWidth.value = 0.5f;
            Assert.Equal(1.28f, line.Width, 3);
            Assert.Equal(1.28f, ((ArkenTilePresetRepeatable)SavedAndReopened()).Width, 3);
        }

        /// <summary>The Tile tab's scale slider sets the texture scale of the terrain selected with a click on its middle, as drawn, kept in the saved map.</summary>
        [Fact]
        public void TileTabScaleSliderScalesTheTexture()
        {
            NewBlankMap();
            PackTile("Flagstones");
            Pick("Flagstones");
            InputManager.ExternalHotkeyPress("Placement: Tile Tiled");
            Placed.DragAlong(500f);
            DrasavoMapTileUpgradeBase terrain = Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced);
            Vector3 middle = Camera.main.WorldToScreenPoint(terrain.MyObject.transform.position);
            TilePanel panel = Customize<TilePanel>(middle.x, middle.y, Menu.t2CustomizeTile);
            panel.tileScaleSlider.value = 0.5f;
            EngineHost.RunFrames(2);
            Assert.Equal(0.5f, ((ArkenTilePresetTileable)terrain.TileInfo).TileScale, 3);
            Assert.Equal(0.5f, terrain.MyObject.GetComponent<Renderer>().material.GetVector("_BaseScale").z, 3);
            Assert.Equal(0.5f, ((ArkenTilePresetTileable)SavedAndReopened()).TileScale, 3);
        }
    }
}
