/*
 * Acts as one shared hub for installing, patching, repairing and launching products, moving the
 * content folder and importing content packs. Awake builds five URL tables keyed by product name
 * and wires one LauncherManager and one InstallManager to callback methods here. Before each patch
 * check, update, install or launch, OverrideSettings copies the selected product's URLs and the
 * inspector values into SettingsManager's static fields, which the managers then read. Long work
 * runs on UnityThreading action threads, and results come back to the main thread through
 * UnityThreadHelper.Dispatcher or ThreadDispatcher before any UI is touched or event raised. Pack
 * import pops paths from a stack, keeps the pack name, creator, official flag and backup name in
 * shared fields, and rewrites the BinaryFormatter content files so their pack, creator and paths
 * point at the new pack folder.
 */
using SA.Android.App;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityThreading;
using MHLab.PATCH;
using MHLab.PATCH.Settings;
using MHLab.PATCH.Debugging;
using System.Collections.Generic;
using MHLab.PATCH.Install;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Debug = UnityEngine.Debug;
using Debugger = MHLab.PATCH.Debugging.Debugger;
using TMPro;
using System.Runtime.Serialization.Formatters.Binary;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Utilities;
using UnityEngine.Analytics;

public class Launcher : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it stays null until this component has awoken, and the last component
	/// to wake wins if several exist.
	/// </summary>
	public static Launcher instance;

    /// <summary>
    /// The patch, build and repair directories are built on the first base address; the versions
    /// files and repair indexes are built on the second.
    /// </summary>
    private const string CONTENT_SERVER = "https://content.example/";
    private const string DIRECT_S3 = "https://storage.example/contentserver/";

    /// <summary>
    /// Carries the product key, whether a patch is available and the version string. It is raised
    /// on the main thread by OnPatchCheckComplete, or directly by CheckForPatch with false and an
    /// empty version when the product folder is missing.
    /// </summary>
    public StringBoolStringEvent OnSoftwareTestComplete;
    /// <summary>
    /// Raised with the product key when the update flow ends in OnRepairComplete, or at once by
    /// UpdateSoftware when the product folder does not exist.
    /// </summary>
    public StringEvent OnSoftwareComplete;
    public StringBoolEvent OnSoftwareInstallComplete;
    /// <summary>
    /// Raised at the end of SetProductPatchLocations, after entries for the authorized packs have
    /// been added.
    /// </summary>
    public VoidEvent OnProductLocationsSet;

    /// <summary>
    /// Both managers are built in SetManagers during Awake and dropped in OnDestroy, so methods
    /// that use them only work between those two calls.
    /// </summary>
    private LauncherManager m_launcher;
    private InstallManager m_installer;

    /// <summary>
    /// IS_BUSY from the start of an update or install until OnRepairComplete, OnFatalError or the
    /// LauncherBusy setter puts it back to IDLE.
    /// </summary>
    private LauncherStatus m_launcherStatus;

    [Header("Patcher & Patches")]
	[Tooltip("If enabled your launcher will provide to check and apply patches to your current build.")]
	public bool ActivatePatcher = true;

	/// <summary>
	/// Replaced with a new dictionary in Awake by SetLauncherPatchLocations, so inspector values
	/// never survive. OverrideSettings indexes it by product key, so any selected or patch product
	/// must have an entry first.
	/// </summary>
	[Tooltip("Your versions.txt file remote URL")]
	public Dictionary<string, string> VersionsFileDownloadURL;

	[Tooltip("Your patches directory remote URL")]
	public Dictionary<string, string> PatchesDirectoryURL;

	[Tooltip("Your game name! This string will be attached to app root path to launch your game when patching process will end!")]
	public string AppToLaunch = "Build.exe";

	/// <summary>
	/// Copied into SettingsManager.USE_RAW_LAUNCH_ARG, which picks LAUNCH_ARG over LAUNCH_COMMAND
	/// when a product is launched or restarted.
	/// </summary>
	[Tooltip("If enabled your argument will be sent as raw text, if not your argument will be sent as \"YourGame.exe --LaunchArgs=YourArgument\"")]
	public bool UseRawArgument;

	/// <summary>
	/// Read only in LaunchButton_click's catch block, where it decides whether this application
	/// quits after a launch attempt throws.
	/// </summary>
	[Tooltip("Determines if your launcher will be closed after your game starts!")]
	public bool CloseLauncherOnStart = true;

	/// <summary>
	/// Copied into SettingsManager.LAUNCH_ARG by OverrideSettings.
	/// </summary>
	[Tooltip("This argument will be attached to your game running command!")]
	public string Argument = "default";

	[Tooltip("If enabled your patcher can be included in your Unity game build")]
	public bool IsIntegrated;

	[Tooltip("If IsIntegrated is true, your patcher will load this scene after patch process")]
	public int SceneToLoad = 1;

    /// <summary>
    /// Holds a directory for the launcher's own key and a zip file path for every other key added
    /// here.
    /// </summary>
    [Tooltip("Your builds directory remote URL")]
    public Dictionary<string, string> BuildsDirectoryURL;

    [Space(10f)]
    [Header("Installer & Repairer")]
	[Tooltip("If enabled your launcher will install your build files before patches checking.")]
	public bool ActivateInstaller = true;

	[Tooltip("If enabled your launcher will start to check files integrity before patches checking. It is useful to fix files corruption of your users' builds!")]
	public bool ActivateRepairer = true;

	/// <summary>
	/// Copied into SettingsManager.LAUNCHER_NAME by OverrideSettings.
	/// </summary>
	[Tooltip("Your launcher name!")]
	public string LauncherName = "PATCH.exe";

	[Tooltip("If enabled your installer will create a shortcut to your patcher on desktop")]
	public bool CreateDesktopShortcut = true;

    [Space(10f)]
    [Header("Common settings")]
	[Tooltip("How many times downloader can retry to download a file, if an error occurs?")]
	public ushort DownloadRetryAttempts;

	/// <summary>
	/// Copied with Username and Password into the SettingsManager FTP fields by OverrideSettings.
	/// </summary>
	[Tooltip("Enables WebRequests or FTPRequests with credentials. Generally, you need this when your remote directories are proteted by login or your remote URLs are FTP ones!")]
	public bool EnableCredentials;

	[Tooltip("Username for your requests")]
	public string Username = "YourUsernameHere";

	[Tooltip("Password for your requests")]
	public string Password = "YourPasswordHere";

    [Space(10f)]
    [Header("GUI Components")]
    public GameObject anvilAnim;
    public GameObject updateQueue;
    /// <summary>
    /// Shared by the data-folder move and the pack import. It is created from the load bar prefab
    /// under the popup canvas only when null, and set back to null after Abort, so the null check
    /// decides whether a new prompt is instantiated.
    /// </summary>
    public LoadBarPrompt loadBar;

    /// <summary>
    /// Start of the current one-second sampling window used by OnDownloadProgress.
    /// </summary>
    private DateTime _lastTime = DateTime.UtcNow;

    private UnityThreading.ActionThread m_patchTestThread;
    /// <summary>
    /// CheckForPatch and UpdateSoftware both store their worker here, so starting one replaces the
    /// other's handle; OnError and OnFatalError abort whichever worker it holds at that moment.
    /// </summary>
    private UnityThreading.ActionThread m_launcherCheckingThread;
    private UnityThreading.ActionThread m_moveFilesThread;
    /// <summary>
    /// Null while no pack import is running; ImportPack and the prompt callbacks test it before
    /// starting a new import thread.
    /// </summary>
    private UnityThreading.ActionThread m_importPackThread;

    [Header("Other stuff")]
    private string launcherVersion;
    public GameObject restartCanvas;
    /// <summary>
    /// When true, the launcher's own URLs use a folder name with "Test" appended; it is read only
    /// in SetLauncherPatchLocations during Awake.
    /// </summary>
    private bool testBuild;
    public Dictionary<string, string> RepairDirectoryURL;
    public Dictionary<string, string> RepairIndexFileLocation;
    public static long patchURLAddition;

    /// <summary>
    /// The order of steps matters: the URL tables must exist before OverrideSettings indexes them,
    /// and the managers must exist before GetCurrentVersion calls into them.
    /// </summary>
    private void Awake()
	{
		instance = this;
        EnsureLauncherExecutePrivileges();
        SetLauncherPatchLocations();
        // With no install directory chosen, this points APP_PATH and the error log at the folder
        // holding the Unity data folder, so the log path printed next has been set.
        OverrideSettings();

        Debug.Log("Log path set: " + SettingsManager.LOGS_ERROR_PATH);

        SetManagers();

        m_launcherStatus = LauncherStatus.IDLE;

        // Authorized packs add their URL entries whenever PackAuthManager reports them; OnDestroy
        // removes this handler so the static event does not call a destroyed component.
        PackAuthManager.OnPacksAuthorized += SetProductPatchLocations;
        AccountManager.Initialize();

        launcherVersion = GetCurrentVersion("QuavobexLauncher");
    }

    /// <summary>
    /// Resets the shared selection to the launcher's own key and unsubscribes from the static pack
    /// event.
    /// </summary>
    private void OnDestroy()
    {
        m_launcher = null;
        m_installer = null;
        SettingsManager.SELECTED_SOFTWARE = "QuavobexLauncher";
        PackAuthManager.OnPacksAuthorized -= SetProductPatchLocations;
    }

    /// <summary>
    /// Runs the manager's patch check on a worker thread, and the answer comes back through
    /// OnPatchCheckComplete as OnSoftwareTestComplete. If the product folder is missing, the answer
    /// is false with an empty version, sent at once on the calling thread.
    /// </summary>
    public void CheckForPatch(string software)
    {
        SettingsManager.PATCH_SOFTWARE = software;
        SettingsManager.PATCH_SOFTWARE_DIRECTORY = InstallLocationManager.GetPath(SettingsManager.PATCH_SOFTWARE);

        if (Directory.Exists(SettingsManager.PATCH_SOFTWARE_DIRECTORY))
        {
            // Resolves PATCHES_VERSIONS_FILE_DOWNLOAD_URL from PATCH_SOFTWARE, which throws when
            // that key has no entry in VersionsFileDownloadURL.
            OverrideSettings();
            SettingsManager.RegeneratePaths();
            m_launcherCheckingThread = UnityThreadHelper.CreateThread(() =>
            {
                CheckForPatch();
            });
        }
        else
        {
            Debug.Log("Patch path doesn't exist!");
            if (OnSoftwareTestComplete != null)
            {
                OnSoftwareTestComplete(SettingsManager.PATCH_SOFTWARE, false, "");
            }
        }
    }

    /// <summary>
    /// Shows the busy visuals, sets up SettingsManager for the product and runs ApplyPatch on a
    /// worker thread. The flow ends in OnRepairComplete, which clears the busy state and raises
    /// OnSoftwareComplete. A missing product folder raises OnSoftwareComplete at once and leaves
    /// the status unchanged.
    /// </summary>
    public void UpdateSoftware(string software)
    {
        Debug.Log("Updating " + software);
        SettingsManager.SELECTED_SOFTWARE = software;
        SettingsManager.DIRECTORY_TO_INSTALL = InstallLocationManager.GetPath(SettingsManager.SELECTED_SOFTWARE);
        if (Directory.Exists(SettingsManager.DIRECTORY_TO_INSTALL))
        {
            anvilAnim.SetActive(true);
            updateQueue.SetActive(true);
            OverrideSettings();
            SettingsManager.RegeneratePaths();
            Debug.Log("Starting thread for: " + SettingsManager.SELECTED_SOFTWARE);
            m_launcherCheckingThread = UnityThreadHelper.CreateThread(() =>
            {
                ApplyPatch();
            });
            m_launcherStatus = LauncherStatus.IS_BUSY;
        }
        else
        {
            if (OnSoftwareComplete != null)
            {
                OnSoftwareComplete(software);
            }
        }
    }

    /// <summary>
    /// Creates fresh tables, discarding any earlier entries, and adds five fixed product keys with
    /// five URLs each. For any key other than the launcher's own, the build URL is a zip named
    /// after the key: a key "Foo" gets the first base address followed by "Foo/builds/Foo.zip".
    /// </summary>
    private void SetLauncherPatchLocations()
    {
        VersionsFileDownloadURL = new Dictionary<string, string>();
        PatchesDirectoryURL = new Dictionary<string, string>();
        BuildsDirectoryURL = new Dictionary<string, string>();
        RepairDirectoryURL = new Dictionary<string, string>();
        RepairIndexFileLocation = new Dictionary<string, string>();

        // Only the launcher's own entries react to testBuild; with it set, the versions file is
        // read from a "LauncherTest" folder instead of "Launcher".
        VersionsFileDownloadURL.Add("QuavobexLauncher", DIRECT_S3 + "Launcher" + (testBuild ? "Test" : "") + "/patches/versions.txt");
        PatchesDirectoryURL.Add("QuavobexLauncher", CONTENT_SERVER + "Launcher" + (testBuild ? "Test" : "") + "/patches/");
        BuildsDirectoryURL.Add("QuavobexLauncher", CONTENT_SERVER + "Launcher" + (testBuild ? "Test" : "") + "/builds/");
        RepairDirectoryURL.Add("QuavobexLauncher", CONTENT_SERVER + "Launcher" + (testBuild ? "Test" : "") + "/builds/");
        RepairIndexFileLocation.Add("QuavobexLauncher", DIRECT_S3 + "Launcher" + (testBuild ? "Test" : "") + "/builds/index");

        VersionsFileDownloadURL.Add("LauncherPatcher", DIRECT_S3 + "LauncherPatcher/patches/versions.txt");
        PatchesDirectoryURL.Add("LauncherPatcher", CONTENT_SERVER + "LauncherPatcher/patches/");
        BuildsDirectoryURL.Add("LauncherPatcher", CONTENT_SERVER + "LauncherPatcher/builds/LauncherPatcher.zip");
        RepairDirectoryURL.Add("LauncherPatcher", CONTENT_SERVER + "LauncherPatcher/builds/");
        RepairIndexFileLocation.Add("LauncherPatcher", DIRECT_S3 + "LauncherPatcher/builds/index");

        VersionsFileDownloadURL.Add("MastersToolkit", DIRECT_S3 + "MastersToolkit/patches/versions.txt");
        PatchesDirectoryURL.Add("MastersToolkit", CONTENT_SERVER + "MastersToolkit/patches/");
        BuildsDirectoryURL.Add("MastersToolkit", CONTENT_SERVER + "MastersToolkit/builds/MastersToolkit.zip");
        RepairDirectoryURL.Add("MastersToolkit", CONTENT_SERVER + "MastersToolkit/builds/");
        RepairIndexFileLocation.Add("MastersToolkit", DIRECT_S3 + "MastersToolkit/builds/index");

        VersionsFileDownloadURL.Add("MastersToolkitTest", DIRECT_S3 + "MastersToolkitTest/patches/versions.txt");
        PatchesDirectoryURL.Add("MastersToolkitTest", CONTENT_SERVER + "MastersToolkitTest/patches/");
        BuildsDirectoryURL.Add("MastersToolkitTest", CONTENT_SERVER + "MastersToolkitTest/builds/MastersToolkitTest.zip");
        RepairDirectoryURL.Add("MastersToolkitTest", CONTENT_SERVER + "MastersToolkitTest/builds/");
        RepairIndexFileLocation.Add("MastersToolkitTest", DIRECT_S3 + "MastersToolkitTest/builds/index");

        VersionsFileDownloadURL.Add("Belveto", DIRECT_S3 + "Belveto/patches/versions.txt");
        PatchesDirectoryURL.Add("Belveto", CONTENT_SERVER + "Belveto/patches/");
        BuildsDirectoryURL.Add("Belveto", CONTENT_SERVER + "Belveto/builds/Belveto.zip");
        RepairDirectoryURL.Add("Belveto", CONTENT_SERVER + "Belveto/builds/");
        RepairIndexFileLocation.Add("Belveto", DIRECT_S3 + "Belveto/builds/index");
    }

    /// <summary>
    /// Adds URL entries for each product PackAuthManager allows, skipping one hard-coded key and
    /// any key already present. Because url equals product, the two ContainsKey calls test the same
    /// key. Only VersionsFileDownloadURL is checked before five Add calls, so the five tables must
    /// always hold the same keys or Add throws a duplicate-key exception.
    /// </summary>
    void SetProductPatchLocations()
    {
        foreach (string product in PackAuthManager.GetAllowedProducts())
        {
            string url = product;

            //Essentials Pack is disabled
            if (url == "EssentialsPack" || (VersionsFileDownloadURL.ContainsKey(url) || VersionsFileDownloadURL.ContainsKey(product)))
            {
                continue;
            }

            VersionsFileDownloadURL.Add(product, DIRECT_S3 + url + "/patches/versions.txt");
            PatchesDirectoryURL.Add(product, CONTENT_SERVER + url + "/patches/");
            BuildsDirectoryURL.Add(product, CONTENT_SERVER + url + "/builds/" + product + ".zip");
            RepairDirectoryURL.Add(product, CONTENT_SERVER + url + "/builds/");
            RepairIndexFileLocation.Add(product, DIRECT_S3 + url + "/builds/index");
        }

        if (OnProductLocationsSet != null)
        {
            OnProductLocationsSet();
        }
    }

    /// <summary>
    /// Uses indexer assignment, so each entry is added or overwritten and repeated calls never hit
    /// a duplicate-key exception. The first two keys get the same values SetLauncherPatchLocations
    /// gave them, and the third key is created here.
    /// </summary>
    public void SetToolkitPatchLocations()
    {
        //Toolkit
        string key = "MastersToolkit";
        string url = "MastersToolkit";

        VersionsFileDownloadURL[key] = DIRECT_S3 + url + "/patches/versions.txt";
        PatchesDirectoryURL[key] = CONTENT_SERVER + url + "/patches/";
        BuildsDirectoryURL[key] = CONTENT_SERVER + url + "/builds/" + key + ".zip";
        RepairDirectoryURL[key] = CONTENT_SERVER + url + "/builds/";
        RepairIndexFileLocation[key] = DIRECT_S3 + url + "/builds/index";

        //Toolkit Test
        key = "MastersToolkitTest";
        url = "MastersToolkitTest";

        VersionsFileDownloadURL[key] = DIRECT_S3 + url + "/patches/versions.txt";
        PatchesDirectoryURL[key] = CONTENT_SERVER + url + "/patches/";
        BuildsDirectoryURL[key] = CONTENT_SERVER + url + "/builds/" + key + ".zip";
        RepairDirectoryURL[key] = CONTENT_SERVER + url + "/builds/";
        RepairIndexFileLocation[key] = DIRECT_S3 + url + "/builds/index";

        //Touchclient
        key = "MTTouchClient";
        url = "MTTouchClient";

        VersionsFileDownloadURL[key] = DIRECT_S3 + url + "/patches/versions.txt";
        PatchesDirectoryURL[key] = CONTENT_SERVER + url + "/patches/";
        BuildsDirectoryURL[key] = CONTENT_SERVER + url + "/builds/" + key + ".zip";
        RepairDirectoryURL[key] = CONTENT_SERVER + url + "/builds/";
        RepairIndexFileLocation[key] = DIRECT_S3 + url + "/builds/index";
    }

    /// <summary>
    /// Both managers report to the same progress, log, error, task and download callbacks. Only the
    /// launcher manager reports patch checks and failed patches, and only the installer reports
    /// installs and repairs.
    /// </summary>
    private void SetManagers()
	{
		m_launcher = new LauncherManager();
        m_launcher.SetOnSetMainProgressBarAction(OnSetMainProgressBar);
        m_launcher.SetOnSetDetailProgressBarAction(OnSetDetailProgressBar);
        m_launcher.SetOnIncreaseMainProgressBarAction(OnIncreaseMainProgressBar);
        m_launcher.SetOnIncreaseDetailProgressBarAction(OnIncreaseDetailProgressBar);
        m_launcher.SetOnLogAction(OnLog);
        m_launcher.SetOnErrorAction(OnError);
        m_launcher.SetOnFatalErrorAction(OnFatalError);
        m_launcher.SetOnTaskStartedAction(OnTaskStarted);
        m_launcher.SetOnTaskCompletedAction(OnTaskCompleted);
        m_launcher.SetOnDownloadProgressAction(OnDownloadProgress);
        m_launcher.SetOnDownloadCompletedAction(OnDownloadCompleted);
        m_launcher.SetOnPatchCheckCompleteAction(OnPatchCheckComplete);
        // A failed patch is followed by a full repair through the installer; see OnFailedPatch.
        m_launcher.SetOnPatchFailed(OnFailedPatch);

        m_installer = new InstallManager();
        m_installer.SetOnSetMainProgressBarAction(OnSetMainProgressBar);
        m_installer.SetOnSetDetailProgressBarAction(OnSetDetailProgressBar);
        m_installer.SetOnIncreaseMainProgressBarAction(OnIncreaseMainProgressBar);
        m_installer.SetOnIncreaseDetailProgressBarAction(OnIncreaseDetailProgressBar);
        m_installer.SetOnLogAction(OnLog);
        m_installer.SetOnErrorAction(OnError);
        m_installer.SetOnFatalErrorAction(OnFatalError);
        m_installer.SetOnTaskStartedAction(OnTaskStarted);
        m_installer.SetOnTaskCompletedAction(OnTaskCompleted);
        m_installer.SetOnDownloadProgressAction(OnDownloadProgress);
        m_installer.SetOnDownloadCompletedAction(OnDownloadCompleted);
        m_installer.SetOnInstallCompleteAction(OnInstallComplete);
        m_installer.SetOnRepairCompleteAction(OnRepairComplete);
    }

    /// <summary>
    /// Runs as a coroutine so the busy visuals are switched on and given a 0.1 second wait before
    /// the install starts.
    /// </summary>
    public void InstallSoftware(string software)
    {
        StartCoroutine(StartSoftwareInstall(software));
    }

    IEnumerator StartSoftwareInstall(string software)
    {
        SettingsManager.SELECTED_SOFTWARE = software;
        SettingsManager.DIRECTORY_TO_INSTALL = InstallLocationManager.GetPath(software);

        OverrideSettings();

        m_launcherStatus = LauncherStatus.IS_BUSY;
        Debug.Log("Installing " + software + " to " + SettingsManager.DIRECTORY_TO_INSTALL);
        anvilAnim.SetActive(true);
        updateQueue.SetActive(true);
        yield return new WaitForSeconds(.1f);
        // The install goes through the InstallerNew singleton with the resolved folder, not
        // through m_installer.
        InstallerNew.instance.InstallLatestBuild(SettingsManager.DIRECTORY_TO_INSTALL);
    }

    /// <summary>
    /// Resolves the product's install folder and asks the launcher manager for the version found
    /// there; it needs SetManagers to have run.
    /// </summary>
    public string GetCurrentVersion(string software)
    {
        return m_launcher.GetCurrentVersion(InstallLocationManager.GetPath(software), software);
    }

    /// <summary>
    /// Maps true to IS_BUSY and false to IDLE, so outside code can clear a busy state that no
    /// callback has cleared.
    /// </summary>
    public bool LauncherBusy
    {
        get { return m_launcherStatus == LauncherStatus.IS_BUSY; }
        set
        {
            if (value)
            {
                m_launcherStatus = LauncherStatus.IS_BUSY;
            }
            else
            {
                m_launcherStatus = LauncherStatus.IDLE;
            }
        }
    }

    /// <summary>
    /// Returns the shared selected product, which becomes "" after a repair completes or a launch
    /// succeeds.
    /// </summary>
    public string CurrentSoftwareThread
    {
        get { return SettingsManager.SELECTED_SOFTWARE; }
    }

    public void SetAnvilAnimation(bool val)
    {
        anvilAnim.SetActive(val);
        updateQueue.SetActive(val);
    }

    private void OnSetMainProgressBar(int min, int max)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
    }

    private void OnSetDetailProgressBar(int min, int max)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
    }

    private void OnIncreaseMainProgressBar()
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
    }

    private void OnIncreaseDetailProgressBar()
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
    }

    /// <summary>
    /// Safe to call from worker threads because the work is dispatched to the main thread; count is
    /// the amount added to the bar, with 0 used for status-only updates. loadBar is read when the
    /// dispatched action runs, not when it is queued.
    /// </summary>
    public void OnLoadbarUpdate(int count, string detailText)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            loadBar.AddCurrentValue(count);
            loadBar.SetStatusText(detailText);
        });
	}

    /// <summary>
    /// The Unity console line is written on the main thread, while Debugger.Log runs directly on
    /// the calling thread.
    /// </summary>
    public void OnLog(string main, string detail)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Debug.Log(main + " , " + detail);
        });
        Debugger.Log(main + " - " + detail);
    }

    /// <summary>
    /// Any manager error is reported as "no patch" for the current PATCH_SOFTWARE, and then the
    /// checking worker is aborted if one exists. Unlike OnFatalError, it leaves m_launcherStatus
    /// unchanged.
    /// </summary>
    private void OnError(string main, string detail, Exception e)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
        Debugger.Log(e.Message);
        OnPatchCheckComplete(SettingsManager.PATCH_SOFTWARE, false, "");
        m_launcherCheckingThread?.Abort();
    }

    /// <summary>
    /// Clears the update queue on the main thread, returns the status to IDLE and aborts the
    /// current checking worker.
    /// </summary>
    private void OnFatalError(string main, string detail, Exception e)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            UpdateManager.ClearUpdateQueue();
        });
        Debugger.Log(e.Message);

        m_launcherStatus = LauncherStatus.IDLE;
        m_launcherCheckingThread.Abort();
    }

    private void OnTaskStarted(string message)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
        Debugger.Log(message);
    }

    private void OnTaskCompleted(string message)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
        Debugger.Log(message);
    }

    /// <summary>
    /// Byte count at the start of the current sampling window.
    /// </summary>
    private long _lastSize;
    /// <summary>
    /// Bytes per second from the last completed sample.
    /// </summary>
    private int _downloadSpeed;

    /// <summary>
    /// Samples the speed at most once per second, as the bytes gained since the last sample divided
    /// by the elapsed seconds. For example, 1,000,000 bytes at the last sample and 3,500,000 now,
    /// 1.25 s later, gives 2,000,000. If a new file starts and currentFileSize falls below
    /// _lastSize, that sample comes out negative.
    /// </summary>
    public void OnDownloadProgress(long currentFileSize, long totalFileSize, int percentageCompleted)
    {
        if (_lastTime.AddSeconds(1) <= DateTime.UtcNow)
        {
            _downloadSpeed = (int)((currentFileSize - _lastSize) / (DateTime.UtcNow - _lastTime).TotalSeconds);
            _lastSize = currentFileSize;
            _lastTime = DateTime.UtcNow;
        }
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
        });
    }

    public void OnDownloadCompleted()
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Debug.Log("Download complete called!");
        });
    }

    /// <summary>
    /// Moves the OnSoftwareTestComplete call to the main thread, because the patch check reports
    /// from its worker thread.
    /// </summary>
    private void OnPatchCheckComplete(string product, bool isPatch, string version)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            if (OnSoftwareTestComplete != null)
            {
                OnSoftwareTestComplete(product, isPatch, version);
            }
        });
    }

    /// <summary>
    /// Starts a repair on the thread that reported the failed patch.
    /// </summary>
    private void OnFailedPatch()
    {
        Repair();
    }

    /// <summary>
    /// Ends the update flow. Status and selection are reset on the calling thread right away; the
    /// busy animation is hidden and OnSoftwareComplete is raised on the main thread. updateQueue is
    /// not hidden here.
    /// </summary>
    private void OnRepairComplete(string product)
    {
        Debug.Log("Repair Complete");
        m_launcherStatus = LauncherStatus.IDLE;
        SettingsManager.SELECTED_SOFTWARE = "";

        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            anvilAnim.SetActive(false);

            if (OnSoftwareComplete != null)
            {
                OnSoftwareComplete(product);
            }
        });
    }

    public void OnInstallComplete(string product, int success)
    {
    }

    /// <summary>
    /// On the main thread, closes the load bar and registers the pack with an id made of creator
    /// plus name, with no separator ("abc" and "Maps" give "abcMaps"). It then starts the next
    /// queued path, or clears the thread handle and shows the success prompt when the stack is
    /// empty.
    /// </summary>
    public void OnPackImportComplete(ArkenPackMeta meta)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Debug.Log("Pack import complete: " + meta);
            loadBar.Abort();
            loadBar = null;
            PackInfo newPack = new PackInfo(meta.Name, meta.Creator, meta.Creator + meta.Name, true, meta.Image.GetTexture());
            PackInfoManager.instance.CustomPackAdded(newPack);
            if (packQueue.Count > 0)
            {
                StartImportPackThread();
            }
            else
            {
                m_importPackThread = null;
                PromptManager.AlertPrompt("Packs imported successfully!");
            }
        });
    }

    /// <summary>
    /// Same chaining as OnPackImportComplete, but no PackInfo is registered, because this path has
    /// no pack metadata.
    /// </summary>
    public void OnArkenPackImportComplete(string path)
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            Debug.Log("Pack import complete: " + path);
            loadBar.Abort();
            loadBar = null;
            if (packQueue.Count > 0)
            {
                StartImportPackThread();
            }
            else
            {
                m_importPackThread = null;
                PromptManager.AlertPrompt("Packs imported successfully!");
            }
        });
    }

    private void CheckForUpdates()
    {
        if (OnSoftwareComplete != null)
        {
            OnSoftwareComplete(SettingsManager.SELECTED_SOFTWARE);
        }
    }

    private void CheckForPatch()
    {
        m_launcher.CheckForPatch();
    }

    /// <summary>
    /// Runs the update and then the repair on the same worker thread, in that order; the repair's
    /// completion callback is what ends the flow.
    /// </summary>
    private void ApplyPatch()
    {
        m_launcher.CheckForUpdates();
        Repair();
    }

    private void Repair()
    {
        m_installer.Repair();
    }

    private void InstallSoftware()
    {
        m_installer.Install();
    }

	/// <summary>
	/// Counts the files in the directory and in all its subdirectories, without counting the
	/// directories themselves. For example, 2 files at the root plus 3 in one subfolder gives 5;
	/// each level logs its own subtotal.
	/// </summary>
	private int GetFileCountRecursive(string directory)
	{
		int totalFiles = 0;

        foreach (var directories in Directory.GetDirectories(directory))
        {
            totalFiles += GetFileCountRecursive(directories);
        }

        var files = Directory.GetFiles(directory);
        totalFiles += files.Length;

        Debug.Log("Calculating file count: " + directory + " --- " + totalFiles);

        return totalFiles;
	}

	/// <summary>
	/// Move datafiles from old folder to new folder path
	/// </summary>
	/// <param name="path"> Starting path </param>
	/// <param name="basePath"> Base path </param>
	/// <param name="subPath"> Subfolder arg </param>
	private void RecursiveMove(string path, string basePath, string subPath)
	{
        // subDirs is the part of path beyond basePath, so the first call maps basePath onto the
        // data path plus subPath. For example, base "D:/Old/" and path "D:/Old/Maps" give "Maps",
        // and the destination becomes the data path + subPath + "Maps/".
        string subDirs = path.Substring(basePath.Length);
        string destination = InstallLocationManager.QuavobexDataPath + subPath + subDirs + "/";

        Debug.Log("Recursive move!\n" + path + "\n" + basePath + "\n" + subPath + "\n" + subDirs + "\n" + destination);

		if (!Directory.Exists(destination))
		{
            Debug.Log("Attempting to create new directory: " + destination);
			Directory.CreateDirectory(destination);
		}
		var files = Directory.GetFiles(path);

		foreach (var file in files)
		{
			var fileName = Path.GetFileName(file);

            // File.Move throws when the target exists, so any file already at the destination is
            // deleted first and the incoming file replaces it.
            if (File.Exists(destination + fileName))
            {
                File.Delete(destination + fileName);
            }

            File.Move(file, destination + fileName);
            // Adds one step to the load bar for each moved file, which matches the file count used
            // to size the bar.
            OnLoadbarUpdate(1, file);
		}

        var directories = Directory.GetDirectories(path);

        foreach (var dir in directories)
		{
			// Children are moved before this folder is deleted, so the folder is empty by the time
			// it is deleted.
			RecursiveMove(dir, basePath, subPath);
		}

        OnLoadbarUpdate(0, "Deleting directory: ");
        // Directory.Delete without the recursive flag throws if anything is left in the folder;
        // the failure only shows on the load bar, and the move goes on.
        try
        {
            Directory.Delete(path);
        }
        catch(Exception e)
        {
            OnLoadbarUpdate(0, "Deleting directory failed!" + e.Message + " - " + e.InnerException);
        }
	}

    /// <summary>
    /// Raised on the main thread once every file has been moved out of the old folder.
    /// </summary>
    public event VoidEvent OnDatapathChanged;
    /// <summary>
    /// Files move from oldPath into whatever InstallLocationManager.QuavobexDataPath holds when the
    /// worker runs. The bar starts at 1 here, and MoveDataPath adds totalFiles - 1, so 40 files
    /// give 1 + 39 = 40, one for each moved file.
    /// </summary>
    public void ChangeDataFolderPath(string oldPath)
    {
        if (loadBar == null)
        {
            GameObject loadBarObj = Instantiate(Resources.Load("Prefabs/UI/LoadbarPrompt"), GameObject.FindGameObjectWithTag("PopupCanvas").transform) as GameObject;
            loadBar = loadBarObj.GetComponent<LoadBarPrompt>();
        }
        loadBar.Initialize(1, LocalisationManager.Translation("Moving content folder"));
        m_moveFilesThread = UnityThreadHelper.CreateThread(() => { MoveDataPath(oldPath); });
    }

    /// <summary>
    /// Runs on the move worker: counts the files, moves them, logs, and hands completion back to
    /// the main thread.
    /// </summary>
    private void MoveDataPath(string oldPath)
    {
        int totalFiles = GetFileCountRecursive(oldPath);
        loadBar.AddToMaxValue(totalFiles - 1);
        RecursiveMove(oldPath, oldPath, "");
        OnLog("", "Moving complete");
        OnDatapathCopyComplete();
    }

    /// <summary>
    /// Raises OnDatapathChanged and then closes and drops the load bar, both on the main thread.
    /// </summary>
    void OnDatapathCopyComplete()
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            if (OnDatapathChanged != null)
            {
                OnDatapathChanged();
            }
            loadBar.Abort();
            loadBar = null;
        });
    }

    public void CloseButton_click()
    {
        Application.Quit();
    }

    /// <summary>
    /// Resolves the product's folder and executable and starts it with the configured argument. The
    /// selection is cleared only when the process starts.
    /// </summary>
    public void LaunchButton_click(string software)
    {
        try
        {
            SettingsManager.SELECTED_SOFTWARE = software;
            SettingsManager.DIRECTORY_TO_INSTALL = InstallLocationManager.GetPath(software);

            OverrideSettings();
            SettingsManager.RegeneratePaths();

            Debug.Log(SettingsManager.LAUNCH_APP);

            // The second call leaves APP_PATH as the first call set it and rewrites the other
            // fields, including the version paths built from APP_PATH.
            OverrideSettings(false);

            EnsureExecutePrivileges();
            Process p = new Process();
            // LAUNCH_APP was built by OverrideSettings as APP_PATH plus the product key plus
            // ".exe".
            p.StartInfo.FileName = SettingsManager.LAUNCH_APP;

            if (SettingsManager.USE_RAW_LAUNCH_ARG)
            {
                p.StartInfo.Arguments = SettingsManager.LAUNCH_ARG;
            }
            else
            {
                p.StartInfo.Arguments = SettingsManager.LAUNCH_COMMAND;
            }

            // With UseShellExecute false, the executable is started directly rather than through
            // the operating-system shell.
            p.StartInfo.UseShellExecute = false;
            p.Start();
            Debug.Log("Process Started: " + p.StartInfo.FileName);
            PromptManager.TempPrompt(LocalisationManager.Translation("Launching..."), 5f);
            SettingsManager.SELECTED_SOFTWARE = "";
        }
        catch (Exception e)
        {
            Debug.Log("Launch failed: " + e.Message + " - " + e.InnerException + "\n" + e.StackTrace);
            // Quits only after a failed launch, and only when CloseLauncherOnStart is set; after a
            // successful launch this application stays open.
            if (CloseLauncherOnStart)
                Application.Quit();
        }
    }

    /// <summary>
    /// Starts whatever LAUNCH_APP currently holds, using the same argument choice as a normal
    /// launch, then quits this application.
    /// </summary>
    public void RestartButton_click()
    {
        Process p = new Process()
        {
            StartInfo = {
              FileName = SettingsManager.LAUNCH_APP,
              Arguments = SettingsManager.USE_RAW_LAUNCH_ARG ? SettingsManager.LAUNCH_ARG : SettingsManager.LAUNCH_COMMAND,
              UseShellExecute = false,
              Verb = "runas"
            }
        };
        p.Start();
        Application.Quit();
    }

    /// <summary>
    /// Copies table and inspector values into SettingsManager. APP_PATH comes from
    /// DIRECTORY_TO_INSTALL when one is set; otherwise it is the parent of Application.dataPath
    /// with a trailing separator, so ".../Launcher_Data" gives ".../" as APP_PATH plus a log under
    /// "logs".
    /// </summary>
    public void OverrideSettings(bool overrideAppPath = true)
	{
        if (overrideAppPath)
        {
            if (!string.IsNullOrEmpty(SettingsManager.DIRECTORY_TO_INSTALL))
            {
                SettingsManager.APP_PATH = SettingsManager.DIRECTORY_TO_INSTALL;
            }
            else
            {
                SettingsManager.APP_PATH = Directory.GetParent(Application.dataPath).FullName + Path.DirectorySeparatorChar;
                SettingsManager.LOGS_ERROR_PATH = Directory.GetParent(Application.dataPath).FullName + Path.DirectorySeparatorChar + "logs" + Path.DirectorySeparatorChar + "logging.log";
                SettingsManager.RegeneratePaths();
            }
        }

        // This lookup runs outside the try block, so a non-empty PATCH_SOFTWARE without a table
        // entry throws out of OverrideSettings.
        SettingsManager.PATCHES_VERSIONS_FILE_DOWNLOAD_URL = string.IsNullOrEmpty(SettingsManager.PATCH_SOFTWARE) ? "" : VersionsFileDownloadURL[SettingsManager.PATCH_SOFTWARE];

        string launcher = SettingsManager.SELECTED_SOFTWARE;

        // A missing key is caught and logged table by table. Fields assigned before the failing
        // lookup keep their new values, and the rest keep whatever they held before.
        if (!string.IsNullOrEmpty(SettingsManager.SELECTED_SOFTWARE))
        {
            try
            {
                SettingsManager.VERSIONS_FILE_DOWNLOAD_URL = VersionsFileDownloadURL[SettingsManager.SELECTED_SOFTWARE];
                SettingsManager.PATCHES_DOWNLOAD_URL = PatchesDirectoryURL[SettingsManager.SELECTED_SOFTWARE];
                SettingsManager.BUILDS_DOWNLOAD_URL = BuildsDirectoryURL[SettingsManager.SELECTED_SOFTWARE];
                SettingsManager.REPAIR_DOWNLOAD_URL = RepairDirectoryURL[SettingsManager.SELECTED_SOFTWARE];
                SettingsManager.REPAIR__INDEX_DOWNLOAD_URL = RepairIndexFileLocation[SettingsManager.SELECTED_SOFTWARE];

                // The one test key is mapped to its non-test name, so the test build launches an
                // executable with the non-test name.
                if (launcher == "MastersToolkitTest")
                {
                    launcher = "MastersToolkit";
                }

                // For example, APP_PATH "D:/Apps/Foo/" and key "Foo" give "D:/Apps/Foo/Foo.exe".
                SettingsManager.LAUNCH_APP = SettingsManager.APP_PATH + launcher + ".exe";
            }
            catch (Exception e)
            {
                Debug.Log("Error attempting to load key!");
                Debug.Log("Software: " + SettingsManager.SELECTED_SOFTWARE);
                Debug.Log("Patch URL: " + VersionsFileDownloadURL.ContainsKey(SettingsManager.SELECTED_SOFTWARE));
                Debug.Log("Builds URL: " + BuildsDirectoryURL.ContainsKey(SettingsManager.SELECTED_SOFTWARE));
                Debug.Log("Repair URL: " + RepairDirectoryURL.ContainsKey(SettingsManager.SELECTED_SOFTWARE));
                Debug.Log("Repair Index Download URL: " + RepairIndexFileLocation.ContainsKey(SettingsManager.SELECTED_SOFTWARE));
            }
        }

        SettingsManager.PATCH_DOWNLOAD_RETRY_ATTEMPTS = DownloadRetryAttempts;
		SettingsManager.LAUNCHER_NAME = LauncherName;
		SettingsManager.LAUNCH_ARG = Argument;
        SettingsManager.USE_RAW_LAUNCH_ARG = UseRawArgument;

        SettingsManager.ENABLE_FTP = EnableCredentials;
		SettingsManager.FTP_USERNAME = Username;
		SettingsManager.FTP_PASSWORD = Password;

		// Both the patch version path and the local version file point at a file named "version"
		// under APP_PATH.
		SettingsManager.PATCH_VERSION_PATH = SettingsManager.APP_PATH + Path.DirectorySeparatorChar + "version";
		SettingsManager.VERSION_FILE_LOCAL_PATH = SettingsManager.PATCH_VERSION_PATH;
    }

    protected void EnsureExecutePrivileges()
    {
    }

    protected void EnsureLauncherExecutePrivileges()
    {
    }

    /// <summary>
    /// Paths go onto a LIFO stack, so the most recently queued path is imported next. A
    /// non-official import starts only when no worker exists and this is the only entry. An
    /// official import first asks on the main thread for name, creator and official status, and the
    /// answers then drive the import.
    /// </summary>
    public void ImportPack(string path, bool isOfficial = false)
    {
        Debug.Log("OFFICIAL? " + isOfficial);
        if (packQueue == null)
        {
            packQueue = new Stack<string>();
        }
        // Stores the requested flag; in the prompt chain, OfficialPackAnswer later overwrites it
        // with the user's answer.
        official = isOfficial;
        packQueue.Push(path);
        if (!isOfficial)
        {
            if (m_importPackThread == null && packQueue.Count == 1)
            {
                StartImportPackThread();
            }
        }
        else
        {
            ThreadDispatcher.AddTask(() => { PromptManager.InputPrompt("Pack name: ", OfficialPackName); });
        }
    }

    /// <summary>
    /// First prompt in the official chain; the name is kept and the creator prompt comes next.
    /// </summary>
    private void OfficialPackName(string name)
    {
        packName = name;
        PromptManager.InputPrompt("Pack creator:", OfficialPackCreator);
    }

    /// <summary>
    /// Second prompt; the yes/no answer that follows decides the final official flag.
    /// </summary>
    private void OfficialPackCreator(string creator)
    {
        packCreator = creator;
        official = true;
        PromptManager.YesNoPrompt("Is this an official pack?", OfficialPackAnswer);
    }

    private void OfficialPackAnswer(bool answer)
    {
        official = answer;
        // When both answers are empty, a backup name is asked for; it then becomes the destination
        // folder name in ImportPackThread.
        if (string.IsNullOrEmpty(packName) && string.IsNullOrEmpty(packCreator))
        {
            PromptManager.InputPrompt("Enter a backup name for this empty content", BackupNameForEmptyPackData, "Pack name", TMP_InputField.ContentType.Standard);
        }
        else
        {
            if (m_importPackThread == null)
            {
                StartImportPackThread();
            }
        }
    }

    /// <summary>
    /// Stores the backup folder name and starts the import if no worker is running.
    /// </summary>
    private void BackupNameForEmptyPackData(string answer)
    {
        backupName = answer;
        if (m_importPackThread == null)
        {
            StartImportPackThread();
        }
    }

    /// <summary>
    /// Queued on the main thread so the load bar can be created and labelled with the top path. The
    /// worker pops that path when it starts.
    /// </summary>
    void StartImportPackThread()
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (loadBar == null)
            {
                GameObject loadBarObj = Instantiate(Resources.Load("Prefabs/UI/LoadbarPrompt"), GameObject.FindGameObjectWithTag("PopupCanvas").transform) as GameObject;
                loadBar = loadBarObj.GetComponent<LoadBarPrompt>();
            }
            loadBar.Initialize(1, LocalisationManager.Translation("Importing pack") + "\n" + packQueue.Peek());
            m_importPackThread = UnityThreadHelper.CreateThread(() => { ImportPackThread(packQueue.Pop()); });
        });
    }

    /// <summary>
    /// LIFO queue of pack files waiting to be imported; created on the first ImportPack call.
    /// </summary>
    Stack<string> packQueue;
    /// <summary>
    /// Null means the name and creator are taken from the pack's own metadata; otherwise the
    /// prompted values are written into every content file.
    /// </summary>
    string packName;
    string packCreator;
    /// <summary>
    /// When set, replaces creator plus name as the destination folder name; cleared after each
    /// pack.
    /// </summary>
    string backupName;
    bool official;
    /// <summary>
    /// Last file path that RecursiveSetNewPackProperties looked at; it is reset to null at the
    /// start of a zip import.
    /// </summary>
    string lastFile;

    /// <summary>
    /// Picks the import path from the file ending. "rwpackold" goes to ArkenLibrary, "arkenpack" is
    /// extracted straight into the asset folder, and anything else is treated as a zip whose
    /// top-level .rwmeta file describes the pack.
    /// </summary>
    void ImportPackThread(string path)
    {
        if (path.EndsWith("rwpackold"))
        {
            ArkenLibrary.UnpackPack(path);
        }
        else if (path.EndsWith("arkenpack"))
        {
            ImportArkenPackThread(path);
        }
        else
        {
            lastFile = null;
            OnLoadbarUpdate(0, "Creating temp directory");
            string temporaryDir = InstallLocationManager.QuavobexDataPath + "/Temp/";
            if (!Directory.Exists(temporaryDir))
            {
                Directory.CreateDirectory(temporaryDir);
            }

            OnLoadbarUpdate(0, "Unzipping pack");
            Debug.Log("Starting unzip");

            ZIPCompressor.ExtractZipFile(path, "", temporaryDir + Path.GetFileNameWithoutExtension(path) + "/");
            Debug.Log("Unzip complete");
            OnLoadbarUpdate(0, "Pack unzipped");
            // The count covers the whole Temp folder, including leftovers from earlier imports,
            // and is doubled before temporaryDir is narrowed to this pack's subfolder.
            loadBar.AddToMaxValue(GetFileCountRecursive(temporaryDir) * 2);
            temporaryDir = temporaryDir + Path.GetFileNameWithoutExtension(path) + "/";
            Debug.Log("Loadbar value set");
            Debug.Log("Getting files from directory: " + temporaryDir);
            // A pack with no files at its top level is rejected; the next queued path starts, or
            // the worker handle is cleared.
            if (Directory.GetFiles(temporaryDir).Length == 0)
            {
                OnLoadbarUpdate(0, "Pack was not packaged correctly!");
                UnityThreadHelper.Dispatcher.Dispatch(() => { if (packQueue.Count > 0) StartImportPackThread(); else m_importPackThread = null; });
                return;
            }
            // Each top-level .rwmeta file is read with the content binder. A read failure is only
            // logged, leaving metaData null, so that file is skipped.
            foreach (string file in Directory.GetFiles(temporaryDir, "*.rwmeta"))
            {
                Debug.Log("Processing file: " + file);
                BinaryFormatter bfr = new BinaryFormatter();
                bfr.Binder = new ContentFileBinder();
                FileStream sr = new FileStream(file, FileMode.Open);
                object metaData = null;
                try
                {
                    metaData = bfr.Deserialize(sr);
                }
                catch (Exception e)
                {
                    Debug.Log("Error with file: " + file + " -- " + e.Message);
                }
                sr.Close();

                if (metaData is ArkenPackMeta)
                {
                    ArkenPackMeta meta = metaData as ArkenPackMeta;
                    // A null packName means no prompt ran, so the pack's own name and creator are
                    // used and it is marked not official; otherwise the prompted values are
                    // written into the metadata.
                    if (packName == null)
                    {
                        packName = meta.Name;
                        packCreator = meta.Creator;
                        meta.SetOfficial(false);
                    }
                    else
                    {
                        meta.SetName(packName);
                        meta.SetCreator(packCreator);
                        meta.SetOfficial(official);
                    }

                    // The metadata file is deleted and written again with the updated object.
                    File.Delete(file);

                    sr = new FileStream(file, FileMode.Create);
                    BinaryFormatter bfw = new BinaryFormatter();
                    bfw.Serialize(sr, meta);
                    sr.Close();

                    string destDir;
                    // The folder is the backup name, or creator plus name, with the creator
                    // dropped when it equals the one hard-coded creator name. For example, "abc"
                    // and "Maps" give PackPath("abcMaps").
                    if (!string.IsNullOrEmpty(backupName))
                    {
                        destDir = InstallLocationManager.PackPath(backupName);
                    }
                    else
                    {
                        destDir = InstallLocationManager.PackPath((meta.Creator == "Quavobex" ? "" : meta.Creator) + meta.Name);
                    }
                    Debug.Log("New directory: " + destDir);
                    // Directory.Move fails when the target exists, so an earlier copy of the pack
                    // folder is removed and the import replaces it.
                    if (Directory.Exists(destDir))
                    {
                        FileManager.DeleteDirectory(destDir);
                    }
                    Debug.Log("Moving: " + temporaryDir + " --- TO: " + destDir);
                    Directory.Move(temporaryDir, destDir);
                    // Rewrites the content files under the new folder; it reads packName and
                    // packCreator, which is why those fields are cleared only after this call.
                    RecursiveSetNewPackProperties(destDir);

                    packName = null;
                    packCreator = null;
                    backupName = null;

                    // Hands off to the main thread, which registers the pack and chains the next
                    // queued import.
                    OnPackImportComplete(meta);
                }
            }
            // If the temp folder is still there, no pack metadata was found and moved, so the pack
            // is reported as badly packaged and the queue moves on.
            if (Directory.Exists(temporaryDir))
            {
                OnLoadbarUpdate(0, "Pack was not packaged correctly!");
                UnityThreadHelper.Dispatcher.Dispatch(() => { if (packQueue.Count > 0) StartImportPackThread(); else m_importPackThread = null; });
            }
        }
    }

    /// <summary>
    /// Extracts the pack to the temp folder and moves its contents, with their folder layout, into
    /// the data path's "MyAssets/" folder. No metadata is rewritten and no PackInfo is registered.
    /// </summary>
    void ImportArkenPackThread(string path)
    {
        string temporaryDir = InstallLocationManager.QuavobexDataPath + "/Temp/";
        if (!Directory.Exists(temporaryDir))
        {
            Directory.CreateDirectory(temporaryDir);
        }

        OnLoadbarUpdate(0, "Unzipping pack");
        Debug.Log("Starting unzip");

        ZIPCompressor.ExtractZipFile(path, "", temporaryDir + Path.GetFileNameWithoutExtension(path) + "/");
        Debug.Log("Unzip complete");
        OnLoadbarUpdate(0, "Pack unzipped");
        // Passing the same folder as path and basePath makes the top-level contents land directly
        // in "MyAssets/".
        RecursiveMove(temporaryDir + Path.GetFileNameWithoutExtension(path) + "/", temporaryDir + Path.GetFileNameWithoutExtension(path) + "/", "MyAssets/");

        OnLoadbarUpdate(0, "Content imported!");
        OnArkenPackImportComplete(path);
    }

    /// <summary>
    /// Walks the tree depth-first: the files of a folder, then each subfolder. Files without an
    /// extension are skipped. Each other file is deserialized with the content binder and passed to
    /// SetNewProperties, which rewrites it.
    /// </summary>
    void RecursiveSetNewPackProperties(string folder)
    {
        foreach (string file in Directory.GetFiles(folder))
        {
            lastFile = file;
            if (!string.IsNullOrEmpty(Path.GetExtension(file)))
            {
                object metaData = null;
                FileStream fs = null;

                try
                {
                    Debug.Log("Attempting to open file: " + file);
                    fs = new FileStream(file, FileMode.Open);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new ContentFileBinder();
                    fs.Position = 0;
                    metaData = bf.Deserialize(fs);
                    fs.Close();
                }
                catch (Exception e)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    Debug.Log("Error with file: " + file);
                    Debug.Log("Error: " + e.Message + " -- " + e.GetType());
                    Debug.Log("Stack trace: " + e.StackTrace);
                    // A file whose error message contains that text is deleted; any other file
                    // that fails to read is left as it was and skipped.
                    if (e.Message.Contains("End of stream"))
                    {
                        File.Delete(file);
                    }

                    continue;
                }
                SetNewProperties(metaData, file);
            }
        }
        foreach (string dir in Directory.GetDirectories(folder))
        {
            RecursiveSetNewPackProperties(dir);
        }
    }

    /// <summary>
    /// Updates one deserialized content object for the importing pack and writes it back to path.
    /// Pack metadata is returned untouched. In the type chain the first match wins, so subclasses
    /// have to be tested before their bases, with ArkenBaseMeta last. Most branches skip objects
    /// whose Pack is the one hard-coded pack name, unless that same pack is being imported, so
    /// those objects keep their references to it.
    /// </summary>
    void SetNewProperties(object file, string path)
    {
        if (file is ArkenPackMeta)
        {
            return;
        }

        Debug.Log("Attempting to set properties: " + path + " -- " + file.GetType());

        if (file is ArkenTileMeta)
        {
            ArkenTileMeta tileMeta = file as ArkenTileMeta;
            // Tile metadata that belongs to the hard-coded pack returns early, so that file is
            // neither rewritten nor counted on the load bar.
            if (tileMeta.Pack == "Belveto" && packName != "Belveto")
            {
                return;
            }
            Debug.Log("Setting tile meta properties: " + ((file as ArkenTileMeta).Name + " -- " + (file as ArkenTileMeta).TileCategory));
            tileMeta.SetCreator(packCreator);
            tileMeta.SetPack(packName);
            tileMeta.SetOfficial(official);

            // Tile metadata with no variations gets one base preset built from itself, so the
            // preset loop always has at least one entry to update.
            if (tileMeta.Variations.Count == 0)
            {
                tileMeta.Variations.Add(new ArkenTilePresetBase(tileMeta));
            }

            foreach (ArkenTilePresetBase tileVar in tileMeta.Variations)
            {
                SetTilePresetValues(tileVar);
            }

            // A missing thumbnail is copied from the sibling .rwfile when that file holds a tile
            // or a tile upgrade.
            if (tileMeta.Thumbnail == null && File.Exists(Path.ChangeExtension(path, ".rwfile")))
            {
                FileStream fs = new FileStream(Path.ChangeExtension(path, ".rwfile"), FileMode.Open);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new ContentFileBinder();
                fs.Position = 0;
                object testObj = bf.Deserialize(fs);
                fs.Close();
                if (testObj is ArkenTile)
                {
                    tileMeta.SetThumbnail(((ArkenTile)testObj).Thumbnail, ((ArkenTile)testObj).ThumbnailScale);
                }
                else if (testObj is ArkenTileUpgrade)
                {
                    tileMeta.SetThumbnail(((ArkenTileUpgrade)testObj).Thumbnail, ((ArkenTileUpgrade)testObj).ThumbnailScale);
                }
            }

            if (tileMeta.HideFromView)
            {
                Debug.Log("Content hidden: " + path);
            }
        }
        else if (file is ArkenTile)
        {
            (file as ArkenTile).SetCreator(packCreator);
            (file as ArkenTile).SetPack(packName);
        }
        else if (file is ArkenTileUpgrade)
        {
            ArkenTileUpgrade tileUp = file as ArkenTileUpgrade;
            if (tileUp.Pack != "Belveto" || packName == "Belveto")
            {
                tileUp.SetCreator(packCreator);
                tileUp.SetPack(packName);
            }
        }
        else if (file is CartographerPresetGroup)
        {
            (file as CartographerPresetGroup).SetOfficial(official);
            (file as CartographerPresetGroup).SetPackDetails(packName, packCreator);
        }
        else if (file is ArkenTilePresetBase || file.GetType().IsSubclassOf(typeof(ArkenTilePresetBase)))
        {
            // Multi-level presets open their sibling .rwfile before the preset values are set.
            if ((file as ArkenTilePresetBase).TileType == ArkenTile.TileType.MultiLevel)
            {
                MultiLevelContentCheck(file, path);
            }
            SetTilePresetValues(file);
        }
        else if (file is Song)
        {
            Song song = file as Song;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenSongMeta)
        {
            ArkenSongMeta song = file as ArkenSongMeta;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
            song.SetOfficial(official);
        }
        else if (file is AmbientEffect)
        {
            AmbientEffect song = file as AmbientEffect;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenAmbientMeta)
        {
            ArkenAmbientMeta song = file as ArkenAmbientMeta;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
            song.SetOfficial(official);
        }
        else if (file is SoundEffect)
        {
            SoundEffect song = file as SoundEffect;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenSFXMeta)
        {
            ArkenSFXMeta song = file as ArkenSFXMeta;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
            song.SetOfficial(official);
        }
        else if (file is SoundscapePreset)
        {
            SoundscapePreset song = file as SoundscapePreset;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenPlaylist)
        {
            ArkenPlaylist song = file as ArkenPlaylist;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
            song.UpdatePaths();
        }
        else if (file is AmbiencePreset)
        {
            AmbiencePreset song = file as AmbiencePreset;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
                song.UpdatePaths();
            }
        }
        else if (file is SFXPalette)
        {
            SFXPalette song = file as SFXPalette;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
                song.UpdateAmbiencePaths();
            }
        }
        else if (file is ArkenAudioMeta)
        {
            ArkenAudioMeta song = file as ArkenAudioMeta;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenAudio)
        {
            ArkenAudio song = file as ArkenAudio;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenNoteUpgradeMeta)
        {
            ArkenNoteUpgradeMeta note = file as ArkenNoteUpgradeMeta;
            if (note.Pack != "Belveto" || packName == "Belveto")
            {
                note.SetCreator(packCreator);
                note.SetPack(packName);
                // The relative path root is creator plus name, with the one hard-coded creator
                // left out; "abc" and "Maps" give "abcMaps".
                note.UpdateRelativePaths((packCreator == "Quavobex" ? "" : packCreator) + packName);
            }

            Debug.Log("Note Meta updated: " + (file as ArkenNoteUpgradeMeta).Name + " -- " + (file as ArkenNoteUpgradeMeta).Pack + " -- " + (file as ArkenNoteUpgradeMeta).Creator);
        }
        else if (file is ArkenMapMeta)
        {
            ArkenMapMeta song = file as ArkenMapMeta;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
            }
        }
        else if (file is ArkenMapUpgrade)
        {
            ArkenMapUpgrade song = file as ArkenMapUpgrade;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                Debug.Log("Setting map creator: " + packCreator);
                song.SetPackCreator(packCreator);
                song.SetPack(packName);
                song.UpdateRelativePaths((packCreator == "Quavobex" ? "" : packCreator) + packName);
            }
        }
        else if (file is ArkenNoteUpgrade)
        {
            ArkenNoteUpgrade song = file as ArkenNoteUpgrade;
            if (song.Pack != "Belveto" || packName == "Belveto")
            {
                song.SetCreator(packCreator);
                song.SetPack(packName);
                song.UpdateRelativePaths((packCreator == "Quavobex" ? "" : packCreator) + packName);
            }
            Debug.Log("Note updated: " + song.Name + " -- " + song.Pack + " -- " + song.Creator);
        }
        else if (file is ArkenBaseMeta)
        {
            ArkenBaseMeta right = file as ArkenBaseMeta;
            if (right.Pack != "Belveto" || packName == "Belveto")
            {
                right.SetCreator(packCreator);
                right.SetPack(packName);
            }
        }

        // Linkable content gets "Packs/" plus the same root, for example "Packs/abcMaps", whatever
        // branch it took above.
        if (file is LinkableContent)
        {
            (file as LinkableContent).UpdateRelativeLinkPath("Packs/" + (packCreator == "Quavobex" ? "" : packCreator) + packName);
        }

        // The file is deleted and written again; this serializer has no binder set.
        File.Delete(path);

        BinaryFormatter bfw = new BinaryFormatter();
        FileStream fsw = new FileStream(path, FileMode.Create);
        fsw.Position = 0;
        bfw.Serialize(fsw, file);
        fsw.Close();

        if (file is ArkenTileMeta && (file as ArkenTileMeta).TileCategory == ArkenTileUpgrade.TileCategory.Group)
        {
            Debug.Log("Group preset data set: " + (file as ArkenTileMeta));
            Debug.Log("Group preset filepath: " + path);
        }

        // One load bar step for each rewritten content file.
        OnLoadbarUpdate(1, "Finished importing: " + path);
    }

    //ArkenTilePresetRepeatable, Tileable, Video, Group, Ambience, ContentLink, Base
    private void SetTilePresetValues(object file)
    {
        if (file is ArkenTilePresetRepeatable)
        {
            ArkenTilePresetRepeatable tileRep = file as ArkenTilePresetRepeatable;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }
        else if (file is ArkenTilePresetTileable)
        {
            ArkenTilePresetTileable tileRep = file as ArkenTilePresetTileable;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }
        else if (file is ArkenTilePresetVideo)
        {
            ArkenTilePresetVideo tileRep = file as ArkenTilePresetVideo;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }
        else if (file is ArkenTilePresetGroup)
        {
            ArkenTilePresetGroup tileRep = file as ArkenTilePresetGroup;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
            Debug.Log("Arkentilepresetgroup data set: " + ((ArkenTilePresetGroup)tileRep).PresetName + " -- "
                + ((ArkenTilePresetGroup)tileRep).TileCreator + " -- " + ((ArkenTilePresetGroup)tileRep).TilePack + " -- "
                + ((ArkenTilePresetGroup)tileRep).TilePath);
            // Grouped content always gets the pack details, even when the skip rule above left the
            // group's own creator and pack unchanged.
            tileRep.SetGroupedContentPack(packName, packCreator);
        }
        else if (file is ArkenTilePresetAmbiencePreset)
        {
            ArkenTilePresetAmbiencePreset tileRep = file as ArkenTilePresetAmbiencePreset;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }
        else if (file is ArkenTilePresetContentLink)
        {
            ArkenTilePresetContentLink tileRep = file as ArkenTilePresetContentLink;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }
        else if (file is ArkenTilePresetBase)
        {
            ArkenTilePresetBase tileRep = file as ArkenTilePresetBase;
            if (tileRep.TilePack != "Belveto" || packName == "Belveto")
            {
                tileRep.SetCreator(packCreator);
                tileRep.SetPack(packName);
            }
        }

        ArkenTilePresetBase arkenPresetBase = file as ArkenTilePresetBase;
        if (string.IsNullOrEmpty(arkenPresetBase.TilePath))
        {
            arkenPresetBase.SetTilePath("");
        }
        else
        {
            arkenPresetBase.SetTilePath(arkenPresetBase.TilePath.Replace("MyAssets/", "Packs/" + (packCreator == "Quavobex" ? "" : packCreator) + packName + "/"));
        }
    }

    /// <summary>
    /// Reads the sibling .rwfile with the content binder and takes the length of its image content
    /// list. The sibling file must exist, because opening it with FileMode.Open throws when it is
    /// missing.
    /// </summary>
    private void MultiLevelContentCheck(object file, string path)
    {
        FileStream fs = new FileStream(Path.ChangeExtension(path, ".rwfile"), FileMode.Open);
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new ContentFileBinder();
        fs.Position = 0;
        object testObj = bf.Deserialize(fs);
        fs.Close();
        if (testObj is ArkenTile)
        {
            int count = (((ArkenTile)testObj).Content as List<ArkenImage>).Count;
        }
        else if (testObj is ArkenTileUpgrade)
        {
            int count = (((ArkenTileUpgrade)testObj).Content as List<ArkenImage>).Count;
        }
    }

    /// <summary>
    /// The two states behind LauncherBusy.
    /// </summary>
    private enum LauncherStatus
    {
        IDLE,
        IS_BUSY
    }
}
