/*
 * Keeps a static cache from tile presets to loaded tile objects, plus a second map from path-less
 * preset keys to relative file paths found by searches, and a set of built-in placeholder tiles
 * built from bundled resources. Initialize must run first: it creates both maps, builds the
 * placeholders and subscribes to map-clear and pack-change events. GetTileForPreset is the main
 * entry point. It answers built-in presets from the placeholders, applies official renames, checks
 * the cache, and otherwise usually loads through AddTile, which may search the index for a file
 * that has moved. A preset whose data file is missing is cached with a null tile until
 * RefreshNullTiles drops that entry.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class LoadedTiles
{
    /// <summary>
    /// Cache of loaded tiles. A null value marks a preset whose data file was not found. AddTile
    /// skips any key already present, so that preset is not retried until RefreshNullTiles or
    /// RemoveTile removes the entry.
    /// </summary>
    private static Dictionary<ArkenTilePresetBase, ArkenTileUpgrade> _tiles;
    /// <summary>
    /// Maps the path-less form of a preset (from PresetEmptyPath) to the relative file path that an
    /// index or file-system search found for it. Later lookups reuse this path instead of searching
    /// again.
    /// </summary>
    private static Dictionary<ArkenTilePresetBase, string> _presetfiles;
    /// <summary>
    /// Placeholder tiles filled by CreateDefaultTintObject. They are built again each time
    /// ClearTiles runs.
    /// </summary>
    private static ArkenTileUpgrade _flatTintable;
    private static ArkenTileUpgrade _lightSourceSprite;
    private static ArkenTileUpgrade _lineShadowTwoSided;
    private static ArkenTileUpgrade _lineShadowOneSided;
    private static ArkenTileUpgrade _ambienceIcon;
    private static ArkenTileUpgrade _noteDefaulticon;

    public static void Initialize()
    {
        // Both maps start empty, and the placeholders are built next so built-in lookups work
        // before any tile has been added.
        _tiles = new Dictionary<ArkenTilePresetBase, ArkenTileUpgrade>();
        _presetfiles = new Dictionary<ArkenTilePresetBase, string>();
        // This runs before the event subscriptions, so if it throws, Initialize stops and neither
        // handler is attached.
        CreateDefaultTintObject();
        // Clearing the map releases every cached tile and rebuilds the placeholders. A change in
        // enabled packs only drops entries whose tile is null, which gives those presets another
        // load attempt.
        MapManagerUpgrade.OnMapCleared += ClearTiles;
        ArkenLibraryUpgrade.OnEnabledPacksChanged += RefreshNullTiles;
    }

    /// <summary>
    /// Builds the fixed placeholder tiles under pack "MastersToolkit" and creator "Quavobex", which
    /// IsBuiltInAsset uses to recognise them. Only the first two fall back to a blank 32x32 texture
    /// when the resource is missing; the rest throw, and the catch logs and rethrows.
    /// </summary>
    private static void CreateDefaultTintObject()
    {
        try
        {
            Debug.Log("Creating flat tintables!");
            _flatTintable = new ArkenTileUpgrade("Colour", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            Debug.Log("Starting IMG 1");
            ArkenImage newImage = new ArkenImage();
            Texture2D tex = Resources.Load("Sprites/DefaultSprite") as Texture2D;
            if(tex == null)
            {
                tex = new Texture2D(32, 32);
            }
            // The first placeholder is encoded as JPG and the later ones as PNG. JPG bytes carry
            // no alpha channel, while the PNG encodings keep it.
            newImage.SetTexRAW(tex.EncodeToJPG(), -1, -1, TextureFormat.ARGB32);
            // The same image serves as both the tile content and its thumbnail, for this
            // placeholder and each of the ones below.
            _flatTintable.SetObjectContent(newImage);
            _flatTintable.SetThumbnail(newImage);
            Debug.Log("Finished IMG 1");

            _lightSourceSprite = new ArkenTileUpgrade("Light Source", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            ArkenImage newImage2 = new ArkenImage();
            Texture2D tex2 = Resources.Load("Sprites/LightSource") as Texture2D;
            if(tex2 == null)
            {
                tex2 = new Texture2D(32, 32);
            }
            newImage2.SetTexRAW(tex2.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            _lightSourceSprite.SetObjectContent(newImage2);
            _lightSourceSprite.SetThumbnail(newImage2);
            Debug.Log("Finished IMG 2");

            _lineShadowOneSided = new ArkenTileUpgrade("LineShadow-OneSided", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            ArkenImage newImage3 = new ArkenImage();
            Texture2D tex3 = Resources.Load("Textures/LineShadow-1sided") as Texture2D;
            newImage3.SetTexRAW(tex3.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            _lineShadowOneSided.SetObjectContent(newImage3);
            _lineShadowOneSided.SetThumbnail(newImage3);
            Debug.Log("Finished IMG 3");

            _lineShadowTwoSided = new ArkenTileUpgrade("LineShadow-TwoSided", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            ArkenImage newImage4 = new ArkenImage();
            Texture2D tex4 = Resources.Load("Textures/LineShadow-2sided") as Texture2D;
            newImage4.SetTexRAW(tex4.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            _lineShadowTwoSided.SetObjectContent(newImage4);
            _lineShadowTwoSided.SetThumbnail(newImage4);
            Debug.Log("Finished IMG 4");

            _ambienceIcon = new ArkenTileUpgrade("Ambience", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            ArkenImage newImage5 = new ArkenImage();
            Texture2D tex5 = Resources.Load("Sprites/AmbienceIcon") as Texture2D;
            newImage5.SetTexRAW(tex5.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            _ambienceIcon.SetObjectContent(newImage5);
            _ambienceIcon.SetThumbnail(newImage5);
            Debug.Log("Finished IMG 5");

            _noteDefaulticon = new ArkenTileUpgrade("NoteDefaultIcon", "MastersToolkit", "Quavobex", ArkenTileUpgrade.TileCategory.Image);
            ArkenImage newImage6 = new ArkenImage();
            Texture2D tex6 = Resources.Load("Textures/Markers/NoteMarker") as Texture2D;
            Debug.Log("Note default icon: " + tex6.name + " -- " + tex6.width.ToString());
            newImage6.SetTexRAW(tex6.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            _noteDefaulticon.SetObjectContent(newImage6);
            _noteDefaulticon.SetThumbnail(newImage6);
            Debug.Log("Finished IMG 6");
        }
        catch(Exception e)
        {
            // The log of the first placeholder shows whether the failure came before or after it
            // was created. The rethrow then makes the calling Initialize or ClearTiles fail as
            // well.
            Debug.Log("Create default tint object crash!");
            Debug.Log("Flat tintable 1: " + _flatTintable?.ToString());
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
    }

    /// <summary>
    /// Treats two kinds of preset as built in: content links whose note content has an icon path
    /// starting with "MARKER|", and any preset whose creator and pack equal the placeholder pair. A
    /// link that resolves to no item, or to an item without content, is not built in. A link that
    /// resolves to other content still goes through the creator and pack test.
    /// </summary>
    public static bool IsBuiltInAsset(ArkenTilePresetBase preset)
    {
        if(preset == null)
        {
            return false;
        }
        if(preset is ArkenTilePresetContentLink)
        {
            ContentItem tileInfo = ArkenLibraryUpgrade.GetContentForRelativeFilePath((preset as ArkenTilePresetContentLink).ContentPath);
            if(tileInfo == null)
            {
                return false;
            }
            if(tileInfo.Content == null)
            {
                return false;
            }
            if(tileInfo.Content is ArkenNoteUpgrade && tileInfo.As<ArkenNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
            {
                return true;
            }
            if(tileInfo.Content is ArkenNoteUpgradeMeta && tileInfo.As<ArkenNoteUpgradeMeta>().NoteIcon.IconPath.StartsWith("MARKER|"))
            {
                return true;
            }
        }
        if(preset.TileCreator != "Quavobex" || preset.TilePack != "MastersToolkit")
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Repeats the marker-note test from IsBuiltInAsset and returns the note icon placeholder when
    /// it matches. Everything else is matched by preset name. For a content link it expects the
    /// path to resolve to an item.
    /// </summary>
    public static ArkenTileUpgrade GetBuiltInAsset(ArkenTilePresetBase preset)
    {
        if(preset is ArkenTilePresetContentLink)
        {
            ContentItem note = ArkenLibraryUpgrade.GetContentForRelativeFilePath((preset as ArkenTilePresetContentLink).ContentPath);
            if(note.Content is ArkenNoteUpgrade && note.As<ArkenNoteUpgrade>().NoteIcon.IconPath.StartsWith("MARKER|"))
            {
                return _noteDefaulticon;
            }
            if(note.Content is ArkenNoteUpgradeMeta && note.As<ArkenNoteUpgradeMeta>().NoteIcon.IconPath.StartsWith("MARKER|"))
            {
                return _noteDefaulticon;
            }
        }
        return GetBuiltInAsset(preset.PresetName);
    }

    /// <summary>
    /// Maps a preset name to a placeholder. Several names share the flat tintable: "Colour",
    /// "BrushShadow", "Blur" and anything starting with "Barrier", so "Barrier-Wall" returns
    /// _flatTintable. Any other name, including "NoteDefaultIcon", returns null.
    /// </summary>
    public static ArkenTileUpgrade GetBuiltInAsset(string assetName)
    {
        if(assetName == "Colour")
        {
            return _flatTintable;
        }
        if(assetName == "Light Source")
        {
            return _lightSourceSprite;
        }
        if(assetName.StartsWith("Barrier"))
        {
            return _flatTintable;
        }
        if(assetName == "LineShadow-OneSided")
        {
            return _lineShadowOneSided;
        }
        if(assetName == "LineShadow-TwoSided")
        {
            return _lineShadowTwoSided;
        }
        if(assetName == "BrushShadow")
        {
            return _flatTintable;
        }
        if(assetName == "Blur")
        {
            return _flatTintable;
        }
        if(assetName == "Ambience")
        {
            return _ambienceIcon;
        }
        return null;
    }

    /// <summary>
    /// Requires name, pack and creator to match all three. So a "Barrier..." preset, which
    /// GetBuiltInAsset resolves to the flat tintable, does not count here.
    /// </summary>
    public static bool IsFlatTintable(ArkenTilePresetBase preset)
    {
        if(preset == null)
        {
            return false;
        }
        return preset.PresetName == "Colour" && preset.TilePack == "MastersToolkit" && preset.TileCreator == "Quavobex";
    }

    public static ArkenTileUpgrade DefaultSprite
    {
        get => _flatTintable;
    }

    public static void RemoveDisabledTiles()
    {
        List<ArkenTilePresetBase> removeTiles = new List<ArkenTilePresetBase>();
        foreach(ArkenTilePresetBase preset in removeTiles)
        {
            RemoveTile(preset);
        }
    }

    /// <summary>
    /// Calls ClearTile on each non-null cached tile and clears the library entry for its path, then
    /// unloads unused assets, replaces both maps and rebuilds the placeholders. Null entries are
    /// skipped. The loop only reads the dictionary and replaces it afterwards, so enumerating Keys
    /// stays valid.
    /// </summary>
    public static void ClearTiles()
    {
        foreach(ArkenTilePresetBase preset in _tiles.Keys)
        {
            if(_tiles.ContainsKey(preset) && _tiles[preset] != null)
            {
                _tiles[preset].ClearTile();
                if(!string.IsNullOrEmpty(preset.TilePath))
                {
                    ArkenLibraryUpgrade.ClearFile(preset.TilePath);
                }
            }
        }
        // Runs after the tiles are cleared, so assets those tiles no longer reference can be
        // unloaded.
        Resources.UnloadUnusedAssets();
        _tiles = new Dictionary<ArkenTilePresetBase, ArkenTileUpgrade>();
        _presetfiles = new Dictionary<ArkenTilePresetBase, string>();
        CreateDefaultTintObject();
    }

    /// <summary>
    /// Collects the keys with a null tile first and removes them in a second loop, because changing
    /// a Dictionary while enumerating its Keys throws. Once an entry is dropped, the next AddTile
    /// for that preset tries to load it again, for example after enabling a pack that supplies the
    /// missing file.
    /// </summary>
    private static void RefreshNullTiles()
    {
        List<ArkenTilePresetBase> removeTiles = new List<ArkenTilePresetBase>();
        foreach(ArkenTilePresetBase preset in _tiles.Keys)
        {
            if(_tiles.ContainsKey(preset) && _tiles[preset] == null)
            {
                removeTiles.Add(preset);
            }
        }
        foreach(ArkenTilePresetBase preset in removeTiles)
        {
            _tiles.Remove(preset);
        }
    }

    /// <summary>
    /// Loads a tile into the cache unless the preset is already a key. Group presets are ignored
    /// unless they are multi-level. When the stored relative path doesn't exist, the index is
    /// searched by creator and pack. That search calls AddTile itself with the updated preset, then
    /// this call continues with the result.
    /// </summary>
    public static void AddTile(ArkenTilePresetBase presetCopy)
    {
        if(presetCopy.Category == ArkenTileUpgrade.TileCategory.Group && presetCopy.TileType != ArkenTile.TileType.MultiLevel)
        {
            return;
        }
        if(_tiles == null)
        {
            _tiles = new Dictionary<ArkenTilePresetBase, ArkenTileUpgrade>();
        }
        if(!_tiles.ContainsKey(presetCopy))
        { 
            ArkenTilePresetBase preset = presetCopy;
            if(!FilesManager.FileExistsRelative(presetCopy.TilePath))
            {
                // The index search writes the found path into the same preset object and returns
                // it. So on success preset and presetCopy are one object, and presetCopy.TilePath
                // below already points at the found file.
                preset = GetTileWithoutPathFromIndex(presetCopy, FilePathLocation.ReturnVisualMediaPath(presetCopy.TileCreator, presetCopy.TilePack));
            }

            if(preset == null)
            {
                Debug.Log("No preset found!");
                return;
            }
            // Checks for the .rwfile form of the tile path under dataPath. If it is missing, a
            // null entry is cached so this preset isn't retried on every lookup; RefreshNullTiles
            // clears such entries.
            if(!FilesManager.FileExists((FilePathLocation.dataPath + preset.TilePath).ReplaceExtension(".rwfile")))
            {
                Debug.Log("rwfile doesn't exist! Path: " + preset.TilePath);
                
                if(!_tiles.ContainsKey(preset))
                {
                    _tiles.Add(preset, null);   
                }
                return;
            }
            ArkenTileUpgrade tile;
            // The ContentItem is given the absolute path and the file loaded from the relative
            // path.
            ContentItem newTileHolder = new ContentItem(FilePathLocation.dataPath + presetCopy.TilePath.ReplaceExtension(".rwfile"), FilesManager.LoadFileRelativePath(presetCopy.TilePath.ReplaceExtension(".rwfile")), false);

            // An ArkenTile is converted into an ArkenTileUpgrade. Any other content goes through
            // an as-cast, which yields null for other types, and then nothing is cached.
            if(newTileHolder.Content is ArkenTile)
            {
                tile = new ArkenTileUpgrade(newTileHolder.Content as ArkenTile);
            }
            else
            {
                tile = newTileHolder.Content as ArkenTileUpgrade;
            }


            // Add or overwrite, because the nested AddTile from the index search may already have
            // stored this key.
            if(tile != null)
            {
                if(!_tiles.ContainsKey(presetCopy))
                {
                    _tiles.Add(presetCopy, tile);
                }
                else
                {
                    _tiles[presetCopy] = tile;
                }
            }

            
        }
    }

    /// <summary>
    /// Looks up a map tile in the index by pack, creator and tile name, and narrows by subtype for
    /// the video and animated categories. On a hit whose file exists, it writes the found relative
    /// path into the given preset, changing the caller's object. It then records that path in
    /// _presetfiles under the path-less key, loads the tile through AddTile and returns the same
    /// preset. Otherwise it returns null.
    /// </summary>
    public static ArkenTilePresetBase GetTileWithoutPathFromIndex(ArkenTilePresetBase preset, string path)
    {
        Debug.Log("Finding missing preset: " + preset.PresetName + " -- " + preset.TilePack);

        ArkenIndexItem.ContentSubType subType = ArkenIndexItem.ContentSubType.None;
        if(preset.Category == ArkenTileUpgrade.TileCategory.Video)
        {
            subType = ArkenIndexItem.ContentSubType.Video;
        }
        if(preset.Category == ArkenTileUpgrade.TileCategory.Animated)
        {
            subType = ArkenIndexItem.ContentSubType.Animation;
        }
        ArkenIndexItem file = ArkenIndex.GetItemWithoutFilepath(preset.TilePack, preset.TileCreator, preset.TileName, ArkenIndexItem.ContentType.MapTile, subType);
        Debug.Log("Index search: " + file);

        if(file != null && FilesManager.FileExists(file.FullPath))
        {
            Debug.Log("File exists! " + file.FullPath);

            preset.SetFilepath(file.FullPathRelative);
            ArkenTilePresetBase newpreset = ArkenTilePresetBase.PresetEmptyPath(preset);
            if(_presetfiles.ContainsKey(newpreset))
            {
                _presetfiles[newpreset] = file.FullPathRelative;
            }
            else
            {
                _presetfiles.Add(newpreset, file.FullPathRelative);
            }
            Debug.Log("Dummy preset path updated: " + preset.TilePath);
            AddTile(preset);
            return preset;
        }

        return null;
    }

    /// <summary>
    /// Searches a folder tree depth-first. Files in a folder are checked before its subfolders, and
    /// the first match wins. A match needs a .rwmeta whose name equals the tile or preset name,
    /// whose pack and creator match, and whose category matches or whose file name contains the
    /// tile type. On a match the path is stored in the preset and in _presetfiles, the tile is
    /// loaded through AddTile and the preset is returned.
    /// </summary>
    public static ArkenTilePresetBase GetTileWithoutPathFromFileSystem(ArkenTilePresetBase preset, string path)
    {
        Debug.Log("Finding missing preset: " + preset.PresetName + " -- " + preset.TilePack);
        foreach(string file in FilesManager.FilesinDirectory(path, "*.rwmeta"))
        {
            ArkenTileMeta tileMeta = FilesManager.LoadFile(file, false) as ArkenTileMeta;
            // A .rwmeta that does not load as ArkenTileMeta ends the search of this folder and its
            // subfolders with null. The parent folder then goes on to its next subfolder.
            if(tileMeta == null)
            {
                Debug.Log("ERROR: Actual file type: " + FilesManager.LoadFile(file, false)?.ToString());
                return null;
            }
            if(tileMeta.Name == preset.TileName || tileMeta.Name == preset.PresetName)
            {
                if(tileMeta.Pack == preset.TilePack && tileMeta.Creator == preset.TileCreator)
                {
                    // The file-name test is case-insensitive. For a multi-level preset,
                    // "keep_multilevel.rwmeta" passes even when the categories differ.
                    if(tileMeta.TileCategory == preset.Category || Path.GetFileName(file).ToLower().Contains(preset.TileType.ToString().ToLower()))
                    {
                        // Strips the dataPath prefix and turns backslashes into forward slashes,
                        // so dataPath + "Packs\A\t.rwmeta" becomes "Packs/A/t.rwmeta".
                        preset.SetFilepath(file.Substring(FilePathLocation.dataPath.Length).Replace('\\', '/'));
                        ArkenTilePresetBase newpreset = ArkenTilePresetBase.PresetEmptyPath(preset);
                        if(newpreset == null)
                        {
                            return null;
                        }
                        if(_presetfiles.ContainsKey(newpreset))
                        {
                            _presetfiles[newpreset] = file.Substring(FilePathLocation.dataPath.Length).Replace('\\', '/');
                        }
                        else
                        {
                            _presetfiles.Add(newpreset, file.Substring(FilePathLocation.dataPath.Length).Replace('\\', '/'));
                        }
                        AddTile(preset);
                        return preset;
                    }
                }
            }
            tileMeta = null;
        }
        foreach(string innerPath in FilesManager.FoldersInDirectory(path))
        {
            ArkenTilePresetBase result = GetTileWithoutPathFromFileSystem(preset, innerPath);
            if(result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Caches a tile that is already built, without touching disk. An existing entry for the same
    /// key is kept, not replaced.
    /// </summary>
    public static void AddTileDirectly(ArkenTilePresetBase preset, ArkenTileUpgrade tile)
    {
        if(_tiles == null)
        {
            _tiles = new Dictionary<ArkenTilePresetBase, ArkenTileUpgrade>();
        }
        if(!_tiles.ContainsKey(preset))
        {
            _tiles.Add(preset, tile);
        }
    }

    public static ArkenTileUpgrade GetTileForPreset(PresetTile tile)
    {
        return GetTileForPreset(new ArkenTilePresetBase(tile));
    }

    /// <summary>
    /// Resolves a preset in this order: built-in placeholders, official renames, the cache, then a
    /// load. The two maps use different derived keys: the path-less form indexes _presetfiles and
    /// the file-loading form indexes _tiles. Returns null when PresetEmptyPath yields null or
    /// nothing could be loaded. The caller's preset can change: its name on a rename, and its file
    /// path when a saved path exists.
    /// </summary>
    public static ArkenTileUpgrade GetTileForPreset(ArkenTilePresetBase preset)
    {
        if(_tiles == null)
        {
            _tiles = new Dictionary<ArkenTilePresetBase, ArkenTileUpgrade>();
        }
        if(IsBuiltInAsset(preset))
        {
            return GetBuiltInAsset(preset);
        }
        ArkenTilePresetBase exactPreset = ArkenTilePresetBase.PresetEmptyPath(preset);
        if(exactPreset == null)
        {
            return null;
        }
        ArkenTilePresetBase presetForFile = ArkenTilePresetBase.PresetForFileLoading(preset);
        
        //Rename official assets if they have been renamed.
        string assetName = OfficialRenamedAssets.GetNewMapAssetName(presetForFile.PresetName, presetForFile.TilePack, presetForFile.TileCreator);
        if(!string.IsNullOrEmpty(assetName))
        {
            // All three preset objects are renamed so the cache key, the saved-path key and the
            // caller's preset agree on the new name.
            presetForFile.Rename(assetName);
            presetForFile.SetTileName(assetName);
            exactPreset.Rename(assetName);
            exactPreset.SetTileName(assetName);
            preset.Rename(assetName);
            preset.SetTileName(assetName);
        }

        // A cached null counts as a miss here, so the code goes on to the steps below. AddTile
        // then skips that key, and the method returns null.
        _tiles.TryGetValue(presetForFile, out var test);

        if(test != null)
        {
            return test;
        }
        
        // When a saved path is known, only the paths are updated and no load is attempted here. An
        // empty saved path, or no entry at all, triggers AddTile.
        if(_presetfiles.ContainsKey(exactPreset))
        {
            if(string.IsNullOrEmpty(_presetfiles[exactPreset]))
            {
                AddTile(presetForFile);
            }
            else
            {
                preset.SetFilepath(_presetfiles[exactPreset]);
                presetForFile.SetFilepath(_presetfiles[exactPreset]);
            }
        }
        else
        {
            AddTile(presetForFile);
        }
       

        // A key that is present with a null value returns null without logging.
        if(_tiles.ContainsKey(presetForFile))
        {
            if(_presetfiles.ContainsKey(exactPreset))
            {
                preset.SetFilepath(_presetfiles[exactPreset]);
            }
            return _tiles[presetForFile];
        }
        Debug.Log("No tile found");
        return null;
        
    }

    /// <summary>
    /// Returns the path that an index or file-system search recorded for this preset's path-less
    /// key, or null when the preset is null or nothing was recorded.
    /// </summary>
    public static string GetSavedPathForPreset(ArkenTilePresetBase preset)
    {
        if(preset == null)
        {
            return null;
        }
        ArkenTilePresetBase exactPreset = ArkenTilePresetBase.PresetEmptyPath(preset);
        if(exactPreset == null)
        {
            return null;
        }
        if(!_presetfiles.ContainsKey(exactPreset))
        {
            return null;
        }
        return _presetfiles[exactPreset];
    }

    /// <summary>
    /// Removes the preset under three keys: the preset as given and its file-loading form from
    /// _tiles, and its path-less form from _presetfiles. A later GetTileForPreset must then load
    /// and search again. Either map may still be null, so each is checked.
    /// </summary>
    public static void RemoveTile(ArkenTilePresetBase preset)
    {
        if(_tiles != null && _tiles.ContainsKey(preset))
        {
            _tiles.Remove(preset);
        }
        ArkenTilePresetBase exactPreset = ArkenTilePresetBase.PresetEmptyPath(preset);
        ArkenTilePresetBase presetForFile = ArkenTilePresetBase.PresetForFileLoading(preset);
        if(_presetfiles != null && _presetfiles.ContainsKey(exactPreset))
        {
            _presetfiles.Remove(exactPreset);
        }
        if(_tiles != null && _tiles.ContainsKey(presetForFile))
        {
            _tiles.Remove(presetForFile);
        }
    }


    /// <summary>
    /// Builds a preset from the meta's pack, name, creator and type, always with the Image
    /// category. It compares that preset with each cached key using the == operator rather than a
    /// dictionary lookup.
    /// </summary>
    public static bool TileLoaded(ArkenTileMeta tile)
    {
        if(tile == null)
        {
            return false;
        }
        ArkenTilePresetBase newpreset = new ArkenTilePresetBase(tile.Pack, tile.Name, tile.Creator, tile.Type, ArkenTileUpgrade.TileCategory.Image);

        foreach(ArkenTilePresetBase key in _tiles.Keys)
        {
            if(key == newpreset)
            {
                return true;
            }
        }
        return false;
    }
}
