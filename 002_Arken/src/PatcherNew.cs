using System.Threading;
using MHLab.PATCH;
using MHLab.PATCH.Settings;
using UnityEngine;

/// <summary>
/// Sibling of InstallerNew for installed products: applies, in order, every patch published after
/// the installed version, then hands the result to UpdateManager.UpdateComplete (a failed patch
/// reports false, and UpdateManager reinstalls the product).
/// </summary>
public class PatcherNew : MonoBehaviour
{
    public static PatcherNew instance;

    void Awake()
    {
        instance = this;
    }

    public void CheckForUpdates(string software)
    {
        SettingsManager.SELECTED_SOFTWARE = software;
        SettingsManager.DIRECTORY_TO_INSTALL = InstallLocationManager.GetPath(software);
        Launcher.instance.OverrideSettings();
        SettingsManager.RegeneratePaths();

        ProgressBarManager.instance.ResetBars();
        ProgressBarManager.instance.SetMainText("Updating " + software + "...");
        ProgressBarManager.instance.SetTopBar(0.1f);

        bool failed = false;
        LauncherManager patcher = new LauncherManager();
        patcher.SetOnPatchFailed(() => failed = true);
        patcher.SetOnLogAction(Launcher.instance.OnLog);
        patcher.SetOnDownloadProgressAction((current, total, percentage) =>
            ThreadDispatcher.AddTask(() => ProgressBarManager.instance.DownloadProgress(current, total, percentage)));

        Thread thread = new Thread(() =>
        {
            patcher.CheckForUpdates();
            ThreadDispatcher.AddTask(() => UpdateManager.UpdateComplete(software, !failed));
        });
        thread.Start();
    }
}
