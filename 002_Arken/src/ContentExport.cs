/*
 * Collects the user's own files under MyAssets into a shared export list, optionally follows their
 * content links to pull in dependent files, then copies the list into an export folder and can zip
 * it into an .arkenpack. Initialize must run first, because every other method reads or changes
 * the static list it creates. Additions always go through AddFilesToMove, which hands its checks
 * to ThreadDispatcher and raises OnFileAdded for each new path. Link scanning runs on its own
 * thread and uses _scannedContent as a visited set. OnAllFilesAdded is queued once that scan
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public class ContentExport
{
    public static void Initialize()
    {
        _filesToExport = new List<string>();
    }

    /// <summary>
    /// The filtering and the list update happen inside the task handed to ThreadDispatcher, not in
    /// this method's body. That lets the link-scanning thread call it too. Paths under Temp/Delete/
    /// are dropped silently, and anything outside MyAssets/ gets a prompt instead.
    /// </summary>
    public static void AddFilesToMove(string file)
    {
        ThreadDispatcher.AddTask(() =>
        {
            Debug.Log("Attempting to add file: " + file);

            if (file.StartsWith("Temp/Delete/"))
            {
                return;
            }

            if (!file.StartsWith("MyAssets/"))
            {
                PromptManager.TempPrompt("Can not export purchased content", 0);
                return;
            }

            // A suffix after '|' is cut off before the existence check, so "MyAssets/a.rwmeta|x"
            // is stored as "MyAssets/a.rwmeta".
            if (file.Contains('|'))
            {
                file = file.Substring(0, file.IndexOf('|'));
            }
            if (!FilesManager.FileExistsRelative(file))
            {
                return;
            }
            // Duplicates are ignored, and OnFileAdded fires only for paths that are new to the
            // list.
            if (!_filesToExport.Contains(file))
            {
                _filesToExport.Add(file);

                if (OnFileAdded != null)
                {
                    OnFileAdded(file);
                }
            }
            return;
        });


    }

    public static void AddFilesToMove(List<string> files)
    {
        foreach (string item in files)
        {
            AddFilesToMove(item);
        }
    }

    /// <summary>
    /// Every file found under each folder, at any depth, goes through the same single-file filter.
    /// </summary>
    public static void AddFoldersToMove(List<string> folders)
    {
        foreach (string folder in folders)
        {
            string[] array = FilesManager.FilesInAllSubDirectories(folder, "*").ToArray();
            for (int i = 0; i < array.Length; i++)
            {
                AddFilesToMove(array[i]);
            }
        }
    }

    /// <summary>
    /// Removal needs the exact stored string, that is the path already trimmed at '|'.
    /// </summary>
    public static void RemoveFile(string file)
    {
        _filesToExport.Remove(file);
    }

    /// <summary>
    /// This swaps in a new list rather than clearing the old one. A list fetched earlier from
    /// FilesToExport keeps its old entries.
    /// </summary>
    public static void RemoveAllFiles()
    {
        _filesToExport = new List<string>();
    }

    /// <summary>
    /// This returns the live list, not a copy.
    /// </summary>
    public static List<string> FilesToExport
    {
        get
        {
            return _filesToExport;
        }
    }

    /// <summary>
    /// The scan iterates a copy, so the tasks queued by AddFilesToMove can grow _filesToExport
    /// without changing the list being enumerated.
    /// </summary>
    public static void FindContentLinks()
    {
        List<string> list = new List<string>();
        foreach (string item in _filesToExport)
        {
            list.Add(item);
        }
        FindContentLinksForContent(list);
    }

    /// <summary>
    /// This returns at once. Callers learn that the scan has finished through OnAllFilesAdded.
    /// </summary>
    public static void FindContentLinksForContent(List<string> content)
    {
        Thread thread = new Thread((ThreadStart)delegate
        {
            ThreadedFindLinks(content);
        });
        thread.Start();
    }

    public static void ThreadedFindLinks(List<string> content)
    {
        // The visited set starts empty for each scan. It stops an item from being processed twice,
        // which also ends cycles such as notes that link to each other.
        _scannedContent = new List<string>();

        foreach (string metaPath in content)
        {
            ScanContentLink(metaPath);
        }

        _scannedContent = new List<string>();

        // The completion event goes through ThreadDispatcher, like the additions, rather than
        // being raised on the scanning thread.
        ThreadDispatcher.AddTask(() =>
        {
            if (OnAllFilesAdded != null)
            {
                OnAllFilesAdded();
            }
        });
    }

    public static void Export(string exportName, bool exportToArkenpack)
    {
        _exportName = exportName;
        // Any earlier export with the same name is deleted first, so the folder holds only this
        // run's files.
        if (FilesManager.DirectoryExists(FilePathLocation.dataPath + "Export/" + _exportName))
        {
            FilesManager.DeleteDirectory(FilePathLocation.dataPath + "Export/" + _exportName, true);
        }
        FilesManager.CreateDirectory(FilePathLocation.dataPath + "Export/" + _exportName);
        Dictionary<string, List<string>> filesByFolder = new Dictionary<string, List<string>>();
        foreach (string item in _filesToExport)
        {
            string exportedFile = FilesManager.MoveFileToExport(_exportName, item);
            // The zip folder key is the relative directory with MyAssets/ removed, so
            // "MyAssets/Maps/Town/a.rwmeta" is grouped under "Maps/Town". A file directly in
            // MyAssets keeps the key "MyAssets", because it has no trailing slash.
            string folder = Path.GetDirectoryName(item).Replace("\\", "/");
            folder = folder.Replace("MyAssets/", "");
            if (!filesByFolder.ContainsKey(folder))
            {
                Debug.Log("Adding directory: " + folder);
                filesByFolder.Add(folder, new List<string>());
            }
            filesByFolder[folder].Add(exportedFile);
            // The pairing check uses the exported copy's path, and the paired file goes into the
            // same folder group.
            string pairedFilePath = GetPairedFilePath(exportedFile);
            if (!string.IsNullOrEmpty(pairedFilePath))
            {
                filesByFolder[folder].Add(pairedFilePath);
            }
        }

        if (exportToArkenpack)
        {
            // When packing, only the .arkenpack remains, because the loose export folder is
            // removed after zipping.
            ZipUtil.Zip(FilePathLocation.dataPath + "Export/" + _exportName + ".arkenpack", filesByFolder);

            FilesManager.DeleteDirectory(FilePathLocation.dataPath + "Export/" + _exportName, false);

            OpenInFileBrowser.Open(FilePathLocation.dataPath + "Export/" + _exportName + ".arkenpack");
        }
        else
        {
            OpenInFileBrowser.Open(FilePathLocation.dataPath + "Export/");
        }
    }

    /// <summary>
    /// Only .rwmeta paths have a pair. The sibling extensions are tried in the order shown and the
    /// first file that exists wins. Any other path, or a meta with no sibling, gives null.
    /// </summary>
    private static string GetPairedFilePath(string fullFilePath)
    {
        if (fullFilePath.EndsWith(".rwmeta"))
        {
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwfile")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwfile");
            }
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwnote")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwnote");
            }
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwmap")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwmap");
            }
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwamb")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwamb");
            }
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwpl")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwpl");
            }
            if (FilesManager.FileExists(Utilities.ReplaceExtension(fullFilePath, ".rwsfx")))
            {
                return Utilities.ReplaceExtension(fullFilePath, ".rwsfx");
            }

        }
        return null;
    }

    /// <summary>
    /// A path is normalised to its .rwmeta sibling, after dropping any '|' suffix, before its
    /// ContentItem is looked up.
    /// </summary>
    private static void ScanContentLink(string metaPath)
    {
        if (metaPath.Contains('|'))
        {
            metaPath = metaPath.Split('|')[0];
        }
        ScanContentLink(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(metaPath, ".rwmeta")));
    }

    /// <summary>
    /// A null item or an empty FilePath ends the branch. Content types not matched below are marked
    /// as visited but add nothing.
    /// </summary>
    private static void ScanContentLink(ContentItem item)
    {
        if (item == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(item.FilePath))
        {
            return;
        }

        if (!(_scannedContent.Contains(item.FilePath)))
        {
            _scannedContent.Add(item.FilePath);
        }
        else
        {
            return;
        }

        Debug.Log("Content type: " + item.Content.GetType());

        if (item.Content is DrasavoAmbiencePresetMeta)
        {
            ProcessAmbiencePresetContent(item);
        }
        else
        if (item.Content is DrasavoPlaylistMeta)
        {
            ProcessMusicPlaylistContent(item);
        }
        else
        if (item.Content is DrasavoNoteUpgradeMeta)
        {
            ProcessNoteContent(item);
        }
        else
        if (item.Content is DrasavoMapMeta)
        {
            ProcessMapContent(item);
        }

        else
        if (item.Content is DrasavoSFXPaletteMeta)
        {
            ProcessSFXPaletteContent(item);
        }
    }

    /// <summary>
    /// Ambience presets, playlists and SFX palettes only add their MyAssets tracks. They are not
    /// scanned further.
    /// </summary>
    private static void ProcessAmbiencePresetContent(ContentItem item)
    {
        AmbiencePreset content = (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwamb")).As<AmbiencePreset>());

        foreach (ContentItem song in content.AllTracks)
        {
            if (song.FilePath.StartsWith("MyAssets"))
            {
                AddFilesToMove(song.FilePath);
            }
        }
    }

    private static void ProcessMusicPlaylistContent(ContentItem item)
    {
        DrasavoPlaylist content = (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwpl")).As<DrasavoPlaylist>());

        foreach (ContentItem song in content.Songs)
        {
            if (song.FilePath.StartsWith("MyAssets"))
            {
                AddFilesToMove(song.FilePath);
            }
        }
    }

    private static void ProcessSFXPaletteContent(ContentItem item)
    {
        Debug.Log("Processing SFX Palette meta!");
        SFXPalette content = (DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwsfx")).As<SFXPalette>());

        Debug.Log("SFX palette: " + content.Name);
        foreach (var track in content.AllTracksAsContentItem)
        {
            Debug.Log("Adding track: " + track);

            if (track.FilePath.StartsWith("MyAssets"))
            {
                AddFilesToMove(track.FilePath);
            }
        }
    }
    /// <summary>
    /// Each MyAssets note link is both added and scanned, so the links of linked notes are followed
    /// recursively. The visited set bounds this.
    /// </summary>
    private static void ProcessNoteContent(ContentItem item)
    {
        Debug.Log("Processing note content!");
        foreach (string link in DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwnote")).As<DrasavoNoteUpgrade>().AllNoteLinks)
        {
            Debug.Log("Link: " + link);

            if (link.StartsWith("MyAssets"))
            {
                AddFilesToMove(link);
                ScanContentLink(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(link));
            }
        }
    }

    private static void ProcessMapContent(ContentItem item)
    {
        foreach (DrasavoMapTileUpgradeBase tile in DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(item.FilePath, ".rwmap")).As<DrasavoMapUpgrade>().AllContentDirectlyNoNull)
        {
            // Only tiles with no TilePack and no TileCreator are followed.
            if (string.IsNullOrEmpty(tile.TileInfo.TilePack) && string.IsNullOrEmpty(tile.TileInfo.TileCreator))
            {
                if (tile.TileInfo is DrasavoTilePresetContentLink)
                {
                    // Preset links are added without a MyAssets check here. AddFilesToMove's own
                    // filter then rejects or prompts for them.
                    AddFilesToMove(((DrasavoTilePresetContentLink)tile.TileInfo).ContentPath);
                    ScanContentLink(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(((DrasavoTilePresetContentLink)tile.TileInfo).ContentPath));
                }
                else
                {
                    if (!string.IsNullOrEmpty(tile.TileInfo.TilePath))
                    {
                        AddFilesToMove(tile.TileInfo.TilePath);
                    }
                }

                if (tile.TileInfo.HasEffect("Sound Trigger"))
                {
                    foreach (var effect in tile.TileInfo.GetAllEffectsForName("Sound Trigger"))
                    {
                        if (((ObjectEffectSoundTrigger)effect).SFXPath.StartsWith("MyAssets"))
                        {
                            AddFilesToMove(((ObjectEffectSoundTrigger)effect).SFXPath);
                        }
                    }
                }

                if (tile.TileInfo.HasEffect("Double Click"))
                {
                    foreach (var effect in tile.TileInfo.GetAllEffectsForName("Double Click"))
                    {
                        if (((ObjectEffectDoubleClick)effect).ContentPath.StartsWith("MyAssets"))
                        {
                            AddFilesToMove(((ObjectEffectDoubleClick)effect).ContentPath);
                            // Double Click targets are scanned through the string overload, which
                            // maps them to their .rwmeta first.
                            ScanContentLink(((ObjectEffectDoubleClick)effect).ContentPath);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// OnFileAdded receives the trimmed path that was stored. OnAllFilesAdded fires once per
    /// finished link scan.
    /// </summary>
    public static event StringEvent OnFileAdded;

    public static event VoidEvent OnAllFilesAdded;

    private static string _exportName;

    private static List<string> _filesToExport;

    private static List<string> _scannedContent;
}
