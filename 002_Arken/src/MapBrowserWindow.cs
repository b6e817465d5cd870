/*
 * Map browser window: builds a folder tree of map meta files (.rwmeta) under the map base path and
 * reacts to selecting, opening and right-clicking entries. LoadContent clears the area and adds,
 * in order, a root hierarchy entry, an optional Community Pack folder and one button per
 * subfolder. A coroutine then adds the top-level files one per frame. Selecting a file fills
 * selectionPanel, and double-clicking loads the map and closes the window. Right-click commands,
 * imports, creator changes and tag edits go through prompts and FilesManager, and several of them
 * call LoadContent again to rebuild the tree.
 */
using Crosstales.FB;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class MapBrowserWindow : FolderBasePanel
{
    public MapBrowserPanel selectionPanel;

    string pathToDelete;
    string pathToChange;

    string proposedPath;
    DrasavoMapUpgrade proposedFile;
    bool filesLoading;

    void Awake()
    {
        // SetBaseFolder runs in Awake, before the base class's OnEnable.
        SetBaseFolder(FilePathLocation.ReturnMapBasePath());
    }

    protected override void OnEnable()
    {
        // RightClickMenuPressed only receives commands while the window is enabled, because the
        // subscription is removed in OnDisable.
        base.OnEnable();
        RightClickButton2.OnButtonPressed += RightClickMenuPressed;
        // Each time the window opens, the selected folder goes back to the base path; content is
        // only rebuilt if the tree is empty or its file load was interrupted.
        selectedFolder = FilePathLocation.ReturnMapBasePath();
        if (folderArea.childCount == 0 || filesLoading)
            LoadContent();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
        // This also drops a pending import subscription if the window closes before its queue
        // finishes.
        FileImporter.OnContentImported -= ContentImported;
    }

    public override void LoadContent()
    {
        // Stops any earlier file-loading coroutine so it cannot keep adding buttons to the area
        // that is cleared next.
        StopAllCoroutines();

        UIUtilities.ClearButtons(folderArea);

        string path = FilePathLocation.ReturnMapBasePath();

        GameObject rootFolder = Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea);
        rootFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerMapMenu");
        rootFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        rootFolder.GetComponent<DrasavoPackFolderHierarchyBase>().OnFolderSelected += FolderSelected;
        rootFolder.GetComponent<DrasavoPackFolderHierarchyBase>().SetDoubleClickAction(FileDoubleClicked);
        rootFolder.GetComponent<DrasavoPackFolderHierarchyBase>().SetMiddleClickAction(FileDoubleClicked);
        rootFolder.GetComponent<DrasavoPackFolderHierarchyBase>().Initialize("", new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoMapMeta) }, "arkenmapmeta", FileSelected, FileDoubleClicked, instaDrag: true);

        // The Community Pack folder appears only when that creator is known and its combined
        // folders hold at least one .rwmeta file.
        if (DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack"))
        {
            if (FilesManager.NoOfFilesInCombinedCreatorFolders("Maps", "Community Pack", ".rwmeta") > 0)
            {
                GameObject creatorFolder = Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea);
                creatorFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerMapMenu");
                creatorFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
                creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
                creatorFolder.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
                ((TMPro.TextMeshProUGUI)creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic).fontStyle = TMPro.FontStyles.Bold;
                creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(FileSelected);
                creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetDoubleClickAction(FileDoubleClicked);
                creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "", "Community Packs", new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoMapMeta) }, "MapFiles");
            }
        }

        //Get path folders first, then their files

        foreach (string dir in Directory.GetDirectories(path))
        {
            GameObject cFolder = Instantiate(GameObjectReference.instance.folderButton, folderArea);
            cFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("CartographerMapMenu");
            cFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
            cFolder.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
            cFolder.GetComponent<DrasavoFolderHierarchyButton>().SetDoubleClickAction(FileDoubleClicked);
            cFolder.GetComponent<DrasavoFolderHierarchyButton>().SetMiddleClickAction(FileDoubleClicked);
            cFolder.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            // Backslashes are changed to forward slashes so the folder paths match the path format
            // used elsewhere.
            cFolder.GetComponent<DrasavoFolderHierarchyButton>().Initialize(dir.Replace('\\', '/'), new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoMapMeta) }, path, "", "MapFiles", true, true);
        }

        // filesLoading stays true until the coroutine ends. A window disabled mid-load stops its
        // coroutines, so OnEnable then rebuilds the tree.
        filesLoading = true;
        StartCoroutine(LoadAllFiles(path, new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoMapMeta) }));
    }

    /// <summary>
    /// Adds a button for each file directly in fullFolderPath whose extension matches exactly, case
    /// included, and waits one frame after each one. Subfolders are handled by their own folder
    /// buttons.
    /// </summary>
    IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<System.Type> allowableTypes)
    {
        if(allowableTypes.Count == 0)
        {
            // With no allowed types, nothing is loaded and filesLoading stays true.
            PromptManager.AlertPrompt("Could not load map files. Your Toolkit may need a repair or reinstall.\nPlease close the Toolkit, return to the Launcher, and use the Repair or Uninstall options from the gear next to the 'Launch Masters Toolkit' button.");
            yield break;
        }

        foreach (string fileString in Directory.GetFiles(fullFolderPath))
        {
            if (allowableExtensions.Contains(Path.GetExtension(fileString)))
            {
                GameObject button = Instantiate(GameObjectReference.instance.fileButton, folderArea);
                button.GetComponent<DrasavoFileButton>().Initialize(fileString, allowableTypes, true);

                if (button != null)
                {
                    button.GetComponent<MultiMenuHighlight>().SetButtonGroup("CartographerMapWindow");
                    button.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);
                    button.GetComponent<DrasavoFileButton>().SetDoubleClickFunction(FileDoubleClicked);
                    button.GetComponent<MultiSelectable>().Initialize("MapFiles");
                    // Every file button gets its own right-click menu bound to its path.
                    SetRightClickOptions(button, fileString);
                }
                yield return null;
            }
        }
        filesLoading = false;
    }

    void FileSelected(string file)
    {
        // Looks up the library content for the path and shows it in the detail panel, activating
        // the panel if it was hidden.
        ContentItem c = DrasavoLibraryUpgrade.GetContentForFilepath(file);
        selectionPanel.SetSelectedMap(c);
        selectionPanel.gameObject.SetActive(true);
    }

    void FileDoubleClicked(string file)
    {
        Debug.Log("File double clicked");
        // Loads the map and then closes the Map Browser window by name.
        MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(file));
        WindowManager.WindowObjectForName("Map Browser", "map browser").GetComponent<DrasavoWindowUI>().CloseWindow();
    }

    protected override void FolderSelected(string folder)
    {
        base.FolderSelected(folder);
    }

    /// <summary>
    /// Builds the per-file context menu. RightClickMenuPressed here acts only on "MapOpen",
    /// "MapDelete" and "Change Map Creator", and ignores every other command.
    /// </summary>
    void SetRightClickOptions(GameObject button, string filePath)
    {
        GenericRightClick rightClick = button.AddComponent<GenericRightClick>();
        rightClick.AddRightClickProperty("Open", new RightClickProperty("MapOpen", new ContentItem(filePath)));
        rightClick.AddRightClickProperty("DIVIDER");
        rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath)));
        rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath)));
        rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath)));

        rightClick.AddDivider();

        rightClick.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
        rightClick.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
        rightClick.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));

        rightClick.AddDivider();

        rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
        rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
        // Paste always targets the map base path, whichever file was right-clicked.
        rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnMapBasePath())));

        rightClick.AddDivider();

        rightClick.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath), "Assign a hotkey to this map"));

        rightClick.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath)));

        // The creator-change entry is added only for admin accounts.
        if (AccountManager.AdminUser)
        {
            rightClick.AddDivider();
            rightClick.AddHeading("ADMIN ONLY");
            rightClick.AddRightClickProperty("Change map creator", new RightClickProperty("Change Map Creator", new ContentItem(filePath)));
        }
    }

    void RightClickMenuPressed(RightClickProperty value)
    {
        // A null property is ignored.
        if (value == null)
        {
            return;
        }

        switch (value.Command)
        {
            case "MapOpen":
                MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(value.Data.FullFilePath));
                break;
            case "MapDelete":
                DeleteMap(value.Data.FullFilePath);
                break;
            case "Change Map Creator":
                ChangeMapCreator(value.Data.FullFilePath);
                break;
        }
    }

    void DeleteMap(string mapPath)
    {
        // The path is kept in a field until the prompt answers. A second delete request before
        // that answer replaces it.
        pathToDelete = mapPath;
        PromptManager.YesNoPrompt("Are you sure you want to delete this map?", ConfirmDelete);
    }

    void ConfirmDelete(bool confirm)
    {
        if (confirm)
        {
            FilesManager.DeleteFile(pathToDelete);
        }
    }

    void ChangeMapCreator(string mapPath)
    {
        pathToChange = mapPath;
        DrasavoMapMeta mapMeta = DrasavoLibraryUpgrade.GetContentForFilepath(mapPath).As<DrasavoMapMeta>();
        // The prompt is prefilled with the current map creator.
        PromptManager.InputPrompt($"Set a new creator for the map {mapMeta.Name}", ConfirmMapCreatorChange, mapMeta.MapCreator);
    }

    void ConfirmMapCreatorChange(string creator)
    {
        // A null or empty answer leaves the creator unchanged.
        if (!string.IsNullOrEmpty(creator))
        {
            ContentItem c = DrasavoLibraryUpgrade.GetContentForFilepath(pathToChange);
            c.As<DrasavoMapMeta>().SetMapCreator(creator);
            FilesManager.SaveFile(c);
            // The file is selected again so the detail panel shows the new creator.
            FileSelected(pathToChange);
        }
    }


    /// <summary>
    /// Prefills the tag prompt with the tags shared by all selected buttons, or with an empty
    /// string if they differ. For example, "a,b" and "a,b" prefill "a,b", while "a,b" and "c" stop
    /// at the mismatch and prefill "". An item with empty tags is skipped over while tags is still
    /// "", so "" followed by "x" prefills "x".
    /// </summary>
    void ChangeTags()
    {
        string tags = "";
        bool tagsEqual = true;

        Debug.Log("NO. of selected content: " + FileSelection.SelectedContent.Count);

        foreach(MultiSelectable multiSelectable in FileSelection.SelectedContent)
        {
            CartographerContentSelectionButton i = multiSelectable.GetComponent<CartographerContentSelectionButton>();
            if(i != null)
            {
                string t = (i.Content.Content as DrasavoTileMeta).TagsString;
                if (t != tags && tags != "")
                {
                    tagsEqual = false;
                    break;
                }
                else
                {
                    tags = t;
                }
            }
        }
        PromptManager.InputPrompt("Enter the new tags\nSeparate each tag with a comma", ConfirmChangeTags, tagsEqual ? tags : "");
    }

    void ConfirmChangeTags(string tags)
    {
        // Empty input leaves every selected file's tags as they were.
        if (string.IsNullOrEmpty(tags))
            return;
        foreach (MultiSelectable multiSelectable in FileSelection.SelectedContent)
        {
            CartographerContentSelectionButton i = multiSelectable.GetComponent<CartographerContentSelectionButton>();
            if (i != null)
            {
                DrasavoTileMeta c = i.Content.Content as DrasavoTileMeta;
                c.SetTags(tags);
                // Each selected item is saved again under its own path, with its Official flag
                // kept.
                FilesManager.SaveFile(new ContentItem(i.Content.FullFilePath, c, c.Official));
            }
        }
    }

    public void CreateNewMap()
    {
        CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapsNewMap);
    }

    public void ImportMap()
    {
        ExtensionFilter mapFilter = new ExtensionFilter("Quavobex Map", "rwmap");
        ExtensionFilter vttFilter = new ExtensionFilter("Universal VTT", "uvtt", "dd2vtt");
        // The combined filter is passed first, followed by the map-only and VTT-only filters.
        ExtensionFilter allFilter = new ExtensionFilter("All maps", "rwmap", "uvtt", "dd2vtt", "df2vtt");

        FilesManager.OpenMultiFileBrowser(ConfirmFileImport, "Select map files", Application.dataPath, allFilter, mapFilter, vttFilter);
    }

    void ConfirmFileImport(string[] files)
    {
        // The checks and the import start run inside a ThreadDispatcher task rather than directly
        // in this callback.
        ThreadDispatcher.AddTask(() =>
        {
            if (files == null)
            {
                return;
            }

            if (files.Length == 0)
            {
                return;
            }

            // The whole batch is dropped if the first path has no dot.
            if (files[0].IndexOf('.') == -1)
            {
                return;
            }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            foreach (string file in files)
            {
                string directory = Path.GetDirectoryName(file).Replace('\\', '/');
                // Every file is imported into the currently selected folder, with a trailing slash
                // added.
                FileImporter.FileImport fileImport = new FileImporter.FileImport(file, directory, null, selectedFolder + "/", false);
                imports.Add(fileImport);
            }
            // The subscription is made before the import starts, so that no completion is missed.
            FileImporter.OnContentImported += ContentImported;
            FileImporter.instance.ImportContent(imports);
        });
    }

    void ContentImported(string originalFile, ContentItem item)
    {
        // The tree is rebuilt only for items that land under the map base path.
        if (item.FullFilePath.Contains(FilePathLocation.ReturnMapBasePath()))
        {
            LoadContent();
        }

        // The handler unsubscribes once the completed count reaches the queue count.
        if(FileImporter.ImportQueueComplete == FileImporter.ImportQueueCount)
        {
            FileImporter.OnContentImported -= ContentImported;
        }
    }

    void ConfirmSave()
    {
        // The map is written to proposedPath and a .rwmeta meta file is written beside it, with
        // the same name and the extension swapped. The proposal is then cleared and the tree
        // rebuilt.
        Debug.Log("Saving map to proposed path: " + proposedPath);

        FilesManager.SaveFile(proposedFile, proposedPath);

        DrasavoMapMeta meta = new DrasavoMapMeta(proposedFile);
        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(proposedPath, ".rwmeta"));

        Debug.Log("Meta file saved: " + meta.Name);

        Debug.Log("Library meta file: " + DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(proposedPath, ".rwmeta")).As<DrasavoMapMeta>().Name);

        proposedPath = "";
        proposedFile = null;

        LoadContent();
    }
}
