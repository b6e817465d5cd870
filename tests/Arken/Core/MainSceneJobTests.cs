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
