/*
 * Shows one folder of a file tree as a Unity UI button, lists its subfolders and files when
 * opened, and lets an editable folder be dragged onto another folder to move it on disk.
 * Initialize normalises the path and subscribes the instance to the static FilesManager events and
 * to the class-wide OnFolderSelectedInternal event; OnDestroy removes those subscriptions. Opening
 * places a separate nest object directly after the button and fills it over several frames: child
 * folder buttons first, then file buttons, each set up with this button's settings. Whether a
 * folder is open is kept by FilesManager under its path, so a rebuilt button reopens in the same
 * state. Drag, drop and right-click go through prompts and named RightClickProperty commands
 * instead of changing files directly.
 */
using MelteMex.Json.LDB;
using LevelDB.Helpers_Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each instance stands for one directory, and its subfolders are further instances of the same
/// class created in LoadAllFolders, so the whole tree grows from a single root button.
/// </summary>
public class DrasavoFolderHierarchyButton : DrasavoTextImageButton, IDragHandler, IEndDragHandler, IPointerUpHandler
{
    /// <summary>
    /// Rotated to -90 degrees on z when the folder is open and to 0 when it is closed, and tinted
    /// in DoStateTransition.
    /// </summary>
    public DrasavoUIImage folderOpenIndicator;
    /// <summary>
    /// Kept with forward slashes and a trailing slash, such as "C:/Data/Maps/", and compared by
    /// exact string in DeleteCheck, FolderRenamed and FolderSelectedInternal.
    /// </summary>
    private string fullFolderPath;
    private string folderName;
    private string rootFolder;
    /// <summary>
    /// Passed to each file button's MultiSelectable, so that files under one tree share one
    /// selection group.
    /// </summary>
    private string multiSelectGroup;
    /// <summary>
    /// Controls dragging, the folder right-click menu, pointer-up cleanup and whether file clicks
    /// report back through CheckFolder.
    /// </summary>
    private bool canEdit = true;
    /// <summary>
    /// Used for both the editable and the childrenEditable flags of every child folder, so below
    /// the first level the two flags are always equal.
    /// </summary>
    private bool canEditChildren;
    /// <summary>
    /// Set by the first click in ToggleFolder and cleared when OnFolderSelectedInternal reports
    /// another path.
    /// </summary>
    private bool selected;

    /// <summary>
    /// An empty list means no files are listed at all; LoadAllFiles only matches extensions in the
    /// form Path.GetExtension returns, with the leading dot.
    /// </summary>
    private List<string> allowableExtensions;
    private List<Type> allowableTypes;
    /// <summary>
    /// A sibling of this button, not a child, that holds the buttons listed for this folder; it is
    /// null while the folder is closed.
    /// </summary>
    private GameObject folderNest;

    /// <summary>
    /// Handed down unchanged to child folders and, except for the middle-click one, to file
    /// buttons.
    /// </summary>
    private Action<string> fileSingleClickAction;
    private Action<string> fileMiddleClickAction;
    private Action<string> fileDoubleClickAction;

    /// <summary>
    /// Raised with this folder's path when it is selected, and with any descendant's path through
    /// PassThroughFolderSelected.
    /// </summary>
    public event StringEvent OnFolderSelected;
    /// <summary>
    /// Static and shared by every instance, so one folder being selected tells all the others to
    /// deselect.
    /// </summary>
    public static event StringEvent OnFolderSelectedInternal;
    /// <summary>
    /// Raised after drag moves and move prompts so that listeners can rebuild the tree.
    /// </summary>
    public static event VoidEvent OnFoldersChanged;

    /// <summary>
    /// Form the ambience menu calls: a folder with an add button is an editable one.
    /// </summary>
    public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string root, string folderNameOverride, string msGroup, bool showFolderNames, bool addButton, bool childrenEditable = true) => Initialize(folder, extensions, allowedTypes, root, folderNameOverride, msGroup, addButton, childrenEditable);

    /// <summary>
    /// Must run once before the button is used; the click actions should be set beforehand, because
    /// opening starts LoadAllFolders, which passes them to the first child before its first yield.
    /// </summary>
    public void Initialize(string folder, List<string> extensions, List<Type> allowedTypes, string root, string folderNameOverride, string msGroup, bool editable, bool childrenEditable)
    {
        // Backslashes become forward slashes and a slash is appended, so "C:\Data\Maps" becomes
        // "C:/Data/Maps/". The folder string must not be empty, since the check reads its last
        // character.
        fullFolderPath = folder.Replace('\\', '/');
        if(fullFolderPath[fullFolderPath.Length-1] != '/')
        {
            fullFolderPath += "/";
        }
        // The trailing slash is removed before Path.GetFileName, because that call would otherwise
        // return an empty name: "C:/Data/Maps/" becomes "C:/Data/Maps", which gives "Maps".
        folderName = string.IsNullOrEmpty(folderNameOverride) ? Path.GetFileName(fullFolderPath.Substring(0, fullFolderPath.Length - 1)) : folderNameOverride;
        Text = folderName;
        // Runs as a coroutine so the width is measured after the text graphic has been laid out.
        this.StartCoroutine(SetFolderButtonWidth());
        folderOpenIndicator.transform.eulerAngles = FilesManager.FolderOpen(fullFolderPath) ? new Vector3(0, 0, -90) : new Vector3(0, 0, 0);
        allowableExtensions = extensions;
        allowableTypes = allowedTypes;
        rootFolder = root;
        onClick.AddListener(ToggleFolder);

        canEdit = editable;
        canEditChildren = childrenEditable;
        multiSelectGroup = msGroup;

        // These static subscriptions hold a reference to this instance until OnDestroy removes
        // them.
        FilesManager.OnFolderDeleted += DeleteCheck;
        FilesManager.OnFolderAdded += FolderAdded;
        FilesManager.OnFolderRenamed += FolderRenamed;

        // Restores a folder that was open before, so rebuilding the tree keeps the same folders
        // expanded.
        if (FilesManager.FolderOpen(fullFolderPath))
        {
            OpenFolder();
        }

        OnFolderSelectedInternal += FolderSelectedInternal;

        // The open arrow is hidden when nothing could ever be listed: there are no subdirectories
        // and no file extensions are allowed. Directory.GetDirectories expects the folder to
        // exist.
        if (Directory.GetDirectories(fullFolderPath).Length == 0 && allowableExtensions.Count == 0)
        {
            folderOpenIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Set by the parent in LoadAllFolders before it calls the child's Initialize.
    /// </summary>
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
        // Only passed on to child folder buttons in LoadAllFolders.
        fileMiddleClickAction = action;
    }

    /// <summary>
    /// The match is by substring, so the new folder's path containing this button's path is enough:
    /// "C:/Data/Maps/" matches "C:/Data/Maps/New/" and also any deeper new folder, so every open
    /// ancestor reloads.
    /// </summary>
    private void FolderAdded(string folder)
    {
        if (folder.Contains(fullFolderPath))
        {
            if (folderNest != null)
            {
                // Stops any load still running so two loads do not add buttons to the same nest.
                // LoadAllFolders clears the nest before it refills it.
                StopAllCoroutines();
                Debug.Log("Stopping");
                this.StartCoroutine(LoadAllFolders());
            }
            else
            {
                // A closed folder is selected and opened by the normal click path, so the new
                // subfolder becomes visible.
                ToggleFolder();
            }
        }
    }

    /// <summary>
    /// Only an exact match on the stored path changes this button. Its children and nest stay as
    /// they were; only the path and the label are replaced.
    /// </summary>
    private void FolderRenamed(string oldFolder, string newFolder)
    {
        Debug.Log("Old folder: " + oldFolder + "\nMy folder: " + fullFolderPath);

        if (oldFolder == fullFolderPath)
        {
            fullFolderPath = newFolder;
            // The label is the last segment of newFolder, which is stored exactly as it was given.
            folderName = Path.GetFileName(fullFolderPath);
            Text = folderName;
        }
    }

    /// <summary>
    /// Attached to file buttons only when this folder is editable. For file "C:/Data/Maps/a.map"
    /// the directory becomes "C:/Data/Maps/", which equals this folder's path, so files in
    /// subfolders do not match.
    /// </summary>
    private void CheckFolder(string file)
    {
        // The file's directory is given a trailing slash so it matches the form of the stored
        // path.
        if(fullFolderPath == Path.GetDirectoryName(file).Replace('\\', '/') + "/" && OnFolderSelected != null)
        {
            OnFolderSelected(fullFolderPath);
        }
    }

    /// <summary>
    /// Subscribed to every child folder's OnFolderSelected, so a selection at any depth bubbles up
    /// to the root's subscribers.
    /// </summary>
    private void PassThroughFolderSelected(string folder)
    {
        if (OnFolderSelected != null)
        {
            OnFolderSelected(folder);
        }
    }

    /// <summary>
    /// Handles the static FilesManager.OnFolderDeleted event for every live button; only the button
    /// whose path matches exactly removes itself and its nest.
    /// </summary>
    private void DeleteCheck(string folder)
    {
        // Unity's overloaded boolean test is false for a destroyed object, so a call that reaches
        // an already destroyed button does nothing.
        if (!this)
        {
            return;
        }

		if (folder == fullFolderPath)
		{
			if (folderNest != null)
			{
				Destroy(folderNest);
			}
			Destroy(gameObject);
			// Destroy only takes effect at the end of the frame, so transform is still readable
			// here, and the layout is refreshed one frame later, after the removal.
			UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
		}
	}

    /// <summary>
    /// Makes the button 100 units wider than its text graphic, keeping its height.
    /// </summary>
    private IEnumerator SetFolderButtonWidth()
    {
        yield return new WaitForEndOfFrame();
        RectTransform rectTransform = transform as RectTransform;
        rectTransform.sizeDelta = new Vector2(targetGraphic.rectTransform.sizeDelta.x + 100, rectTransform.sizeDelta.y);
    }

    public string FolderPath
    {
        get
        {
            return fullFolderPath;
        }
    }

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
    /// A case-insensitive substring test: root "C:/Data/Maps/" matches "c:/data/maps/forest/x.map".
    /// </summary>
    public bool SameRootFolder(string path)
    {
        return path.ToLower().Contains(rootFolder.ToLower());
    }

    /// <summary>
    /// Works in two phases. A click on an unselected folder only selects it and opens it if it is
    /// closed, and never closes it. Later clicks switch the open state that FilesManager keeps.
    /// </summary>
    public void ToggleFolder()
    {
        if (!selected)
        {
            selected = true;
            // The internal broadcast comes first so every other folder deselects before outside
            // listeners hear about the new selection.
            OnFolderSelectedInternal?.Invoke(fullFolderPath);
            OnFolderSelected?.Invoke(fullFolderPath);
            if (!FilesManager.FolderOpen(fullFolderPath))
            {
                // The return value of FilesManager.ToggleFolder is taken as the new open state and
                // sets the arrow rotation.
                folderOpenIndicator.transform.eulerAngles = FilesManager.ToggleFolder(fullFolderPath) ? new Vector3(0, 0, -90) : new Vector3(0, 0, 0);
                OpenFolder();
            }
            return;
        }

        folderOpenIndicator.transform.eulerAngles = FilesManager.ToggleFolder(fullFolderPath) ? new Vector3(0, 0, -90) : new Vector3(0, 0, 0);

        // The state is read back from FilesManager instead of from the arrow, so the nest always
        // follows the stored state.
        if (FilesManager.FolderOpen(fullFolderPath))
        {
            OpenFolder();
        }
        else
        {
            CloseFolder();
        }

        if (canEdit && !selected && OnFolderSelected != null)
        {
            OnFolderSelected(fullFolderPath);
        }
    }

    /// <summary>
    /// An empty path never equals a stored path, which always ends in "/", so every listening
    /// folder deselects.
    /// </summary>
    public static void DeselectAllFolders()
    {
        OnFolderSelectedInternal?.Invoke("");
    }

    /// <summary>
    /// The nest goes under the same parent at the next sibling index, so in a vertical layout its
    /// contents appear directly below this button.
    /// </summary>
    private void OpenFolder()
    {
        folderNest = Instantiate(GameObjectReference.instance.folderNest, transform.parent);
        folderNest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
        this.StartCoroutine(LoadAllFolders());
    }

    /// <summary>
    /// Adds one child folder per frame, yielding after each. Once all folders are added it starts
    /// LoadAllFiles, so files always come after subfolders in the nest.
    /// </summary>
    private IEnumerator LoadAllFolders()
    {
        // Removes the earlier buttons from the nest but keeps the object named
        // "ContentOpenIndicator".
        UIUtilities.ClearButtons(folderNest.transform, new string[] { "ContentOpenIndicator"});
        foreach (var folder in FilesManager.FoldersInDirectory(fullFolderPath))
        {
            // Folders named "logs" and "_tmp" are never shown.
            if (Path.GetFileName(folder) == "logs" || Path.GetFileName(folder) == "_tmp")
            {
                continue;
            }
            // A "Saved" folder is listed only when this folder's path contains the path that
            // FilePathLocation.ReturnPackPath returns.
            if (Path.GetFileName(folder) == "Saved" && !fullFolderPath.Contains(FilePathLocation.ReturnPackPath("","")))
            {
                continue;
            }
            GameObject folderButton = Instantiate(GameObjectReference.instance.folderButton, folderNest.transform);
            // The child gets its own highlight component, which joins this button's highlight
            // group, so this button needs a MultiMenuHighlight already attached.
            MultiMenuHighlight folderHighlight = folderButton.AddComponent<MultiMenuHighlight>();
            folderHighlight.SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
            folderHighlight.staysToggledOnMultiClick = true;
            // The click actions are set before Initialize, because the child's Initialize may open
            // it straight away and pass them further down.
            folderButton.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(fileSingleClickAction);
            folderButton.GetComponent<DrasavoFolderHierarchyButton>().SetDoubleClickAction(fileDoubleClickAction);
            folderButton.GetComponent<DrasavoFolderHierarchyButton>().SetMiddleClickAction(fileMiddleClickAction);
            // The child receives the same extensions, types, root and group, with the name taken
            // from its own path because the override is empty.
            folderButton.GetComponent<DrasavoFolderHierarchyButton>().Initialize(folder.Replace('\\', '/'), allowableExtensions, allowableTypes, rootFolder, "", multiSelectGroup, canEditChildren, canEditChildren);
            folderButton.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += PassThroughFolderSelected;
            yield return null;
        }

        UIUtilities.RefreshLayout(transform.parent as RectTransform);
        this.StartCoroutine(LoadAllFiles());
        yield break;
    }

    /// <summary>
    /// A file is listed only if its extension is allowed and the library finds content for it that
    /// is allowed, in the right location and linked to the file; any failed check skips the file
    /// without notice.
    /// </summary>
    private IEnumerator LoadAllFiles()
    {
        foreach (var file in FilesManager.FilesinDirectory(fullFolderPath))
        {
            if (allowableExtensions.Count != 0 && allowableExtensions.Contains(Path.GetExtension(file)))
            {
                ContentItem testContent = DrasavoLibraryUpgrade.GetContentForFilepath(file);
                if (testContent == null || testContent.Content == null || !DrasavoLibraryUpgrade.ContentIsAllowed(testContent.Content) || !DrasavoLibraryUpgrade.ContentInCorrectLocation(file, testContent.Content) || !DrasavoLibraryUpgrade.ContentHasAssociatedFile(file, testContent.Content))
                {
                    continue;
                }
                GameObject fileButton = Instantiate(GameObjectReference.instance.fileButton, folderNest.transform);
                // The button is wired and the loop yields a frame only when the file button's
                // Initialize returns true.
                if (fileButton.GetComponent<DrasavoFileButton>().Initialize(file, allowableTypes, canEditChildren))
                {
                    if (canEdit)
                    {
                        fileButton.GetComponent<DrasavoFileButton>().OnFileSingleClick += CheckFolder;
                    }
                    fileButton.GetComponent<DrasavoFileButton>().SetSingleClickFunction(fileSingleClickAction);
                    fileButton.GetComponent<DrasavoFileButton>().SetDoubleClickFunction(fileDoubleClickAction);
                    fileButton.GetComponent<MultiMenuHighlight>().SetButtonGroup(GetComponent<MultiMenuHighlight>().ButtonGroup);
                    // All file buttons in one tree share multiSelectGroup, so selection across
                    // folders is handled by MultiSelectable.
                    fileButton.GetComponent<MultiSelectable>().Initialize(multiSelectGroup);
                    SetRightClickProperties(fileButton, file);
                    yield return null;
                }
            }
        }

        // The refresh is delayed one frame so the last file button added is included.
        UIUtilities.RefreshLayoutOneFrameDelay(folderNest.transform as RectTransform);
    }

    /// <summary>
    /// Deselects this folder whenever a different path is broadcast. The highlight is cleared only
    /// if this folder was selected, and a broadcast of its own path changes nothing.
    /// </summary>
    private void FolderSelectedInternal(string folder)
    {
        if (folder != fullFolderPath)
        {
            if (selected)
            {
                GetComponent<MultiMenuHighlight>().ClearSelection();
            }
            selected = false;
        }
    }

    /// <summary>
    /// Stops any load still running, because it would otherwise keep writing into the nest being
    /// removed. DestroyImmediate removes the nest before the layout refresh, and clearing the field
    /// lets a later OpenFolder create a new one.
    /// </summary>
    private void CloseFolder()
    {
        StopAllCoroutines();
        Debug.Log("Stopping");
        if (folderNest != null)
        {
            DestroyImmediate(folderNest);
            folderNest = null;
        }
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    /// <summary>
    /// Picks the menu from the first of these types found in allowableTypes, checked in order:
    /// note, map, playlist, ambience preset, SFX palette. If none is found the component is added
    /// with no entries.
    /// </summary>
    private void SetRightClickProperties(GameObject button, string filePath)
    {
        GenericRightClick rightClick = button.AddComponent<GenericRightClick>();
        if (allowableTypes.Contains(typeof(DrasavoNoteUpgradeMeta)))
        {

            rightClick.AddRightClickProperty("Open", new RightClickProperty("NoteOpen", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Open in new window", new RightClickProperty("NoteOpenNewWindow", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            // Notes and maps paste into this folder; the later branches paste into their base path
            // from FilePathLocation instead.
            rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FolderPathWithSlash), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null), "Assign a hotkey to this Note"));
            rightClick.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null), null));
        }
        else if (allowableTypes.Contains(typeof(DrasavoMapMeta)))
        {
            rightClick.AddRightClickProperty("Open", new RightClickProperty("MapOpen", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("DIVIDER", null);
            rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FolderPathWithSlash), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null),"Assign a hotkey to this map"));
            rightClick.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null), null));
        }
        else if (allowableTypes.Contains(typeof(DrasavoPlaylistMeta)))
        {
            rightClick.AddRightClickProperty("Open", new RightClickProperty("PlaylistOpen", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("DIVIDER", null);
            rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            rightClick.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
            rightClick.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnPlaylistBasePath("", "")), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null), "Assign a hotkey to this playlist"));
            rightClick.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null), null));
        }
        else if (allowableTypes.Contains(typeof(DrasavoAmbiencePresetMeta)))
        {
            // Unlike the other entries, this passes the full content item from the library instead
            // of a path-only ContentItem.
            rightClick.AddRightClickProperty("Add to player", new RightClickProperty("Add ambience to player", DrasavoLibraryUpgrade.GetContentForFilepath(filePath), null));
            rightClick.AddRightClickProperty("DIVIDER", null);
            rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            rightClick.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
            rightClick.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnAmbiencePresetBasePath("", "")), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Assign hotkey (Toggle)", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null), "Assign a hotkey to toggle this ambience preset"));
            // The path is made relative by cutting off dataPath: with dataPath "D:/App" and file
            // "D:/App/Amb/rain.x" the value is "AMBON|/Amb/rain.x". The file path must be at least
            // as long as dataPath, or Substring throws.
            rightClick.AddRightClickProperty("Assign hotkey (Turn on)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to enable this ambience preset"));
            rightClick.AddRightClickProperty("Assign hotkey (Turn off)", new RightClickProperty("Assign Hotkey", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length)), "Assign a hotkey to disable this ambience preset"));
            rightClick.AddDivider();
            // The toggle variant uses the plain file path; the on and off variants use the
            // prefixed relative path described above.
            rightClick.AddRightClickProperty("Copy URI string (Toggle)", new RightClickProperty("Get URI", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Copy URI string (Turn on)", new RightClickProperty("Get URI", new ContentItem("", "AMBON|" + filePath.Substring(FilePathLocation.dataPath.Length)), null));
            rightClick.AddRightClickProperty("Copy URI string (Turn off)", new RightClickProperty("Get URI", new ContentItem("", "AMBOFF|" + filePath.Substring(FilePathLocation.dataPath.Length)), null));
        }
        else if (allowableTypes.Contains(typeof(DrasavoSFXPaletteMeta)))
        {
            rightClick.AddRightClickProperty("Open", new RightClickProperty("sfxopen", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Open in new window", new RightClickProperty("sfxopennewwindow", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("DIVIDER", null);
            rightClick.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(filePath, null), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
            rightClick.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
            rightClick.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
            rightClick.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
            rightClick.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnSFXPaletteBasePath("", "")), null));
            rightClick.AddDivider();
            rightClick.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(filePath, null), null));
            rightClick.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(filePath, null), null));
        }
    }

    /// <summary>
    /// Gives the open arrow the same state colours as the button. A non-interactable button is
    /// always shown as Disabled, and states the switch does not list leave the colour unchanged.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        // This method can be called before the indicator is assigned, so it returns early in that
        // case.
        if (folderOpenIndicator == null)
        {
            return;
        }

        bool canVisuallyTransition = interactable;

        if (!canVisuallyTransition)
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

    /// <summary>
    /// Removes the LayoutElement that OnDrag adds, so the button takes part in layout again. A
    /// non-editable folder never gets one from OnDrag, so only the base handling runs for it.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData)
    {
        if(!canEdit)
        {
            base.OnPointerUp(eventData);
            return;
        }
        Destroy(GetComponent<LayoutElement>());
        base.OnPointerUp(eventData);
    }

    /// <summary>
    /// Carries the target path from OnEndDrag to ConfirmMoveFolder, which the prompt calls later.
    /// </summary>
    private string proposedNewFolderPath;

    /// <summary>
    /// Raycasts under the pointer to find the drop target. A file button moves the folder into that
    /// file's folder, a folder button moves it into that folder, and no hit moves it to the root. A
    /// move into itself, an existing name or a different root is refused.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {

        if(!canEdit)
        {
            return;
        }

        var results = new List<RaycastResult>();

        Transform parent = transform.parent;
        // Walks up to the nearest ancestor with a GraphicRaycaster; the loop expects such an
        // ancestor to exist.
        while (parent.GetComponent<GraphicRaycaster>() == null)
        {
            parent = parent.parent;
        }
        parent.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);

        bool wasOutsideScroll = false;

        foreach (var result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }

            DrasavoFileButton otherButton = result.gameObject.GetComponent<DrasavoFileButton>();
            DrasavoFolderHierarchyButton folderButton = result.gameObject.GetComponent<DrasavoFolderHierarchyButton>();
            if (otherButton != null && !Directory.Exists(otherButton.GetFolderPath + FolderName))
            {
                // Refuses a target whose path contains this folder's own path, since that is this
                // folder or one of its descendants.
                if ((otherButton.GetFolderPath + FolderName).Replace('\\', '/').Contains(fullFolderPath))
                {
                    OnFoldersChanged?.Invoke();
                    PromptManager.TempPrompt("Illegal move:\nFolder can not move to a folder that contains itself!", 1.5f);
                    return;
                }

                proposedNewFolderPath = otherButton.GetFolderPath + FolderName;
                wasOutsideScroll = true;
                PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
                break;
            }
            else if (folderButton != null)
            {
                // Folders can only be moved between buttons of the same root, so a folder from
                // another content tree is skipped and the next hit is tried.
                if(folderButton.rootFolder != rootFolder)
                {
                    PromptManager.TempPrompt("Illegal move! Can only move folders within their own content type", 1.5f);
                    continue;
                }

                if (!Directory.Exists(folderButton.fullFolderPath + "/" + FolderName))
                {
                    if ((folderButton.fullFolderPath + "/" + FolderName).Replace('\\', '/').Contains(fullFolderPath))
                    {
                        OnFoldersChanged?.Invoke();
                        PromptManager.TempPrompt("Illegal move:\nFolder can not move to a folder that contains itself!", 2.5f);
                        return;
                    }
                    proposedNewFolderPath = folderButton.fullFolderPath + "/" + FolderName;
                    wasOutsideScroll = true;
                    PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
                }
                // Set even when a folder of that name already exists there, so a drop onto a
                // folder never falls back to the root move.
                wasOutsideScroll = true;
                break;
            }
        }

        // Reached only when no file or folder button was hit; then the folder goes to the root,
        // unless a folder of that name already exists there.
        if (!wasOutsideScroll && !Directory.Exists(rootFolder + FolderName))
        {
            proposedNewFolderPath = rootFolder + FolderName;
            PromptManager.YesNoPrompt("Are you sure you would like to move this folder to\n" + proposedNewFolderPath, ConfirmMoveFolder);
        }

        Destroy(GetComponent<LayoutElement>());
        // The dragged button is always removed, whether or not a move was proposed.
        // OnFoldersChanged then lets listeners rebuild the tree, and ConfirmMoveFolder later works
        // only from the stored fields.
        Destroy(gameObject);
        GetComponent<DrasavoButton>().interactable = true;
        OnFoldersChanged?.Invoke();
    }

    /// <summary>
    /// Moves the whole tree on disk only on confirmation and marks the new path as open so it shows
    /// expanded after the rebuild. OnFoldersChanged is raised even on cancel.
    /// </summary>
    private void ConfirmMoveFolder(bool confirm)
    {
        if(confirm && !string.IsNullOrEmpty(proposedNewFolderPath))
        {
            FilePathLocation.RecursiveMove(fullFolderPath, proposedNewFolderPath, fullFolderPath, "");
            FilesManager.SetFolderState(proposedNewFolderPath, true);
        }
        OnFoldersChanged?.Invoke();
    }


    /// <summary>
    /// Checks that the folder still exists before anything else, then lets only editable folders be
    /// dragged, and only with the left button.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!FilesManager.DirectoryExists(fullFolderPath))
        {
            PromptManager.TempPrompt("This directory no longer exists!", 1f);
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            Destroy(gameObject);
            return;
        }
        if (!canEdit || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        LayoutElement layout = GetComponent<LayoutElement>();
        if (layout == null)
        {
            layout = gameObject.AddComponent<LayoutElement>();
        }
        // ignoreLayout stops the layout group from moving the button back while it follows the
        // pointer.
        layout.ignoreLayout = true;

        GetComponent<DrasavoButton>().interactable = false;

        transform.position = InputManager.mousePosition;

        Transform parent = transform.parent;
        while (parent.GetComponent<GraphicRaycaster>() == null)
        {
            parent = parent.parent;
        }

        var results = new List<RaycastResult>();
        // Selects the first DrasavoButton under the pointer as a drop highlight. A non-button hit
        // found before it clears the selection, and the loop goes on.
        parent.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);

        foreach (var result in results)
        {
            if (result.gameObject == gameObject)
            {
                continue;
            }
            DrasavoButton button = result.gameObject.GetComponent<DrasavoButton>();
            if (button != null)
            {
                button.Select();
                return;
            }

            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {

		// A folder removed from disk outside the tree removes its own button on the first click.
		if (!FilesManager.DirectoryExists(fullFolderPath))
		{
			PromptManager.TempPrompt("This directory no longer exists!\n", 1f);
			UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
			Destroy(gameObject);
			return;
		}

		// The base handler runs for any folder that still exists; only editable folders go on to
		// the right-click menu.
		base.OnPointerClick(eventData);
        if (!canEdit)
		{
			return;
		}

		if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Folder options");
            menu.SetCustomButton("Create folder", new RightClickProperty("Create folder", new ContentItem("", fullFolderPath), null));
            menu.AddDivider();
            menu.SetCustomButton("Rename", new RightClickProperty("rename folder", new ContentItem("", fullFolderPath), null));
            menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate folder", new ContentItem("", fullFolderPath), null));
            menu.SetCustomButton("Delete", new RightClickProperty("DeleteHierarchyFolder", new ContentItem(fullFolderPath, null), null));
            // Paste appears only when the clipboard holds files.
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                menu.AddDivider();
                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", fullFolderPath), null));
            }
        }
    }

    /// <summary>
    /// Removes every static subscription made in Initialize, so the shared events no longer reach
    /// this destroyed instance.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        FilesManager.OnFolderDeleted -= DeleteCheck;
        OnFolderSelectedInternal -= FolderSelectedInternal;
        FilesManager.OnFolderAdded -= FolderAdded;
        FilesManager.OnFolderRenamed -= FolderRenamed;
    }
}
