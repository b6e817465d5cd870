/*
 * Starts the Toolkit through its registered scenes and checks what its start gate in PreScene does
 * in each case. With no Launcher process, the gate shows E01 and a close button that quits. With
 * one, the intro leads on to MainMenu2, a log is written and the periodic save writes config.cfg.
 * A second start keeps the previous log, and a failing logger shows the repair message. Each test
 * prepares files through the base class before registering and loading scenes, because the gate
 * reads that state on start.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>The Toolkit's start through its own scenes.</summary>
    public class ToolkitStartTests : ToolkitFolder
    {
        /// <summary>
        /// Looked up afresh on each call, so it always returns whichever LaunchTest is in the
        /// currently loaded scene.
        /// </summary>
        static LaunchTest Gate() { return Object.FindObjectOfType<LaunchTest>(); }

        [Fact]
        public void StartedAloneShowsE01UntilItsCloseButtonQuits()
        {
            // Launcher files are present but no Launcher process is started, which is the case
            // that shows E01.
            LauncherFiles();
            ToolkitScenes.Register();
            // Makes sure no Launcher process from an earlier test is still running before the gate
            // checks for one.
            WaitForNoLauncher();
            SceneManager.LoadScene("PreScene");
            // Sixty frames give the gate time to run its checks and show the error before the
            // assertions read it.
            EngineHost.RunFrames(60);

            Assert.Equal("PreScene", SceneManager.GetActiveScene().name);
            Assert.Contains("E01", Gate().errorText.text);
            Assert.True(Gate().closeButton.activeSelf);
            // Quit must not be requested until the close button is actually clicked.
            Assert.False(EngineHost.QuitRequested);

            // A synthetic left click sent through the event system, the same path a real mouse
            // click takes to the button's click handler.
            ExecuteEvents.Execute(Gate().closeButton, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void BehindTheGateTheIntroLeadsToTheMainSceneAndTheSaveLoopWritesConfig()
        {
            LauncherFiles();
            // A running Launcher process is what lets the gate pass on to the intro instead of
            // stopping on an error.
            StartLauncherProcess();
            ToolkitScenes.Register();
            SceneManager.LoadScene(ToolkitScenes.FirstScene);
            // Waits in two stages, first for the gate scene and then for the main menu, with frame
            // limits of 2000 and 3000 for each stage.
            RunUntilScene("PreScene", 2000);
            RunUntilScene("MainMenu2", 3000);

            Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
            // The user file must not be left in the App folder once the start has gone through.
            Assert.False(File.Exists(Path.Combine(App, "user")));
            Assert.Contains("EverythingManager Initialized!", File.ReadAllText(Path.Combine(folder, "Arkenlog.txt")));

            ConfigFileManager.SetConfigVariable("SaveLoopTest", "1");
            // With every frame counted as one second, 302 frames move the engine clock forward
            // about 302 seconds, giving the save loop a chance to write the variable set just
            // above.
            EngineHost.FrameDeltaTime = 1f;
            EngineHost.RunFrames(302);
            Assert.Contains("SaveLoopTest=1", File.ReadAllText(Path.Combine(App, "config.cfg")));
        }

        /// <summary>A second run keeps the first run's log as DrasavoLog-Prev1.txt and writes its own.</summary>
        [Fact]
        public void ASecondRunKeepsTheFirstRunsLog()
        {
            StartMainScene();
            // The first run's log is read before the restart, because the restart replaces it.
            string first = File.ReadAllText(Path.Combine(folder, "Arkenlog.txt"));
            StartAgain();

            // StartsWith rather than Equal: the kept copy must begin with everything the first run
            // had written, and it may hold more than that.
            Assert.StartsWith(first, File.ReadAllText(Path.Combine(folder, "DrasavoLog-Prev1.txt")));
            Assert.Contains("EverythingManager Initialized!", File.ReadAllText(Path.Combine(folder, "Arkenlog.txt")));
        }

        [Fact]
        public void AFailingInitialiserRaisesTheRepairMessage()
        {
            LauncherFiles();
            StartLauncherProcess();
            // The logger, first in line, cannot open its log where a folder takes the name.
            Directory.CreateDirectory(Path.Combine(folder, "Arkenlog.txt"));
            ToolkitScenes.Register();
            SceneManager.LoadScene("PreScene");
            // Three frames are enough here, because the failure happens in the first initialiser.
            EngineHost.RunFrames(3);

            Assert.Equal("PreScene", SceneManager.GetActiveScene().name);
            // The gate shows the repair message in PreScene instead of moving on.
            Assert.StartsWith("A critical error has occurred! Repair or reinstall", Gate().errorText.text);
        }
    }
}
