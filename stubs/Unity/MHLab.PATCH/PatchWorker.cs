// Stand-in for the MHLab PATCH asset's shared patcher plumbing: progress/log callbacks, downloads through .NET, local versions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MHLab.PATCH.Settings;
using MHLab.PATCH.Utilities;

namespace MHLab.PATCH
{
    /// <summary>
    /// Base of LauncherManager and InstallManager. Downloads honour ARKEN_WEB_BASE: when it is set,
    /// https://HOST/PATH is fetched from ARKEN_WEB_BASE/HOST/PATH. With ENABLE_FTP the FTP
    /// credentials are sent.
    /// </summary>
    public abstract class PatchWorker
    {
        protected Action<int, int> onSetMainProgressBar;
        protected Action<int, int> onSetDetailProgressBar;
        protected Action onIncreaseMainProgressBar;
        protected Action onIncreaseDetailProgressBar;
        protected Action<string, string> onLog;
        protected Action<string, string, Exception> onError;
        protected Action<string, string, Exception> onFatalError;
        protected Action<string> onTaskStarted;
        protected Action<string> onTaskCompleted;
        protected Action<long, long, int> onDownloadProgress;
        protected Action onDownloadCompleted;

        public void SetOnSetMainProgressBarAction(Action<int, int> action) { onSetMainProgressBar = action; }
        public void SetOnSetDetailProgressBarAction(Action<int, int> action) { onSetDetailProgressBar = action; }
        public void SetOnIncreaseMainProgressBarAction(Action action) { onIncreaseMainProgressBar = action; }
        public void SetOnIncreaseDetailProgressBarAction(Action action) { onIncreaseDetailProgressBar = action; }
        public void SetOnLogAction(Action<string, string> action) { onLog = action; }
        public void SetOnErrorAction(Action<string, string, Exception> action) { onError = action; }
        public void SetOnFatalErrorAction(Action<string, string, Exception> action) { onFatalError = action; }
        public void SetOnTaskStartedAction(Action<string> action) { onTaskStarted = action; }
        public void SetOnTaskCompletedAction(Action<string> action) { onTaskCompleted = action; }
        public void SetOnDownloadProgressAction(Action<long, long, int> action) { onDownloadProgress = action; }
        public void SetOnDownloadCompletedAction(Action action) { onDownloadCompleted = action; }

        /// <summary>
        /// The decrypted "version" file of the folder, or null when it is missing or unreadable.
        /// </summary>
        public string GetCurrentVersion(string path, string software)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return ReadVersionFile(Path.Combine(path, "version"));
        }

        protected static string ReadVersionFile(string file)
        {
            try
            {
                if (!File.Exists(file)) return null;
                return Rijndael.Decrypt(File.ReadAllText(file).Replace("\n", "").Replace("\r", ""), SettingsManager.VERSION_KEY).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The non-empty lines of a versions file, oldest first.
        /// </summary>
        protected List<string> DownloadVersions(string url)
        {
            List<string> versions = new List<string>();
            foreach (string line in DownloadText(url).Split('\n'))
            {
                string v = line.Trim();
                if (v.Length > 0) versions.Add(v);
            }
            return versions;
        }

        protected string DownloadText(string url)
        {
            using (WebClient client = NewClient())
            {
                return client.DownloadString(Redirect(url));
            }
        }

        /// <summary>
        /// Downloads to a file, retrying PATCH_DOWNLOAD_RETRY_ATTEMPTS more times on failure.
        /// </summary>
        protected void DownloadFile(string url, string file)
        {
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (WebClient client = NewClient())
                    using (Stream input = client.OpenRead(Redirect(url)))
                    using (FileStream output = File.Create(file))
                    {
                        long total = -1;
                        long.TryParse(client.ResponseHeaders[HttpResponseHeader.ContentLength], out total);
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            if (onDownloadProgress != null) onDownloadProgress(done, total, total > 0 ? (int)(done * 100 / total) : 0);
                        }
                    }
                    if (onDownloadCompleted != null) onDownloadCompleted();
                    return;
                }
                catch (WebException)
                {
                    if (attempt >= SettingsManager.PATCH_DOWNLOAD_RETRY_ATTEMPTS) throw;
                }
            }
        }

        protected void Log(string main, string detail)
        {
            if (onLog != null) onLog(main, detail);
        }

        protected void Started(string task)
        {
            if (onTaskStarted != null) onTaskStarted(task);
        }

        protected void Completed(string task)
        {
            if (onTaskCompleted != null) onTaskCompleted(task);
        }

        protected void Fatal(string main, Exception e)
        {
            if (onFatalError != null) onFatalError(main, e.Message, e);
        }

        static WebClient NewClient()
        {
            WebClient client = new WebClient();
            if (SettingsManager.ENABLE_FTP)
            {
                client.Credentials = new NetworkCredential(SettingsManager.FTP_USERNAME, SettingsManager.FTP_PASSWORD);
            }
            return client;
        }

        static string Redirect(string url)
        {
            string web = Environment.GetEnvironmentVariable("ARKEN_WEB_BASE");
            if (string.IsNullOrEmpty(web) || url == null) return url;
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme < 0 || !(url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))) return url;
            return web.TrimEnd('/') + "/" + url.Substring(scheme + 3);
        }
    }
}
