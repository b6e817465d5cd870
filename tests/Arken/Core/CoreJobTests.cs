using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs with the part of the main scene they use built by the test.</summary>
    public class CoreJobTests : ToolkitFolder
    {

        /// <summary>The part of the main scene the UI jobs use: canvases as EverythingManager sets them up, and the prompts.</summary>
        static void Canvases()
        {
            var refs = new GameObject("References").AddComponent<GameObjectReference>();
            refs.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            refs.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            new GameObject("PromptManager").AddComponent<PromptManager>().colourPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/ColourPrompt");
            EngineHost.RunFrame();
            CanvasManager.Initialize();
        }

        /// <summary>core-12: a swatch asks for a colour; the picked colour reaches swatch and caller, presets are kept in config.</summary>
        [Fact]
        public void ColourPromptColoursTheSwatchAndKeepsPresets()
        {
            Canvases();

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

        static T Widget<T>(GameObject parent) where T : Component
        {
            var g = new GameObject(typeof(T).Name, typeof(RectTransform));
            g.transform.SetParent(parent.transform, false);
            return g.AddComponent<T>();
        }

        /// <summary>core-22: a collapsible section keeps its open/closed state in config and opens that way next time.</summary>
        [Fact]
        public void CollapsibleSectionRemembersItsState()
        {
            var first = Collapsible();
            EngineHost.RunFrame();
            Assert.True(ConfigFileManager.GetVariable("T3CollapsibleState-Test", false));

            ExecuteEvents.Execute(first.gameObject, new PointerEventData(null) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Assert.False(first.collapsibleSection.activeSelf);
            Assert.False(ConfigFileManager.GetVariable("T3CollapsibleState-Test", true));

            Assert.False(Collapsible().collapsibleSection.activeSelf);
        }

        static T3CollapsibleBtn Collapsible()
        {
            var g = new GameObject("Heading", typeof(RectTransform), typeof(Button));
            g.SetActive(false);
            var b = g.AddComponent<T3CollapsibleBtn>();
            b.dropdownSectionName = "Test";
            b.collapsibleSection = new GameObject("Section", typeof(RectTransform));
            b.dropdownArrow = new GameObject("Arrow", typeof(RectTransform)).transform;
            g.SetActive(true);
            return b;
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

        /// <summary>core-28: where the Escape script is on a scene, Escape quits.</summary>
        [Fact]
        public void EscapeQuitsWhereEscapeToExitIsPlaced()
        {
            new GameObject("Exit").AddComponent<EscapeToExit>();
            EngineHost.RunFrame();
            Assert.False(EngineHost.QuitRequested);
            Input.SetKey(KeyCode.Escape, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Escape, false);
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
