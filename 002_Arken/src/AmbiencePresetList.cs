/*
 * Builds a browser panel of ambience preset files (".rwamb") and their folders, and reacts to
 * clicks and right-click commands on them. LoadContent clears the folder area, adds a hierarchy
 * header and one folder button per subdirectory, then starts a coroutine that adds one file button
 * per matching file, one frame at a time. Selecting a file records its folder in selectedFolder
 * and toggles that ambience in the player. Deletion takes two steps: DeleteFile stores the path
 * and opens a yes/no prompt, and ConfirmPlaylistDelete acts on the answer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class AmbiencePresetList : FolderBasePanel
{

    /// <summary>
    /// Holds the path waiting for confirmation between DeleteFile and the prompt callback; null
    /// means no delete is pending.
    /// </summary>
    string playlistToDelete;

    void Awake()
    {
        SetBaseFolder(FilePathLocation.ReturnAmbiencePresetBasePath("", ""));
    }
    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribed on every enable and removed in OnDisable, so handlers don't pile up across
        // enable cycles and the hidden panel gets no commands.
        RightClickButton2.OnButtonPressed += RightClickMenuPressed;
        

        // Resets the selection to the base folder each time the panel is shown, before the content
        // is rebuilt.
        selectedFolder = FilePathLocation.ReturnAmbiencePresetBasePath("", "");

        LoadContent();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
    }


    public override void LoadContent()
    {                                             
        // Stops any earlier LoadAllFiles pass, so an old coroutine can't keep adding file buttons
        // into the freshly cleared area.
        StopAllCoroutines();

        UIUtilities.ClearButtons( folderArea );

        string path = FilePathLocation.ReturnAmbiencePresetBasePath("", "");

        GameObject create_folder_button = GameObject.Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);
        create_folder_button.GetComponent<DrasavoPackFolderHierarchyBase>().Initialize("", new List<string>() { ".rwamb" }, new List<System.Type>() { typeof(AmbiencePreset) }, "AmbienceFiles", FileSelected);

        // Only the immediate subdirectories of path are listed here, and each button gets the same
        // extension and type filters as the header.
        foreach (string directory in Directory.GetDirectories(path))
        {

            GameObject folderButton = GameObject.Instantiate(GameObjectReference.instance.folderButton, folderArea.transform);
            folderButton.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
            folderButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

            DrasavoFolderHierarchyButton folderButtonClass = folderButton.GetComponent<DrasavoFolderHierarchyButton>();

            // Turns Windows separators into forward slashes, e.g. "C:\Data\Rain" becomes
            // "C:/Data/Rain".
            string directoryEdited = directory.Replace('\\', '/');

            folderButtonClass.Initialize(directoryEdited, new List<string>() { ".rwamb" }, new List<System.Type>() { typeof(AmbiencePreset) }, path, "", "AmbienceFiles", true, true);


            folderButton.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
        }


        string basePath = FilesManager.GetBasePathForType("", "", typeof(AmbiencePreset));
        StartCoroutine(LoadAllFiles(basePath, new List<string>() { ".rwamb" }, new List<System.Type>() { typeof(AmbiencePreset) }));

    }

    void FileSelected(string path)
    {
        // Stores the parent folder with a trailing slash, e.g. "a\b\rain.rwamb" gives "a/b/".
        selectedFolder = Path.GetDirectoryName(path).Replace('\\', '/') + "/";

        AmbiencePlayer.ToggleActiveAmbience(DrasavoLibraryUpgrade.GetContentForFilepath(path));
    }

    void DeleteFile(string path)
    {
        playlistToDelete = path;
        PromptManager.YesNoPrompt("Are you sure you want to delete this ambience?", ConfirmPlaylistDelete);
    }

    void ConfirmPlaylistDelete(bool confirm)
    {
        if (playlistToDelete == null)
        {
            return;
        }

        if (confirm)
        {
            FilesManager.DeleteFile(playlistToDelete);
            // Rebuilds the whole list so the deleted file's button disappears.
            LoadContent();
        }

        // Cleared after both yes and no, so a later prompt answer can't act on an old path.
        playlistToDelete = null;
    }


    private IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<System.Type> allowableTypes )
    {
        Debug.Log("Loading files: " + allowableExtensions[ 0 ] );

        foreach (string file in Directory.GetFiles(fullFolderPath))
        {
            Debug.Log("Loading file: " + file );
            // Path.GetExtension keeps the dot and List.Contains compares case-sensitively, so
            // "rain.RWAMB" does not match ".rwamb".
            if (allowableExtensions.Contains(Path.GetExtension(file)))
            {

                GameObject filepathButton = GameObject.Instantiate(GameObjectReference.instance.fileButton, folderArea.transform);

                filepathButton.AddComponent<DrasavoFileButton>().Initialize(file, allowableTypes );
                if (filepathButton != null)
                {
                    filepathButton.GetComponent<MultiMenuHighlight>().SetButtonGroup("AudioAmbienceMenu");
                    filepathButton.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

                    filepathButton.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);


                    filepathButton.GetComponent<MultiSelectable>().Initialize("AmbiencePresetFiles");

                    SetRightClickOptions(filepathButton, file);
                }

                // Forces the layout so the new button is placed at once, then yields one frame per
                // added file; files that don't match are skipped without yielding.
                LayoutRebuilder.ForceRebuildLayoutImmediate(folderArea as RectTransform);
                yield return null;
            }
        }
    }

    void SetRightClickOptions(GameObject button, string playlistPath)
    {
        GenericRightClick genericRightClick = button.AddComponent<GenericRightClick>();
        genericRightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(playlistPath ) ) );
        genericRightClick.AddRightClickProperty("Delete", new RightClickProperty("AmbienceDelete", new ContentItem(playlistPath ) ) );
        genericRightClick.AddDivider();
        genericRightClick.AddRightClickProperty("Assign hotkey (Toggle)", new RightClickProperty("Assign Hotkey", new ContentItem( playlistPath ), "Assign a hotkey to toggle this ambience preset"));
        // The turn-on and turn-off variants pass "AMBON|" or "AMBOFF|" plus the path with the
        // leading dataPath removed. For example, dataPath "/d" and path "/d/Amb/rain.rwamb" give
        // "AMBON|/Amb/rain.rwamb". Substring throws if the path is shorter than dataPath.
        genericRightClick.AddRightClickProperty("Assign hotkey (Turn on)", new RightClickProperty("Assign Hotkey", new ContentItem( "", "AMBON|" + playlistPath.Substring(FilePathLocation.dataPath.Length))  , "Assign a hotkey to enable this ambience preset" ) );
        genericRightClick.AddRightClickProperty("Assign hotkey (Turn off)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBOFF|" + playlistPath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to disable this ambience preset"));

        genericRightClick.AddDivider();
        genericRightClick.AddRightClickProperty("Copy URI string (Toggle)", new RightClickProperty("Get URI", new ContentItem(playlistPath)));
        genericRightClick.AddRightClickProperty("Copy URI string (Turn on)", new RightClickProperty("Get URI", new ContentItem("", "AMBON|" + playlistPath.Substring(FilePathLocation.dataPath.Length))));
        genericRightClick.AddRightClickProperty("Copy URI string (Turn off)", new RightClickProperty("Get URI", new ContentItem("", "AMBOFF|" + playlistPath.Substring(FilePathLocation.dataPath.Length))));
    }

    void RightClickMenuPressed(RightClickProperty value)
    {
        if (value == null)
            return;

        switch (value.Command)
        {
            // Only the delete and activate commands are handled here; rename, hotkey and URI
            // commands pass through this switch unchanged.
            case "AmbienceDelete":
                DeleteFile(value.Data.FullFilePath);
                break;
            case "AmbienceActivate":
                AmbiencePlayer.AddActiveAmbience(value.Data, true);
                break;
        }
    }
}
