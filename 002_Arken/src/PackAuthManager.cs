/*
 * Tracks which content packs the signed-in user may use and stamps that state into each installed
 * pack's metadata file. On start it clears the official mark from every pack metadata file, seeds
 * the store-name map, then fetches the server's store list and the user's product list. The
 * product response fills the allowed-pack list and the trial table, is saved to PlayerPrefs for
 * offline use, and is announced through the static events. Offline, the saved list is reloaded
 * through ValidateItems and installed packs are registered from their metadata. Most state is
 * static, so Awake must run before any static query.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Poly3dModelViewer;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;
using SimpleFileBrowser;
using System.IO.Compression;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;
using TMPro;

public class PackAuthManager : MonoBehaviour
{
	// THIS IS THE MANAGER FOR THE USER'S CONTENT
	// THIS WILL RESPONSIBLE FOR THIS KIND OF LOGIC
	//--- Managing the authentication of content packs on the users machine
	//--- Firing critical events that signify content changed
	//--- Parsing whether a item has been paid for
	//--- Parsing whether a item is in trial period / start trial period

	public static PackAuthManager instance;

	/// <summary>
	/// Maps lower-case store product names to pack identifiers. Existing keys are never
	/// overwritten, so the seeded entries take priority over server lines with the same name.
	/// </summary>
	private Dictionary<string, string> storeMaps;
	private Dictionary<string, PackInfo> packMaps;

	/// <summary>
	/// Identifier to trial seconds already used. The remaining time is the full trial length minus
	/// this value, and TrialCountdown increases it while the app runs.
	/// </summary>
	private static Dictionary<string, long> trials;
	/// <summary>
	/// Identifiers that count as trials. Only entries that also have a key in trials are ticked or
	/// have time left, so an entry without one is never live.
	/// </summary>
	private static List<string> trialSoftwares;

	/// <summary>
	/// Purchased or granted identifiers. Several methods replace this list with a new instance
	/// rather than clearing it, so callers must not keep a reference to it.
	/// </summary>
	private static List<string> allowedPacks;
	private static List<string> enabledPacks;

	public string userName;

	public Launcher launcher;

	public static StringEvent OnPackValidated;
	public static VoidEvent OnPacksAuthorized;
	public static VoidEvent OnPacksAuthorizedOnline;
	public static event BoolEvent OnTrialActivated;

	private static bool productsKnown;

	public static bool productsKnownOnline;
	public static bool productError;

	private bool connectionEstablished;

	public static PackInfoManager packInfoManager;

	private static long numberOfSecondsinFullTrial;
	private static long numberOfSecondsIn48hrTrial;

	public static bool activatingTrial;

	/// <summary>
	/// Order matters here. The statics are reset first, then PopulateStoreMaps runs synchronously
	/// up to its first yield, so the seeded map exists before ClearAuthentication strips every
	/// metadata file and before the network handlers are attached.
	/// </summary>
	void Awake()
	{
		Debug.Log("Pack Auth Manager Awake");
		instance = this;

		activatingTrial = false;

		connectionEstablished = false;
		productsKnown = false;
		productsKnownOnline = false;

		storeMaps = new Dictionary<string, string>();
		packMaps = new Dictionary<string, PackInfo>();

		allowedPacks = new List<string>();
		Debug.Log("Allowed packs empty");

		enabledPacks = new List<string>();

		trials = new Dictionary<string, long>();
		trialSoftwares = new List<string>();

		// The first value is 30 × 86400 = 2592000 seconds, a 30-day trial. The second is 48 × 3600
		// = 172800 seconds and is not read anywhere in this class.
		numberOfSecondsinFullTrial = 2592000;
		numberOfSecondsIn48hrTrial = 172800;

		StartCoroutine(PopulateStoreMaps());
		ClearAuthentication();

		NetworkTest.OnNetworkConnectivity += NetworkConnected;
		AccountManager.OnValidUserLogin += SetUsername;

		StartCoroutine(TrialCountdown());
	}

	/// <summary>
	/// Adds one second of use to each active trial on every tick. WaitForSeconds runs on scaled
	/// game time, so a time scale of zero stops the count.
	/// </summary>
	private IEnumerator TrialCountdown()
    {
		while(true)
        {
			foreach (string software in trialSoftwares)
            {
				if (trials.ContainsKey(software))
					trials[software]++;
            }		

			yield return new WaitForSeconds(1f);
        }
    }

	/// <summary>
	/// Full length minus elapsed time, floored at zero. For example, 2591990 elapsed gives 10, and
	/// 3000000 elapsed gives 0 rather than a negative value. An unknown identifier also gives 0.
	/// </summary>
	public static long GetTrialSecondsRemaining(string software)
    {
		if (trials.ContainsKey(software))
		{
			return Math.Max(0,((numberOfSecondsinFullTrial) - trials[software]));
		}
		return 0;
    }

	public static long GetTrialSecondsElapsed(string software)
    {
		if (trials.ContainsKey(software))
		{
			return Math.Max(0, (trials[software]));
		}
		return 0;
	}

	/// <summary>
	/// Reports only whether the trial table exists. The argument is ignored.
	/// </summary>
	public static bool TrialsHaveLoaded(String software)
	{
		return trials != null;
	}

    public static bool TrialHasBeenActivated(String software)
    {
		if (trials == null)
			return false;
		return trials.ContainsKey(software);
	}

	void OnDestroy()
    {
		NetworkTest.OnNetworkConnectivity -= NetworkConnected;
		AccountManager.OnValidUserLogin -= SetUsername;
	}

	/// <summary>
	/// Handles a valid login. The previous user's products are always dropped, and a new fetch
	/// starts only when both the user name and the stored password are present.
	/// </summary>
	private void SetUsername(string user)
    {
		this.userName = user;
		ClearProducts();

		if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(AccountManager.currentPassword))
			GetUpdatedProducts();
	}

	/// <summary>
	/// connectionEstablished latches: once any callback reports a connection, every later callback,
	/// even one reporting a disconnect, takes the online path again. The offline rebuild runs only
	/// while no connection has ever been seen.
	/// </summary>
	private void NetworkConnected(bool connected)
	{
		Debug.Log("Connected: " + connected);
		if (connected && !connectionEstablished)
		{
			connectionEstablished = true;
		}

		Debug.Log("Connection established!");
		if (connectionEstablished)
		{
			StartCoroutine(PopulateStoreMaps());
		}
		else
		{
			GetExistingPacks();
			PopulateOfflineStoreMaps();
		}
	}

	private void ClearProducts()
	{
		productsKnown = false;
		productsKnownOnline = false;
		allowedPacks = new List<string>();
		Debug.Log("Allowed packs empty");
	}

	public void Refresh()
	{
		GetUpdatedProducts();

	}

	/// <summary>
	/// The saved local list is always reloaded first, so queries have an answer at once. The online
	/// fetch follows only when the connection test passed and credentials exist. When the test
	/// confirmed there is no connection, the offline maps are built. When the connection is still
	/// untested, nothing more happens.
	/// </summary>
	private void GetUpdatedProducts()
	{
		GetExistingPacks();

		if (NetworkTest.connected && NetworkTest._testedConnection && !string.IsNullOrEmpty(AccountManager.currentUser)
			&& !string.IsNullOrEmpty(AccountManager.currentPassword)
			)
			StartCoroutine(GetProducts());
		else if (!NetworkTest.connected && NetworkTest._testedConnection)
		{
			PopulateOfflineStoreMaps();
			productsKnown = true;
		}
	}

	/// <summary>
	/// Rebuilds allowedPacks from the comma list saved for the current user, keeping only items
	/// that pass ValidateItems. OnPacksAuthorized fires and productsKnown is set even when no saved
	/// list exists.
	/// </summary>
	private static void GetExistingPacks()
	{
		allowedPacks = new List<string>();
		Debug.Log("Allowed packs empty");

		Debug.Log("Current user: " + AccountManager.currentUser);

		if (PlayerPrefs.HasKey("AuthorizedItems" + AccountManager.currentUser))
		{
			var packs = PlayerPrefs.GetString("AuthorizedItems" + AccountManager.currentUser).Split(',');

			ValidateItems(packs);
		}

		if (OnPacksAuthorized != null)
			OnPacksAuthorized();

		productsKnown = true;
	}

	public int StoreMapsCount
	{
		get {
			if (storeMaps == null)
				return 0;
			return storeMaps.Count;
		}
	}

	/// <summary>
	/// Finds PackInfoManager lazily on first use and grants every non-custom pack whose creator
	/// equals the current user name.
	/// </summary>
	private static void GetAllCreatedOfficialPacks()
	{
		if (packInfoManager == null)
		{
			packInfoManager = GameObject.FindObjectOfType<PackInfoManager>();
		}

		foreach (var p in packInfoManager.GetAllPacks())
		{
			if (p.Custom == false && p.Creator == AccountManager.currentUser)
			{
				allowedPacks.Add(p.Identifier);
			}
		}
	}

	/// <summary>
	/// Returns purchased identifiers plus trial identifiers that still have time left, without
	/// duplicates. If either static list is still null, as it is before Awake, the exception is
	/// caught and an empty array is returned.
	/// </summary>
	public static string[] GetAllowedProducts()
	{
		try
		{
			List<string> full = new List<string>();


			foreach (var p in allowedPacks)
				full.Add(p);

			foreach (var t in trialSoftwares)
				if (!full.Contains(t) && GetTrialSecondsRemaining(t) > 0)
					full.Add(t);

			return full.ToArray();
		} catch (System.Exception)
        {
			Debug.Log("Allowed packs " + allowedPacks);
			Debug.Log("Trials " + trialSoftwares);
			return new string[0];
        }
	}

	/// <summary>
	/// Replaces the whole allowed list, not appending to it. The legacy identifier is renamed to
	/// its current form and duplicates are dropped, and the result is then written to PlayerPrefs.
	/// </summary>
	public static void AddAuthorisedItems(string[] items)
	{
		Debug.Log("Adding authorised packs: " + items.Length);
		allowedPacks = new List<string>();
		Debug.Log("Allowed packs empty");
		foreach (string s in items)
		{
			string pack = s;
			if (pack == "EssentialsPack")
				pack = "Essentials";
			if (!allowedPacks.Contains(pack))
				allowedPacks.Add(pack);
		}

		CreateAuthorisationHash();
	}

	/// <summary>
	/// Appends without a duplicate check and without saving, so the addition is lost at the next
	/// rebuild of the list.
	/// </summary>
	public static void AddAllowedPack(string pack)
    {
		Debug.Log("Added allowed pack: " + pack);
		allowedPacks.Add(pack);
    }

	/// <summary>
	/// Joins the list with commas and trims the trailing one. For example, ["A","B"] builds "A,B,"
	/// and then saves "A,B". An empty list returns early, so the previously saved value stays in
	/// PlayerPrefs.
	/// </summary>
	private static void CreateAuthorisationHash()
	{
		string packs = "";
		foreach (string s in allowedPacks)
		{
			packs += s + ",";
		}
		if (packs.Length == 0)
			return;
		PlayerPrefs.SetString("AuthorizedItems" + AccountManager.currentUser, packs.Substring(0, packs.Length - 1));
		PlayerPrefs.Save();
		HashAuthorisedItems(allowedPacks);
	}

	/// <summary>
	/// Stores one integer per item under a key that combines the item and the user. The value comes
	/// from string.GetHashCode over the item, the user and the device identifier.
	/// </summary>
	public static void HashAuthorisedItems(List<string> items)
	{
		foreach (string s in items)
		{
			PlayerPrefs.SetInt(s + "Verification" + AccountManager.currentUser, ("Verify" + s + AccountManager.currentUser + "WithHash" + "218" + SystemInfo.deviceUniqueIdentifier).GetHashCode());
		}

		PlayerPrefs.Save();
	}

	/// <summary>
	/// A trial identifier is accepted only while time remains. ItemPurchased below ignores trials
	/// entirely.
	/// </summary>
	public static bool ItemIsValid(string item)
	{
		if (allowedPacks == null)
			return false;
		if (allowedPacks.Contains(item))
			return true;

		return trialSoftwares.Contains(item) && GetTrialSecondsRemaining(item) > 0;
    }

	public static bool ItemPurchased(string item)
	{
		if (allowedPacks == null)
			return false;
		if (allowedPacks.Contains(item))
			return true;

		return false;
	}

	public static bool ProductsKnown()
	{
		return productsKnown;
	}

	public static bool ProductsKnownOnline()
	{
		return productsKnownOnline;
	}

	/// <summary>
	/// Keeps only saved items whose verification key exists and whose stored integer matches the
	/// computed value. Accepted items are renamed like in AddAuthorisedItems, added once, and
	/// announced through OnPackValidated using the name as saved.
	/// </summary>
	private static void ValidateItems(string[] items)
	{
		foreach (string p in items)
		{
			if (PlayerPrefs.HasKey(p + "Verification" + AccountManager.currentUser)
				&& PlayerPrefs.GetInt(AccountManager.currentUser + "Verification") == ("Verify" + AccountManager.currentUser + "WithHash" + "534" + SystemInfo.deviceUniqueIdentifier).GetHashCode())
			{
				string pack = p;
				if (pack == "EssentialsPack")
					pack = "Essentials";
				if (!allowedPacks.Contains(pack))
				{
					Debug.Log("Validating pack: " + pack);
					allowedPacks.Add(pack);
				}
				if (OnPackValidated != null)
					OnPackValidated(p);
			}
		}
	}

	/// <summary>
	/// Processes only pack folders holding exactly one .rwmeta file. A failure in one pack is
	/// recorded by folder name and does not stop the rest. All failures are reported together in
	/// one prompt as a comma-terminated list.
	/// </summary>
	public static void ClearAuthentication()
	{
		Debug.Log("Clearing authentication");
		List<string> errorPacks = new List<string>();

		string[] packFolders = System.IO.Directory.GetDirectories(InstallLocationManager.PacksBasePath);
		foreach (string packFolder in packFolders)
		{
				string[] packMeta = System.IO.Directory.GetFiles(packFolder, "*.rwmeta");
				if (packMeta.Length == 1)
				{

					try
					{
						UnAuthenticatePack(packMeta[0]);
					}
					catch (System.Exception e)
					{
						Debug.Log("Pack error: " + e.Message + "\n" + e.StackTrace);
						errorPacks.Add(Path.GetFileName(packFolder));
					}
				}
		}

		if (errorPacks.Count != 0)
		{
			string fullErrorPacks = "";
			foreach (string s in errorPacks)
			{
				fullErrorPacks += s + ",";
			}
			PromptManager.AlertPrompt("The following packs contained errors. They may need to be reinstalled:\n" + fullErrorPacks);
		}
	}

	/// <summary>
	/// The fixed base pack is checked first, then purchases, then trials that still have time. The
	/// first false stops the run and returns false. Packs that are not installed count as success,
	/// as AuthenticatePack shows.
	/// </summary>
	public static bool AuthenticateAllAllowedPacks()
	{
		if (!AuthenticatePack("Belveto"))
			return false;
		foreach (string pack in allowedPacks)
		{
			if (!AuthenticatePack(pack))
				return false;
		}

		foreach(string software in trialSoftwares)
        {
			if (GetTrialSecondsRemaining(software) > 0)
            {
				if (!AuthenticatePack(software))
					return false;
			}
        }

		return true;
	}

	/// <summary>
	/// Skips three fixed identifiers and authenticates any other pack as it appears.
	/// </summary>
	public void AuthenticateAutomatically(string pack)
	{
		if (pack == "MastersToolkit" || pack == "QuavobexLauncher"
			|| pack == "MastersToolkitTest")
			return;

		AuthenticatePack(pack);
	}

	/// <summary>
	/// Returns true when the pack folder or its metadata file is missing, so absent packs never
	/// block. The metadata is marked official and bound to the current user only when its name, or
	/// creator followed by name, matches the identifier case-insensitively. For example, creator
	/// "Foo" and name "Bar" match "foobar".
	/// </summary>
	public static bool AuthenticatePack(string pack)
	{
		Debug.Log("Authenticating pack: " + pack);
		if (!Directory.Exists(InstallLocationManager.PackPath(pack)))
		{
			Debug.Log("Pack path does not exist: " + InstallLocationManager.PackPath(pack));
			return true;
		}

		var pm = System.IO.Directory.GetFiles(InstallLocationManager.PackPath(pack), "*.rwmeta");

		if (pm.Length == 0)
		{
			Debug.Log("Pack " + pack + " doen't exist");
			return true;
		}

		Debug.Log("Authenticating pack: " + pack + " -- " + pm[0]);

		try
		{
			Stream stream = new FileStream(pm[0], FileMode.Open);
			stream.Position = 0;
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			DrasavoPackMeta apm = (DrasavoPackMeta)binaryFormatter.Deserialize(stream);
			stream.Close();

			if (apm.Name.ToUpper() == pack.ToUpper() || apm.Creator.ToUpper() + apm.Name.ToUpper() == pack.ToUpper())
			{
				apm.SetOfficial(true);
				apm.SetOfficialHash(AccountManager.currentUser);

				if (string.IsNullOrEmpty(apm.Creator))
					apm.SetCreator("Quavobex");
			}

			// The file is rewritten even when the name did not match. Truncate empties it before
			// the object is serialized back.
			stream = new FileStream(pm[0], FileMode.Truncate);
			stream.Position = 0;
			binaryFormatter.Serialize(stream, apm);
			stream.Close();
		}
		catch (System.Exception e) {
			// Only errors whose message mentions "binary" return false with a prompt. Any other
			// exception is swallowed and the method still returns true.
			if (e.Message.ToLower().Contains("binary"))
			{
				PromptManager.AlertPrompt("There is an issue with the pack: " + pack + "\nPlease delete or reinstall it.");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Removes the user binding from one metadata file and fills in the default creator if it is
	/// empty. Unlike AuthenticatePack, exceptions are not caught here, so ClearAuthentication
	/// receives them.
	/// </summary>
	public static void UnAuthenticatePack(string packMetaPath)
	{
		Stream stream = new FileStream(packMetaPath, FileMode.Open);
		stream.Position = 0;
		BinaryFormatter binaryFormatter = new BinaryFormatter();
		DrasavoPackMeta apm = (DrasavoPackMeta)binaryFormatter.Deserialize(stream);
		stream.Close();


		apm.SetOfficialHash("");

		if (string.IsNullOrEmpty(apm.Creator))
			apm.SetCreator("Quavobex");

		stream = new FileStream(packMetaPath, FileMode.Truncate);
		stream.Position = 0;
		binaryFormatter.Serialize(stream, apm);
		stream.Close();
	}

	/// <summary>
	/// Counts any trial identifier, including one whose time has run out. Use ItemIsValid when the
	/// remaining time matters.
	/// </summary>
	public static bool PackAuthenticated(string packID)
	{
		return allowedPacks.Contains(packID) || trialSoftwares.Contains(packID);
	}

	public static bool PackPurchased(string packID)
	{
		return allowedPacks.Contains(packID);
	}

	#region Internet enablement logic

	/// <summary>
	/// Posts the credentials and applies the product list. A transport error or a "NO USER" reply
	/// empties allowedPacks, sets productError, and fires only OnPacksAuthorizedOnline. Success
	/// clears productError and hands the text to PopulateAllowedContent.
	/// </summary>
	IEnumerator GetProducts()
	{
		Debug.Log("Getting products");
		WWWForm form = new WWWForm();
		form.AddField("username", userName);
		form.AddField("userpass", AccountManager.currentPassword);
		form.AddField("key", "<PRODUCT_CHECK_KEY>");

		using (UnityWebRequest www = UnityWebRequest.Post("https://store.example/plugins/ProductCheckSecure.php", form))
		{
			www.chunkedTransfer = false;
			www.SetRequestHeader("User-Agent", "DefaultBrowser");
			// Wait until the download is done

			yield return www.SendWebRequest();

			if (!string.IsNullOrEmpty(www.error))
			{
				productError = true;
				allowedPacks = new List<string>();
				if (OnPacksAuthorizedOnline != null)
					OnPacksAuthorizedOnline();

				Debug.LogError(" Pack auth error: " + www.error);

			}
			else
			{
				// HTML line breaks become newlines, so each product is on its own line before
				// parsing.
				string allowedContent = www.downloadHandler.text.Replace("<br/>", "\n");
				Debug.Log("Product list for user: " + userName + "\n" + allowedContent);
				if (allowedContent.StartsWith("NO USER"))
				{
					productError = true;
					allowedPacks = new List<string>();
					if (OnPacksAuthorizedOnline != null)
						OnPacksAuthorizedOnline();
				}
				else
				{
					productError = false;
					PopulateAllowedContent(allowedContent);
				}

			}
		}
	}

	/// <summary>
	/// Needs an instance, since the request runs as a coroutine on the live manager.
	/// </summary>
	public static void StartProductTrial(string software)
	{
		activatingTrial = true;
		instance.StartCoroutine(instance.StartTrial(software));
	}

	/// <summary>
	/// Posts the same credentials with the software identifier and a start-trial mode. A "NO USER"
	/// reply fails the activation and exits with no refresh. A transport error fires no event but
	/// still falls through to the refresh below.
	/// </summary>
	IEnumerator StartTrial(string software)
	{
		Debug.Log("Getting products");
		WWWForm form = new WWWForm();
		form.AddField("username", userName);
		form.AddField("userpass", AccountManager.currentPassword);
		form.AddField("key", "<PRODUCT_CHECK_KEY>");

		form.AddField("software", software);
		form.AddField("mode", "starttrial");

		using (UnityWebRequest www = UnityWebRequest.Post("https://store.example/plugins/ProductCheckSecure.php", form))
		{
			www.chunkedTransfer = false;
			www.SetRequestHeader("User-Agent", "DefaultBrowser");

			yield return www.SendWebRequest();

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log(www.error);
			}
			else
			{
				string response = www.downloadHandler.text.Replace("<br/>", "\n");
				Debug.Log("Trial start: " + response);
				if (response.Contains("NO USER"))
				{
					PromptManager.AlertPrompt("Could not activate your trial! Try logging out and back in.\nIf this issue persists, please contact the development team!");
					if (OnTrialActivated != null)
						OnTrialActivated(false);
					yield break;
				} else
					if (OnTrialActivated != null)
						OnTrialActivated(true);
			}
		}

		// Reloads products so the new trial entry and its elapsed time come from the server.
		StartCoroutine(GetProducts());

	}

	/// <summary>
	/// Seeds the fixed store names synchronously, then fetches one mapping per line from the
	/// server. Each line has the form "name|identifier", with optional name and creator fields and
	/// an optional store URL after them. The product refresh always runs at the end, even after a
	/// failure.
	/// </summary>
	IEnumerator PopulateStoreMaps()
	{
		Debug.Log("Populating online store maps!");

		if (!storeMaps.ContainsKey("quavobex toolkit"))
			storeMaps.Add("quavobex toolkit", "Quavobex Toolkit");
		if (!storeMaps.ContainsKey("masters toolkit"))
			storeMaps.Add("masters toolkit", "MastersToolkit");
		if (!storeMaps.ContainsKey("alpha"))
			storeMaps.Add("alpha", "MastersToolkit");
		if (!storeMaps.ContainsKey("masters toolkit alpha version"))
			storeMaps.Add("masters toolkit alpha version", "MastersToolkit");
		if (!storeMaps.ContainsKey("masters toolkit software"))
			storeMaps.Add("masters toolkit software", "MastersToolkitSoftware");
		if (!storeMaps.ContainsKey("fantasy essentials bundle"))
			storeMaps.Add("fantasy essentials bundle", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("the wild"))
			storeMaps.Add("the wild", "The Wild");
		if (!storeMaps.ContainsKey("fantasy essentials"))
			storeMaps.Add("fantasy essentials", "Essentials");
		if (!storeMaps.ContainsKey("magical effects"))
			storeMaps.Add("magical effects", "Magical Effects");
		if (!storeMaps.ContainsKey("halloween pack"))
			storeMaps.Add("halloween pack", "Halloween");
		if (!storeMaps.ContainsKey("towns and cities"))
			storeMaps.Add("towns and cities", "Towns and Cities");
		if (!storeMaps.ContainsKey("ice and snow"))
			storeMaps.Add("ice and snow", "Ice and Snow");
		if (!storeMaps.ContainsKey("dungeons deep"))
			storeMaps.Add("dungeons deep", "Dungeons Deep");
		if (!storeMaps.ContainsKey("scifi essentials"))
			storeMaps.Add("scifi essentials", "Sci Fi Essentials");
		if (!storeMaps.ContainsKey("sci-fi essentials bundle"))
			storeMaps.Add("sci-fi essentials bundle", "SciFiEssentialsBundle");
		if (!storeMaps.ContainsKey("masters toolkit + fantasy"))
			storeMaps.Add("masters toolkit + fantasy", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("masters toolkit + scifi"))
			storeMaps.Add("masters toolkit + scifi", "SciFiEssentialsBundle");
		if (!storeMaps.ContainsKey("quavobex fantasy starter"))
			storeMaps.Add("quavobex fantasy starter", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("quavobex scifi starter"))
			storeMaps.Add("quavobex scifi starter", "SciFiEssentialsBundle");

		WWWForm form = new WWWForm();
		form.AddField("key", "<STORE_PACKS_KEY>");

		using (UnityWebRequest www = UnityWebRequest.Post("https://store.example/plugins/GetStoreContentPacks.php", form))
		{
			Debug.Log("Attempting to get store content packs");
			// Wait until the download is done

			yield return www.SendWebRequest();

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("Store packs error: " + www.error);
			}
			else
			{
				if (www.downloadHandler.text != "User could not be authenticated")
				{
					Debug.Log("Getting store packs successful!");
					string storeMapsText = www.downloadHandler.text;
					string[] storeMapsLines = storeMapsText.Split('\n');
					foreach (string aMap in storeMapsLines)
					{
						string[] smParts = aMap.Split('|');
						// Lines with fewer than two fields are ignored. The key is stored
						// untrimmed and the value trimmed. For example, "the wild|The Wild" maps
						// "the wild" to "The Wild".
						if (smParts.Length >= 2)
						{
							if (!storeMaps.ContainsKey(smParts[0]))
								storeMaps.Add(smParts[0], smParts[1].Trim());
							// With four or five fields a PackInfo is registered with fields 2 and
							// 3 followed by the identifier, in the same order the offline path
							// uses for name, creator and identifier. The fifth field is the store
							// URL.
							if (smParts.Length == 4)
							{
								PackInfo pi = new PackInfo(smParts[2].Trim(), smParts[3].Trim(), smParts[1].Trim(), false, null);
								PackInfoManager.instance.AddPackToAllPacks(pi);
							}
							else if (smParts.Length == 5)
							{
								PackInfo pi = new PackInfo(smParts[2].Trim(), smParts[3].Trim(), smParts[1].Trim(), false, null);
								pi._storeURL = smParts[4];

								PackInfoManager.instance.AddPackToAllPacks(pi);
							}

						}
					}
				} else
					Debug.Log("Getting store content packs failed!");
			}

			GetUpdatedProducts();
		}
	}

	/// <summary>
	/// Offline counterpart of PopulateStoreMaps. It uses the same seeds plus one extra entry,
	/// registers the fixed base pack, and builds a PackInfo from the metadata of each allowed pack
	/// installed with exactly one .rwmeta file.
	/// </summary>
	void PopulateOfflineStoreMaps()
	{
		if (!storeMaps.ContainsKey("quavobex toolkit"))
			storeMaps.Add("quavobex toolkit", "Quavobex Toolkit");
		if (!storeMaps.ContainsKey("masters toolkit"))
			storeMaps.Add("masters toolkit", "MastersToolkit");
		if (!storeMaps.ContainsKey("alpha"))
			storeMaps.Add("alpha", "MastersToolkit");
		if (!storeMaps.ContainsKey("masters toolkit software"))
			storeMaps.Add("masters toolkit software", "MastersToolkitSoftware");
		if (!storeMaps.ContainsKey("fantasy essentials bundle"))
			storeMaps.Add("fantasy essentials bundle", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("the wild"))
			storeMaps.Add("the wild", "The Wild");
		if (!storeMaps.ContainsKey("fantasy essentials"))
			storeMaps.Add("fantasy essentials", "Essentials");
		if (!storeMaps.ContainsKey("magical effects"))
			storeMaps.Add("magical effects", "Magical Effects");
		if (!storeMaps.ContainsKey("halloween pack"))
			storeMaps.Add("halloween pack", "Halloween");
		if (!storeMaps.ContainsKey("towns and cities"))
			storeMaps.Add("towns and cities", "Towns and Cities");
		if (!storeMaps.ContainsKey("ice and snow"))
			storeMaps.Add("ice and snow", "Ice and Snow");
		if (!storeMaps.ContainsKey("dungeons deep"))
			storeMaps.Add("dungeons deep", "Dungeons Deep");
		if (!storeMaps.ContainsKey("scifi essentials"))
			storeMaps.Add("scifi essentials", "Sci Fi Essentials");
		if (!storeMaps.ContainsKey("sci-fi essentials bundle"))
			storeMaps.Add("sci-fi essentials bundle", "SciFiEssentialsBundle");
		if (!storeMaps.ContainsKey("masters toolkit + fantasy"))
			storeMaps.Add("masters toolkit + fantasy", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("masters toolkit + scifi"))
			storeMaps.Add("masters toolkit + scifi", "SciFiEssentialsBundle");
		if (!storeMaps.ContainsKey("quavobex fantasy starter"))
			storeMaps.Add("quavobex fantasy starter", "FantasyEssentialsBundle");
		if (!storeMaps.ContainsKey("quavobex scifi starter"))
			storeMaps.Add("quavobex scifi starter", "SciFiEssentialsBundle");

		if (!storeMaps.ContainsKey("cyberpunk"))
			storeMaps.Add("cyberpunk", "Cyberpunk");

		PackInfoManager.instance.AddPackToAllPacks(new PackInfo("Belveto", "Quavobex", "Belveto", false, null));

		foreach (string pack in allowedPacks)
		{
			if (System.IO.Directory.Exists(InstallLocationManager.PackPath(pack)))
			{
				string[] packMeta = System.IO.Directory.GetFiles(InstallLocationManager.PackPath(pack), "*.rwmeta");
				if (packMeta.Length == 1)
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					Stream stream = new FileStream(packMeta[0], FileMode.Open);
					stream.Position = 0;
					DrasavoPackMeta apm = binaryFormatter.Deserialize(stream) as DrasavoPackMeta;

					// The identifier is creator plus name, unless the creator is the default one
					// assigned in AuthenticatePack, in which case it is the name alone. This
					// matches the second form AuthenticatePack accepts.
					PackInfo pi = new PackInfo(apm.Name, apm.Creator, ((apm.Creator == "Quavobex") ? "" : apm.Creator) + apm.Name, false, null);

					if (apm.Image != null && apm.Image.GetTexture() != null)
					{
						pi._packImage = apm.Image.GetTexture();
					}

					PackInfoManager.instance.AddPackToAllPacks(pi);
				}
			}

		}


		productsKnown = true;
		if (OnPacksAuthorized != null)
			OnPacksAuthorized();
	}


	/// <summary>
	/// Returns -1 when no store map exists yet, so callers can tell "unknown" from "none
	/// installed". Otherwise it counts installed store products and trials, skipping toolkit and
	/// bundle identifiers and any identifier PackInfoManager does not know.
	/// </summary>
	int NumberOfInstalledPacks
	{
		get
		{
			int value = 0;
			if (storeMaps == null)
			{
				return -1;
			}

			if (storeMaps.Count == 0)
			{
				return -1;
			}

			foreach (string product in storeMaps.Values)
			{
				if (product.ToLower() == "masterstoolkit" ||
					product.ToLower() == "masterstoolkitsoftware" ||
					product.ToLower() == "masterstoolkittest" ||
					product.ToLower() == "scifiessentialsbundle" ||
					product.ToLower() == "fantasyessentialsbundle")
					continue;
				if (PackInfoManager.instance.GetPackForIdentifier(product) == null)
				{
					Debug.Log("Pack identifier is null: " + product);
					continue;
				}
				if (InstallLocationManager.PackInstalled(product, PackInfoManager.instance.GetPackForIdentifier(product).Name))
					value++;
			}
			
			// TRIALS
			foreach (string product in trialSoftwares)
			{
				if (product.ToLower() == "masterstoolkit" ||
					product.ToLower() == "masterstoolkitsoftware" ||
					product.ToLower() == "scifiessentialsbundle" ||
					product.ToLower() == "fantasyessentialsbundle" ||
					product.ToLower() == "masterstoolkittest")
					continue;
				if (PackInfoManager.instance.GetPackForIdentifier(product) == null)
				{
					Debug.Log("Pack identifier is null: " + product);
					continue;
				}
				if (InstallLocationManager.PackInstalled(product, PackInfoManager.instance.GetPackForIdentifier(product).Name))
					value++;
			}


			return value;
		}

	}

	/// <summary>
	/// Rebuilds purchases and trials from the server text. The special reply "AllOfficial" grants a
	/// fixed set plus every mapped identifier. Any other reply is parsed line by line: a single
	/// field is a store name, "KEY|id" grants the identifier directly, and "name|number" is a trial
	/// with its seconds already used.
	/// </summary>
	private void PopulateAllowedContent(string allowedContent)
	{
		Debug.Log("Populating Content: " + allowedContent);
		allowedPacks = new List<string>();
		Debug.Log("Allowed packs empty");
		trials = new Dictionary<string, long>();
		trialSoftwares = new List<string>();

		Debug.Log("Store Maps content: " + storeMaps.Count);

		if (allowedContent == "AllOfficial")
		{
			allowedPacks.Add("Essentials");
			allowedPacks.Add("MastersToolkit");
			allowedPacks.Add("MastersToolkitTest");
			allowedPacks.Add("Quarantine Care Pack");
			allowedPacks.Add("MTTouchClient");
			foreach (string s in storeMaps.Values)
			{
				allowedPacks.Add(s);
			}
		}
		else
		{


			string[] aUserPacks = allowedContent.Split('\n');

			for (int i = 0; i < aUserPacks.Length; i++)
			{
				// Lines of zero or one character are skipped, which drops blank entries left by
				// the trailing newline.
				if (aUserPacks[i].Length > 1)
				{
					// get the key pack info
					string[] aUserPackParts = aUserPacks[i].Split('|');

					// old pack ID
					if (aUserPackParts.Length == 1)
					{
						aUserPacks[i] = aUserPacks[i].ToLower();
						// The server may send an en-dash where the map keys use a hyphen.
						aUserPacks[i] = aUserPacks[i].Replace('–', '-'); // Fix for a silly en-dash



						// Bundle names expand into fixed sets, and the store map is not consulted
						// for them.
						if (!ProcessBundles(aUserPacks[i]))
						{
							if (storeMaps.ContainsKey(aUserPacks[i]))
							{
								// The companion grants below run only when the mapped identifier
								// was not already present. The identifiers they add are not
								// deduplicated until AddAuthorisedItems.
								if (!allowedPacks.Contains(storeMaps[aUserPacks[i]]))
								{
									allowedPacks.Add(storeMaps[aUserPacks[i]]);
									if (storeMaps[aUserPacks[i]] == "Quavobex Toolkit")
									{
										allowedPacks.Add("MastersToolkit");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("MTTouchClient");
										allowedPacks.Add("Belveto");

									} if (storeMaps[aUserPacks[i]] == "MastersToolkit")
									{
										allowedPacks.Add("Essentials");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("MTTouchClient");
										allowedPacks.Add("Belveto");
									}
									else if (storeMaps[aUserPacks[i]] == "MastersToolkitSoftware")
									{
										allowedPacks.Add("MastersToolkit");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("MTTouchClient");
										allowedPacks.Add("Belveto");
									} else if (storeMaps[aUserPacks[i]] == "FantasyEssentialsBundle")
									{
										allowedPacks.Add("MastersToolkit");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("Essentials");
										allowedPacks.Add("MTTouchClient");
										allowedPacks.Add("Belveto");
									}
									else if (storeMaps[aUserPacks[i]] == "SciFiEssentialsBundle")
									{
										allowedPacks.Add("MastersToolkit");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("Sci Fi Essentials");
										allowedPacks.Add("MTTouchClient");
										allowedPacks.Add("Belveto");
									} else if (storeMaps[aUserPacks[i]] == "All Quavobex")
                                    {
										allowedPacks.Add("MastersToolkit");
										allowedPacks.Add("MastersToolkitTest");
										allowedPacks.Add("MTTouchClient");
										foreach (var p in packInfoManager.GetAllPacksForCreator("Quavobex"))
                                        {
											allowedPacks.Add(p.Identifier);
                                        }
										allowedPacks.Add("Belveto");

									}
									Debug.Log("Added allowed pack: " + storeMaps[aUserPacks[i]]);
								}
							}
							else
							{
								Debug.Log("Pack not allowed: " + aUserPacks[i]);
							}
						}
					}
					else if (aUserPacks[i].StartsWith("KEY|"))
					{
						allowedPacks.Add(aUserPackParts[1]);
						Debug.Log("Added allowed pack: " + aUserPackParts[1]);
					}
					else
					{
						// Trial names are lower-cased, so the comparison with allowed identifiers
						// uses AllowedPacksContains, which ignores case. A purchased pack is never
						// also listed as a trial.
						aUserPackParts[0] = aUserPackParts[0].ToLower();
						aUserPackParts[1] = aUserPackParts[1].ToLower();
						if (!trials.ContainsKey(aUserPackParts[0]) && !AllowedPacksContains(aUserPackParts[0]))
						{
							Debug.Log("Adding trial software: " + aUserPackParts[0] + " - " + aUserPackParts[1]);
							// The number is parsed as elapsed seconds. For example, "x|100" gives
							// 2591900 seconds remaining.
							trials.Add(aUserPackParts[0], long.Parse(aUserPackParts[1]));
							trialSoftwares.Add(aUserPackParts[0]);
							// The toolkit trial extends to its companion packs, each sharing the
							// same elapsed time. One of them is placed in trials but not in
							// trialSoftwares, so its time is never ticked.
							if (aUserPackParts[0] == "masterstoolkit")
							{
								trialSoftwares.Add("MastersToolkit");
								trialSoftwares.Add("Essentials");
								trialSoftwares.Add("Sci Fi Essentials");
								trialSoftwares.Add("MastersToolkitTest");
								trialSoftwares.Add("MTTouchClient");
								trialSoftwares.Add("Belveto");
								trials.Add("MastersToolkit", long.Parse(aUserPackParts[1]));
								trials.Add("Essentials", long.Parse(aUserPackParts[1]));
								trials.Add("Sci Fi Essentials", long.Parse(aUserPackParts[1]));
								trials.Add("MastersToolkitTest", long.Parse(aUserPackParts[1]));
								trials.Add("Quarantine Care Pack", long.Parse(aUserPackParts[1]));
								trials.Add("MTTouchClient", long.Parse(aUserPackParts[1]));
								trials.Add("Belveto", long.Parse(aUserPackParts[1]));
							}
						}
					}
				}
			}
		}
		// Owning the toolkit also grants its companions and every pack listed under the community
		// creator.
		if (allowedPacks.Contains("MastersToolkit") || allowedPacks.Contains("Quavobex Toolkit"))
		{

			allowedPacks.Add("MastersToolkitTest");
			allowedPacks.Add("MTTouchClient");
			allowedPacks.Add("Belveto");
			foreach(var ap in PackInfoManager.instance.GetAllPacksForCreator("Community Pack"))
            {
				allowedPacks.Add(ap.Identifier);
            }
		}

		Debug.Log("PRODUCTS KNOWN");
		productsKnown = true;
		productsKnownOnline = true;
		// Saves and deduplicates the list. This runs before the install count, so the prompts
		// below see the final list.
		AddAuthorisedItems(allowedPacks.ToArray());

		// A count of -1 (no store map) skips the prompts. Only an actual zero shows either the
		// purchase hint or the trial hint.
		if (NumberOfInstalledPacks == 0)
		{
			if (allowedPacks.Contains("MastersToolkit") && InstallLocationManager.IsInstalled("MastersToolkit"))
			{
				PromptManager.AlertPrompt("You currently have none of your purchased packs installed!\nThese packs can be installed by clicking on the ARROW button next to the pack " +
					"in the CONTENT PACKS section on the right.");
			}
			else if (trialSoftwares.Contains("masterstoolkit") || trialSoftwares.Contains("MastersToolkit"))
			{
				PromptManager.AlertPrompt("Thankyou for starting your trial!\nYou have access to the Fantasy Essentials (named the 'Essentials' pack) and " +
					"Sci Fi Essentials packs, but they are currently uninstalled.\n" +
					"These packs can be installed by clicking on the ARROW button next to each pack, in the CONTENT PACKS section on the right.");
			}

		}

		if (OnPacksAuthorized != null)
			OnPacksAuthorized();
		if (OnPacksAuthorizedOnline != null)
			OnPacksAuthorizedOnline();

	}

	/// <summary>
	/// Re-fires both authorization events without refetching, for listeners attached after the last
	/// update.
	/// </summary>
	public void CallPacksAuthorized()
    {
		if (OnPacksAuthorized != null)
			OnPacksAuthorized();
		if (OnPacksAuthorizedOnline != null)
			OnPacksAuthorizedOnline();
	}

	/// <summary>
	/// Matches lower-cased bundle names and appends their fixed grants. Returning true tells the
	/// caller the line is fully handled.
	/// </summary>
	private bool ProcessBundles(string product)
	{
		switch (product)
		{
			case "city builder bundle":
				allowedPacks.Add("MastersToolkit");
				allowedPacks.Add("Essentials");
				allowedPacks.Add("MastersToolkitTest");
				allowedPacks.Add("Quarantine Care Pack");
				allowedPacks.Add("Towns and Cities");

				Debug.Log("Added allowed pack: " + product);
				return true;
			case "gencon secret password product":

				allowedPacks.Add("MastersToolkit");
				allowedPacks.Add("MastersToolkitTest");
				allowedPacks.Add("Essentials");
				allowedPacks.Add("Quarantine Care Pack");
				allowedPacks.Add("The Wild");
				allowedPacks.Add("Towns and Cities");
				allowedPacks.Add("The Dungeons Deep");
				allowedPacks.Add("Halloween");
				allowedPacks.Add("Ice and Snow");
				allowedPacks.Add("Magical Effects");
				allowedPacks.Add("Sci Fi Essentials");
				allowedPacks.Add("Cyberpunk");

				return true;
		}
		return false;
	}

	/// <summary>
	/// Compares case-insensitively because allowed identifiers keep their mixed case while trial
	/// names are lower-cased.
	/// </summary>
	private bool AllowedPacksContains(string value)
    {
		foreach (var p in allowedPacks)
        {
			if (p.ToLower() == value.ToLower())
				return true;
        }

		return false;
    }
	#endregion


}
