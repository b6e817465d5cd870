/*
 * Represents a map tile that links to content such as a note, song, website, window, folder,
 * hotkey or map bookmark. It records the content's path and a display type string worked out from
 * that path or from the content itself. That type string picks the default tint through
 * MapOptions.mapIconDefaultColour, and only note links can be duplicated: duplication copies the
 * note file and points the tile at the copy. The tint and lower-level visibility flags travel with
 * copies, and they get fixed defaults when the source is not a link or when deserialized data
 * lacks them.
 */
using System.Runtime.Serialization;

[System.Serializable]
public class DrasavoTilePresetContentLink : DrasavoTilePresetBase
{
    /// <summary>
    /// Holds either a relative file path (DuplicateToken checks it with FileExistsRelative) or a
    /// prefixed link string such as one starting with WINDOW|, FOLDER| or HKEY|.
    /// </summary>
    protected string _contentBasePath;
    protected string _contentType; // The sort of link that this file represents (ie. Song, Note, Website...)

    protected bool _onlyShowOnMyLevel;

    protected bool _useDefaultTint;
    protected bool _visibleOnLowerLevels;

    /// <summary>
    /// Excluded from serialization, so it is false again after loading until SetAsVideoFile runs.
    /// </summary>
    [System.NonSerialized]
    public bool _videoFile;

    public DrasavoTilePresetContentLink(ContentItem content) : base
    (
        FilesManager.GetContentName(content.Content),
        "",
        "",
        DrasavoTile.TileType.UNDEFINED,
        DrasavoTileUpgrade.TileCategory.Image
    ) {
        UnityEngine.Debug.Log("Creating content link: " + content);
        _contentBasePath = content.FilePath;

        // The checks run in order and the first match wins. A path starting with WINDOW| is a
        // Window even if it contains ://, and a path containing both :// and |B| is a Website.
        if (content.FilePath.StartsWith("WINDOW|"))
        {
            _contentType = "Window";
        }
        else if (content.FilePath.ToLower().Contains("://"))
        {
            _contentType = "Website";
        }
        else if (content.FilePath.Contains("|B|"))
        {
            _contentType = "Map Bookmark";
        }
        else if (content.FilePath.StartsWith("Menu"))
        {
            _contentType = "T2 Shortcut";
        }
        else if (content.FilePath.StartsWith("FOLDER|"))
        {
            _contentType = "Folder";
        }
        else if (content.FilePath.StartsWith("HKEY|"))
        {
            _contentType = "Hotkey";
        }
        else
        {
            // A path with none of these markers takes its type from the content object through the
            // library's type detection, converted to a display name.
            _contentType = FilesManager.TypeNiceName(DrasavoLibraryUpgrade.ContentNiceType(content.Content, content.FullFilePath));
        }

        // Every new link starts hidden and with the default tint enabled; only the note check
        // below can make one visible.
        _hidden = true;

        _useDefaultTint = true;
        _visibleOnLowerLevels = false;

        bool setDefaultTint = true;
        // Only notes that are not markers are shown and keep their own tint
        if ((content.Content is DrasavoNoteUpgradeMeta) && !(content.As<DrasavoNoteUpgradeMeta>().NoteIcon.IconPath.StartsWith("MARKER|")))
        {
            _hidden = false;

            setDefaultTint = false;
        }

        // Marker notes and all non-note content get the colour for their type, while a type with
        // no case in SetDefaultTint keeps its current tint.
        if (setDefaultTint)
        {
            SetDefaultTint();
        }
    }

    public DrasavoTilePresetContentLink(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        _category = tile.Category;

        // Either update using preset data, or tile object data
        if (tile is DrasavoTilePresetContentLink)
        {
            // Only a source that is itself a link supplies the type, path and flags. From any
            // other tile this constructor leaves them unset, so the strings stay null and the
            // flags stay false.
            DrasavoTilePresetContentLink tileCasted = tile as DrasavoTilePresetContentLink;

            _contentType = tileCasted._contentType;
            _contentBasePath = tileCasted._contentBasePath;

            _useDefaultTint = tileCasted._useDefaultTint;
            _visibleOnLowerLevels = tileCasted._visibleOnLowerLevels;
        }

        _onlyShowOnMyLevel = false;
    }

    public void DuplicateToken()
    {
        // Only note links are duplicated, and the comparison ignores case; any other type returns
        // without doing anything.
        if (_contentType.ToLower() == "note")
        {
            // If file doesn't exist, it has probably been renamed; if it has been renamed then it can't be duplicated (because we only track it using the old name)
            if (!FilesManager.FileExistsRelative(Utilities.ReplaceExtension(_contentBasePath, ".rwnote")))
            {
                PromptManager.TempPrompt("Original file no longer exists. Was it moved or renamed?", 0f);
                return;
            }

            // The stored path is turned into the note file's path by swapping its extension to
            // .rwnote before the library lookup.
            DrasavoNoteUpgrade originalNote = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentBasePath, ".rwnote")).As<DrasavoNoteUpgrade>();
            // A marker note is not duplicated, and the tile keeps pointing at the original.
            if (!(originalNote.NoteIcon.IconPath.StartsWith("MARKER|")))
            {
                int duplicateCount = 0;
                // The copy goes in a Map Generated folder named after the current map. That folder
                // sits under the notes folder for this tile's creator and pack, and the note name
                // is made safe for use as a filename.
                string duplicatedNoteFilePath = FilePathLocation.ReturnNotesPath(_tileCreator, _tilePack) + "Map Generated/" + Utilities.AllowableFolderPathString(MapManagerUpgrade.CurrentMap.Name) + "/" + Utilities.AllowableFilenameString(originalNote.Name);
                string duplicatedNoteFullFilePath = duplicatedNoteFilePath + "_" + duplicateCount + ".rwnote";
                // Finds the first free numeric suffix. If Name_0.rwnote exists but Name_1.rwnote
                // does not, the count ends at 1, the file is saved as Name_1.rwnote and the note
                // is renamed Name_1.
                while (FilesManager.FileExists(duplicatedNoteFullFilePath))
                {
                    duplicateCount++;
                    duplicatedNoteFullFilePath = duplicatedNoteFilePath + "_" + duplicateCount + ".rwnote";
                }

                // Duplicate the underlying note file
                DrasavoNoteUpgrade dupedNote = DrasavoNoteUpgrade.NoteCopy(originalNote);
                dupedNote.SetName(dupedNote.Name + "_" + duplicateCount);
                FilesManager.SaveFile(dupedNote, duplicatedNoteFullFilePath);
                // The meta file is built from the copied note and saved beside it. The tile is
                // then pointed at that meta file by cutting the first dataPath.Length characters
                // from its path, which gives a relative path only when the notes path starts with
                // dataPath.
                FilesManager.SaveFile(new DrasavoNoteUpgradeMeta(dupedNote), Utilities.ReplaceExtension(duplicatedNoteFullFilePath, ".rwmeta"));

                // Progress the duplicated tile to track the note file with the new path, instead of the original, completing the duplication
                _contentBasePath = Utilities.ReplaceExtension(duplicatedNoteFullFilePath, ".rwmeta").Substring(FilePathLocation.dataPath.Length);
            }
        }
    }

    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetContentLink otherContentLink = (other as DrasavoTilePresetContentLink);
        // A link source passes its flags across. Any other preset gets false tint and true
        // visibility, the same values SetNewDefaultVariables sets.
        if (otherContentLink != null)
        {
            _useDefaultTint = otherContentLink._useDefaultTint;
            _visibleOnLowerLevels = otherContentLink._visibleOnLowerLevels;
        }
        else
        {
            _useDefaultTint = false;
            _visibleOnLowerLevels = true;
        }

        // The base copy runs after the flags are set, and this method leaves the content path and
        // type as they were.
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
    }

    public string ContentPath => this._contentBasePath;
	public void SetContentPath(string path)
    {
        _contentBasePath = path;
    }

    public string ContentType => this._contentType;

    public void SetAsVideoFile(bool val)
    {
        _videoFile = val;
    }

    public bool UseDefaultTint => this._useDefaultTint;
    public void SetUseDefaultTint(bool val)
    {
        _useDefaultTint = val;

        // A tint flag change asks for a renderer refresh, whereas the visibility setter below asks
        // for a map level refresh.
        RendererUpdateRequired();
    }

    public bool VisibleOnLowerLevels => this._visibleOnLowerLevels;
    public void SetVisibleOnLowerLevels(bool val)
    {
        _visibleOnLowerLevels = val;

        MapLevelUpdateRequired();
    }

    private void SetDefaultTint()
    {
        // Maps the display type to a key of MapOptions.mapIconDefaultColour, with Sound Effect and
        // SFX, Hotkey Profile and Hotkey, and UI Window and Window each sharing a colour. A type
        // with no case, such as Folder or T2 Shortcut from the constructor, leaves _tint as it
        // was.
        switch (_contentType)
        {
            case "Music Playlist":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["Playlist"]);
                return;
            case "Song":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["Song"]);
                return;
            case "Ambience Preset":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["AmbiencePreset"]);
                return;
            case "Sound Effect":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["SFX"]);
                return;
            case "SFX Palette":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["SFXPalette"]);
                return;
            case "SFX":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["SFX"]);
                break;
            case "Map":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["Map"]);
                return;
            case "Hotkey Profile":
            case "Hotkey":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["HotkeyProfile"]);
                return;
            case "Screen Profile":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["ScreenProfile"]);
                return;
            case "UI Window":
            case "Window":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["UIWindow"]);
                return;
            case "Visual media":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["MediaFile"]);
                return;
            case "Note":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["Note"]);
                return;
            case "Map Bookmark":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["Bookmark"]);
                return;
            case "Website":
                _tint = SVector3.FromColor(MapOptions.mapIconDefaultColour["WebLink"]);
                return;
        }
    }
    public UnityEngine.Color GetDefaultTint
    {
        get
        {
            switch (_contentType)
            {
                case "Music Playlist":
                    return MapOptions.mapIconDefaultColour["Playlist"];
                case "Song":
                    return MapOptions.mapIconDefaultColour["Song"];
                case "Ambience Preset":
                    return MapOptions.mapIconDefaultColour["AmbiencePreset"];
                case "Sound Effect":
                    return MapOptions.mapIconDefaultColour["SFX"];
                case "SFX Palette":
                    return MapOptions.mapIconDefaultColour["SFXPalette"];
                case "SFX":
                    return MapOptions.mapIconDefaultColour["SFX"];
                case "Map":
                    return MapOptions.mapIconDefaultColour["Map"];
                case "Hotkey Profile":
                case "Hotkey":
                    return MapOptions.mapIconDefaultColour["HotkeyProfile"];
                case "Screen Profile":
                    return MapOptions.mapIconDefaultColour["ScreenProfile"];
                case "UI Window":
                case "Window":
                    return MapOptions.mapIconDefaultColour["UIWindow"];
                case "Visual media":
                    return MapOptions.mapIconDefaultColour["MediaFile"];
                case "Note":
                    return MapOptions.mapIconDefaultColour["Note"];
                case "Map Bookmark":
                    return MapOptions.mapIconDefaultColour["Bookmark"];
                case "Website":
                    return MapOptions.mapIconDefaultColour["WebLink"];
            }
            // Any type without a case, such as Folder or T2 Shortcut, gets the WebLink colour
            // here, although SetDefaultTint leaves such a tile's tint unchanged.
            return MapOptions.mapIconDefaultColour["WebLink"];
        }
    }

    /// <summary>
    /// Compares base preset fields only and ignores the content path, content type and both flags.
    /// Two links to different content with the same name, position and other base fields therefore
    /// count as equal.
    /// </summary>
    public static bool operator ==(DrasavoTilePresetContentLink s1, DrasavoTilePresetContentLink s2)
    {
        if (ReferenceEquals(s1, null)) return ReferenceEquals(s2, null);
        if (ReferenceEquals(s2, null)) return false;
        return s1._name == s2._name
            && s1._tileName == s2._tileName
            && s1._tilePack == s2._tilePack
            && s1._tileCreator == s2._tileCreator
            && s1._tilePath == s2._tilePath
            && s1._tileType == s2._tileType
            && s1._category == s2._category
            && s1._sortingOrder == s2._sortingOrder
            && s1._position == s2._position
            && s1._mapLevel == s2._mapLevel
            && s1._defaultPlacementType == s2._defaultPlacementType;
    }
    public static bool operator !=(DrasavoTilePresetContentLink s1, DrasavoTilePresetContentLink s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // Accepts an object of this exact type or of the plain base type. A base-typed object is
        // compared with the base class's operator after both sides are cast.
        if (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
        {
            return false;
        }

        if (obj.GetType() == typeof(DrasavoTilePresetBase))
        {
            return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;
        }

        return this == (DrasavoTilePresetContentLink)obj;
    }

    /// <summary>
    /// Runs before the stored fields are read. Saved data that includes these flags overwrites the
    /// values set here, and data without them keeps these values.
    /// </summary>
    [OnDeserializing]
    public void SetNewDefaultVariables(StreamingContext context)
    {
        _useDefaultTint = false;
        _visibleOnLowerLevels = true;
    }
}
