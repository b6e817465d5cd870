/*
 * Runs core input jobs in a main scene started for each test. The jobs are click and double-click
 * events, a command file dropped into the install folder, the UI-scale hotkey and the F12
 * screenshot. Each test subscribes to static InputManager or UISettings events and removes its
 * handler in a finally block, so no handler leaks into later tests. Each simulated key or button
 * is held for one frame and released on the next.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs in the running main scene, started behind the gate.</summary>
    public class MainSceneJobTests : ToolkitFolder
    {
        /// <summary>
        /// If StartMainScene throws, xUnit never gets an instance to dispose, so the constructor
        /// calls Dispose itself and then rethrows.
        /// </summary>
        public MainSceneJobTests()
        {
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>Presses become click events; a second press within the double-click time is a double click.</summary>
        [Fact]
        public void SecondPressWithinTheThresholdIsADoubleClick()
        {
            int downs = 0, doubles = 0;
            // The counters are captured by the lambdas, so they count events raised during
            // RunFrame.
            VoidEvent onDown = () => downs++, onDouble = () => doubles++;
            InputManager.OnLeftClickDown += onDown;
            InputManager.OnLeftDoubleClick += onDouble;
            try
            {
                Click();
                Click();
                // Two back-to-back clicks take four frames in all, which is within the threshold,
                // so exactly one double click is reported.
                Assert.Equal(1, doubles);
                // Thirty idle frames take the third click past the threshold. It is still counted
                // as a press, giving 3 downs, but the double count stays at 1.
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

        /// <summary>
        /// Holds the left button for one frame and releases it on the next, so down and up land in
        /// separate updates.
        /// </summary>
        static void Click()
        {
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>A command file dropped in &lt;install&gt;/ToolkitURI/ is pressed as a hotkey, then deleted.</summary>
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
                // Polls up to 200 times, 50 ms apart (about ten seconds), and stops as soon as the
                // hotkey event has fired.
                for (int i = 0; i < 200 && pressed == null; i++)
                {
                    System.Threading.Thread.Sleep(50);
                    EngineHost.RunFrame();
                }
                Assert.Equal("Toggle T1 Menu", pressed);
                // The file must be gone after it is handled, so the same command is not pressed
                // twice.
                Assert.False(File.Exists(file));
            }
            finally
            {
                InputManager.OnHotkeyPressed -= onPressed;
            }
        }

        /// <summary>Ctrl+Keypad minus ("UI scale down") steps the UI size down: the scale, its TextMesh Pro copy, the config and the scene's themed texts follow.</summary>
        [Fact]
        public void UIScaleDownHotkeyScalesTheUI()
        {
            // The T1 menu label's font size is read first so a drop can be shown after the scale
            // change.
            var label = Object.FindObjectOfType<CartographerTierMenuActivation>().currentT1MenuText;
            float before = label.fontSize;
            float heard = 0;
            FloatEvent onChanged = p => heard = p;
            UISettings.OnUISizeChanged += onChanged;
            try
            {
                // Both keys are down in the same frame, so the combination is seen as Ctrl+Keypad
                // minus.
                Input.SetKey(KeyCode.LeftControl, true);
                Input.SetKey(KeyCode.KeypadMinus, true);
                EngineHost.RunFrame();
                Input.SetKey(KeyCode.KeypadMinus, false);
                Input.SetKey(KeyCode.LeftControl, false);
                EngineHost.RunFrame();
            }
            finally { UISettings.OnUISizeChanged -= onChanged; }
            // From the default size one step down reaches size 0, which maps to 0.5. The event,
            // the TextMesh Pro mirror and the saved config must all agree.
            Assert.Equal(0, UISettings.UISize);
            Assert.Equal(0.5f, UISettings.UIPercentage);
            Assert.Equal(0.5f, TMPro.TMP_UISettingsMirror.UIPercentage);
            Assert.Equal(0.5f, heard);
            // The fallback of -1 means a missing config key fails the check instead of passing.
            Assert.Equal(0, ConfigFileManager.GetVariable("UISize", -1));
            Assert.True(label.fontSize < before);
        }

        /// <summary>F12 writes the screen to Screenshot_&lt;date_time&gt;.png in the current folder.</summary>
        [Fact]
        public void F12TakesAScreenshot()
        {
            string before = Directory.GetCurrentDirectory();
            // The screenshot is written to the current directory, so it is pointed at the test
            // folder and restored in finally.
            Directory.SetCurrentDirectory(folder);
            try
            {
                Input.SetKey(KeyCode.F12, true);
                EngineHost.RunFrame();
                Input.SetKey(KeyCode.F12, false);
                EngineHost.RunFrame();
            }
            finally { Directory.SetCurrentDirectory(before); }
            // The file name pattern uses today's date in yyyy-MM-dd form followed by any time
            // part; exactly one match is expected.
            Assert.Single(Directory.GetFiles(folder, "Screenshot_" + System.DateTime.Now.ToString("yyyy-MM-dd") + "_*.png"));
        }
    }
}
