using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Arken.MapsTools
{
    /// <summary>The late map tool jobs: display settings, the painter link, the debug counters.</summary>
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
            /// <summary>maps-tools-50: an MP4 and a GIF recording count their seconds down, then hand their path to OnVideoComplete.</summary>
        [Fact]
        public void RecordingsFinishWithTheirPath()
        {
            StartMainScene();
            var export = new GameObject("VideoExport").AddComponent<VideoExport>();
            var done = new List<string>();
            export.OnVideoComplete += done.Add;
            EngineHost.RunFrame();
            string mp4 = Path.Combine(folder, "map.mp4"), gif = Path.Combine(folder, "map.gif");

            export.RecordMP4(0.3f, new Vector2(4f, 3f), mp4);
            EngineHost.RunFrame();
            Assert.True(export.capturing);
            for (int i = 0; i < 600 && done.Count == 0; i++) EngineHost.RunFrame();
            Assert.Equal(new[] { mp4 }, done);
            Assert.False(export.capturing);
            Assert.Equal(0f, export.timeRemaining);

            export.StartCoroutine(export.RecordGif(0.2f, new Vector2(10f, 5f), gif, "15"));
            for (int i = 0; i < 600 && done.Count == 1; i++) EngineHost.RunFrame();
            Assert.Equal(new[] { mp4, gif }, done);
        }
            /// <summary>maps-tools-48: the video panel shows the selected video's settings, and its controls change them.</summary>
        [Fact]
        public void VideoPanelControlsChangeTheSelectedVideo()
        {
            StartMainScene();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrame();
            var video = new ArkenTilePresetVideo(new ArkenTileMeta(new DrasavoTileUpgrade("Waterfall", "", "Me", DrasavoTileUpgrade.TileCategory.Video)));
            video.SetVideoLoop(true);
            SelectedContentManager.SetContentSelected(new List<DrasavoTilePresetBase> { video });

            var go = new GameObject("VideoPanel", typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<VideoPanel>();
            foreach (var f in typeof(VideoPanel).GetFields().Where(f => f.FieldType == typeof(ArkenCheckbox) || f.FieldType == typeof(DrasavoSlider)))
                f.SetValue(panel, new GameObject(f.Name, typeof(RectTransform)).AddComponent(f.FieldType));
            go.SetActive(true);
            Assert.True(panel.videoLooping.isOn);

            panel.videoLooping.isOn = false;
            panel.videoVolume.value = 0.25f;
            panel.videoDestroyAfterPlayingCheckbox.isOn = true;
            panel.videoDelayTime.maxValue = 10f;
            panel.videoDelayTime.value = 3f;
            Assert.False(video.Loop);
            Assert.Equal(0.25f, video.Volume);
            Assert.True(video.DestroyAfterOnePlay);
            Assert.Equal(3f, video.DelayTime);
        }
    }
}
