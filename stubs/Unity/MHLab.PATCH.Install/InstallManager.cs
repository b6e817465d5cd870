// Stand-in for the MHLab PATCH asset's InstallManager: installs a product's build and repairs its files from an index.
using System;
using System.IO;
using System.Security.Cryptography;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Settings;

namespace MHLab.PATCH.Install
{
    /// <summary>
    /// Install: the zip at BUILDS_DOWNLOAD_URL is downloaded into APP_PATH, extracted there and
    /// deleted; the install action gets (product, 0) on success, (product, 1) on failure.
    /// Repair: the index at REPAIR__INDEX_DOWNLOAD_URL has one "relative/path|size|md5 hex" line per
    /// file; each file missing or different under APP_PATH is fetched from REPAIR_DOWNLOAD_URL +
    /// relative path, then the repair action gets the product.
    /// </summary>
    public class InstallManager : PatchWorker
    {
        Action<string, int> onInstallComplete;
        Action<string> onRepairComplete;

        public void SetOnInstallCompleteAction(Action<string, int> action) { onInstallComplete = action; }
        public void SetOnRepairCompleteAction(Action<string> action) { onRepairComplete = action; }

        public void Install()
        {
            string product = SettingsManager.SELECTED_SOFTWARE;
            try
            {
                Started("Installing " + product);
                string zip = Path.Combine(SettingsManager.APP_PATH, Path.GetFileName(new Uri(SettingsManager.BUILDS_DOWNLOAD_URL).AbsolutePath));
                DownloadFile(SettingsManager.BUILDS_DOWNLOAD_URL, zip);
                ZIPCompressor.ExtractZipFile(zip, "", SettingsManager.APP_PATH);
                File.Delete(zip);
                Completed("Installed " + product);
                if (onInstallComplete != null) onInstallComplete(product, 0);
            }
            catch (Exception e)
            {
                Fatal("Install failed", e);
                if (onInstallComplete != null) onInstallComplete(product, 1);
            }
        }

        public void Repair()
        {
            string product = SettingsManager.SELECTED_SOFTWARE;
            try
            {
                Started("Repairing " + product);
                string[] lines = DownloadText(SettingsManager.REPAIR__INDEX_DOWNLOAD_URL).Split('\n');
                if (onSetDetailProgressBar != null) onSetDetailProgressBar(0, lines.Length);
                foreach (string raw in lines)
                {
                    string[] parts = raw.Trim().Split('|');
                    if (parts.Length < 3 || parts[0].Length == 0) continue;
                    string relative = parts[0].Replace('\\', '/').TrimStart('/');
                    string local = Path.GetFullPath(Path.Combine(SettingsManager.APP_PATH, relative));
                    if (!local.StartsWith(Path.GetFullPath(SettingsManager.APP_PATH), StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("Repair index entry leaves the install folder: " + relative);
                    }
                    if (!Matches(local, long.Parse(parts[1]), parts[2].Trim()))
                    {
                        Log("Repairing file", relative);
                        DownloadFile(SettingsManager.REPAIR_DOWNLOAD_URL + relative, local);
                    }
                    if (onIncreaseDetailProgressBar != null) onIncreaseDetailProgressBar();
                }
                Completed("Repaired " + product);
                if (onRepairComplete != null) onRepairComplete(product);
            }
            catch (Exception e)
            {
                Fatal("Repair failed", e);
            }
        }

        static bool Matches(string file, long size, string md5)
        {
            if (!File.Exists(file) || new FileInfo(file).Length != size)
            {
                return false;
            }
            using (MD5 hash = MD5.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").Equals(md5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
