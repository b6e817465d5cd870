/*
 * Collects files into one list that grows with each browser pick or recursive folder scan. It then
 * shows option groups according to whether the list holds audio, other media, or paths containing
 * underscores. Integer settings set through the Set methods are kept between imports.
 * ProcessImports turns each importable file into a FileImporter.FileImport whose destination
 * depends on file kind and settings. It queues the whole batch with FileImporter and then empties
 * the selection. Browser callbacks are queued through ThreadDispatcher.AddTask before they touch
 * the list.
 */
using Crosstales.FB;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ImportPanelNew : MonoBehaviour
{
    /// <summary>
    /// Null until the first pick. It is replaced with a new list on clear and after ProcessImports,
    /// and each path reaching EvaluateSelectedFiles creates it first.
    /// </summary>
    private List<string> selectedFiles;

    [SerializeField]
    public GameObject generalImportOptions;
    [SerializeField]
    public GameObject visualMediaOptions;
    [SerializeField]
    public GameObject visualUnderscoreOptions;
    [SerializeField]
    public GameObject audioOptions;
    [SerializeField]
    public GameObject audioUnderscoreOptions;
    [SerializeField]
    public GameObject importProgressBar;
    [SerializeField]
    public DrasavoCheckbox visualMediaUnderscoreDefaultCheckbox;
    [SerializeField]
    public DrasavoCheckbox deleteOriginalFileToggle;
    [SerializeField]
    public DrasavoText importCountText;

    //Import settings, used to remember imports for next import
    private int visualMediaImportType = 1;
    private int visualMediaUnderscoreSetting = 1;
    private int audioImportType = 1;
    private int audioUnderscoreSetting = 1;

    private string baseFolder = "";
    /// <summary>
    /// Set only when a folder pick leaves exactly one usable folder. An empty or null value makes
    /// ProcessImports fall back to the files' longest common directory.
    /// </summary>
    private string selectedFolder = "";

    private void OnEnable()
    {
        if (FileImporter.ImportQueueCount > 0)
            importProgressBar.SetActive(true);
    }

    public void SelectFilesForImport()
    {
        ExtensionFilter allMedia = new ExtensionFilter("All Supported", new string[] { "ogg", "OGG", "wav", "WAV", "mp3", "MP3", "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "webp", "WebP", "WEBP", "mp4", "m4v", "mov", "gif", "webm", "uvtt", "dd2vtt", "df2vtt", "rwmap", "dungeondraft_pack" });
        ExtensionFilter audio = new ExtensionFilter("Supported Audio (OGG, WAV, MP3)", new string[] { "ogg", "OGG", "wav", "WAV", "mp3" });
        ExtensionFilter image = new ExtensionFilter("Supported Images (JPG or PNG)", new string[] { "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "webp", "WebP", "WEBP" });
        ExtensionFilter video = new ExtensionFilter("Supported Video", new string[] { "mp4", "m4v", "webm", "mov" });
        ExtensionFilter jpg = new ExtensionFilter("JPG", new string[] { "jpg", "JPEG", "jpeg" });
        ExtensionFilter png = new ExtensionFilter("png", new string[] { "PNG" });
        ExtensionFilter webp = new ExtensionFilter("webp", new string[] { "WebP", "WEBP" });
        ExtensionFilter anim = new ExtensionFilter("Animation", new string[] { "gif", "webm" });
        ExtensionFilter visualMedia = new ExtensionFilter("All supported media", new string[] { "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "gif", "webm", "mp4", "m4v", "mov", "webp", "WebP", "WEBP", "dungeondraft_pack" });
        ExtensionFilter uniVTT = new ExtensionFilter("UniversalVTT", new string[] { "uvtt", "dd2vtt", "df2vtt" });
        ExtensionFilter drasavoMap = new ExtensionFilter("Quavobex Map (.rwmap)", new string[] { "rwmap" });
        ExtensionFilter allMaps = new ExtensionFilter("All Map Files", new string[] { "rwmap", "uvtt", "dd2vtt", "df2vtt" });
        ExtensionFilter dungeonDraftMap = new ExtensionFilter("Dungeondraft Pack", new string[] { "dungeondraft_pack" });

        // Unlike ImportPanel, one filter set is used for every pick, and the kind of each file is
        // decided later by its extension.
        FilesManager.OpenMultiFileBrowser(ConfirmNewImports, "Select files for import", "", new ExtensionFilter[] { allMedia, audio, image, video, anim, jpg, png, uniVTT, drasavoMap });
    }

    private void ConfirmNewImports(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (files == null)
                return;
            if (files.Length == 0)
                return;

            if (string.IsNullOrEmpty(files[0]))
                return;

            // New picks are appended, so repeated picks accumulate, and picking the same file
            // twice lists it twice.
            if (selectedFiles == null)
                selectedFiles = new List<string>();
            foreach (string file in files)
            {
                selectedFiles.Add(file);
            }

            EvaluateSelectedFiles();
        });
    }

    public void SelectFolderForImport()
    {
        FilesManager.OpenFolderBrowser(ConfirmFolderImports);
    }

    void ConfirmFolderImports(string[] folders)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (folders == null)
                return;
            if (folders.Length == 0)
                return;
            if (string.IsNullOrEmpty(folders[0]))
                return;

            List<string> safeFolders = new List<string>();

            foreach (string folder in folders)
            {
                // The length limit here is measured against FilePathLocation.dataPath rather than
                // a browsed folder. For example, a 30-character name with a 230-character data
                // path gives 260 and is skipped.
                if (folder.Length < 255 && Path.GetFileName(folder).Length + FilePathLocation.dataPath.Length < 255)
                    safeFolders.Add(folder);
            }
            if (safeFolders.Count != folders.Length)
                PromptManager.AlertPrompt("Some folders would result in paths longer than Windows' maximum file length\nThese folders have been skipped");

            // With several folders, selectedFolder keeps its previous value.
            if (safeFolders.Count == 1)
                selectedFolder = safeFolders[0];

            if (selectedFiles == null)
                selectedFiles = new List<string>();
            foreach (string folder in safeFolders)
            {
                // Every file is added regardless of type. Unsupported ones are only dropped in
                // ProcessImports by IsImportableFile.
                selectedFiles.AddRange(FilesManager.FilesInAllSubDirectories(folder, "*"));
            }

            baseFolder = folders[0];

            EvaluateSelectedFiles();

        });
    }


    private void EvaluateSelectedFiles()
    {
        // Backslashes are replaced in place so every later check and FileImport sees forward
        // slashes.
        for (int j = 0; j < selectedFiles.Count; j++)
        {
            selectedFiles[j] = selectedFiles[j].Replace('\\', '/');
        }

        bool containsVisualMedia = false;
        bool containsUnderscoreVisualMedia = false;

        bool containsAudio = false;
        bool containsUnderscoreAudio = false;

        foreach (string file in selectedFiles)
        {
            // Takes the lower-cased text after the last dot. Anything other than mp3, ogg or wav,
            // including maps and unsupported files, counts as visual media. The underscore test
            // looks at the whole path, folders included. For example, "D:/my_art/tree.PNG" gives
            // "png" and counts as underscored visual media.
            string extension = file.Substring(file.LastIndexOf('.') + 1).ToLower();
            if (extension == "mp3" || extension == "ogg" || extension == "wav")
            {
                containsAudio = true;
                if (file.Contains('_'))
                    containsUnderscoreAudio = true;
            }
            else
            {
                containsVisualMedia = true;
                if (file.Contains('_'))
                    containsUnderscoreVisualMedia = true;
            }
        }

        if (selectedFiles.Count > 0)
        {
            importCountText.Text = selectedFiles.Count.ToString() + " files selected for import";
        }
        else
        {
            importCountText.Text = "Select files for import";
        }

        // Each option group is shown only if at least one selected file needs it, and all groups
        // hide once the list is empty.
        generalImportOptions.SetActive(selectedFiles.Count > 0);
        audioOptions.SetActive(containsAudio);
        audioUnderscoreOptions.SetActive(containsUnderscoreAudio);
        visualMediaOptions.SetActive(containsVisualMedia);
        visualUnderscoreOptions.SetActive(containsUnderscoreVisualMedia);

        if (FileImporter.ImportQueueCount > 0)
            importProgressBar.SetActive(true);
    }

    public void ClearSelectedFiles()
    {
        PromptManager.YesNoPrompt("Are you sure you would like to clear your selected import files?", ConfirmClearSelectedFiles);
    }

    void ConfirmClearSelectedFiles(bool confirm)
    {
        if (confirm)
        {
            selectedFiles = new List<string>();
            selectedFolder = "";
            EvaluateSelectedFiles();
        }
    }

    //Methods for setting import settings
    public void SetVisualMediaImportType(int val)
    {
        visualMediaImportType = val;
        // Map import hides the underscore choices and ticks the default checkbox. The panel's
        // layout is then rebuilt so the hidden group no longer takes space.
        visualUnderscoreOptions.SetActive(val != 2);
        UIUtilities.RefreshLayoutOneFrameDelay((RectTransform)transform);

        if (val == 2)
            visualMediaUnderscoreDefaultCheckbox.isOn = true;
    }

    public void SetVisualMediaUnderscoreSetting(int val)
    {
        visualMediaUnderscoreSetting = val;
    }

    public void SetAudioImportType(int val)
    {
        audioImportType = val;
    }

    public void SetAudioUnderscoreSetting(int val)
    {
        audioUnderscoreSetting = val;
    }

    public void ProcessImports()
    {
        List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

        // A single selected folder takes priority. Otherwise the longest common directory of the
        // selected files is used.
        baseFolder = selectedFolder;

        if (string.IsNullOrEmpty(baseFolder))
            baseFolder = Utilities.LongestCommonDirectory(selectedFiles);

        Debug.Log("Base folder: " + baseFolder);

        
        // significantPath is the base folder cut to its parent's length plus one, giving the
        // parent with a trailing separator. For example, "D:/Assets/Trees" has parent "D:\Assets"
        // of length 9, so the result is "D:/Assets/". With no parent, the base folder itself is
        // used, or "" if it is null.
        DirectoryInfo baseParent = string.IsNullOrEmpty(baseFolder) ? null : Directory.GetParent(baseFolder);
        string significantPath = baseParent == null ? (baseFolder ?? "") : baseFolder.Substring(0, baseParent.FullName.Length + 1);

        foreach (string path in selectedFiles)
        {
            // Files with unsupported extensions are skipped without notice.
            if (IsImportableFile(path))
            {
                FileImporter.FileImport newImport = null;
                bool bypassUnderscore = false;
                // Audio is checked first and maps next, and everything else is visual. IsMap only
                // covers uvtt and rwmap, so dd2vtt, df2vtt and dungeondraft_pack files go through
                // the visual branch.
                if (IsAudio(path))
                {
                    //Audio import
                    if (audioImportType == 1)
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnNewSFXPath());
                    else
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnNewSongPath());

                    if (audioUnderscoreSetting == 2 && path.Contains('_'))
                        newImport.SetUnderscoreSameFile(true);

                    // Audio and map files skip the visual-media underscore rule below. Audio has
                    // its own underscore rule above.
                    bypassUnderscore = true;
                }
                else if (IsMap(path))
                {
                    newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnMapBasePath());
                    bypassUnderscore = true;
                }
                else
                {
                    // The visual destination follows visualMediaImportType values 1 to 4.
                    if (visualMediaImportType == 1)
                    {
                        //Cartographer assets
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnCartographerMediaPath());
                    }
                    else if (visualMediaImportType == 2)
                    {
                        //Map import
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnCartographerMediaPath() + "MapImport/");
                        // Map imports go under the cartographer media path in a "MapImport/"
                        // subfolder and are tagged with the "map" import type.
                        newImport.SetImportType("map");
                    }
                    else if (visualMediaImportType == 3)
                    {
                        //Token
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnEncyclopediaTokenPath());
                    }
                    else if (visualMediaImportType == 4)
                    {
                        //Encyclopedia
                        newImport = new FileImporter.FileImport(path, significantPath, FilePathLocation.ReturnEncyclopediaMediaPath());
                    }
                }

                if (!bypassUnderscore)
                {
                    if (visualMediaUnderscoreSetting == 2 && path.Contains('_'))
                        newImport.SetUnderscoreSameFile(true);
                }

                // The delete-original toggle applies to every file in the batch.
                if (deleteOriginalFileToggle.isOn)
                    newImport.SetDeleteOriginalFile();

                if (newImport != null)
                    imports.Add(newImport);
            }
        }

        FileImporter.instance.ImportContent(imports);
        // The selection is reset after queueing. null and "" both count as no folder at the next
        // IsNullOrEmpty check.
        selectedFiles = new List<string>();
        selectedFolder = null;
        importProgressBar.SetActive(true);
        EvaluateSelectedFiles();
    }

    private bool IsAudio(string path)
    {
        // Matches on the ending without a dot. It only sees paths that IsImportableFile has
        // already accepted.
        return path.ToLower().EndsWith("mp3") || path.ToLower().EndsWith("ogg") || path.ToLower().EndsWith("wav");
    }

    private bool IsMap(string path)
    {
        return path.ToLower().EndsWith("uvtt") || path.ToLower().EndsWith("rwmap");
    }

    private bool IsImportableFile(string path)
    {
        // Requires a dot before the extension, and the check is case-insensitive because the path
        // is lower-cased.
        string[] importableExtensions = new string[] { "ogg", "wav", "mp3", "jpg", "png", "jpeg", "webp", "mp4", "m4v", "mov", "gif", "webm", "uvtt", "dd2vtt", "df2vtt", "rwmap", "dungeondraft_pack" };

        foreach (string extension in importableExtensions)
        {
            if (path.ToLower().EndsWith("." + extension))
                return true;
        }

        return false;
    }
}
