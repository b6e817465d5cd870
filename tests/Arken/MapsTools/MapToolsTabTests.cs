using UnityEngine;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsTools
{
    /// <summary>The Map Background and Locked Content tabs, Toggle UI, the player view window hotkeys and the fog warning text in the running main scene.</summary>
    public class MapToolsTabTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapToolsTabTests()
        {
            Display.Connect(1280, 720); // a second monitor, for the player screen
            try
            {
                BeforeStart();
                StartMainScene();
                AfterStart();
                EngineHost.RunFrames(2);
            }
            catch { Dispose(); throw; }
        }

        static MapBackgroundTexture Layers => Object.FindObjectOfType<MapBackgroundTexture>();

        static Texture Tiled(Transform layer) => layer.GetComponent<SpriteRenderer>().material.GetTexture("_TiledTex");

        /// <summary>Grass1 on the background: its foliage and grass layers shown (each its own texture) where the map camera looks, the others hidden.</summary>
        static void GrassShown()
        {
            MapBackgroundTexture layers = Layers;
            Assert.True(layers.frontLayer.gameObject.activeSelf && layers.backLayer.gameObject.activeSelf);
            Assert.False(layers.midLayer.gameObject.activeSelf || layers.midLayer2.gameObject.activeSelf);
            Assert.Same(TextureReference.instance.mapBGFoliageTile, Tiled(layers.frontLayer));
            Assert.Same(TextureReference.instance.mapBGGrass, Tiled(layers.backLayer));
        }

        /// <summary>The colour picked with the tab's colour selector (the wheel: the outside picker's part).</summary>
        static void PickColour(Color colour)
        {
            Scene.Click(Scene.Open<MapBackgroundSettingsPanel>("Menu - Map Tools - Map Background").mapBGColourSelector);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(colour);
        }

        /// <summary>A texture picked on the Map Background tab shows on the map's background layers, which follow the map camera; it is the saved map's when reopened.</summary>
        [Fact]
        public void BackgroundTexturePickedOnTheTabShowsAndIsKept()
        {
            MapBackgroundSettingsPanel panel = Scene.Open<MapBackgroundSettingsPanel>("Menu - Map Tools - Map Background");
            panel.mapBGTextureDropdown.value = 0;
            Assert.False(Layers.frontLayer.gameObject.activeSelf || Layers.backLayer.gameObject.activeSelf);
            panel.mapBGTextureDropdown.value = 1;
            Assert.Equal("Grass1", MapManagerUpgrade.CurrentMap.BackgroundTexture);
            GrassShown();

            SaveAs("Crypt");
            Unload(save: false);
            InputManager.ExternalHotkeyPress("Set Background Texture: None");
            Assert.False(Layers.frontLayer.gameObject.activeSelf);
            OpenInMapBrowser("Crypt");
            Assert.Equal("Crypt", MapManagerUpgrade.CurrentMap.Name);
            GrassShown();
            InputManager.ExternalHotkeyPress("Map Scroll Up");
            EngineHost.RunFrames(10);
            Vector3 camera = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position;
            Assert.Equal(new Vector3(camera.x, camera.y, 0f), Layers.backLayer.position);
        }

        /// <summary>A colour picked on the Map Background tab resets the texture to none; "set as default" makes the next New Map take that colour and texture.</summary>
        [Fact]
        public void BackgroundColourResetsTheTextureAndDefaultsGoToTheNextNewMap()
        {
            MapBackgroundSettingsPanel panel = Scene.Open<MapBackgroundSettingsPanel>("Menu - Map Tools - Map Background");
            GrassShown(); // the start's New Map
            PickColour(Color.red);
            Assert.Equal(Color.red, MapOptions.backgroundColor);
            Assert.Equal(0, panel.mapBGTextureDropdown.value);
            Assert.Equal("None", MapManagerUpgrade.CurrentMap.BackgroundTexture);
            Assert.False(Layers.frontLayer.gameObject.activeSelf || Layers.backLayer.gameObject.activeSelf);

            Scene.Click(panel, "SetAsDefault");
            OpenTab(Menu.t1Maps);
            Transform newMap = OpenTab(Menu.t2MapsNewMap);
            newMap.Find("MapName").GetComponent<DrasavoInputField>().text = "Cave";
            Click(newMap.Find("CreateMap").gameObject);
            Scene.Answer(false); // the changed start map is not saved
            EngineHost.RunFrames(30);
            Assert.Equal("Cave", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal("None", MapManagerUpgrade.CurrentMap.BackgroundTexture);
            Assert.Equal(Color.red, MapManagerUpgrade.CurrentMap.BackgroundColor);
        }

        /// <summary>A colour picked on the Map Background tab is the main camera's background; a saved map with another colour reopened shows its own.</summary>
        [Fact]
        public void PickedColourIsTheCamerasAndAReopenedMapShowsItsOwn()
        {
            Camera main = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
            PickColour(Color.red);
            Assert.Equal(Color.red, main.backgroundColor);
            SaveAs("Crypt");
            PickColour(Color.blue);
            Assert.Equal(Color.blue, main.backgroundColor);

            Unload(save: false);
            OpenInMapBrowser("Crypt");
            Assert.Equal(Color.red, main.backgroundColor);
        }

        /// <summary>On the Locked Content tab (lock icons always shown while open), "Objects" ticked and Lock locks a placed object (no longer clickable) and unticks the categories; ticked again, Unlock frees it.</summary>
        [Fact]
        public void LockedContentTabLocksAndUnlocksObjects()
        {
            MapObjectUpgrade light = MapsToolsSceneTests.PlaceLight(out _);
            DrasavoTilePresetBase preset = light.MyTile.TileInfo;
            LockedPanel panel = Scene.Open<LockedPanel>("Menu - Map Tools - Locked Content");
            Assert.Equal(2, MapOptions.overlayState["Locked"]);

            Scene.Click(panel.objectToggle);
            Scene.Click(panel, "Lock");
            Assert.True(preset.Locked);
            Assert.False(light.GetComponent<MapClickableObject>().enabled);
            Assert.Equal("Lock state updated!", panel.statusText.Text);
            Assert.False(panel.objectToggle.isOn);

            Scene.Click(panel.objectToggle);
            Scene.Click(panel, "Unlock");
            Assert.False(preset.Locked);
            Assert.True(light.GetComponent<MapClickableObject>().enabled);
        }

        /// <summary>The "Toggle UI" hotkey hides the main canvas and shows it again.</summary>
        [Fact]
        public void ToggleUIHidesTheCanvasAndShowsItAgain()
        {
            Canvas canvas = GameObject.FindWithTag("MainMenuCanvas").GetComponent<Canvas>();
            Assert.True(canvas.enabled);
            InputManager.ExternalHotkeyPress("Toggle UI");
            Assert.False(canvas.enabled);
            InputManager.ExternalHotkeyPress("Toggle UI");
            Assert.True(canvas.enabled);
        }

        /// <summary>With no player screen the player view window hotkeys open the add-screen window; with one, they hide, show and toggle the player view box.</summary>
        [Fact]
        public void PlayerViewWindowHotkeysShowAndHideTheBox()
        {
            GameObject box = Object.FindObjectOfType<ToggleDMViewButton>().playerViewUI;
            InputManager.ExternalHotkeyPress("Show player view window");
            EngineHost.RunFrame();
            Assert.NotNull(Object.FindObjectOfType<AddNewScreenPanel>());
            Assert.False(box.activeSelf);

            Tests.Arken.Launcher.DisplayJobTests.ActivatePlayerScreen(1);
            InputManager.ExternalHotkeyPress("Hide player view window");
            Assert.False(box.activeSelf);
            InputManager.ExternalHotkeyPress("Show player view window");
            Assert.True(box.activeSelf);
            InputManager.ExternalHotkeyPress("Toggle player view window");
            Assert.False(box.activeSelf);
        }

        /// <summary>The fog warning text is shown while the fog page's checkbox is on and fog is active.</summary>
        [Fact]
        public void FogWarningTextShowsWhileTickedAndFogIsOn()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            GameObject label = GameObject.FindWithTag("MainMenuCanvas").GetComponentInChildren<FogOfWarWarningText>(true).gameObject;
            if (!FogOfWarOptions.fogEnabled)
                Scene.Click(panel.toggleFogOfWarBtn);
            if (!panel.fogOfWarWarningCheckbox.isOn)
                Scene.Click(panel.fogOfWarWarningCheckbox);
            Assert.True(label.activeSelf);

            Scene.Click(panel.fogOfWarWarningCheckbox);
            Assert.False(label.activeSelf);
            Scene.Click(panel.fogOfWarWarningCheckbox);
            Assert.True(label.activeSelf);
            Scene.Click(panel.toggleFogOfWarBtn);
            Assert.False(label.activeSelf);
        }
    }
}
