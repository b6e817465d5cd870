/*
 * Keeps a process-wide library of content-pack metadata and loaded content files in static
 * collections, which this MonoBehaviour and background loader threads share. Initialize must run
 * first: it creates the collections, reads the one .rwmeta in each pack folder, and applies each
 * pack's enabled flag from the config file. GetContentForType starts threads that walk a type's
 * folders and filter files through ContentIsAllowed, ContentInCorrectLocation and
 * ContentHasAssociatedFile. Those threads queue the results in _loadedContent, and Update then
 * moves them into the per-type and starred lists and raises OnContentLoaded. Edits, moves and
 * deletions keep the caches in step through ContentChanged, FileAdded, FileRemoved and
 * ContentDeleted, while one-time upgrade routines, gated by config flags, migrate legacy worlds,
 * notes, maps and audio.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;


/// <summary>
/// Delegate signatures for events, named after the argument types they carry; the library's own
/// events below use only VoidEvent, StringEvent, StringStringEvent, DrasavoTilePresetBaseEvent and
/// ContentItemEvent.
/// </summary>
public delegate void VoidEvent();
public delegate void StringEvent(string s);
public delegate void IntEvent(int i);
public delegate void FloatEvent(float f);
public delegate void BoolEvent(bool b);
public delegate void IntIntEvent(int i, int j);
public delegate void IntFloatEvent(int i, float f);
public delegate void StringStringEvent(string s, string t);
public delegate void StringBoolEvent(string s, bool b);
public delegate void StringIntEvent(string s, int i);
public delegate void Vector3Event(Vector3 v);
public delegate void ColorEvent(Color c);
public delegate void DrasavoTilePresetBaseEvent(DrasavoTilePresetBase atpb);
public delegate void ContentItemEvent(ContentItem content);
public delegate void LongEvent(long l);
public delegate void FloatIntEvent(float f, int i);
public delegate void StringFloatEvent(string s, float f);
public delegate void StringLongEvent(string s, long l);
public delegate void StringBoolStringEvent(string s, bool b, string t);
public delegate void StringStringStringEvent(string s, string t, string u);
public delegate void StringColorEvent(string s, Color c);
public delegate void Vector2Event(Vector2 v);
public delegate void Vector2FloatIntEvent(Vector2 v, float f, int i);
public delegate void RectEvent(Rect r);
public delegate void GameObjectEvent(GameObject go);
public delegate void GameObjectStringEvent(GameObject go, string s);
public delegate void ContentItemIntEvent(ContentItem content, int i);
public delegate void ContentItemListEvent(List<ContentItem> contents);
public delegate void StringContentItemEvent(string s, ContentItem content);
public delegate void RightClickPropertyEvent(RightClickProperty property);
public delegate void DrasavoWindowEvent(DrasavoWindow window);
public delegate void DrasavoImageEvent(DrasavoImage image);
public delegate void DrasavoPackMetaEvent(DrasavoPackMeta meta);
public delegate void PackInfoArrayEvent(PackInfo[] packs);
public delegate void ArkenAudioTrackEvent(AudioTrack track);
public delegate void AmbiencePresetTrackEvent(AmbiencePreset preset, ContentItem track);
public delegate void SyrinscapeSoundsetEvent(SyrinscapeSoundset soundset);
public delegate void SyrinscapeMoodEvent(SyrinscapeMood mood);
public delegate void SyrinscapeElementEvent(SyrinscapeElement element);
public delegate void DrasavoMapUpgradeEvent(DrasavoMapUpgrade map);
public delegate void MapBookmarkEvent(MapBookmark bookmark);
public delegate void MapTilePreseListEvent(List<DrasavoTilePresetBase> presets);
public delegate void ObjectEffectEvent(ObjectEffectBase effect);
public delegate void ArkenNoteFieldEvent(ArkenNoteField field);
public delegate void DrasavoNoteEvent(DrasavoNote note);
public delegate void CampaignEvent(Campaign campaign);

/// <summary>
/// Singleton Class
/// A singleton that stores a load of static content
/// For use in all sorts of places
/// </summary>
public class DrasavoLibraryUpgrade : MonoBehaviour {

    /// <summary>
    /// Events
    /// ------
    /// Used to invoke certain events and notify other objects about changes within the Library
    /// </summary>
    #region Events

    /// <summary>
    /// Notifies when a new pack is added and the label can be twinkled
    /// </summary>
    public static event VoidEvent OnNewPackAdded;

    /// <summary>
    /// Occurs when the content packs change.
    /// </summary>
    public static event VoidEvent OnContentPacksChanged;

    /// <summary>
    /// Occurs when there is a content load error.
    /// </summary>
    public static event StringEvent OnContentLoadError;

    /// <summary>
    /// Occurs when there is a content load information.
    /// </summary>
    public static event StringEvent OnContentLoadMessage;


    /// <summary>
    /// Occurs when a Content Pack is begun to be loaded from-disk.
    /// </summary>
    public static event StringEvent OnLoadingPack;

    /// <summary>
    /// OnAllPacksLoaded
    /// ----------------
    /// 
    /// From the heading.  Used to refresh various levels of the UI to reflect various changes in the Asset Library
    /// Anything that is not time dependent, but displays Pack information dynamically can use this invoke
    /// That will keep it open to other projects with future updates to the toolkit
    /// 
    /// </summary>
	public static event VoidEvent OnAllPacksLoaded;

    /// <summary>
    /// Occurs when the cartographer presets are re loaded
    /// </summary>
    public static event VoidEvent OnCartographerPresetsReLoaded;

    /// <summary>
    /// Occurs when the enabled packs change
    /// </summary>
    public static event VoidEvent OnEnabledPacksChanged;

    /// <summary>
    /// Occurs when an enabled pack changes
    /// </summary>
    public static event StringStringEvent OnEnabledPackChanged;

    /// <summary>
    /// Called when a tile is imported and the maximum size is calculated
    /// </summary>
    public static event DrasavoTilePresetBaseEvent OnTileImported;

    /// <summary>
    /// Called when content is loaded
    /// </summary>
    public static event ContentItemEvent OnContentLoaded;

    #endregion



    /// <summary>
    /// Private Variables
    /// -----------------
    /// </summary>
    #region Private Variables

    static List<DrasavoPackMeta> _packMeta;

    /// <summary>
    /// Subset of _packMeta whose enabled config flag is set; it holds the same instances that
    /// LoadPackMetas created and changes only through SetPackEnabled and SetPackDisabled. AllPacks
    /// returns this list itself when unsorted, so a caller that edits the result edits library
    /// state.
    /// </summary>
    static List<DrasavoPackMeta> _enabledPacks;

    /// <summary>
    /// Per-type content lists. Most keys come from RealContentType, but FileAdded keys by the
    /// object's lower-case .NET type name, which is why FileRemoved checks both. The inner lists
    /// are not locked, so only the main thread should change them.
    /// </summary>
    static ConcurrentDictionary<string, List<ContentItem>> _allContent; //Temp holding content 

    /// <summary>
    /// Hand-off queue: loader threads add to it under a lock, and Update on the main thread drains
    /// it under the same lock.
    /// </summary>
    static List<ContentItem> _loadedContent;

    /// <summary>
    /// Cache from forward-slash file path to the deserialized object (sometimes a ContentItem);
    /// loader threads skip paths already present, so an entry here stops a file from being
    /// reloaded.
    /// </summary>
    static ConcurrentDictionary<string, object> _loadedFiles;
    /// <summary>
    /// Paths handed out by GetContentForFilepath; FileOpened tests against this list with an exact
    /// string match.
    /// </summary>
    static List<string> _openedFiles;

    /// <summary>
    /// Directory path (forward slashes, trailing slash) to the file paths registered from it; every
    /// change to an inner list happens inside a lock on that list.
    /// </summary>
    static ConcurrentDictionary<string, List<string>> _loadedFilesbyDirectory;
    /// <summary>
    /// Same keying as _allContent, but it holds only DrasavoBaseMeta content whose Starred flag was
    /// true when it was registered.
    /// </summary>
    static ConcurrentDictionary<string, List<ContentItem>> _starredContent;

    static DrasavoIndex _index;

    #endregion

    /// <summary>
    /// Private Static Variables
    /// ------------------------
    /// </summary>
    #region Private Static Varriables

    static List<Thread> contentThread;
    /// <summary>
    /// Stop flag that loader threads check between files and between folders; EndContentLoadThread
    /// sets it, and each thread clears it when it starts.
    /// </summary>
    static bool endContentThread = false;

    /// <summary>
    /// Creates the library collections and loads the meta of every installed pack
    /// </summary>
    public static void Initialize()
    {
        // All collections are created before the pack scan because LoadPackMetas adds to _packMeta
        // and _enabledPacks; a second call discards every cache built so far.
        _loadedContent = new List<ContentItem>();
        _loadedFiles = new ConcurrentDictionary<string, object>();
        _loadedFilesbyDirectory = new ConcurrentDictionary<string, List<string>>();
        _starredContent = new ConcurrentDictionary<string, List<ContentItem>>();
        _allContent = new ConcurrentDictionary<string, List<ContentItem>>();
        _openedFiles = new List<string>();
        _packMeta = new List<DrasavoPackMeta>();
        _enabledPacks = new List<DrasavoPackMeta>();
        // Each subfolder of the packs base path is treated as one pack; LoadPackMetas skips any
        // folder without exactly one .rwmeta.
        foreach (string packPath in Directory.GetDirectories(FilePathLocation.packsBasePath))
        {
            LoadPackMetas(packPath);
        }
        Debug.Log("Library Initialized!");
        // Fires after pack metadata is read but before any content has been loaded, so listeners
        // see pack lists, not content.
        if (OnAllPacksLoaded != null)
            OnAllPacksLoaded();
        // Runs after the scan because it walks _packMeta to find every pack's audio folders.
        UpdateAudioMetas();
    }

    /// <summary>
    /// Unity scene-load callback. On scene index 2, if the legacy upgrade flag is unset, it offers
    /// the upgrade only when the legacy MyAssets/Tiles folder exists; otherwise it sets the flag so
    /// the check is skipped afterwards.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        if(level == 2 && !ConfigFileManager.GetVariable("FullLegacyUpgrade", false))
        {
            if (FilesManager.DirectoryExists(FilePathLocation.dataPath + "MyAssets/Tiles"))
            {
                // The prompt passes the user's yes or no answer to UpgradeAllContent as its bool.
                PromptManager.YesNoPrompt("Welcome to the new Quavobex Toolkit!\nWould you like to upgrade your imported content?\n(This may take some time if you have a large number of assets)", UpgradeAllContent);
            } else
            {
                ConfigFileManager.SetConfigVariable("FullLegacyUpgrade", true);
            }
        }
    }

    /// <summary>
    /// Runs each legacy migration whose own config flag is still unset; a false answer returns
    /// before any step runs. Steps that finished in an earlier run are skipped, so running this
    /// again repeats only what is outstanding.
    /// </summary>
    public static void UpgradeAllContent(bool val)
    {
        if (!val)
            return;
        if (!ConfigFileManager.GetVariable("WorldsUpgradedAgain", false))
            UpgradeWorlds();
        if(!ConfigFileManager.GetVariable("LegacySoundscapeUpgraded", false))
            AudioUpgrade.UpgradeAudio();
        if(!ConfigFileManager.GetVariable("LegacyNoteUpgrade", false))
            UpgradeLegacyNotes();
        // No flag guards the map move: it runs whenever the legacy dataPath Maps folder still
        // exists, moving its tree under the content-library map base path.
        if (FilesManager.DirectoryExists(FilePathLocation.dataPath + "Maps"))
        {
            FilePathLocation.RecursiveMove(FilePathLocation.dataPath + "Maps/", FilePathLocation.ReturnMapBasePath("", ""), FilePathLocation.dataPath + "Maps/", "");

        }

        // The cartographer content upgrade runs last, after worlds, audio, notes and maps.
        if(!ConfigFileManager.GetVariable("LegacyCartographerUpgraded", false))
            CartographerUpgrade.UpgradeContent(true);
    }

    /// <summary>
    /// Writes a .rwmeta summary beside every playlist (.rwpl), ambience preset (.rwamb) and SFX
    /// palette (.rwsfx) that lacks one. It searches the folders of every loaded pack, disabled ones
    /// included since it walks _packMeta, and the content library's own folders. The
    /// AudioMetasCreated flag makes this a one-time pass.
    /// </summary>
    static void UpdateAudioMetas()
    {
        if (ConfigFileManager.GetVariable("AudioMetasCreated", false))
            return;
        //playlists
        List<string> playlists = new List<string>();
        List<string> ambiencePresets = new List<string>();
        List<string> sfxPalettes = new List<string>();
        foreach (DrasavoPackMeta apm in _packMeta)
        {
            playlists.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnPlaylistBasePath(apm.Name, apm.Creator), "*.rwpl"));
            ambiencePresets.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnAmbiencePresetBasePath(apm.Name, apm.Creator), "*.rwamb"));
            sfxPalettes.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnSFXPaletteBasePath(apm.Name, apm.Creator), "*.rwsfx"));
        }

        playlists.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnPlaylistBasePath("", ""), "*.rwpl"));
        ambiencePresets.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnAmbiencePresetBasePath("", ""), "*.rwamb"));
        sfxPalettes.AddRange(FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnSFXPaletteBasePath("", ""), "*.rwsfx"));

        // Example: ".../Playlists/Road.rwpl" gets ".../Playlists/Road.rwmeta"; a file whose meta
        // already exists is left alone, and a file that fails to load or convert is skipped
        // without stopping the loop.
        foreach (string playlist in playlists)
        {
            string metaPath = Utilities.ReplaceExtension(playlist, ".rwmeta");
            if (FilesManager.FileExists(metaPath))
                continue;
            try {
                DrasavoPlaylist ap = FilesManager.LoadFile(playlist, false) as DrasavoPlaylist;
                DrasavoPlaylistMeta apm = new DrasavoPlaylistMeta(ap);
                FilesManager.SaveFile(apm, metaPath, false, true);
            }
            catch
            {

            }

        }
        foreach(string ambPreset in ambiencePresets)
        {
            string metaPath = Utilities.ReplaceExtension(ambPreset, ".rwmeta");
            if (FilesManager.FileExists(metaPath))
                continue;
            try
            {
                AmbiencePreset ap = FilesManager.LoadFile(ambPreset, false) as AmbiencePreset;
                DrasavoAmbiencePresetMeta apm = new DrasavoAmbiencePresetMeta(ap as AmbiencePreset);
                FilesManager.SaveFile(apm, metaPath);
            }
            catch
            {

            }
        }

        foreach (string sfxPal in sfxPalettes)
        {
            string metaPath = Utilities.ReplaceExtension(sfxPal, ".rwmeta");
            if (FilesManager.FileExists(metaPath))
                continue;
            try
            {
                SFXPalette sp = FilesManager.LoadFile(sfxPal, false) as SFXPalette;
                DrasavoSFXPaletteMeta spm = new DrasavoSFXPaletteMeta(sp);
                FilesManager.SaveFile(spm, metaPath);
            }
            catch
            {

            }
        }

        // The flag is set even when some files failed above, so those files are not retried on
        // later starts.
        ConfigFileManager.SetConfigVariable("AudioMetasCreated", true);

    }

    /// <summary>
    /// Load Pack Metas
    /// Called when initializing loading packs
    /// </summary>
    /// <param name="directory">Directory.</param>
    public static void LoadPackMetas(string directory)
    {
        // Reads one pack folder's meta, registers the pack, marks it enabled if its config flag
        // allows, and feeds any legacy rename tables into OfficialRenamedAssets.
        Debug.Log("Loading pack path: " + directory);
        string[] metas = System.IO.Directory.GetFiles(directory, "*.rwmeta"); //Should only be 1
        // A folder with zero or several .rwmeta files is ignored completely, with no error event.
        if (metas.Length != 1)
            return;
        DrasavoPackMeta apm = null;
        try
        {
            // A corrupt meta throws here; the catch raises OnContentLoadError naming the file, and
            // apm stays null so the pack is skipped below.
            apm = FilesManager.LoadFileDirect(metas[0]) as DrasavoPackMeta;
        }
        catch
        {
            if (OnContentLoadError != null)
                OnContentLoadError("The meta file for the '" + Path.GetFileNameWithoutExtension(metas[0]) + "' pack is corrupt.\nPlease reinstall this pack and relaunch the Toolkit.");
        }

        if (apm == null)
            return;

        // An official pack is registered only when the current user is authorized; otherwise it
        // appears in neither pack list.
        if (apm.Official && !apm.Authorized(AccountManager.currentUser))
            return;

        _packMeta.Add(apm);
        // The config key is "PackEnabled-" + creator + "-" + name and defaults to true, so a pack
        // never toggled before starts enabled; creator "X" with pack "Y" reads "PackEnabled-X-Y".
        if (ConfigFileManager.GetVariable("PackEnabled-" + apm.Creator + "-" + apm.Name, true))
            _enabledPacks.Add(apm);

        // Rename tables add old-to-new name pairs for this pack; media renames pass false as the
        // last argument and the SFX table below passes true.
        if (FilesManager.FileExists(FilePathLocation.ReturnPackPath(apm.Creator, apm.Name) + "renameMedia.txt")) //this is an official legacy pack and is renaming media
        {
            StreamReader reader = new StreamReader(FilePathLocation.ReturnPackPath(apm.Creator, apm.Name) + "renameMedia.txt");
            string[] lines = reader.ReadToEnd().Split('\n');
            foreach (string s in lines)
            {
                // Each line is expected to hold an old and a new name separated by a tab. A line
                // without a tab, such as a trailing empty line, is skipped.
                string[] det = s.Trim().Split('\t');
                if (det.Length < 2)
                    continue;
                OfficialRenamedAssets.AddToChangedNames(det[0], det[1], apm.Name, false);
            }
            reader.Close();
            reader.Dispose();
        }
        if (FilesManager.FileExists(FilePathLocation.ReturnPackPath(apm.Creator, apm.Name) + "renameSFX.txt"))//this is an official legacy pack and is renaming media
        {
            StreamReader reader = new StreamReader(FilePathLocation.ReturnPackPath(apm.Creator, apm.Name) + "renameSFX.txt");
            string[] lines = reader.ReadToEnd().Split('\n');
            foreach (string s in lines)
            {
                string[] det = s.Trim().Split('\t');
                if (det.Length < 2)
                    continue;
                OfficialRenamedAssets.AddToChangedNames(det[0], det[1], apm.Name, true);
            }
            reader.Close();
            reader.Dispose();
        }
        Debug.Log("Pack meta has my pack: " + _packMeta.Contains(apm));
        return;
    }

    /// <summary>
    /// Moves the files of the legacy worlds folder into the new worlds path, converts each World
    /// found in .rwmeta files under dataPath Worlds/ subfolders into "&lt;name&gt;.rworld", removes
    /// the legacy folder and records WorldsUpgradedAgain.
    /// </summary>
    static void UpgradeWorlds()
    {
        foreach(string s in Directory.GetFiles(FilePathLocation.ReturnLegacyWorldsPath("", "")))
        {
            FilesManager.MoveFile(s,
                FilePathLocation.ReturnWorldsPath("", ""), true, true);
        }
        // With no dataPath Worlds folder there is nothing left to convert, so the flag is set and
        // the legacy folder delete below is skipped.
        if (!Directory.Exists(FilePathLocation.dataPath + "Worlds/"))
        {
            ConfigFileManager.SetConfigVariable("WorldsUpgradedAgain", true);
            return;
        }
        foreach(string s in Directory.GetDirectories(FilePathLocation.dataPath + "Worlds/"))
        {
            foreach(string worldMeta in Directory.GetFiles(s, "*.rwmeta"))
            {
                object o = FilesManager.LoadFile(worldMeta, false);

                // Metas that do not deserialize to a World are passed over, so only world metadata
                // is converted.
                if (o != null && o is World)
                {
                    World w = o as World;
                    // The file name is the world name after AllowableFilenameString, so two worlds
                    // whose names reduce to the same string map to the same path.
                    FilesManager.SaveFile(w, FilePathLocation.ReturnWorldsPath("", "") + Utilities.AllowableFilenameString(w.Name) + ".rworld");
                }
            }
        }
        FilesManager.DeleteDirectory(FilePathLocation.ReturnLegacyWorldsPath("", ""), false);
        ConfigFileManager.SetConfigVariable("WorldsUpgradedAgain", true);
    }

    /// <summary>
    /// Converts each legacy quest note under a world folder's Notes/Quest/ into a
    /// DrasavoNoteUpgrade plus meta. It writes them under the notes path in a folder named after
    /// the world folder, followed by the meta's category folders.
    /// </summary>
    static void UpgradeLegacyNotes()
    {
        // Returning here leaves LegacyNoteUpgrade unset, so UpgradeAllContent tries this step
        // again on its next run.
        if (!Directory.Exists(FilePathLocation.dataPath + "Worlds/"))
            return;
        foreach(string s in Directory.GetDirectories(FilePathLocation.dataPath + "Worlds/"))
        {
            string notePath = s.Replace('\\', '/') + "/Notes/Quest/";
            if(Directory.Exists(notePath))
            {
                foreach (string metaPath in Directory.GetFiles(notePath, "*.rwmeta"))
                {
                    DrasavoNoteMeta anm = FilesManager.LoadFile(metaPath, false) as DrasavoNoteMeta;
                    DrasavoNote an = FilesManager.LoadFile(Utilities.ReplaceExtension(metaPath, ".rwnote"), false) as DrasavoNote;
                    // A meta whose .rwnote is missing or unreadable, or a meta that is not a
                    // DrasavoNoteMeta, is skipped and nothing is written for it.
                    if (an == null || anm == null)
                        continue;
                    DrasavoNoteUpgrade anu = new DrasavoNoteUpgrade(an, Path.GetFileName(s));
                    DrasavoNoteUpgradeMeta anum = new DrasavoNoteUpgradeMeta(anu);
                    // The category path is built from the non-empty levels only; MajorCategory
                    // "Quests", an empty MinorCategory and SubCategory "Side" give "Quests/Side/",
                    // and all three empty give the world folder itself.
                    string filePath = "";
                    if (!string.IsNullOrEmpty(anm.HierarchyCategory.MajorCategory))
                        filePath =  filePath + Utilities.AllowableFilenameString(anm.HierarchyCategory.MajorCategory) + "/";
                    if(!string.IsNullOrEmpty(anm.HierarchyCategory.MinorCategory))
                        filePath =  filePath + Utilities.AllowableFilenameString(anm.HierarchyCategory.MinorCategory) + "/";
                    if(!string.IsNullOrEmpty(anm.HierarchyCategory.SubCategory))
                        filePath =  filePath + Utilities.AllowableFilenameString(anm.HierarchyCategory.SubCategory) + "/";

                    // The note and its meta go to the same folder and share a base name, because
                    // the meta is built from the same upgraded note.
                    FilesManager.SaveFile(anu, FilePathLocation.ReturnNotesPath("", "") + Path.GetFileName(s) + "/" + filePath + Utilities.AllowableFilenameString(anu.Name) + ".rwnote");
                    FilesManager.SaveFile(anum, FilePathLocation.ReturnNotesPath("", "") + Path.GetFileName(s) + "/" + filePath + Utilities.AllowableFilenameString(anum.Name) + ".rwmeta");
                }
            }
        }

        ConfigFileManager.SetConfigVariable("LegacyNoteUpgrade", true);
    }

    /// <summary>
    /// Gets all creators.
    /// </summary>
    /// <value>All creators.</value>
    public static List<string> AllCreators
    {
        // Distinct creators of the enabled packs in first-seen order; the list is rebuilt on each
        // read, so edits to it do not touch the library.
        get
        {
            List<string> temp = new List<string>();
            foreach(DrasavoPackMeta apm in AllPacks(false))
            {
                if (!temp.Contains(apm.Creator))
                    temp.Add(apm.Creator);
            }
            return temp;
        }
    }


    /// <summary>
    /// Gets all creators.
    /// </summary>
    /// <value>All creators.</value>
    public static List<string> AllCreatorsIncludingDisabled
    {
        // Same as AllCreators but over every registered pack, disabled ones included.
        get
        {
            List<string> temp = new List<string>();
            Debug.Log("No of packs: " + _packMeta.Count);
            foreach (DrasavoPackMeta apm in AllPacksIncludingDisabled(false))
            {
                if (!temp.Contains(apm.Creator))
                    temp.Add(apm.Creator);
            }
            return temp;
        }
    }

    /// <summary>
    /// Retrieves all of the DrasavoPackMeta objects loaded into the program
    /// </summary>
    /// <returns>The packs.</returns>
    /// <param name="sorted">if set to <c>true</c> sorted.</param>
    public static List<DrasavoPackMeta> AllPacks(bool sorted = false)
    {
        // Sorted gives a new list ordered by creator, then name; unsorted gives _enabledPacks
        // itself, not a copy.
        if (sorted)
        {
            return _enabledPacks.OrderBy(x => x.Creator).ThenBy(x => x.Name).ToList();
        }
        else
        {
            return _enabledPacks;
        }
    }
    /// <summary>
    /// Retrieves all loaded DrasavoPackMeta objects
    /// </summary>
    /// <returns>The of packs.</returns>
    /// <param name="sorted">if set to <c>true</c> sorted.</param>
    public static List<DrasavoPackMeta> AllPacksIncludingContentLibrary(bool sorted = false)
    {
        // Enabled packs plus one extra DrasavoPackMeta with empty name and creator, always
        // appended last even in the sorted case; PackEnabled reports that empty entry as enabled.
        if (sorted)
        {
            List<DrasavoPackMeta> temp = _enabledPacks.OrderBy(x => x.Creator).ThenBy(x => x.Name).ToList();
            temp.Add(new DrasavoPackMeta("", ""));
            return temp;
        }
        else
        {
            // The unsorted branch copies into a new list so that appending the empty entry leaves
            // _enabledPacks unchanged.
            List<DrasavoPackMeta> temp = new List<DrasavoPackMeta>();
            foreach (DrasavoPackMeta apm in _enabledPacks)
                temp.Add(apm);
            temp.Add(new DrasavoPackMeta("", ""));
            return temp;
        }
    }

    /// <summary>
    /// Returns every pack including disabled packs
    /// </summary>
    /// <returns>The of packs.</returns>
    /// <param name="sorted">if set to <c>true</c> sorted.</param>
    public static List<DrasavoPackMeta> AllPacksIncludingDisabled(bool sorted = false)
    {
        // Like AllPacks but over _packMeta; the unsorted result is again the live list.
        if (sorted)
        {
            return _packMeta.OrderBy(x => x.Creator).ThenBy(x => x.Name).ToList();
        }
        else
        {
            return _packMeta;
        }
    }

    /// <summary>
    /// Returns all packs, regardless of enabled/disabled, including Content Library
    /// </summary>
    /// <returns>The of packs.</returns>
    /// <param name="sorted">if set to <c>true</c> sorted.</param>
    public static List<DrasavoPackMeta> AllPacksIncludingDisabledAndContentLibrary(bool sorted = false)
    {
        // Every registered pack plus the empty-name, empty-creator entry appended last; both
        // branches return a fresh list.
        if (sorted)
        {
            List<DrasavoPackMeta> temp = _packMeta.OrderBy(x => x.Creator).ThenBy(x => x.Name).ToList();
            temp.Add(new DrasavoPackMeta("", ""));
            return temp;
        }
        else
        {
            List<DrasavoPackMeta> temp = new List<DrasavoPackMeta>();
            foreach (DrasavoPackMeta apm in _packMeta)
                temp.Add(apm);
            temp.Add(new DrasavoPackMeta("", ""));
            return temp;
        }
    }

    /// <summary>
    /// Returns whether a pack is enabled (or if it is the get-started pack)
    /// </summary>
    /// <returns><c>true</c>, if enabled was packed, <c>false</c> otherwise.</returns>
    /// <param name="pack">Pack.</param>
    public static bool PackEnabled(DrasavoPackMeta pack)
    {
        // A null pack is reported as disabled.
        if (pack == null)
            return false;
        // The entry with empty name and creator, which the content-library pack lists append, is
        // always enabled without a list lookup.
        if (pack.Name == "" && pack.Creator == "")
            return true;
        else
        {
            return _enabledPacks.Contains(pack);
        }
    }

    /// <summary>
    /// Sets a pack to enabled.  Will invoke what is necessary to update the toolbar and will save the value to the configuration file
    /// </summary>
    /// <param name="pack">Pack.</param>
    public static void SetPackEnabled(DrasavoPackMeta pack)
    {
        // Adds only once, but the events and the config write happen on every call, even when the
        // pack was already enabled.
        if (!_enabledPacks.Contains(pack))
        {
            _enabledPacks.Add(pack);
        }
        if (OnEnabledPacksChanged != null)
            OnEnabledPacksChanged();
        // Listeners receive the pack name first and the creator second.
        if (OnEnabledPackChanged != null)
            OnEnabledPackChanged(pack.Name, pack.Creator);
        ConfigFileManager.SetConfigVariable("PackEnabled-" + pack.Creator + "-" + pack.Name, true);
    }

    /// <summary>
    /// Sets a pack to disabled.  Will invoke what is necessary to update the toolbar and will save the value to the configuration file
    /// </summary>
    /// <param name="pack">Pack.</param>
    public static void SetPackDisabled(DrasavoPackMeta pack)
    {
        // Mirrors SetPackEnabled: removes if present, always raises both events and saves false
        // under the same "PackEnabled-creator-name" key.
        if (_enabledPacks.Contains(pack))
        {
            _enabledPacks.Remove(pack);
        }
        if (OnEnabledPacksChanged != null)
            OnEnabledPacksChanged();
        if (OnEnabledPackChanged != null)
            OnEnabledPackChanged(pack.Name, pack.Creator);
        ConfigFileManager.SetConfigVariable("PackEnabled-" + pack.Creator + "-" + pack.Name, false);
    }

    /// <summary>
    /// Retrieves the pack meta for a specified pack name
    /// </summary>
    /// <returns>The pack meta.</returns>
    /// <param name="packName">Pack name.</param>
    public static DrasavoPackMeta GetPackMeta(string packName, string creator)
    {
        // Searches only enabled packs, so a disabled or unknown pack returns null; note the
        // argument order is name, then creator.
        foreach (DrasavoPackMeta apm in AllPacks())
        {
            if (apm.Name == packName && apm.Creator == creator)
                return apm;
        }
        return null;
    }

    /// <summary>
    /// Invoked when Content is swapped out in the Library or Content is loading
    /// </summary>
    /// <param name="filename">Filename.</param>
    /// <param name="content">Content.</param>
    public static void ContentChanged(string filename, object content) //usually called when content has been edited
    {
        // Paths are normalized to forward slashes so they match the keys written by the loader
        // threads and FileAdded.
        filename = filename.Replace('\\', '/');
        // Picks the list key by the content's nice type; for example a DrasavoAudioMeta whose path
        // lies in its pack's new song folder gives "song", which RealContentType turns into
        // "arkenaudiometa".
        string nt = RealContentType(ContentNiceType(content, filename));
        ContentItem ci = new ContentItem(filename, content);
        // Before Initialize the collections are null and nothing is recorded.
        if (_allContent == null)
            return;
        if (!_allContent.ContainsKey(nt)) _allContent.TryAdd(nt, new List<ContentItem>());

        // Remove then Add replaces an equal ContentItem already in the list and moves it to the
        // end; this depends on ContentItem equality, since ci is a new instance.
        _allContent[nt].Remove(ci);
        _allContent[nt].Add(ci);


        if (!_loadedFiles.ContainsKey(filename)) _loadedFiles.TryAdd(filename, content);
        else _loadedFiles[filename] = content;


        // Directory key with forward slashes and a trailing slash, the same form FileAdded and the
        // loader threads use.
        string dir = Path.GetDirectoryName(filename).Replace("\\", "/") + "/";
        if (!_loadedFilesbyDirectory.ContainsKey(dir)) _loadedFilesbyDirectory.TryAdd(dir, new List<string>());

        lock (_loadedFilesbyDirectory[dir])
        {
            // Unlike FileAdded, .rwfile and .rwmap paths are not added to the directory list here;
            // the check is case-insensitive through ToLower.
            if (!_loadedFilesbyDirectory[dir].Contains(filename) && !filename.ToLower().EndsWith("rwfile") && !filename.ToLower().EndsWith("rwmap"))
                _loadedFilesbyDirectory[dir].Add(filename);
        }


        // IsSubclassOf excludes DrasavoBaseMeta itself. The starred entry is always removed and
        // then added back only if Starred is still true, so toggling a star and saving updates the
        // list.
        if (ci.Content.GetType().IsSubclassOf(typeof(DrasavoBaseMeta)))
        {
            if (!_starredContent.ContainsKey(nt)) _starredContent.TryAdd(nt, new List<ContentItem>());
            _starredContent[nt].Remove(ci);
            if (((DrasavoBaseMeta)ci.Content).Starred)
            { _starredContent[nt].Add(ci); }
        }
    }

    /// <summary>
    /// Occurs when content is moved, and correctly updates the file paths in the library (incl starred, opened, etc)
    /// </summary>
    /// <param name="oldPath">Old path.</param>
    /// <param name="newPath">New path.</param>
    /// <param name="o">O.</param>
    public static void ContentMoved(string oldPath, string newPath, object o)
    {
        // With a null object nothing is updated, so the old path stays registered.
        if (o == null)
            return;
        // Removing before adding means that a move onto the same path still leaves the item
        // registered.
        FileRemoved(oldPath, o);
        FileAdded(newPath, o);
    }

    /// <summary>
    /// Unregisters a path from the cache, the opened list and its directory list, then from the
    /// type and starred lists when the object is given.
    /// </summary>
    public static void FileRemoved(string path, object o)
    {
        path = path.Replace('\\', '/');
        string relDir = Path.GetDirectoryName(path).Replace('\\', '/') + "/";
        if (_loadedFiles.ContainsKey(path))
        {
            object dump = null;
            _loadedFiles.TryRemove(path, out dump);
        }

        if (_openedFiles.Contains(path))
        {
            _openedFiles.Remove(path);
        }

        

        if (_loadedFilesbyDirectory.ContainsKey(relDir))
        {
            lock (_loadedFilesbyDirectory[relDir])
                _loadedFilesbyDirectory[relDir].Remove(path);
        }

        // The path-based caches above are cleared even for a null object; the type lists need the
        // object to build their keys, so they are left as they are.
        if (o == null)
            return;
        // Both the raw lower-case type name used by FileAdded and the RealContentType key used by
        // ContentChanged and Update are checked.
        string nt = RealContentType(ContentNiceType(o, path));
        if(_allContent.ContainsKey(o.GetType().ToString().ToLower()))
            _allContent[o.GetType().ToString().ToLower()].Remove(new ContentItem(path, o));
        if (_allContent.ContainsKey(nt))
            _allContent[nt].Remove(new ContentItem(path, o));

        if (_starredContent.ContainsKey(o.GetType().ToString().ToLower()))
            _starredContent[o.GetType().ToString().ToLower()].Remove(new ContentItem(path, o));
        if (_starredContent.ContainsKey(nt))
            _starredContent[nt].Remove(new ContentItem(path, o));
    }

    /// <summary>
    /// Registers a file in the cache, its directory list and the list keyed by its lower-case .NET
    /// type name, plus the starred list when it is a starred meta.
    /// </summary>
    public static void FileAdded(string path, object o)
    {
        // An asset file with a sibling .rwmeta is not registered; for example "a/b.rwfile" next to
        // "a/b.rwmeta" returns here and only the meta is tracked. The existence check runs before
        // the path is normalized.
        if (FilesManager.FileExists(Utilities.ReplaceExtension(path, ".rwmeta")) && !path.EndsWith(".rwmeta"))
            return; //Assets with a meta are added through their meta
        path = path.Replace('\\', '/');
        string relDir = Path.GetDirectoryName(path).Replace('\\', '/') + "/";


        if (!_loadedFiles.ContainsKey(path))
             _loadedFiles.TryAdd(path, o);
        else _loadedFiles[path] = o;

        if (!_loadedFilesbyDirectory.ContainsKey(relDir))
            _loadedFilesbyDirectory.TryAdd(relDir, new List<string>());
        lock (_loadedFilesbyDirectory[relDir])
        {
            if (!_loadedFilesbyDirectory[relDir].Contains(path))
                _loadedFilesbyDirectory[relDir].Add(path);
        }

        // The key is the lower-case full type name, not the RealContentType key the other methods
        // use; FileRemoved checks both forms for this reason.
        string nt = o.GetType().ToString().ToLower();
        if (!_allContent.ContainsKey(nt))
            _allContent.TryAdd(nt, new List<ContentItem>());
        // No prior Remove is done, unlike ContentChanged, so registering the same path twice
        // leaves two equal entries in the list.
        _allContent[nt].Add(new ContentItem(path, o));


        // This branch accepts DrasavoBaseMeta itself as well as its subclasses, while
        // ContentChanged and Update accept only subclasses.
        if (o.GetType().IsSubclassOf(typeof(DrasavoBaseMeta)) || o is DrasavoBaseMeta)
        {
            if (((DrasavoBaseMeta)o).Starred)
            {
                if (!_starredContent.ContainsKey(nt))
                    _starredContent.TryAdd(nt, new List<ContentItem>());
                _starredContent[nt].Add(new ContentItem(path, o));
            }
        }
    }

    /// <summary>
    /// Registers a file in the list of loaded files for its directory
    /// </summary>
    /// <param name="filename">Filename.</param>
    public static void AddLoadedDirectoryFile(string filename)
    {
        // The path is not normalized here, so callers must pass forward slashes for the entry to
        // match those added elsewhere.
        string dir = Path.GetDirectoryName(filename).Replace("\\", "/") + "/";
        if (!_loadedFilesbyDirectory.ContainsKey(dir)) _loadedFilesbyDirectory.TryAdd(dir, new List<string>());
        lock (_loadedFilesbyDirectory[dir])
        {
            if (!_loadedFilesbyDirectory[dir].Contains(filename))
                _loadedFilesbyDirectory[dir].Add(filename);
        }
    }

	/// <summary>
	/// Occurs when content is deleted
	/// This removes it from the loaded files and content lists.
	/// </summary>
	/// <param name="filename">Filename.</param>
	/// <param name="content">Content.</param>

	public static void ContentDeleted(string filename, object content)
    {
        // Path-based caches are cleared first, and this part runs even when content is null.
        filename = filename.Replace('\\', '/');
        object dump;
        _loadedFiles.TryRemove(filename, out dump);
        _openedFiles.Remove(filename);


        string relDir = Path.GetDirectoryName(filename).Replace('\\', '/')+"/";
        if (_loadedFilesbyDirectory.ContainsKey(relDir))
        {
            lock (_loadedFilesbyDirectory[relDir])
                _loadedFilesbyDirectory[relDir].Remove(filename);
        }

        if (content == null)
            return;
        string nt = RealContentType(ContentNiceType(content, filename));
        ContentItem ci = new ContentItem(filename, content);
        // Creating an empty list for an unseen key keeps later lookups for that type from failing.
        if (!_allContent.ContainsKey(nt)) _allContent.TryAdd(nt, new List<ContentItem>());
        _allContent[nt].Remove(ci);
        if (_starredContent.ContainsKey(nt))
            _starredContent[nt].Remove(ci);
        
    }

    /// <summary>
    /// Starts background loading and immediately returns a snapshot of what _allContent already
    /// holds. Items found by the threads are added only when Update drains the queue, so the first
    /// call for a type may return few or none, and later calls return more.
    /// </summary>
    public static List<ContentItem> GetContentForType(string contentType, string pack = null, string creator = null)
    {
        contentType = contentType.ToLower();
        // With no pack, it scans the content library and every enabled pack; with both pack and
        // creator, only that pack; with a pack but no creator, no load is started and only cached
        // content is returned.
        if (pack == null)
        {
            Debug.Log("Pack is null");
            LoadContent(contentType, ExtensionForType(contentType));
        }
        else if(pack != null && creator != null)
        {
            Debug.Log("Pack is not null");
            LoadPackContent(contentType, pack, creator);
        }
        if(!_allContent.ContainsKey(RealContentType(contentType)))
        {
            Debug.Log("No content exists");
            _allContent.TryAdd(RealContentType(contentType), new List<ContentItem>());
        }
        // The result is a new list sorted by file name without extension, so callers may change it
        // freely.
        return _allContent[RealContentType(contentType)].OrderBy(x => Path.GetFileNameWithoutExtension(x.FilePath)).ToList();
    }

    /// <summary>
    /// Maps display type names to the list keys used in _allContent and _starredContent; unknown
    /// names are only lower-cased. The match is case-sensitive, so "map tile" gives "arkentilemeta"
    /// while "Map Tile" falls to the default and gives "map tile".
    /// </summary>
    public static string RealContentType(string contentType)
    {
        switch (contentType)
        {
            case "encyclopedia":
            case "encyclopedia meta":
            case "encyclopedia media":
            case "cartographer":
            case "token":
            case "map tile":
                return "arkentilemeta";
            case "map":
                return "arkenmapmeta";
            case "note":
                return "arkennoteupgrademeta";
            case "sfx palette":
                return "arkensfxpalettemeta";
            case "playlist":
                return "arkenplaylistmeta";
            case "ambience":
                return "arkenambiencepresetmeta";
            case "sfx":
            case "song":
                return "arkenaudiometa";
            default:
                return contentType.ToLower();
        }
    }

    /// <summary>
    /// Display plural for a type name. Unmatched names get their first letter upper-cased and an
    /// "s" added, so "world" becomes "Worlds"; null or empty gives "".
    /// </summary>
    public static string PluralContentType(string contentType)
    {
        switch (contentType)
        {
            case "song":
                return "Songs";
            case "sfx":
                return "SFX";
            case "map tiles":
            case "map tile":
                return "Map Tiles";
            case "encyclopedia media":
                return "Encycloepdia Media";
            case "token":
                return "Tokens";
            case "map":
                return "Maps";
            case "note":
                return "Notes";
            case "playlist":
                return "Playlists";
            case "sfxpalette":
                return "SFX Palettes";
            case "ambiencepreset":
                return "Ambience Presets";
            default:
                if (string.IsNullOrEmpty(contentType))
                    return "";
                return contentType[0].ToString().ToUpper() + contentType.Substring(1) + "s";
        }
    }

    /// <summary>
    /// Display names of the content types, built fresh on every read; lower-cased, most of them are
    /// names that RealContentType recognizes.
    /// </summary>
    public static List<string> ContentTypes
    {
        get
        {
            List<string> types = new List<string>();
            types.Add("Map Tile");
            types.Add("Song");
            types.Add("SFX");
            types.Add("Encyclopedia Media");
            types.Add("Token");
            types.Add("Map");
            types.Add("Note");
            types.Add("Playlist");
            types.Add("SFX Palette");
            types.Add("Ambience Preset");
            return types;
        }
    }

    /// <summary>
    /// Display names of the media subtypes, built fresh on every read.
    /// </summary>
    public static List<string> ContentSubtypes
    {
        get
        {
            List<string> types = new List<string>();
            types.Add("Image");
            types.Add("Animation");
            types.Add("Video");
            types.Add("Group");
            return types;
        }
    }

    /// <summary>
    /// Each type goes through GetContentForType in turn, so each one starts its own loading and
    /// adds its own sorted snapshot; the combined list is not sorted as a whole.
    /// </summary>
    public static List<ContentItem> GetContentForType(List<string> contentTypes, string pack = null, string creator = null)
    {
        List<ContentItem> content = new List<ContentItem>();
        foreach(string s in contentTypes)
        {
            content.AddRange(GetContentForType(s, pack, creator));
        }
        Debug.Log("No of items: " + content.Count);
        return content;
    }

    /// <summary>
    /// Returns the cached content for a path unless overwriteCurrent is set; either way a path that
    /// resolves is recorded as opened.
    /// </summary>
    public static ContentItem GetContentForFilepath(string filePath, bool overwriteCurrent = false)
    {
        filePath = filePath.Replace('\\', '/');
        if (_loadedFiles.ContainsKey(filePath) && !overwriteCurrent)
        {
            if (!_openedFiles.Contains(filePath))
                _openedFiles.Add(filePath);
            // The cache may hold a ContentItem or a bare object, so a bare object is wrapped on
            // the way out.
            if (_loadedFiles[filePath] is ContentItem)
                return _loadedFiles[filePath] as ContentItem;
            return new ContentItem(filePath, _loadedFiles[filePath]);

        }
        if (File.Exists(filePath))
        {
            bool loaded = false;
            // An IOException, for example while another process holds the file, ends the load
            // like an access error. The loop ends on a successful load, a rejected load, or a
            // load error.
            while(!loaded)
            {

                try
                {
                    object o = FilesManager.LoadFile(filePath, false);
                    // A loaded file must pass the pack-enabled, location and companion-file checks
                    // before it is cached, registered through FileAdded and marked opened.
                    if (ContentIsAllowed(o) && ContentInCorrectLocation(filePath, o) && ContentHasAssociatedFile(filePath, o))
                    {
                        if (!_loadedFiles.ContainsKey(filePath))
                            _loadedFiles.TryAdd(filePath, o);
                        FileAdded(filePath, o);
                        if (!_openedFiles.Contains(filePath))
                            _openedFiles.Add(filePath);
                        return new ContentItem(filePath, o);
                    }
                    else
                    {
                        // Calling ContentIsAllowed again only repeats its log message for the
                        // rejected object.
                        ContentIsAllowed(o);
                        Debug.Log("Location: " + filePath);
                        if (o is DrasavoTileUpgrade)
                            Debug.Log("Correct location path: " + ((DrasavoTileUpgrade)o).Creator + " - " + ((DrasavoTileUpgrade)o).Pack);
                        Debug.Log(o == null ? "Type: Null" : "Type: " + o.GetType().ToString());
                        loaded = true;
                    }
                } catch(IOException)
                {
                    Debug.Log("File could not be read: " + filePath);
                    loaded = true;
                }
                catch(UnauthorizedAccessException)
                {
                    PromptManager.AlertPrompt("Access to this file is forbidden by your OS\n" + filePath + "\nTry adjusting your permissions, or ensuring\nthe Launcher is running as Administrator");
                    loaded = true;
                }

            } 

        }
        else
        {
            Debug.Log("File doesn't exist: " + filePath);
        }
        // Null means the file is missing, was rejected by a check, or could not be read.
        return null;
    }

    /// <summary>
    /// Resolves a path relative to dataPath; for example "Maps/x.rwmeta" becomes dataPath +
    /// "Maps/x.rwmeta".
    /// </summary>
    public static ContentItem GetContentForRelativeFilePath(string filePath)
    {
        return GetContentForFilepath(FilePathLocation.dataPath + filePath);
    }

    public static bool FileOpened(string filepath)
    {
        return _openedFiles.Contains(filepath);
    }

    /// <summary>
    /// Drops the path from the cache and the opened list only, so the next GetContentForFilepath
    /// reloads it from disk while the type and directory lists keep their entries.
    /// </summary>
    public static void ClearFile(string filePath)
    {
        object dump;
        _loadedFiles.TryRemove(filePath, out dump);
        _openedFiles.Remove(filePath);
    }

    /// <summary>
    /// Returns the library's own list when the key exists, so callers that edit it change starred
    /// state; the type name goes through RealContentType unchanged in case.
    /// </summary>
    public static List<ContentItem> StarredContentForType(string contentType)
    {
        Debug.Log("Getting starred content for type: " + contentType);
        if (_starredContent.ContainsKey(RealContentType(contentType)))
            return _starredContent[RealContentType(contentType)];
        else
            return new List<ContentItem>();
    }

    /// <summary>
    /// Returns a copy of the current keys, which may be RealContentType keys or lower-case type
    /// names depending on how each item was registered.
    /// </summary>
    public static List<string> AllStarredContentTypes()
    {
        return _starredContent.Keys.ToList();
    }

    /// <summary>
    /// Concatenates the starred lists of each type in the given order.
    /// </summary>
    public static List<ContentItem> StarredContentForType(List<string> contentTypes)
    {
        List<ContentItem> content = new List<ContentItem>();
        foreach(string s in contentTypes)
        {
            content.AddRange(StarredContentForType(s));
        }
        return content;
    }

    /// <summary>
    /// Each call starts a new loader thread for the content library and every enabled pack; the
    /// stop flag is cleared by the thread itself when it starts.
    /// </summary>
    public static void LoadContent(string t, string extension)
    {
        if (contentThread == null)
            contentThread = new List<Thread>();
        Debug.Log("Loading content");
        Thread th = new Thread(() => LoadContentThreadStart(t, extension));
        contentThread.Add(th);
        th.Start();
    }

    /// <summary>
    /// Loader threads stop at their next check of the flag rather than immediately.
    /// </summary>
    public static void EndContentLoadThread()
    {
        endContentThread = true;
    }

    /// <summary>
    /// Loads one type from a single pack on a new thread, clearing the stop flag before that thread
    /// starts.
    /// </summary>
    public static void LoadPackContent(string t, string packName, string packCreator)
    {
        if(contentThread == null)
            contentThread = new List<Thread>();
        endContentThread = false;
        Thread th = new Thread(() => LoadContentSinglePackThreadStart(t, packName, packCreator));
        contentThread.Add(th);
        th.Start();
    }

    /// <summary>
    /// Starts one thread per type in the list.
    /// </summary>
    public static void LoadPackContent(List<string> t, string packName, string packCreator)
    {
        foreach (string s in t)
        {
            LoadPackContent(s, packName, packCreator);
        }
    }

    /// <summary>
    /// Replaces only the cache and the type lists; directory, starred and opened lists keep their
    /// entries, and the loader threads will load every file again.
    /// </summary>
    public static void ResetLoadedContent()
    {
        _loadedFiles = new ConcurrentDictionary<string, object>();
        _allContent = new ConcurrentDictionary<string, List<ContentItem>>();
    }

	/// <summary>
	/// The content library folder is scanned first, then each enabled pack's folder for the type.
	/// Clearing the flag on entry means a stop request made before this thread begins has no effect
	/// on it.
	/// </summary>
	private static void LoadContentThreadStart(string t, string extension)
    {
        endContentThread = false;
        LoadContentThread(FilesManager.GetBasePathForType("", "", t), extension);
        foreach (DrasavoPackMeta apm in AllPacks())
        {
            LoadContentThread(FilesManager.GetBasePathForType(apm.Name, apm.Creator, t), extension);
        }
    }

    /// <summary>
    /// Uses ExtensionForType for the extension, so the type name decides which files are matched.
    /// </summary>
    private static void LoadContentSinglePackThreadStart(string t, string pack, string creator)
    {
        endContentThread = false;
        LoadContentThread(FilesManager.GetBasePathForType(pack, creator, t), ExtensionForType(t));
    }

    /// <summary>
    /// Depth-first scan of one folder tree that queues every acceptable file for Update and records
    /// it in the cache and directory lists straight from this thread.
    /// </summary>
    private static void LoadContentThread(string filePath, string extension)
    {
        if (endContentThread)
            return;
        if(!Directory.Exists(filePath))
        {
            Debug.Log("Directory doesnt exist: " + filePath);
            return;
        }
        // An empty extension gives the pattern "*", which matches every file; for ".rwmeta" the
        // pattern "*.rwmeta" matches metas only.
        string[] metaPaths = Directory.GetFiles(filePath, "*" + extension); //All assets - NOTE: Legacy TAs
        foreach (string metaPath in metaPaths)
        {
            if (endContentThread)
            {
                Debug.Log("Ending thread");
                return;
            }
            if (!metaPath.EndsWith(".rwmeta") && FilesManager.FileExists(Utilities.ReplaceExtension(metaPath, ".rwmeta")))
                continue; //Don't load asset files

            string metaPathForward = metaPath.Replace('\\', '/');
            // Already cached paths are skipped, so a file is queued at most once until
            // ResetLoadedContent or ClearFile removes it.
            if (!_loadedFiles.ContainsKey(metaPathForward))
            {

                try
                {

                    object result = FilesManager.LoadFile(metaPathForward, false);
                    if (result != null)
                    {
                        if (!ContentIsAllowed(result))
                            continue;
                        if (!ContentInCorrectLocation(metaPath, result))
                            continue;
                        if (!ContentHasAssociatedFile(metaPath, result))
                            continue;
                        // Queued under the lock that Update also takes, because this runs off the
                        // main thread.
                        lock (_loadedContent)
                            _loadedContent.Add(new ContentItem(metaPathForward, result));

                        _loadedFiles.TryAdd(metaPathForward, result);
                        if (!_loadedFilesbyDirectory.ContainsKey(Path.GetDirectoryName(metaPathForward).Replace('\\', '/') + "/"))
                            _loadedFilesbyDirectory.TryAdd(Path.GetDirectoryName(metaPathForward).Replace('\\', '/') + "/", new List<string>());
                        List<string> dirList = _loadedFilesbyDirectory[Path.GetDirectoryName(metaPathForward).Replace('\\', '/') + "/"];
                        lock (dirList)
                            dirList.Add(metaPathForward);
                    }
                }
                catch
                {

                }

            }
        }


        //Recursively check other directories
        string[] dirs = Directory.GetDirectories(filePath);
        foreach (string s in dirs)
        {
            if (endContentThread)
                return;
            LoadContentThread(s.Replace('\\', '/'), extension);
        }
        return;
    }

    /// <summary>
    /// Loads the files of one folder, not its subfolders. Metas are preferred: every file is tried
    /// only when the folder holds no .rwmeta at all, and files that fail GetContentForFilepath are
    /// left out.
    /// </summary>
    public static List<ContentItem> AllContentInDirectory(string directory)
    {
        Debug.Log("Getting all content in directory: " + directory);
        List<ContentItem> toReturn = new List<ContentItem>();
        List<string> metaFiles = FilesManager.FilesinDirectory(directory, "*.rwmeta");
        Debug.Log("No of meta files: " + metaFiles.Count);
        if (metaFiles.Count > 0)
        {
            foreach (string meta in metaFiles)
            {
                ContentItem ci = GetContentForFilepath(meta);
                if (ci != null)
                    toReturn.Add(ci);
            }
        } else
        {
            Debug.Log("No meta files exist!");
            //Maybe no meta files exist
            foreach (string file in FilesManager.FilesinDirectory(directory, "*"))
            {
                ContentItem ci = GetContentForFilepath(file);
                if (ci != null)
                    toReturn.Add(ci);
            }
        }
        Debug.Log("No of items added: " + toReturn.Count);
        if(toReturn.Count > 0)
            Debug.Log("First item: " + toReturn[0]);
        return toReturn;
    }

    /// Return loaded content for various purposes
    public static object LoadContent(string filePath)
    {
        if (_loadedFiles.ContainsKey(filePath))
            return _loadedFiles[filePath];
        else
        {
            object o = FilesManager.LoadFile(filePath, false);
            if (o != null)
                _loadedFiles.TryAdd(filePath, o);
            return o;
        }
    }

    public static void SetStarred(ContentItem item, bool starred)
    {
        if (!(item.Content.GetType().IsSubclassOf(typeof(DrasavoBaseMeta))))
            return;
        if (!_starredContent.ContainsKey(RealContentType(ContentNiceType(item.Content, item.FullFilePath)))) //Doesn't exist, so can't add/remove
            _starredContent.TryAdd(RealContentType(ContentNiceType(item.Content, item.FullFilePath)), new List<ContentItem>());
	}
	/// <summary>
	/// Runs on the main thread each frame. It copies the queue under the lock, so loader threads
	/// can keep adding while it works. Each item raises OnContentLoaded, is added to its type list
	/// if not already there, is removed from the queue and, if it is a starred meta, is added to
	/// the starred list.
	/// </summary>
	private void Update()
	{
        try {
            List<ContentItem> queued;
            lock (_loadedContent)
                queued = new List<ContentItem>(_loadedContent);
            foreach (ContentItem c in queued)
            {
                if (c == null || c.Content == null)
                    continue;
                if (OnContentLoaded != null)
                    OnContentLoaded(c);
                if (!_allContent.ContainsKey(RealContentType(ContentNiceType(c.Content, c.FullFilePath))))
                    _allContent.TryAdd(RealContentType(ContentNiceType(c.Content, c.FullFilePath)), new List<ContentItem>());
                if (!_allContent[RealContentType(ContentNiceType(c.Content, c.FullFilePath))].Contains(c))
                    _allContent[RealContentType(ContentNiceType(c.Content, c.FullFilePath))].Add(c);
                // Each processed item is removed individually rather than clearing the queue, so
                // items added after the snapshot stay queued for the next frame.
                lock (_loadedContent)
                    _loadedContent.Remove(c);
                if (c.Content.GetType().IsSubclassOf(typeof(DrasavoBaseMeta)))
                {
                    if (((DrasavoBaseMeta)c.Content).Starred)
                    {
                        if (!_starredContent.ContainsKey(RealContentType(ContentNiceType(c.Content, c.FullFilePath))))
                            _starredContent.TryAdd(RealContentType(ContentNiceType(c.Content, c.FullFilePath)), new List<ContentItem>());
                        _starredContent[RealContentType(ContentNiceType(c.Content, c.FullFilePath))].Add(c);
                        Debug.Log("Added starred content: " + RealContentType(ContentNiceType(c.Content, c.FullFilePath)));
                    }
                }
            }
        } catch(Exception e)
        {
            Debug.Log("List error: " + e.Message + "\n" + e.StackTrace);
            Debug.Log("all content: " + _allContent);
            Debug.Log("all content: " + _allContent.Count);
        }
	}





    /// <summary>
    /// Determines if content pack for the content is enabled
    /// </summary>
    /// <returns><c>true</c> if this instance is content allowed the specified content; otherwise, <c>false</c>.</returns>
    /// <param name="o">The open.</param>
    public static bool ContentIsAllowed(object o)
    {
        if(o == null)
        {
            Debug.Log("File doesn't exist!");
            return false;
        }
        if (o is DrasavoBaseMeta)
        {
            DrasavoBaseMeta abm = (DrasavoBaseMeta)o;
            // Content with no pack belongs to the content library and is always allowed. Otherwise
            // the pack must be in _enabledPacks, compared through a freshly built DrasavoPackMeta.
            // This relies on DrasavoPackMeta equality matching on pack and creator rather than on
            // the reference.
            if (string.IsNullOrEmpty(abm.Pack))
                return true;
            if (_enabledPacks.Contains(new DrasavoPackMeta(abm.Pack, abm.Creator)))
                return true;
            Debug.Log("Content not allowed! " + abm.Name + ": " + abm.Pack + " -- " + abm.Creator);
            return false;
        }
        // Objects that are not DrasavoBaseMeta are never filtered by pack.
        return true;
    }

    /// <summary>
    /// Determines if content is in the correct location.  This is designed to ensure assets don't end up on
    /// the wrong Library due to OS shenanigans
    /// </summary>
    /// <returns><c>true</c> if this instance is content in correct location the specified filepath o; otherwise, <c>false</c>.</returns>
    /// <param name="filepath">Filepath.</param>
    /// <param name="o">O.</param>
    public static bool ContentInCorrectLocation(string filepath, object o)
    {
        // Files under the delete folder are accepted wherever their metadata says they belong.
        if (filepath.Contains(FilePathLocation.deletePath)) //We want everything to be in here anyways
            return true;

        // Types not matched below keep an empty creator and pack, so they pass only when their
        // path contains ReturnPackPath("", "").
        string creator = "";
        string pack = "";
        if(o is DrasavoBaseMeta)
        {
            DrasavoBaseMeta abm = o as DrasavoBaseMeta;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is DrasavoAudio)
        {
            DrasavoAudio abm = o as DrasavoAudio;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is AmbiencePreset)
        {
            AmbiencePreset abm = o as AmbiencePreset;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is DrasavoPlaylist)
        {
            DrasavoPlaylist abm = o as DrasavoPlaylist;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is SFXPalette)
        {
            SFXPalette abm = o as SFXPalette;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is DrasavoTileUpgrade)
        {
            DrasavoTileUpgrade abm = o as DrasavoTileUpgrade;
            creator = abm.Creator;
            pack = abm.Pack;
        }
        else if(o is DrasavoTile)
        {
            DrasavoTile abm = o as DrasavoTile;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if(o is DrasavoNoteUpgrade)
        {
            DrasavoNoteUpgrade abm = o as DrasavoNoteUpgrade;
            // A note with no pack is checked against the empty-creator, empty-pack path even if
            // its creator is set.
            if (string.IsNullOrEmpty(abm.Pack))
            {
                creator = "";
                pack = "";
            } else
            {
                creator = abm.Creator;
                pack = abm.Pack;
            }
        }
        else if (o is AmbienceTrack)
        {
            AmbienceTrack abm = o as AmbienceTrack;
            creator = abm.Creator;
            pack = abm.Pack;
        } else if (o is DrasavoMapUpgrade)
        {
            DrasavoMapUpgrade abm = o as DrasavoMapUpgrade;
            // Maps take the creator from PackCreator, unlike the other types.
            creator = abm.PackCreator;
            pack = abm.Pack;
        }
        // A substring test on the path with forward slashes; for example a meta with pack "P" by
        // creator "C" passes only if its path contains ReturnPackPath("C", "P").
        bool isCorrect = filepath.Replace('\\', '/').Contains(FilePathLocation.ReturnPackPath(creator, pack));
        if(!isCorrect)
        {
            Debug.Log("Content not in correct location!");
            Debug.Log("Content path: " + filepath);
            Debug.Log("Content creator: " + creator);
            Debug.Log("Content pack: " + pack);
            Debug.Log("Expected location: " + FilePathLocation.ReturnPackPath(creator, pack));
        }
        return isCorrect;
    }

    public static bool ContentHasAssociatedFile(string filepath, object o)
    {
        // Only .rwmeta files need a companion file; every other extension passes.
        if (!filepath.EndsWith(".rwmeta"))
            return true;
        // Group tiles have no media file of their own, so their meta passes without one.
        if (o is DrasavoTileMeta && ((DrasavoTileMeta)o).TileCategory == DrasavoTileUpgrade.TileCategory.Group)
            return true;
        // The companion is the same path with any one of the six data extensions; for example
        // "a/b.rwmeta" passes if "a/b.rwnote" exists.
        bool exists = FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwfile")) ||
                                 FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwmap")) ||
                                 FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwnote")) ||
                                 FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwpl")) ||
                                 FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwamb")) ||
                                 FilesManager.FileExists(Utilities.ReplaceExtension(filepath, ".rwsfx"));
        if (!exists)
        {
            // An orphaned meta whose path contains ReturnPackPath("", "") is also deleted from
            // disk before being rejected.
            if (filepath.Contains(FilePathLocation.ReturnPackPath("", "")))
                FilesManager.DeleteFile(filepath, false);
			Debug.Log("Accompanying file does not exist: " + filepath);
        }
        return exists;
    }

    /// <summary>
    /// Looks for a meta file for a content that is missing it for some reason.
    /// </summary>
    /// <returns>The missing meta.</returns>
    /// <param name="creator">Creator.</param>
    /// <param name="pack">Pack.</param>
    /// <param name="name">Name.</param>
    /// <param name="contentType">Content type.</param>
    public static ContentItem FindMissingMeta(string creator, string pack, string name, string contentType)
    {
        // For audio types of the one creator named in the check, the requested name is first
        // translated through the rename table that LoadPackMetas filled, so a renamed asset is
        // found under its new name.
        if (contentType == "sfx" || contentType == "arkenaudiometa")
        {
            if(creator == "Quavobex")
            {
                string newName = OfficialRenamedAssets.GetNewSFXAssetName(name, pack, creator);
                if (newName != null)
                    name = newName;
            }
        }

        // This case-sensitive check means only the upper-case "SFX" type consults the index first,
        // loading the indexed relative path when found and searching folders otherwise; other
        // types go straight to the folder search.
        if(contentType=="SFX")
        {
            DrasavoIndexItem meta = DrasavoIndex.GetItemWithoutFilepath(pack, creator, name, DrasavoIndexItem.ContentType.SFX);
			if (meta == null) //NOTE: meta file is stored in index
			{
				return FindMissingMetaRecursive(FilesManager.GetBasePathForType(pack, creator, contentType), name);
			}
			else
			{
				return GetContentForRelativeFilePath(meta.FullPathRelative);
			}
        }

        return FindMissingMetaRecursive(FilesManager.GetBasePathForType(pack, creator, contentType), name);
    }

    /// <summary>
    /// Depth-first search that checks subfolders before the folder's own metas and returns the
    /// first match, or null when nothing matches.
    /// </summary>
    static ContentItem FindMissingMetaRecursive(string dir, string contentName)
    {
        foreach(string s in FilesManager.FoldersInDirectory(dir))
        {
            ContentItem ci = FindMissingMetaRecursive(s, contentName);
            if (ci != null)
                return ci;
        }
        foreach (string s in FilesManager.FilesinDirectory(dir, "*.rwmeta"))
        {
            if (GetContentForFilepath(s) == null)
                continue;
            DrasavoBaseMeta bm = GetContentForFilepath(s).As<DrasavoBaseMeta>();
            if (bm == null)
                continue;
            // The name must match exactly, and the path must lie under the base path for the
            // meta's own pack, creator and type; after the first successful load, the repeated
            // GetContentForFilepath calls are served from the cache.
            if (bm.Name.Equals(contentName) && s.Replace('\\', '/').Contains(FilesManager.GetBasePathForType(bm.Pack, bm.Creator, bm.GetType())))
                return GetContentForFilepath(s);
        }
        return null;
    }

    /// <summary>
    /// Returns the "nice" type of content
    /// ie. .rwmeta objects can return things based off their namespace, ie.
    /// DrasavoAudioMeta returns song
    /// DrasavoTileMeta returns TileCategory + Image/Animation/Video
    /// </summary>
    /// <returns>The nice type.</returns>
    /// <param name="o">The open.</param>
    /// <param name="filePath">File path.</param>
    public static string ContentNiceType(object o, string filePath)
    {
        // An audio meta outside both its song and SFX folders falls through to the type-name
        // default at the end.
        if (o is DrasavoAudioMeta)
        {
            if (filePath.Contains(FilePathLocation.ReturnNewSongPath(((DrasavoAudioMeta)o).Creator, ((DrasavoAudioMeta)o).Pack)))
                return "song";
            if (filePath.Contains(FilePathLocation.ReturnNewSFXPath(((DrasavoAudioMeta)o).Creator, ((DrasavoAudioMeta)o).Pack)))
                return "sfx";

        }
        if (o is DrasavoTileMeta)
        {
            // A tile meta in its pack's cartographer media folder is "map tile" whatever its
            // category; elsewhere the category picks the name, with unknown categories treated as
            // "image".
            if (filePath.Contains(FilePathLocation.ReturnCartographerMediaPath(((DrasavoTileMeta)o).Creator, ((DrasavoTileMeta)o).Pack)))
                return "map tile";
            switch (((DrasavoTileMeta)o).TileCategory)
            {
                case DrasavoTileUpgrade.TileCategory.Image:
                    return "image";
                case DrasavoTileUpgrade.TileCategory.Animated:
                    return "animation";
                case DrasavoTileUpgrade.TileCategory.Video:
                    return "video";
                case DrasavoTileUpgrade.TileCategory.Group:
                    return "grouped asset";
                default:
                    return "image";
            }
        }
        if (o is DrasavoNoteUpgradeMeta)
        {
            return "note";
        }
        if (o is DrasavoMapMeta)
        {
            return "map";
        }

        // Default: the lower-case full .NET type name, the same key form that FileAdded uses.
        return o.GetType().ToString().ToLower();
    }

    /// <summary>
    /// Paths starting with dataPath are treated as absolute and others as relative to it;
    /// unresolved paths and empty content give "".
    /// </summary>
    public static string ContentNiceType(string contentPath)
    {
        ContentItem ci;
        if(contentPath.StartsWith(FilePathLocation.dataPath))
        {
            ci = GetContentForFilepath(contentPath);
        } else
        {
            ci = GetContentForRelativeFilePath(contentPath);
        }
        
        if (ci == null)
            return "";
        if (ci.Content == null)
            return "";
        return ContentNiceType(ci.Content, ci.FullFilePath);
    }

    /// <summary>
    /// Returns the extension for each type of rwmeta content
    /// </summary>
    /// <returns>The for type.</returns>
    /// <param name="t">T.</param>
    public static string ExtensionForType(Type t)
    {
        // Order matters: any DrasavoBaseMeta subclass gets ".rwmeta" before the exact-type checks
        // run; types not listed give "".
        if (t.IsSubclassOf(typeof(DrasavoBaseMeta)))
            return ".rwmeta";
        if (t.IsEquivalentTo(typeof(DrasavoPlaylist)))
            return ".rwpl";
        if (t.IsEquivalentTo(typeof(AmbiencePreset)))
            return ".rwamb";
        if (t.IsEquivalentTo(typeof(SFXPalette)))
            return ".rwsfx";
        if (t.IsEquivalentTo(typeof(AmbienceMix)))
            return ".rwmix";
        if (t.IsEquivalentTo(typeof(ScreenProfile)))
            return ".rwsp";
        if (t.IsEquivalentTo(typeof(HotkeyManager.HotkeyProfile)))
            return ".rwhk";
        if (t.IsEquivalentTo(typeof(World)))
            return ".rworld";
        if (t.IsEquivalentTo(typeof(DrasavoNoteUpgrade)))
            return ".rwnote";
        if (t.IsEquivalentTo(typeof(DrasavoMapUpgrade)))
            return ".rwmap";
        if (t.IsEquivalentTo(typeof(DrasavoAudio)))
            return ".rwfile";
        if (t.IsEquivalentTo(typeof(DrasavoTileUpgrade)) || t.IsEquivalentTo(typeof(DrasavoTile)))
            return ".rwfile"; //files are stored in rwfile
        return "";
    }

	public static string ExtensionForType(string t)
	{
        // The name is mapped through RealContentType first, so "playlist" becomes
        // "arkenplaylistmeta" and yields ".rwmeta", and "note" likewise yields ".rwmeta"; the
        // ".rwpl" case is reached by "arkenplaylist", and unmatched names give "".
        t = RealContentType(t);
		switch (t.ToLower())
		{
			case "meta":
			case "arkenaudiometa":
            case "arkenplaylistmeta":
			case "arkensfxpalettemeta":
			case "arkenambiencepresetmeta":
			case "song":
			case "sfx":
			case "arkennoteupgrademeta":
			case "arkentilemeta":
			case "arkenmapmeta":
            case "map tile":
            case "encyclopedia media":
            case "token":
				return ".rwmeta";
			case "arkenplaylist":
			case "playlist":
				return ".rwpl";
			case "ambiencepreset":
				return ".rwamb";
			case "world":
				return ".rworld";
			case "note":
				return ".rwnote";
			default:
				return "";
		}
	}

    /// <summary>
    /// Returns the .net type for a string representation.
    /// The string presentation is the "nice" version of the .net type
    /// 
    /// useful for matching with user-input, ie. a search-bar.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="s">S.</param>
    public static Type TypeForString(string s)
    {
        // Case-insensitive. "song", "ambience" and "sfx" all map to DrasavoAudioMeta, and unknown
        // names return null.
        switch(s.ToLower())
        {
            case "song":
            case "arkenaudiometa":
                return typeof(DrasavoAudioMeta);
            case "ambience":
            case "sfx":
                return typeof(DrasavoAudioMeta);
			case "arkentilemeta":
			case "encyclopedia":
			case "cartographer":
            case "encyclopedia media":
            case "token":
            case "map tile":
                return typeof(DrasavoTileMeta);
			case "map":
			case "uvtt":
			case "arkenmapmeta":
				return typeof(DrasavoMapMeta);
			case "note":
			case "arkennoteupgrademeta":
				return typeof(DrasavoNoteUpgradeMeta);
			case "playlist":
			case "arkenplaylist":
				return typeof(DrasavoPlaylist);
			case "ambience preset":
			case "ambinecepreset":
				return typeof(AmbiencePreset);
			case "sfx palette":
			case "sfxpalette":
				return typeof(SFXPalette);
            default:
                return null;
        }
    }

    /// <summary>
    /// Folds the three audio display names into one type string and lower-cases everything else
    /// unchanged; for example "SFX" gives "arkenaudiometa" and "Map" gives "map".
    /// </summary>
    public static string NiceNameToTypeString(string niceName)
    {
        niceName = niceName.ToLower();
        if (niceName == "song" || niceName == "ambience" || niceName == "sfx")
            return "arkenaudiometa";

        return niceName;
    }

    /// <summary>
    /// Converts any version of a tile to an DrasavoTileUpgrade object
    /// </summary>
    /// <returns>The tile.</returns>
    /// <param name="o">O.</param>
    public static DrasavoTileUpgrade UpgradedTile(object o)
    {
        // The oldest tile format is wrapped in a new DrasavoTileUpgrade, an already upgraded tile
        // is returned as it is, and anything else gives null.
        if (o is DrasavoTile)
            return new DrasavoTileUpgrade(o as DrasavoTile);
        if (o is DrasavoTileUpgrade)
            return o as DrasavoTileUpgrade;
        return null;
    }

    public static DrasavoMapUpgrade UpgradedMap(object o)
    {
        // The oldest map format is upgraded in two steps, first to DrasavoMap and then to
        // DrasavoMapUpgrade.
        if (o is Map)
            return new DrasavoMapUpgrade(new DrasavoMap(o as Map));
        if (o is DrasavoMap)
            return new DrasavoMapUpgrade(o as DrasavoMap);
        if (o is DrasavoMapUpgrade)
            return o as DrasavoMapUpgrade;
        // Objects that are not one of the three map formats give null.
        return null;
    }


    /// <summary>
    /// When this component is destroyed, every loader thread recorded so far is aborted and the
    /// list is replaced, so references from earlier loads are dropped.
    /// </summary>
    void OnDestroy()
    {
        if (contentThread != null)
        {
            foreach (Thread t in contentThread)
            {
                t.Abort();
            }
        }
        contentThread = new List<Thread>();
    }
    #endregion
}
