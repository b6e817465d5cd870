/*
 * Coordinates update checks, installs and patches for every managed product in static state, so
 * other classes can call it without an instance. A check pass starts on the first connectivity
 * result, on login or on RefreshPatchCheck: TestAllInstalledSoftware fills testQueue, CheckProduct
 * asks the launcher about one product at a time, and PatchTestComplete records each reply in
 * availableUpdates before moving on. Installs and updates share launcher.LauncherBusy, so only one
 * job runs at a time. Waiting jobs sit in installQueue or softwareQueue until ProcessNextInQueue
 * resumes them. Awake must run first, because it creates the collections and hooks the events.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UpdateManager : MonoBehaviour
{
	/// <summary>
	/// Products waiting for an update; ProcessNextInQueue takes the head, and an entry leaves once
	/// its update completes or an install replaces it.
	/// </summary>
	public static List<string> softwareQueue;
	/// <summary>
	/// Products waiting for a fresh install, served before updates; an entry stays while it
	/// installs and is removed in InstallComplete.
	/// </summary>
	public static List<string> installQueue;
	/// <summary>
	/// Products waiting for a patch check; the head is the one being checked or next to be checked.
	/// </summary>
	public static List<string> testQueue;
	/// <summary>
	/// Products already queued for checking in this pass, so repeated passes don't check them
	/// twice; only RefreshPatchCheck clears it.
	/// </summary>
	public static List<string> checkedSoftware;
	public static string currentSoftware;

	/// <summary>
	/// Maps a product to its pending version; an empty string means it was checked and has nothing
	/// pending.
	/// </summary>
	public static Dictionary<string, string> availableUpdates;

	private static Launcher launcher;

	public static Dictionary<string, bool> autoUpdates;

	public static event StringStringEvent OnSoftwareUpdateAvailable;
	public static event StringStringEvent OnSoftwareUpdateQueued;
	public static event StringEvent OnSoftwareUpdateStarted;
	public static event StringEvent OnSoftwareUpdateComplete;
	public static event StringEvent OnSoftwareUpdateCancelled;

	/// <summary>
	/// Set while one check is out with the launcher; CheckProduct does nothing while it is set.
	/// </summary>
	private static bool testingPatches;
	/// <summary>
	/// Set while the patcher itself is being installed, so check passes are skipped until its
	/// InstallComplete clears it.
	/// </summary>
	private static bool downloadingPatcher;

	/// <summary>
	/// Exists only during a pass started by RefreshPatchCheck and is closed when testQueue empties.
	/// </summary>
	private static LoadBarPrompt loadBar;

	/// <summary>
	/// The single product whose deletion is awaited before a reinstall.
	/// </summary>
	private static string proposedDelete;

	void Awake(){
		softwareQueue = new List<string>();
		installQueue = new List<string>();
		checkedSoftware = new List<string>();
		testQueue = new List<string>();
		availableUpdates = new Dictionary<string, string>();
		autoUpdates = new Dictionary<string, bool>();
		launcher = FindObjectOfType<Launcher>();
		downloadingPatcher = false;
		testingPatches = false;
		// Cleared at start so the first queued job can run.
		launcher.LauncherBusy = false;
		SetInstallLocation.OnInstallPathSelected += AddSoftwareToInstall;
		NetworkTest.OnNetworkConnectivity += ConnectionTested;
		AccountManager.OnValidUserLogin += UserLoggedIn;
		launcher.OnSoftwareTestComplete += PatchTestComplete;
	}

	/// <summary>
	/// Only testQueue is replaced; testingPatches is untouched, so a check already in flight still
	/// completes.
	/// </summary>
	public static void ClearUpdateQueue(){
		testQueue = new List<string>();
	}

    static void TestAllInstalledSoftware(){
        Debug.Log("Testing All Installed!");
        if(NetworkTest.connected && !downloadingPatcher){
            // Without the patcher nothing else is checked: its folder is wiped, it is queued for
            // install and the pass ends; its InstallComplete clears downloadingPatcher and starts
            // a new pass.
            if(!InstallLocationManager.IsInstalled("LauncherPatcher")){
                DeleteRecursiveFolder(InstallLocationManager.LauncherPatcherPath);
                AddSoftwareToInstall("LauncherPatcher");
				downloadingPatcher = true;
            }
            else{
                AddProductToPatchQueue("LauncherPatcher");
                AddProductToPatchQueue("QuavobexLauncher");
                // If no toolkit variant is installed and the auto-install setting (default true)
                // is on, installing the toolkit replaces the rest of the pass, and its
                // InstallComplete runs the pass again.
                if(!InstallLocationManager.IsInstalled("MastersToolkit") && !InstallLocationManager.IsInstalled("MastersToolkitTest") && !InstallLocationManager.IsInstalled("MTTouchClient") && ConfigFileManager.GetVariable("AutoInstallToolkit", true)){
                    DeleteRecursiveFolder(InstallLocationManager.GetPath("MastersToolkit"));
                    AddSoftwareToInstall("MastersToolkit");
                    return;
                }
				// The auto-install pack works the same way: while it is missing, installing it
				// ends this pass.
				if (ConfigFileManager.GetVariable("AutoInstallBelveto", true)) {
					if (!InstallLocationManager.PackInstalled("Belveto", "Belveto")) {
						AddSoftwareToInstall("Belveto");
						return;
					}
					AddProductToPatchQueue("Belveto");
				}
                // Toolkit variants are checked only while PackAuthManager still allows them, and
                // the test variant uses the toolkit's authorisation.
                if (InstallLocationManager.IsInstalled("MastersToolkit") && PackAuthManager.ItemIsValid("MastersToolkit")) {
					AddProductToPatchQueue("MastersToolkit");
				}
				if (InstallLocationManager.IsInstalled("MastersToolkitTest") && PackAuthManager.ItemIsValid("MastersToolkit")) {
					AddProductToPatchQueue("MastersToolkitTest");
				}
				if (InstallLocationManager.IsInstalled("MTTouchClient") && PackAuthManager.ItemIsValid("MTTouchClient")) {
					AddProductToPatchQueue("MTTouchClient");
				}
                foreach(string product in PackAuthManager.GetAllowedProducts()){
					AddProductToPatchQueue(product);
                }
                // Only the first item is started here; PatchTestComplete starts the following
                // items one after another.
                if(testQueue.Count > 0){
                    CheckProduct(testQueue[0]);
                }
            }
        }
    }

    /// <summary>
    /// Both handlers need connectivity and stored credentials, so whichever of these events arrives
    /// second starts the pass.
    /// </summary>
    static void ConnectionTested(bool isConnected){
        if(isConnected && !string.IsNullOrEmpty(AccountManager.currentUser) && !string.IsNullOrEmpty(AccountManager.currentPassword)){
            TestAllInstalledSoftware();
        }
    }

    static void UserLoggedIn(string user){
        if(NetworkTest.connected && !string.IsNullOrEmpty(AccountManager.currentUser) && !string.IsNullOrEmpty(AccountManager.currentPassword)){
			TestAllInstalledSoftware();
		}
    }

	public static void RefreshPatchCheck(){
		testQueue = new List<string>();
		checkedSoftware = new List<string>();
		// A bar that is already showing is reused rather than stacked.
		if(loadBar == null) {
            loadBar = ((GameObject)Instantiate(Resources.Load("Prefabs/UI/LoadbarPrompt"), GameObject.FindGameObjectWithTag("PopupCanvas").transform)).GetComponent<LoadBarPrompt>();
			// Steps are allowed products whose folder exists and that aren't queued for update,
			// plus 2; for example, 3 such products give 5 steps, and each PatchTestComplete
			// advances one.
			int progressInt = 0;
            foreach (string product in PackAuthManager.GetAllowedProducts())
            {
                if (System.IO.Directory.Exists(InstallLocationManager.GetPath(product)) && !softwareQueue.Contains(product))
                {
                    progressInt += 1;
                }
            }
			loadBar.Initialize(progressInt + 2, "Checking for updates");
		}
        TestAllInstalledSoftware();
    }

    static void AddProductToPatchQueue(string product){
        // A product is checked at most once per pass, only if its install folder exists, and not
        // while queued for update.
        if(!checkedSoftware.Contains(product) && System.IO.Directory.Exists(InstallLocationManager.GetPath(product)) && !softwareQueue.Contains(product)){
            if(!testQueue.Contains(product)){
                testQueue.Add(product);
            }
            checkedSoftware.Add(product);
        }
	}

    static void InstallSoftware(string product){
        Debug.Log("Installing software: " + product);
		launcher.LauncherBusy = true;
      
		launcher.InstallSoftware(product);
		// A fresh install replaces any pending update, so the product leaves softwareQueue while
		// its installQueue entry stays until InstallComplete.
		softwareQueue.Remove(product);
		currentSoftware = product;
		if (OnSoftwareUpdateStarted != null)
		{
			OnSoftwareUpdateStarted(product);
		}
	}

	public static void AddSoftwareToInstall(string software)
	{
        // The data-path identifier is never installed as software.
        if(software == "QuavobexDataPath"){
            return;
        }
		if (!installQueue.Contains(software))
		{
			installQueue.Add(software);
		}
		else
		{
			// A duplicate request returns before the queued event, so listeners hear about each
			// product once.
			return;
		}
		if (OnSoftwareUpdateQueued != null)
		{
			OnSoftwareUpdateQueued(software, "install");
		}

		// While busy, the product waits in installQueue until ProcessNextInQueue reaches it.
		if (!launcher.LauncherBusy)
		{
			InstallSoftware(software);
		}
	}

	public static void AddSoftware(string software)
	{
        // Any product with an entry is accepted, even with an empty version; InstallComplete
        // relies on this to send a newly installed product through an update.
        if (!availableUpdates.ContainsKey(software)) {
			return;
        }
        // The launcher is never queued; a yes in the prompt goes through LauncherUpdateResponse,
        // which starts the patcher and quits.
        if(software == "QuavobexLauncher"){
            PromptManager.YesNoPrompt("This will require restarting the Launcher. Would you like to continue?", LauncherUpdateResponse);
            return;
        }
        if (!softwareQueue.Contains(software))
		{
			softwareQueue.Add(software);
            Debug.Log("Added software to queue: " + software + " - " + availableUpdates[software]);
		}
        else
		{
			return;
		}
		if (OnSoftwareUpdateQueued != null)
		{
			OnSoftwareUpdateQueued(software, availableUpdates[software]);
		}

		if (!launcher.LauncherBusy)
		{
			UpdateProduct(software);
		}
    }

    public static void UpdateAll() {
		int added = 0;
		// Skips entries with no pending version and the launcher and toolkit ids; added counts
		// every entry handed to AddSoftware, including ones already queued.
		foreach (string softwareName in UpdateManager.availableUpdates.Keys) {

			if (!string.IsNullOrEmpty(UpdateManager.availableUpdates[softwareName]) && softwareName != "QuavobexLauncher" && softwareName != "Launcher" && softwareName != "MastersToolkit" && softwareName != "MastersToolkitTest" && softwareName != "MTTouchClient"){
                AddSoftware(softwareName);
                added += 1;
            }
		}
        PromptManager.TempPrompt("Added " + added.ToString() + " items to update queue", 1.5f);
    }

	public static void RemoveSoftware(string software)
	{
		// Only the queues change here; LauncherBusy and currentSoftware stay as they are.
		softwareQueue.Remove(software);
		installQueue.Remove(software);
		if (OnSoftwareUpdateCancelled != null)
		{
			OnSoftwareUpdateCancelled(software);
		}
	}

	public static void CheckProduct(string product)
	{
		// While a check is out, the call is dropped, but the product stays at the head of
		// testQueue and PatchTestComplete starts it later.
		if (!testingPatches)
		{
			launcher.CheckForPatch(product);
			testingPatches = true;
		}
	}

	public static void UpdateProduct(string product)
	{
		// LauncherBusy stays true until UpdateComplete or InstallComplete clears it, which holds
		// back every other queued job.
		launcher.LauncherBusy = true;
		currentSoftware = product;
		if (OnSoftwareUpdateStarted != null)
		{
			OnSoftwareUpdateStarted(product);
		}
        Launcher.instance.SetAnvilAnimation(true);
        PatcherNew.instance.CheckForUpdates(product);
	}
    
	public static bool UpdateAvailable(string product)
	{
		if (availableUpdates.ContainsKey(product)){
			if (!string.IsNullOrEmpty(availableUpdates[product]))
			{
				return true;
			}
			else
			{
				return false;
			}
		}            
		else
		{
			return false;
        }
	}

	/// <summary>
	/// Handles launcher.OnSoftwareTestComplete: result true carries a found version, while false
	/// keeps any version already stored and gives a new entry "".
	/// </summary>
	private static void PatchTestComplete(string product, bool result, string version = "")
	{

		if(loadBar != null) {
			loadBar.AddCurrentValue(1);
			loadBar.SetStatusText(product);
		}

		testQueue.Remove(product);
		testingPatches = false;
		// The launcher's entry is only recorded while the patcher is installed and not queued; it
		// then also runs through the final else block like other products.
		if (product == "QuavobexLauncher" && result && InstallLocationManager.IsInstalled("LauncherPatcher") && !softwareQueue.Contains("LauncherPatcher"))
		{
			if (!availableUpdates.ContainsKey("QuavobexLauncher"))
			{
				availableUpdates.Add("QuavobexLauncher", version);
			}
			else
			{
				availableUpdates["QuavobexLauncher"] = version;
			}
		}
		// The patcher queues its own update; this branch returns without starting the next check
		// or closing the load bar, and checks resume when UpdateCompleteContinue or
		// LauncherPatchUpdateResponse calls CheckProduct.
		if (product == "LauncherPatcher" && result)
		{
			if (!availableUpdates.ContainsKey("LauncherPatcher"))
			{
				availableUpdates.Add("LauncherPatcher", version);
			}
			else
			{
				availableUpdates["LauncherPatcher"] = version;
			}
			if (!string.IsNullOrEmpty(version))
			{
				AddSoftware("LauncherPatcher");
			}
			return;
		}
		else if (product == "Belveto" && result)
		{
			if (!availableUpdates.ContainsKey("Belveto"))
			{
				availableUpdates.Add("Belveto", version);
			}
			else
			{
				availableUpdates["Belveto"] = version;
			}
			if (!string.IsNullOrEmpty(version) && ConfigFileManager.GetVariable("AutoInstallBelveto", true))
			{
				AddSoftware("Belveto");
			}
			return;
		}
		else
		{
			// A new entry gets the version or ""; an existing entry is overwritten only when
			// result is true.
			if (!availableUpdates.ContainsKey(product))
			{
				if (result)
				{
					availableUpdates.Add(product, version);
				}
				else
				{
					availableUpdates.Add(product, "");
				}
			}
			else if (result)
			{
				availableUpdates[product] = version;
			}
			if (result && OnSoftwareUpdateAvailable != null)
			{
				OnSoftwareUpdateAvailable(product, version);
			}
		}
		if (testQueue.Count > 0)
		{
			CheckProduct(testQueue[0]);
		}
		else if(loadBar != null){

			// The pass is over: the bar closes and non-empty versions are counted, so {A:"1.2",
			// B:"", C:"3.0"} reports 2 updates.
			loadBar.Abort();
			loadBar = null;

			int availableUpdateCount = 0;
			foreach (string key in availableUpdates.Keys) {
				if(!string.IsNullOrEmpty(availableUpdates[key])){
					availableUpdateCount += 1;
				}
			}

			if(availableUpdateCount == 0) {
				PromptManager.AlertPrompt(LocalisationManager.Translation("You're all up to date!"));
			} else {
				PromptManager.AlertPrompt(
					availableUpdateCount.ToString() + " " + LocalisationManager.Translation("updates found")
				);
			}
		}
	}

    /// <summary>
    /// A yes starts the patcher and quits; a no resumes pending checks and, if the launcher is
    /// idle, stops the anvil animation and continues the queues.
    /// </summary>
    public static void LauncherPatchUpdateResponse(bool update){
        if(update){
            launcher.LaunchButton_click("LauncherPatcher");
            Application.Quit();
        }
        else{
            testingPatches = false;
            if (testQueue.Count > 0){
                CheckProduct(testQueue[0]);
            }
            if(!launcher.LauncherBusy){
                Launcher.instance.SetAnvilAnimation(false);
                ProcessNextInQueue();
            }
        }
    }

    static void LauncherUpdateResponse(bool update){
        if(update){
            launcher.LaunchButton_click("LauncherPatcher");
            Application.Quit();
        }
        else{
            if(!launcher.LauncherBusy){
                ProcessNextInQueue();
            }
        }
    }

    public static void UpdateComplete(string product, bool success) {

		Debug.Log("Update complete: " + product);
        // Busy is cleared before either branch so the reinstall on failure can start.
        launcher.LauncherBusy = false;
        if(success){
            ProgressBarManager.instance.SetMainText(product + " complete!");
            ProgressBarManager.instance.SetDetailText("Patch v" + Launcher.instance.GetCurrentVersion(product) + " installed");
            ProgressBarManager.instance.BarsComplete();
            currentSoftware = "";
        } 
        else {
            ProgressBarManager.instance.SetMainText(product + " patch failed!");
            ProgressBarManager.instance.SetDetailText("Preparing for reinstall!");
            ProgressBarManager.instance.BarsComplete();
            // A failed patch is wiped and reinstalled: ContentDeletedForReinstall queues the
            // install once FilesManager reports the deletion. UpdateCompleteContinue is skipped,
            // so the product stays in softwareQueue until InstallSoftware removes it.
            FilesManager.OnContentDeleted += ContentDeletedForReinstall;
            proposedDelete = product;
            FilesManager.DeleteContentThreadedNoPrompt(product);
            return;
        }

        UpdateCompleteContinue(product);
    }

	static void UpdateCompleteContinue(string product)
	{
		MHLab.PATCH.Settings.SettingsManager.SELECTED_SOFTWARE = "";
		softwareQueue.Remove(product);
		// Clears the pending version, then puts the product back on testQueue so the new version
		// is checked again; the check starts now only if none is in flight.
		availableUpdates[product] = "";
		if (OnSoftwareUpdateComplete != null)
		{
			OnSoftwareUpdateComplete(product);
		}
		testQueue.Add(product);
        if(!testingPatches){
            CheckProduct(testQueue[0]);
        }
		// After a patcher update with a launcher update pending, the prompt's answer decides what
		// happens next, so the animation and queue wait for LauncherPatchUpdateResponse.
		if (product == "LauncherPatcher" && UpdateAvailable("QuavobexLauncher"))
		{
			PromptManager.YesNoPrompt("There is an update available for the Launcher. Would you like to update?\nYour Launcher will close and open the patching tool.\nIf nothing opens, please contact the developers", LauncherPatchUpdateResponse);
            return;
        }
		Launcher.instance.SetAnvilAnimation(false);
		// Write pack to queue to auto index
		PackInfo pack = PackInfoManager.instance.GetPackForIdentifier(product);
		// Only packs known to PackInfoManager get a line; each completed update appends
		// "Name|Creator" to the ToIndex file, and the folder and file are created first if
		// missing.
		if(pack != null){
			if (!System.IO.Directory.Exists(InstallLocationManager.QuavobexDataPath + "MyAssets/Misc/"))
			{
				System.IO.Directory.CreateDirectory(InstallLocationManager.QuavobexDataPath + "MyAssets/Misc/");
			}
			if(!System.IO.File.Exists(InstallLocationManager.QuavobexDataPath + "MyAssets/Misc/ToIndex")){
				Stream myFile = new FileStream(InstallLocationManager.QuavobexDataPath + "MyAssets/Misc/ToIndex", FileMode.CreateNew);
				myFile.Close();
				myFile.Dispose();
			}
			System.IO.StreamWriter file = new System.IO.StreamWriter(InstallLocationManager.QuavobexDataPath + "MyAssets/Misc/ToIndex", true);
            file.WriteLine(pack.Name + "|" + pack.Creator);
            file.Close();
            file.Dispose();           
        }
		ProcessNextInQueue();
	}

    public static void Reinstall(string product){
        FilesManager.OnContentDeleted += ContentDeletedForReinstall;
        proposedDelete = product;
        FilesManager.DeleteContentThreadedNoPrompt(product);
    }

    static void ContentDeletedForReinstall(string pack){
        // Deletions of other content are ignored; after a match the handler unsubscribes, so it
        // runs once per Reinstall or failed update.
        if(pack == proposedDelete){
            AddSoftwareToInstall(pack);
        	proposedDelete = null;
            FilesManager.OnContentDeleted -= ContentDeletedForReinstall;
        }
    }

	public static void InstallComplete(string product, bool success = true) {
		MHLab.PATCH.Settings.SettingsManager.SELECTED_SOFTWARE = "";
		Debug.Log("Install complete: " + product + " - " + success);
		launcher.LauncherBusy = false;
		if (success)
		{
			installQueue.Remove(product);
			if (OnSoftwareUpdateComplete != null)
			{
				OnSoftwareUpdateComplete(product);
			}
		}
		// Config files are rewritten only after a successful toolkit install.
		if ((product == "MastersToolkit" || product == "MastersToolkitTest") && success)
		{
			ConfigFileManager.RewriteConfigFiles();
		}
        if(product == "LauncherPatcher")
        {
            downloadingPatcher = false;
            TestAllInstalledSoftware();
        }
		// These installs ended an earlier pass early, so the pass is run again now that they are
		// done.
		if (product == "MastersToolkit" || product == "Belveto")
		{
			TestAllInstalledSoftware();
		}

		installQueue.Remove(product);
		// A successful install gets an entry (empty if none) so AddSoftware accepts it and queues
		// an update; if that update starts, LauncherBusy is true again and ProcessNextInQueue
		// below is skipped.
		if (success) {
            if(!availableUpdates.ContainsKey(product)) {
                availableUpdates.Add(product, "");
            }
            AddSoftware(product);
        }
		ProgressBarManager.instance.SetMainText(product + " install complete!");
		ProgressBarManager.instance.SetDetailText("Installed at v" + Launcher.instance.GetCurrentVersion(product));
		ProgressBarManager.instance.BarsComplete();
        if(!launcher.LauncherBusy){
            ProcessNextInQueue();
        }
    }

    /// <summary>
    /// Installs always come before updates, and only the head of a queue is started; callers first
    /// check that the launcher is idle.
    /// </summary>
    static void ProcessNextInQueue(){
        Debug.Log("Processing next in queue");
        if (installQueue.Count > 0)
        {
			Debug.Log("Install queue");
			InstallSoftware(installQueue[0]);
            return;
        }
        if (softwareQueue.Count > 0)
        {
			Debug.Log("Update queue");
			UpdateProduct(softwareQueue[0]);
        }
    }

	/// <summary>
	/// Works depth-first: subfolders first, then files, then the folder itself; each file's
	/// attributes are reset to Normal because File.Delete fails on read-only files, and a missing
	/// folder is ignored.
	/// </summary>
	public static void DeleteRecursiveFolder(string pFolderPath)
	{
		Debug.Log("Deleting folder: " + pFolderPath);
        if(!Directory.Exists(pFolderPath)) { return; }
        
		foreach (string d in Directory.GetDirectories(pFolderPath))
		{
			DeleteRecursiveFolder(d);
		}

		foreach (string f in Directory.GetFiles(pFolderPath))
		{
			FileInfo fileInfo = new FileInfo(Path.Combine(pFolderPath, f));
			File.SetAttributes(fileInfo.FullName, FileAttributes.Normal);
			File.Delete(fileInfo.FullName);
		}

		Directory.Delete(pFolderPath);
	}

	/// <summary>
	/// Counts pending versions the same way as the end-of-pass count, but skips products already
	/// queued and the launcher, patcher and toolkit ids.
	/// </summary>
	public static int NoOfAvailableUpdates()
    {
		int count = 0;
        foreach (string key in availableUpdates.Keys)
        {
            if (!string.IsNullOrEmpty(availableUpdates[key]) && !softwareQueue.Contains(key) && key != "MastersToolkit" && key != "MastersToolkitTest" && key != "QuavobexLauncher" && key != "MTTouchClient" && key != "LauncherPatcher")
			{
				count += 1;
			}
        }
		return count;
    }

	IEnumerator ProcessNextUpdate(){
		yield return new WaitForSeconds(1);
    }
}
