using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>Map tool jobs through the main scene's own panels and widgets, started behind the gate, on a blank map.</summary>
    public class MapsToolsPanelTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapsToolsPanelTests()
        {
            try
            {
                StartMainScene();
                EngineHost.RunFrames(2);
            }
            catch { Dispose(); throw; }
        }

        /// <summary>At start a blank "New Map" is written from the new-map defaults in config (time of day in hours) and opened, its settings in force.</summary>
        [Fact]
        public void BlankMapIsWrittenAndOpenedAtStart()
        {
            Assert.True(System.IO.File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmap"));
            Assert.True(System.IO.File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmeta"));
            Assert.Equal("New Map", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(0.5f, AmbientLight.timeOfDay, 3);
            Assert.False(MapManagerUpgrade.CurrentMap.UnsavedChanges);
        }

        static FoW.FogOfWar Fog(CameraManagement.Cameras c) => CameraManagement.GetCamera(c).GetComponent<FoW.FogOfWar>();

        static readonly Vector3 Somewhere = new Vector3(30f, -12f, 0f);

        /// <summary>A widget shown with its settings row is kept shown in config; its close button (shown by the widget settings widget) asks, then hides it; its row's colour tints it.</summary>
        [Fact]
        public void WidgetsAreShownClosedAndTinted()
        {
            Assert.False(ConfigFileManager.VariableExists("WidgetActive-Ping"));
            GameObject ping = Scene.Widget("Ping");
            Assert.True(ConfigFileManager.GetVariable("WidgetActive-Ping", false));

            WidgetSettingsWidget settings = Scene.Widget("Widget settings").GetComponent<WidgetSettingsWidget>();
            Scene.Click(settings, "CloseButtons");
            Scene.Click(ping.GetComponentInChildren<CloseWidgetButton>());
            Scene.Answer(true);
            Assert.False(ping.activeSelf);
            Assert.False(ConfigFileManager.GetVariable("WidgetActive-Ping", true));

            WidgetSettingsBlock row = Object.FindObjectsOfType<WidgetSettingsBlock>().Single(b => b.myWidgetName == "Zoom");
            Scene.Click(row.myColourSelector);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(Color.red); // the wheel: the outside picker's part
            Assert.Equal(Color.red, WidgetManager.instance.zoomWidget.GetComponent<DrasavoUIImage>().color);
            Assert.Equal(Color.red, ConfigFileManager.GetVariable("WidgetColour-Zoom", Color.white));
        }

        /// <summary>The widget settings store the strip's height as a share (laid out from 150 to 1800 px) and whether names show.</summary>
        [Fact]
        public void WidgetStripHeightAndNamesAreKept()
        {
            WidgetSettingsPanel panel = Scene.Open<WidgetSettingsPanel>("Menu - Settings - Widgets");
            panel.widgetHeightSlider.value = 0f;
            Assert.Equal(150f, WidgetManager.instance.otherWidgetHolder.sizeDelta.y);
            panel.widgetHeightSlider.value = 1f;
            Assert.Equal(1800f, WidgetManager.instance.otherWidgetHolder.sizeDelta.y);
            Assert.Equal(1f, ConfigFileManager.GetVariable("WidgetHolderHeight", 0f));

            Assert.True(panel.showWidgetNamesToggle.isOn);
            Scene.Click(panel.showWidgetNamesToggle);
            Assert.False(WidgetManager.instance.widgetNameObjects[0].activeSelf);
            Assert.False(ConfigFileManager.GetVariable("ShowWidgetNames", true));
        }

        /// <summary>The fog panel's buttons and the hotkeys fill and clear the fog on both the GM and the player camera.</summary>
        [Fact]
        public void FogButtonsFillAndClearBothViews()
        {
            Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            SetFogOfWarOption buttons = Object.FindObjectOfType<SetFogOfWarOption>();

            Scene.Click(buttons, "ClearFog");
            Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(Somewhere));
            Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(Somewhere));

            Scene.Click(buttons, "ResetFog");
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(Somewhere));
            Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(Somewhere));

            InputManager.ExternalHotkeyPress("Clear all fog");
            Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(Somewhere));
            InputManager.ExternalHotkeyPress("Reset fog");
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(Somewhere));
        }

        /// <summary>Each map level keeps its own fog: a level seen first is fully fogged, and going back brings the level's revealed fog back; the saved chunk lists are per level.</summary>
        [Fact]
        public void FogIsKeptPerLevel()
        {
            Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            MapOptions.SetMapLevel(0);
            try
            {
                Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ClearFog");
                MapOptions.SetMapLevel(1);
                Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(Somewhere));
                Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(Somewhere));

                MapOptions.SetMapLevel(0);
                Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(Somewhere));
                FogOfWarCamera levels = Assert.Single(CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponents<FogOfWarCamera>());
                levels.SetFOWForLevel(0);
                Assert.True(levels.fogLevelValues[1].TrueForAll(c => System.Array.TrueForAll(c.fogData, b => b == 255)));
                Assert.True(levels.fogLevelValues[0].Exists(c => System.Array.Exists(c.fogData, b => b == 0)));
            }
            finally { MapOptions.SetMapLevel(0); }
        }

        /// <summary>The fog switch, the fog widget and the fog panel's button turn fog on and off for both cameras, and the switch follows.</summary>
        [Fact]
        public void FogSwitchesShowFogOnBothCameras()
        {
            Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            var toggle = Object.FindObjectOfType<EnableFogOfWarButton>().GetComponent<ArkenCheckbox>();
            if (toggle.isOn)
                Scene.Click(toggle);
            Assert.False(FogOfWarOptions.fogEnabled);

            Scene.Click(toggle);
            Assert.True(FogOfWarOptions.fogEnabled);
            Assert.True(Fog(CameraManagement.Cameras.Main).enabled);
            Assert.True(Fog(CameraManagement.Cameras.Player).enabled);

            FogOfWarWidget widget = Scene.Widget("Fog of war").GetComponent<FogOfWarWidget>();
            Scene.Click(widget.toggleFogBtn);
            Assert.False(toggle.isOn);
            Assert.False(Fog(CameraManagement.Cameras.Main).enabled);
            Assert.False(Fog(CameraManagement.Cameras.Player).enabled);

            Scene.Click(Object.FindObjectOfType<FogOfWarPanel>().toggleFogOfWarBtn);
            Assert.True(FogOfWarOptions.fogEnabled);
            Assert.True(toggle.isOn);
        }

        /// <summary>Only the dynamic (Vision) mode dims explored fog, fully when already-seen areas are hidden.</summary>
        [Fact]
        public void FogModeSetsTheExploredFogAmount()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            Scene.Click(panel.dynamicFogReveal);
            Assert.Equal(FogOfWarOptions.FogMode.Vision, FogOfWarOptions.fogMode);
            bool hide = panel.hideAlreadySeenCheckbox.isOn;
            Assert.Equal(hide ? 1f : 0.75f, Fog(CameraManagement.Cameras.Main).partialFogAmount);

            Scene.Click(panel.hideAlreadySeenCheckbox);
            Assert.Equal(hide ? 0.75f : 1f, Fog(CameraManagement.Cameras.Main).partialFogAmount);
            Assert.Equal(hide ? 0.75f : 1f, Fog(CameraManagement.Cameras.Player).partialFogAmount);
            Scene.Click(panel.hideAlreadySeenCheckbox);
            Scene.Click(panel.manualFogReveal);
            Assert.NotEqual(FogOfWarOptions.FogMode.Vision, FogOfWarOptions.fogMode);
            Assert.Equal(0f, Fog(CameraManagement.Cameras.Player).partialFogAmount);
        }

        /// <summary>The brush size is kept in config; with the erase brush held over the map the fog there clears on both views, one undo per stroke; the panel's none button puts the brush away.</summary>
        [Fact]
        public void FogBrushErasesWhileHeld()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            var size = Object.FindObjectOfType<FogOfWarBrushSize>().GetComponent<DrasavoSlider>();
            size.value = 3f;
            Assert.Equal(3f, ConfigFileManager.GetVariable("FogBrushSize", 0f));
            if (!FogOfWarOptions.fogEnabled)
                Scene.Click(panel.toggleFogOfWarBtn);
            Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ResetFog");
            Scene.Click(panel.brushShapeCircleBtn);
            Scene.Click(panel.brushTypeNoneBtn);
            Scene.Click(panel.brushTypeEraseBtn);
            Assert.Equal(FogOfWarOptions.FogType.Erase, FogOfWarOptions.brushType);
            Assert.Equal(MapOptions.ObjectPlacementType.FoW, MapOptions.objectPlacementType);
            int undo = MapActionManager.UndoQueueSize;

            Input.SetMousePosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
            Vector3 under = CameraManagement.GetCamera(CameraManagement.Cameras.Main).ScreenToWorldPoint(Input.mousePosition);
            under.z = 0f;
            Input.SetMouseButton(0, true);
            EngineHost.RunFrames(5);
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
            Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under));
            Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(under));
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under + new Vector3(50f, 0f, 0f)));
            Assert.Equal(undo + 1, MapActionManager.UndoQueueSize);

            Scene.Click(panel.brushTypeNoneBtn);
            Assert.Equal(FogOfWarOptions.FogType.None, FogOfWarOptions.brushType);
            Assert.Equal(MapOptions.ObjectPlacementType.None, MapOptions.objectPlacementType);
        }

        /// <summary>With the paint brush held over revealed ground the fog comes back there on both views; one undo takes the stroke back.</summary>
        [Fact]
        public void FogBrushPaintsFogWhileHeld()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            if (!FogOfWarOptions.fogEnabled)
                Scene.Click(panel.toggleFogOfWarBtn);
            Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ClearFog");
            Scene.Click(panel.brushShapeCircleBtn);
            Scene.Click(panel.brushTypeBrushBtn);
            Vector3 under = new Vector3(3f, 3f, 0f);

            try
            {
                Mouse(under);
                Input.SetMouseButton(0, true);
                EngineHost.RunFrames(5);
                Input.SetMouseButton(0, false);
                EngineHost.RunFrames(2);
                Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under));
                Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(under));
                Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under + new Vector3(50f, 0f, 0f)));

                InputManager.ExternalHotkeyPress("Undo");
                Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under));
                Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(under));
            }
            finally { Scene.Click(panel.brushTypeNoneBtn); }
        }

        /// <summary>With the erase brush chosen, the box shape and then the circle picked again bring the brush back: held over the map it clears the fog there on both views.</summary>
        [Fact]
        public void FogBrushErasesAfterTheBoxShapeAndTheCircleAgain()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            if (!FogOfWarOptions.fogEnabled)
                Scene.Click(panel.toggleFogOfWarBtn);
            Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ResetFog");
            Scene.Click(panel.brushShapeCircleBtn);
            Scene.Click(panel.brushTypeEraseBtn);
            Scene.Click(panel.brushShapeBoxDragBtn);
            Scene.Click(panel.brushShapeCircleBtn);
            Vector3 under = new Vector3(3f, 3f, 0f);

            try
            {
                Mouse(under);
                Input.SetMouseButton(0, true);
                EngineHost.RunFrames(5);
                Input.SetMouseButton(0, false);
                EngineHost.RunFrames(2);
                Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(under));
                Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(under));
            }
            finally { Scene.Click(panel.brushTypeNoneBtn); }
        }

        /// <summary>The fog panel's look settings are kept: the GM's fog visibility, the warning text, and the fog colour (GM view at that visibility).</summary>
        [Fact]
        public void FogLookIsKept()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            panel.gmFogStrengthSlider.value = 0.3f;
            Assert.Equal(0.3f, ConfigFileManager.GetVariable("DMFogVisibility", 0f), 3);
            bool warning = FogOfWarOptions.fogWarningTextEnabled;
            Scene.Click(panel.fogOfWarWarningCheckbox);
            Assert.Equal(!warning, ConfigFileManager.GetVariable("FogOfWarWarningTextEnabled", warning));

            Scene.Click(panel.fogColourSelector);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(Color.blue); // the wheel: the outside picker's part
            Assert.Equal(Color.blue, FogOfWarOptions.fogColour);
            Assert.Equal(new Color(0f, 0f, 1f, 0.3f), Fog(CameraManagement.Cameras.Main).fogColor);
            Assert.Equal(Color.blue, Fog(CameraManagement.Cameras.Player).fogColor);
        }

        static Camera Cam(CameraManagement.Cameras c) => CameraManagement.GetCamera(c);

        /// <summary>Puts the mouse over a map point.</summary>
        static void Mouse(Vector2 map) => Input.SetMousePosition(MapRaycast.MapToScreen(map, Cam(CameraManagement.Cameras.Main)));

        /// <summary>Presses the left button over one map point, drags to another and lets go there.</summary>
        static void Drag(Vector2 from, Vector2 to, bool release = true)
        {
            Mouse(from);
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Mouse(to);
            EngineHost.RunFrames(2);
            if (!release)
                return;
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
        }

        static void ClickMap(Vector2 at, int button = 0)
        {
            Mouse(at);
            Input.SetMouseButton(button, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(button, false);
            EngineHost.RunFrame();
        }

        /// <summary>With the box shape a dragged box reveals the fog inside it on both views; undo brings the fog back.</summary>
        [Fact]
        public void BoxDragRevealsFogAndUndoRestoresIt()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ResetFog");
            Scene.Click(panel.brushShapeBoxDragBtn);
            Vector3 inside = new Vector3(5f, 5f, 0f), outside = new Vector3(15f, 5f, 0f);

            Drag(new Vector2(0f, 0f), new Vector2(10f, 10f));
            foreach (var cam in new[] { CameraManagement.Cameras.Main, CameraManagement.Cameras.Player })
            {
                Assert.False(Fog(cam).IsInPartialFog(inside));
                Assert.True(Fog(cam).IsInPartialFog(outside));
            }

            InputManager.ExternalHotkeyPress("Undo");
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(inside));
            Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(inside));
        }

        /// <summary>With the polygon shape each click adds a corner; the polygon is revealed on both views only when a right click ends it.</summary>
        [Fact]
        public void PolygonRevealsFogWhenFinished()
        {
            FogOfWarPanel panel = Scene.Open<FogOfWarPanel>("Menu - Live Play - Fog Of War");
            Scene.Click(Object.FindObjectOfType<SetFogOfWarOption>(), "ResetFog");
            Scene.Click(panel.brushShapePolygonBtn);
            Vector3 inside = new Vector3(2f, 2f, 0f), beyondTheSlope = new Vector3(8f, 8f, 0f);
            int undo = MapActionManager.UndoQueueSize;

            foreach (var corner in new[] { new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(0f, 10f) })
                ClickMap(corner);
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(inside));

            ClickMap(new Vector2(20f, 20f), 1);
            foreach (var cam in new[] { CameraManagement.Cameras.Main, CameraManagement.Cameras.Player })
            {
                Assert.False(Fog(cam).IsInPartialFog(inside));
                Assert.True(Fog(cam).IsInPartialFog(beyondTheSlope));
            }
            Assert.Equal(undo + 1, MapActionManager.UndoQueueSize);
        }

        /// <summary>The measurement widget's straight tool shows grid offset, squares and distance in the panel's square size and unit while dragged, and goes on release unless kept; the panel's choices are kept in config.</summary>
        [Fact]
        public void StraightMeasurementShowsTheDistance()
        {
            MeasurementWidget widget = Scene.Widget("Measurement").GetComponent<MeasurementWidget>();
            MeasurementPanel panel = Scene.Open<MeasurementPanel>("Menu - Live Play - Measurement");
            Scene.Type(panel.squareSizeInput, "5");
            panel.unitsDropdown.value = 1;
            panel.unitsDropdown.value = 0;
            Scene.Click(panel.persistentCheckbox);
            Assert.Equal(panel.persistentCheckbox.isOn, ConfigFileManager.GetVariable("MeasurementPersistent", !panel.persistentCheckbox.isOn));
            if (panel.persistentCheckbox.isOn)
                Scene.Click(panel.persistentCheckbox);
            Assert.Equal(5f, ConfigFileManager.GetVariable("MeasurementSquareSize", 0f));
            Assert.Equal((int)UnitConversion.DistanceUnit.foot, ConfigFileManager.GetVariable("MeasurementUnit", 9));
            Assert.False(ConfigFileManager.GetVariable("MeasurementPersistent", true));

            Scene.Click(widget, "Measurement0");
            Drag(new Vector2(0f, 0f), new Vector2(7.68f, 10.24f), false);
            Assert.NotNull(CanvasManager.PopunderCanvas.GetComponentInChildren<MeasurementToolStraight>());
            var label = CanvasManager.PopunderCanvas.GetComponentInChildren<DrasavoText>();
            Assert.Equal("(3.00,4.00)\n5.00sq.\n25.00ft", label.Text);

            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);
            Assert.Null(CanvasManager.PopunderCanvas.GetComponentInChildren<MeasurementToolStraight>());

            Scene.Type(panel.squareSizeInput, "five");
            Assert.Equal(5f, ConfigFileManager.GetVariable("MeasurementSquareSize", 0f));
            Scene.Click(panel.visibleToPlayerCheckbox);
            Assert.Equal(MeasurementPanel.visibleToPlayers, ConfigFileManager.GetVariable("MeasurementVisibleToPlayers", !MeasurementPanel.visibleToPlayers));
        }

        /// <summary>The grid panel's buttons, markings list and sliders set the map grid; snap points are kept in config.</summary>
        [Fact]
        public void GridPanelSetsTheMapGrid()
        {
            MapGridSettingsPanel panel = Scene.Open<MapGridSettingsPanel>("Menu - Map Tools - Grid");
            Scene.Click(panel.noGridBtn);
            Assert.False(MapOptions.gridEnabled);
            Scene.Click(panel.hexGridBtn);
            Assert.True(MapOptions.gridEnabled);
            Assert.Equal(MapOptions.GridType.Hex, MapOptions.gridType);
            Scene.Click(panel.squareGridBtn);
            Assert.Equal(MapOptions.GridType.Square, MapOptions.gridType);

            panel.gridMarkingDropdown.value = 2;
            Assert.Equal(MapOptions.GridDisplay.Dot, MapOptions.gridDisplay);
            panel.gridTransparencySlider.value = 0.4f;
            Assert.Equal(0.4f, MapOptions.gridTransparency);
            panel.gridSnapPointsSlider.value = 2.9f;
            Assert.Equal(2, ConfigFileManager.GetVariable("GridSnappingPoints", 0));

            GridWidget widget = Scene.Widget("Grid").GetComponent<GridWidget>();
            Scene.Click(widget.isoGridBtn);
            Assert.Equal(MapOptions.GridType.Iso, MapOptions.gridType);
            Scene.Click(widget.noGridBtn);
            Assert.False(MapOptions.gridEnabled);
            Scene.Click(widget.squareGridBtn);
        }

        /// <summary>Numeric map options typed in the settings are stored; bad or non-positive autosave minutes put "5" back in the field only.</summary>
        [Fact]
        public void NumericMapOptionsAreStored()
        {
            Scene.Open<SetMapOptionFloat>("Menu - Settings - Autosave");
            var autosave = Object.FindObjectsOfType<SetMapOptionFloat>().Single(o => o.myOption == "AutosaveTimer").GetComponent<TMPro.TMP_InputField>();
            Scene.Type(autosave, "12");
            Assert.Equal(12, ConfigFileManager.GetVariable("AutosaveTimerOption", 0));
            Scene.Type(autosave, "-3");
            Assert.Equal("5", autosave.text);
            Scene.Type(autosave, "soon");
            Assert.Equal(12, ConfigFileManager.GetVariable("AutosaveTimerOption", 0));

            Scene.Open<SetMapOptionFloat>("Menu - Settings - Map");
            TMPro.TMP_InputField Field(string option) => Object.FindObjectsOfType<SetMapOptionFloat>().Single(o => o.myOption == option).GetComponent<TMPro.TMP_InputField>();
            Scene.Type(Field("LinePlacementWidth"), "1");
            Assert.Equal(2.56f, ConfigFileManager.GetVariable("DefaultLinePlacementWidth", 0f), 4);
            Scene.Type(Field("PingSize"), "3");
            Assert.Equal(3f, MapOptions.pingSize);
            Assert.Equal(3f, ConfigFileManager.GetVariable("PingSize", 0f));
        }

        /// <summary>The ping widget's alert button and a click on the map put the alert ping on the GM's canvas, sized by the ping size, with its sound at the ping volume; it goes when its animation ends.</summary>
        [Fact]
        public void PingAppearsWithItsSoundAndGoes()
        {
            MapOptions.SetPingSize(2f);
            ConfigFileManager.SetConfigVariable("PingVolume", 0.5f);
            ConfigFileManager.SetConfigVariable("UIVolume", 1f);
            PingWidget widget = Scene.Widget("Ping").GetComponent<PingWidget>();
            Scene.Click(widget.alertPingBtn);
            Assert.True(widget.alertPingBtn.toggledOn);

            Mouse(new Vector2(3f, 4f));
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            var ping = Object.FindObjectOfType<MapPingObject>();
            Assert.NotNull(ping);
            Assert.Same(CanvasManager.PopunderCanvas, ping.transform.parent);
            Assert.Equal("AlertPing", ping.name.Replace("(Clone)", "").Trim());
            Assert.Equal(Vector3.one * 2f, ping.transform.localScale);
            var source = Object.FindObjectOfType<UISoundManager>().GetComponent<AudioSource>();
            Assert.Equal(0.5f, source.volume);

            Input.SetMouseButton(0, false);
            EngineHost.FrameDeltaTime = 0.1f;
            try { EngineHost.RunFrames(3); } finally { EngineHost.FrameDeltaTime = 1f / 60f; }
            Assert.True(ping == null);
        }

        /// <summary>An indicator row's list stores its overlay's display mode; the overlay widget's lock button switches the lock icons between always and with Alt.</summary>
        [Fact]
        public void OverlayModesAreStored()
        {
            Scene.Open<MapOverlayOption>("Menu - Settings - Indicators");
            MapOverlayOption locked = Object.FindObjectsOfType<MapOverlayOption>().Single(o => o.myOverlay == "Locked");
            locked.selectedOption.value = 0;
            locked.selectedOption.value = 2;
            Assert.Equal(2, MapOptions.overlayState["Locked"]);
            Assert.Equal(2, ConfigFileManager.GetVariable("LockedOverlayState", 0));

            OverlayWidget widget = Scene.Widget("Overlays").GetComponent<OverlayWidget>();
            Scene.Click(widget.lockedBtn);
            Assert.Equal(1, MapOptions.overlayState["Locked"]);
            Scene.Click(widget.lockedBtn);
            Assert.Equal(2, MapOptions.overlayState["Locked"]);
        }

        /// <summary>Display modes and a colour chosen in the indicator rows (the config written by the save loop) are the overlays' after a restart on the same data.</summary>
        [Fact]
        public void OverlayModesAndColourOutlastARestart()
        {
            Scene.Open<MapOverlayOption>("Menu - Settings - Indicators");
            MapOverlayOption[] rows = Object.FindObjectsOfType<MapOverlayOption>();
            rows.Single(o => o.myOverlay == "Animation").selectedOption.value = 0;
            rows.Single(o => o.myOverlay == "WallPoints").selectedOption.value = 2;
            rows.Single(o => o.myOverlay == "PolygonTilePoints").selectedOption.value = 0;
            Scene.Click(rows.Single(o => o.myOverlay == "Animation").iconColour);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(Color.blue); // the wheel: the outside picker's part
            Assert.Equal(Color.blue, MapOptions.overlayColor["Animation"]);
            EngineHost.FrameDeltaTime = 1f;
            try { EngineHost.RunFrames(302); } finally { EngineHost.FrameDeltaTime = 1f / 60f; }

            StartAgain();
            EngineHost.RunFrames(2);
            Assert.Equal(0, MapOptions.overlayState["Animation"]);
            Assert.Equal(2, MapOptions.overlayState["WallPoints"]);
            Assert.Equal(0, MapOptions.overlayState["PolygonTilePoints"]);
            Assert.Equal(Color.blue, MapOptions.overlayColor["Animation"]);
        }

        /// <summary>The lighting quality chosen in the settings is kept in config, and a change redraws the whole map once.</summary>
        [Fact]
        public void LightingQualityIsKeptInConfig()
        {
            LightingSettingsPanel panel = Scene.Open<LightingSettingsPanel>("Menu - Settings - Lighting");
            int refreshes = 0;
            Vector2FloatIntEvent count = (position, radius, level) => refreshes++;
            panel.lightingQualityDropdown.value = 3;
            EngineHost.RunFrame();
            MapManagerUpgrade.OnMapChanged += count;
            try
            {
                panel.lightingQualityDropdown.value = 2;
                EngineHost.RunFrame();
            }
            finally { MapManagerUpgrade.OnMapChanged -= count; }
            Assert.Equal(2, ConfigFileManager.GetVariable("LightingQuality", 0));
            Assert.Equal(1, refreshes);
        }

        /// <summary>The time widget's buttons set the ambient light at once with Shift, else fade forward; the nearest button lights.</summary>
        [Fact]
        public void TimeOfDayButtonsSetTheAmbientLight()
        {
            TimeOfDayWidget widget = Scene.Widget("Time of day").GetComponent<TimeOfDayWidget>();
            EngineHost.RunFrame();
            Light sun = Object.FindObjectOfType<AmbientLight>().GetComponent<Light>();

            InputManager.ShiftHeld = true;
            try { Scene.Click(widget.nightBtn); } finally { InputManager.ShiftHeld = false; }
            Assert.Equal(1f, AmbientLight.timeOfDay);
            Assert.True(widget.nightBtn.toggledOn);
            Assert.False(widget.noonBtn.toggledOn);

            EngineHost.FrameDeltaTime = 1f;
            try
            {
                Scene.Click(widget.noonBtn);
                EngineHost.RunFrames(6);
            }
            finally { EngineHost.FrameDeltaTime = 1f / 60f; }
            Assert.Equal(0.5f, AmbientLight.timeOfDay, 3);
            Assert.Equal(Color.white, sun.color);
            Assert.True(widget.noonBtn.toggledOn);
            Assert.False(widget.nightBtn.toggledOn);
        }

        /// <summary>Zooming the map updates the zoom widget's readout, 2000 over the main camera's size, with two decimals under 10%.</summary>
        [Fact]
        public void ZoomReadoutFollowsTheZoom()
        {
            ZoomWidget widget = Scene.Widget("Zoom").GetComponent<ZoomWidget>();
            string before = widget.currentZoomLevelText.Text;
            Input.SetMousePosition(new Vector3(300f, 200f, 0f)); // over the map, off the side menu: the zoom follows the cursor there
            InputManager.ExternalHotkeyPress("Zoom In");
            EngineHost.RunFrames(30);
            float size = Cam(CameraManagement.Cameras.Main).orthographicSize;
            float zoom = 2000f / size;
            Assert.Equal(zoom < 10f ? zoom.ToString("F2") + "%" : Mathf.FloorToInt(zoom) + "%", widget.currentZoomLevelText.Text);
            Assert.NotEqual(before, widget.currentZoomLevelText.Text);
        }
    }

    /// <summary>What a user does to the running main scene: clicks, typing, menu hotkeys, showing a widget.</summary>
    static class Scene
    {
        public static void Click(Component c)
        {
            ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
        }

        /// <summary>Clicks the named child (a path) of the object.</summary>
        public static void Click(Component parent, string path) => Click(parent.transform.Find(path));

        public static void Type(TMPro.TMP_InputField field, string text)
        {
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
            EngineHost.RunFrame();
        }

        /// <summary>Opens a side menu panel by its menu hotkey and returns its (now active) panel.</summary>
        public static T Open<T>(string menu) where T : Component
        {
            // Menus a selection asks for open a frame later; those come first.
            EngineHost.RunFrames(2);
            InputManager.ExternalHotkeyPress(menu);
            EngineHost.RunFrames(2);
            T panel = Object.FindObjectOfType<T>();
            Assert.NotNull(panel);
            return panel;
        }

        /// <summary>Shows a widget with its row's checkbox in the widget settings, if hidden; returns the widget.</summary>
        public static GameObject Widget(string name)
        {
            GameObject widget = WidgetManager.instance.GetWidget(name);
            if (!widget.activeSelf)
            {
                Open<WidgetSettingsPanel>("Menu - Settings - Widgets");
                WidgetSettingsBlock row = Object.FindObjectsOfType<WidgetSettingsBlock>().Single(b => b.myWidgetName == name);
                Click(row.widgetActiveToggle);
            }
            Assert.True(widget.activeInHierarchy);
            return widget;
        }

        /// <summary>Answers the open yes/no prompt.</summary>
        public static void Answer(bool yes)
        {
            YesNoPrompt prompt = Object.FindObjectOfType<YesNoPrompt>();
            Assert.NotNull(prompt);
            Click(prompt.transform.Find(yes ? "Yes" : "No"));
            EngineHost.RunFrames(2);
        }
    }
}
