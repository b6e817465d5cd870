using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Tests.Arken.Launcher
{
    /// <summary>
    /// A fresh Launcher run as its start makes it: a folder of its own (the Launcher's exe folder is
    /// Folder/Launcher), the servers' stand-in on a free loopback port (none when offline, so every
    /// request fails) with ARKEN_WEB_BASE pointing at it, and the Launcher's scene loaded.
    /// </summary>
    public sealed class LauncherRun : IDisposable
    {
        public readonly string Folder, ServerData;
        readonly HttpListener server;

        /// <param name="prepare">Called with Folder before the scene loads (files a former run left).</param>
        public LauncherRun(bool online = true, string account = "ann|secret1|ann@example.org", Action<string> prepare = null)
        {
            EngineHost.Reset();
            ThreadDispatcher._tasks?.Clear();
            Folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            ServerData = Path.Combine(Folder, "ServerData");
            Directory.CreateDirectory(ServerData);
            File.WriteAllText(Path.Combine(ServerData, "store-packs.txt"), "masters toolkit|MastersToolkit|Masters Toolkit|Quavobex\nthe wild|The Wild|The Wild|Quavobex\n");
            if (account != null) File.WriteAllText(Path.Combine(ServerData, "accounts.txt"), account + "\n");
            Serve("downloads.example/NewsTicker.txt", "Winter sale on packs");
            Serve("quavobex.example/wp-content/plugins/Quavobex/GetPatchNoteLocations.php", "MastersToolkit|https://downloads.example/PatchNotes/MastersToolkit.txt\n");
            Serve("downloads.example/PatchNotes/MastersToolkit.txt", "1.1.0\nFaster map loading.\n--------\n1.0.0\nFirst release.\n");
            int port = FreePort();
            if (online) server = Servers.Program.Serve(port, ServerData);
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", "http://127.0.0.1:" + port);
            Application.SetDataPath(Path.Combine(Folder, "Launcher", "QuavobexLauncher_Data"));
            Directory.CreateDirectory(Application.dataPath);
            if (prepare != null) prepare(Folder);

            // What a new process starts with: no cached folders, no listeners from an earlier scene.
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(NetworkTest).GetField("initialConnectionEstablished", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            foreach (string path in new[] { "_packsBasePath", "_tempPath" })
                typeof(InstallLocationManager).GetField(path, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ClearListeners();
            ClearPatcherSettings();
            AccountManager.Logout();
            ConfigFileManager.Initialize();

            LauncherScenes.Register();
            SceneManager.LoadScene(LauncherScenes.Scene);
            EngineHost.RunFrame();
        }

        void Serve(string hostPath, string text) { Serve(Folder, hostPath, text); }

        /// <summary>A file the servers' stand-in of the run in that folder serves at HOST/PATH.</summary>
        public static void Serve(string folder, string hostPath, string text)
        {
            string file = Path.Combine(folder, "ServerData", "files", hostPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public string LauncherFolder { get { return Path.Combine(Folder, "Launcher"); } }

        /// <summary>The scene's component of that type, active or not.</summary>
        public T Get<T>() { return GameObject.Find("Launcher").GetComponentsInChildren<T>(true).First(); }

        /// <summary>The scene's object of that name, active or not.</summary>
        public GameObject Find(string name)
        {
            return GameObject.Find("Launcher").GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
        }

        /// <summary>A left click on the scene's object of that name, as the pointer gives it.</summary>
        public void Click(string name) { Click(Find(name)); }

        public static void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Clicks the open yes/no prompt's Yes (or No) button.</summary>
        public static void Answer(bool yes = true)
        {
            Click(UnityEngine.Object.FindObjectOfType<YesNoPrompt>().transform.Find(yes ? "Yes" : "No").gameObject);
        }

        /// <summary>Opens a page of the side menu: its section's tab, then its own.</summary>
        public void OpenPage(string section, string page)
        {
            Click(section);
            Click(page);
            EngineHost.RunFrame();
        }

        /// <summary>Runs frames (web replies arrive on other threads) until the condition holds; false after 15 s.</summary>
        public bool RunUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                EngineHost.RunFrame();
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>Signs in through the login panel as a user would.</summary>
        public void SignIn(string user = "ann", string password = "secret1")
        {
            Login login = Get<Login>();
            login.userName.text = user;
            login.userPass.text = password;
            Click("LoginButton");
        }

        /// <summary>
        /// A stand-in program at that path: a script that notes its arguments in "started" beside it, written whole
        /// (through a rename) so a reader never sees the file before its text. Written before the run starts, so no
        /// process started meanwhile still holds it open for writing when it is run.
        /// </summary>
        public static void WriteProgram(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\nd=\"$(dirname \"$0\")\"\necho \"$@\" > \"$d/started.tmp\" && mv \"$d/started.tmp\" \"$d/started\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>An installed "version" file as the patcher writes it (AES, key and IV from the key text the code names).</summary>
        public static void WriteVersion(string folder, string version)
        {
            Directory.CreateDirectory(folder);
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] key = System.Text.Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
                aes.Key = sha.ComputeHash(key);
                aes.IV = md5.ComputeHash(key);
                byte[] plain = System.Text.Encoding.UTF8.GetBytes(version);
                File.WriteAllText(Path.Combine(folder, "version"), Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)));
            }
        }

        static void ClearListeners()
        {
            foreach (Type t in new[] { typeof(AccountManager), typeof(NetworkTest), typeof(PackAuthManager), typeof(UpdateManager), typeof(InstallLocationManager), typeof(SetInstallLocation), typeof(PackInfoManager) })
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
        }

        /// <summary>The patcher's paths and addresses as a new process has them (empty): nothing logs into another run's folder.</summary>
        static void ClearPatcherSettings()
        {
            foreach (FieldInfo f in typeof(MHLab.PATCH.Settings.SettingsManager).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (f.FieldType == typeof(string) && !f.IsLiteral && !f.IsInitOnly) f.SetValue(null, "");
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            ClearPatcherSettings();
            if (server != null) server.Stop();
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", WebBase.None);
            Application.SetDataPath(null);
            // Nothing of this run is left for the next test: no listener, user, cached folder or config.
            ClearListeners();
            AccountManager.Logout();
            typeof(FilePathLocation).GetField("localPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ConfigFileManager).GetField("configData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // A patcher thread may still be finishing a write.
            for (int i = 0; i < 3 && Directory.Exists(Folder); i++)
            {
                try { Directory.Delete(Folder, true); } catch (IOException) { }
                Thread.Sleep(50);
            }
        }
    }
}
