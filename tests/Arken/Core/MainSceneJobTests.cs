using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs in the running main scene, started behind the gate.</summary>
    public class MainSceneJobTests : ToolkitFolder
    {
        public MainSceneJobTests() { StartMainScene(); }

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
    }
}
