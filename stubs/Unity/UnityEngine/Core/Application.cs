// Stand-in for UnityEngine.Application: the player's folders, frame rate setting, URL opening, quitting and the log event.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>logMessageReceived is raised on the frame loop's thread only, as in Unity (messages from other threads reach the console).</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string dataPathOverride;
        static bool quitting, quitCancelled;

        public static event LogCallback logMessageReceived;

        /// <summary>As in a player: &lt;folder of the running exe&gt;/&lt;exe name&gt;_Data. With no entry assembly (a test runner) it is
        /// &lt;base directory&gt;/Test_Data, unless a test set another with SetDataPath.</summary>
        public static string dataPath
        {
            get
            {
                if (dataPathOverride != null) return dataPathOverride;
                Assembly entry = Assembly.GetEntryAssembly();
                string path = entry != null && !string.IsNullOrEmpty(entry.Location)
                    ? Path.Combine(Path.GetDirectoryName(entry.Location), Path.GetFileNameWithoutExtension(entry.Location) + "_Data")
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Test_Data");
                return Path.GetFullPath(path).Replace('\\', '/');
            }
        }

        /// <summary>A folder beside dataPath (created when asked for), so runs never touch a user's files.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Path.Combine(dataPath, "..", "persistent")).Replace('\\', '/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        /// <summary>Kept as a setting; the stand-in's frames are not paced.</summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Stand-in only: the last address OpenURL was given (nothing is opened).</summary>
        public static string LastOpenedURL { get; private set; }

        /// <summary>Stand-in only: the folder dataPath answers from now on (tests).</summary>
        public static void SetDataPath(string path) { dataPathOverride = path == null ? null : Path.GetFullPath(path).Replace('\\', '/'); }

        public static void OpenURL(string url) { LastOpenedURL = url; }

        /// <summary>Sends OnApplicationQuit to the scripts; unless one calls CancelQuit, the host stops after this frame.</summary>
        public static void Quit()
        {
            if (EngineHost.QuitRequested || quitting) return;
            quitting = true;
            quitCancelled = false;
            try
            {
                Lifecycle.Broadcast("OnApplicationQuit");
            }
            finally
            {
                quitting = false;
            }
            if (!quitCancelled) EngineHost.QuitRequested = true;
        }

        public static void CancelQuit()
        {
            if (quitting) quitCancelled = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null || !MainThreadContext.OnLoopThread) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        internal static bool HasLogHandlers { get { return logMessageReceived != null; } }

        internal static void Clear()
        {
            logMessageReceived = null;
            LastOpenedURL = null;
            targetFrameRate = -1;
            quitting = quitCancelled = false;
        }
    }
}
