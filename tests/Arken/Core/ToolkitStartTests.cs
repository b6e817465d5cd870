using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Arken.Core
{
    /// <summary>
    /// The Toolkit's start through its own scenes (ToolkitScenes), in a fresh folder: the exe's folder
    /// is &lt;folder&gt;/app (config.cfg, user), the log goes to &lt;folder&gt;, the data to &lt;folder&gt;/data.
    /// </summary>
    public class ToolkitStartTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "toolkit-" + Guid.NewGuid().ToString("N"));
        string App => Path.Combine(folder, "app");
        Process launcher;

        public ToolkitStartTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(App);
            Application.SetDataPath(Path.Combine(App, "MastersToolkit_Data"));
            // The start's statics outlive a scene, as in a player run; each test starts from none.
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ClearEvents(typeof(EverythingManager), "OnLoadError", "OnInitializeSuccessful");
            ClearEvents(typeof(DrasavoLibraryUpgrade), "OnAllPacksLoaded", "OnContentLoadError", "OnContentLoadMessage");
            LaunchTest.flagBadStart = false;
        }

        public void Dispose()
        {
            if (launcher != null) { launcher.Kill(); launcher.WaitForExit(); }
            EngineHost.Reset();
            Application.SetDataPath(null);
            Directory.Delete(folder, true);
        }

        static void ClearEvents(Type type, params string[] names)
        {
            foreach (string n in names)
                type.GetField(n, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>What the Launcher's launch leaves: config.cfg naming the data folder, and the user file.</summary>
        void LauncherFiles(bool user)
        {
            File.WriteAllText(Path.Combine(App, "config.cfg"), "datapath=" + Path.Combine(folder, "data") + "/\n");
            if (user) File.WriteAllText(Path.Combine(App, "user"), "tester\n\n");
            ConfigFileManager.Initialize();
        }

        /// <summary>
        /// The gate looks for a process named QuavobexLauncher. Mono names a `mono X.exe` process after
        /// the runtime, not X, so a copy of a native program (sleep) under that name stands in for it.
        /// </summary>
        void StartLauncherProcess()
        {
            string exe = Path.Combine(folder, "QuavobexLauncher");
            File.Copy("/bin/sleep", exe);
            launcher = Process.Start(new ProcessStartInfo(exe, "600") { UseShellExecute = false });
        }

        static void RunUntilScene(string name, int maxFrames)
        {
            for (int i = 0; i < maxFrames && SceneManager.GetActiveScene().name != name; i++)
                EngineHost.RunFrame();
        }

        static LaunchTest Gate() { return UnityEngine.Object.FindObjectOfType<LaunchTest>(); }

        [Fact]
        public void StartedAloneShowsE01AndStaysInPreScene()
        {
            LauncherFiles(user: true);
            ToolkitScenes.Register();
            SceneManager.LoadScene(ToolkitScenes.FirstScene);
            RunUntilScene("PreScene", 2000);
            EngineHost.RunFrames(60);

            Assert.Equal("PreScene", SceneManager.GetActiveScene().name);
            Assert.Contains("E01", Gate().errorText.text);
            Assert.True(Gate().closeButton.activeSelf);
        }

        [Fact]
        public void BehindTheGateTheMainSceneOpensAndTheSaveLoopWritesConfig()
        {
            LauncherFiles(user: true);
            StartLauncherProcess();
            ToolkitScenes.Register();
            SceneManager.LoadScene("PreScene");
            RunUntilScene("MainMenu2", 3000);

            Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
            Assert.False(File.Exists(Path.Combine(App, "user")));
            Assert.Contains("EverythingManager Initialized!", File.ReadAllText(Path.Combine(folder, "Arkenlog.txt")));

            ConfigFileManager.SetConfigVariable("SaveLoopTest", "1");
            EngineHost.FrameDeltaTime = 1f;
            EngineHost.RunFrames(302);
            Assert.Contains("SaveLoopTest=1", File.ReadAllText(Path.Combine(App, "config.cfg")));
        }

        [Fact]
        public void AFailingInitialiserRaisesTheRepairMessage()
        {
            LauncherFiles(user: true);
            StartLauncherProcess();
            // The logger, first in line, cannot open its log where a folder takes the name.
            Directory.CreateDirectory(Path.Combine(folder, "Arkenlog.txt"));
            ToolkitScenes.Register();
            SceneManager.LoadScene("PreScene");
            EngineHost.RunFrames(3);

            Assert.Equal("PreScene", SceneManager.GetActiveScene().name);
            Assert.StartsWith("A critical error has occurred! Repair or reinstall", Gate().errorText.text);
        }
    }
}
