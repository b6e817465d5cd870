// Stand-in for the MHLab PATCH asset's Debugger: the patcher's log, appended to SettingsManager.LOGS_ERROR_PATH.
using System;
using System.IO;
using MHLab.PATCH.Settings;

namespace MHLab.PATCH.Debugging
{
    public static class Debugger
    {
        static readonly object gate = new object();

        /// <summary>
        /// Appends a time-stamped line to the log file; with no log path set, nothing is written.
        /// </summary>
        public static void Log(string message)
        {
            string path = SettingsManager.LOGS_ERROR_PATH;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            lock (gate)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
