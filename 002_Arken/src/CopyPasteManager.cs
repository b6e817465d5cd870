/*
 * Keeps one static clipboard for note fields, selected map tiles and selected files, and fills or
 * uses it in response to hotkey names and right-click commands hooked up in Initialize. The Copy
 * and Cut hotkeys empty the clipboard and then capture map tiles, storing their positions relative
 * to the selection middle and their map levels relative to the current level. Paste rebuilds those
 * tiles around the mouse. Note fields go through the public CopyField and PasteField pair, and
 * files are gathered from FileSelection and written to a folder by PasteFiles. The shared
 * _fileType decides what a paste acts on, and _cut decides whether source files are deleted after
 * they are copied.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

/// <summary>
/// Manager for both handling copy and pasting, for both notes and maps
/// </summary>
public class CopyPasteManager
{
    #region Variables
    //Note Stuff
    static DrasavoNoteField _copyField;

    //Map Stuff
    static List<DrasavoMapTileUpgradeBase> _tiles;

    //File Stuff
    static List<string> _copiedFiles;

    //General Stuff
    static CopyFileType _fileType;
    /// <summary>
    /// When true, each source file that copies successfully is then deleted, which turns the paste
    /// into a move. It is set back to false at the end of Paste, PasteFiles and ConfirmOverwrite.
    /// </summary>
    static bool _cut;

    public static CopyFileType FileType { get { return _fileType; } }

    public enum CopyFileType
    {
        None,
        MapTile,
        NoteField,
        NoteText,
        StandardText,
        File,
    }
    #endregion

    /// <summary>
    /// Must run before any copy or paste: it creates the lists that NoOfCopiedTiles reads, then
    /// subscribes to the right-click and hotkey events. Calling it twice adds a second
    /// subscription, so every event would be handled twice.
    /// </summary>
    public static void Initialize()
    {
        ResetLists();

        RightClickButton2.OnButtonPressed += ProcessRightClick;

        //Hook into hotkeys
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Each command has its own if rather than else-if, but the command strings differ, so at most
    /// one branch runs per click. copynotefield goes through CopyField, which calls ResetLists, so
    /// copying a note field discards any copied files or tiles.
    /// </summary>
    static void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "copynotefield")
        {
            CopyField(p.Data.As<DrasavoNoteField>());
        }

        // _fileType is set directly, not through ResetLists, so only the file list is rebuilt by
        // CopyFiles and any stored note field or tiles stay in place.
        if (p.Command == "copyfiles" && FileSelection.SelectedContent.Count > 0)
        {
            _cut = false;
            _fileType = CopyFileType.File;
            CopyFiles();
        }

        if (p.Command == "cutfiles")
        {
            // The cut flag is set only when files are selected.
            if (FileSelection.SelectedContent.Count > 0)
            {
                _cut = true;
                _fileType = CopyFileType.File;
                CopyFiles();
            }
        }

        // A paste is ignored unless the last clipboard kind was File; p.Data is read as the
        // destination folder path.
        if (p.Command == "pastefiles" && _fileType == CopyFileType.File)
        {
            PasteFiles(p.Data.As<string>());
        }
    }

    /// <summary>
    /// Maps InputManager hotkey names to actions; the Randomise variant pastes tiles with random
    /// colour, rotation and scale changes. Unknown names do nothing.
    /// </summary>
    static void ProcessHotkey(string function)
    {
        switch (function)
        {
            case "Copy":
                Copy();
                break;
            case "Cut":
                Cut();
                break;
            case "Paste":
                Paste(false);
                break;
            case "Paste - Randomise":
                Paste(true);
                break;
            default:
                break;
        }
    }

    #region Common Handling
    /// <summary>
    /// Replaces the lists with new empty ones instead of clearing them. _cut is left alone, which
    /// is why Copy and Cut set it themselves.
    /// </summary>
    static void ResetLists()
    {
        _copiedFiles = new List<string>();
        _copyField = null;
        _tiles = new List<DrasavoMapTileUpgradeBase>();
        _fileType = CopyFileType.None;
    }

    static void Copy()
    {
        _cut = false;
        PerformCopy();
    }

    static void Cut()
    {
        _cut = true;
        PerformCopy();
    }

    /// <summary>
    /// The clipboard is emptied before the checks, so a copy pressed while typing or in build mode
    /// leaves _fileType as None, and a later Paste does nothing.
    /// </summary>
    static void PerformCopy()
    {
        ResetLists();

        #region Tiles
        // Tiles are taken only when focus is outside a text box, map content is selected, build
        // mode is off and FileSelection has nothing selected.
        if (!TextBoxActive.isInTextbox && SelectedContentManager.NoOfSelectedContent > 0 && !SelectedContentManager.BuildMode && FileSelection.SelectedContent.Count <= 0)
        {
            _fileType = CopyFileType.MapTile;
            CopyTiles();
        }
        #endregion
    }

    /// <summary>
    /// Dispatches on what the last copy stored. File clipboards are pasted through the pastefiles
    /// right-click command instead, so their case does nothing here.
    /// </summary>
    static void Paste(bool randomise)
    {
        switch (_fileType)
        {
            case CopyFileType.MapTile:
                if (!TextBoxActive.isInTextbox)
                {
                    PasteTiles(randomise);
                }
                break;
            case CopyFileType.File:
                break;

            default:
                break;
        }
        _cut = false;
    }
    #endregion

    #region Fields
    /// <summary>
    /// Stores a new instance built by the matching type's constructor, which takes the original as
    /// its argument, so the stored object is separate from the one passed in. The first type test
    /// that matches wins: if one listed type derives from another, the derived type must be tested
    /// first, or it would be rebuilt as its base type. For null or an unlisted type, _copyField
    /// stays null after ResetLists.
    /// </summary>
    public static void CopyField(DrasavoNoteField f)
    {
        ResetLists();

        if (f is DrasavoNoteFieldCategory)
        {
            _copyField = new DrasavoNoteFieldCategory(f as DrasavoNoteFieldCategory);
        }
        else if (f is DrasavoNoteFieldText)
        {
            _copyField = new DrasavoNoteFieldText(f as DrasavoNoteFieldText);
        }
        else if (f is DrasavoNoteFieldMedia)
        {
            _copyField = new DrasavoNoteFieldMedia(f as DrasavoNoteFieldMedia);
        }
        else if (f is DrasavoNoteFieldHLine)
        {
            _copyField = new DrasavoNoteFieldHLine(f as DrasavoNoteFieldHLine);
        }
        else if (f is DrasavoNoteFieldIcon)
        {
            _copyField = new DrasavoNoteFieldIcon(f as DrasavoNoteFieldIcon);
        }
        else if (f is DrasavoNoteFieldVision)
        {
            _copyField = new DrasavoNoteFieldVision(f as DrasavoNoteFieldVision);
        }
        else if (f is DrasavoNoteFieldSize)
        {
            _copyField = new DrasavoNoteFieldSize(f as DrasavoNoteFieldSize);
        }
        else if (f is DrasavoNoteFieldStatCollection)
        {
            _copyField = new DrasavoNoteFieldStatCollection(f as DrasavoNoteFieldStatCollection);
        }
        else if (f is DrasavoNoteFieldStatBlock5e)
        {
            _copyField = new DrasavoNoteFieldStatBlock5e(f as DrasavoNoteFieldStatBlock5e);
        }
        else if (f is DrasavoNoteFieldStat)
        {
            _copyField = new DrasavoNoteFieldStat(f as DrasavoNoteFieldStat);
        }
        else if (f is DrasavoNoteFieldControllable)
        {
            _copyField = new DrasavoNoteFieldControllable(f as DrasavoNoteFieldControllable);
        }
        else if (f is DrasavoNoteFieldRollableTable)
        {
            _copyField = new DrasavoNoteFieldRollableTable(f as DrasavoNoteFieldRollableTable);
        }
    }

    /// <summary>
    /// Builds a new instance on every call, so the same copied field can be pasted many times
    /// without two notes sharing one object. When nothing has been copied, _copyField is null, no
    /// test matches and null is returned. Unlike Paste, this does not check _fileType.
    /// </summary>
    public static DrasavoNoteField PasteField()
    {
        if (_copyField is DrasavoNoteFieldCategory)
        {
            return new DrasavoNoteFieldCategory(_copyField as DrasavoNoteFieldCategory);
        }
        else if (_copyField is DrasavoNoteFieldText)
        {
            return new DrasavoNoteFieldText(_copyField as DrasavoNoteFieldText);
        }
        else if (_copyField is DrasavoNoteFieldMedia)
        {
            return new DrasavoNoteFieldMedia(_copyField as DrasavoNoteFieldMedia);
        }
        else if (_copyField is DrasavoNoteFieldHLine)
        {
            return new DrasavoNoteFieldHLine(_copyField as DrasavoNoteFieldHLine);
        }
        else if (_copyField is DrasavoNoteFieldIcon)
        {
            return new DrasavoNoteFieldIcon(_copyField as DrasavoNoteFieldIcon);
        }
        else if (_copyField is DrasavoNoteFieldVision)
        {
            return new DrasavoNoteFieldVision(_copyField as DrasavoNoteFieldVision);
        }
        else if (_copyField is DrasavoNoteFieldSize)
        {
            return new DrasavoNoteFieldSize(_copyField as DrasavoNoteFieldSize);
        }
        else if (_copyField is DrasavoNoteFieldStatCollection)
        {
            return new DrasavoNoteFieldStatCollection(_copyField as DrasavoNoteFieldStatCollection);
        }
        else if (_copyField is DrasavoNoteFieldStatBlock5e)
        {
            return new DrasavoNoteFieldStatBlock5e(_copyField as DrasavoNoteFieldStatBlock5e);
        }
        else if (_copyField is DrasavoNoteFieldStat)
        {
            return new DrasavoNoteFieldStat(_copyField as DrasavoNoteFieldStat);
        }
        else if (_copyField is DrasavoNoteFieldControllable)
        {
            return new DrasavoNoteFieldControllable(_copyField as DrasavoNoteFieldControllable);
        }
        else if (_copyField is DrasavoNoteFieldRollableTable)
        {
            return new DrasavoNoteFieldRollableTable(_copyField as DrasavoNoteFieldRollableTable);
        }
        else
        {
            return _copyField;
        }
    }
    #endregion

    #region Tile Copy/Paste
    static void CopyTiles()
    {
        _tiles = new List<DrasavoMapTileUpgradeBase>();

        Vector2 middle = TileHolder.instance.trueMiddle;

        // Tiles are visited in ascending SortingOrder, so the clipboard list, and therefore the
        // paste order, follows that ordering. Each stored copy then gets sort order 0. Tiles whose
        // load failed are skipped.
        foreach (MapObjectUpgrade tile in TileHolder.instance.SelectedTiles.OrderBy(x=>x.MyTile.TileInfo.SortingOrder))
        {
            if (tile.LoadFailed == false)
            {
                Debug.Log("My tile type: " + tile.MyTile.TileInfo.GetType());
                DrasavoMapTileUpgradeBase t = new DrasavoMapTileUpgradeBase(tile.MyTile, false);
                t.TileInfo.SetSortOrder(0);
                // Example: a tile at (10, 4) with trueMiddle at (6, 2) is stored at (4, 2);
                // pasting with the mouse at world point (20, 20) later places it at (24, 22).
                t.TileInfo.SetPosition(new SVector2(tile.MyTile.TileInfo.Position.x - middle.x, tile.MyTile.TileInfo.Position.y - middle.y), true);
                // Example: a tile on level 3, copied while level 1 is active, is stored as 2;
                // pasting while level 0 is active puts it on level 2.
                t.TileInfo.SetMapLevel(tile.MyTile.TileInfo.MapLevel - MapOptions.mapLevel);

                Debug.Log("Added tile: " + t + " -- " + t.TileInfo.GetType());
                _tiles.Add(t);
            }
        }

        // The prompt appears only when at least one tile was captured, so a selection made up
        // entirely of failed tiles is copied without a message.
        if (_tiles.Count > 0)
        {
            PromptManager.TempPrompt("Copied " + _tiles.Count.ToString() + " tiles", 1f);
        }
    }

    /// <summary>
    /// Each clipboard tile becomes a new map object under the object tagged MapTileHolder. _tiles
    /// itself is only read, so the same clipboard can be pasted again and again.
    /// </summary>
    static void PasteTiles(bool randomise)
    {
        Debug.Log("Pasting tiles!");

        //Check tiles for groups - we need to atomize them so they don't mess with the original
        Dictionary<int, List<DrasavoTilePresetBase>> groups = new Dictionary<int, List<DrasavoTilePresetBase>>();

        //Keep track of paste reference
        List<MapObjectUpgrade> pastedTiles = new List<MapObjectUpgrade>();

        foreach (DrasavoMapTileUpgradeBase baseT in _tiles)
        {
            // A content link is skipped, with a prompt, when no file exists at its path under any
            // of the five extensions tried; the other tiles are still pasted.
            if(baseT.TileInfo is DrasavoTilePresetContentLink)
            {
                if(FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)baseT.TileInfo).ContentPath.ReplaceExtension(".rwnote")) == false
                    && FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)baseT.TileInfo).ContentPath.ReplaceExtension(".rwmap")) == false
                    && FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)baseT.TileInfo).ContentPath.ReplaceExtension(".rwamb")) == false
                    && FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)baseT.TileInfo).ContentPath.ReplaceExtension(".rwsfx")) == false
                    && FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)baseT.TileInfo).ContentPath.ReplaceExtension(".rwpl")) == false)
                {
                    PromptManager.TempPrompt("Original file no longer exists. Was it moved or renamed?", 0);
                    continue;
                }
            }

            Debug.Log("Tile: " + baseT + " -- " + baseT.TileInfo.GetType());
            // The work is done on a new tile built from the clipboard entry, so the position,
            // level and random changes below are never written back into _tiles.
            DrasavoMapTileUpgradeBase t = new DrasavoMapTileUpgradeBase(baseT, false);

            if (t.TileInfo is DrasavoTilePresetContentLink)
            {
                ((DrasavoTilePresetContentLink)t.TileInfo).DuplicateToken();
            }

            t.TileInfo.SetPosition(MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + t.TileInfo.Position.ToVector2());
            t.TileInfo.SetMapLevel(MapOptions.mapLevel + t.TileInfo.MapLevel);

            // Each property moves by a random offset between minus and plus its
            // MapPlacementOptions range. Scale is multiplied by one factor for both axes: with min
            // 0.8 and max 1.2, a scale of (2, 2) ends up between (1.6, 1.6) and (2.4, 2.4),
            // keeping its aspect ratio.
            if (randomise)
            {
                t.TileInfo.SetHue(t.TileInfo.Hue + Random.Range(-MapPlacementOptions.randomHue, MapPlacementOptions.randomHue));
                t.TileInfo.SetSaturation(t.TileInfo.Saturation + Random.Range(-MapPlacementOptions.randomSaturation, MapPlacementOptions.randomSaturation));
                t.TileInfo.SetBrightness(t.TileInfo.Brightness + Random.Range(-MapPlacementOptions.randomBrightness, MapPlacementOptions.randomBrightness));
                t.TileInfo.SetRotation(t.TileInfo.Rotation + Random.Range(-MapPlacementOptions.randomRotation, MapPlacementOptions.randomRotation), true);
                t.TileInfo.SetScale(new SVector2(t.TileInfo.Scale.ToVector2() * Random.Range(MapPlacementOptions.randomScaleMin, MapPlacementOptions.randomScaleMax)), true);

            }

            GameObject g = Object.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            g.GetComponent<MapObjectUpgrade>().Initialize(new DrasavoMapTileUpgradeBase(t, false), false);
            g.GetComponent<MapObjectUpgrade>().FullRefresh();

            // GroupID is read from the clipboard entry, and a negative value leaves the tile
            // ungrouped. The new TileInfo of each pasted tile is collected under its old ID.
            int groupID = baseT.TileInfo.GroupID;
            if (groupID >= 0)
            {
                if (!groups.ContainsKey(groupID))
                {
                    groups.Add(groupID, new List<DrasavoTilePresetBase>());
                }

                groups[groupID].Add(g.GetComponent<MapObjectUpgrade>().MyTile.TileInfo);
            }

            pastedTiles.Add(g.GetComponent<MapObjectUpgrade>());
        }

        //Create groups if we've copied any tiles that were already in groups
        foreach (int groupID in groups.Keys)
        {
            // Each list becomes a new group made of the pasted tiles only. For example, tiles with
            // GroupIDs 5, 5 and -1 give one new group of two tiles.
            TileManager.CreateGroup(groups[groupID]);
        }

        // All pasted objects are recorded together as a single MapActionCreate.
        MapActionManager.AddAction(new MapActionCreate(pastedTiles.ToArray()));

        if (_tiles.Count > 0)
        {
            PromptManager.TempPrompt("Pasted " + _tiles.Count.ToString() + " tiles", 1f);
        }

    }

    /// <summary>
    /// Reading this before Initialize or ResetLists has created _tiles would throw, because the
    /// list would still be null.
    /// </summary>
    public static int NoOfCopiedTiles
    {
        get
        {
            return (_tiles.Count);
        }
    }
    #endregion

    #region File Copy/Paste
    /// <summary>
    /// Rebuilds only the file list. Whether the later paste copies or moves comes from _cut, which
    /// callers set beforehand. The first selected path that does not contain the pack path ends the
    /// copy with a prompt.
    /// </summary>
    public static void CopyFiles()
    {
        _copiedFiles = new List<string>();

        foreach (MultiSelectable content in FileSelection.SelectedContent)
        {
            if (!content.GetFullFilePathOfSelectedContent.Contains(FilePathLocation.ReturnPackPath("", "")))
            {
                PromptManager.TempPrompt("Official assets can not be copy/pasted", 1f);
                return;
            }
            _copiedFiles.Add(content.GetFullFilePathOfSelectedContent);
        }

        // The wording follows _cut, for example "Cut 3 files" or "Copied 3 files".
        PromptManager.TempPrompt((_cut ? "Cut " : "Copied ") + _copiedFiles.Count.ToString() + " files", 0.75f);
    }

    /// <summary>
    /// Same as CopyFiles, with _cut set first; _fileType is not changed here.
    /// </summary>
    public static void CutFiles()
    {
        _cut = true;
        CopyFiles();
    }

    /// <summary>
    /// Checks run in this order: a non-empty list, removal of sources that no longer exist, a
    /// destination suited to the first file's type, and a destination other than a source folder.
    /// If any names clash, the paste is handed to ConfirmOverwrite through a yes/no prompt.
    /// </summary>
    public static void PasteFiles(string location)
    {
        if (_copiedFiles == null)
        {
            return;
        }

        if (_copiedFiles.Count == 0)
        {
            return;
        }

        //Clear any files that have moved without our knowing
        for (int i = _copiedFiles.Count - 1; i >= 0; i--)
        {
            // Walking backwards lets RemoveAt drop entries without shifting the indices that are
            // still to be visited.
            if (!FilesManager.FileExists(_copiedFiles[i]))
            {
                _copiedFiles.RemoveAt(i);
            }
        }

        if (_copiedFiles.Count == 0)
        {
            return;
        }

        //Check if the location is relevant to the type of files they're trying to paste
        if (!location.Contains(FilesManager.GetBasePathForType("", "", FilesManager.LoadFile(_copiedFiles[0], false).GetType().ToString())))
        {
            PromptManager.TempPrompt("This is not a valid location to place this file!", 1.5f);
            return;
        }

        bool alreadyExistsAsDir = false;

        //Check if they are trying to paste in the same directory
        foreach (string copiedFile in _copiedFiles)
        {
            Debug.Log("Paths:\n" + Path.GetDirectoryName(copiedFile).Replace('\\', '/') + "\n" + location);
            // This is a plain string comparison: a source whose folder comes back as Maps\Town
            // becomes "Maps/Town/" after the replacement and the added slash. So it matches only a
            // location written with forward slashes and a trailing slash.
            if ((Path.GetDirectoryName(copiedFile).Replace('\\', '/') + "/") == location)
            {
                alreadyExistsAsDir = true;
            }
        }

        if (alreadyExistsAsDir)
        {
            PromptManager.AlertPrompt("Can't paste files into the same directory you're copying from");
            return;
        }

        // On a clash, the location is kept in proposedPasteLocation and the method returns;
        // ConfirmOverwrite finishes the paste after the user answers.
        int filesSame = FilesManager.NoOfSameFilesAtLocation(_copiedFiles, location);

        if (filesSame > 0)
        {
            proposedPasteLocation = location;
            PromptManager.YesNoPrompt("There are " + filesSame.ToString() + " files with the same name at this location.\nWould you like to overwrite?", ConfirmOverwrite);
            return;
        }
            
        Debug.Log("Copied files length: " + _copiedFiles.Count);

        //Try to paste files
        foreach (string copiedFile in _copiedFiles)
        {
            // A source is deleted only after its copy reports success, so a failed copy never
            // removes the original.
            if (FilesManager.CopyFile(copiedFile, location, true))
            {
                if (_cut)
                {
                    FilesManager.DeleteFile(copiedFile, false);
                }
            }
        }

        _cut = false;
    }

    /// <summary>
    /// Destination carried from PasteFiles to the later answer of its overwrite prompt.
    /// </summary>
    static string proposedPasteLocation;
    /// <summary>
    /// The user's answer is passed straight through as CopyFile's overwrite flag. As in PasteFiles,
    /// cut sources are deleted only after a successful copy.
    /// </summary>
    static void ConfirmOverwrite(bool overwrite)
    {
        //Try to paste files
        foreach (string copiedFile in _copiedFiles)
        {
            if (FilesManager.CopyFile(copiedFile, proposedPasteLocation, overwrite))
            {
                if (_cut)
                {
                    FilesManager.DeleteFile(copiedFile, false);
                }
            }
        }

        _cut = false;
    }

    static List<string> CopiedFiles
    {
        get
        {
            return _copiedFiles;
        }
    }
    #endregion
}
