/*
 * Gates startup: it shows a loading screen and loads the scene named in Level only once the launch
 * checks pass and two load callbacks have arrived. Awake first reads the config file and sets data
 * paths, then requires a process named QuavobexLauncher to be running and a user to be handed over
 * through a "user" file. Only after that does it start the content library. Any failure sets the
 * static flagBadStart flag and an error string and shows the close button. Event handlers write
 * only to the buffered status and error strings, and Update copies those strings into the UI every
 * frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System;
using System.IO;
using UnityEngine.UI;
using TMPro;

public class LaunchTest : MonoBehaviour
{
    public string Level;
    /// <summary>
    /// Static, so it is shared by all instances and survives scene loads; nothing in this class
    /// sets it back to false.
    /// </summary>
    public static bool flagBadStart = false;
    private string statusTextText;
    private string errorTextText;

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI errorText;
    public GameObject closeButton;
    /// <summary>
    /// Counts calls to LoadLevel; the scene changes only when this count reaches two.
    /// </summary>
    private int loadChecks;


    void Awake()
    {  
        loadChecks = 0;

        // Read config file
        // Before logging in, ensure that the program was launched from the Quavobex Launcher! If not, error.
        ReadConfig();

        // Returning here, before any event is subscribed, means LoadLevel can never run; the error
        // text set by ReadConfig stays on screen.
        if (flagBadStart) {
            Debug.Log("Bad start flagged!");
            return;
        }
        ArkenLibraryUpgrade.OnContentLoadError += AddContentError;
        ArkenLibraryUpgrade.OnContentLoadMessage += SetMessageText;
        // LoadLevel is subscribed to two events, OnAllPacksLoaded here and OnInitializeSuccessful
        // below, and each one adds one load check.
        ArkenLibraryUpgrade.OnAllPacksLoaded += LoadLevel;

        EverythingManager.OnLoadError += AddContentError;
        EverythingManager.OnInitializeSuccessful += LoadLevel;


        bool preventDownloads = false;
        // When no process with that name is running, the error code depends on GetLauncherPath:
        // E01 if it returns an empty string (no lfile, or an empty first line), E02 if it returns
        // anything else.
        if (System.Diagnostics.Process.GetProcessesByName("QuavobexLauncher").Length <= 0 && !preventDownloads) {
            if (GetLauncherPath() == "") {
                UnityEngine.Debug.Log("LFile doesn't exist");
                flagBadStart = true;
                statusTextText = "";
                errorTextText = "This software must be launched from the Quavobex Launcher.\nIf it was launched from the Launcher, please give the following error code to the development team: E01";
                closeButton.SetActive(true);
            }
            else {
                UnityEngine.Debug.Log("LFile does exist");
                flagBadStart = true;
                statusTextText = "";
                errorTextText = "This software must be launched from the Quavobex Launcher.\nIf it was launched from the Launcher, please give the following error code to the development team: E02";
                closeButton.SetActive(true);
            }
        }
        else {
            if (preventDownloads) {
                Debug.Log("Initializing library");
                ArkenLibraryUpgrade.Initialize();
            }
            // Check to see if a user is set - if so, load the correct user
            else if (SetUser()) {
                ArkenLibraryUpgrade.Initialize();
            }
        }
    }
    /// <summary>
    /// Example: OnAllPacksLoaded raises the count to 1 and nothing happens; OnInitializeSuccessful
    /// raises it to 2 and Level loads. A third call would not load the scene again. A flagged bad
    /// start blocks loading at any count.
    /// </summary>
    private void LoadLevel() {
        loadChecks++;
        Debug.Log("Load checks: "+loadChecks+" -- bad start? "+flagBadStart);
        if (flagBadStart) {
            closeButton.SetActive(true);
            return;
        }

        if (loadChecks == 2)
            SceneManager.LoadScene(Level);  // Change to Main Menu
    }

    /// <summary>
    /// The TextMeshPro fields are written only here, so text set by the handlers appears on the
    /// next frame.
    /// </summary>
    void Update() {
        statusText.text = statusTextText;
        errorText.text = errorTextText;
        
        if (flagBadStart) {
            closeButton.SetActive(true);
        }
    }

    public void SetStatusText(string text) {
        statusTextText = text;
    }

    /// <summary>
    /// Once a bad start is flagged, progress messages are dropped so they cannot overwrite the
    /// error being shown.
    /// </summary>
    private void SetMessageText(string message) {
        if (!flagBadStart) {
            errorTextText = message;
        }
    }

    /// <summary>
    /// The latest error replaces any earlier one; the close button appears on the next Update.
    /// </summary>
    private void AddContentError(string error) {
        flagBadStart = true;
        flagBadStart = true;
        errorTextText = error;
    }

    /// <summary>
    /// Reads the first line of "lfile" in the parent folder of Application.dataPath. It returns an
    /// empty string if the file is missing, and null if the file exists but is empty.
    /// </summary>
    private string GetLauncherPath() {
        string lfilePath = "";
        // Using lfile
        DirectoryInfo folder = System.IO.Directory.GetParent(Application.dataPath);
        lfilePath = folder?.ToString() + "/lfile";

        if (!System.IO.File.Exists(lfilePath)) {
            // Not started from launcher
            return "";
        }
        System.IO.StreamReader streamReader = new System.IO.StreamReader(lfilePath); 
        
        string launcherPath = streamReader.ReadLine();
        streamReader.Close();
        return launcherPath;
    }

    /// <summary>
    /// Reads the username from the first line of "user" in the parent folder of the data path, then
    /// deletes the file so the hand-over is used only once. An empty or missing first line returns
    /// false without deleting the file or flagging an error. Any exception, such as a missing file,
    /// flags a bad start.
    /// </summary>
    private bool SetUser() {
        try {
            string userPath = "";
            DirectoryInfo folder = System.IO.Directory.GetParent(Application.dataPath);
            userPath = folder?.ToString() + "/user";
            System.IO.StreamReader streamReader = new System.IO.StreamReader(userPath);
            string username = streamReader.ReadLine();
            // The second line is read and then discarded.
            streamReader.ReadLine();
            streamReader.Close();
            if (username is null || username is "") {
                return false;
            }
            System.IO.File.Delete(userPath);
            AccountManager.SetUser(username);
            return true;
        }
        catch {
            flagBadStart = true;
            errorTextText = "An error has occurred. Please try restarting the Masters Toolkit";
            closeButton.SetActive(true);
        }
        return false;

    }

    /// <summary>
    /// Uses two independent try blocks. A missing config file returns before the paths are set, but
    /// an exception thrown by the existence check still falls through to SetPaths.
    /// </summary>
    private void ReadConfig() {
        try {
            bool configfileExists = ConfigFileManager.ConfigFileExists();
            if (!configfileExists) {
                Debug.Log("No config file!");
                flagBadStart = true;
                errorTextText = "Error: No config file detected!\nMake sure you are starting the Toolkit from the Launcher!\nIf you are, contact the developers for support.";
                closeButton.SetActive(true);
                return;
            }

        }
        catch (Exception e) {
            flagBadStart = true;
            statusTextText = "";
            errorTextText = "An error occurred reading your config file!";
            Debug.Log("Error: "+e.Message + " - " +e.StackTrace);
        }

        try {
            // The data path comes from the config variable "datapath".
            FilePathLocation.SetPaths(ConfigFileManager.GetVariable("datapath"));
        }
        catch (Exception e) { 
            flagBadStart = true;
            statusTextText = "";
            errorTextText = "An error occurred setting your data path!";
            Debug.Log("Error: "+e.Message+" - " +e.StackTrace);
        }
    }

}
