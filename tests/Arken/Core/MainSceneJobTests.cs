using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs in the running main scene, started behind the gate.</summary>
    public class MainSceneJobTests : ToolkitFolder
    {
        public MainSceneJobTests()
        {
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>core-12: a yes/no prompt opens once per text, Y answers it, and it closes.</summary>
        [Fact]
        public void YesNoPromptOpensOnceAndTheYKeyAnswersYes()
        {
            bool? answer = null;
            PromptManager.YesNoPrompt("Delete it?", a => answer = a);
            PromptManager.YesNoPrompt("Delete it?", a => answer = !a);
            Assert.Single(Object.FindObjectsOfType<YesNoPrompt>());

            Input.SetKey(KeyCode.Y, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Y, false);
            EngineHost.RunFrames(2);
            Assert.True(answer);
            Assert.Empty(Object.FindObjectsOfType<YesNoPrompt>());
        }

        /// <summary>core-10: presses become click events; a second press within the double-click time is a double click.</summary>
        [Fact]
        public void SecondPressWithinTheThresholdIsADoubleClick()
        {
            int downs = 0, doubles = 0;
            VoidEvent onDown = () => downs++, onDouble = () => doubles++;
            InputManager.OnLeftClickDown += onDown;
            InputManager.OnLeftDoubleClick += onDouble;
            try
            {
                Click();
                Click();
                Assert.Equal(1, doubles);
                EngineHost.RunFrames(30);
                Click();
                Assert.Equal(3, downs);
                Assert.Equal(1, doubles);
            }
            finally
            {
                InputManager.OnLeftClickDown -= onDown;
                InputManager.OnLeftDoubleClick -= onDouble;
            }
        }

        static void Click()
        {
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>core-11: a command file dropped in &lt;install&gt;/ToolkitURI/ is pressed as a hotkey, then deleted.</summary>
        [Fact]
        public void CommandFileIsPressedAsAHotkeyAndDeleted()
        {
            string pressed = null;
            StringEvent onPressed = h => pressed = h;
            InputManager.OnHotkeyPressed += onPressed;
            try
            {
                string file = Path.Combine(App, "ToolkitURI", "URI.txt");
                File.WriteAllText(file, "Toggle T1 Menu");
                for (int i = 0; i < 200 && pressed == null; i++)
                {
                    System.Threading.Thread.Sleep(50);
                    EngineHost.RunFrame();
                }
                Assert.Equal("Toggle T1 Menu", pressed);
                Assert.False(File.Exists(file));
            }
            finally
            {
                InputManager.OnHotkeyPressed -= onPressed;
            }
        }

        /// <summary>core-13: a context menu lists rows, dividers and submenu rows; a clicked row is broadcast and closes it.</summary>
        [Fact]
        public void ContextMenuBroadcastsTheClickedRowAndCloses()
        {
            var menu = UIUtilities.RightClickMenu("Options");
            menu.SetCustomButton("Copy", new RightClickProperty("copy"));
            menu.SetCustomButton("DIVIDER");
            menu.SetCustomButton("More");
            menu.SetCustomButton("More|Paste", new RightClickProperty("paste"));
            EngineHost.RunFrame();
            var rows = menu.buttonList.GetComponentsInChildren<RightClickButton2>();
            Assert.Equal(2, rows.Length);
            Assert.Equal(3, menu.buttonList.childCount);
            Assert.False(rows[0].subOptionsButton.activeSelf);
            Assert.True(rows[1].subOptionsButton.activeSelf);

            RightClickProperty chosen = null;
            RightClickPropertyEvent onPressed = p => chosen = p;
            RightClickButton2.OnButtonPressed += onPressed;
            try
            {
                ExecuteEvents.Execute(rows[0].gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
                EngineHost.RunFrames(2);
                Assert.Equal("copy", chosen.Command);
                Assert.True(menu == null);
            }
            finally
            {
                RightClickButton2.OnButtonPressed -= onPressed;
            }
        }

        /// <summary>core-14: hovering shows the tooltip box on the popup canvas, several lines on the taller box; leaving removes it.</summary>
        [Fact]
        public void TooltipBoxShowsOnHoverAndGoesOnExit()
        {
            var label = new GameObject("Label", typeof(RectTransform)).AddComponent<TooltipTextObject>();
            label.highlightText = "Line one\\nLine two";
            label.MouseStartHover();
            // (A box the start left under the resting pointer may be open too.)
            var box = System.Array.Find(Object.FindObjectsOfType<TooltipText>(), t => t.myText.text == "Line one\nLine two");
            Assert.Same(CanvasManager.PopupCanvas, box.transform.parent);
            Assert.Equal("Line one\nLine two", box.myText.text);
            Assert.Equal(new Vector2(0f, 0.75f), box.GetComponent<RectTransform>().pivot);

            ExecuteEvents.Execute(label.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            EngineHost.RunFrame();
            Assert.True(box == null);
        }

        /// <summary>core-8: an opened window gets a taskbar button; selecting the front window minimises it, again restores it.</summary>
        [Fact]
        public void TaskbarButtonMinimisesAndRestoresItsWindow()
        {
            Resources.Register("Prefabs/UI/Windows/Test Window", () => CoreViews.Window("Test Window", ""));
            WindowManager.OpenWindow("Test Window", "");
            var button = Object.FindObjectOfType<TaskbarWindowButton>();
            var window = WindowManager.WindowObjectForName("Test Window", "");
            Assert.Equal("Test Window", button.GetComponent<DrasavoTextImageButton>().Text);

            button.WindowSelected();
            Assert.False(window.activeSelf);
            Assert.True(WindowManager.WindowForName("Test Window", "").IsMinimised);
            button.WindowSelected();
            Assert.True(window.activeSelf);
        }

        /// <summary>core-9: a web link pinned to the Arkenbar gets a button and is saved.</summary>
        [Fact]
        public void ArkenbarKeepsAPinnedLink()
        {
            DrasavoBar.instance.AddButton("https://example.org/", 0);
            Assert.True(File.Exists(FilePathLocation.miscPath + "DrasavoBar.rwbar"));
            Assert.Single(DrasavoBar.instance.holder.GetComponentsInChildren<ArkenBarButton>());
        }

        /// <summary>core-16: the UI size step sets the scale, its TextMesh Pro copy and the config.</summary>
        [Fact]
        public void UISizeStepScalesTheUI()
        {
            float heard = 0;
            UISettings.OnUISizeChanged += p => heard = p;
            UISettings.SetUISize(0);
            Assert.Equal(0.5f, UISettings.UIPercentage);
            Assert.Equal(0.5f, TMPro.TMP_UISettingsMirror.UIPercentage);
            Assert.Equal(0.5f, heard);
            Assert.Equal(0, ConfigFileManager.GetVariable("UISize", -1));
        }

        /// <summary>core-17: the accessibility panel shows the stored settings and its handlers apply and store valid values only; the first-run offer asks once.</summary>
        [Fact]
        public void AccessibilityPanelShowsAndStoresSettings()
        {
            ConfigFileManager.SetConfigVariable("DyslexicFont", true);
            var go = new GameObject("Accessibility", typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<AccessibilitySettingsPanel>();
            panel.dyslexicFontToggle = new GameObject("Dyslexic", typeof(RectTransform)).AddComponent<ArkenCheckbox>();
            typeof(AccessibilitySettingsPanel).GetField("uiSizeOption", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(panel, new GameObject("UISize", typeof(RectTransform)).AddComponent<ArkenDropdown>());
            panel.doubleClickTiming = new GameObject("DoubleClick", typeof(RectTransform)).AddComponent<DrasavoInputField>();
            panel.doubleClickTiming.textComponent = new GameObject("Text", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            go.SetActive(true);
            EngineHost.RunFrame();
            Assert.True(panel.dyslexicFontToggle.isOn);
            Assert.Equal(0.33f.ToString("F2"), panel.doubleClickTiming.text);

            panel.SetDoubleClickTimingValue("0.5");
            panel.SetDoubleClickTimingValue("0");
            panel.SetDoubleClickTimingValue("slow");
            Assert.Equal(0.5f, InputManager.DoubleClickTiming);
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("DoubleClickTiming", 0f));
            panel.SetClickDragThreshold("12");
            panel.SetClickDragThreshold("-3");
            Assert.Equal(12, EventSystem.current.pixelDragThreshold);
            Assert.Equal(12, ConfigFileManager.GetVariable("ClickDragThreshold", 0));
            panel.SetDyslexicFont(false);
            Assert.False(ConfigFileManager.GetVariable("DyslexicFont", true));

            new GameObject("FirstTime").AddComponent<FirstTimeAccessibility>();
            var prompt = Object.FindObjectOfType<YesNoPrompt>();
            Assert.NotNull(prompt);
            Input.SetKey(KeyCode.N, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.N, false);
            EngineHost.RunFrames(2);
            Assert.False(ConfigFileManager.GetVariable("FirstTimeAccessibilityNew", true));
            new GameObject("FirstTime2").AddComponent<FirstTimeAccessibility>();
            Assert.Null(Object.FindObjectOfType<YesNoPrompt>());
        }

        /// <summary>core-15: a themed text follows the UI size step, the dyslexic font and the theme colour.</summary>
        [Fact]
        public void ThemedTextFollowsSizeFontAndColour()
        {
            var text = new GameObject("Label", typeof(RectTransform)).AddComponent<DrasavoText>();
            text.selectedTextSize = 0;
            EngineHost.RunFrame();
            Color32 dark = UISettings.UIDarkColor;
            try
            {
                UISettings.SetUISize(0);
                Assert.Equal(36, text.fontSize);
                UISettings.dyslexicFont = true;
                UISettings.RefreshUI();
                Assert.Same(FontReference.instance.dyslexicFont, text.font);
                UISettings.UIDarkColor = new Color32(200, 10, 10, 255);
                UISettings.RefreshUIColour();
                Assert.Equal((Color)UISettings.UIDarkColor, text.color);
            }
            finally
            {
                UISettings.dyslexicFont = false;
                UISettings.UIDarkColor = dark;
            }
        }

        /// <summary>core-15: a themed image button takes the theme colour and follows its change; hover lights it with the hand cursor; a click plays the UI click sound where it is switched on.</summary>
        [Fact]
        public void ThemedButtonFollowsTheThemeAndClicksWithSound()
        {
            var go = new GameObject("Button", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            var button = go.AddComponent<DrasavoImageButton>();
            button.targetGraphic = go.GetComponent<UnityEngine.UI.Image>();
            go.AddComponent<PlayClickOnButtonClick>();
            EngineHost.RunFrame();
            Color32 light = UISettings.UILightColor;
            try
            {
                Assert.Equal((Color)UISettings.UILightColor, button.targetGraphic.color);
                UISettings.UILightColor = new Color32(10, 200, 10, 255);
                UISettings.RefreshUIColour();
                Assert.Equal((Color)UISettings.UILightColor, button.targetGraphic.color);
            }
            finally { UISettings.UILightColor = light; }

            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerEnterHandler);
            Assert.Equal(CursorManager.CursorHovering.Clickable, CursorManager.CurrentCursor);
            Assert.Equal((Color)UISettings.UIHighlightColor, button.targetGraphic.color);
            var sounds = Object.FindObjectOfType<UISoundManager>();
            UISoundManager.SetSoundActive("Click", true);
            try { ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerClickHandler); }
            finally { UISoundManager.SetSoundActive("Click", false); }
            Assert.Contains(sounds.GetComponents<AudioSource>(), a => a.clip == sounds.clips[0]);
        }

        /// <summary>core-25: the lock panel forces the lock overlay on while its box is ticked and gives back the state it found when unticked or closed.</summary>
        [Fact]
        public void LockPanelShowsTheLockOverlayWhileOpen()
        {
            MapOptions.SetOverlaySetting("Locked", 1);
            var go = new GameObject("LockPanel", typeof(RectTransform));
            go.SetActive(false);
            var panel = go.AddComponent<LockPanel>();
            panel.lockEnabledCheckbox = new GameObject("Show", typeof(RectTransform)).AddComponent<ArkenCheckbox>();
            panel.lockEnabledCheckbox.onValueChanged.AddListener(panel.SetShowLockOverlay);
            go.SetActive(true);
            EngineHost.RunFrame();
            Assert.False(panel.lockEnabledCheckbox.isOn);

            panel.lockEnabledCheckbox.isOn = true;
            Assert.Equal(2, MapOptions.overlayState["Locked"]);
            Assert.Equal(2, ConfigFileManager.GetVariable("LockedOverlayState", 0));
            panel.lockEnabledCheckbox.isOn = false;
            Assert.Equal(1, MapOptions.overlayState["Locked"]);
            panel.lockEnabledCheckbox.isOn = true;
            Object.Destroy(go);
            EngineHost.RunFrame();
            Assert.Equal(1, MapOptions.overlayState["Locked"]);
        }

        /// <summary>core-28: Space on the prompt test scripts raises their prompts: a "Test" alert, and a message with a link as alert and as temporary prompt.</summary>
        [Fact]
        public void SpaceOnThePromptTestScriptsRaisesTheirPrompts()
        {
            new GameObject("Tests").AddComponent<FirePopup>().gameObject.AddComponent<CreateTempPrompt>();
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, false);

            var alerts = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(Object.FindObjectsOfType<AlertPrompt>(), a => a.promptText.Text));
            Assert.Contains("Test", alerts);
            Assert.Contains(alerts, t => t.StartsWith("Message ") && t.EndsWith("link test</link>"));
            Assert.NotNull(Object.FindObjectOfType<TempPromptObject>());
        }

        /// <summary>core-28: F12 writes the screen to Screenshot_&lt;date&gt;.png in the current folder.</summary>
        [Fact]
        public void F12TakesAScreenshot()
        {
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                Input.SetKey(KeyCode.F12, true);
                EngineHost.RunFrame();
                Input.SetKey(KeyCode.F12, false);
                EngineHost.RunFrame();
            }
            finally { Directory.SetCurrentDirectory(before); }
            Assert.True(File.Exists(Path.Combine(folder, "Screenshot_" + System.DateTime.Now.ToLongDateString() + ".png")));
        }
    }
}
