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
            Directory.CreateDirectory(Path.Combine(folder, "app"));
            Application.SetDataPath(Path.Combine(folder, "app", "MastersToolkit_Data"));
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigFileManager.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Application.SetDataPath(null);
            Directory.Delete(folder, true);
        }

        /// <summary>The scene's cameras, found by tag and name as CameraManagement looks them up; the two map cameras carry fog.</summary>
        static void Cameras()
        {
            foreach (string tag in new[] { "MainCamera", "PlayerMapCam", "PlayerMapUICam", "DiceCam", "ExportCam" })
            {
                var cam = new GameObject(tag == "ExportCam" ? "ExportMapCam" : tag, typeof(Camera));
                cam.tag = tag;
                if (tag == "MainCamera" || tag == "PlayerMapCam")
                    cam.AddComponent<FogOfWar>();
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

        /// <summary>maps-tools-31: the lighting quality chosen in the settings panel is kept in config.</summary>
        [Fact]
        public void LightingQualityIsKeptInConfig()
        {
            new GameObject("Lighting").AddComponent<LightingSettingsPanel>().SetLightingQuality(2);
            Assert.Equal(2, MapOptions.lightingQuality);
            Assert.Equal(2, ConfigFileManager.GetVariable("LightingQuality", 0));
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
    }
}
