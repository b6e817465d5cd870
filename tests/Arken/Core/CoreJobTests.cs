using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.Core.WindowFrameTests;

namespace Tests.Arken.Core
{
    /// <summary>Core jobs in the running main scene, started behind the gate.</summary>
    public class CoreJobTests : ToolkitFolder
    {
        /// <summary>A colour swatch of the scene (the New Map tab's grid colour) opens the colour prompt; the colour picked on its wheel reaches the swatch, "AddPreset" keeps it as a preset swatch in config, "Default" goes back to the default colour, a click on the preset swatch picks it again, "Close" closes it.</summary>
        [Fact]
        public void ColourPromptButtonsPickKeepAndClose()
        {
            MapsModel.MapsModelScene.BeforeStart();
            StartMainScene();
            MapsModel.MapsModelScene.AfterStart();
            MapsModel.MapsModelScene.OpenTab(MapsModel.MapsModelScene.Menu.t1Maps);
            var swatch = MapsModel.MapsModelScene.OpenTab(MapsModel.MapsModelScene.Menu.t2MapsNewMap).Find("GridColour").GetComponent<UnityEngine.UI.Image>();
            Click(swatch.gameObject);
            var picker = PromptManager.GetColourPrompt.GetComponent<AColorPicker>();
            picker.picker.SetSelectedColor(Color.blue); // the wheel: the outside picker's part
            Assert.Equal(Color.blue, swatch.color);

            Click(Child(picker.gameObject, "AddPreset"));
            Assert.Equal("#0000FFFF", ConfigFileManager.GetVariable("ColourPresets"));
            Click(Child(picker.gameObject, "Default"));
            Assert.Equal(Color.black, swatch.color);
            Click(picker.presetHolder.GetChild(0).gameObject);
            Assert.Equal(Color.blue, swatch.color);

            Click(Child(picker.gameObject, "Close"));
            EngineHost.RunFrame();
            Assert.Null(PromptManager.GetColourPrompt);
        }

        /// <summary>The Content Library's collapsible search section keeps its open/closed state in config and opens that way next time.</summary>
        [Fact]
        public void CollapsibleSectionRemembersItsState()
        {
            StartMainScene();
            InputManager.ExternalHotkeyPress("WINDOW|Content Library");
            EngineHost.RunFrames(2);
            GameObject window = WindowManager.WindowObjectForName("Content Library", "content library");
            var section = Child(window, "SearchSection").GetComponent<T3CollapsibleBtn>();
            bool open = section.collapsibleSection.activeSelf;

            Click(section.gameObject);
            Assert.Equal(!open, section.collapsibleSection.activeSelf);
            Assert.Equal(!open, ConfigFileManager.GetVariable("T3CollapsibleState-ContentLibrarySearch", open));

            Click(Child(window, "Close"));
            EngineHost.RunFrames(2);
            InputManager.ExternalHotkeyPress("WINDOW|Content Library");
            EngineHost.RunFrames(2);
            window = WindowManager.WindowObjectForName("Content Library", "content library");
            Assert.Equal(!open, Child(window, "SearchSection").GetComponent<T3CollapsibleBtn>().collapsibleSection.activeSelf);
        }

        /// <summary>The Toolkit takes the stored share of the screen (the main screen's saved size keeps it, being no smaller than 1366x768), and stores its own on quit.</summary>
        [Fact]
        public void WindowSizeIsRestoredAndStoredAsAShareOfTheScreen()
        {
            StartMainScene("FirstTimeAccessibilityNew=0\nScreenSizeXPercent=0.75\nScreenSizeYPercent=0.75\n");
            Assert.Equal((int)(Display.main.systemWidth * 0.75f), Screen.width);
            Assert.Equal((int)(Display.main.systemHeight * 0.75f), Screen.height);

            Screen.SetResolution(Display.main.systemWidth / 4, Display.main.systemHeight / 2, false);
            Application.Quit();
            Assert.Equal(0.25f, ConfigFileManager.GetVariable("ScreenSizeXPercent", 0f));
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("ScreenSizeYPercent", 0f));
        }

        /// <summary>core (exit): closing the Toolkit's window asks whether to exit; Yes saves the config and ends the run loop.</summary>
        [Fact]
        public void ExitAnsweredYesEndsTheRunLoop()
        {
            StartMainScene();
            Application.Quit(); // the window's close button
            Assert.False(EngineHost.QuitRequested);
            Click(Child(Object.FindObjectOfType<YesNoPrompt>().gameObject, "Yes"));
            for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) EngineHost.RunFrame();
            Assert.True(EngineHost.QuitRequested);
        }

        /// <summary>Work queued from another thread runs on the main scene's frame loop.</summary>
        [Fact]
        public void ThreadDispatcherRunsQueuedWorkOnTheNextFrame()
        {
            StartMainScene();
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
