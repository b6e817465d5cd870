using System;
using System.IO;
using System.Reflection;
using FoW;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>
    /// Map tool jobs run as the main scene joins them, in a fresh folder (the exe's folder is
    /// &lt;folder&gt;/app, where config.cfg lives).
    /// </summary>
    public class MapsToolsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "maps-tools-" + Guid.NewGuid().ToString("N"));

        public MapsToolsTests()
        {
            EngineHost.Reset();
            DropHandlersOfDestroyedObjects();
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            Application.SetDataPath(Path.Combine(folder, "app", "MastersToolkit_Data"));
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigFileManager.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            DropHandlersOfDestroyedObjects();
            Application.SetDataPath(null);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The scene's managers subscribe to static events for the life of the program; once a
        /// test's objects are destroyed their handlers are taken off, so no later test calls them.
        /// </summary>
        static void DropHandlersOfDestroyedObjects()
        {
            foreach (Type t in new[] { typeof(MapOptions), typeof(FogOfWarOptions), typeof(InputManager), typeof(MapManagerUpgrade), typeof(AmbientLight), typeof(DisplayManager), typeof(UISettings) })
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.GetValue(null) is Delegate d))
                        continue;
                    foreach (Delegate h in d.GetInvocationList())
                    {
                        if (h.Target is UnityEngine.Object o && o == null)
                            d = Delegate.Remove(d, h);
                    }
                    f.SetValue(null, d);
                }
            }
        }

        /// <summary>The scene's cameras, found by tag and name as CameraManagement looks them up; the two map cameras carry fog.</summary>
        static void Cameras()
        {
            foreach (string tag in new[] { "MainCamera", "PlayerMapCam", "PlayerMapUICam", "DiceCam", "ExportCam" })
            {
                var cam = new GameObject(tag == "ExportCam" ? "ExportMapCam" : tag, typeof(Camera));
                cam.tag = tag;
                if (tag == "MainCamera" || tag == "PlayerMapCam")
                {
                    cam.AddComponent<FogOfWar>();
                    cam.AddComponent<FogOfWarChunkManager>();
                    cam.AddComponent<FogOfWarCamera>();
                }
            }
            CameraManagement.Initialize();
        }

        static FogOfWar Fog(CameraManagement.Cameras cam) => CameraManagement.GetCamera(cam).GetComponent<FogOfWar>();

        /// <summary>maps-tools-1: first start writes the default widget states; showing and hiding a widget is kept in config.</summary>
        [Fact]
        public void WidgetsAreShownAndHiddenThroughConfig()
        {
            var manager = new GameObject("Widgets").AddComponent<WidgetManager>();
            var ping = new GameObject("Ping");
            manager.pingWidget = ping;
            Assert.True(ConfigFileManager.GetVariable("WidgetActive-Zoom", false));
            Assert.False(ConfigFileManager.VariableExists("WidgetActive-Ping"));

            manager.SetWidgetActive("Ping");
            Assert.True(ping.activeSelf);
            Assert.True(ConfigFileManager.GetVariable("WidgetActive-Ping", false));

            manager.SetWidgetInactive("Ping");
            Assert.False(ping.activeSelf);
            Assert.False(ConfigFileManager.GetVariable("WidgetActive-Ping", true));

            // A stored choice survives the next start's defaults.
            ConfigFileManager.SetConfigVariable("WidgetActive-Zoom", false);
            new GameObject("Widgets2").AddComponent<WidgetManager>();
            Assert.False(ConfigFileManager.GetVariable("WidgetActive-Zoom", true));
        }

        /// <summary>maps-tools-2: the widget strip height is stored as a share and laid out from 150 to 1800 px.</summary>
        [Fact]
        public void WidgetStripHeightIsStoredAsAShare()
        {
            var manager = new GameObject("Widgets").AddComponent<WidgetManager>();
            manager.otherWidgetHolder = new GameObject("Holder", typeof(RectTransform)).GetComponent<RectTransform>();

            manager.SetHeight(0f);
            Assert.Equal(150f, manager.otherWidgetHolder.sizeDelta.y);
            manager.SetHeight(1f);
            Assert.Equal(1800f, manager.otherWidgetHolder.sizeDelta.y);
            Assert.Equal(1f, ConfigFileManager.GetVariable("WidgetHolderHeight", 0f));
        }

        /// <summary>maps-tools-8: the fog buttons fill and clear the fog on both the GM and the player camera.</summary>
        [Fact]
        public void FogButtonsFillAndClearBothViews()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            EngineHost.RunFrame();
            var buttons = new GameObject("FogButtons").AddComponent<SetFogOfWarOption>();
            Vector3 somewhere = new Vector3(30f, -12f, 0f);

            buttons.ClearFog();
            Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(somewhere));
            Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(somewhere));

            buttons.ResetFog();
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(somewhere));
            Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(somewhere));

            InputManager.ExternalHotkeyPress("Clear all fog");
            Assert.False(Fog(CameraManagement.Cameras.Player).IsInPartialFog(somewhere));
            InputManager.ExternalHotkeyPress("Reset fog");
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(somewhere));
        }

        /// <summary>maps-tools-10: each map level keeps its own fog: a level seen first is fully fogged, and going back brings the level's revealed fog back; the saved chunk lists are per level.</summary>
        [Fact]
        public void FogIsKeptPerLevel()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            EngineHost.RunFrame();
            MapOptions.SetMapLevel(0);
            Vector3 somewhere = new Vector3(30f, -12f, 0f);
            try
            {
                new GameObject("FogButtons").AddComponent<SetFogOfWarOption>().ClearFog();
                MapOptions.SetMapLevel(1);
                Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(somewhere));
                Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(somewhere));

                MapOptions.SetMapLevel(0);
                Assert.False(Fog(CameraManagement.Cameras.Main).IsInPartialFog(somewhere));
                FogOfWarCamera levels = CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWarCamera>();
                levels.SetFOWForLevel(0);
                Assert.True(levels.fogLevelValues[1].TrueForAll(c => Array.TrueForAll(c.fogData, b => b == 255)));
                Assert.True(levels.fogLevelValues[0].Exists(c => Array.Exists(c.fogData, b => b == 0)));
            }
            finally { MapOptions.SetMapLevel(0); }
        }

        /// <summary>maps-tools-5: the brush size is kept in config; the function list and the hotkeys pick the brush and put fog placement on.</summary>
        [Fact]
        public void FogBrushIsChosenAndSized()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            EngineHost.RunFrame();
            new GameObject("TileManager").AddComponent<TileManager>();
            SelectedContentManager.Initialize();
            var go = new GameObject("Brush");
            go.SetActive(false);
            go.AddComponent<FogOfWarBrushSize>().SetBrushSize(3f);
            Assert.Equal(3f, ConfigFileManager.GetVariable("FogBrushSize", 0f));

            go.AddComponent<FogOfWarFunctionDropdown>().SetOption(1);
            Assert.Equal(FogOfWarOptions.FogType.Erase, FogOfWarOptions.brushType);
            Assert.Equal(MapOptions.ObjectPlacementType.FoW, MapOptions.objectPlacementType);
            InputManager.ExternalHotkeyPress("Fog brush type: Hide");
            Assert.Equal(FogOfWarOptions.FogType.Brush, FogOfWarOptions.brushType);
            go.GetComponent<FogOfWarFunctionDropdown>().SetOption(5);
            Assert.Equal(FogOfWarOptions.FogType.None, FogOfWarOptions.brushType);
            Assert.Equal(MapOptions.ObjectPlacementType.None, MapOptions.objectPlacementType);
        }

        /// <summary>maps-tools-6: a dragged box reveals the fog inside it on both views; undo brings the fog back.</summary>
        [Fact]
        public void BoxDragRevealsFogAndUndoRestoresIt()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            new GameObject("MapActions").AddComponent<MapActionManager>();
            new GameObject("MapCanvas", typeof(RectTransform)).tag = "MapCanvas";
            var holder = new GameObject("MapTileHolder").transform;
            EngineHost.RunFrame();
            FogOfWarOptions.SetFullFog();
            Vector3 inside = new Vector3(5f, 5f, 0f), outside = new Vector3(15f, 5f, 0f);

            var box = new BoxDragFogPlacement();
            box.StartPlacement(null, new Vector2(0f, 0f), holder);
            box.Placing(null, new Vector2(10f, 10f), holder);
            box.Update(new Vector2(10f, 10f));
            box.EndPlacement(null, new Vector2(10f, 10f), holder);

            foreach (var cam in new[] { CameraManagement.Cameras.Main, CameraManagement.Cameras.Player })
            {
                Assert.False(Fog(cam).IsInPartialFog(inside));
                Assert.True(Fog(cam).IsInPartialFog(outside));
            }

            MapActionManager.Undo();
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(inside));
            Assert.True(Fog(CameraManagement.Cameras.Player).IsInPartialFog(inside));
        }

        /// <summary>maps-tools-7: each click adds a corner; the polygon is revealed on both views only when the tool is let go.</summary>
        [Fact]
        public void PolygonRevealsFogWhenFinished()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            new GameObject("MapActions").AddComponent<MapActionManager>();
            new GameObject("MapCanvas", typeof(RectTransform)).tag = "MapCanvas";
            var holder = new GameObject("MapTileHolder").transform;
            EngineHost.RunFrame();
            FogOfWarOptions.SetFullFog();
            Vector3 inside = new Vector3(2f, 2f, 0f), beyondTheSlope = new Vector3(8f, 8f, 0f);

            var polygon = new PolygonFogPlacement();
            foreach (var corner in new[] { new Vector2(0f, 0f), new Vector2(10f, 0f), new Vector2(0f, 10f) })
                polygon.StartPlacement(null, corner, holder);
            Assert.False(polygon.CanForget());
            Assert.True(Fog(CameraManagement.Cameras.Main).IsInPartialFog(inside));

            polygon.Forget();
            Assert.True(polygon.CanForget());
            foreach (var cam in new[] { CameraManagement.Cameras.Main, CameraManagement.Cameras.Player })
            {
                Assert.False(Fog(cam).IsInPartialFog(inside));
                Assert.True(Fog(cam).IsInPartialFog(beyondTheSlope));
            }
            Assert.Equal(1, MapActionManager.UndoQueueSize);
        }

        /// <summary>maps-tools-3: the fog toggle turns fog on for both cameras, and follows when fog is turned off elsewhere.</summary>
        [Fact]
        public void FogToggleShowsFogOnBothCameras()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            var toggleObject = new GameObject("EnableFog", typeof(RectTransform));
            var toggle = toggleObject.AddComponent<UnityEngine.UI.Toggle>();
            var button = toggleObject.AddComponent<EnableFogOfWarButton>();
            toggle.onValueChanged.AddListener(button.EnableFogOfWar);
            FogOfWarOptions.DisableFog();
            EngineHost.RunFrame();

            toggle.isOn = true;
            Assert.True(FogOfWarOptions.fogEnabled);
            Assert.True(Fog(CameraManagement.Cameras.Main).enabled);
            Assert.True(Fog(CameraManagement.Cameras.Player).enabled);

            FogOfWarOptions.ToggleFog();
            Assert.False(toggle.isOn);
            Assert.False(Fog(CameraManagement.Cameras.Main).enabled);
            Assert.False(Fog(CameraManagement.Cameras.Player).enabled);
        }

        /// <summary>maps-tools-4: only Vision mode dims explored fog, fully when already-seen areas are hidden.</summary>
        [Fact]
        public void FogModeSetsTheExploredFogAmount()
        {
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            EngineHost.RunFrame();

            FogOfWarOptions.HideAlreadySeen(true);
            FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Vision);
            Assert.Equal(1f, Fog(CameraManagement.Cameras.Main).partialFogAmount);
            Assert.Equal(1f, Fog(CameraManagement.Cameras.Player).partialFogAmount);

            FogOfWarOptions.HideAlreadySeen(false);
            Assert.Equal(0.75f, Fog(CameraManagement.Cameras.Main).partialFogAmount);

            FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Brush);
            Assert.Equal(0f, Fog(CameraManagement.Cameras.Player).partialFogAmount);
        }

        /// <summary>maps-tools-9: the fog preferences come back from config when the scene starts.</summary>
        [Fact]
        public void FogPreferencesAreLoadedFromConfig()
        {
            ConfigFileManager.SetConfigVariable("DMFogVisibility", 0.3f);
            ConfigFileManager.SetConfigVariable("FogOfWarQuality", 0);
            ConfigFileManager.SetConfigVariable("FogOfWarWarningTextEnabled", false);
            ConfigFileManager.SetConfigVariable("FogBrushSize", 4f);
            Cameras();
            new GameObject("FogOfWarOptions").AddComponent<FogOfWarOptions>();
            EngineHost.RunFrame();

            Assert.Equal(0.3f, FogOfWarOptions.dmFogVisibility);
            Assert.Equal(0.1f, FogOfWarOptions.fogOfWarQuality);
            Assert.False(FogOfWarOptions.fogWarningTextEnabled);
            Assert.Equal(4f, FogOfWarOptions.brushSize);
        }

        /// <summary>maps-tools-11: a straight measurement shows squares, grid offset and distance in the chosen unit while dragged, and goes on release unless kept.</summary>
        [Fact]
        public void StraightMeasurementShowsTheDistance()
        {
            Cameras();
            var refs = new GameObject("References").AddComponent<GameObjectReference>();
            refs.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            refs.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            refs.drasavoText = Resources.Load<GameObject>("Prefabs/UI/ArkenText");
            EngineHost.RunFrame();
            CanvasManager.Initialize();
            new GameObject("Streaming").AddComponent<PlayerScreenStreaming>();
            DisplayManager.Initialize();
            var go = new GameObject("Measurement");
            go.SetActive(false);
            var panel = go.AddComponent<MeasurementPanel>();
            panel.SetSquareSize("5");
            panel.SetSquareUnits(0);
            panel.SetPersistent(false);
            panel.Initialize();

            var tool = new StraightMeasurementPlacement();
            tool.StartPlacement(null, new Vector2(0f, 0f), null);
            tool.Placing(null, new Vector2(7.68f, 10.24f), null);
            var label = CanvasManager.PopunderCanvas.GetComponentInChildren<DrasavoText>();
            Assert.Equal("(3.00,4.00)\n5.00sq.\n25.00ft", label.Text);

            tool.EndPlacement(null, new Vector2(7.68f, 10.24f), null);
            EngineHost.RunFrame();
            Assert.Null(CanvasManager.PopunderCanvas.GetComponentInChildren<MeasurementToolStraight>());
        }

        /// <summary>maps-tools-14: measurement preferences are saved and read back; text that is no number, or a unit off the list, changes nothing.</summary>
        [Fact]
        public void MeasurementPreferencesAreKeptInConfig()
        {
            var go = new GameObject("Measurement");
            go.SetActive(false);
            var panel = go.AddComponent<MeasurementPanel>();
            panel.SetSquareSize("2.5");
            panel.SetSquareUnits(1);
            panel.SetVisibleToPlayers(false);
            panel.SetPersistent(true);
            panel.SetDistanceUnitTextActive(false);

            panel.SetSquareSize("five");
            panel.SetSquareUnits(7);
            MeasurementPanel.squareSize = 0f;
            MeasurementPanel.unit = UnitConversion.DistanceUnit.inch;
            panel.Initialize();

            Assert.Equal(2.5f, MeasurementPanel.squareSize);
            Assert.Equal(UnitConversion.DistanceUnit.meter, MeasurementPanel.unit);
            Assert.False(MeasurementPanel.visibleToPlayers);
            Assert.True(MeasurementPanel.persistent);
            Assert.False(MeasurementPanel.distanceUnitTextActive);
        }

        /// <summary>maps-tools-37: the grid panel's shape, markings, on/off and snap points reach the map options.</summary>
        [Fact]
        public void GridPanelSetsTheMapGrid()
        {
            var go = new GameObject("Grid");
            go.SetActive(false);
            var panel = go.AddComponent<MapGridSettingsPanel>();
            panel.SetGridDisabled();
            panel.SetGridShape(1);
            Assert.True(MapOptions.gridEnabled);
            Assert.Equal(MapOptions.GridType.Hex, MapOptions.gridType);
            panel.SetGridShape(9);
            Assert.Equal(MapOptions.GridType.Square, MapOptions.gridType);

            panel.SetGridMarkings(2);
            Assert.Equal(MapOptions.GridDisplay.Dot, MapOptions.gridDisplay);
            panel.SetGridTransparency(0.4f);
            Assert.Equal(0.4f, MapOptions.gridTransparency);
            panel.SetGridSnapPoints(2.9f);
            Assert.Equal(2, ConfigFileManager.GetVariable("GridSnappingPoints", 0));
            panel.SetGridDisabled();
            Assert.False(MapOptions.gridEnabled);
        }

        /// <summary>maps-tools-40: numeric map options typed in the settings are stored; bad or non-positive autosave minutes put "5" back in the field only.</summary>
        [Fact]
        public void NumericMapOptionsAreStored()
        {
            var go = new GameObject("Option", typeof(RectTransform));
            go.SetActive(false);
            var field = go.AddComponent<TMPro.TMP_InputField>();
            var option = go.AddComponent<SetMapOptionFloat>();

            option.SetAutosaveTimer("12");
            Assert.Equal(12, ConfigFileManager.GetVariable("AutosaveTimerOption", 0));
            option.SetAutosaveTimer("-3");
            Assert.Equal("5", field.text);
            option.SetAutosaveTimer("soon");
            Assert.Equal(12, ConfigFileManager.GetVariable("AutosaveTimerOption", 0));

            option.SetDefaultLinePlacementWidth("1");
            Assert.Equal(2.56f, ConfigFileManager.GetVariable("DefaultLinePlacementWidth", 0f), 4);
            option.SetPingSize("3");
            Assert.Equal(3f, MapOptions.pingSize);
            Assert.Equal(3f, ConfigFileManager.GetVariable("PingSize", 0f));
        }

        /// <summary>maps-tools-21: a ping click puts the chosen ping on the GM's canvas, sized by the ping size, with its sound pitched by it at the ping volume; it goes when its animation ends.</summary>
        [Fact]
        public void PingAppearsWithItsSoundAndGoes()
        {
            Cameras();
            var refs = new GameObject("References").AddComponent<GameObjectReference>();
            refs.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            refs.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            var sounds = new GameObject("UISounds");
            sounds.SetActive(false);
            var soundManager = sounds.AddComponent<UISoundManager>();
            soundManager.clips = new System.Collections.Generic.List<AudioClip>();
            for (int i = 0; i < 16; i++)
                soundManager.clips.Add(AudioClip.Create("clip" + i, 100, 1, 44100, false));
            sounds.SetActive(true);
            EngineHost.RunFrame();
            CanvasManager.Initialize();
            new GameObject("Streaming").AddComponent<PlayerScreenStreaming>();
            DisplayManager.Initialize();
            MapOptions.SetPingSize(2f);
            ConfigFileManager.SetConfigVariable("PingVolume", 0.5f);
            ConfigFileManager.SetConfigVariable("UIVolume", 1f);

            MapOptions.SetPlacementType(MapOptions.PlacementType.Circle);
            new MapPingPlacement().StartPlacement(null, new Vector2(3f, 4f), null);

            var ping = UnityEngine.Object.FindObjectOfType<MapPingObject>();
            Assert.NotNull(ping);
            Assert.Same(CanvasManager.PopunderCanvas, ping.transform.parent);
            Assert.Equal("AlertPing", ping.name.Replace("(Clone)", "").Trim());
            Assert.Equal(Vector3.one * 2f, ping.transform.localScale);
            var source = sounds.GetComponent<AudioSource>();
            Assert.Equal(0.5f, source.pitch);
            Assert.Equal(0.5f, source.volume);

            ping.myAnimSprites.Add(ping.myAnimSprites[0]);
            EngineHost.FrameDeltaTime = 0.1f;
            try { EngineHost.RunFrames(3); } finally { EngineHost.FrameDeltaTime = 1f / 60f; }
            Assert.True(ping == null);
        }

        /// <summary>maps-tools-22: an overlay row stores its display mode, which the next start loads; polygon markers show always (2), only with Alt (1) or never (0).</summary>
        [Fact]
        public void OverlayModesAreStoredAndMarkersFollowThem()
        {
            new GameObject("MapOptions").AddComponent<MapOptions>();
            var row = new GameObject("LockedRow");
            row.SetActive(false);
            var option = row.AddComponent<MapOverlayOption>();
            option.myOverlay = "Locked";
            option.OptionSelected(2);
            Assert.Equal(2, ConfigFileManager.GetVariable("LockedOverlayState", 0));
            new GameObject("MapOptions2").AddComponent<MapOptions>();
            Assert.Equal(2, MapOptions.overlayState["Locked"]);

            var marker = new GameObject("Marker", typeof(SpriteRenderer));
            marker.SetActive(false);
            marker.AddComponent<PolyTerrainMarker>().r = marker.GetComponent<SpriteRenderer>();
            marker.SetActive(true);
            MapOptions.SetOverlaySetting("PolygonTilePoints", 1);
            EngineHost.RunFrame();
            Assert.False(marker.GetComponent<SpriteRenderer>().enabled);
            InputManager.AltHeld = true;
            try
            {
                EngineHost.RunFrame();
                Assert.True(marker.GetComponent<SpriteRenderer>().enabled);
                MapOptions.SetOverlaySetting("PolygonTilePoints", 0);
                EngineHost.RunFrame();
                Assert.False(marker.GetComponent<SpriteRenderer>().enabled);
            }
            finally { InputManager.AltHeld = false; }
            MapOptions.SetOverlaySetting("PolygonTilePoints", 2);
            EngineHost.RunFrame();
            Assert.True(marker.GetComponent<SpriteRenderer>().enabled);
        }

        /// <summary>maps-tools-31: the lighting quality chosen in the settings panel is kept in config, and a change redraws the whole map once.</summary>
        [Fact]
        public void LightingQualityIsKeptInConfig()
        {
            new GameObject("MapManager").AddComponent<MapManagerUpgrade>();
            int refreshes = 0;
            MapManagerUpgrade.OnMapChanged += (position, radius, level) => refreshes++;
            var go = new GameObject("Lighting");
            go.SetActive(false);
            var panel = go.AddComponent<LightingSettingsPanel>();
            panel.SetLightingQuality(3);
            EngineHost.RunFrame();
            refreshes = 0;
            panel.SetLightingQuality(2);
            panel.SetLightingQuality(2);
            EngineHost.RunFrame();

            Assert.Equal(2, ConfigFileManager.GetVariable("LightingQuality", 0));
            Assert.Equal(1, refreshes);
        }

        /// <summary>maps-tools-32: the time buttons set the ambient light at once with Shift, else fade forward through midnight; the nearest button lights.</summary>
        [Fact]
        public void TimeOfDayButtonsSetTheAmbientLight()
        {
            var sun = new GameObject("AmbientLight");
            sun.SetActive(false);
            sun.AddComponent<Light>();
            var ambient = sun.AddComponent<AmbientLight>();
            ambient.colorsForTime = new Gradient();
            ambient.colorsForTime.SetKeys(
                new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(Color.black, 1f) },
                new[] { new GradientAlphaKey(1f, 0f) });
            sun.SetActive(true);
            var panel = new GameObject("TimeOfDay");
            panel.SetActive(false);
            var widget = panel.AddComponent<TimeOfDayWidget>();
            widget.nightBtn = new GameObject("Night", typeof(RectTransform)).AddComponent<ArkenButton>();
            widget.morningBtn = new GameObject("Morning", typeof(RectTransform)).AddComponent<ArkenButton>();
            widget.noonBtn = new GameObject("Noon", typeof(RectTransform)).AddComponent<ArkenButton>();
            widget.eveningBtn = new GameObject("Evening", typeof(RectTransform)).AddComponent<ArkenButton>();
            panel.SetActive(true);
            EngineHost.RunFrame();
            Assert.Equal(0.5f, AmbientLight.timeOfDay);

            InputManager.ShiftHeld = true;
            try { widget.Night(); } finally { InputManager.ShiftHeld = false; }
            Assert.Equal(1f, AmbientLight.timeOfDay);
            Assert.Equal(Color.black, sun.GetComponent<Light>().color);
            Assert.True(widget.nightBtn.toggledOn);
            Assert.False(widget.noonBtn.toggledOn);

            EngineHost.FrameDeltaTime = 1f;
            try
            {
                widget.Noon();
                EngineHost.RunFrames(6);
            }
            finally { EngineHost.FrameDeltaTime = 1f / 60f; }
            Assert.Equal(0.5f, AmbientLight.timeOfDay, 3);
            Assert.Equal(Color.white, sun.GetComponent<Light>().color);
            Assert.True(widget.noonBtn.toggledOn);
            Assert.False(widget.nightBtn.toggledOn);
        }

        /// <summary>maps-tools-42: the zoom readout is 2000 over the main camera's size, with two decimals under 10%.</summary>
        [Fact]
        public void ZoomReadoutFollowsTheMainCamera()
        {
            Cameras();
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize = 20f;
            var zoom = new GameObject("Zoom");
            zoom.SetActive(false);
            var widget = zoom.AddComponent<ZoomWidget>();
            widget.currentZoomLevelText = new GameObject("Text", typeof(RectTransform)).AddComponent<DrasavoText>();
            zoom.SetActive(true);
            Assert.Equal("100%", widget.currentZoomLevelText.Text);

            zoom.SetActive(false);
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize = 400f;
            zoom.SetActive(true);
            Assert.Equal("5.00%", widget.currentZoomLevelText.Text);
        }

        /// <summary>maps-tools-53: a movable panel starts where config says and stores where it is dropped.</summary>
        [Fact]
        public void MovablePanelPositionIsRestoredAndStored()
        {
            ConfigFileManager.SetConfigVariable("ToolPanelX", 120f);
            ConfigFileManager.SetConfigVariable("ToolPanelY", -40f);
            var panel = new GameObject("ToolPanel", typeof(RectTransform));
            panel.SetActive(false);
            panel.AddComponent<PersistentMovableUI>().uiName = "ToolPanel";
            panel.SetActive(true);
            EngineHost.RunFrame();
            Assert.Equal(new Vector3(120f, -40f, 0f), panel.transform.localPosition);

            panel.transform.localPosition = new Vector3(10f, 20f, 0f);
            panel.GetComponent<PersistentMovableUI>().ClearMouseOffset();
            Assert.Equal(10f, ConfigFileManager.GetVariable("ToolPanelX", 0f));
            Assert.Equal(20f, ConfigFileManager.GetVariable("ToolPanelY", 0f));
        }

        /// <summary>Snapping: an edge within 25 px of a neighbour's opposite edge snaps to it; farther ones do not.</summary>
        [Fact]
        public void SnappablePanelsSnapOnlyWithin25Pixels()
        {
            var go = new GameObject("Snap", typeof(RectTransform));
            go.SetActive(false);
            go.AddComponent<SnappableUI>().uiName = "Snap";
            go.SetActive(true);
            var rect = go.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(100f, 100f);
            EngineHost.RunFrame();
            rect.position = new Vector3(100f, 100f, 0f);
            var snap = go.GetComponent<SnappableUI>();
            snap.ClearMouseOffset();

            // This panel spans 50..150 both ways: a left edge at 170 snaps to its right edge.
            Assert.Equal(new Vector2(1, 150f), snap.CanSnap(170f, 270f, 100f, 200f));
            Assert.Equal(new Vector2(4, 50f), snap.CanSnap(300f, 400f, -100f, 40f));
            Assert.Equal(Vector2.zero, snap.CanSnap(180f, 280f, 100f, 200f));
        }

        /// <summary>maps-tools-27: a map saved with the old effect list opens with each old effect turned into its new kind, its values carried over: float up (and sideways for the horizontal one), rotate (about the pivot when its second value is 1, speed unsigned), shake, tile scroll (direction and speed from its x/y speeds).</summary>
        [Fact]
        public void OldEffectsAreConvertedWhenTheMapIsOpened()
        {
            var preset = new DrasavoTilePresetBase("Torch", "Dungeon Pack", "Someone", DrasavoTile.TileType.Object);
            IObjectEffect[] old = { new TileEffectFloat(), new TileEffectHFloat(), new TileEffectRotate(), new TileEffectRotate(), new TileEffectShake(), new TileEffectTileScroll() };
            old[0].SetProperty1(0.8f);
            old[1].SetProperty2(3f);
            old[2].SetProperty1(-20f);
            old[3].SetProperty2(1f);
            old[4].SetProperty1(0.3f);
            old[5].SetProperty1(0f);
            old[5].SetProperty2(2f);
            typeof(DrasavoTilePresetBase).GetField("_effects", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(preset, new System.Collections.Generic.List<IObjectEffect>(old));
            FilePathLocation.SetPaths(Path.Combine(folder, "data"));
            var map = new ArkenMapUpgrade("Old");
            map.AddTile(new DrasavoMapTileUpgradeBase(preset));
            string path = FilePathLocation.ReturnMapBasePath() + "Old.rwmap";
            Assert.True(FilesManager.SaveFile(map, path));

            var effects = ((ArkenMapUpgrade)FilesManager.LoadFile(path)).AllTilesPlaced[0].TileInfo.AllEffectsNew;
            Assert.Equal(new[] { typeof(ObjectEffectFloat), typeof(ObjectEffectFloat), typeof(ObjectEffectRotate), typeof(ObjectEffectRotatePivot), typeof(ObjectEffectShake), typeof(ObjectEffectTileScroll) }, effects.ConvertAll(e => e.GetType()));
            var up = (ObjectEffectFloat)effects[0];
            var sideways = (ObjectEffectFloat)effects[1];
            Assert.Equal((0f, 0.8f, 1f), (up.Direction, up.Distance, up.Speed));
            Assert.Equal((90f, 0.5f, 3f), (sideways.Direction, sideways.Distance, sideways.Speed));
            Assert.Equal(20f, ((ObjectEffectRotate)effects[2]).Speed);
            Assert.Equal(20f, ((ObjectEffectRotatePivot)effects[3]).Speed);
            Assert.Equal(0.3f, ((ObjectEffectShake)effects[4]).Intensity);
            var scroll = (ObjectEffectTileScroll)effects[5];
            Assert.Equal((180f, 2f), (scroll.Direction, scroll.Speed));
        }
    }
}
