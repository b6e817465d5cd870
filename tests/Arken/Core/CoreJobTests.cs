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

        /// <summary>core-6/7/24: a window opens from its view, shows the resize cursor, keeps its moved position in config, closes, and reopens where it was.</summary>
        [Fact]
        public void WindowOpensMovesClosesAndReopensWhereItWas()
        {
            Canvases();
            var canvas = new GameObject("MainMenuCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            canvas.tag = "MainMenuCanvas";
            for (int i = 0; i < 3; i++) new GameObject("Bar" + i, typeof(RectTransform)).transform.SetParent(canvas.transform, false);
            new GameObject("WindowManager").AddComponent<WindowManager>();
            new GameObject("UIUtilities").AddComponent<UIUtilities>();
            Resources.Register("Prefabs/UI/Windows/Test Window", () => CoreViews.Window("Test Window", ""));
            string opened = null, closed = null;
            StringStringEvent onOpened = (n, t) => opened = n, onClosed = (n, t) => closed = n;
            WindowManager.OnWindowOpened += onOpened;
            WindowManager.OnWindowClosed += onClosed;
            try
            {
                Assert.NotNull(WindowManager.OpenWindow("Test Window", ""));
                Assert.Equal("Test Window", opened);
                var ui = WindowManager.WindowObjectForName("Test Window", "").GetComponent<ArkenWindowUI>();
                Assert.Same(canvas.transform, ui.transform.parent);
                ui.SetResizeCursor(true);
                Assert.Equal(CursorManager.CursorHovering.ResizeableTopLeft, CursorManager.CurrentCursor);
                ui.SetResizeCursor(false);
                Assert.Equal(CursorManager.CursorHovering.None, CursorManager.CurrentCursor);
                ui.SetWindowPosition(new Vector2(120, 240));
                Assert.Equal(120, ConfigFileManager.GetVariable("Test WindowWindowPosX", 0));
                Assert.Equal(240, ConfigFileManager.GetVariable("Test WindowWindowPosY", 0));

                ui.CloseWindow();
                EngineHost.RunFrame();
                Assert.Equal("Test Window", closed);
                Assert.False(WindowManager.WindowOpened("Test Window", ""));

                var state = WindowManager.OpenWindow("Test Window", "");
                Assert.Equal(new Vector3(120, 240, 0), state.Position.ToVector3());
            }
            finally
            {
                WindowManager.OnWindowOpened -= onOpened;
                WindowManager.OnWindowClosed -= onClosed;
            }
        }

        /// <summary>core-19: texts follow the language in config; choosing another is saved and announced.</summary>
        [Fact]
        public void LanguageTableTranslatesAndTheChoiceIsSaved()
        {
            Resources.Load("Languages/Localisation");
            Resources.Register("Languages/Localisation", () => new TextAsset("English\tDeutsch\nSettings\tEinstellungen\n"));
            ConfigFileManager.SetConfigVariable("Language", "Deutsch");
            new GameObject("Localisation").AddComponent<LocalisationManager>();
            Assert.Equal("Einstellungen", LocalisationManager.Translation("Settings"));
            Assert.Equal("Unknown", LocalisationManager.Translation("Unknown"));

            string heard = null;
            StringEvent onChanged = l => heard = l;
            LocalisationManager.OnLanguageChanged += onChanged;
            LocalisationManager.SelectLanguage("English");
            LocalisationManager.OnLanguageChanged -= onChanged;
            Assert.Equal("English", heard);
            Assert.Equal("English", ConfigFileManager.GetVariable("Language"));
            Assert.Equal("Settings", LocalisationManager.Translation("Settings"));
        }

        /// <summary>core-18: the settings panel shows the stored limits; a frame limit under 10 is raised to 10, applied and saved.</summary>
        [Fact]
        public void FramerateLimitIsAtLeastTenAppliedAndSaved()
        {
            ConfigFileManager.SetConfigVariable("MaxFramerate", 30);
            var g = new GameObject("QualitySettings", typeof(RectTransform));
            g.SetActive(false);
            var panel = g.AddComponent<QualitySettingsPanel>();
            panel.frameRateText = Widget<DrasavoText>(g);
            panel.imageQualityDropdown = Widget<ArkenDropdown>(g);
            panel.fogQualityDropdown = Widget<ArkenDropdown>(g);
            panel.lightingQualityDropdown = Widget<ArkenDropdown>(g);
            panel.renderModeDropdown = Widget<ArkenDropdown>(g);
            panel.framerateInput = Widget<DrasavoInputField>(g);
            panel.undoRedoSizeInput = Widget<DrasavoInputField>(g);
            panel.thumbnailPlacementThreshold = Widget<DrasavoSlider>(g);
            g.SetActive(true);
            EngineHost.RunFrame();
            Assert.Equal("30", panel.framerateInput.text);

            panel.framerateInput.onEndEdit.Invoke("5");
            Assert.Equal("10", panel.framerateInput.text);
            Assert.Equal(10, Application.targetFrameRate);
            Assert.Equal(10, ConfigFileManager.GetVariable("MaxFramerate", 0));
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
