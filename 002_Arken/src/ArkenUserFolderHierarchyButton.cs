/*
 * Shows one folder as a row in a collapsible file tree and manages the rows beneath it. Initialize
 * cleans up the path, restores the open or closed state that FilesManager remembers, and
 * subscribes to FilesManager's add, rename and delete events. Opening a folder creates a nest
 * object directly below the row. Coroutines then fill the nest with child folder buttons, followed
 * by file buttons that pass the extension and content checks, each given a right-click menu chosen
 * by the allowed types. Dragging lets an editable folder be dropped on another row, and a
 * confirmed move goes through FilePathLocation.RecursiveMove. The click-action setters should run
 * before Initialize, because Initialize may open the folder at once and pass those actions to new
 * children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArkenUserFolderHierarchyButton : ArkenTextImageButton, IDragHandler, IEventSystemHandler, IEndDragHandler, IPointerUpHandler
{

    /* Article
     * 
     * 
     * 1:  A button to initialize an array of buttons to browse a specific type of content
     * 
     * 1.1: Default value setup
     * 
     * 2: Loads in the list of folders and files on startup
     * 
     * 3: Contools button press
     * 
     * 4: Tests to see if the stored file of a given button is a subdirectory of that file
     * 
     * 5: Loads and unloads the directory
     */

    bool canEdit = true;
    /// <summary>
    /// Arrow image that shows the open state: it is rotated to -90 degrees on Z while open and to 0
    /// while closed, and DoStateTransition recolours it to match the button's selection state.
    /// </summary>
    public ArkenUIImage folderOpenIndicator;

    #region 1.1 Default values
    /// <summary>
    /// After Initialize this uses forward slashes and ends in '/'. The events FolderRenamed and
    /// DeleteCheck only react when the incoming path matches it exactly, so callers must use the
    /// same form.
    /// </summary>
    string fullFolderPath;
    string folderName;
    /// <summary>
    /// Content-type root. OnEndDrag compares it between rows to block moves across content types,
    /// and uses it as the fallback destination when a drag lands on nothing usable.
    /// </summary>
    string rootFolder;
    /// <summary>
    /// Group name handed to every child folder and to each file button's MultiSelectable, so that
    /// selections across the whole subtree share one group.
    /// </summary>
    string multiSelectGroup;
    /// <summary>
    /// Passed as both the editable and the children-editable flag to child folders, and as the edit
    /// flag to file buttons, so edit rights below the first level all follow this one value.
    /// </summary>
    bool canEditChildren;
    /// <summary>
    /// Extensions include the leading dot, as Path.GetExtension returns them. An empty list means
    /// LoadAllFiles lists no files at all.
    /// </summary>
    List<string> allowableExtensions;
    /// <summary>
    /// Decides which right-click menu SetRightClickProperties builds for file buttons, and is
    /// forwarded unchanged to children.
    /// </summary>
    List<Type> allowableTypes;
    /// <summary>
    /// Container for the child rows; it is non-null only while the folder is open. FolderAdded uses
    /// it to decide between reloading the nest and opening the folder.
    /// </summary>
    GameObject folderNest;

    /// <summary>
    /// These callbacks are handed to child folders, and the single- and double-click ones also go
    /// to file buttons. The middle-click action is only forwarded to child folders.
    /// </summary>
    Action<string> fileSingleClickAction;
    Action<string> fileMiddleClickAction;
    Action<string> fileDoubleClickAction;
    #endregion
    #region 1: Directory Setup
    /// <summary>
    /// Static event shared by every instance. It fires after a confirmed or cancelled move and when
    /// a drag is rejected or lands on an existing folder, so listeners can rebuild the tree.
    /// </summary>
    public static event VoidEvent OnFoldersChanged;
    /// <summary>
    /// The folder string must be non-empty, because its last character is read. For example,
    /// "C:\Data\Maps" becomes "C:/Data/Maps/" and the label becomes "Maps", taken from the path
    /// without its trailing slash unless an override is given.
    /// </summary>
    public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string root, string folderNameOverride, string msGroup, bool editable, bool childrenEditable)
    {
        fullFolderPath = folder.Replace('\\', '/');
        if(fullFolderPath[fullFolderPath.Length - 1] != '/')
        {
            fullFolderPath += "/";
        }
        folderName = string.IsNullOrEmpty(folderNameOverride)? Path.GetFileName(fullFolderPath.Substring(0, fullFolderPath.Length - 1)) : folderNameOverride;
        Text = folderName;
        // Waits a frame before sizing, so the target graphic already has its laid-out width.
        StartCoroutine(SetFolderButtonWidth());
        folderOpenIndicator.transform.eulerAngles = FilesManager.FolderOpen(fullFolderPath) ? new Vector3(0,0,-90) : new Vector3(0,0,0);
        allowableExtensions = extensions;
        allowableTypes = allowedTypes;
        rootFolder = root;
        onClick.AddListener(ToggleFolder);
        canEdit = editable;
        canEditChildren = childrenEditable;
        multiSelectGroup = msGroup;
        FilesManager.OnFolderDeleted += DeleteCheck;
        FilesManager.OnFolderAdded += FolderAdded;
        FilesManager.OnFolderRenamed += FolderRenamed;
        // Reopening here builds the children at once, using the click actions that are set at this
        // point.
        if(FilesManager.FolderOpen(fullFolderPath))
        {
            OpenFolder();
        }
        // Directory.GetDirectories throws if the folder is missing. The arrow is hidden when there
        // are no subfolders and no file extensions are allowed.
        if(Directory.GetDirectories(fullFolderPath).Length == 0 && allowableExtensions.Count == 0)
        {
            folderOpenIndicator.gameObject.SetActive(false);
        }
        // This compares the raw argument, not the normalised path, and re-shows the arrow for the
        // media path even when the check above hid it.
        if(folder == FilePathLocation.ReturnCartographerMediaPath("",""))
        {
            folderOpenIndicator.gameObject.SetActive(true);
        }
    }

    public void SetSingleClickAction(Action<string> action)
    {
        fileSingleClickAction = action;
    }
    public void SetDoubleClickAction(Action<string> action)
    {
        fileDoubleClickAction = action;
    }
    public void SetMiddleClickAction(Action<string> action)
    {
        fileMiddleClickAction = action;
    }

    /// <summary>
    /// Child folders' events are chained up through PassThroughFolderSelected, so a listener on the
    /// top row hears selections anywhere beneath it.
    /// </summary>
    public event StringEvent OnFolderSelected;

    /// <summary>
    /// This is a substring test, so an added path anywhere below this folder matches, and so does
    /// this folder's own path. An open folder rebuilds its nest, and StopAllCoroutines also cancels
    /// any file loading in progress. A closed folder is toggled open, which also raises
    /// OnFolderSelected.
    /// </summary>
    void FolderAdded(string folder)
    {
        if(folder.Contains(fullFolderPath))
        {
            if(folderNest != null)
            {
                StopAllCoroutines();
                StartCoroutine(LoadAllFolders());
            }
            else
            {
                ToggleFolder();
            }

        }
    }
    void FolderRenamed(string oldFolder, string newFolder)
    {
        // Logs the incoming and current paths each time any folder is renamed.
        Debug.Log("Old folder: " + oldFolder + "\nMy folder: " + fullFolderPath);
        if(oldFolder == fullFolderPath)
        {
            fullFolderPath = newFolder;
            // The label is taken from the last segment of newFolder as given. Unlike Initialize,
            // no slash normalisation is applied here.
            folderName = Path.GetFileName(fullFolderPath);
            Text = folderName;
        }
    }
    /// <summary>
    /// Attached to file single-clicks only when this folder is editable. It selects this folder
    /// when the clicked file lives directly in it: for "C:/Data/Maps/a.map", GetDirectoryName gives
    /// "C:\Data\Maps" on Windows, which becomes "C:/Data/Maps/" and equals fullFolderPath.
    /// </summary>
    void CheckFolder(string file)
    {
        if(fullFolderPath == Path.GetDirectoryName(file).Replace('\\', '/') + "/")
        {
            if(OnFolderSelected != null)
            {
                OnFolderSelected(fullFolderPath);
            }
        }
    }
    void PassThroughFolderSelected(string folder)
    {
        if(OnFolderSelected != null)
        {
            OnFolderSelected(folder);
        }

    }
    /// <summary>
    /// Reacts only to an exact path match. It destroys the open nest as well, because the nest is a
    /// sibling rather than a child and would otherwise stay in the layout.
    /// </summary>
    void DeleteCheck(string folder)
    {
        if(folder == fullFolderPath)
        {
            if(folderNest != null)
            {
                Destroy(folderNest);
            }
            Destroy(gameObject);
            // The parent refresh is delayed a frame because Destroy only removes objects at the
            // end of the frame.
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        }
    }

    IEnumerator SetFolderButtonWidth()
    {
        yield return new WaitForEndOfFrame();
        (transform as RectTransform).sizeDelta = new Vector2(targetGraphic.rectTransform.sizeDelta.x + 100, (transform as RectTransform).sizeDelta.y);
    }
    #endregion
    #region 4:
    public string FolderPath
    {
        get
        {
            return fullFolderPath;
        }
    }

    /// <summary>
    /// Used as the paste destination in the note and map file menus.
    /// </summary>
    public string FolderPathWithSlash
    {
        get
        {
            return fullFolderPath + "/";
        }
    }

    public string FolderName
    {
        get
        {
            return folderName;
        }
    }

    public bool Editable
    {
        get
        {
            return canEdit;
        }
    }

    public List<Type> AllowedTypes
    {
        get
        {
            return allowableTypes;
        }
    }

    /// <summary>
    /// Case-insensitive substring test: with root "C:/Data/Maps/", the path
    /// "c:/data/maps/sub/x.map" returns true.
    /// </summary>
    public bool SameRootFolder(string path)
    {
        return path.ToLower().Contains(rootFolder.ToLower());
    }
    #endregion
    #region 5: Load/Unload Folder
    /// <summary>
    /// Wired to onClick in Initialize. OnFolderSelected fires before the toggle and fires again
    /// afterwards when the folder is editable, so editable folders raise it twice per click.
    /// </summary>
    public void ToggleFolder()
    {
        if(OnFolderSelected != null)
        {
            Debug.Log("Folder selected event");
            OnFolderSelected(fullFolderPath);
        }
        // The arrow follows FilesManager's return value, while the open or close branch below
        // reads FolderOpen again.
        folderOpenIndicator.transform.eulerAngles = FilesManager.ToggleFolder(fullFolderPath) ? new Vector3(0, 0, -90) : new Vector3(0, 0, 0);
        if(FilesManager.FolderOpen(fullFolderPath))
        {
            OpenFolder();
        }
        else
        {
            CloseFolder();
        }
        if(canEdit)
        {
            if(OnFolderSelected != null)
            {
                OnFolderSelected(fullFolderPath);
            }
        }
    }

    void OpenFolder()
    {
        // The nest is placed as the very next sibling so that its rows appear directly under this
        // folder in the parent's layout.
        folderNest = Instantiate(GameObjectReference.instance.folderNest, transform.parent);
        folderNest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        StartCoroutine(LoadAllFolders());
        
    }

    /// <summary>
    /// Clears the nest first, so it can be rerun by FolderAdded without creating duplicates. A
    /// "Tokens" entry for the encyclopedia token path is always added at the top, whatever this
    /// folder is.
    /// </summary>
    IEnumerator LoadAllFolders()
    {
        UIUtilities.ClearButtons(folderNest.transform);

        CreateFolder(FilePathLocation.ReturnEncyclopediaTokenPath("", ""), "Tokens");

        foreach (string folder in FilesManager.FoldersInDirectory(fullFolderPath))
        {
            // Skips "logs" and "_tmp" at every level. "Saved" folders are shown only under the
            // pack path.
            if (Path.GetFileName(folder) == "logs" || Path.GetFileName(folder) == "_tmp")
            {
                continue;
            }
            if(Path.GetFileName(folder) == "Saved" && !fullFolderPath.Contains(FilePathLocation.ReturnPackPath("", "")))
            {
                continue;
            }
            CreateFolder(folder,"");
            // Yields one frame per folder to spread instantiation over several frames. Files only
            // start loading after every folder row exists.
            yield return null;
        }
        UIUtilities.RefreshLayout(transform.parent as RectTransform);
        StartCoroutine(LoadAllFiles());
    }

    /// <summary>
    /// The child is an ArkenFolderHierarchyButton. It gets a MultiMenuHighlight in this row's
    /// button group, and its click actions are set before its Initialize call.
    /// </summary>
    void CreateFolder(string folderPath, string customName)
    {
        GameObject folderButtonCreated = Instantiate(GameObjectReference.instance.folderButton, folderNest.transform);

        folderButtonCreated.AddComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
        folderButtonCreated.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

        folderButtonCreated.GetComponent<ArkenFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
        folderButtonCreated.GetComponent<ArkenFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);
        folderButtonCreated.GetComponent<ArkenFolderHierarchyButton>().SetMiddleClickAction(fileMiddleClickAction);

        folderButtonCreated.GetComponent<ArkenFolderHierarchyButton>().Initialize(folderPath.Replace('\\','/'), allowableExtensions, allowableTypes, rootFolder, customName, multiSelectGroup, canEditChildren, canEditChildren);
        // Forwards the child's selection events upward through this row.
        folderButtonCreated.GetComponent<ArkenFolderHierarchyButton>().OnFolderSelected += PassThroughFolderSelected;
    }

    /// <summary>
    /// Lists every file and keeps one only when its extension is allowed and the library confirms
    /// that the content type is allowed, in the correct location and backed by its associated file.
    /// </summary>
    IEnumerator LoadAllFiles()
    {
        foreach (string file in FilesManager.FilesinDirectory(fullFolderPath, "*"))
        {
            if (allowableExtensions.Count > 0 && allowableExtensions.Contains(Path.GetExtension(file)))
            {
                ContentItem contentItem = ArkenLibraryUpgrade.GetContentForFilepath(file);

                if(ArkenLibraryUpgrade.ContentIsAllowed(contentItem.Content) && 
                    ArkenLibraryUpgrade.ContentInCorrectLocation(file, contentItem.Content) && 
                    ArkenLibraryUpgrade.ContentHasAssociatedFile(file, contentItem.Content))
                {
                    GameObject fileButtonCreated = Instantiate(GameObjectReference.instance.fileButton, folderNest.transform);
                    // Events, actions, highlight group, multi-select group and menu are only set
                    // up when the file button's Initialize returns true. The coroutine yields a
                    // frame only after such a successful button.
                    if (fileButtonCreated.GetComponent<ArkenFileButton>().Initialize(file, allowableTypes, canEditChildren))
                    {
                        if (canEdit)
                        {
                            fileButtonCreated.GetComponent<ArkenFileButton>().OnFileSingleClick += CheckFolder;
                        }
                        fileButtonCreated.GetComponent<ArkenFileButton>().SetSingleClickFunction(fileSingleClickAction);
                        fileButtonCreated.GetComponent<ArkenFileButton>().SetDoubleClickFunction(fileDoubleClickAction);
                        fileButtonCreated.GetComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
                        fileButtonCreated.GetComponent<MultiSelectable>().Initialize(multiSelectGroup);
                        //Right Click:

                        SetRightClickProperties(fileButtonCreated, file);

                        yield return null;
                    }
                }

            }
        }
        // Refreshes the nest one frame later, after the last file button has been added.
        UIUtilities.RefreshLayoutOneFrameDelay(folderNest.transform as RectTransform);
    }

    /// <summary>
    /// Coroutines are stopped first so that a loader in progress cannot write into the nest after
    /// it is gone. DestroyImmediate removes the nest before the layout refresh that follows, and
    /// the field is set back to null to mark the folder as closed.
    /// </summary>
    void CloseFolder()
    {
        StopAllCoroutines();
        if (folderNest != null)
        {
            DestroyImmediate(folderNest);
            folderNest = null;
        }
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// The first matching type wins, checked in this order: note, map, playlist, ambience preset,
    /// SFX palette. If none matches, the GenericRightClick component stays empty. Notes and maps
    /// paste into this folder, while the other types paste into their type's base path.
    /// </summary>
    void SetRightClickProperties(GameObject button, string filePath)
    {
        GenericRightClick menu = button.AddComponent<GenericRightClick>();

        //Notes:
        if(allowableTypes.Contains(typeof(ArkenNoteUpgradeMeta)))
        {
            menu.AddRightClickProperty("Open", new RightClickProperty("NoteOpen", new ContentItem(filePath, null)));
            menu.AddRightClickProperty("Open in new window", new RightClickProperty("NoteOpenNewWindow", new ContentItem(filePath, null)));
            menu.AddDivider();
            menu.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null)));
            menu.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null)));
            menu.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null)));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            menu.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            menu.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FolderPathWithSlash)));
            menu.AddDivider();
            menu.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null), "Assign a hotkey to this Note"));
            menu.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath,null)));
            return;
        }
        if(allowableTypes.Contains(typeof(ArkenMapMeta)))
        {
            menu.AddRightClickProperty("Open", new RightClickProperty("MapOpen", new ContentItem(filePath)));
            menu.AddRightClickProperty("DIVIDER", null);
            menu.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath)));
            menu.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath)));
            menu.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath)));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            menu.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            menu.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FolderPathWithSlash)));
            menu.AddDivider();
            menu.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath), "Assign a hotkey to this map"));
            menu.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath)));
            return;
        }
        if(allowableTypes.Contains(typeof(ArkenPlaylistMeta)))
        {
            menu.AddRightClickProperty("Open", new RightClickProperty("PlaylistOpen", new ContentItem(filePath)));
            menu.AddRightClickProperty("DIVIDER", null);
            menu.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath)));
            menu.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath)));
            menu.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath)));
            menu.AddDivider();
            menu.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            menu.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected",  "Change the genre of the selected files"));
            menu.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            menu.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            menu.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnPlaylistBasePath("", ""))));
            menu.AddDivider();
            menu.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath), "Assign a hotkey to this playlist"));
            menu.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath)));
            return;
        }
        if(allowableTypes.Contains(typeof(ArkenAmbiencePresetMeta)))
        {
            menu.AddRightClickProperty("Add to player", new RightClickProperty("Add ambience to player", ArkenLibraryUpgrade.GetContentForFilepath(filePath)));
            menu.AddRightClickProperty("DIVIDER", null);
            menu.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath)));
            menu.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath)));
            menu.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath)));
            menu.AddDivider();
            menu.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            menu.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
            menu.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            menu.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            menu.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnAmbiencePresetBasePath("", ""))));
            menu.AddDivider();
            menu.AddRightClickProperty("Assign hotkey (Toggle)", new RightClickProperty("Assign Hotkey", new ContentItem(filePath), "Assign a hotkey to toggle this ambience preset"));
            // Strips the dataPath prefix, so the file must lie under dataPath. For example, with
            // dataPath "D:/App/" and file "D:/App/Amb/rain.x", this gives "AMBON|Amb/rain.x".
            menu.AddRightClickProperty("Assign hotkey (Turn on)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to enable this ambience preset"));
            menu.AddRightClickProperty("Assign hotkey (Turn off)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to disable this ambience preset"));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy URI string (Toggle)", new RightClickProperty("Get URI", new ContentItem(filePath)));
            menu.AddRightClickProperty("Copy URI string (Turn on)", new RightClickProperty("Get URI", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length))));
            menu.AddRightClickProperty("Copy URI string (Turn off)", new RightClickProperty("Get URI", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length))));
            return;
        }
        if(allowableTypes.Contains(typeof(ArkenSFXPaletteMeta)))
        {
            menu.AddRightClickProperty("Open",new RightClickProperty("sfxopen", new ContentItem(filePath)));
            menu.AddRightClickProperty("Open in new window", new RightClickProperty("sfxopennewwindow", new ContentItem(filePath)));
            menu.AddRightClickProperty("DIVIDER", null);
            menu.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath)));
            menu.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath)));
            menu.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath)));
            menu.AddDivider();
            menu.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            menu.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
            menu.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            menu.AddDivider();
            menu.AddRightClickProperty("Copy",new RightClickProperty("copyfiles"));
            menu.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            menu.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnSFXPaletteBasePath("", ""))));

            menu.AddDivider();
            menu.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath)));
            menu.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath)));

            return;
        }
    }

    #endregion
    #region 1.2: Selectable Override
    /// <summary>
    /// Keeps the arrow's colour in step with the button's own state transition. A non-interactable
    /// button is always shown as Disabled, and states not listed in the switch leave the colour
    /// unchanged.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        // Skips recolouring when no indicator is assigned.
        if (folderOpenIndicator == null) return;
        if (!interactable)
        {
            state = SelectionState.Disabled;

        }

        switch (state)
        {
            case SelectionState.Normal:
                folderOpenIndicator.color = UISettings.UILightColor;
                break;
            case SelectionState.Highlighted:
                folderOpenIndicator.color = UISettings.UIHighlightColor;
                break;
            case SelectionState.Pressed:
                folderOpenIndicator.color = UISettings.UISelectedColor;
                break;
            case SelectionState.Disabled:
                folderOpenIndicator.color = UISettings.UIDarkColor;
                break;
        }
    }
    #endregion
    #region 1.3: Drag and drop override

    /// <summary>
    /// Removes the LayoutElement that OnDrag added, so the row goes back into the parent layout
    /// when the pointer is released.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData)
    {
        if (!canEdit)
        {
            base.OnPointerUp(eventData);
            return;
        }

        Destroy(GetComponent<LayoutElement>());
        base.OnPointerUp(eventData);
    }

    /// <summary>
    /// Runs only for editable folders. It finds the nearest ancestor with a GraphicRaycaster and
    /// raycasts at the pointer, then handles the first usable hit, skipping this row. A drop on a
    /// file row targets that file's folder, and a drop on a folder row targets that folder's path
    /// plus this folder's name.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!canEdit)
        {
            return;
        }
        List<RaycastResult> rayResults = new List<RaycastResult>();

        Transform searchedForCanvas = transform.parent;
        while(searchedForCanvas.GetComponent<GraphicRaycaster>() == null)
        {
            searchedForCanvas = searchedForCanvas.parent;
        }
        
        searchedForCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), rayResults);

        bool foundLegitMove = false;
        
        foreach (RaycastResult rayResult in rayResults)
        {
            if (rayResult.gameObject == gameObject)
            {
                continue;
            }
            if(rayResult.gameObject.GetComponent<ArkenFileButton>() != null && !Directory.Exists(rayResult.gameObject.GetComponent<ArkenFileButton>().GetFolderPath + FolderName))
            {
                // Rejects any destination that contains this folder's own path. For example,
                // dragging "X/A/" onto its child "X/A/B/" gives a destination beginning with
                // "X/A/B/", so the folder would move into itself.
                if ((rayResult.gameObject.GetComponent<ArkenFileButton>().GetFolderPath + FolderName).Replace('\\','/').Contains(fullFolderPath))
                {
                    if(OnFoldersChanged != null)
                    {
                        OnFoldersChanged();
                    }
                    PromptManager.TempPrompt("Illegal move:\nFolder can not move to a folder that contains itself!", 1.5f);
                    return;
                }
                proposedNewFolderPath = rayResult.gameObject.GetComponent<ArkenFileButton>().GetFolderPath + FolderName;
                foundLegitMove = true;
                PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
                break;
            }
            if(rayResult.gameObject.GetComponent<ArkenUserFolderHierarchyButton>() != null)
            {
                // A folder row with a different root only shows a warning. The loop then goes on
                // to the remaining hits instead of stopping.
                if(rayResult.gameObject.GetComponent<ArkenUserFolderHierarchyButton>().rootFolder != rootFolder )
                {
                    PromptManager.TempPrompt("Illegal move! Can only move folders within their own content type", 1.5f);
                }
                else
                {
                    // If the destination already exists, nothing moves. The hit still counts as
                    // handled, so the fallback move to the root below is skipped.
                    if (Directory.Exists(rayResult.gameObject.GetComponent<ArkenUserFolderHierarchyButton>().fullFolderPath + "/" + FolderName))
                    {
                        if (OnFoldersChanged != null)
                        {
                            OnFoldersChanged();
                        }
                        foundLegitMove = true;
                        break;
                    }
                    if ((rayResult.gameObject.GetComponent<ArkenUserFolderHierarchyButton>().fullFolderPath + "/" + FolderName).Replace('\\', '/').Contains(fullFolderPath))
                    {
                        if (OnFoldersChanged != null)
                        {
                            OnFoldersChanged();
                        }
                        PromptManager.TempPrompt("Illegal move:\nFolder can not move to a folder that contains itself!", 2.5f);
                        return;
                    }
                    proposedNewFolderPath = rayResult.gameObject.GetComponent<ArkenUserFolderHierarchyButton>().fullFolderPath + "/" + FolderName;
                    foundLegitMove = true;
                    PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
                    break;
                }

            }
        }

        // When no hit gave a move, the folder is offered a move to the root of its content type,
        // unless a folder with that name already exists there.
        if(!foundLegitMove && !Directory.Exists(rootFolder + FolderName))
        {
            proposedNewFolderPath = rootFolder + FolderName;
            PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
        }
        else if(!foundLegitMove && OnFoldersChanged != null)
        {
            OnFoldersChanged();
        }

        // The dragged row is destroyed on every path that reaches the end. Destroy is deferred to
        // the end of the frame, so the interactable reset below still runs on a live component.
        Destroy(GetComponent<LayoutElement>());
        Destroy(gameObject);
        GetComponent<ArkenButton>().interactable = true;

    }
    /// <summary>
    /// Written by OnEndDrag just before the yes/no prompt, and read by ConfirmMoveFolder when the
    /// answer comes back.
    /// </summary>
    string proposedNewFolderPath;
    /// <summary>
    /// A yes with a destination moves the whole tree and marks the new path as open.
    /// OnFoldersChanged fires whatever the answer.
    /// </summary>
    void ConfirmMoveFolder(bool confirm)
    {
        if(confirm && !string.IsNullOrEmpty(proposedNewFolderPath))
        {
            FilePathLocation.RecursiveMove(fullFolderPath, proposedNewFolderPath, fullFolderPath, "");
            FilesManager.SetFolderState(proposedNewFolderPath, true);
        }
        if(OnFoldersChanged != null)
        {
            OnFoldersChanged();
        }
        
    }

    /// <summary>
    /// If the directory has vanished, the row removes itself. Otherwise only a left-button drag on
    /// an editable folder takes effect.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if(!FilesManager.DirectoryExists(fullFolderPath))
        {
            PromptManager.TempPrompt("This directory no longer exists!", 1f);
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            Destroy(gameObject);
            return;
        }
        if (!canEdit || eventData.button != PointerEventData.InputButton.Left) {
            return;
        }

        LayoutElement element = GetComponent<LayoutElement>();
        if(element == null)
        {
            element = gameObject.AddComponent<LayoutElement>();
        }
        // ignoreLayout lets the row follow the pointer without the parent layout snapping it back.
        // Interactable is turned off while dragging.
        element.ignoreLayout = true;

        GetComponent<ArkenButton>().interactable = false;
        transform.position = InputManager.mousePosition;
        Transform searchedForCanvas = transform.parent;
        while (searchedForCanvas.GetComponent<GraphicRaycaster>() == null)
        {
            searchedForCanvas = searchedForCanvas.parent;
        }
        List<RaycastResult> rayResults = new List<RaycastResult>();
        searchedForCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), rayResults);
        // Selects the first ArkenButton under the pointer to highlight the drop target. Any
        // non-button hits found before it clear the current selection.
        foreach (RaycastResult rayResult in rayResults)
        {
            if (rayResult.gameObject == gameObject)
            {
                continue;
            }
            ArkenButton arkenButton = rayResult.gameObject.GetComponent<ArkenButton>();
            if (arkenButton != null)
            {
                arkenButton.Select();
                break;
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

    }


    #endregion
    #region 1.3: Button press override
    /// <summary>
    /// Checks that the directory still exists before the base click, so onClick, and with it
    /// ToggleFolder, never runs for a folder that has gone.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if(!FilesManager.DirectoryExists(fullFolderPath))
        {
            PromptManager.TempPrompt("This directory no longer exists!\n", 1f);
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            Destroy(gameObject);
            return;
        }
        base.OnPointerClick(eventData);
        if (!canEdit)
        {
            return;
        }
        // Only editable folders get the folder menu. Paste is offered only when the clipboard
        // holds files.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Folder options");
            menu.SetCustomButton("Create folder", new RightClickProperty("Create folder", new ContentItem("", fullFolderPath)));
            menu.AddDivider();
            menu.SetCustomButton("Rename", new RightClickProperty("rename folder", new ContentItem("", fullFolderPath)));
            menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate folder", new ContentItem("", fullFolderPath)));
            menu.SetCustomButton("Delete", new RightClickProperty("DeleteHierarchyFolder", new ContentItem(fullFolderPath)));
            if(CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                menu.AddDivider();
                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", fullFolderPath)));
            }


        }
    }
    #endregion
    #region Removing onlistener

    /// <summary>
    /// Unsubscribes from FilesManager's static events, so destroyed rows are no longer called.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        FilesManager.OnFolderDeleted -= DeleteCheck;
        FilesManager.OnFolderAdded -= FolderAdded;
        FilesManager.OnFolderRenamed -= FolderRenamed;
    }
    #endregion
}
