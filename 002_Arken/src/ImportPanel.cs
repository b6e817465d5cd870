/*
 * Runs an import panel keyed by a string import type. The type picks the file-browser filters, is
 * passed to FileImporter with the chosen files or folders, and labels the prompts. Browser
 * callbacks are queued through ThreadDispatcher.AddTask instead of acting directly. Progress comes
 * from FileImporter's static ImportQueueComplete and ImportQueueCount. Update refreshes it every
 * frame, and OnContentImported updates it only while the panel is enabled. When the completed
 * count reaches the total, a coroutine shows a completion message and hides the progress object
 * three seconds later.
 */
using Crosstales.FB;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ImportPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in both Start and OnEnable, so it points at the most recently started or enabled
    /// panel.
    /// </summary>
    public static ImportPanel instance;

    public GameObject importProgress;
    public UnityEngine.UI.Slider progressBar;
    public DrasavoText progressText;
    public FilesViewerPanel filePanel;
    public DrasavoText descriptionText;
    /// <summary>
    /// Starts as "cartographer" in Start and is replaced by SetImportType. It drives filter choice,
    /// the importer's type argument and TrueImportType.
    /// </summary>
    private string currentImportType;

    public static event ContentItemEvent OnImportQueueRemoved;

    public void SelectFilesForImport()
    {
        ExtensionFilter allMedia = new ExtensionFilter("All Supported", new string[25] { "ogg", "OGG", "wav", "WAV", "mp3", "MP3", "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "webp", "WebP", "WEBP", "mp4", "m4v", "mov", "gif", "webm", "uvtt", "dd2vtt", "df2vtt", "rwmap", "dungeondraft_pack" });
        ExtensionFilter audio = new ExtensionFilter("Supported Audio (OGG, WAV, MP3)", new string[5] { "ogg", "OGG", "wav", "WAV", "mp3" });
        ExtensionFilter image = new ExtensionFilter("Supported Images (JPG or PNG)", new string[9] { "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "webp", "WebP", "WEBP" });
        ExtensionFilter jpg = new ExtensionFilter("JPG", new string[3] { "jpg", "JPEG", "jpeg" });
        ExtensionFilter png = new ExtensionFilter("png", new string[1] { "PNG" });
        ExtensionFilter webp = new ExtensionFilter("webp", new string[2] { "WebP", "WEBP" });
        ExtensionFilter anim = new ExtensionFilter("Animation", new string[2] { "gif", "webm" });
        ExtensionFilter video = new ExtensionFilter("Supported Video", new string[4] { "mp4", "m4v", "webm", "mov" });
        ExtensionFilter visualMedia = new ExtensionFilter("All supported media", new string[15] { "jpg", "png", "JPG", "PNG", "JPEG", "jpeg", "gif", "webm", "mp4", "m4v", "mov", "webp", "WebP", "WEBP", "dungeondraft_pack" });
        ExtensionFilter uniVTT = new ExtensionFilter("UniversalVTT", new string[3] { "uvtt", "dd2vtt", "df2vtt" });
        ExtensionFilter drasavoMap = new ExtensionFilter("Quavobex Map (.rwmap)", new string[1] { "rwmap" });
        ExtensionFilter allMaps = new ExtensionFilter("All Map Files", new string[4] { "rwmap", "uvtt", "dd2vtt", "df2vtt" });
        ExtensionFilter dungeonDraftMap = new ExtensionFilter("Dungeondraft Pack", new string[1] { "dungeondraft_pack" });

        // "map" offers map files, the three visual types offer images, animation and video, and
        // "song"/"sfx" offer audio. Any other key, such as "map tile", opens no browser at all.
        if (currentImportType == "map")
            FilesManager.OpenMultiFileBrowser(ConfirmNewImports, "Select files for import", "", new ExtensionFilter[3] { allMaps, drasavoMap, uniVTT });
        else if (currentImportType == "cartographer" || currentImportType == "token" || currentImportType == "encyclopedia")
            FilesManager.OpenMultiFileBrowser(ConfirmNewImports, "Select files for import", "", new ExtensionFilter[8] { visualMedia, image, jpg, png, webp, anim, video, dungeonDraftMap });
        else if (currentImportType == "song" || currentImportType == "sfx")
            FilesManager.OpenMultiFileBrowser(ConfirmNewImports, "Select files for import", "", new ExtensionFilter[1] { audio });
    }

    public void SelectPNGSequenceForImport()
    {
        ExtensionFilter image = new ExtensionFilter("png", new string[1] { "PNG" });
        // Uses the same flow as ConfirmNewImports, except that ConfirmPNGSequenceImport passes
        // true as ImportContent's second argument.
        FilesManager.OpenMultiFileBrowser(ConfirmPNGSequenceImport, "Select files for import", "", new ExtensionFilter[1] { image });
    }

    public void SelectFolderForImport()
    {
        // The label from TrueImportType is shown so the user sees which type the whole folder will
        // be imported as. Only a yes answer opens the folder browser.
        PromptManager.YesNoPrompt("After selecting a folder, all appropriate content will\nbe imported as the currently selected content type.\n\nThis content type is: " + TrueImportType + "\n\nWould you like to continue your import?", ConfirmSelectFolderForImport);
    }

    void ConfirmSelectFolderForImport(bool confirm)
    {
        if (confirm)
            FilesManager.OpenFolderBrowser(ConfirmFolderImports);
    }

    void ConfirmNewImports(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            // A null array, an empty array or an empty first entry are all treated as no
            // selection, and nothing is queued.
            if (files == null)
                return;
            if (files.Length == 0)
                return;


            Debug.Log("First file: " + files[0]);
            if (string.IsNullOrEmpty(files[0]))
                return;

            foreach (string file in files)
            {
                Debug.Log("File added: " + file);
            }

            Debug.Log("Importing standard files");

            // Only the first file's directory, with a trailing slash, is passed as the source
            // base. The destination is the folder currently open in filePanel.
            FileImporter.instance.ImportContent(new List<string>(files), false, Path.GetDirectoryName(files[0]) + "/", filePanel.CurrentFolder, currentImportType);
            // Read after ImportContent so the total shown already includes the files just queued.
            progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
            progressBar.maxValue = FileImporter.ImportQueueCount;

            importProgress.SetActive(true);
        });
    }

    void ConfirmPNGSequenceImport(string[] files)
    {


        ThreadDispatcher.AddTask(() =>
        {
            if (files == null)
                return;
            if (files.Length == 0)
                return;


            Debug.Log("First file: " + files[0]);
            if (string.IsNullOrEmpty(files[0]))
                return;

            Debug.Log("Importing animated PNG sequence");

            // Here the counters are shown before the files are queued. Update brings the text and
            // maximum up to date on the next frame.
            progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
            progressBar.maxValue = FileImporter.ImportQueueCount;
            importProgress.SetActive(true);
            FileImporter.instance.ImportContent(new List<string>(files), true, Path.GetDirectoryName(files[0]) + "/", filePanel.CurrentFolder, currentImportType);

        });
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
                Debug.Log("Length 1: " + Path.GetFileName(folder).Length);
                Debug.Log("Length 2: " + filePanel.CurrentFolder.Length);
                Debug.Log("Final length: " + Path.GetFileName(folder).Length + filePanel.CurrentFolder.Length);
                // A folder is kept only if its full path is under 255 characters and its name plus
                // the current folder's length is also under 255. For example, a 40-character name
                // with a 220-character current folder gives 260, so that folder is skipped.
                if (folder.Length < 255 && Path.GetFileName(folder).Length + filePanel.CurrentFolder.Length < 255)
                    safeFolders.Add(folder);
            }
            // The alert appears if even one folder was dropped, and the rest are still imported.
            if (safeFolders.Count != folders.Length)
                PromptManager.AlertPrompt("Some folders would result in paths longer than Windows' maximum file length\nThese folders have been skipped");

            Debug.Log("Importing folders");

            FileImporter.instance.ImportFolders(safeFolders.ToArray(), currentImportType, filePanel.CurrentFolder);
            progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
            progressBar.maxValue = FileImporter.ImportQueueCount;

            importProgress.SetActive(true);
            // Refreshed after queueing so the panel lists the folders just added.
            filePanel.Refresh();
        });
    }

    private void Start()
    {
        instance = this;
        currentImportType = "cartographer";
    }

    private void OnEnable()
    {
        instance = this;
        // Text and maximum are set only when something has been queued. The progress object is
        // shown only while work remains: 3/5 shows it, while 5/5 or 0/0 hides it.
        if (FileImporter.ImportQueueCount > 0)
        {
            progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
            progressBar.maxValue = FileImporter.ImportQueueCount;
        }

        importProgress.SetActive(FileImporter.ImportQueueCount > 0 && FileImporter.ImportQueueComplete != FileImporter.ImportQueueCount);

        // Cancels any pending ImportQueueComplete timer left from before the panel was disabled.
        StopAllCoroutines();
        FileImporter.OnContentImported += ProcessNewFile;
    }

    private void OnDisable()
    {
        FileImporter.OnContentImported -= ProcessNewFile;
    }

    /// <summary>
    /// Keeps the label and maximum in step with the static counters each frame, including imports
    /// started elsewhere.
    /// </summary>
    void Update()
    {
        progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
        progressBar.maxValue = FileImporter.ImportQueueCount;
    }

    public void Refresh()
    {
        // Also cancels a pending completion timer before refreshing the file panel.
        StopAllCoroutines();

        filePanel.Refresh();
    }

    /// <summary>
    /// Maps an import key to a readable label. "cartographer" and "map tile" share one label, and
    /// unknown keys are returned unchanged.
    /// </summary>
    private string TrueImportType
    {
        get
        {
            switch (currentImportType)
            {
                case ("cartographer"):
                case ("map tile"):
                    return "Mapping Asset";
                case ("token"):
                    return "Token";
                case ("encyclopedia"):
                    return "Encyclopedia Media";
                case ("song"):
                    return "Music";
                case ("sfx"):
                    return "Sound Effects";
                case ("map"):
                    return "Map";
                default:
                    return currentImportType;
            }
        }
    }

    public void SetImportType(string import)
    {
        // Stops the completion timer, then switches both this panel's key and filePanel's content
        // type before updating the description.
        StopAllCoroutines();

        currentImportType = import;
        filePanel.SetContentType(import);

        string endDescriptionText = "Currently showing libraries for: " + TrueImportType + " (Change libraries on the left)";
        descriptionText.Text = endDescriptionText;
    }

    private void ProcessNewFile(string originalFile, ContentItem i)
    {
        // The completed count is read once so the bar value and the completion test use the same
        // number. For example, with a queue of 4, the fourth import gives 4 == 4 and starts the
        // timer.
        int thisImportComplete = FileImporter.ImportQueueComplete;

        progressText.Text = FileImporter.ImportQueueComplete + "/ " + FileImporter.ImportQueueCount;
        progressBar.value = thisImportComplete;

        if (thisImportComplete == FileImporter.ImportQueueCount)
            StartCoroutine(ImportQueueComplete());
    }

    IEnumerator ImportQueueComplete()
    {
        progressText.Text = "Import complete!";
        // WaitForSeconds uses scaled game time. StopAllCoroutines in OnEnable, Refresh or
        // SetImportType cancels the hide.
        yield return new WaitForSeconds(3);
        importProgress.SetActive(false);
    }
}
