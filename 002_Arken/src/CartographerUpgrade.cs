using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static FilesManager;
using static Utilities;

/// <summary>
/// Handles the conversion from layer system to group system, from v3.3 or earlier, while also taking advantage of better loading in the latest versions
/// </summary>
public class CartographerUpgrade : MonoBehaviour
{
    public static CartographerUpgrade instance;
    private static List<DrasavoTilePresetBase> _allPresets;
    private static Dictionary<DrasavoTilePresetPointer, List<string>> _allUpgradedTiles;
    private static Dictionary<DrasavoTilePresetGroup, string> _metaGroupFiles;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The start of the Cartographer content upgrade, assuming the client wants to update their content
    /// </summary>
    /// <param name="withMaps">Also upgrade any maps saved from the File Manager (other locations for maps are yet to be built)</param>
    public static void UpgradeContent(bool withMaps)
    {
        RunCoroutine.instance.Begin(instance.UpgradeCartographerContentCR(withMaps));
    }

    #region All the upgrade content here

    /// <summary>
    /// The main loop for upgrading the Cartographer Content
    /// </summary>
    /// <param name="withMaps">Also update/upgrade any maps saved from the File Manager</param>
    /// <returns></returns>
    IEnumerator UpgradeCartographerContentCR(bool withMaps)
    {
        // The static tables are recreated at the start of each run, so results from an earlier run
        // never leak into this one.
        _allUpgradedTiles = new Dictionary<DrasavoTilePresetPointer, List<string>>();
        _metaGroupFiles = new Dictionary<DrasavoTilePresetGroup, string>();
        _allPresets = new List<DrasavoTilePresetBase>();

        Debug.Log("Cartographer Upgrade Started!");
        // The load bar length is the number of files in the local preset folder, and each preset
        // file advances it by one.
        PromptManager.LoadbarPrompt("Cartographer Upgrade", NoOfFilesInFolders(FilePathLocation.ReturnLocalTilePresetPath(), "", 0));

        // Default content
        // Converts all rwpreset --> rwmeta (in memory variables)
        yield return StartCoroutine(UpdateTileMetasWithPresets(FilePathLocation.ReturnLocalTilePresetPath()));

        // All packs
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
        {
            if (pack.Official == false)
            {
                PromptManager.CloseLoadbar();
                PromptManager.LoadbarPrompt("Cartographer Upgrade", NoOfFilesInFolders(FilePathLocation.ReturnTilePresetPath(pack.Creator, pack.Name), "", 0));

                // Converts all rwpreset --> rwmeta (in memory variables)
                yield return StartCoroutine(UpdateTileMetasWithPresets(FilePathLocation.ReturnTilePresetPath(pack.Creator, pack.Name)));
            }

        }

        Debug.Log("CPreset upgrade");
        // For all CPresets found, check for matching rwpresets and rwmetas, as well as group the metas (using CPreset objects)
        // from official packs *only*
        yield return StartCoroutine(BuildFoldersFromCPresets());

        // New folder uploads from tile preset locations
        PromptManager.CloseLoadbar();
        PromptManager.LoadbarPrompt("Cartographer Upgrade", NoOfFilesInFolders(FilePathLocation.ReturnLocalTilePresetPath(), "", 0));

        Debug.Log("Content library upgrade");
        // Content Library software
        // rwpreset to rwmeta
        // rwfile/rwmeta to cartographer
        // Background rwfiles updated
        yield return StartCoroutine(UpdateContentLibraryContent(FilePathLocation.ReturnLocalTilePresetPath()));

        Debug.Log("Remaining metas");
        // Assuming any metas remain, proceed to grab any metas not actually within the database
        yield return StartCoroutine(UpdateRemainingTileMetas(FilePathLocation.ReturnTilePath()));
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
        {
            if (pack.Official == false)
            {
                // Adding loose tile metas
                yield return StartCoroutine(UpdateRemainingTileMetas(FilePathLocation.ReturnTilePath(pack.Creator, pack.Name)));
            }

        }

        PromptManager.CloseLoadbar();
        PromptManager.LoadbarPrompt("Cartographer Upgrade", 1);
        PromptManager.SetLoadbarText("Clearing empty folders");
        ClearEmptyFolders();

        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
        {
            if (pack.Official == false)
            {
                // The preset folders of non-official packs are deleted only after all their
                // presets have been converted and their files moved.
                DeleteDirectory(FilePathLocation.ReturnTilePresetPath(pack.Creator, pack.Name), false);
            }
            PromptManager.AdvanceLoadbar();
        }

        PromptManager.CloseLoadbar();
        PromptManager.LoadbarPrompt("Cartographer Upgrade", _metaGroupFiles.Count);
        PromptManager.SetLoadbarText("Upgrading Group Tiles");
        
        // Handling group preset meta assigning
        foreach (DrasavoTilePresetGroup group in _metaGroupFiles.Keys)
        {
            SetGroupPresetFilepaths(group);
            PromptManager.AdvanceLoadbar(1);
        }
        PromptManager.CloseLoadbar();

        // Handling Maps
        if (withMaps == true)
        {
            PromptManager.LoadbarPrompt("Cartographer Upgrade", NoOfFilesInFolders(FilePathLocation.ReturnMapBasePath(), "", 0));
            PromptManager.SetLoadbarText("Upgrading Maps");
            yield return StartCoroutine(UpgradeMaps(FilePathLocation.ReturnMapBasePath()));
        }

        PromptManager.CloseLoadbar();
        // Sized as packs plus one, for the legacy removal step below.
        PromptManager.LoadbarPrompt("Cartographer Upgrade", DrasavoLibraryUpgrade.AllPacks(false).Count + 1);
        PromptManager.SetLoadbarText("Removing legacy files");

        // Removes legacy content
        DeleteDirectory(FilePathLocation.ReturnTilePath(), false);
        DeleteDirectory(FilePathLocation.ReturnTilePresetPath(), false);
        PromptManager.AdvanceLoadbar(1);

        PromptManager.CloseLoadbar();
        PromptManager.AlertPrompt("Cartographer upgrade complete!");

        // Both completion flags are set only after every step above has finished, so an
        // interrupted run leaves them unset.
        ConfigFileManager.SetConfigVariable("LegacyCartographerUpgraded", true);

        // The tables are emptied at the end to release the loaded presets and paths before
        // collecting garbage.
        _allUpgradedTiles = new Dictionary<DrasavoTilePresetPointer, List<string>>();
        _metaGroupFiles = new Dictionary<DrasavoTilePresetGroup, string>();
        GC.Collect();
        ConfigFileManager.SetConfigVariable("FullLegacyUpgrade", true);
    }

    /// <summary>
    /// For all maps found in the directory, check their contents for any tiles placed. Repoint them if able (i.e. if a .rwmeta file exists)
    /// </summary>
    /// <param name="folder">Directory containing the maps</param>
    /// <returns>Waitforendofframe</returns>
    IEnumerator UpgradeMaps(string folder)
    {

        foreach (string file in FilesinDirectory(folder, "*.rwmap"))
        {
            // Load file
            object loadedMap = LoadFile(file, false);
            
            DrasavoMapUpgrade map = null;
            if (loadedMap is Map)
            {
                map = new DrasavoMapUpgrade(new DrasavoMap(loadedMap as Map));
            }
            else if (loadedMap is DrasavoMap)
            {
                map = new DrasavoMapUpgrade(loadedMap as DrasavoMap);
            }
            else if (loadedMap is DrasavoMapUpgrade)
            {
                map = loadedMap as DrasavoMapUpgrade;
            }
            
            // Files that load as none of the three map types are skipped. They are neither saved
            // nor counted on the load bar.
            if (map != null)
            {
                foreach (var tile in map.AllTilesPlaced)
                {
                    DrasavoTilePresetPointer point = new DrasavoTilePresetPointer(tile.TileInfo);

                    // Try the exact pointer first
                    if (_allUpgradedTiles.ContainsKey(point))
                    {
                        tile.TileInfo.SetFilepath(_allUpgradedTiles[point][0]);
                        continue;
                    }
                    else
                    {
                        // If unable, try to find an exact match for undefined type
                        DrasavoTilePresetPointer pointUndefined = new DrasavoTilePresetPointer(point._name, point._creator, point._pack, DrasavoTile.TileType.UNDEFINED, point.category);
                        if (_allUpgradedTiles.ContainsKey(pointUndefined))
                        {
                            tile.TileInfo.SetFilepath(_allUpgradedTiles[pointUndefined][0]);
                            continue;
                        }
                    }
                }
                  
                // Save map
                SaveFile(map, file, false, false);
                PromptManager.AdvanceLoadbar(1);
                yield return null;
            }
        }

        // Repeat method for all subdirectories
        foreach (string dir in FoldersInDirectory(folder))
        {
            yield return StartCoroutine(UpgradeMaps(dir));
        }
    }

    /// <summary>
    /// Traverses through a folder for all preset files, converting them into meta files with variations
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    IEnumerator UpdateTileMetasWithPresets(string directory)
    {
        PromptManager.SetLoadbarText("Converting Tile Preset files");
        Debug.Log("Converting content from directory: " + directory);
        // For all preset files in a folder, get the preset from the file, load it via
        // UpdateTileMetaFromPreset, and return failure if any returns false
        foreach (string file in FilesinDirectory(directory, "*.rwpreset"))
        {
            // A false result from the converter is logged, and coroutines running on this
            // component are stopped.
            if (UpdateTileMetaFromPreset(LoadFile(file, false) as DrasavoTilePresetBase, file) == false)
            {
                Debug.Log("Error with upgrade: " + file);
                StopAllCoroutines();
            }

            PromptManager.AdvanceLoadbar();
            yield return null;
        }

        // Always proceed to upgrading the sub directory items, unless it happens to be one of the Packs,
        // since we don't want to try upgrade those
        foreach (string dir in FoldersInDirectory(directory))
        {
            // Subfolders under the Packs tile preset folder are skipped here because each
            // non-official pack's preset folder is converted separately in the main loop. The path
            // is normalised to forward slashes and given a trailing slash so the Packs folder
            // itself matches, not just its children.
            if ((dir.Replace('\\', '/') + "/").Contains(FilePathLocation.dataPath + "MyAssets/TilePresets/Packs") == false)
            {
                // The nested enumerator is yielded directly, so Unity runs the subfolder pass to
                // completion before this loop continues.
                yield return UpdateTileMetasWithPresets(dir);
            }
        }
    }

    /// <summary>
    /// After all preset metas have been dealt with, load in any leftover metas, add variations,  assign filepaths, and move the
    /// objects to the new media location in the cartographer folder
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    IEnumerator UpdateRemainingTileMetas(string directory)
    {
        foreach (string file in FilesinDirectory(directory, "*.rwmeta"))
        {
            DrasavoTileMeta meta = LoadFile(file, false) as DrasavoTileMeta;

            if (meta == null)
            {
                continue;
            }

            // Every meta must have at least one variation, because index 0 is what maps read from.
            if (meta.Variations.Count == 0)
            {
                meta.AddVariant(new DrasavoTilePresetBase(meta));
            }

            // The thumbnail is refreshed while the files are still at their old paths, since the
            // tile is loaded from the meta's path.
            CreateTileMetaThumbnail(file, meta);

            // The meta and its rwfile are moved together so both keep the same base name in the
            // media folder.
            MoveFile(file, FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack), true, true);
            MoveFile(ReplaceExtension(file, ".rwfile"), FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack), true, true);
            yield return null;
        }
    }

    /// <summary>
    /// Updates the tile presets after the rwmeta --> cartographer step. This will be used to assigned/move the tile and preset
    /// forward to the new Content Library system
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    IEnumerator UpdateContentLibraryContent(string directory)
    {
        PromptManager.SetLoadbarText("Updating Content Library content: " + directory.Substring(FilePathLocation.dataPath.Length));
        // For all preset files in a folder, get the preset from the file, load it via
        // ContentLibraryConversion, and return failure if any returns false
        foreach (string file in FilesinDirectory(directory, "*.rwpreset"))
        {
            // A false result, for example from a failed save, is logged, and coroutines running on
            // this component are stopped.
            if (ContentLibraryConversion(LoadFile(file, false) as DrasavoTilePresetBase, file) == false)
            {
                Debug.Log("Content Library Upgrade issue: " + file);
                StopAllCoroutines();
            }

            yield return null;
        }

        // Always proceed to upgrading the sub directory items, unless it happens to be one of the Packs,
        // since we don't want to try upgrade those
        foreach (string dir in FoldersInDirectory(directory))
        {
            // Skips the Packs subtree for the same reason as the preset conversion pass. The same
            // slash normalisation is needed, or Windows-style paths would never match.
            if ((dir.Replace('\\', '/') + "/").Contains(FilePathLocation.dataPath + "MyAssets/TilePresets/Packs") == false)
            {
                yield return UpdateContentLibraryContent(dir);
            }
        }
    }
    #endregion

    #region Meta Preset Content Conversion from Cartographer to Content Library

    /// <summary>
    /// Takes a preset, and finds a rwmeta file object to take variation information in
    /// </summary>
    /// <param name="preset"></param>
    /// <param name="path"></param>
    /// <returns>True if a matching meta is found, or if no matching meta is found</returns>
    bool UpdateTileMetaFromPreset(DrasavoTilePresetBase preset, string path)
    {
        // No matching meta found because there is no preset, so the preset must not be in the file, so don't continue
        if (preset == null)
        {
            // No matching result found, not a problem
            return true;
        }

        // Every non-null preset is kept, including groups and presets that have no matching meta.
        _allPresets.Add(preset);

        // Group meta
        if (preset is DrasavoTilePresetGroup)
        {
            // A group preset with an empty pack or creator is not written in this pass.
            // ContentLibraryConversion creates it later from its preset path.
            if (preset.TilePack != "" && preset.TileCreator != "")
            {
                CreateGroupMetaFile(preset as DrasavoTilePresetGroup, FilePathLocation.ReturnCartographerMediaPath(preset.TileCreator, preset.TilePack), true);
            }

            return true;
        }
            
        // Find DrasavoTileMeta
        ContentItem item = GetMetaForPreset(preset);

        // Read in tile meta information
        DrasavoTileMeta tileMeta = null;
        if (item != null)
        {
            tileMeta = item.As<DrasavoTileMeta>();
        }

        if (tileMeta != null)
        {
            string metaFilepath = item.FullFilePath;
            if (metaFilepath != null)
            {
                // Variants are added only once per preset, so repeated passes do not duplicate
                // entries or redo thumbnails.
                if (tileMeta.Variations.Contains(preset) == false)
                {
                    tileMeta.AddVariant(preset);
                    tileMeta.SetCategory(preset.Category);
                    // Only recollect thumbnail/grab info if the tileMeta will be edited
                    if (CreateTileMetaThumbnail(metaFilepath, tileMeta) == false)
                    {
                        // Failed to upgrade, stop and return false
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Gets a meta content item for a preset
    /// </summary>
    /// <param name="preset">Preset to load the creator, pack, and name with</param>
    /// <returns></returns>
    private ContentItem GetMetaForPreset(DrasavoTilePresetBase preset)
    {
        foreach (string file in FilesinDirectory(FilePathLocation.ReturnTilePath(preset.TileCreator, preset.TilePack), "*.rwmeta"))
        {
            DrasavoTileMeta meta = LoadFile(file, false) as DrasavoTileMeta;
            if (meta == null)
            {
                continue;
            }
            // Check creator, pack, and name. If any one doesn't match, move on. Type is optional
            if (meta.Pack == preset.TilePack && meta.Creator == preset.TileCreator)
            {
                if (meta.Name == preset.TileName || meta.Name == preset.PresetName)
                {
                    if (meta.Type == preset.TileType || meta.Type == DrasavoTile.TileType.UNDEFINED)
                    {
                        return new ContentItem(file, meta);
                    }
                }
            }

        }
        // No matching meta found, no problem
        return null;
    }

    /// <summary>
    /// Using each preset file, link up to the meta that already exists from the Content Library system, assigning its new location
    /// There are no more tile presets after this, given that it's what will be used to write into the map
    /// </summary>
    /// <param name="preset">The preset to get the tile info from</param>
    /// <param name="path">Where the file is located</param>
    /// <returns>True if results have been good</returns>
    bool ContentLibraryConversion(DrasavoTilePresetBase preset, string path)
    {
        // No matching meta found because there is no preset, so the preset must not be in the file, so don't continue
        if (preset == null)
        {
            // No matching result found, not a problem
            return true;
        }

        // Group meta
        if (preset is DrasavoTilePresetGroup)
        {
            // Groups already created during the first pass are skipped, so each group gets one
            // meta file.
            if (_metaGroupFiles.ContainsKey(preset as DrasavoTilePresetGroup) == false)
            {
                CreateGroupMetaFile(preset as DrasavoTilePresetGroup, path, false);
            }
           
            return true;
        }

        // Find DrasavoTileMeta
        ContentItem item = GetMetaForPreset(preset);

        // Read in tile meta information
        DrasavoTileMeta tileMeta = null;
        if (item != null)
        {
            tileMeta = item.As<DrasavoTileMeta>();
        }

        if (tileMeta != null)
        {
            string metaFilepath = item.FullFilePath;
            if (metaFilepath != null)
            {
                // An item whose meta file has already been moved or deleted is treated as done.
                if (File.Exists(metaFilepath) == false)
                {
                    return true;
                }

                // Matches so continue
                if (tileMeta.Variations.Contains(preset))
                {
                    // Just in case of emergencies
                    if (tileMeta.Thumbnail == null)
                    {
                        CreateTileMetaThumbnail(metaFilepath, tileMeta);
                    }
                    // Different name
                    tileMeta.SetName(preset.PresetName);

                    // Read in the rwfile object, and remove link to the preset, while also handling its "thumbnail"
                    // Adjust it's filepath in the content item
                    // Save the rwfile object to the new folder
                    object loadedObject = LoadFile(ReplaceExtension(metaFilepath, ".rwfile"), false);
                    DrasavoTileUpgrade tile;
                    if (loadedObject is DrasavoTile)
                    {
                        tile = new DrasavoTileUpgrade(loadedObject as DrasavoTile);
                    }
                    else
                    {
                        tile = loadedObject as DrasavoTileUpgrade;
                    }
                    if (tile == null)
                    {
                        return true;
                    }
                    tile.SetName(preset.PresetName);
                    
                    // New folder and meta filepath --> Content
                    string extraFolders = Path.GetDirectoryName(path).Substring(FilePathLocation.ReturnLocalTilePresetPath(preset.TileCreator, preset.TilePack).Length - 1);
                    string newMetaFilepath = FilePathLocation.ReturnCartographerMediaPath(tileMeta.Creator, tileMeta.Pack) +
                        extraFolders + "/" + AllowableFilenameString(preset.PresetName) + ".rwmeta";

                    // Content --> Map (to read values off the tile meta)
                    // Set the 0th index as the preset filepath (0th index = no variant chosen)
                    tileMeta.Variations[0].SetTilePath(newMetaFilepath);

                    // Locating all the other usages for the new animated file object in the maps
                    DrasavoTilePresetPointer point = new DrasavoTilePresetPointer(preset);

                    // The stored path is relative to dataPath, matching the form maps and group
                    // presets are given in SetFilepath.
                    AddContentToAllUpgradedTiles(point, (FilePathLocation.ReturnCartographerMediaPath(tileMeta.Creator, tileMeta.Pack) +
                        extraFolders + "/" + AllowableFilenameString(preset.PresetName) + ".rwmeta").Substring(FilePathLocation.dataPath.Length));

                    // New file content --> Content 
                    // rwfile
                    // rwmeta
                    // Save
                    if (SaveFile(tile, ReplaceExtension(newMetaFilepath, ".rwfile"), false, false) == false)
                    {
                        return false;
                    }
                    if (SaveFile(tileMeta, newMetaFilepath, false, false) == false)
                    {
                        return false;
                    }

                    // Remove the old rwmeta/preset files
                    DeleteFile(metaFilepath, false);
                    DeleteFile(ReplaceExtension(metaFilepath, ".rwfile"), false);
                    loadedObject = null;
                    tile = null;
                    GC.Collect();
                    Resources.UnloadUnusedAssets();

                    // Done
                }
            }
        }


        PromptManager.AdvanceLoadbar();
        item = null;
        tileMeta = null;
        return true;
    }


    #endregion

    #region Group Preset Content From Group Presets

    /// <summary>
    /// Creates an DrasavoTileMeta file from a preset and saves it to the cartographer folder
    /// </summary>
    /// <param name="preset">The tile preset used to set the meta's name, creator, and pack</param>
    /// <param name="path">The filepath used to get the relative folder path back down within the cartographer folder</param>
    /// <param name="createdInMediaFolder">True if path, contrary to appearance, is within the cartographer folder (i.e. assets/data/cartographer/packs)</param>
    void CreateGroupMetaFile(DrasavoTilePresetGroup preset, string path, bool createdInMediaFolder)
    {
        DrasavoTileMeta meta = new DrasavoTileMeta(preset.TilePack, preset.TileName, preset.TileCreator, DrasavoTileUpgrade.TileCategory.Group);
        meta.SetThumbnail(preset.Thumbnail);
        meta.SetThumbnailScale(preset.ThumbnailScale);

        string extraFolders = Path.GetDirectoryName(path);

        if (createdInMediaFolder == true)
        {
            // Needs matching to a presets folder
            if (extraFolders.Length <= FilePathLocation.ReturnCartographerMediaPath(preset.TileCreator, preset.TilePack).Length)
            {
                extraFolders = "";
            }
            else
            {
                extraFolders = extraFolders.Substring(FilePathLocation.ReturnCartographerMediaPath(preset.TileCreator, preset.TilePack).Length);
            }
            
            SaveFile(meta, path + AllowableFilenameString(meta.Name) + ".rwmeta");
            Debug.Log("Group preset created: " + path + AllowableFilenameString(meta.Name) + ".rwmeta");
        }
        else
        {
            // Needs matching to a presets folder
            extraFolders = extraFolders.Substring(FilePathLocation.ReturnLocalTilePresetPath(preset.TileCreator, preset.TilePack).Length - 1);

            SaveFile(meta, FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack) + extraFolders + "/" + AllowableFilenameString(meta.Name) + ".rwmeta");
            Debug.Log("Group preset created: " + FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack) + extraFolders + "/" + AllowableFilenameString(meta.Name) + ".rwmeta");
        }

        // Only the first path recorded for a group is kept. Later conversions of the same group do
        // not overwrite it here; BuildFoldersFromCPreset is the step that relocates it.
        if (_metaGroupFiles.ContainsKey(preset) == false)
        {
            _metaGroupFiles.Add(preset, FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack) + extraFolders + "/" + AllowableFilenameString(meta.Name) + ".rwmeta");
        }

        meta.Thumbnail.WipeTexture();
        meta = null;
    }

    /// <summary>
    /// Takes a cartographer preset group making sure it's tied to the appropriate files, then adds it as a variation
    /// </summary>
    /// <param name="presetGroup"></param>
    bool SetGroupPresetFilepaths(DrasavoTilePresetGroup presetGroup)
    {
        // Check if anything in the group preset is already in the "all upgraded tiles" list, change filepaths accordingly
        foreach (DrasavoMapTileUpgradeBase zone in presetGroup.GroupObjects)
        {
            // Try assigning file path
            DrasavoTilePresetPointer point = new DrasavoTilePresetPointer(zone.TileInfo);

            if (_allUpgradedTiles.ContainsKey(point))
            {
                zone.TileInfo.SetFilepath(_allUpgradedTiles[point][0]);
            }
            else
            {
                DrasavoTilePresetPointer pointObject = new DrasavoTilePresetPointer(point._name, point._creator, point._pack, DrasavoTile.TileType.Object, point.category);

                // Object
                if (_allUpgradedTiles.ContainsKey(pointObject))
                {
                    zone.TileInfo.SetFilepath(_allUpgradedTiles[pointObject][0]);
                }
                else
                {
                    // Animated
                    DrasavoTilePresetPointer pointAnimated = new DrasavoTilePresetPointer(point._name, point._creator, point._pack, DrasavoTile.TileType.Animated, point.category);

                    if (_allUpgradedTiles.ContainsKey(pointAnimated))
                    {
                        zone.TileInfo.SetFilepath(_allUpgradedTiles[pointAnimated][0]);
                    }

                }
            }
        }

        DrasavoTileMeta meta = LoadFile(_metaGroupFiles[presetGroup], false) as DrasavoTileMeta;
        if (meta == null)
        {
            DeleteFile(_metaGroupFiles[presetGroup]);
            return true;
        }

        meta.AddVariant(presetGroup);
        bool result = SaveFile(meta, _metaGroupFiles[presetGroup], false, false);
        meta = null;

        return result;
    }

    /// <summary>
    /// Loads a tile's thumbnail, converts the state to an DrasavoTileMeta, and saves it
    /// </summary>
    /// <param name="metaFilePath">The filepath of the meta file, used to load up its corresponding tile (i.e. identical names)</param>
    bool CreateTileMetaThumbnail(string metaFilePath, DrasavoTileMeta meta)
    {

        DrasavoTileMeta newMeta;
        if (meta != null)
        {
            newMeta = meta;
        }
        else
        {
            newMeta = LoadFile(metaFilePath, false) as DrasavoTileMeta;
        }
        
        // try find corresponding tile
        object tileObject = LoadFile(ReplaceExtension(metaFilePath, ".rwfile"), false);
        // A missing tile file is not treated as a failure. The meta is left unchanged and the
        // upgrade continues.
        if (tileObject == null)
        {
            Debug.Log("Tile doesn't exist: " + ReplaceExtension(metaFilePath, ".rwfile"));
            return true;
        }

        DrasavoTileUpgrade tile;
        if (tileObject is DrasavoTile)
        {
            tile = new DrasavoTileUpgrade(tileObject as DrasavoTile);
        }
        else
        {
            tile = tileObject as DrasavoTileUpgrade;
        }

        // Setting the meta thumbnail via the tile's thumbnail
        bool update = true;
        // The tile thumbnail is copied only when it holds texture bytes. A null or empty texture
        // falls through to the fallback below.
        if (tile.Thumbnail != null)
        {
            // Check if there is a texture attached
            if (tile.Thumbnail.GetTexRAW() == null)
            {
                update = false;
            }
            // Almost a given, seems to be a poor upgrade if replaced
            else if (tile.Thumbnail.GetTexRAW().Length == 0)
            {
                update = false;
            }
            else
            {
                // cont on
                newMeta.SetThumbnail(tile.Thumbnail);
                newMeta.SetThumbnailScale(tile.ThumbnailScale);
            }
        }

        // If it needs to be updated, otherwise we put a fake texture in at the end
        if (update == false)
        {
            // Video tiles have no frame to show, so a blank 4x4 PNG is stored as the thumbnail.
            if(tile.Category == DrasavoTileUpgrade.TileCategory.Video)
            {
                DrasavoImage vidThumbnail = new DrasavoImage();
                vidThumbnail.SetTexRAW(ImageConversion.EncodeToPNG(new Texture2D(4,4)), -1, -1, TextureFormat.ARGB32);
                newMeta.SetThumbnail(vidThumbnail);
            }
            else
            {
                // Animation first frame
                newMeta.SetThumbnail(tile.Category == DrasavoTileUpgrade.TileCategory.Animated ?
                tile.AnimationContent[0] :
                tile.ObjectContent);
                // Done, hopefully
            }
        }


        bool result = SaveFile(newMeta, metaFilePath, false, false);

        // Any concerns with textures in this library should be removed, just in case
        tile.ClearTile();
        newMeta.Thumbnail.WipeTexture(false);
        tile = null;
        // Content library type (yes this is already been accounted for. No i have not gone through every single monster class to do it manually)
        if (tileObject is DrasavoTile)
        {
            DrasavoTile arkTile = tileObject as DrasavoTile;
            if (arkTile.Type == DrasavoTile.TileType.Animated)
            {
                foreach (DrasavoTile content in arkTile.Content as List<DrasavoTile>)
                {
                    (content.Content as DrasavoImage).WipeTexture(true);
                }
            }
            else if (arkTile.Type == DrasavoTile.TileType.Object)
            {
                (arkTile.Content as DrasavoImage).WipeTexture(true);
            }

            if (arkTile.Thumbnail != null)
            {
                arkTile.Thumbnail.WipeTexture(true);
            }
        }
        tileObject = null;
        newMeta = null;
        GC.Collect();
        Resources.UnloadUnusedAssets();
        return result;
    }
    #endregion


    #region Meta and File Cleanup
    /// <summary>
    /// Clears all empty folders remaining (none should be lost)
    /// </summary>
    void ClearEmptyFolders()
    {
        ClearFolder(FilePathLocation.ReturnCartographerMediaPath());

        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
        {
            if (pack.Official == false)
            {
                ClearFolder(FilePathLocation.ReturnCartographerMediaPath(pack.Creator, pack.Name));
            }
        }
    }

    /// <summary>
    /// This recurses into non-empty folders, so empty leaves at any depth are removed.
    /// </summary>
    void ClearFolder(string folder)
    {
        foreach (string dir in FoldersInDirectory(folder))
        {
            // If it's empty, and can only delete non-shared directories, just to be safe
            if (NoOfFilesInFolders(dir, "", 0) == 0 && FoldersInDirectory(dir).Count == 0)
            {
                DeleteDirectory(dir, false);
            }
            else
            {
                ClearFolder(dir);
            }
        }
    }
    #endregion

    #region CPreset Updates
    void AddContentToAllUpgradedTiles(DrasavoTilePresetPointer point, string path)
    {
        // One pointer can collect several paths. Map and group repointing always uses the first
        // one.
        if (_allUpgradedTiles.ContainsKey(point) == false)
        {
            _allUpgradedTiles.Add(point, new List<string>());
        }

        _allUpgradedTiles[point].Add(path);
    }

    /// <summary>
    /// For all CPresets in the old folders, sort them as either Variations (by name) or as a new meta entry in their new folders
    /// As well as moving the rwmeta/rwfiles to their new locations
    /// </summary>
    /// <returns>Null while awaiting for end of frame</returns>
    IEnumerator BuildFoldersFromCPresets()
    {
        // All items found in cpresets, if required, will have their rwfile location updated as
        // they are useful for converting maps as well, since it wasn't really set, just rwmeta
        // and nothing else for most maps anyway
        foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
        {
            // Not needed for cartographer content
            if (pack.Official == false)
            {
                Debug.Log("Pack not official");
                continue;
            }

            // Only official packs have cartographer preset groups processed. Non-official packs
            // were already handled through their preset folders.
            foreach (string cpresetFile in FilesinDirectory(FilePathLocation.ReturnCartographerPresetPath(pack.Creator, pack.Name), "*.rwgroup"))
            {
                CartographerPresetGroup group = LoadFile(cpresetFile, false) as CartographerPresetGroup;
                yield return StartCoroutine(BuildFoldersFromCPreset(group, pack));
            }
        }
    }

    /// <summary>
    /// Updates a file given its group. Similar to the others but different enough where the cartographer presets
    /// offer a neater solution to them than the older equivalents do
    /// </summary>
    /// <param name="group"></param>
    /// <param name="pack"></param>
    /// <returns></returns>
    IEnumerator BuildFoldersFromCPreset(CartographerPresetGroup group, DrasavoPackMeta pack)
    {
        // Get all group presets from the preset
        int dataPathLength = FilePathLocation.dataPath.Length;

        PromptManager.CloseLoadbar();
        PromptManager.LoadbarPrompt("Cartographer Upgrade", group.AllAssetCount);
        PromptManager.SetLoadbarText("Processing pack " + pack.Name + " - " + pack.Creator);
        foreach (CartographerPresetMajorCollection majorColl in group.AllMajorCollections)
        {
            // Folders are created for every collection, including empty ones, so the pack keeps
            // its full folder layout.
            FilesManager.CreateDirectory(FilePathLocation.ReturnCartographerMediaPath(pack.Creator, pack.Name) + majorColl.Name);

            foreach (CartographerPresetCollection subColl in majorColl.PresetsShowingEmpty)
            {
                FilesManager.CreateDirectory(FilePathLocation.ReturnCartographerMediaPath(pack.Creator, pack.Name) + majorColl.Name + "/" + subColl.Name);
                // New content addition
                string newFilepath = (FilePathLocation.ReturnCartographerMediaPath(pack.Creator, pack.Name) + majorColl.Name + "/" + subColl.Name + "/").Substring(dataPathLength);

                foreach (DrasavoTilePresetBase preset in subColl.Presets)
                {
                    if (preset == null)
                    {
                        continue;
                    }
                    DrasavoTilePresetPointer point = new DrasavoTilePresetPointer(preset);

                    // Creator/Pack upgrade (or downgrade)
                    if (preset.TileCreator != pack.Creator || preset.TilePack != pack.Name)
                    {
                        // Only change 2 packs
                        if (preset.TileCreator == "" && (preset.TilePack == "Essentials" || preset.TilePack == "The Wild"))
                        {
                            point = new DrasavoTilePresetPointer(preset.PresetName, "Quavobex", preset.TilePack, preset.TileType, preset.Category);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Matching preset with group
                    // Meta exists
                    DrasavoTilePresetGroup matchedGroup = null;

                    foreach (DrasavoTilePresetGroup source in _metaGroupFiles.Keys)
                    {
                        // A group counts as a match only when it also belongs to the pack being
                        // processed, so a group of the same name from another pack is never
                        // relocated into this pack's folders.
                        if (source.PresetName == preset.PresetName && source.TilePack == preset.TilePack && source.TileCreator == preset.TileCreator &&
                            preset.TilePack == pack.Name && preset.TileCreator == pack.Creator)
                        {
                            matchedGroup = source;
                            break;
                        }
                    }

                    // Update file path for metafile
                    if (matchedGroup != null)
                    {
                        // Filepath changed directly within the meta
                        string oldFilepath = _metaGroupFiles[matchedGroup];
                        // The dictionary is updated before the meta is moved, so
                        // SetGroupPresetFilepaths later loads and saves the group meta at its new
                        // folder location.
                        _metaGroupFiles[matchedGroup] = FilePathLocation.dataPath + newFilepath + AllowableFilenameString(preset.PresetName) + ".rwmeta";

                        // Needed for meta update
                        DrasavoTileMeta meta = LoadFile(oldFilepath, false) as DrasavoTileMeta;
                        if (meta == null)
                        {
                            // Just done, no editting this, its dead
                            PromptManager.AdvanceLoadbar(1);
                            continue;
                        }
                        // Saved to new location
                        SaveFile(meta, FilePathLocation.dataPath + newFilepath + AllowableFilenameString(preset.PresetName) + ".rwmeta");
                        // Removing old location
                        if (oldFilepath != FilePathLocation.dataPath + newFilepath + AllowableFilenameString(preset.PresetName) + ".rwmeta")
                        {
                            DeleteFile(oldFilepath);
                        }
                        PromptManager.AdvanceLoadbar(1);
                        continue;
                    }
                    else
                    {
                        // Open up rwfile directly, move it and its meta to new location
                        string oldFileLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + ".rwfile";
                        string oldMetaLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + ".rwmeta";
                        if (File.Exists(oldFileLocation))
                        {
                            MoveFile(oldFileLocation, FilePathLocation.dataPath + newFilepath);
                            MoveFile(oldMetaLocation, FilePathLocation.dataPath + newFilepath);
                            AddContentToAllUpgradedTiles(point, newFilepath + AllowableFilenameString(point._name) + ".rwmeta");
                            PromptManager.AdvanceLoadbar(1);
                            continue;
                        }
                        else
                        {
                            oldFileLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + point._type.ToString() + ".rwfile";
                            oldMetaLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + point._type.ToString() + ".rwmeta";
                            if (File.Exists(oldFileLocation))
                            {
                                MoveFile(oldFileLocation, FilePathLocation.dataPath + newFilepath);
                                MoveFile(oldMetaLocation, FilePathLocation.dataPath + newFilepath);
                                AddContentToAllUpgradedTiles(point, newFilepath + AllowableFilenameString(point._name) + (point._type != DrasavoTile.TileType.UNDEFINED ? point._type.ToString() : "") + ".rwmeta");
                                PromptManager.AdvanceLoadbar(1);
                                continue;
                            }
                            else
                            {
                                // Try guessing file based on name
                                DrasavoTile.TileType type = DrasavoTile.TileType.UNDEFINED;

                                if (File.Exists(FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + DrasavoTile.TileType.Animated.ToString() + ".rwmeta"))
                                {
                                    type = DrasavoTile.TileType.Animated;
                                }
                                else if (File.Exists(FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + DrasavoTile.TileType.Tilable.ToString() + ".rwmeta"))
                                {
                                    type = DrasavoTile.TileType.Tilable;
                                }
                                else if (File.Exists(FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + DrasavoTile.TileType.Wall.ToString() + ".rwmeta"))
                                {
                                    type = DrasavoTile.TileType.Wall;
                                }

                                if (type != DrasavoTile.TileType.UNDEFINED)
                                {
                                    oldFileLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + type.ToString() + ".rwfile";
                                    oldMetaLocation = FilePathLocation.ReturnTilePath(point._creator, point._pack) + AllowableFilenameString(point._name) + type.ToString() + ".rwmeta";
                                    MoveFile(oldFileLocation, FilePathLocation.dataPath + newFilepath);
                                    MoveFile(oldMetaLocation, FilePathLocation.dataPath + newFilepath);
                                    // The guessed type is written back into the pointer, so the
                                    // recorded key matches tiles placed with that type.
                                    point._type = type;

                                    if (type == DrasavoTile.TileType.Animated)
                                    {
                                        point.category = DrasavoTileUpgrade.TileCategory.Animated;
                                    }
                                    else if(type == DrasavoTile.TileType.Video)
                                    {
                                        point.category = DrasavoTileUpgrade.TileCategory.Video;
                                    }
                                    AddContentToAllUpgradedTiles(point, newFilepath + AllowableFilenameString(point._name) + (point._type != DrasavoTile.TileType.UNDEFINED ? type.ToString() : "") + ".rwmeta");
                                    PromptManager.AdvanceLoadbar(1);
                                    continue;
                                }
                                else
                                {
                                    // Check for any results from all upgraded tiles
                                    // any match to name/type
                                    string cMetaName = AllowableFilenameString(point._name) + ".rwmeta";
                                    string cMetaTypedName = AllowableFilenameString(point._name) + point._type.ToString() + ".rwmeta";

                                    string locatedFinalPath = null;
                                    foreach (var altPoint in _allUpgradedTiles.Keys)
                                    {
                                        // Only pointers equal to this one are checked. A recorded
                                        // path is reused only if its file name is the plain or
                                        // type-suffixed name.
                                        if (altPoint == point)
                                        {
                                            foreach (string altpointPath in _allUpgradedTiles[altPoint])
                                            {
                                                if (Path.GetFileName(altpointPath) == cMetaName || Path.GetFileName(altpointPath) == cMetaTypedName)
                                                {
                                                    locatedFinalPath = altpointPath;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // When nothing matches, the preset is left unrecorded, and
                                    // maps using it keep their old filepath.
                                    if (string.IsNullOrEmpty(locatedFinalPath) == false)
                                    {
                                        AddContentToAllUpgradedTiles(point, locatedFinalPath);
                                    }
                                    PromptManager.AdvanceLoadbar(1);
                                    continue;
                                }
                            }
                        }
                    }
                }

                // Memory is released after each sub-collection, and one frame is yielded so the
                // load bar can refresh.
                GC.Collect();
                Resources.UnloadUnusedAssets();
                yield return null;
            }

            GC.Collect();
            Resources.UnloadUnusedAssets();
            yield return null;
        }
    }
    #endregion
}
