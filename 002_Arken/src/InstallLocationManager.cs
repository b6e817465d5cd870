/*
 * Works out, stores and checks the install folders for the launcher's companion programs, the
 * shared data folder, packs and a temp folder. Awake builds default paths as siblings of the
 * launcher folder and lets any value saved in PlayerPrefs under "<key>Path" override them. It then
 * raises OnSoftwareInstalled for each program whose executable it finds and deletes the saved key
 * for each one it does not. The static setters append a trailing slash, update the in-memory path
 * and write it to PlayerPrefs. Choosing a location takes two calls: SetProposedInstallPath stores
 * a path, then ConfirmInstallPath creates it and hands it to the matching setter. Most static
 * members read state that only Awake fills, so Awake must run before them.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class InstallLocationManager : MonoBehaviour 
{
	/// <summary>
	/// Maps a program key to its install folder; Awake adds "MastersToolkit", "MastersToolkitTest",
	/// "MTTouchClient" and "Temp".
	/// </summary>
	static Dictionary<string, string> _softwarePaths;
	static string _packsBasePath;
	static string _quavobexDataPath;
	static string _launcherPatcherExePath;
	static string _tempPath;
	/// <summary>
	/// Awake sets this from Application.dataPath, and LauncherPath takes its parent, so every path
	/// built from LauncherPath needs Awake to have run.
	/// </summary>
	static string dataPath = "";
	List<string> installedItems;
	/// <summary>
	/// Awake raises this with the key of each installed program, so listeners must subscribe before
	/// this component wakes.
	/// </summary>
	public static StringEvent OnSoftwareInstalled;
	void Awake()
    {
		try {
			dataPath = Application.dataPath;
			
			proposedPath = "";
			
			_softwarePaths = new Dictionary<string, string>();
			// The trims remove the trailing separator from LauncherPath, so GetParent returns the
			// folder above the launcher and these defaults become sibling folders of the launcher.
			_softwarePaths.Add("MastersToolkit", Directory.GetParent(LauncherPath.TrimEnd('/').TrimEnd('\\')).FullName + "/MastersToolkit/");
			_softwarePaths.Add("MastersToolkitTest", Directory.GetParent(LauncherPath.TrimEnd('/').TrimEnd('\\')).FullName + "/MastersToolkitTest/");
			_softwarePaths.Add("MTTouchClient", Directory.GetParent(LauncherPath.TrimEnd('/').TrimEnd('\\')).FullName + "/MTTouchClient/");
			_softwarePaths.Add("Temp", LauncherPath.TrimEnd('/').TrimEnd('\\') + "/Temp/");
			
			// Keys are copied into a list first because the loop below assigns into
			// _softwarePaths, and a Dictionary may throw if it changes while its Keys are being
			// enumerated.
			List<string> keys = new List<string>();
			foreach (string key in _softwarePaths.Keys) {
				keys.Add(key);
			}
			foreach (string key in keys) {
				if (PlayerPrefs.HasKey(key + "Path")) {
					_softwarePaths[key] = PlayerPrefs.GetString(key + "Path");
				}

				// IsInstalled checks the path just loaded, so a saved path whose executable is
				// gone loses its PlayerPrefs key, while the dictionary keeps that path for this
				// session.
				if (IsInstalled(key)) {
					if (OnSoftwareInstalled != null) {
						OnSoftwareInstalled(key);
					}
				}
                else
                {
					PlayerPrefs.DeleteKey(key + "Path");
					PlayerPrefs.Save();
				}
			}
			
			// The data folder defaults to a sibling "QuavobexData" folder, and a saved
			// "QuavobexDataPath" replaces that default.
			_quavobexDataPath = Directory.GetParent(LauncherPath.TrimEnd('/').TrimEnd('\\')).FullName + "/QuavobexData/";
			if (PlayerPrefs.HasKey("QuavobexDataPath"))
				_quavobexDataPath = PlayerPrefs.GetString("QuavobexDataPath");
			
			if (PlayerPrefs.HasKey("PacksPath"))
				_packsBasePath = PlayerPrefs.GetString("PacksPath");
			
			// Packs fall back to a "Packs" subfolder of the data folder. Reading QuavobexDataPath
			// here creates that folder, or resets the path to the default if creating it fails.
			if (string.IsNullOrEmpty(_packsBasePath))
				_packsBasePath = QuavobexDataPath + "/Packs/";
			
			// _tempPath is set only here and only while it is still empty, so a value from an
			// earlier Awake in the same process is kept.
			if (string.IsNullOrEmpty(_tempPath))
				_tempPath = LauncherPath.TrimEnd('/').TrimEnd('\\') + "/Temp/";
			
			// The data path is saved even when it has not changed, and both toolkit configs
			// receive it as "datapath".
			PlayerPrefs.SetString("QuavobexDataPath", _quavobexDataPath);
			PlayerPrefs.Save();
			
			ConfigFileManager.SetConfigVariable("MastersToolkit", "datapath", _quavobexDataPath);
			ConfigFileManager.SetConfigVariable("MastersToolkitTest", "datapath", _quavobexDataPath);
        }
        catch (System.Exception exception)
        {
			throw exception;
        }
	}
	
	/// <summary>
	/// Returns the dictionary's keys, including "Temp", in enumeration order.
	/// </summary>
	public static List<string> SoftwareList() {
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, string> p in _softwarePaths)
			list.Add(p.Key);
		
		return list;
	}

	public static string MastersToolkitPath        
    {
		get
        {
			if (_softwarePaths.ContainsKey("MastersToolkit"))
				return _softwarePaths["MastersToolkit"];
			return "";
		}
		set {
			string v = value;
			// An empty value throws IndexOutOfRangeException, because the last character is read
			// before anything else. A value without a trailing separator gets "/", so "D:/Tools"
			// becomes "D:/Tools/".
			if (v[v.Length - 1] != '/' && v[v.Length - 1] != '\\')
				v = v + "/";
			if (_softwarePaths.ContainsKey("MastersToolkit"))
				_softwarePaths["MastersToolkit"] = v;
			else
				_softwarePaths.Add("MastersToolkit", v);
			
			PlayerPrefs.SetString("MastersToolkitPath", v);
			PlayerPrefs.Save();
		}
	}
	public static string MastersToolkitTestPath        
    {
		get
        {
			if (_softwarePaths.ContainsKey("MastersToolkitTest"))
				return _softwarePaths["MastersToolkitTest"];
			return "";
		}
		set {
			string v = value;
			if (v[v.Length - 1] != '/' && v[v.Length - 1] != '\\')
				v = v + "/";
			if (_softwarePaths.ContainsKey("MastersToolkitTest"))
				_softwarePaths["MastersToolkitTest"] = v;
			else
				_softwarePaths.Add("MastersToolkitTest", v);
			
			PlayerPrefs.SetString("MastersToolkitTestPath", v);
			PlayerPrefs.Save();
		}
	}
	public static string MTTouchClientPath        
    {
		get
        {
			if (_softwarePaths.ContainsKey("MTTouchClient"))
				return _softwarePaths["MTTouchClient"];
			return "";
		}
		set {
			string v = value;
			if (v[v.Length - 1] != '/' && v[v.Length - 1] != '\\')
				v = v + "/";
			if (_softwarePaths.ContainsKey("MTTouchClient"))
				_softwarePaths["MTTouchClient"] = v;
			else
				_softwarePaths.Add("MTTouchClient", v);
			
			PlayerPrefs.SetString("MTTouchClientPath", v);
			PlayerPrefs.Save();
		}
	}
	
	public static string PacksBasePath        
    {
		get
        {
			// Reading this property creates the packs folder if it is missing, so a plain read can
			// touch the disk and throw.
			if (!Directory.Exists(_packsBasePath))
				Directory.CreateDirectory(_packsBasePath);
			return _packsBasePath;
		}
		set {
			string v = value;
			if (v[v.Length - 1] != '/' && v[v.Length - 1] != '\\')
				v = v + "/";
			
			_packsBasePath = v;
			PlayerPrefs.SetString("PacksPath", _packsBasePath);
		}
	}
	
	public static string QuavobexDataPath
    {
		get
        {
			// If the stored data folder cannot be created, the path falls back to the default
			// sibling folder and that is saved. The fallback folder itself is not created here.
			try
            {
				if (!Directory.Exists(_quavobexDataPath))
					Directory.CreateDirectory(_quavobexDataPath);
			}
            catch
            {
				_quavobexDataPath = Directory.GetParent(LauncherPath.TrimEnd('/').TrimEnd('\\')).FullName + "/QuavobexData/";
				// Backslashes become forward slashes, then doubled slashes collapse, e.g.
				// "C:\Games\\QuavobexData/" becomes "C:/Games/QuavobexData/"; a network share's leading "//" stays.
				_quavobexDataPath = _quavobexDataPath.Replace('\\', '/');
				_quavobexDataPath = (_quavobexDataPath.StartsWith("//") ? "/" : "") + _quavobexDataPath.Replace("//", "/");
				PlayerPrefs.SetString("QuavobexDataPath", _quavobexDataPath);
			}
			return _quavobexDataPath;
		}
		set {
			string v = value;
			// Separators are normalised the same way as in the getter's fallback, and both toolkit
			// configs are updated to the new folder.
			if (v[v.Length - 1] != '/' && v[v.Length - 1] != '\\')
				v = v + "/";
			_quavobexDataPath = v.Replace('\\', '/');
			_quavobexDataPath = (_quavobexDataPath.StartsWith("//") ? "/" : "") + _quavobexDataPath.Replace("//", "/");
			
			PlayerPrefs.SetString("QuavobexDataPath", _quavobexDataPath);
			
			ConfigFileManager.SetConfigVariable("MastersToolkit", "datapath", _quavobexDataPath);
			ConfigFileManager.SetConfigVariable("MastersToolkitTest", "datapath", _quavobexDataPath);
		}
	}
	
	public static string TempPath
	{
		get {
			if (!Directory.Exists(_tempPath))
				Directory.CreateDirectory(_tempPath);
			return _tempPath;
		}
	}
	
	/// <summary>
	/// Throws KeyNotFoundException for a name that is not in the dictionary, whereas GetPath falls
	/// back to a pack path.
	/// </summary>
	public static string SoftwarePath(string software) {
		return _softwarePaths[software];
	}
	public static string LauncherPath
    {
		get
        {
			// Returns the parent of the game data folder with "/" added; for example,
			// ".../Launcher/Launcher_Data" gives ".../Launcher/".
			return Directory.GetParent(dataPath).FullName + "/";
		}
	}
	public static string PackPath(string pack) {
		// Built from the data-folder field rather than PacksBasePath, so a packs location set
		// through PacksBasePath does not affect this result, and no folder is created.
		return _quavobexDataPath + "/Packs/" + pack + "/";
	}
	
	public static string LauncherPatcherPath
	{
		get
        {
			return LauncherPath + "LauncherPatcher/";
		}
	}

	public static bool PacksExist ()
	{
		// Throws DirectoryNotFoundException if the packs folder is missing; reading PacksBasePath
		// first would create it.
		if (Directory.GetDirectories(_packsBasePath).Length == 0)
		{
			return false;
		}
		return true;
	}

	public static string GetPath(string software)
    {
		switch (software)
        {
			case "QuavobexLauncher":
			case "Launcher":
				return LauncherPath;
			case "MastersToolkit":
				return MastersToolkitPath;
			case "MastersToolkitTest":
				return MastersToolkitTestPath;
			case "MTTouchClient":
				return MTTouchClientPath;
			case "LauncherPatcher":
				return LauncherPatcherPath;
			case "QuavobexDataPath":
				return QuavobexDataPath;
			// Any unrecognised name is treated as a pack identifier, so "SomePack" resolves to
			// PackPath("SomePack").
			default:
				return PackPath(software);
		}
	}
	
	public static bool PackInstalled(string identifier, string packName) {
		return File.Exists(PackPath(identifier) + packName + ".rwmeta");
	}
	public static bool IsInstalled(string software)
    {
		if (software == "QuavobexLauncher")
			return true;
		
		if (software == "LauncherPatcher")
			return File.Exists(LauncherPath + "LauncherPatcher/version") && File.Exists(LauncherPath + "LauncherPatcher/LauncherPatcher.exe");
		
		if (!_softwarePaths.ContainsKey(software))
			return false;
		
		if (string.IsNullOrEmpty(_softwarePaths[software]))
			return false;
		
		// A program counts as installed when "<folder><name>.exe" exists. MastersToolkitTest looks
		// for "MastersToolkit.exe" in its own folder.
		return File.Exists(_softwarePaths[software] + (software == "MastersToolkitTest" ? "MastersToolkit" : software) + ".exe");
	}

	public static string OldToolkitPath
	{
		get
		{
			// LauncherPath already ends in "/", so this path contains a doubled slash before
			// "MastersToolkit".
			return LauncherPath + "/MastersToolkit/";
		}
	}

	public static string OldToolkitPathOSX
	{
		get
		{
			return "/Applications/MastersToolkit/";
		}
	}

	public static bool OldToolkitInstalled
	{
		get
		{
			return File.Exists(LauncherPath + "/MastersToolkit/MastersToolkit.exe");
		}
	}
	public static bool OldToolkitInstalledOSX
	{
		get
		{
			return Directory.Exists("/Applications/MastersToolkit");
		}
	}

	/// <summary>
	/// Holds the path given to SetProposedInstallPath until ConfirmInstallPath applies it; Awake
	/// resets it to empty.
	/// </summary>
	static string proposedPath;
		
	public static void SetProposedInstallPath(string path)
	{
		Debug.Log("Setting proposed path: " + path);
		proposedPath = path;
	}
	/// <summary>
	/// Creates the proposed folder, then passes it to the matching setter; "QuavobexPacks" maps to
	/// PacksBasePath. An unrecognised name still creates the folder but assigns it nowhere, and an
	/// empty proposed path makes CreateDirectory throw.
	/// </summary>
	public static void ConfirmInstallPath(string software)
    {
		if (!Directory.Exists(proposedPath))
			Directory.CreateDirectory(proposedPath);
		
		if (software == "MastersToolkit")
			MastersToolkitPath = proposedPath;
		else if (software == "MastersToolkitTest")
			MastersToolkitTestPath = proposedPath;
		else if (software == "QuavobexPacks")
			PacksBasePath = proposedPath;
		else if (software == "QuavobexDataPath")
			QuavobexDataPath = proposedPath;
		else if (software == "MTTouchClient")
			MTTouchClientPath = proposedPath;
		
		Debug.Log("Install path for " + software + " confirmed: " + proposedPath);
	}
}
