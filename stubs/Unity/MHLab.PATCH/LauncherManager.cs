// Stand-in for the MHLab PATCH asset's LauncherManager: checks a product's versions and applies its patches.
using System;
using System.Collections.Generic;
using System.IO;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Settings;

namespace MHLab.PATCH
{
    /// <summary>
    /// Server layout: the versions file lists one version per line, oldest first; the patch to a
    /// version is PATCHES_DOWNLOAD_URL + "&lt;version&gt;.zip", holding the files changed since the
    /// version before it (its new "version" file included), extracted over the install folder.
    /// </summary>
    public class LauncherManager : PatchWorker
    {
        Action<string, bool, string> onPatchCheckComplete;
        Action onPatchFailed;

        public void SetOnPatchCheckCompleteAction(Action<string, bool, string> action) { onPatchCheckComplete = action; }
        public void SetOnPatchFailed(Action action) { onPatchFailed = action; }

        /// <summary>
        /// Compares PATCH_SOFTWARE's installed version with the last one listed at
        /// PATCHES_VERSIONS_FILE_DOWNLOAD_URL and reports (product, a newer version exists, that
        /// version). A failed download goes to the error action.
        /// </summary>
        public void CheckForPatch()
        {
            string product = SettingsManager.PATCH_SOFTWARE;
            try
            {
                Started("Checking for patch: " + product);
                string current = GetCurrentVersion(SettingsManager.PATCH_SOFTWARE_DIRECTORY, product);
                List<string> versions = DownloadVersions(SettingsManager.PATCHES_VERSIONS_FILE_DOWNLOAD_URL);
                string latest = versions.Count > 0 ? versions[versions.Count - 1] : "";
                bool newer = latest.Length > 0 && latest != current;
                Completed("Patch check complete: " + product);
                if (onPatchCheckComplete != null) onPatchCheckComplete(product, newer, latest);
            }
            catch (Exception e)
            {
                if (onError != null) onError("Patch check failed", e.Message, e);
            }
        }

        /// <summary>
        /// Applies to APP_PATH, in order, every patch listed after SELECTED_SOFTWARE's installed
        /// version. An unknown installed version or a failed patch calls the patch-failed action.
        /// </summary>
        public void CheckForUpdates()
        {
            string product = SettingsManager.SELECTED_SOFTWARE;
            try
            {
                Started("Checking for updates: " + product);
                string current = ReadVersionFile(SettingsManager.VERSION_FILE_LOCAL_PATH);
                List<string> versions = DownloadVersions(SettingsManager.VERSIONS_FILE_DOWNLOAD_URL);
                int from = current == null ? -1 : versions.IndexOf(current);
                if (from < 0 && versions.Count > 0)
                {
                    Log("Unknown installed version", product + ": " + current);
                    if (onPatchFailed != null) onPatchFailed();
                    return;
                }

                if (onSetMainProgressBar != null) onSetMainProgressBar(0, versions.Count - 1 - from);
                for (int i = from + 1; i < versions.Count; i++)
                {
                    string zip = Path.Combine(SettingsManager.APP_PATH, versions[i] + ".zip");
                    Log("Downloading patch", versions[i]);
                    DownloadFile(SettingsManager.PATCHES_DOWNLOAD_URL + versions[i] + ".zip", zip);
                    ZIPCompressor.ExtractZipFile(zip, "", SettingsManager.APP_PATH);
                    File.Delete(zip);
                    if (onIncreaseMainProgressBar != null) onIncreaseMainProgressBar();
                }
                Completed("Updates applied: " + product);
            }
            catch (Exception e)
            {
                Log("Patch failed", e.Message);
                if (onPatchFailed != null) onPatchFailed();
            }
        }
    }
}
