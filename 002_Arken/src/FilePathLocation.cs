/*
 * Builds and creates the folder layout under a data root, and tracks folder-browsing state on top
 * of it. SetPaths must run first. It normalizes the root into dataPath, derives the Packs, Export,
 * PackCreatorPacks, Misc, Temp and Temp/Delete paths, creates them, resets the open-folder list
 * and creates the MyAssets subfolders. The Return*Path methods build on ReturnPackPath, creating
 * their folder on demand before returning it with a trailing slash. A selected folder, bounded by
 * a base folder, supports navigation, and static events report created or removed folders and
 * selection changes.
 */
using static DrasavoLibrary;
using Crosstales.FB;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FilePathLocation
{
    #region Fields
    /// <summary>
    /// Raised by AddFolder and AddFolderDirectly, and only when a directory was actually created.
    /// </summary>
    public static event VoidEvent OnFolderCreated;
    /// <summary>
    /// Raised with the removed path after DeleteFolderConfirm succeeds, and after RecursiveMove
    /// deletes each source directory, so one move raises it once per folder in the tree.
    /// </summary>
    public static event StringEvent OnFolderRemoved;
    /// <summary>
    /// Raised by OpenFolder and by BackOneFolder when it moves the selection, and by
    /// SetSelectedFolder only when the value changes.
    /// </summary>
    public static event VoidEvent OnCurrentFolderChanged;
    /// <summary>
    /// Must run before the other members: it fills dataPath and the derived paths, creates them on
    /// disk and creates openFolders, which ToggleFolder and FolderOpen use. Calling it again
    /// replaces the paths and clears the open-folder list.
    /// </summary>
    public static void SetPaths(string filePath)
    {
        FilePathLocation.dataPath = filePath.Trim();

        // Example: " C:\Data\ " trims to "C:\Data\" and becomes "C:/Data/". It then loses its
        // trailing slash at the TrimEnd and gets one back, ending as "C:/Data/".
        FilePathLocation.dataPath = FilePathLocation.dataPath.Replace('\\', '/');
        // The network flag is taken before the "//" collapse below, which would otherwise strip
        // the prefix. Example: "\\server\share" becomes "//server/share", collapses to
        // "/server/share", and is restored as "//server/share/".
        bool networkPath = FilePathLocation.dataPath.StartsWith("//");
        FilePathLocation.dataPath = FilePathLocation.dataPath.Replace("//", "/");
        if (networkPath)
        {
            FilePathLocation.dataPath = "/" + FilePathLocation.dataPath;
        }
        // Trimming and then appending leaves exactly one trailing slash, which every derived path
        // relies on, since subfolder names are appended with no separator.
        FilePathLocation.dataPath = FilePathLocation.dataPath.TrimEnd('/');
        FilePathLocation.dataPath += "/";

        UnityEngine.Debug.Log("Datapath: " + FilePathLocation.dataPath);

        // Each derived path is a plain concatenation onto dataPath, so "C:/Data/" gives
        // "C:/Data/Packs/" and "C:/Data/Temp/Delete/".
        FilePathLocation.packsBasePath = string.Format("{0}{1}", FilePathLocation.dataPath, "Packs/");
        FilePathLocation.exportPath = string.Format("{0}{1}", FilePathLocation.dataPath, "Export/");
        FilePathLocation.packExportPath = string.Format("{0}{1}", FilePathLocation.dataPath, "PackCreatorPacks/");
        FilePathLocation.miscPath = string.Format("{0}{1}", FilePathLocation.dataPath, "MyAssets/Misc/");
        FilePathLocation.tempPath = string.Format("{0}{1}", FilePathLocation.dataPath, "Temp/");
        FilePathLocation.deletePath = string.Format("{0}{1}", FilePathLocation.dataPath, "Temp/Delete/");

        // Each fixed folder is created only if it is missing. CreateDirectory also creates missing
        // parents, so Temp/Delete/ would bring Temp/ with it.
        if (!Directory.Exists(FilePathLocation.packsBasePath))
        {
            Directory.CreateDirectory(FilePathLocation.packsBasePath);
        }

        if (!Directory.Exists(FilePathLocation.exportPath))
        {
            Directory.CreateDirectory(FilePathLocation.exportPath);
        }

        if (!Directory.Exists(FilePathLocation.packExportPath))
        {
            Directory.CreateDirectory(FilePathLocation.packExportPath);
        }

        if (!Directory.Exists(FilePathLocation.miscPath))
        {
            Directory.CreateDirectory(FilePathLocation.miscPath);
        }

        if (!Directory.Exists(FilePathLocation.tempPath))
        {
            Directory.CreateDirectory(FilePathLocation.tempPath);
        }

        if (!Directory.Exists(FilePathLocation.deletePath))
        {
            Directory.CreateDirectory(FilePathLocation.deletePath);
        }

        // Reset here, so any folders marked open are forgotten whenever the root is set.
        FilePathLocation.openFolders = new List<string>();

        // Runs last because its calls go through ReturnPackPath, which reads the dataPath and
        // packsBasePath set above.
        GenerateMyAssetsPaths();
    }

    //These are called when both WebGL and Standalone generate their pack paths, so they will definitely exist before FilePathLocation tries to generate their pack directories
    private static void GenerateMyAssetsPaths()
    {
        // With both arguments empty, each call resolves under dataPath + "MyAssets/" and creates
        // its subfolder there, for example MyAssets/Media/Cartographer/. The returned paths are
        // discarded.
        FilePathLocation.ReturnCartographerMediaPath("", "");
        FilePathLocation.ReturnEncyclopediaMediaPath("", "");
        FilePathLocation.ReturnEncyclopediaTokenPath("", "");
        FilePathLocation.ReturnSFXPaletteBasePath("", "");
        FilePathLocation.ReturnNewSFXPath("", "");
        FilePathLocation.ReturnNewSongPath("", "");
        FilePathLocation.ReturnPlaylistBasePath("", "");
        FilePathLocation.ReturnAmbiencePresetBasePath("", "");
        FilePathLocation.ReturnSFXPaletteBasePath("", "");
        FilePathLocation.ReturnNotesPath("", "");
    }

    /// <summary>
    /// Moves a SoundscapePresets folder at the root into MyAssets/SPresets/ through RecursiveMove,
    /// which also deletes the source. Nothing happens when the old folder is absent.
    /// </summary>
    private static void UpdatePaths()
    {
        //Changing names of various folders to better reflect their purpose
        if (Directory.Exists(FilePathLocation.dataPath + "SoundscapePresets"))
        {
            RecursiveMove(FilePathLocation.dataPath + "SoundscapePresets", FilePathLocation.dataPath + "MyAssets/SPresets/", FilePathLocation.dataPath + "SoundscapePresets", "");
        }
    }

    #endregion

    #region Path Functions
    /// <summary>
    /// When both arguments are null or empty, the result is the user's own MyAssets folder and not
    /// a pack. Otherwise creator and name are joined with no separator. Example: "Ann" + "Forest"
    /// gives Packs/AnnForest/. The creator "Quavobex" is dropped, so "Quavobex" + "Core" gives
    /// Packs/Core/.
    /// </summary>
    public static string ReturnPackPath(string packCreator = "", string packName = "")
    {
        if (string.IsNullOrEmpty(packCreator) && string.IsNullOrEmpty(packName))
        {
            return dataPath + "MyAssets/";
        }

        return FilePathLocation.packsBasePath + (packCreator == "Quavobex" ? "" : packCreator) + packName + "/";
    }

    /// <summary>
    /// Like each Return*Path method below, this rebuilds the full path through ReturnPackPath for
    /// the check, the creation and the result. It creates missing parents too, so "Ann" + "Forest"
    /// yields Packs/AnnForest/Songs/.
    /// </summary>
    public static string ReturnSongPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Songs/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Songs/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Songs/";
    }

    public static string ReturnAmbientPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Ambience/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Ambience/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Ambience/";
    }

    public static string ReturnSFXPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "SFX/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "SFX/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "SFX/";
    }

    /// <summary>
    /// Audio/Songs/ sits under Audio/, apart from the flat Songs/ folder of ReturnSongPath. With no
    /// arguments it resolves to MyAssets/Audio/Songs/.
    /// </summary>
    public static string ReturnNewSongPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Songs/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Songs/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Songs/";
    }

    public static string ReturnNewSFXPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/SFX/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/SFX/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/SFX/";
    }

    public static string ReturnMixerPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Mixer/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Mixer/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Audio/Mixer/";
    }

    public static string ReturnTilePath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Tiles/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Tiles/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Tiles/";
    }

    /// <summary>
    /// The folder name here is creator + name exactly as given, with no "Quavobex" removal, placed
    /// under the user's MyAssets/TilePresets/Packs/. "Ann" + "Forest" gives
    /// MyAssets/TilePresets/Packs/AnnForest/. With both empty it still creates
    /// MyAssets/TilePresets/Packs/ but returns MyAssets/TilePresets/.
    /// </summary>
    public static string ReturnLocalTilePresetPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(ReturnTilePresetPath("", "") + "Packs/" + packCreator + packName))
        {
            Directory.CreateDirectory(ReturnTilePresetPath("", "") + "Packs/" + packCreator + packName);
        }

        if (packCreator == "" && packName == "")
        {
            return ReturnTilePresetPath("", "");
        }
        return ReturnTilePresetPath("", "") + "Packs/" + packCreator + packName + "/";
    }

    public static string ReturnTilePresetPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "TilePresets/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "TilePresets/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "TilePresets/";
    }

    public static string ReturnSongPresetPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "SPresets/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "SPresets/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "SPresets/";
    }

    public static string ReturnCartographerPresetPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "CPresets/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "CPresets/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "CPresets/";
    }

    public static string ReturnWorldsPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Worlds/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Worlds/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Worlds/";
    }

    /// <summary>
    /// Gives Worlds/ directly inside the pack, beside the Encyclopedia/Worlds/ folder that
    /// ReturnWorldsPath gives.
    /// </summary>
    public static string ReturnLegacyWorldsPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Worlds/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Worlds/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Worlds/";
    }

    public static string ReturnNotesPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Notes/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Notes/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/Notes/";
    }

    public static string ReturnNotePresetsPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/NotePresets/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/NotePresets/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Encyclopedia/NotePresets/";
    }

    public static string ReturnEncyclopediaMediaPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Encyclopedia/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Encyclopedia/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Encyclopedia/";
    }

    /// <summary>
    /// Built on ReturnEncyclopediaMediaPath, so the Media/Encyclopedia/ parent is checked and
    /// created first, and the result ends in Media/Encyclopedia/Tokens/.
    /// </summary>
    public static string ReturnEncyclopediaTokenPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnEncyclopediaMediaPath(packCreator, packName) + "Tokens/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnEncyclopediaMediaPath(packCreator, packName) + "Tokens/");
        }

        return FilePathLocation.ReturnEncyclopediaMediaPath(packCreator, packName) + "Tokens/";
    }

    public static string ReturnCartographerMediaPath(string packCreator = "", string packName = "")
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Cartographer/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Cartographer/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/Cartographer/";
    }

    public static string ReturnVisualMediaPath(string packCreator, string packName)
    {
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/");
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + "Media/";
    }


    //Not Yet Relocated
    public static string ReturnMapBasePath(string pack = "", string creator = "")
    {
        // Parameters come as (pack, creator) and are passed to ReturnPackPath as (creator, pack),
        // so callers give the pack name first. The playlist, ambience preset and SFX palette
        // methods below use the same order.
        if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "Maps/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "Maps/");
        }

        return FilePathLocation.ReturnPackPath(creator, pack) + "Maps/";

    }

    public static string ReturnPlaylistBasePath(string pack = "", string creator = "")
    {
        // With both empty, ReturnPackPath yields dataPath + "MyAssets/", so the folder created
        // here is the same MyAssets/Playlists/ that is returned. Null arguments skip this branch
        // but reach the same folder, because ReturnPackPath treats null as empty.
        if (pack == "" && creator == "")
        {
            if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "Playlists/"))
            {
                Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "Playlists/");
            }

            return dataPath + "MyAssets/Playlists/";
        }

        if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "Playlists/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "Playlists/");
        }

        return FilePathLocation.ReturnPackPath(creator, pack) + "Playlists/";

    }

    public static string ReturnAmbiencePresetBasePath(string pack = "", string creator = "")
    {
        if (pack == "" && creator == "")
        {
            if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "AmbiencePresets/"))
            {
                Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "AmbiencePresets/");
            }

            return dataPath + "MyAssets/AmbiencePresets/";
        }

        if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "AmbiencePresets/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "AmbiencePresets/");
        }

        return FilePathLocation.ReturnPackPath(creator, pack) + "AmbiencePresets/";
    }

    public static string ReturnSFXPaletteBasePath(string pack = "", string creator = "")
    {
        if (pack == "" && creator == "")
        {
            if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "SFXPalettes/"))
            {
                Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "SFXPalettes/");
            }

            return dataPath + "MyAssets/SFXPalettes/";
        }

        if (!Directory.Exists(FilePathLocation.ReturnPackPath(creator, pack) + "SFXPalettes/"))
        {
            Directory.CreateDirectory(FilePathLocation.ReturnPackPath(creator, pack) + "SFXPalettes/");
        }

        return FilePathLocation.ReturnPackPath(creator, pack) + "SFXPalettes/";
    }

    /// <summary>
    /// Rebuilds miscPath from dataPath when it is empty, then creates the folder if missing, so the
    /// folder exists whenever the path is returned.
    /// </summary>
    public static string ReturnMiscPath()
    {
        if (string.IsNullOrEmpty(miscPath))
        {
            miscPath = string.Format("{0}{1}", FilePathLocation.dataPath, "MyAssets/Misc/");
        }

        if (!Directory.Exists(miscPath))
        {
            Directory.CreateDirectory(miscPath);
        }

        return miscPath;
    }

    /// <summary>
    /// Returns the PackCreatorPacks/ path set by SetPaths without touching the disk. It is null
    /// before SetPaths has run.
    /// </summary>
    public static string ReturnPackCreatorPacksPath()
    {
        return packExportPath;
    }

    #endregion

    #region Filepath Setting and Fetching

    private static bool packPathOverridden = false;

    private static string localPath;
    /// <summary>
    /// Computed lazily once: the parent of Application.dataPath, with backslashes turned into
    /// slashes and exactly one trailing slash. Later reads return the cached value, and the setter
    /// stores nothing.
    /// </summary>
    public static string LocalPath
    {
        get
        {
            if (string.IsNullOrEmpty(localPath))
            {
                string path = Directory.GetParent(Application.dataPath).FullName.Replace('\\', '/');

                path = path.TrimEnd('/');

                localPath = path + "/";
            }

            return localPath;
        }

        private set { }
    }

    /// <summary>
    /// The Export/ folder under dataPath, assigned and created by SetPaths.
    /// </summary>
    public static string exportPath;

    private static string packExportPath;

    //Directory of where this Toolkit installation is, possibly through a symlink or mount.
    public static string dataPath;

    //Directory of where Toolkit is making temporary files
    public static string tempPath;

    //Directory of where Temp/Delete/ is. 
    public static string deletePath;

    //Directory of where packs are
    public static string packsBasePath;

    //Miscellaneous Path that isn't represented elsewhere
    public static string miscPath;

    #endregion

    #region Pack Fetching and Selecting
    /// <summary>
    /// Current folder of the browser. OpenFolder appends to it and BackOneFolder trims it, and both
    /// expect it to end with '/'.
    /// </summary>
    private static string selectedFolder = "";

    /// <summary>
    /// Lower bound for BackOneFolder, and selectedFolder is expected to start with it.
    /// </summary>
    private static string baseFolder = "";

    /// <summary>
    /// Returns the actual path of a string formatted as 
    /// '[folders separated by /]|[Pack Name]|[Pack Author]|[Drawer Name]'
    /// If server, then the Pack Name, Pack Author, and Drawer Name are all '?'
    /// </summary>
    public static string ResolveFolderPath(string path)
    {
        // Expects exactly four '|'-separated parts. Part 0 is ignored, part 1 is the folder below
        // the pack, part 2 is the creator and part 3 is the pack name. Example:
        // "x|Maps/|Ann|Forest" gives Packs/AnnForest/Maps/. Any other count of parts, or "?" as
        // creator or name, returns null.
        string[] folderData = path.Split('|');
        if (folderData.Length != 4)
        {
            return null;
        }

        string folderPath = folderData[1];
        string packCreator = folderData[2];
        if (packCreator == "?")
        {
            return null;
        }

        string packName = folderData[3];
        if (packName == "?")
        {
            return null;
        }

        return FilePathLocation.ReturnPackPath(packCreator, packName) + folderPath;
    }
    /// <summary>
    /// Gets the last folder in the path. If no '/', returns path.
    /// </summary>
    public static string GetLastFolderName(string path)
    {
        // Example: "a/b/c/" drops its final slash, and the text after the last '/' is "c". "c"
        // with no slash is returned whole, and "" stays "".
        if (path.EndsWith('/'))
        {
            path = path.Substring(0, path.Length - 1);
        }

        return path.Substring(path.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// Adds a folder in the current directory
    /// </summary>
    public static void AddFolder(string folderName)
    {
        // Nothing is created without a selected folder. folderName is appended with no separator,
        // so the selection's trailing slash is what keeps the new folder inside it.
        if (string.IsNullOrEmpty(FilePathLocation.selectedFolder))
            return;

        if (!System.IO.Directory.Exists(FilePathLocation.selectedFolder + folderName))
        {
            System.IO.Directory.CreateDirectory(FilePathLocation.selectedFolder + folderName);
            if (FilePathLocation.OnFolderCreated != null)
                FilePathLocation.OnFolderCreated();
        }
    }

    /// <summary>
    /// Creates exactly the given path, whatever the selection is, and raises OnFolderCreated only
    /// if the path did not already exist.
    /// </summary>
    public static void AddFolderDirectly(string path)
    {
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
            if (FilePathLocation.OnFolderCreated != null)
                FilePathLocation.OnFolderCreated();
        }
    }

    public static string BackOneFolder()
    {
        // At the base, the selection stays where it is and no event is raised.
        if (selectedFolder == baseFolder)
            return selectedFolder;

        // Takes the text between the base and the final slash. Example: base "R/" and selection
        // "R/a/b/" give "a/b", whose last '/' is at index 1, so the selection becomes "R/a/". From
        // "R/a/", the text "a" has no slash and the selection returns to "R/".
        string relativeFolder = selectedFolder.Substring(baseFolder.Length, selectedFolder.Length - 1 - baseFolder.Length);
        int lastSlash = relativeFolder.LastIndexOf('/');
        if (lastSlash == -1)
        {
            selectedFolder = baseFolder;
        }
        else
        {
            selectedFolder = baseFolder + relativeFolder.Substring(0, lastSlash + 1);
        }


        if (FilePathLocation.OnCurrentFolderChanged != null)
            FilePathLocation.OnCurrentFolderChanged();
        return selectedFolder;
    }

    public static string OpenFolder(string folder)
    {
        // Appends with no separator, so BackOneFolder steps back one level only if folder ends
        // with '/'.
        selectedFolder += folder;
        if (FilePathLocation.OnCurrentFolderChanged != null)
            FilePathLocation.OnCurrentFolderChanged();
        return selectedFolder;
    }

    public static void SetSelectedFolder(string folder)
    {
        if (selectedFolder != folder)
        {
            selectedFolder = folder;
            if (FilePathLocation.OnCurrentFolderChanged != null)
                FilePathLocation.OnCurrentFolderChanged();
        }
    }

    /// <summary>
    /// Returns the currently selected folder
    /// </summary>
    public static string SelectedFolder
    {
        get
        {
            return selectedFolder;
        }
    }

    /// <summary>
    /// Sets a base folder, and selects it. Can only back up to this folder.
    /// </summary>
    public static void SetBaseFolder(string folder)
    {
        // The base is set before the selection, so OnCurrentFolderChanged listeners already see
        // the new BaseFolder. No event is raised if the folder was already selected.
        baseFolder = folder;
        FilePathLocation.SetSelectedFolder(folder);
    }

    public static string BaseFolder
    {
        get
        {
            return baseFolder;
        }
    }

    #endregion

    #region File Explorer

    /// <summary>
    /// Created by SetPaths. Holds the folders shown as expanded, matched by exact string.
    /// </summary>
    private static List<string> openFolders;
    /// <summary>
    /// The folder awaiting confirmation. It is shared between DeleteFolder and the callback
    /// DeleteFolderConfirm, which clears it.
    /// </summary>
    private static string proposedDeleteFolder;

    /// <summary>
    /// Flips the folder's membership and returns the new state: true when it was just opened, false
    /// when it was just closed.
    /// </summary>
    public static bool ToggleFolder(string folder)
    {
        if (FilePathLocation.FolderOpen(folder))
        {
            openFolders.Remove(folder);
            return false;
        }

        openFolders.Add(folder);
        return true;
    }

    public static bool FolderOpen(string folder)
    {
        return openFolders.Contains(folder);
    }

    public static void DeleteFolder(string folder, bool prompt)
    {
        // Stored first because the prompt's answer arrives later through DeleteFolderConfirm,
        // which reads this field. A null or empty folder ends here with no prompt.
        proposedDeleteFolder = folder;
        if (!string.IsNullOrEmpty(proposedDeleteFolder))
        {
            if (prompt)
            {
                PromptManager.YesNoPrompt("Are you sure you want to delete the directory '" + folder + "'?\nThis will remove everything in this folder!", FilePathLocation.DeleteFolderConfirm);
            }
            else
            {
                FilePathLocation.DeleteFolderConfirm(true);
            }
        }
    }

    /// <summary>
    /// On false, nothing is deleted, and either way the pending folder is cleared. Deletion errors
    /// become alerts instead of exceptions, and OnFolderRemoved is raised only on success.
    /// </summary>
    public static void DeleteFolderConfirm(bool confirm)
    {
        if (confirm)
        {
            try
            {
                FilePathLocation.RecursiveDelete(proposedDeleteFolder);
                if (OnFolderRemoved != null)
                {
                    OnFolderRemoved(proposedDeleteFolder);
                }

                PromptManager.TempPrompt("Directory Deleted", 1f);
            }
            catch (DirectoryNotFoundException)
            {
                PromptManager.AlertPrompt("Error: Could not file folder to delete");
            }
            catch (Exception)
            {
                PromptManager.AlertPrompt("Error: Could not delete folder");
            }
        }

        proposedDeleteFolder = null;
    }

    /// <summary>
    /// Depth-first move. It creates the destination folder, moves this folder's files through
    /// FilesManager.MoveFile, recurses into each subfolder, then deletes the source. A missing path
    /// returns at once, and subPath is passed unchanged at every level.
    /// </summary>
    public static void RecursiveMove(string path, string newBasePath, string basePath, string subPath = "")
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        // The destination keeps the source's position below basePath, so path must start with
        // basePath.
        string subDirectory = path.Substring(basePath.Length);
        string newDir = (newBasePath + subPath + "/" + subDirectory + "/").Replace('\\', '/');

        if (!Directory.Exists(newDir))
        {
            Directory.CreateDirectory(newDir);
        }

        foreach (var file in Directory.GetFiles(path))
        {
            FilesManager.MoveFile(file.Replace('\\', '/'), newDir, true, false);
        }

        foreach (var subdir in Directory.GetDirectories(path))
        {
            RecursiveMove(subdir, newBasePath, basePath, subPath);
        }

        // The recursive calls have already moved and deleted the children, so this removes what
        // remains of the source. Access-denied errors and files in use by another process become
        // alerts and the method returns normally. Any other exception is rethrown.
        try
        {
            Directory.Delete(path, true);

            if (OnFolderRemoved != null)
            {
                OnFolderRemoved(path);
            }
        }
        catch (UnauthorizedAccessException)
        {
            PromptManager.AlertPrompt("Access to the following path was forbidden by your OS:" + path);
        }
        catch (System.IO.IOException e)
        {
            if (e.Message.Contains("Access to the path"))
            {
                PromptManager.AlertPrompt("Access to the following path was forbidden by your OS:" + path);
            }
            else if (e.Message.Contains("it is being used by another process"))
            {
                if (e.Message.Contains("Dropbox"))
                {
                    PromptManager.AlertPrompt("Could not move files. Disable Dropbox syncing and try again.");
                }
                else
                {
                    PromptManager.AlertPrompt("Could not move files. If you are using a cloud drive, disable syncing and try again.");
                }
            }
            else
            {
                throw e;
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Copies the tree under path into newBasePath + subPath, keeping each folder's position below
    /// basePath. Example: basePath "A/src/", path "A/src/x", newBasePath "B/" and an empty subPath
    /// give "B/x/". A missing source is not checked, and the source is left in place.
    /// </summary>
    public static void RecursiveCopy(string path, string newBasePath, string basePath, string subPath = "")
    {
        string subDirectory = path.Substring(basePath.Length);
        string newDir = newBasePath + subPath + subDirectory + "/";

        if (!Directory.Exists(newDir))
        {
            Directory.CreateDirectory(newDir);
        }

        foreach (var file in Directory.GetFiles(path))
        {
            string sourceFile = Path.GetFileName(file);
            if (File.Exists(newDir + sourceFile)) File.Delete(newDir + sourceFile); //File.Copy fails if the file already exists
            File.Copy(file, newDir + sourceFile);
            // Files ending in .rwfile, .rwnote or .rwmap are copied without being passed to
            // DrasavoLibraryUpgrade.FileAdded.
            if (!sourceFile.EndsWith(".rwfile") && !sourceFile.EndsWith(".rwnote") && !sourceFile.EndsWith(".rwmap")) DrasavoLibraryUpgrade.FileAdded(newDir + sourceFile, FilesManager.LoadFile(newDir + sourceFile, false));
        }

        foreach (var subdir in Directory.GetDirectories(path))
        {
            RecursiveCopy(subdir, newBasePath, basePath, subPath);
        }
    }

    /// <summary>
    /// Deletes the files first, then each subfolder recursively, then the folder itself, so an
    /// error surfaces at the deepest folder that fails.
    /// </summary>
    public static void RecursiveDelete(string path)
    {

        foreach (var file in Directory.GetFiles(path))
        {
            File.Delete(file);
        }

        foreach (var subdir in Directory.GetDirectories(path))
        {
            RecursiveDelete(subdir);
        }
        {
            // Access-denied alerts are queued through ThreadDispatcher.AddTask. An IOException
            // whose message contains the "\\?\" prefix shows its alert directly. Any other failure
            // is logged and rethrown.
            try
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException e)
            {
                if (e.Message.Contains("Google Drive") || e.Message.Contains("Dropbox") || e.Message.Contains("OneDrive"))
                {
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("Could not delete the directory:\n" + path + "\nThis is likely due to your data folder being in a shared drive.\nTry disabling syncing and attempting this again"));
                }
                else
                {
                    ThreadDispatcher.AddTask(() => PromptManager.AlertPrompt("An error occurred deleting this directory: " + path + "\nToolkit does not have authorization to delete the directory. You may need to delete this directory manually through your file browser"));
                }
            }
            catch (IOException e)
            {
                if (e.Message.Contains("\\\\?\\"))
                {
                    //This means there was a failure because a Google Drive file had both upper/lowercase version of another, which apparently is impossible to parse.
                    PromptManager.AlertPrompt("Your Google Drive syncing is preventing this operation.\nPlease disable syncing and try again.");
                }
                else
                {
                    Debug.Log("IOError attempting to delete directory: " + path);
                    Debug.Log("Cause of error: " + e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error attempting to delete directory: " + path);
                Debug.Log("Cause of error: " + e.Message);
                Debug.Log("Number of files in directory: " + Directory.GetFiles(path).Length);
                throw e;
            }
        }
    }

    #endregion
}
