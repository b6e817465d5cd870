/*
 * Imports local image, video, audio, map and pack files into the app's own .rwfile/.rwmeta content
 * files under a chosen import folder, converting at most one file per frame. The public
 * ImportContent and ImportFolders methods filter paths by extension and target content type,
 * append FileImport entries to a shared queue, and start a single coroutine. That coroutine
 * repeatedly takes the first entry not yet marked imported and dispatches it by extension to a
 * processor. Every processor must call ImportComplete on its entry and clear the importing flag,
 * or the loop either stalls or picks the same entry again. Results are announced through static
 * events, mostly posted through ThreadDispatcher, and pack files are extracted to a temporary
 * folder and re-queued as ordinary image imports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using OldMoatGames;
using WebP;
using System.Linq;


public class FileImporter : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start; the static queue properties dereference it, so reading them before Start
    /// has run throws.
    /// </summary>
    public static FileImporter instance;

    /// <summary>
    /// While true, the coroutine only yields each frame and starts no new file. The processors
    /// shown run synchronously, so the loop sets it before dispatching and each processor clears it
    /// before returning.
    /// </summary>
    private bool importing;
    /// <summary>
    /// Non-null while the loop coroutine runs. Both ImportContent overloads start a new loop only
    /// when it is null, so at most one loop runs at a time; the loop clears it when the queue
    /// drains.
    /// </summary>
    private Coroutine importCoroutine;

    /// <summary>
    /// Weighted count of recent work; when it reaches 200 the loop unloads unused assets, forces a
    /// garbage collection and resets it to zero. It is static, so it is shared by every instance.
    /// </summary>
    static int noOfImportedItems = 0;

    /// <summary>
    /// Finished entries are not removed; they stay with Imported set until the loop finds nothing
    /// left, and then the whole list is replaced. Until then ImportQueueCount includes finished
    /// entries.
    /// </summary>
    private List<FileImport> filesToImport;
    private Dictionary<ArkenAudio, string> importingSongs;
    /// <summary>
    /// Compared against the first four bytes of a pack file, and against its last four bytes when
    /// the package sits inside another file; BinaryReader reads it as a little-endian int.
    /// </summary>
    private const int MAGIC = 0x43504447;

    /// <summary>
    /// Raised with the original source path and a ContentItem for the new .rwmeta. The meta
    /// argument is null when an existing file was kept instead of rewritten.
    /// </summary>
    public static event StringContentItemEvent OnContentImported;
    /// <summary>
    /// Start subscribes ContentUpdate to this event.
    /// </summary>
    public static event ContentItemEvent OnImportStateChanged;
    /// <summary>
    /// Raised with the source path and the saved .rwmeta path when the destination is a map meta:
    /// for images and videos, and for UVTT content added to the current map.
    /// </summary>
    public static event StringStringEvent OnMapFileImportComplete;
    /// <summary>
    /// Raised once each time the queue drains, after the completion prompt.
    /// </summary>
    public static event VoidEvent OnContentImportComplete;

    /// <summary>
    /// Must run before any ImportContent call, because both overloads append to filesToImport,
    /// which is null until it is created here.
    /// </summary>
    private void Start()
    {
        instance = this;

        filesToImport = new List<FileImport>();
        // The event is static, so every instance whose Start runs adds one more handler.
        FileImporter.OnImportStateChanged += ContentUpdate;

        importing = false;
    }

    /// <summary>
    /// Logs the new state and shows it as a prompt for 1.5 seconds.
    /// </summary>
    private void ContentUpdate(ContentItem state)
    {
        Debug.Log("Import state updated: " + state);

        PromptManager.TempPrompt(("Import state updated: " + state), 1.5f);
    }

    /// <summary>
    /// When baseDir is empty, the longest common directory of all the given files becomes the base,
    /// so their relative subfolders are rebuilt under importDir. A file fails here when
    /// IsValidContent or EvaluatePathEligibility rejects it. Only files that fail the eligibility
    /// check produce a prompt. A file with an unknown extension falls into the default branch of
    /// the eligibility check; if that passes, IsValidContent still rejects it and no prompt is
    /// shown.
    /// </summary>
    public void ImportContent(List<string> files, bool underscoreSameFile, string baseDir, string importDir, string contentType)
    {
        if (string.IsNullOrEmpty(baseDir))
        {
            baseDir = Utilities.LongestCommonDirectory(files);
        }

        // Remove incorrect files found
        string basePath = FilesManager.GetBasePathForType("", "", contentType);

        List<string> correctFiles = new List<string>();
        foreach (string f in files)
        {
            if (IsValidContent(f) && EvaluatePathEligibility(f, basePath))
            {
                correctFiles.Add(f);
            }
            else if (!EvaluatePathEligibility(f, basePath))
            {
                // Queued through ThreadDispatcher instead of shown directly, one prompt per
                // rejected file.
                ThreadDispatcher.AddTask(() =>
                {
                    PromptManager.TempPrompt("This file can not be imported as the '" + contentType + "' content type", 1.25f);
                });
            }
        }

        foreach (string s in correctFiles)
        {
            // These entries have no destination, so processors take their no-destination paths: an
            // existing output file is kept, and OnContentImported is raised.
            filesToImport.Add(new FileImport(s, baseDir, importDir, underscoreSameFile));
        }

        // If a loop is already running, the new entries are simply picked up by its next call to
        // NextFiletoImport.
        if (importCoroutine == null)
        {
            importCoroutine = StartCoroutine(ImportContentOverTime());
        }
    }

    /// <summary>
    /// Appends prebuilt entries with no filtering. ImportFolders uses it, and pack extraction
    /// re-queues its extracted images through it.
    /// </summary>
    public void ImportContent(List<FileImport> imports)
    {
        Debug.Log("Importing content: " + imports.Count);

        foreach (FileImport i in imports)
        {
            filesToImport.Add(i);
        }

        if (importCoroutine == null)
        {
            importCoroutine = StartCoroutine(ImportContentOverTime());
        }
    }

    public void ImportFolders(string[] folders, string contentType, string currentFolder)
    {
        // Returns early because the base directory below is taken from folders[0].
        if (folders.Length == 0) { return; }

        // This local list shadows the queue field of the same name; it only gathers paths before
        // they become FileImport entries.
        List<string> filesToImport = new List<string>();

        foreach(string folder in folders)
        {
            Debug.Log("Importing folder: " + folder);
            // ImportFolder already dropped files that fail IsValidContent, so only the
            // content-type check remains below.
            filesToImport.AddRange(ImportFolder(folder));
        }

        // remove files in the list that are not valid for the target content type
        List<FileImport> filesToEvaluate = new List<FileImport>();
        string basePath = FilesManager.GetBasePathForType("", "", contentType);
        // Cuts folders[0] to the length of its parent's full path plus one separator, so every
        // relative path starts with the folder's own name. For example, "C:/Art/Trees" has parent
        // "C:\Art" (6 characters), so the base is "C:/Art/" and "C:/Art/Trees/oak.png" is rebuilt
        // as "Trees/oak.png" under currentFolder. The same base is applied to every selected
        // folder.
        string folderBaseDir = folders[0].Substring(0, System.IO.Directory.GetParent(folders[0]).FullName.Length + 1);
        foreach (string file in filesToImport)
        {
           
            if (!EvaluatePathEligibility(file, basePath))
            {
                Debug.Log("Incorrect file type: " + file);
                continue;
            }
            // Three-argument constructor: underscore grouping off and no destination.
            filesToEvaluate.Add(new FileImport(file, folderBaseDir, currentFolder));
        }

        ImportContent(filesToEvaluate);
    }


    /// <summary>
    /// Maps the file's extension (Path.GetExtension includes the dot, then lowercased) to a content
    /// type and reports whether that type's base path occurs in the given path. Images, videos and
    /// packs need the tile base, audio needs the audio base, map formats need the map base, and any
    /// other extension falls back to the tile base.
    /// </summary>
    public bool EvaluatePathEligibility(string file, string path)
    {
        switch (Path.GetExtension(file).ToLower())
        {
            case ".jpg":
            case ".jpeg":
            case ".png":
            case ".webp":
            case ".gif":
            case ".webm":
            case ".mp4":
            case ".m4v":
            case ".mov":
            case ".dungeondraft_pack":
                // Contains instead of equality, so a path below the tile base also qualifies.
                return path.Contains(FilesManager.GetBasePathForType("", "", "arkentilemeta"));
            case ".ogg":
            case ".wav":
            case ".mp3":
                return path.Contains(FilesManager.GetBasePathForType("", "", "arkenaudiometa"));
            case ".rwmap":
            case ".uvtt":
            case ".dd2vtt":
            case ".df2vtt":
                return path.Contains(FilesManager.GetBasePathForType("", "", "map"));
            default:
                return path.Contains(FilesManager.GetBasePathForType("", "", "arkentilemeta"));
        }
    }

    /// <summary>
    /// Collects importable files depth first, with the folder's own files before those of its
    /// subfolders. Access denied on a folder shows an alert and discards everything gathered in
    /// that call, including its subfolders, but sibling folders handled by the caller are
    /// unaffected; any other exception propagates.
    /// </summary>
    private List<string> ImportFolder(string folder)
    {
        List<string> files = new List<string>();

        try
        {
            string[] fs = System.IO.Directory.GetFiles(folder);
            foreach (string f in fs) {
                if (IsValidContent(f)) {
                    files.Add(f);
                }
            }

            string[] folders = System.IO.Directory.GetDirectories(folder);
            foreach(string f in folders)
            {
                files.AddRange(ImportFolder(f));
            }
        }
        catch (UnauthorizedAccessException)
        {
            PromptManager.AlertPrompt("Access to this directory has been denied by your OS:\n" + folder);
            return new List<string>();
        }
        catch (Exception e)
        {
            throw e;
        }

        return files;
    }

    private IEnumerator ImportContentOverTime()
    {
        Debug.Log("Importing Content...");
        yield return null; // first lets the caller store importCoroutine, which an import done at once clears

        while (true)
        {
            // A processor flagged as still working keeps this frame idle; the final yield of the
            // loop waits for the next frame.
            if (!importing)
            {
                // Only ImportComplete marks an entry as done, so every exit path of a processor
                // has to call it.
                FileImport file = NextFiletoImport();

                // Queue drained: the loop state is reset and the list replaced, so
                // ImportQueueCount drops to 0 and the next ImportContent call starts a fresh loop.
                if (file == null)
                {
                    importCoroutine = null;
                    noOfImportedItems = 0;
                    filesToImport = new List<FileImport>();
                    PromptManager.TempPrompt("Content import complete!", 1.0f);

                    if (OnContentImportComplete != null)
                    {
                        OnContentImportComplete();
                    }

                    yield break;
                }
                // Lowercased copy used only for the extension tests below; the case-sensitive path
                // is still used for file access.
                string path = file.Path.ToLower();

                FileImport f = file;

                string folderPath;
                // With a BaseDir, the source path relative to BaseDir goes through
                // AllowableFolderPathString and is appended to ImportPath, and the directory part
                // is kept. For example, source "C:/Art/Trees/oak.png" with base "C:/Art/" and
                // import path "D:/Lib/" gives "D:/Lib/Trees/", before any changes
                // AllowableFolderPathString makes.
                if (!string.IsNullOrEmpty(f.BaseDir)) {
                    folderPath = (Path.GetDirectoryName(f.ImportPath + Utilities.AllowableFolderPathString(f.Path.Substring(f.BaseDir.Length))) + '/').Replace('\\', '/');
                }
                else
                {
                    // Without a BaseDir, Path.GetDirectoryName of the import path is used:
                    // "D:/Lib/" gives "D:/Lib/", but "D:/Lib/Tiles" gives "D:/Lib/". The slash is
                    // appended and backslashes become forward slashes.
                    folderPath = (Path.GetDirectoryName(f.ImportPath) + '/').Replace('\\', '/');
                }

                // A missing source is marked complete so that it is not picked again, and a prompt
                // with duration 0 names the file.
                if (!FilesManager.FileExists(f.Path))
                {
                    file.ImportComplete();
                    PromptManager.TempPrompt("Could not find file:\n" + f.Path, 0f);
                    continue;
                }

                string fullFilePath;
                // This output name is only used for the length checks below; each processor works
                // out its own file name again.
                string[] splitFilePathUnderscore = Path.GetFileNameWithoutExtension(f.Path).Split('_');

                if (f.UnderscoreIsSameFile)
                {
                    // In underscore mode, "tree_01.png" maps to "tree.rwfile", so all files
                    // sharing a prefix go into one content file.
                    fullFilePath = folderPath + splitFilePathUnderscore[0] + ".rwfile";
                }
                else
                {
                    fullFilePath = folderPath + Path.GetFileNameWithoutExtension(f.Path) + ".rwfile";
                }

                // Rejects any output path over 260 characters. The alert shows only the file-name
                // part, with folderPath removed.
                if (fullFilePath.Length > 260)
                {
                    PromptManager.AlertPrompt("The following file will exceed Windows' maximum\nfile path size of 260 characters:\n" + fullFilePath.Substring(folderPath.Length));
                    importing = false;
                    file.ImportComplete();
                    continue;
                }

                // The source path gets the same 260-character limit; the message again shows the
                // output file name.
                if (file.Path.Length > 260)
                {
                    PromptManager.AlertPrompt("Quavobex can not find files with a total path longer than 260 characters.\nPlease rename this file:\n" + fullFilePath.Substring(folderPath.Length));
                    importing = false;
                    file.ImportComplete();
                    continue;
                }

                Debug.Log("Trying to import: " + path + " -- " + file.UnderscoreIsSameFile);

                // Dispatch by extension suffix. Audio is tested first, then visual media, then
                // .rwmap, then the UVTT family, then packs; any other entry reaches none of these
                // branches.
                if (path.EndsWith("ogg") || path.EndsWith("wav") || path.EndsWith("mp3"))
                {
                    importing = true;
                    CreateTrack(file);
                }
                else if (path.EndsWith("jpg") || path.EndsWith("jpeg") || path.EndsWith("png") || path.EndsWith("webp") || path.EndsWith("mp4") || path.EndsWith("m4v") || path.EndsWith("gif") || path.EndsWith("webm") || path.EndsWith("mov"))
                {
                    importing = true;
                    // ImportType "map" is only set through SetImportType, never by the
                    // constructors. Such media become a one-tile map and count a fixed 100 toward
                    // the unload threshold.
                    if (f.ImportType == "map")
                    {
                        ProcessVisualMediaFileAsMap(file);
                        noOfImportedItems += 100;
                    }
                    else
                    {
                        // ProcessMediaFile returns the pixel width of a still image, otherwise 0,
                        // or 1 when an existing file was kept. With integer division a
                        // 4096-pixel-wide image adds 40 and one under 100 pixels wide adds
                        // nothing.
                        noOfImportedItems += ProcessMediaFile(file) / 100;
                    }
                }
                else if (path.EndsWith("rwmap"))
                {
                    importing = true;
                    ProcessArkenMapFile(file);
                }
                else if (path.EndsWith("uvtt") || path.EndsWith("dd2vtt") || path.EndsWith("df2vtt"))
                {
                    importing = true;

                    // With no destination, or with a destination that is not a map meta, the UVTT
                    // file becomes a new map; a map-meta destination instead adds its contents as
                    // a tile group for the current map.
                    if (file.Destination == null)
                    {
                        ProcessUVTTFileAsMap(file);
                    }
                    else if (file.Destination.Content is ArkenMapMeta)
                    {
                        ProcessUVTTFileAsMapContent(file);
                    }
                    else
                    {
                        ProcessUVTTFileAsMap(file);
                    }
                }
                else if (path.EndsWith("dungeondraft_pack"))
                {
                    // Does not set importing, because the pack processor clears it itself and
                    // re-queues the extracted images through ThreadDispatcher.
                    ProcessDungeonDraftPack(file);
                }

                // Every entry adds 1, WebP adds 50 more, and a GIF sets the counter straight to
                // 200 so that an unload follows it at once. A PNG 1920 pixels wide adds 19 + 1 =
                // 20, so about ten such images trigger an unload.
                noOfImportedItems++;

                if (path.ToLower().EndsWith("webp"))
                {
                    noOfImportedItems += 50;
                }

                if (path.ToLower().EndsWith("gif"))
                {
                    noOfImportedItems = 200;
                }

                Debug.Log("No of imported items: " + noOfImportedItems);

                // The surrounding yields give a frame before and after the unload; yielding the
                // AsyncOperation from Resources.UnloadUnusedAssets waits until it finishes, and
                // only then is GC.Collect called.
                if (noOfImportedItems >= 200)
                {
                    Debug.Log("Unloading unused assets");
                    yield return null;
                    yield return Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    yield return null;
                    Debug.Log("Unload complete");
                    noOfImportedItems = 0;
                }
                // Together with the yield at the end of the loop, at most one file is processed
                // per frame.
                yield return null;

            }

            yield return null;
        }
    }

    /// <summary>
    /// Lowercases the path and matches a suffix only, without the dot, so the accepted list is
    /// exactly the set of extensions the loop can dispatch.
    /// </summary>
    public static bool IsValidContent(string filePath)
    {
        string val = filePath.ToLower();

        if (val.EndsWith("ogg") || val.EndsWith("wav") || val.EndsWith("jpg") || val.EndsWith("jpeg") || val.EndsWith("png") || val.EndsWith("mp4") || val.EndsWith("m4v") || val.EndsWith("mov") || val.EndsWith("gif") ||
             val.EndsWith("webm") || val.EndsWith("uvtt") || val.EndsWith("dd2vtt") || val.EndsWith("df2vtt") || val.EndsWith("rwmap") || val.EndsWith("mp3") || val.EndsWith("webp") || val.EndsWith("dungeondraft_pack"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Includes entries already finished, until the queue drains and is reset.
    /// </summary>
    public static int ImportQueueCount
    {
        get { return instance.filesToImport.Count; }
    }

    /// <summary>
    /// Counts finished entries; with ImportQueueCount it gives progress, for example 3 of 10.
    /// </summary>
    public static int ImportQueueComplete
    {
        get {
            int i = 0;
            foreach (FileImport f in instance.filesToImport)
            {
                if (f.Imported)
                {
                    i++;
                }
            }
            return i;
        }
    }

    /// <summary>
    /// Linear scan from the start, so entries are handled in the order they were queued, including
    /// entries appended while the loop runs.
    /// </summary>
    private FileImport NextFiletoImport()
    {
        foreach (FileImport f in filesToImport)
        {
            if (!f.Imported)
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates or extends an audio .rwfile plus its .rwmeta and adds the source bytes as a named
    /// track. Grouping depends on the file name splitting into exactly two parts at '_', not on
    /// UnderscoreIsSameFile: "rain_loud.ogg" goes to "rain.rwfile" as track "loud", "rain.ogg" goes
    /// to "rain.rwfile" as track "Master", and "a_b_c.ogg" goes to "a_b_c.rwfile" as track "b".
    /// </summary>
    private void CreateTrack(object o)
    {
        FileImport f = o as FileImport;

        string folderPath;

        if (!string.IsNullOrEmpty(f.BaseDir)) {
            folderPath = (Path.GetDirectoryName(f.ImportPath + Utilities.AllowableFolderPathString(f.Path.Substring(f.BaseDir.Length))) + '/').Replace('\\', '/');
        }
        else
        {
            folderPath = (Path.GetDirectoryName(f.ImportPath) + '/').Replace('\\', '/');
        }

        string originalPath = f.Path;
        // The target folder is created before anything is saved into it.
        if (!Directory.Exists(folderPath)) { Directory.CreateDirectory(folderPath); }
        string[] splitFilePathUnderscore = Path.GetFileNameWithoutExtension(f.Path).Split('_');
        string fullFilePath = "";
        if (splitFilePathUnderscore.Length != 2)
        {
            fullFilePath = folderPath + Path.GetFileNameWithoutExtension(f.Path) + ".rwfile";
        }
        else
        {
            fullFilePath = folderPath + splitFilePathUnderscore[0] + ".rwfile";
        }

        // If underscore is same file is false and file already exists in that location, continue (no overwriting)
        if (FilesManager.FileExists(fullFilePath) && f.Destination == null && splitFilePathUnderscore.Length != 2)
        {
            f.ImportComplete();
            ThreadDispatcher.AddTask(delegate {if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), null, false)); }});
            importing = false;
            return;
        }

        ArkenAudio s;
        ArkenAudioMeta meta;
        // New file: TagLib supplies title, performers, duration, track number and album. The first
        // SaveFile runs before those setters, and the save after AddTrack below stores them.
        if (!File.Exists(fullFilePath))
        {
            try
            {
                var file = TagLib.File.Create(new TagLib.File.LocalFileAbstraction(f.Path));

                if (!string.IsNullOrEmpty(file.Tag.Title))
                {
                    // The last constructor argument records whether the output path lies under the
                    // path FilePathLocation returns for new songs.
                    s = new ArkenAudio(file.Tag.Title, "", "", fullFilePath.Contains(FilePathLocation.ReturnNewSongPath("", "")));
                }
                else
                {
                    s = new ArkenAudio(Path.GetFileNameWithoutExtension(fullFilePath), "", "", fullFilePath.Contains(FilePathLocation.ReturnNewSongPath("", "")));
                }

                FilesManager.SaveFile(s, fullFilePath);

                s.SetArtists(new List<string>(file.Tag.Performers));
                s.SetDuration((float)file.Properties.Duration.TotalSeconds);
                s.SetOrderValue((int)file.Tag.Track);
                s.SetAlbum(file.Tag.Album);

                file.Dispose();
                file = null;
            }
            catch
            {
                s = new ArkenAudio(Path.GetFileNameWithoutExtension(fullFilePath), "", "", fullFilePath.Contains(FilePathLocation.ReturnNewSongPath("", "")));
            }
            // Built only after the tag fields are set, or after the fallback, so the meta reflects
            // them.
            meta = new ArkenAudioMeta(s);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
        }
        else
        {
            // Existing file: both objects are loaded and the track is appended to them; the as
            // casts give null when a file holds another type.
            s = FilesManager.LoadFile(fullFilePath, false) as ArkenAudio;
            meta = FilesManager.LoadFile(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), false) as ArkenAudioMeta;
        }

        string trackName;
        if (splitFilePathUnderscore.Length == 1)
        {
            trackName = "Master";
        }
        else
        {
            trackName = splitFilePathUnderscore[1];
        }


        // The whole source file is read into memory and stored inside the track file.
        byte[] fileData = FilesManager.LoadFileBytes(f.Path);

        // Unreadable source: the entry completes without a track being added.
        if (fileData == null) { f.ImportComplete(); importing = false; return; }

        s.AddTrack(trackName, Path.GetFileName(f.Path), fileData);
        

        FilesManager.SaveFile(s, fullFilePath);
        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

        // Indexed by its .rwmeta path after both files are saved.
        ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

        f.ImportComplete();

        importing = false;

        // A destination decides where the new track goes: a playlist, an ambience preset or an SFX
        // palette. Any other destination, or none, only raises OnContentImported.
        if (f.Destination != null)
        {
            if (f.Destination.Content is ArkenPlaylist)
            {
                ArkenPlaylist p = f.Destination.As<ArkenPlaylist>();

                // When the playlist panel's current playlist compares equal to the destination,
                // the panel's instance is the one edited.
                if (PlaylistPanel.instance != null && (ArkenPlaylist)PlaylistPanel.instance.CurrentPlaylist.Content == p)
                {
                    p = PlaylistPanel.instance.CurrentPlaylist.Content as ArkenPlaylist;
                }

                // Songs are keyed by their .rwmeta path relative to dataPath; a song already in
                // the playlist is refreshed instead of being added again.
                if (!p.ContainsSong(Utilities.ReplaceExtension(fullFilePath, ".rwmeta").Substring(FilePathLocation.dataPath.Length)))
                {
                    p.AddSong(new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false));
                }
                else
                {
                    p.RefreshSong(Utilities.ReplaceExtension(fullFilePath, ".rwmeta").Substring(FilePathLocation.dataPath.Length));
                }

                FilesManager.SaveFile(f.Destination);

            }
            else if (f.Destination.Content is AmbiencePreset)
            {
                AmbiencePreset p = f.Destination.As<AmbiencePreset>();

                if (AmbiencePanel.instance != null && (AmbiencePreset)AmbiencePanel.instance.CurrentAmbience.Content == p)
                {
                    p = AmbiencePanel.instance.CurrentAmbience.Content as AmbiencePreset;
                }

                Debug.Log("Ambience: " + p);
                Debug.Log("Destination: " + f.Destination);

                p.AddTrack(new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false));

                FilesManager.SaveFile(f.Destination);

            }
            else if (f.Destination.Content is SFXPalette)
            {
                // The destination file path is split on '|', and its last segment is the file path
                // relative to dataPath. Only a single-segment path adds the track; in both cases
                // the palette is saved to dataPath plus that last segment.
                string[] s1 = f.Destination.FilePath.Split('|');

                SFXPalette p = f.Destination.As<SFXPalette>();

                if (SFXPalettePanel.instance != null && (SFXPalette)SFXPalettePanel.instance.CurrentSFXPalette.Content == p)
                {
                    p = SFXPalettePanel.instance.CurrentSFXPalette.Content as SFXPalette;
                }

                Debug.Log("Ambience: " + p);

                if (s1.Length == 1)
                {
                    p.AddTrack(new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false));
                }
                if (s1.Length == 1)
                {
                    FilesManager.SaveFile(p, FilePathLocation.dataPath + s1[s1.Length - 1]);
                }
                else
                {
                    FilesManager.SaveFile(p, FilePathLocation.dataPath + s1[s1.Length - 1]);
                }
            }
            else
            {
                ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
            }
        }
        else
        {
            // No destination: the event is queued through ThreadDispatcher with the finished meta.
            ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
        }


        s = null;
        f = null;

        importing = false;
    }

    private IEnumerator AddSongClip(ArkenAudio s, FileImport file, string trackName, string newPath, ArkenAudioMeta meta)
    {
        UnityWebRequest www;

        if (Path.GetExtension(file.Path).ToLower().Contains("mp3"))
        {
            www = UnityWebRequestMultimedia.GetAudioClip("file:///" + file.Path, AudioType.UNKNOWN);

            using (www)
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                }
                else if (www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                s.AddTrack(trackName, Path.GetFileName(file.Path), www.downloadHandler.data);
                www.downloadHandler.Dispose();
                www.Dispose();
            }
        }
        else
        {
            www = UnityWebRequestMultimedia.GetAudioClip("file:///" + file.Path, AudioType.UNKNOWN);

            using (www)
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                }
                else if (www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    s.AddTrack(trackName, Path.GetFileName(file.Path), www.downloadHandler.data);
                }

                if (s.Duration < ((DownloadHandlerAudioClip)www.downloadHandler).audioClip.length)
                {
                    s.SetDuration(((DownloadHandlerAudioClip)www.downloadHandler).audioClip.length);
                    meta.SetDuration(((DownloadHandlerAudioClip)www.downloadHandler).audioClip.length);
                }

                Debug.Log("New duration: " + s.Duration);

                Destroy(((DownloadHandlerAudioClip)www.downloadHandler).audioClip);
            }
        }

        FilesManager.SaveFile(s, newPath);
        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(newPath, ".rwmeta"));

        file.ImportComplete();

        string originalPath = file.Path;

        importing = false;

        if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(newPath, ".rwmeta"), meta, false)); }

    }

    /// <summary>
    /// Builds or extends a tile .rwfile/.rwmeta from an image, video or GIF. It returns the image
    /// width for stills, 1 when an existing file is kept, and 0 otherwise; the loop divides this by
    /// 100 for its unload counter.
    /// </summary>
    private int ProcessMediaFile(object o)
    {
        FileImport f = o as FileImport;
        int indexAdd = 0;

        string folderPath;
        if (!string.IsNullOrEmpty(f.BaseDir)) {
            folderPath = (Path.GetDirectoryName(f.ImportPath + Utilities.AllowableFolderPathString(f.Path.Substring(f.BaseDir.Length))) + '/').Replace('\\', '/');
        }
        else
        {
            folderPath = (Path.GetDirectoryName(f.ImportPath) + '/').Replace('\\', '/');
        }

        Debug.Log("Processing media file! " + f.Path);

        if (!Directory.Exists(folderPath)) { Directory.CreateDirectory(folderPath); }

        string originalPath = f.Path;

        // Looks for '_' anywhere in the full path, including folder names. A path without one
        // turns underscore grouping off for this entry.
        if (!f.Path.Contains('_'))
        {
            f.SetUnderscoreSameFile(false);
        }

        // For "tree_01.png" the split is ["tree", "01"]. For a name without '_' it is the whole
        // name, so split[0] still names the file.
        string[] splitFilePathUnderscore = Path.GetFileNameWithoutExtension(f.Path).Split('_');
        string fullFilePath;
        if (f.UnderscoreIsSameFile)
        {
            fullFilePath = folderPath + splitFilePathUnderscore[0] + ".rwfile";
        }
        else
        {
            fullFilePath = folderPath + Path.GetFileNameWithoutExtension(f.Path) + ".rwfile";
        }

        // If underscore is same file is false and file already exists in that location, continue (no overwriting)
        if (FilesManager.FileExists(fullFilePath) && f.Destination == null && !f.UnderscoreIsSameFile)
        {
            f.ImportComplete();
            ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), null, false)); } });
            importing = false;
            return 1;
        }

        ArkenTileUpgrade t;
        ArkenTileMeta meta;
        bool newTile = true;

        // An existing output is reused or replaced according to its category. Still images reuse
        // an Image tile, mp4/m4v/webm always reuse it, mov reuses only a Video tile, and a GIF, or
        // any file meeting an existing Animated tile, reuses it.
        if (File.Exists(fullFilePath))
        {
            meta = (FilesManager.LoadFile(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), false) as ArkenTileMeta);

            if (f.Path.ToLower().EndsWith("jpg") || f.Path.ToLower().EndsWith("jpeg") || f.Path.ToLower().EndsWith("png") || f.Path.ToLower().EndsWith("webp"))
            {
                if (meta.TileCategory == ArkenTileUpgrade.TileCategory.Image)
                {
                    newTile = false;
                }
            }
            if (f.Path.ToLower().EndsWith("mp4") || f.Path.ToLower().EndsWith("m4v") || f.Path.ToLower().EndsWith("webm") || (f.Path.ToLower().EndsWith("mov") && meta.TileCategory == ArkenTileUpgrade.TileCategory.Video))
            {
                newTile = false;
            }
            else if (f.Path.ToLower().EndsWith("gif") || meta.TileCategory == ArkenTileUpgrade.TileCategory.Animated)
            {
                newTile = false;
            }
        }

        if (newTile)
        {
            string name = Path.GetFileNameWithoutExtension(f.Path);
            // A new tile colliding with an existing file takes the first free numbered name built
            // from split[0]. If "tree.rwfile" exists, tree_1, tree_2 and so on are tried, and the
            // tile name gets the same suffix.
            if (File.Exists(fullFilePath))
            {
                int ctr = 1;
                while (File.Exists(folderPath + splitFilePathUnderscore[0] + "_" + ctr.ToString() + ".rwfile"))
                {
                    ctr++;
                }
                fullFilePath = folderPath + splitFilePathUnderscore[0] + "_" + ctr.ToString() + ".rwfile";
                name = name + "_" + ctr.ToString();
            }

            // Grouped frames start as an Animated tile, anything else as an Image tile; the video
            // and GIF branches below change the category.
            if (f.UnderscoreIsSameFile)
            {
                t = new ArkenTileUpgrade(splitFilePathUnderscore[0], "", "", ArkenTileUpgrade.TileCategory.Animated);
            }
            else
            {
                t = new ArkenTileUpgrade(name, "", "", ArkenTileUpgrade.TileCategory.Image);
            }
            meta = new ArkenTileMeta(t);
        }
        else
        {
            meta = (FilesManager.LoadFile(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), false) as ArkenTileMeta);
            t = FilesManager.LoadFile(fullFilePath, false) as ArkenTileUpgrade;
        }

        Debug.Log("Creating new file? " + newTile);
        Debug.Log("File underscore: " + f.UnderscoreIsSameFile);

        // Grouped frame: the image is appended to AnimationContent. The first frame (no thumbnail
        // yet) also becomes the thumbnail and gets a base variant, and only then is an extra event
        // queued. The general event after the branches still fires as well.
        if (f.UnderscoreIsSameFile && f.Path.Contains('_'))
        {
            Debug.Log("Underscore is same");
            // Load file
            byte[] fileData = new byte[1];
            fileData = FilesManager.LoadFileBytes(f.Path);

            if (fileData == null) { f.ImportComplete(); importing = false; return 0; }

            ArkenImage image = new ArkenImage();
            // -1 is passed for both dimensions, as for every non-WebP still in this class.
            image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);

            bool firstImage = false;
            ArkenImage thumb = new ArkenImage();
            thumb.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);

            // A tile loaded without frames gets an empty list before the frame is appended.
            if (t.AnimationContent == null)
            {
                Debug.Log("Resetting animation content");
                t.SetAnimationContent(new List<ArkenImage>());
            }

            Debug.Log("Media animation content before: " + t.AnimationContent.Count);

            t.AnimationContent.Add(image);

            if (t.Thumbnail == null)
            {
                firstImage = true;
                t.SetThumbnail(thumb);
                meta.SetThumbnail(thumb);
                meta.AddVariant(new ArkenTilePresetBase(meta));
            }

            Debug.Log("First image? " + firstImage);

            // Save file and it's corresponding metadata
            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            f.ImportComplete();

            Debug.Log("Frame added: " + t.AnimationContent.Count);
            Debug.Log("Media animation: " + t.AnimationContent);

            if (firstImage)
            {
                ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
            }
        }
        else if (f.Path.ToLower().EndsWith("jpg") || f.Path.ToLower().EndsWith("jpeg") || f.Path.ToLower().EndsWith("png") || f.Path.ToLower().EndsWith("webp"))
        {
            // Load file
            byte[] fileData = new byte[1];
            fileData = FilesManager.LoadFileBytes(f.Path);

            if (fileData == null) { f.ImportComplete(); importing = false; return 0; }

            ArkenImage image = new ArkenImage();
            if (f.Path.ToLower().EndsWith("webp"))
            {
                try
                {
                    // Decodes the WebP only to check it. On Error.Success the data is stored with
                    // -2 as both dimensions; on another error code the image gets no data; on an
                    // exception it falls back to -1. The temporary texture is destroyed
                    // afterwards.
                    Texture2D t1 = Texture2DExt.CreateTexture2DFromWebP(fileData, false, false, out var error, null, false);

                    switch (error)
                    {
                        case Error.Success:
                            
                            image.SetTexRAW(fileData, -2, -2, TextureFormat.ARGB32);
                            break;
                        default:
                            Debug.Log("WebP Creation error! " + error);
                            break;
                    }
                    Debug.Log("Texture size: " + t1.width + " -- " + t1.height);
                    Destroy(t1);
                    t1 = null;
                }
                catch
                {
                    image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
                }
            }
            else
            {
                image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
            }

            ArkenImage thumb = new ArkenImage();
            // The thumbnail uses -2 for every WebP, whatever the decode check returned.
            if (f.Path.ToLower().EndsWith("webp"))
            {
                thumb.SetTexRAW(fileData, -2, -2, TextureFormat.ARGB32);
            }
            else
            {
                thumb.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
            }

            t.SetObjectContent(image);
            // SetThumbnail returns a count; above 4194304 the first variant's collider is set to
            // Tangible.
            int count = t.SetThumbnail(thumb);
            meta.SetThumbnail(thumb);
            meta.AddVariant(new ArkenTilePresetBase(meta));

            if (count > 4194304) { meta.Variations[0].Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible); }

            // Save file and it's corresponding metadata
            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            // Width is read before the textures are wiped below; this becomes the method's result.
            indexAdd = t.ObjectContent.GetTexture(true, false).width;

            // After saving, the textures are wiped and the file is cleared from
            // ArkenLibraryUpgrade, so that the full-size image data is not held after the import.
            t.ObjectContent.WipeTexture(false);
            t.Thumbnail.WipeTexture(false);
            image.WipeTexture(false);

            ArkenLibraryUpgrade.ClearFile(fullFilePath);

            t = null;
            image = null;
            fileData = null;

            f.ImportComplete();
        }
        else if (f.Path.ToLower().EndsWith("mp4") || f.Path.ToLower().EndsWith("m4v") || f.Path.ToLower().EndsWith("webm") || f.Path.ToLower().EndsWith("mov"))
        {
            Debug.Log("Video file processing");
            ArkenVideo clip = new ArkenVideo();
            // Only the source path is given to the video; its thumbnail is produced afterwards by
            // VideoThumbnailGenerator, which gets a path relative to dataPath when the file lies
            // under it.
            clip.SetVideo(f.Path);

            t.ChangeCategory(ArkenTileUpgrade.TileCategory.Video);
            meta.SetCategory(ArkenTileUpgrade.TileCategory.Video);
            t.SetVideoContent(clip);

            meta.AddVariant(new ArkenTilePresetVideo(meta));

            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            string tempPath = fullFilePath;
            if (tempPath.StartsWith(FilePathLocation.dataPath))
            {
                tempPath = fullFilePath.Substring(FilePathLocation.dataPath.Length);
            }
            
            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            VideoThumbnailGenerator.instance.LoadTileThumbnail(new ContentItem(tempPath, t, false));

            t = null;
            meta = null;
            clip = null;

            f.ImportComplete();
        }
        else if (f.Path.ToLower().EndsWith("gif"))
        {
            // The tile is indexed and saved with its category only; AnimatedGifPlayer.LoadGIF then
            // fills in the frames from the source path.
            Debug.Log("GIF Import");

            t.ChangeCategory(ArkenTileUpgrade.TileCategory.Animated);
            meta.SetCategory(ArkenTileUpgrade.TileCategory.Animated);

            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            
            // Actually handle GIFs here - load them into the file itself
            AnimatedGifPlayer.instance.LoadGIF(f.Path, new ContentItem(fullFilePath, t, false));

            f.ImportComplete();

        }

        importing = false;
        
        // Routing by destination. The media-field test is a separate if, so a media-field
        // destination also reaches the final else of the following chain and raises
        // OnContentImported.
        if (f.Destination != null)
        {
            if (f.Destination.Content is ArkenNoteFieldUIMedia)
            {
                ArkenNoteFieldUIMedia a = f.Destination.As<ArkenNoteFieldUIMedia>();
                if (!string.IsNullOrEmpty(fullFilePath))
                {
                    a.SetImageDirectly(new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), null, false));
                }
            }
            if (f.Destination.Content is ArkenNoteFieldUIIcon)
            {
                ArkenNoteFieldUIIcon a = f.Destination.As<ArkenNoteFieldUIIcon>();
                if (!string.IsNullOrEmpty(fullFilePath))
                {
                    a.SetImageDirectly(new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), null, false));
                }
            }
            else if (f.Destination.Content is ArkenMapMeta)
            {
                // GIF frames are loaded afterwards by AnimatedGifPlayer, so no map event is raised
                // for them here.
                if (!f.Path.ToLower().EndsWith("gif"))
                {
                    ThreadDispatcher.AddTask(delegate { if (OnMapFileImportComplete != null) { OnMapFileImportComplete(originalPath, Utilities.ReplaceExtension(fullFilePath, ".rwmeta")); } });
                }
            }
            else if (f.Destination.Content is string)
            {
                if (f.Destination.As<string>() == "PLAYERSPLASHGLOBAL")
                {
                    ThreadDispatcher.AddTask(delegate { 
                        MapOptions.SetPlayerMapOverlayImage(Utilities.ReplaceExtension(fullFilePath.Substring(FilePathLocation.dataPath.Length),".rwmeta"));
                    });
                }
                else if (f.Destination.As<string>() == "PLAYERSPLASHMAP")
                {
                    ThreadDispatcher.AddTask(delegate {
                        MapManagerUpgrade.CurrentMap.SetPlayerSplashScreen(Utilities.ReplaceExtension(fullFilePath.Substring(FilePathLocation.dataPath.Length), ".rwmeta"));
                    });
                }
                else if (f.Destination.As<string>().StartsWith("DD|"))
                {
                    string type = f.Destination.As<string>().Split('|')[1];

                    // Pack tiles are placed as tiles on the terrain layer with a tangible
                    // collider; the meta is saved again before the event.
                    if (type == "tile")
                    {
                        meta.Variations[0].SetDefaultPlacementType(MapOptions.ObjectPlacementType.Tile);
                        meta.Variations[0].Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible);
                        meta.Variations[0].SetOnTerrainLayer(true);
                        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
                        ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
                    }
                    else if (type == "line")
                    {
                        // Wall and path images are placed as lines with a tangible collider.
                        meta.Variations[0].SetDefaultPlacementType(MapOptions.ObjectPlacementType.Line);
                        meta.Variations[0].Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible);
                        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
                        ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
                    }
                    else if (type == "colorable")
                    {
                        // Colourable walls are assets that include the colouration information inside the asset itself
                        meta.Variations[0].SetChromaKeyEnabled(true);
                        meta.Variations[0].SetChromaKeyColour(Color.red);
                        meta.Variations[0].SetChromaKeyTolerance(0.15f);
                        meta.Variations[0].SetChromaKeyReplacementColour(Color.red);
                        meta.Variations[0].SetChromaKeyReplacementAlpha(1f);
                        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
                        ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
                    }
                }
            }
            else
            {
                ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
            }
        }
        else
        {
            ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); } });
        }

        f = null;

        importing = false;

        return indexAdd;
    }

    /// <summary>
    /// Loads the map through UpgradedMap, then saves it under ImportPath plus the map's own name.
    /// ImportPath is concatenated directly, so it must end with a separator.
    /// </summary>
    private void ProcessArkenMapFile(object o)
    {
        FileImport f = o as FileImport;

        ArkenMapUpgrade map = ArkenLibraryUpgrade.UpgradedMap(FilesManager.LoadFile(f.Path, false));

        // Unreadable map: a prompt is queued and the entry completes.
        if (map == null)
        {
            ThreadDispatcher.AddTask(delegate { PromptManager.TempPrompt("There was a problem importing this map!", 1f); });
            f.ImportComplete();
            importing = false;
            return;
        }

        ArkenMapMeta mapMeta;
        // A sidecar .rwmeta next to the source map is reused; otherwise a new meta is built from
        // the map.
        if (FilesManager.FileExists(Utilities.ReplaceExtension(f.Path, ".rwmeta")))
        {
            mapMeta = FilesManager.LoadFile(Utilities.ReplaceExtension(f.Path, ".rwmeta"), false) as ArkenMapMeta;
        }
        else
        {
            mapMeta = new ArkenMapMeta(map, false);
        }

        string savePath = f.ImportPath + map.Name + ".rwmap";
        string originalPath = f.Path;

        FilesManager.SaveFile(map, savePath);
        FilesManager.SaveFile(mapMeta, Utilities.ReplaceExtension(savePath, ".rwmeta"));

        ArkenIndex.AddFileToIndex(mapMeta, Utilities.ReplaceExtension(savePath, ".rwmeta"));

        importing = false;

        f.ImportComplete();

        ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(savePath, ".rwmeta"), mapMeta, false)); } });

    }

    /// <summary>
    /// Turns an image, video or GIF into a tile and then into a new map containing just that tile,
    /// raising one event for the tile and one for the map.
    /// </summary>
    private void ProcessVisualMediaFileAsMap(object o)
    {
        FileImport f = o as FileImport;

        string originalPath = f.Path;

        string folderPath;
        if (!string.IsNullOrEmpty(f.BaseDir)) {
            folderPath = (Path.GetDirectoryName(f.ImportPath + Utilities.AllowableFolderPathString(f.Path.Substring(f.BaseDir.Length))) + '/').Replace('\\', '/');
        }
        else
        {
            folderPath = (Path.GetDirectoryName(f.ImportPath) + '/').Replace('\\', '/');
        }

        Debug.Log("Processing media file! " + f.Path);

        if (!Directory.Exists(folderPath)) { Directory.CreateDirectory(folderPath); }

        // No underscore grouping here: the output is always named after the whole file name.
        string fullFilePath = folderPath + Path.GetFileNameWithoutExtension(f.Path) + ".rwfile";

        // If underscore is same file is false and file already exists in that location, continue (no overwriting)
        if (FilesManager.FileExists(fullFilePath) && f.Destination == null && !f.UnderscoreIsSameFile)
        {
            f.ImportComplete();
            ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), null, false)); } });
            importing = false;
            return;
        }

        ArkenTileUpgrade t;
        ArkenTileMeta meta;

        if (!File.Exists(fullFilePath))
        {
            t = new ArkenTileUpgrade(Path.GetFileNameWithoutExtension(f.Path), "", "", ArkenTileUpgrade.TileCategory.Image);
            meta = new ArkenTileMeta(t);
        }
        else
        {
            t = FilesManager.LoadFile(fullFilePath, false) as ArkenTileUpgrade;
            meta = (FilesManager.LoadFile(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), false) as ArkenTileMeta);
        }

        // Same still-image handling as ProcessMediaFile, but the first variant's collider is
        // always set to Tangible, whatever the size.
        if (f.Path.ToLower().EndsWith("jpg") || f.Path.ToLower().EndsWith("jpeg") || f.Path.ToLower().EndsWith("png") || f.Path.ToLower().EndsWith("webp"))
        {
            // Load file
            byte[] fileData = new byte[1];
            fileData = FilesManager.LoadFileBytes(f.Path);
            if (fileData == null) { f.ImportComplete(); importing = false; return; }

            ArkenImage image = new ArkenImage();
            if (f.Path.ToLower().EndsWith("webp"))
            {
                try
                {
                    Texture2D t1 = Texture2DExt.CreateTexture2DFromWebP(fileData, false, false, out var error, null, false);

                    switch (error)
                    {
                        case Error.Success:

                            image.SetTexRAW(fileData, -2, -2, TextureFormat.ARGB32);
                            break;
                    }
                    Destroy(t1);
                }
                catch
                {
                    image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
                }
            }
            else
            {
                image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
            }

            ArkenImage thumb = new ArkenImage();
            if (f.Path.ToLower().EndsWith("webp"))
            {
                thumb.SetTexRAW(fileData, -2, -2, TextureFormat.ARGB32);
            }
            else
            {
                thumb.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
            }
            t.SetObjectContent(image);
            t.SetThumbnail(thumb);
            meta.SetThumbnail(thumb);
            meta.AddVariant(new ArkenTilePresetBase(meta));
            meta.Variations[0].Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible);

            // Save file and it's corresponding metadata
            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            t.ObjectContent.WipeTexture(false);
            t.Thumbnail.WipeTexture(false);

            ArkenLibraryUpgrade.ClearFile(fullFilePath);
        }
        else if (f.Path.ToLower().EndsWith("mp4") || f.Path.ToLower().EndsWith("m4v") || f.Path.ToLower().EndsWith("webm") || f.Path.ToLower().EndsWith("mov"))
        {
            Debug.Log("Video file processing");
            ArkenVideo clip = new ArkenVideo();
            clip.SetVideo(f.Path);

            t.ChangeCategory(ArkenTileUpgrade.TileCategory.Video);
            meta.SetCategory(ArkenTileUpgrade.TileCategory.Video);
            t.SetVideoContent(clip);

            meta.AddVariant(new ArkenTilePresetVideo(meta));

            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));

            string tempPath = fullFilePath;
            if (tempPath.StartsWith(FilePathLocation.dataPath))
            {
                tempPath = fullFilePath.Substring(FilePathLocation.dataPath.Length);
            }

            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            VideoThumbnailGenerator.instance.LoadTileThumbnail(new ContentItem(tempPath, t, false));

            t = null;
            clip = null;
        }
        else if (f.Path.ToLower().EndsWith("gif"))
        {
            t.ChangeCategory(ArkenTileUpgrade.TileCategory.Animated);
            meta.SetCategory(ArkenTileUpgrade.TileCategory.Animated);
            meta.AddVariant(new ArkenTilePresetBase(meta));

            FilesManager.SaveFile(t, fullFilePath);
            FilesManager.SaveFile(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            ArkenIndex.AddFileToIndex(meta, Utilities.ReplaceExtension(fullFilePath, ".rwmeta"));
            
            // Actually handle GIFs here - load them into the file itself
            AnimatedGifPlayer.instance.LoadGIF(f.Path, new ContentItem(fullFilePath, t, false));
        }

        // Now, create the corresponding map

        string mapPath = fullFilePath.Replace(FilePathLocation.ReturnCartographerMediaPath("", ""), FilePathLocation.ReturnMapBasePath("", ""));
        if (mapPath.Contains("/MapImport/"))
        {
            mapPath = mapPath.Replace("/MapImport/", "/");
        }

        if (f.Destination != null)
        {
            mapPath = f.Destination.FullFilePath;
        }

        Debug.Log("Map path: " + mapPath);

        ArkenMapUpgrade map = new ArkenMapUpgrade(Path.GetFileNameWithoutExtension(f.Path));

        Debug.Log("Map name: " + map.Name);

        map.SetBackgroundTexture("None");
        map.SetBackgroundColour(Color.black);

        // The single tile sits on the terrain layer at order 0, and its path is the tile's .rwmeta
        // relative to dataPath.
        ArkenMapTileUpgradeBase b = new ArkenMapTileUpgradeBase(meta.Variations[0]);
        b.TileInfo.SetOnTerrainLayer(true);
        b.TileInfo.SetLayerOrder(0);
        b.TileInfo.SetTilePath(Utilities.ReplaceExtension(fullFilePath, ".rwmeta").Substring(FilePathLocation.dataPath.Length));
        map.AddTile(b);

        ArkenMapMeta mapMeta = new ArkenMapMeta(map, false);
        mapMeta.SetThumbnail(meta.Thumbnail);

        try
        {
            FilesManager.SaveFile(map, Utilities.ReplaceExtension(mapPath, ".rwmap"));
            FilesManager.SaveFile(mapMeta, Utilities.ReplaceExtension(mapPath, ".rwmeta"));
        }
        catch (System.IO.IOException x)
        {
            // An IOException whose message contains "Win32 IO" shows a full-drive prompt and
            // returns; other IOExceptions are ignored and the import continues.
            if (x.Message.Contains("Win32 IO"))
            {
                ThreadDispatcher.AddTask(delegate { PromptManager.TempPrompt("Your hard drive is full!", 0f); });
                return;
            }
        }
        catch (Exception x)
        {
            Debug.Log("Map import exception! " + x.Message);
            Debug.Log("Stack trace: " + x.StackTrace);
            throw x;
        }

        // The video branch sets t to null, so its textures are not wiped here.
        if (t != null)
        {
            t.ObjectContent.WipeTexture(false);
            t.Thumbnail.WipeTexture(false);
        }

        if (mapMeta.Thumbnail != null)
        {
            mapMeta.Thumbnail.WipeTexture(false);
        }

        ArkenLibraryUpgrade.ClearFile(fullFilePath);

        t = null;

        // Both events are queued in one task: the tile first, then the map.
        ThreadDispatcher.AddTask(delegate {

            ContentItem contentItem = new ContentItem(Utilities.ReplaceExtension(mapPath, ".rwmeta"), mapMeta, false);

            Debug.Log("Map info before: " + contentItem);

            if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(Utilities.ReplaceExtension(fullFilePath, ".rwmeta"), meta, false)); }
            if (OnContentImported != null) { OnContentImported(originalPath, contentItem); }
        });

        f.ImportComplete();

        f = null;
        meta = null;
        map = null;
        importing = false;
    }


    /// <summary>
    /// Builds a new map from a UVTT JSON file. ProcessUVTTContent saves the background image tile
    /// under the media base in a folder named after the map, and the map's thumbnail is read back
    /// from that tile's .rwmeta. The map is saved under ImportPath with the media base swapped for
    /// the map base.
    /// </summary>
    private void ProcessUVTTFileAsMap(object o)
    {
        FileImport f = o as FileImport;
        string text = File.ReadAllText(f.Path);

        SimpleJSON.JSONNode uvtt = SimpleJSON.JSON.Parse(text);
        string originalPath = f.Path;

        string folderPath;
        if (!string.IsNullOrEmpty(f.BaseDir)) {
            folderPath = (Path.GetDirectoryName(f.ImportPath + Utilities.AllowableFolderPathString(f.Path.Substring(f.BaseDir.Length))) + '/').Replace('\\', '/');
        }
        else
        {
            folderPath = (Path.GetDirectoryName(f.ImportPath) + '/').Replace('\\', '/');
        }

        ArkenMapUpgrade map = new ArkenMapUpgrade(Path.GetFileNameWithoutExtension(f.Path));

        // Set Creator if it exists
        if (!string.IsNullOrEmpty((string)uvtt["creator"]))
        {
            map.SetCreator((string)uvtt["creator"]);
        }

        List<ArkenMapTileUpgradeBase> bases = ProcessUVTTContent(text, map.Name, map.Name + "_BGImage");

        foreach (ArkenMapTileUpgradeBase b in bases)
        {
            map.AddTile(b);
        }

        Debug.Log("Map import path: " + f.ImportPath);

        string mapPath = f.ImportPath.Replace(FilePathLocation.ReturnCartographerMediaPath("", ""), FilePathLocation.ReturnMapBasePath("", ""));

        FilesManager.SaveFile(map, mapPath + Utilities.AllowableFilenameString(map.Name) + ".rwmap");

        ArkenMapMeta mapMeta = new ArkenMapMeta(map, false);
        mapMeta.SetThumbnail(ArkenLibraryUpgrade.GetContentForFilepath(FilePathLocation.ReturnCartographerMediaPath("", "") + Utilities.AllowableFolderPathString(map.Name) + "/" + Utilities.AllowableFilenameString(map.Name) + "_BGImage.rwmeta", false).As<ArkenTileMeta>().Thumbnail);

        FilesManager.SaveFile(mapMeta, mapPath + Utilities.AllowableFilenameString(map.Name) + ".rwmeta");

        f.ImportComplete();


        importing = false;

        // Started without being awaited; the call returns before the unload has finished.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        ThreadDispatcher.AddTask(delegate { if (OnContentImported != null) { OnContentImported(originalPath, new ContentItem(mapPath + Utilities.AllowableFilenameString(map.Name) + ".rwmeta", mapMeta, false)); } });
    }

    /// <summary>
    /// Adds a UVTT file's contents to the current map as one group tile. The background image goes
    /// to "Quick Import/&lt;current map name&gt;/" under the media base, the group meta is saved in
    /// the same folder, and OnMapFileImportComplete reports it. MapManagerUpgrade.CurrentMap must
    /// be set.
    /// </summary>
    private void ProcessUVTTFileAsMapContent(object o)
    {
        FileImport f = o as FileImport;
        string text = File.ReadAllText(f.Path);

        SimpleJSON.JSONNode uvtt = SimpleJSON.JSON.Parse(text);

        string thumbSavePath = Path.GetFileNameWithoutExtension(f.Path);

        List<ArkenMapTileUpgradeBase> bases = new List<ArkenMapTileUpgradeBase>();

        foreach (ArkenMapTileUpgradeBase b in ProcessUVTTContent(text, "Quick Import/" + MapManagerUpgrade.CurrentMap.Name, thumbSavePath + "_UVTT"))
        {
            bases.Add(b);
        }

        // The group holds every generated tile (background, walls, portals and lights) at a zero
        // offset.
        ArkenTilePresetGroup g = new ArkenTilePresetGroup(thumbSavePath, bases, Vector2.zero);

        ArkenTileMeta gMeta = ArkenLibraryUpgrade.GetContentForFilepath(FilePathLocation.ReturnCartographerMediaPath("", "") + "Quick Import/" + MapManagerUpgrade.CurrentMap.Name + "/" + thumbSavePath + "_UVTT.rwmeta", false).As<ArkenTileMeta>();

        g.SetThumbnail(gMeta.Thumbnail, gMeta.ThumbnailScale);

        string savePath = FilePathLocation.ReturnCartographerMediaPath("", "") + "Quick Import/" + MapManagerUpgrade.CurrentMap.Name + "/" + Path.GetFileNameWithoutExtension(f.Path) + ".rwmeta";
        g.SetTilePath(savePath.Substring(FilePathLocation.dataPath.Length));
        g.Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible);
        g.DropShadowProperties._shadowActive = false;
        ArkenTileMeta m = new ArkenTileMeta("", thumbSavePath, "", ArkenTileUpgrade.TileCategory.Group);

        m.AddVariant(g);
        m.SetThumbnail(gMeta.Thumbnail);
        m.SetThumbnailScale(gMeta.ThumbnailScale);

        FilesManager.SaveFile(m, savePath);

        f.ImportComplete();

        importing = false;

        m.Thumbnail.WipeTexture(false);
        gMeta.Thumbnail.WipeTexture(false);
        gMeta = null;

        if (f.Destination.Content is ArkenMapMeta) {
            ThreadDispatcher.AddTask(delegate { if (OnMapFileImportComplete != null) { OnMapFileImportComplete(f.Path, savePath); } });
        }
    }

    /// <summary>
    /// Converts UVTT JSON into map tiles: one background image tile, then line tiles for walls,
    /// object walls and portals, then light objects. Grid coordinates become positions as (x -
    /// origin.x) * 2.56 and (y - origin.y) * -2.56, so with origin (0, 0) the point (3, 2) becomes
    /// (7.68, -5.12).
    /// </summary>
    private List<ArkenMapTileUpgradeBase> ProcessUVTTContent(string uvttText, string bgImageSaveLocation, string mediaName)
    {
        List<ArkenMapTileUpgradeBase> bases = new List<ArkenMapTileUpgradeBase>();

        SimpleJSON.JSONNode uvtt = SimpleJSON.JSON.Parse(uvttText);

        Vector2 resolution = new Vector2((float)uvtt["resolution"]["map_size"]["x"], (float)uvtt["resolution"]["map_size"]["y"]);
        Vector2 resolutionOrigin = new Vector2((float)uvtt["resolution"]["map_origin"]["x"], (float)uvtt["resolution"]["map_origin"]["y"]);

        ArkenTileUpgrade t = new ArkenTileUpgrade(mediaName, "", "", ArkenTileUpgrade.TileCategory.Image);
        ArkenTileMeta meta = new ArkenTileMeta(t);

        // Set the image
        ArkenImage image = new ArkenImage();
        ArkenImage thumb = new ArkenImage();
        
        // No embedded image: an alert is shown and a 2x2 fully transparent PNG stands in, so the
        // tile and map are still built.
        if (string.IsNullOrEmpty((string)uvtt["image"]))
        {
            PromptManager.AlertPrompt("The following UVTT file has no image:\n" + mediaName);
            // uvtt file EMPTY
            Texture2D blank = new Texture2D(2, 2);
            blank.SetPixel(0, 0, Color.clear);
            blank.SetPixel(1, 0, Color.clear);
            blank.SetPixel(0, 1, Color.clear);
            blank.SetPixel(1, 1, Color.clear);
            blank.Apply();
            image.SetTexRAW(blank.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
            thumb.SetTexRAW(blank.EncodeToPNG(), -1, -1, TextureFormat.ARGB32);
        }
        else
        {
            try
            {
                // The image is embedded as base64. Bad base64 queues a prompt and returns an empty
                // list; other exceptions are logged and rethrown.
                byte[] fileData = System.Convert.FromBase64String((string)uvtt["image"]);
                image.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
                thumb.SetTexRAW(fileData, -1, -1, TextureFormat.ARGB32);
            }
            catch (System.FormatException)
            {
                ThreadDispatcher.AddTask(delegate
                {
                    PromptManager.TempPrompt("There is an issue with the image inside this UVTT file.", 0f);
                });
                image.WipeTexture(false);
                image = null;
                return new List<ArkenMapTileUpgradeBase>();
            }
            catch (Exception ex)
            {
                Debug.Log("UVTT creation error!");
                Debug.Log("Message: " + ex.Message);
                Debug.Log("Inner: " + ex.InnerException);
                Debug.Log("Stack trace: " + ex.StackTrace);
                throw ex;
            }
        }

        t.SetObjectContent(image);
        t.SetThumbnail(thumb);

        meta.SetThumbnail(thumb);
        ArkenTilePresetBase basePreset = new ArkenTilePresetBase(meta);
        // The scale is 256 divided by the file's pixels per grid square; 128 gives a scale of 2.
        basePreset.SetScale(256f / (float)uvtt["resolution"]["pixels_per_grid"], true);
        basePreset.SetBlockingEnabled(false);
        basePreset.Blocking.SetColliderMode(MapOptions.ColliderMode.Tangible);
        meta.AddVariant(basePreset);

        FilesManager.SaveFile(t, FilePathLocation.ReturnCartographerMediaPath("", "") + bgImageSaveLocation + "/" + t.Name + ".rwfile");
        FilesManager.SaveFile(meta, FilePathLocation.ReturnCartographerMediaPath("", "") + bgImageSaveLocation + "/" + t.Name + ".rwmeta");

        // The tile path is the saved .rwmeta relative to dataPath.
        basePreset.SetTilePath((FilePathLocation.ReturnCartographerMediaPath("", "") + bgImageSaveLocation + "/" + t.Name + ".rwmeta").Substring(FilePathLocation.dataPath.Length));

        ArkenTilePresetBase backgroundTile = new ArkenTilePresetBase(basePreset, false);
        // The background is placed by its centre. A map_size of (20, 10) gives (25.6, -12.8),
        // which puts its top-left corner at the origin.
        backgroundTile.SetPosition(new Vector2((resolution.x / 2) * 2.56f, -(resolution.y / 2) * 2.56f));
        backgroundTile.SetBlockingEnabled(false);
        bases.Add(new ArkenMapTileUpgradeBase(backgroundTile, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single));

        int ctr = 0;


        // Each wall polyline is recentred: the position is set to TrueMiddlePoint of its points,
        // and the points are stored relative to it. If that returns (2.56, 0) for points (0, 0)
        // and (5.12, 0), they are stored as (-2.56, 0) and (2.56, 0).
        foreach (SimpleJSON.JSONNode n in uvtt["line_of_sight"].Children)
        {
            ArkenTilePresetRepeatable r = new ArkenTilePresetRepeatable(true, 0.1f);
            List<Vector3> positionList = new List<Vector3>();
            foreach (SimpleJSON.JSONNode m in n.Children)
            {
                positionList.Add(new Vector3(((float)m["x"] - resolutionOrigin.x) * 2.56f, ((float)m["y"] - resolutionOrigin.y) * -2.56f));
            }

            Vector2 newPosition = UIUtilities.TrueMiddlePoint(positionList);

            for (int i = 0; i < positionList.Count; i++)
            {
                positionList[i] -= (Vector3)newPosition;
            }

            r.SetPosition(newPosition);
            r.SetPoints(positionList.ToArray());
            r.Blocking.SetBlockingEnabled(true);
            r.Blocking.SetLightBlocking(true);
            r.Blocking.SetVisionBlocking(true);
            r.Blocking.SetMovementBlocking(true);
            bases.Add(new ArkenMapTileUpgradeBase(r, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Polygon));
            
            ctr++;
        }

        
        // Object walls are handled like walls but also block one way.
        foreach (SimpleJSON.JSONNode n in uvtt["objects_line_of_sight"].Children)
        {
            ArkenTilePresetRepeatable r = new ArkenTilePresetRepeatable(true, 0.1f);
            List<Vector3> positionList = new List<Vector3>();
            foreach (SimpleJSON.JSONNode m in n.Children)
            {
                positionList.Add(new Vector3(((float)m["x"] - resolutionOrigin.x) * 2.56f, ((float)m["y"] - resolutionOrigin.y) * -2.56f));
            }

            Vector2 newPosition = UIUtilities.TrueMiddlePoint(positionList);

            for (int i = 0; i < positionList.Count; i++)
            {
                positionList[i] -= (Vector3)newPosition;
            }

            r.SetPosition(newPosition);
            r.SetPoints(positionList.ToArray());
            r.Blocking.SetBlockingEnabled(true);
            r.Blocking.SetOneWayBlocking(true);
            r.Blocking.SetLightBlocking(true);
            r.Blocking.SetVisionBlocking(true);
            r.Blocking.SetMovementBlocking(true);
            bases.Add(new ArkenMapTileUpgradeBase(r, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Polygon));
            ctr++;

        }

        // Portals can be toggled; a closed portal blocks light and vision, an open one blocks
        // neither, and movement blocking is not set here.
        foreach (SimpleJSON.JSONNode n in uvtt["portals"].Children)
        {
            ArkenTilePresetRepeatable r = new ArkenTilePresetRepeatable(true, 0.1f);
            r.Blocking.SetToggleable(true);
            if (n["closed"].AsBool)
            {
                r.Blocking.SetLightBlocking(true);
                r.Blocking.SetVisionBlocking(true);
            }
            else
            {
                r.Blocking.SetLightBlocking(false);
                r.Blocking.SetVisionBlocking(false);
            }

            List<Vector3> positionList = new List<Vector3>();
            foreach (SimpleJSON.JSONNode m in n["bounds"].Children)
            {
                positionList.Add(new Vector3(((float)m["x"] - resolutionOrigin.x) * 2.56f, ((float)m["y"] - resolutionOrigin.y) * -2.56f));
            }

            Vector2 newPosition = UIUtilities.TrueMiddlePoint(positionList);

            for (int i = 0; i < positionList.Count; i++)
            {
                positionList[i] -= (Vector3)newPosition;
            }

            r.SetPosition(newPosition);
            r.SetPoints(positionList.ToArray());
            

            bases.Add(new ArkenMapTileUpgradeBase(r, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Polygon));
            
            ctr++;
        }

        // Each light is a named object at the converted position, with its range scaled by the
        // same 2.56 factor as positions.
        foreach (SimpleJSON.JSONNode n in uvtt["lights"].Children)
        {
            ArkenTilePresetBase p1 = new ArkenTilePresetBase("Light Source", "MastersToolkit", "Quavobex", ArkenTile.TileType.UNDEFINED, ArkenTileUpgrade.TileCategory.Image);
            p1.SetPosition(new Vector2(((float)n["position"]["x"] - resolutionOrigin.x) * 2.56f, ((float)n["position"]["y"] - resolutionOrigin.y) * -2.56f));
            p1.SetHasLight(true);
            p1.SetBlockingEnabled(false);
            p1.SetLightRadius((float)n["range"] * 2.56f);
            p1.SetTint(MapOptions.mapIconDefaultColour["LightSource"]);

            Color c;
            // The first two characters of the colour value are dropped and '#' is prepended, so
            // "ff112233" becomes "#112233". If parsing fails, the light keeps its default colour.
            if (ColorUtility.TryParseHtmlString("#" + n["color"].Value.Substring(2), out c))
            {
                p1.SetLightColor(c);
            }

            ArkenMapTileUpgradeBase pBase = new ArkenMapTileUpgradeBase(p1, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
            bases.Add(pBase);
        }

        // The textures are wiped only after both files are saved.
        t.ObjectContent.WipeTexture(false);
        t.Thumbnail.WipeTexture(false);
        t = null;
        meta.Thumbnail.WipeTexture(false);

        return bases;
    }

    /// <summary>
    /// Reads a packed archive's file index, checks its first JSON entry for the third-party
    /// permission flag, and extracts the texture images under /textures/ to a temporary DDPack
    /// folder. Each extracted file is queued as a FileImport whose destination string carries its
    /// tile type and which deletes the temporary file on completion.
    /// </summary>
    private void ProcessDungeonDraftPack(object o)
    {
        FileImport f = o as FileImport;

        int numFailed = 0;
        string packName = "";
        string packID = "";
        List<FileImport> files = new List<FileImport>();

        try
        {
            using (BinaryReader reader = new BinaryReader(File.Open(f.Path, FileMode.Open)))
            {
                int magic = reader.ReadInt32();

                // If PCK is embedded inside another file
                // Note: Godot specifies pck_start_pos = sourcefile_size - pck_size,
                //       but modders can use other techniques, such as a dummy resource
                //       after the pck. That's why we'll search for the magic here.
                if (magic != MAGIC)
                {
                    reader.BaseStream.Seek(-4, SeekOrigin.End);
                    CheckMagic(reader.ReadInt32());

                    // Reads the int64 stored just before the trailing magic value as the package
                    // size, then moves back by that size plus 8 to reach the embedded header.
                    StreamUtilities.Skip(reader.BaseStream, -12, 0, -1);
                    long size = reader.ReadInt64();

                    StreamUtilities.Skip(reader.BaseStream, -size - 8, 0, -1);

                    CheckMagic(reader.ReadInt32());
                }

                // Format version and engine version

                Debug.Log($"Godot Engine version: {reader.ReadInt32()}.{reader.ReadInt32()}.{reader.ReadInt32()}.{reader.ReadInt32()}");

                // Skips 16 ints after the four version numbers, which are read left to right into
                // the log line.
                StreamUtilities.Skip(reader.BaseStream, 16 * 4, 0, -1);

                int fileCount = reader.ReadInt32();
                Debug.Log(string.Format("Found {0} files in package", fileCount));

                Debug.Log("Reading file index");

                List<FileEntry> fileEntries = new List<FileEntry>();
                // Each index record holds an int32 path length, the UTF-8 path bytes, an int64
                // offset and an int64 size, followed by 16 skipped bytes. FileEntry drops the
                // first six characters of the path and trailing NUL padding.
                for (int i = 0; i < fileCount; i++)
                {
                    int pathLength = reader.ReadInt32();
                    FileEntry fileEntry = new FileEntry(Encoding.UTF8.GetString(reader.ReadBytes(pathLength)), reader.ReadInt64(), reader.ReadInt64());
                    fileEntries.Add(fileEntry);

                    StreamUtilities.Skip(reader.BaseStream, 4 * 4, 0, -1);
                }

                if (fileEntries.Count < 1)
                {
                    Debug.LogError("No files were found inside the archive");
                }

                // Sorted by offset, so the entries are visited in file order.
                fileEntries.Sort(delegate (FileEntry a, FileEntry b)
                {
                    return (int)(a.offset - b.offset);
                });

                FileEntry dataJSON = null;
                // Only the first entry ending in ".json", in offset order, becomes the descriptor;
                // the last entry is never examined.
                for (int i = 0; i < fileEntries.Count - 1; i++)
                {
                    for (int j = 0; j < fileEntries[i].path.Length - 1; j++)
                    {
                        int count = 0;
                        Debug.Log(fileEntries.Count + " - " + i + " -- " + fileEntries[i].path.Length + " - " + j);
                        if (fileEntries[i].path.Replace('\\', '/')[j] == '/')
                        {
                            count++;
                        }
                        if (count > 1) { break; }
                    }

                    if (fileEntries[i].path.EndsWith(".json")) { dataJSON = fileEntries[i]; break; }
                }

                if (dataJSON != null)
                {
                    FileEntry currentEntry = dataJSON;

                    reader.BaseStream.Position = dataJSON.offset;

                    // 1. Write out temporary JSON
                    string outPath = Path.Combine(FilePathLocation.tempPath + "DDPack/", currentEntry.path);

                    reader.BaseStream.Position = dataJSON.offset;
                    byte[] data = new byte[currentEntry.size * 2];
                    reader.BaseStream.Read(data, 0, (int)currentEntry.size);

                    // The entry path is resolved against the temp folder, and nothing is written
                    // if it resolves outside that folder, for example through "..".
                    if (IsInsideFolder(outPath, FilePathLocation.tempPath + "DDPack/"))
                    {
                        // Make sure target file path directory exists
                        if (!Directory.Exists(Path.GetDirectoryName(outPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                        }

                        File.WriteAllBytes(outPath, data);
                    }

                    // 2. Read the JSON
                    SimpleJSON.JSONNode packInfo = SimpleJSON.JSON.Parse(Encoding.UTF8.GetString(data));

                    packName = (string)packInfo["name"];

                    // A missing or empty permission flag rejects the pack, and so does a flag that
                    // is false; in both cases the entry completes.
                    if (string.IsNullOrEmpty(packInfo["allow_3rd_party_mapping_software_to_read"]))
                    {
                        ThreadDispatcher.AddTask(delegate
                        {
                            PromptManager.AlertPrompt("Failed to import: " + packName + "\nThis pack predates the third party permission flag.\nPlease ask the creator of this pack to rebuild it with the flag:\nallow_3rd_party_mapping_software_to_read.");
                        });
                        f.ImportComplete();
                        importing = false;
                        return;
                    }

                    if (!packInfo["allow_3rd_party_mapping_software_to_read"].AsBool)
                    {
                        ThreadDispatcher.AddTask(delegate
                        {
                            PromptManager.AlertPrompt("Failed to import: " + packName + "\nThis pack may not be used in third party applications.\nPlease ask the creator of this pack to allow this functionality by setting the following flag to true:\nallow_3rd_party_mapping_software_to_read.");
                        });
                        f.ImportComplete();
                        importing = false;
                        return;
                    }

                    packID = (string)packInfo["id"];

                    // The pack name is used as a folder name, so a name that would resolve outside
                    // ImportPath rejects the pack.
                    if (!IsInsideFolder(f.ImportPath + "/" + packName + "/", f.ImportPath))
                    {
                        ThreadDispatcher.AddTask(delegate
                        {
                            PromptManager.AlertPrompt("Failed to import this pack.");
                        });
                        f.ImportComplete();
                        importing = false;
                        return;
                    }
                }
                else
                {
                    ThreadDispatcher.AddTask(delegate
                    {
                        PromptManager.AlertPrompt("Failed to import this pack.");
                    });
                    f.ImportComplete();
                    importing = false;
                    return;
                }

                // The reader now stands after the descriptor's data. Entries whose offset lies
                // before this point are skipped below.
                long start = reader.BaseStream.Position;

                for (int i = 0; i < fileEntries.Count; i++)
                {
                    FileEntry currentEntry = fileEntries[i];

                    Debug.Log(currentEntry.path);

                    // For DD Packs, need to change the path
                    currentEntry.path = currentEntry.path.Replace(packID, packName);

                    if (currentEntry.offset < start)
                    {
                        Debug.LogWarning("Invalid file offset: " + currentEntry.offset);
                        continue;
                    }

                    // For a ".stex" entry containing ".png" or ".webp", 32 bytes are skipped at
                    // the start and the extension is swapped. "textures/walls/stone.png.stex" at
                    // offset 1000 with size 5032 becomes "textures/walls/stone.png.png" at offset
                    // 1032 with size 5000.
                    if (currentEntry.path.EndsWith(".stex") && currentEntry.path.Contains(".png"))
                    {
                        currentEntry.Resize(32);
                        currentEntry.ChangeExtension(".stex", ".png");
                    }
                    else if (currentEntry.path.EndsWith(".stex") && currentEntry.path.Contains(".webp"))
                    {
                        currentEntry.Resize(32);
                        currentEntry.ChangeExtension(".stex", ".webp");
                    }

                    reader.BaseStream.Position = currentEntry.offset;

                    string outPath = Path.Combine(FilePathLocation.tempPath + "DDPack/", currentEntry.path);

                    // Only WebP, PNG and JPG files under a /textures/ folder that resolve inside
                    // the temp folder are extracted.
                    if(!outPath.ToLower().Contains("/textures/") || (!outPath.ToLower().EndsWith(".webp") && !outPath.ToLower().EndsWith(".png") && !outPath.ToLower().EndsWith(".jpg")) || !IsInsideFolder(outPath, FilePathLocation.tempPath + "DDPack/"))
                    {
                        Debug.Log("Invalid path: " + outPath);
                        continue;
                    }

                    try
                    {
                        byte[] data = new byte[currentEntry.size * 2];
                        System.Console.WriteLine("File size: " + currentEntry.size + " -- " + currentEntry.offset + " -- " + data.Length + " -- " + reader.BaseStream.Length + " -- " + (reader.BaseStream.Length - currentEntry.offset - currentEntry.size));
                        reader.BaseStream.Read(data, 0, (int)currentEntry.size);

                        // Make sure target file path directory exists
                        if (!Directory.Exists(Path.GetDirectoryName(outPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                        }

                        File.WriteAllBytes(outPath, data);

                        // Get the assets and directories that are importable
                        string rootPath = Path.GetDirectoryName(outPath).Substring(0, outPath.IndexOf("textures") + 9);
                        string sub = Path.GetDirectoryName(outPath).Substring(rootPath.Length);
                        ContentTypeForPath(sub);

                        // The pack's images go to ImportPath/packName/ with BaseDir rootPath, so
                        // their subfolders under textures are kept, and the temporary copy is
                        // deleted once each one completes.
                        FileImport import = new FileImport(outPath, rootPath, new ContentItem("", ContentTypeForPath(sub), false), f.ImportPath + "/" + packName + "/", false);
                        import.SetDeleteOriginalFile();
                        files.Add(import);
                    }
                    catch(Exception e)
                    {
                        // One failed entry is logged and counted, and extraction continues with
                        // the next.
                        Debug.Log("Exception: " + e.Message + "\n" + e.StackTrace);
                        numFailed++;
                    }
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            PromptManager.AlertPrompt("Access to the file: " + f.Path + " denied.");
            f.ImportComplete();
            return;
        }
        catch (Exception ex)
        {
            Debug.Log("Dungeondraft pack import error!");
            Debug.Log(ex.Message);
            Debug.Log("Stack: " + ex.StackTrace);
            throw ex;
        }

        Debug.Log(numFailed < 1 ? "All OK" : numFailed + " files failed to extract");

        // Queued through ThreadDispatcher; ImportContent appends to the running queue, so the loop
        // picks the images up after the pack entry completes.
        ThreadDispatcher.AddTask(delegate { ImportContent(files); });

        f.ImportComplete();
        importing = false;
    }

    /// <summary>
    /// Maps the first folder under textures to a destination marker: paths and walls give
    /// "DD|line"; patterns, terrain and tilesets give "DD|tile"; any path containing "colorable"
    /// gives "DD|colorable". Anything else gives an empty marker, and ProcessMediaFile raises no
    /// event for those images.
    /// </summary>
    private string ContentTypeForPath(string path)
    {
        path = path.ToLower();

        Debug.Log("Testing path: " + path);

        if (path.StartsWith("paths"))
        {
            return ("DD|line");
        }
        else if (path.StartsWith("walls"))
        {
            return ("DD|line");
        }
        else if (path.StartsWith("patterns"))
        {
            return ("DD|tile");
        }
        else if (path.StartsWith("terrain"))
        {
            return ("DD|tile");
        }
        else if (path.StartsWith("tilesets"))
        {
            return ("DD|tile");
        }
        else if (path.Contains("colorable"))
        {
            return ("DD|colorable");
        }

        return "";
    }

    /// <summary>
    /// True when the value equals MAGIC.
    /// </summary>
    bool CheckMagic(int magic)
    {
        return magic == MAGIC;
    }

    /// <summary>
    /// Both paths are made absolute, which resolves "..", and the folder gets a trailing separator
    /// so that "DDPack2/x" does not count as inside "DDPack". The comparison ignores case.
    /// </summary>
    private static bool IsInsideFolder(string path, string folder)
    {
        string fullFolder = Path.GetFullPath(folder);
        if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            fullFolder += Path.DirectorySeparatorChar;
        }
        return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
    }

    void OnDestroy()
    {

    }

    /// <summary>
    /// One queued import: the source path, the base directory that relative output folders are
    /// measured from, the import root, an optional destination, and flags that ImportComplete and
    /// the processors read.
    /// </summary>
    public class FileImport
    {
        string _path;
        string _baseDir;
        ContentItem _destination;
        string _importPath;
        string _importType;

        bool _importComplete;
        bool _underscoreIsSameFile;
        bool _deleteOriginalFile;
        /// <summary>
        /// Never set by the constructors, so it starts false.
        /// </summary>
        bool _skipExistingFile;

        public FileImport(string filePath, string baseDir, string importPath)
        {
            _path = filePath;
            _baseDir = baseDir;
            _destination = null;
            _importComplete = false;
            _importType = null;
            _importPath = importPath;
            _underscoreIsSameFile = false;
            _deleteOriginalFile = false;
        }

        /// <summary>
        /// Like the three-argument form, but the caller chooses underscore grouping.
        /// </summary>
        public FileImport(string filePath, string baseDir, string importPath, bool underscoreSameFile)
        {
            _path = filePath;
            _baseDir = baseDir;
            _destination = null;
            _importComplete = false;
            _importType = null;
            _importPath = importPath;
            _underscoreIsSameFile = underscoreSameFile;
            _deleteOriginalFile = false;
        }

        /// <summary>
        /// The only constructor that takes a destination; pack extraction uses it with a
        /// marker-string destination.
        /// </summary>
        public FileImport(string filePath, string baseDir, ContentItem destination, string importPath, bool underscoreSameFile = false)
        {
            _path = filePath;
            _baseDir = baseDir;
            _destination = destination;
            _importComplete = false;
            _importType = null;
            _underscoreIsSameFile = underscoreSameFile;
            _importPath = importPath;
            _deleteOriginalFile = false;
        }

        public string Path { get { return _path; } }
        public string BaseDir { get { return _baseDir; } }
        public string ImportPath { get { return _importPath; } }
        public string ImportType { get { return _importType; } }
        public void SetImportType(string t) { _importType = t; }

        public void SetDestination(ContentItem i) { _destination = i; }
        public ContentItem Destination { get { return _destination; } }

        public bool Imported { get { return _importComplete;  } }

        public bool UnderscoreIsSameFile { get { return _underscoreIsSameFile; } }
        public void SetUnderscoreSameFile(bool val = true) { _underscoreIsSameFile = val; }

        public bool DeleteOriginalFile { get { return _deleteOriginalFile; } }
        public void SetDeleteOriginalFile() { _deleteOriginalFile = true; }

        public bool SkipExistingFile { get { return _skipExistingFile; } }
        public void SetSkipExistingFile() { _skipExistingFile = true; }

        /// <summary>
        /// Marks the entry done, so NextFiletoImport skips it. When deletion was requested, the
        /// source is then deleted. An IOException mentioning another process and a permission error
        /// each queue a prompt; other IOExceptions are ignored.
        /// </summary>
        public void ImportComplete()
        {
            _importComplete = true;

            if (_deleteOriginalFile)
            {
                try
                {
                    File.Delete(_path);
                }
                catch (System.IO.IOException iEx)
                {
                    if (iEx.Message.Contains("being used by another process"))
                    {
                        ThreadDispatcher.AddTask(delegate { PromptManager.TempPrompt("Could not delete the original file", 0f); });
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    ThreadDispatcher.AddTask(delegate { PromptManager.TempPrompt("You don't have permission to delete the original file", 0f); });
                }
            }
        }

        public override string ToString()
        {
            return _path + " -- " + _baseDir + " -- " + _destination + " - " + _importComplete;
        }
    }

    /// <summary>
    /// One entry from the pack index. Offset and size are used to seek to and read its bytes.
    /// </summary>
    private class FileEntry
    {
        public string path;
        public long offset;
        public long size;

        public FileEntry(string path, long offset, long size)
        {
            // Drops the first six characters and any trailing NUL padding of the stored path.
            this.path = path.Substring(6).TrimEnd('\0');
            this.offset = offset;
            this.size = size;
        }

        /// <summary>
        /// Moves the start forward by 'by' bytes and shortens the size by 'by' plus stripAtEnd.
        /// Resize(32) on offset 1000 and size 5032 gives offset 1032 and size 5000.
        /// </summary>
        public void Resize(int by, int stripAtEnd = 0)
        {
            offset += by;
            size -= (by + stripAtEnd);
        }

        public void ChangeExtension(string from, string to)
        {
            // Replaces every occurrence of 'from' in the path, not only the ending.
            path = path.Replace(from, to);
        }

        public override string ToString()
        {
            // The offset is zero-padded to six digits, so entries line up when logged.
            return string.Format("{0:000000} {1}, {2}", offset, path, size);
        }
    }
}
