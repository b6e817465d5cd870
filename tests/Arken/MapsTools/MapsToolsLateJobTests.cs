using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>The late map tool jobs: blank map at start, display settings, the painter link, the debug counters.</summary>
    public class MapsToolsLateJobTests : Tests.Arken.Core.ToolkitFolder
    {
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
        }

        /// <summary>maps-tools-55: Ctrl+Space logs how many of the folder's assets are animated or video.</summary>
        [Fact]
        public void CtrlSpaceCountsAnimatedAssets()
        {
            FilePathLocation.SetPaths(Path.Combine(folder, "data"));
            string assets = FilePathLocation.dataPath + "assets";
            Directory.CreateDirectory(Path.Combine(assets, "sub"));
            var kinds = new[] { DrasavoTileUpgrade.TileCategory.Animated, DrasavoTileUpgrade.TileCategory.Video, DrasavoTileUpgrade.TileCategory.Image };
            for (int i = 0; i < kinds.Length; i++)
                FilesManager.SaveFile(new ArkenTileMeta(new DrasavoTileUpgrade("T" + i, "", "Me", kinds[i])), Path.Combine(assets, i == 0 ? "sub" : "", "T" + i + ".rwmeta"));

            var log = new List<string>();
            Application.LogCallback onLog = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += onLog;
            try
            {
                new GameObject("Debug").AddComponent<GetNumberOfAnimations>().path = assets;
                InputManager.CtrlHeld = true;
                Input.SetKey(KeyCode.Space, true);
                EngineHost.RunFrames(5);
            }
            finally { Application.logMessageReceived -= onLog; InputManager.CtrlHeld = false; Input.SetKey(KeyCode.Space, false); }
            Assert.Contains("No of animated assets: 2", log);
        }
            static T Dropdown<T>(string name) where T : TMP_Dropdown
        {
            return new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image)).AddComponent<T>();
        }

        /// <summary>maps-tools-52: at start a blank "New Map" is written from the config's defaults (time, grid, barrier preset) and opened.</summary>
        [Fact]
        public void BlankMapAtStartFollowsTheDefaults()
        {
            StartMainScene();
            ConfigFileManager.SetConfigVariable("NewMapDefaultTimeOfDay", 18f);
            ConfigFileManager.SetConfigVariable("NewMapDefaultGridShape", 1);
            ConfigFileManager.SetConfigVariable("NewMapDefaultBarrierPreset", "32\" TV");
            new GameObject("StartWithMapOpen", typeof(StartWithMapOpen));
            EngineHost.RunFrames(20);

            Assert.True(File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmap"));
            Assert.True(File.Exists(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmeta"));
            Assert.Equal("New Map", MapManagerUpgrade.CurrentMap.Name);
            Assert.Equal(MapOptions.GridType.Hex, MapOptions.gridType);
            Assert.Equal(0.75f, AmbientLight.timeOfDay, 3);
            Assert.Single(MapManagerUpgrade.CurrentMap.LockedTiles);
        }

        /// <summary>maps-tools-54: the display settings apply a picked resolution windowed and keep it in config; the UI size follows.</summary>
        [Fact]
        public void DisplaySettingsApplyAndKeepTheResolution()
        {
            StartMainScene();
            var go = new GameObject("VideoSettingsPanel", typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<VideoSettingsPanel>();
            var resolutions = Dropdown<TMP_Dropdown>("Resolutions");
            var fullscreen = Dropdown<TMP_Dropdown>("Fullscreen");
            fullscreen.options.Add(new TMP_Dropdown.OptionData("Fullscreen"));
            fullscreen.options.Add(new TMP_Dropdown.OptionData("Windowed"));
            foreach (var f in new (string, object)[] { ("resolutions", resolutions), ("fullscreenDropdown", fullscreen), ("uiSizeOption", Dropdown<ArkenDropdown>("UISize")) })
                typeof(VideoSettingsPanel).GetField(f.Item1, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(panel, f.Item2);
            go.SetActive(true);
            EngineHost.RunFrame();

            fullscreen.value = 1;
            resolutions.value = resolutions.options.FindIndex(o => o.text == "1600 x 900");
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);
            Assert.False(Screen.fullScreen);
            Assert.Equal(1600, ConfigFileManager.GetVariable("MainScreenX", 0));
            Assert.Equal(900, ConfigFileManager.GetVariable("MainScreenY", 0));
            Assert.Equal(1, ConfigFileManager.GetVariable("MainScreenFullscreen", 0));

            panel.SetUISize(2);
            Assert.Equal(2, UISettings.UISize);
        }

        /// <summary>maps-tools-51: the painter's exe picked in the file browser links its folder in config; another file is refused; unlink clears it.</summary>
        [Fact]
        public void PainterFolderIsLinkedAndUnlinked()
        {
            StartMainScene();
            string painter = Path.Combine(folder, "painter");
            Directory.CreateDirectory(Path.Combine(painter, "data", "collections"));
            var go = new GameObject("DPSPanel", typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<DPSPanel>();
            panel.dpsLocationField = new GameObject("Location", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            go.SetActive(true);
            var chosen = typeof(DPSPanel).GetMethod("SetDPSDirectory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            chosen.Invoke(panel, new object[] { new[] { Path.Combine(painter, "paint.exe") } });
            Assert.Null(ConfigFileManager.GetVariable("DPSBaseFolder", (string)null));
            Assert.NotNull(Object.FindObjectOfType<AlertPrompt>());

            chosen.Invoke(panel, new object[] { new[] { Path.Combine(painter, "dps.exe") } });
            Assert.Equal(painter + "/", ConfigFileManager.GetVariable("DPSBaseFolder", ""));
            Assert.Equal(painter, panel.dpsLocationField.text);

            panel.UnlinkDPS();
            Assert.Equal("", AccountManager.DPSBaseFolder);
            Assert.Null(ConfigFileManager.GetVariable("DPSBaseFolder", (string)null));
        }
    }
}
