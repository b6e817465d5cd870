using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs run as the program joins them, in a fresh folder (the exe's folder is &lt;folder&gt;/app).</summary>
    public class CoreJobTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));

        public CoreJobTests()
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

        /// <summary>core-12: a swatch asks for a colour; the picked colour reaches swatch and caller, presets are kept in config.</summary>
        [Fact]
        public void ColourPromptColoursTheSwatchAndKeepsPresets()
        {
            var refs = new GameObject("References").AddComponent<GameObjectReference>();
            refs.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            refs.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            new GameObject("PromptManager").AddComponent<PromptManager>().colourPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/ColourPrompt");
            EngineHost.RunFrame();
            CanvasManager.Initialize();

            var swatch = new GameObject("Swatch", typeof(RectTransform)).AddComponent<Image>();
            Color picked = Color.clear;
            swatch.gameObject.AddComponent<ArkenColourSelector>().SelectColour(c => picked = c, Color.red, Color.white);
            var picker = PromptManager.GetColourPrompt.GetComponent<AColorPicker>();
            picker.SetColor(Color.blue);
            Assert.Equal(Color.blue, picked);
            Assert.Equal(Color.blue, swatch.color);

            picker.AddColourPreset();
            Assert.Equal("#0000FFFF", ConfigFileManager.GetVariable("ColourPresets"));
            picker.presetHolder.GetChild(0).GetComponent<ColourPromptPreset>().Delete();
            Assert.Equal("", ConfigFileManager.GetVariable("ColourPresets"));

            AColorPicker.ClosePicker();
            EngineHost.RunFrame();
            Assert.Null(PromptManager.GetColourPrompt);
        }

        /// <summary>core-23: the window takes the stored share of the screen, and stores its own on quit.</summary>
        [Fact]
        public void WindowSizeIsRestoredAndStoredAsAShareOfTheScreen()
        {
            ConfigFileManager.SetConfigVariable("ScreenSizeXPercent", 0.5f);
            ConfigFileManager.SetConfigVariable("ScreenSizeYPercent", 0.25f);
            new GameObject("Resolution").AddComponent<SetCorrectResolution>();
            EngineHost.RunFrame();
            Assert.Equal(Display.main.systemWidth / 2, Screen.width);
            Assert.Equal(Display.main.systemHeight / 4, Screen.height);

            Screen.SetResolution(Display.main.systemWidth / 4, Display.main.systemHeight / 2, false);
            Application.Quit();
            Assert.Equal(0.25f, ConfigFileManager.GetVariable("ScreenSizeXPercent", 0f));
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("ScreenSizeYPercent", 0f));
        }

        /// <summary>core-27: work queued from another thread runs on the frame loop.</summary>
        [Fact]
        public void ThreadDispatcherRunsQueuedWorkOnTheNextFrame()
        {
            new GameObject("Dispatcher").AddComponent<ThreadDispatcher>();
            int ranOn = -1;
            var worker = new Thread(() => ThreadDispatcher.AddTask(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            worker.Join();
            Assert.Equal(-1, ranOn);
            EngineHost.RunFrame();
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
        }
    }
}
