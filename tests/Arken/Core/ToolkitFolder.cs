using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Arken.Core
{
    /// <summary>
    /// A fresh folder for one run of the Toolkit's start (ToolkitScenes): the exe's folder is
    /// &lt;folder&gt;/app (config.cfg, user), the log goes to &lt;folder&gt;, the data to &lt;folder&gt;/data.
    /// </summary>
    public abstract class ToolkitFolder : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "toolkit-" + Guid.NewGuid().ToString("N"));
        protected string App => Path.Combine(folder, "app");
        Process launcher;

        protected ToolkitFolder()
        {
            Directory.CreateDirectory(App);
            NewProcess();
        }

        /// <summary>What a fresh process of the Toolkit starts with, the folder's files kept.</summary>
        void NewProcess()
        {
            EngineHost.Reset();
            Quit.quitting = false;
            Application.SetDataPath(Path.Combine(App, "MastersToolkit_Data"));
            // The start's statics outlive a scene, as in a player run; each test starts from none.
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (string map in new[] { "currentMap", "currentMapMeta", "proposedMapLoad", "proposedMapLoad2" })
                typeof(MapManagerUpgrade).GetField(map, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // A start subscribes static handlers to static events (TileManager.Initialize and the like); a fresh process has none.
            foreach (Type type in typeof(EverythingManager).Assembly.GetTypes())
                if (!type.ContainsGenericParameters)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!field.IsLiteral && !field.IsInitOnly && typeof(Delegate).IsAssignableFrom(field.FieldType))
                            field.SetValue(null, null);
            LaunchTest.flagBadStart = false;
            typeof(HideCartographerUI).GetField("subscribed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false); // the Toggle UI hotkey is hooked again
            PlaceMapTile.isPlacingTile = false; // a former test may end in the middle of a placement
            ThreadDispatcher._tasks?.Clear();
            ConfigFileManager.Initialize();
        }

        public void Dispose()
        {
            if (launcher != null && !launcher.HasExited) { launcher.Kill(); launcher.WaitForExit(); }
            EngineHost.Reset();
            Quit.quitting = false; // the next run starts as a fresh process, not quitting
            Application.SetDataPath(null);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// What the Launcher's launch leaves: config.cfg naming the data folder (with the settings
        /// given, by default a user who has already answered the first-run accessibility offer),
        /// and the user file.
        /// </summary>
        protected void LauncherFiles(string settings = "FirstTimeAccessibilityNew=0\n")
        {
            File.WriteAllText(Path.Combine(App, "config.cfg"), "datapath=" + Path.Combine(folder, "data") + "/\n" + settings);
            File.WriteAllText(Path.Combine(App, "user"), "tester\n\n");
            ConfigFileManager.Initialize();
        }

        /// <summary>
        /// The gate looks for a process named QuavobexLauncher. Mono names a `mono X.exe` process after
        /// the runtime, not X, so a copy of a native program (sleep) under that name stands in for it.
        /// </summary>
        protected void StartLauncherProcess()
        {
            string exe = Path.Combine(folder, "QuavobexLauncher");
            File.Copy("/bin/sleep", exe);
            launcher = Process.Start(new ProcessStartInfo(exe, "600") { UseShellExecute = false });
            // Started, the child may not yet bear its name (it is named at exec).
            for (int i = 0; i < 100 && Array.TrueForAll(Process.GetProcessesByName("QuavobexLauncher"), p => p.Id != launcher.Id); i++)
                System.Threading.Thread.Sleep(20);
        }

        /// <summary>
        /// The gate sees every process of the machine: a start "alone" first waits for a launcher
        /// stand-in of another run to end.
        /// </summary>
        protected static void WaitForNoLauncher()
        {
            for (int i = 0; i < 100 && Process.GetProcessesByName("QuavobexLauncher").Length > 0; i++)
                System.Threading.Thread.Sleep(100);
        }

        protected static void RunUntilScene(string name, int maxFrames)
        {
            for (int i = 0; i < maxFrames && SceneManager.GetActiveScene().name != name; i++)
                EngineHost.RunFrame();
        }

        /// <summary>Starts behind the gate and runs until the main scene is up.</summary>
        protected void StartMainScene(string settings = "FirstTimeAccessibilityNew=0\n")
        {
            LauncherFiles(settings);
            StartLauncherProcess();
            RunToMainScene();
        }

        /// <summary>Launched again (the Launcher writes the user file, which the gate reads once): a new process on the files the former run left.</summary>
        protected void StartAgain()
        {
            File.WriteAllText(Path.Combine(App, "user"), "tester\n\n");
            NewProcess();
            RunToMainScene();
        }

        void RunToMainScene()
        {
            ToolkitScenes.Register();
            SceneManager.LoadScene("PreScene");
            RunUntilScene("MainMenu2", 3000);
            EngineHost.RunFrame();
            // The main scene opens a blank "New Map" at start; its load ends with no unsaved changes and no load under way.
            FieldInfo loading = typeof(MapManagerUpgrade).GetField("loading", BindingFlags.NonPublic | BindingFlags.Static);
            for (int i = 0; i < 600 && (MapManagerUpgrade.CurrentMap?.Name != "New Map" || MapManagerUpgrade.CurrentMap.UnsavedChanges || (bool)loading.GetValue(null)); i++)
                EngineHost.RunFrame();
        }
    }
}
