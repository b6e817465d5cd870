/*
 * Runs a content-library browser window. It tracks a location made of creator, pack and folder,
 * draws a breadcrumb for it, and fills a content holder with folder and file buttons, either
 * listed from disk or streamed from a search. Each navigation ends in the four-argument
 * FolderChanged, which updates back/forward history, resets search state, rebuilds the breadcrumb
 * and calls Refresh; Refresh swaps the layout component in a coroutine, then LoadContent chooses
 * which listing to build. Typing or adding filters starts FindContentWithDelay instead, and its
 * results queue in foundFiles until ManualUpdate turns them into buttons. Static fields set before
 * the window opens carry a pending pick-files request across instances, and global event
 * subscriptions live from OnEnable to OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles right clicks through IPointerClickHandler, and mouse-downs forwarded by clickthrough
/// reach the same handler. SortType, OrderAscending and SetOrderBy expose and change the ordering
/// used when files are listed.
/// </summary>
public class ContentLibraryFileBrowser : MonoBehaviour, IPointerClickHandler, IOrderable
{
    /// <summary>
    /// Parent of every folder and file button. SetCorrectComponents swaps its layout component
    /// between a grid and a vertical group, and it is cleared before each listing or search.
    /// </summary>
    public Transform contentHolder;
    /// <summary>
    /// Parent of the breadcrumb buttons, which CreateFolderNavigationButtons rebuilds on each
    /// navigation.
    /// </summary>
    public Transform filePathHolder;
    /// <summary>
    /// Used as a throttle: loading loops and ManualUpdate add buttons only while its value is below
    /// 0.15, its handle spans more than half the track, or it is hidden.
    /// </summary>
    public Scrollbar contentScrollbar;
    public DrasavoInputField searchField;
    public Transform searchFilterHolder;
    public Transform suggestedSearchFilterHolder;
    /// <summary>
    /// Shown while browsing and hidden in search mode, when suggestedSearchObj is shown instead.
    /// </summary>
    public GameObject filePathNavigationObj;
    public GameObject searchFilterObj;
    public GameObject suggestedSearchObj;
    public T3CollapsibleBtn searchSectionButton;
    public DrasavoButton nextButton;
    public DrasavoButton prevButton;
    public DrasavoButton newFolderButton;
    public DrasavoButton copyBtn;
    public DrasavoButton cutBtn;
    public DrasavoButton pasteBtn;
    public DrasavoButton deleteBtn;
    /// <summary>
    /// Its sizeDelta.x sets how many breadcrumb characters fit before parts are collapsed to
    /// ".../".
    /// </summary>
    public RectTransform fileNavigationSectionWidth;

    public PassClickToOther clickthrough;

    /// <summary>
    /// The last enabled browser, which the static selection methods use to show or hide its
    /// selection widgets. OnDestroy sets it to null.
    /// </summary>
    private static ContentLibraryFileBrowser instance;
    /// <summary>
    /// Per instance so each browser makes its global event subscriptions in OnEnable only once;
    /// OnDisable clears it.
    /// </summary>
    private bool subscribed = false;

    /// <summary>
    /// The three fields encode the location. Home is folder "" with creator null; "Content Packs"
    /// or "Deleted Content" with null creator are the other roots; creator "" with pack "" is User
    /// Content; a non-empty creator with pack null lists that creator's packs; pack "" is that
    /// creator's All Packs view.
    /// </summary>
    private string currentCreator;
    private string currentFolder;
    private string currentPack;

    private int orderNo = 0;
    private bool showAsList = false;
    /// <summary>
    /// Set in OnDisable and OnDestroy so the loading coroutines stop at their next item check.
    /// </summary>
    private bool browserClosed = false;

    /// <summary>
    /// Size multipliers for the icon and list views, read from config in OnEnable and kept between
    /// 0.5 and 3 by SizeUp and SizeDown.
    /// </summary>
    private float contentSizeMultiplierIcon = 1.0f;
    private float contentSizeMultiplierList = 1.0f;

    /// <summary>
    /// Sort key and direction read by Ordered; any key other than Artist, Duration or Category
    /// sorts by name.
    /// </summary>
    private string orderBy = "Name";
    private bool orderAscending = true;

    /// <summary>
    /// One back/forward history entry, compared by value over its three strings.
    /// </summary>
    [Serializable]
    public class FolderNavigation
    {
        public string _filePath;
        public string _creator;
        public string _packName;

        public FolderNavigation(string path, string creator, string pack)
        {
            _filePath = path;
            _creator = creator;
            _packName = pack;
        }

        /// <summary>
        /// Two nulls are equal and one null is not. Otherwise all three strings must match, so a
        /// null creator differs from an empty one.
        /// </summary>
        public static bool operator ==(FolderNavigation f1, FolderNavigation f2)
        {
            if (f1 is null)
                return f2 is null;
                
            if (f2 is null) return false;

            return f1._filePath == f2._filePath && f1._packName == f2._packName && f1._creator == f2._creator;
        }

        public static bool operator !=(FolderNavigation f1, FolderNavigation f2)
        {
            return !(f1 == f2);
        }

        /// <summary>
        /// The runtime type must match exactly before the value comparison in == is used.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType() != this.GetType()) return false;

            return this == (FolderNavigation)obj;

        }
        /// <summary>
        /// Hashes the concatenation of the three parts, so entries that are equal under == get
        /// equal hashes. A null part adds nothing to the string.
        /// </summary>
        public override int GetHashCode()
        {
            return (_filePath + _packName + _creator).GetHashCode();
        }
    }
    /// <summary>
    /// Back and forward history. Awake creates them once per instance, so history survives the
    /// window being disabled and enabled again.
    /// </summary>
    Stack<FolderNavigation> prevFolders;
    Stack<FolderNavigation> nextFolders;
    /// <summary>
    /// Items that actually received a button in the current listing. OnDisable sets it to null and
    /// OnEnable recreates it.
    /// </summary>
    List<ContentItem> loadedContent;

    public DrasavoText fileSelectionActionTextText;
    public GameObject fileSelectionActionTextHolder;
    public GameObject fileSelectionButton;
    /// <summary>
    /// Pending selection request, set by PrepareFileSelectionAction. Being static, it is in place
    /// before the browser is enabled and applies to whichever instance opens next.
    /// </summary>
    static string fileSelectionActionText = null;
    static bool singleFileSelection = false;
    static System.Action<List<ContentItem>> fileSelectedAction = null;
    /// <summary>
    /// When non-empty, only content whose runtime type equals one of these types gets a button.
    /// Subclasses do not match.
    /// </summary>
    static List<Type> validContentTypes = new List<Type>();
    /// <summary>
    /// Gives each selectable item a distinct "CL0", "CL1", … id during single-file selection.
    /// PrepareFileSelectionAction resets it to 0.
    /// </summary>
    static int singleFilecontentCounter = 0;

    /// <summary>
    /// One-shot starting location. OnEnable uses it in place of the home folder, and OnDisable
    /// clears it.
    /// </summary>
    static string startingCreator = null;
    static string startingPack = null;
    static string startingFolder = null;
    public ContentLibraryShortcutPanel shortcutPanel;
    public GameObject importingHeader;
    public GameObject importingDivider;

    /// <summary>
    /// Relative paths found by the search, waiting to become buttons. Replacing the queue discards
    /// results that have not been shown yet.
    /// </summary>
    private Queue<string> foundFiles;
    private DrasavoText searchingStatusText;
    /// <summary>
    /// Static, so a type filter locked by PrepareFileSelectionAction is still there when the next
    /// browser enables and starts in search mode.
    /// </summary>
    private static List<SearchIndex.FilterPair> lockedFilters;
    private List<SearchIndex.FilterPair> suggestedFilters;

    /// <summary>
    /// OnFolderChanged passes CurrentFolderString. It fires from FolderChanged and again from
    /// LoadContent when a listing is built.
    /// </summary>
    public event VoidEvent OnOrderChanged;
    public event StringEvent OnFolderChanged;

    private void Awake()
    {
        prevFolders = new Stack<FolderNavigation>();
        nextFolders = new Stack<FolderNavigation>();

        if (lockedFilters == null) lockedFilters = new List<SearchIndex.FilterPair>();
        if (validContentTypes == null) validContentTypes = new List<Type>();

        // Routes mouse-downs from the pass-through object into OnPointerClick, which acts only on
        // the right button.
        clickthrough.MouseDownSubscribe(OnPointerClick);
    }

    private void OnEnable()
    {
        // Resets the closed flag so new loading coroutines run. The size multipliers are reread
        // because SizeUp and SizeDown persist them.
        browserClosed = false;
        instance = this;
        loadedContent = new List<ContentItem>();
        foundFiles = new Queue<string>();

        contentSizeMultiplierIcon = ConfigFileManager.GetVariable("ContentLibrarySizeIcon", 1.0f);
        contentSizeMultiplierList = ConfigFileManager.GetVariable("ContentLibrarySizeList", 1.0f);

        // The importing header and divider stay visible while the import queue has items not yet
        // completed.
        importingDivider.SetActive(FileImporter.ImportQueueCount != FileImporter.ImportQueueComplete);
        importingHeader.SetActive(FileImporter.ImportQueueCount != FileImporter.ImportQueueComplete);

        if (!string.IsNullOrEmpty(fileSelectionActionText))
        {
            fileSelectionActionTextText.Text = fileSelectionActionText;
            fileSelectionActionTextHolder.SetActive(!string.IsNullOrEmpty(fileSelectionActionText));
        }

        // Priority order: locked filters open search mode with empty text, then a starting
        // location, then home when no folder has been set. Otherwise the previous location and its
        // buttons are kept without reloading.
        if (lockedFilters.Count > 0)
        {
            ShowFilters();
            SetSearchText("");
            searchSectionButton.OpenPanel();
        }
        else if (startingFolder != null)
        {
            FolderChanged(startingFolder, startingCreator, startingPack);
            CreateFolderNavigationButtons();
        }
        else if (string.IsNullOrEmpty(currentFolder))
        {
            FolderChanged("");
            CreateFolderNavigationButtons();
        }

        // The matching removals are in OnDisable, which also clears the flag so the next OnEnable
        // subscribes again.
        if (!subscribed)
        {
            DrasavoFolderIconButton.OnFolderChanged += FolderChanged;
            FilesManager.OnFolderAdded += FolderUpdated;
            FilesManager.OnFolderContentUpdated += FolderContentUpdated;
            EverythingManager.OnUpdate += ManualUpdate;
            searchField.onValueChanged.AddListener(SetSearchText);
            searchField.OnEnterPressed += LockInSearchTerm;
            InputManager.OnHotkeyPressed += ProcessHotkey;
            InputManager.OnMouseButtonDownEvent += ExtraMouseButtonPressed;
            FileImporter.OnContentImportComplete += LoadContent;
            subscribed = true;
        }
        // Focuses the search field one frame after enabling rather than in the same frame.
        RunCoroutine.instance.Begin(ActivateSearchAfterOneFrame());

        if (!String.IsNullOrEmpty(fileSelectionActionText)) {
            fileSelectionButton.SetActive(true);
        }

    }
    /// <summary>
    /// Call before the window is enabled. Note the argument order (creator, pack, folder), which
    /// differs from FolderChanged's order (folder, creator, pack).
    /// </summary>
    public static void SetStartingFolder(string creator, string pack, string folder)
    {
        startingCreator = creator;
        startingPack = pack;
        startingFolder = folder;
    }

    IEnumerator ActivateSearchAfterOneFrame()
    {
        yield return null;
        searchField.ActivateInputField();
    }

    /// <summary>
    /// Removes every subscription made in OnEnable, plus any pending reindex callback. It also
    /// drops the starting location, so reopening resumes the last folder and history instead.
    /// </summary>
    private void OnDisable()
    {
        browserClosed = true;
        DrasavoFolderIconButton.OnFolderChanged -= FolderChanged;
        FilesManager.OnFolderAdded -= FolderUpdated;
        FilesManager.OnFolderContentUpdated -= FolderContentUpdated;
        EverythingManager.OnUpdate -= ManualUpdate;
        searchField.OnEnterPressed -= LockInSearchTerm;
        searchField.onValueChanged.RemoveListener(SetSearchText);
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        InputManager.OnMouseButtonDownEvent -= ExtraMouseButtonPressed;
        FileImporter.OnContentImportComplete -= LoadContent;

        IndexFunctionsManager.OnIndexComplete -= RefreshAfterIndex;
        loadedContent = null;
        subscribed = false;
        startingCreator = null;
        startingPack = null;
        startingFolder = null;
        StopAllCoroutines();
    }

    /// <summary>
    /// Ends the pending request's callback, prompt and type restriction. lockedFilters and
    /// singleFileSelection are left as they are.
    /// </summary>
    private void OnDestroy()
    {
        browserClosed = true;
        validContentTypes = new List<Type>();
        fileSelectedAction = null;
        fileSelectionActionText = null;
        instance = null;
        StopAllCoroutines();
    }

    /// <summary>
    /// Hotkey names that do not match a case are ignored. Home is folder "" with null creator and
    /// pack.
    /// </summary>
    void ProcessHotkey(string hotkey)
    {
        switch (hotkey)
        {
            case "Up one folder":
                GoUpOneFolder();
                break;
            case "Back one folder":
                GoToPreviousFolder();
                break;
            case "Forward one folder":
                GoToNextFolder();
                break;
            case "Return to Home folder":
                FolderChanged("", null, null);
                break;
        }
    }

    /// <summary>
    /// Unsubscribes after handling a command, so one menu yields at most one action. RCMenuClosed
    /// also unsubscribes when the menu closes without a choice.
    /// </summary>
    void ProcessRightClick(RightClickProperty prop)
    {
        switch (prop.Command)
        {
            case "Refresh":
                Refresh();
                break;
            case "Reindex":
                CallReindex(prop);
                break;
        }

        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// Mouse buttons 3 and 4 map to back and forward history. Any other button is ignored.
    /// </summary>
    void ExtraMouseButtonPressed(int btn)
    {
        if (btn == 3) GoToPreviousFolder();
        if (btn == 4) GoToNextFolder();
    }

    /// <summary>
    /// Sets up a pick-files request before the browser opens. When searchFieldType is given,
    /// lockedFilters is replaced by one "type" filter so OnEnable opens in search mode; otherwise
    /// the existing filters are kept. If a browser already exists, its selection widgets are shown
    /// immediately.
    /// </summary>
    public static void PrepareFileSelectionAction(string text, bool singleFile, System.Action<List<ContentItem>> fileAction, List<Type> validContent, string searchFieldType = null)
    {
        fileSelectionActionText = text;
        fileSelectedAction = fileAction;
        validContentTypes = validContent;
        singleFileSelection = singleFile;
        singleFilecontentCounter = 0;
        if (!string.IsNullOrEmpty(searchFieldType))
        {
            lockedFilters = new List<SearchIndex.FilterPair>();
            lockedFilters.Add(new SearchIndex.FilterPair("type", searchFieldType));
        }
        if (instance != null)
        {
            instance.fileSelectionActionTextHolder.SetActive(true);
            instance.fileSelectionButton.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the whole request, including locked filters. The existing browser's window is closed
    /// through the DrasavoWindowUI on the same object unless closePanelAfter is false.
    /// </summary>
    public static void FileSelectionSelected(bool closePanelAfter = true)
    {
        fileSelectedAction = null;
        fileSelectionActionText = null;
        validContentTypes = new List<Type>();
        singleFileSelection = false;
        lockedFilters = new List<SearchIndex.FilterPair>();
        if (instance != null)
        {
            instance.fileSelectionActionTextHolder.SetActive(false);
            instance.fileSelectionButton.SetActive(false);

            if (closePanelAfter) instance.GetComponent<DrasavoWindowUI>().CloseWindow();
        }
    }

    /// <summary>
    /// Collects the content behind every current selection and passes it to the pending callback,
    /// then clears the request and closes the window. fileSelectedAction must already be set.
    /// </summary>
    public void SelectContent()
    {
        List<ContentItem> selected = new List<ContentItem>();
        foreach(MultiSelectable content in FileSelection.SelectedContent)
        {
            selected.Add(content.GetContentItemOfSelectedContent);
        }
        fileSelectedAction(selected);
        FileSelectionSelected(true);
    }

    /// <summary>
    /// Computes the parent location. "Maps/Town" goes to "Maps"; a creator's pack list goes to
    /// "Content Packs"; a top-level folder inside a creator or pack goes to that creator's or
    /// pack's root; a pack root goes to the creator's pack list; everything else, including User
    /// Content's root and the other roots, goes home.
    /// </summary>
    public void GoUpOneFolder()
    {
        // Already at home (or nothing loaded yet), so there is nothing above.
        if (currentFolder == null || (currentFolder == "" && currentCreator == null && currentPack == null))
            return;
        // Logs the location before moving.
        Debug.Log("Values: " + currentCreator + " -- " + currentPack + " -- " +currentFolder);
        if (currentFolder.IndexOf('/') != -1)
        {
            FolderChanged(currentFolder.Substring(0, currentFolder.LastIndexOf('/')));
        }
        else if (currentCreator != null && currentPack == null)
        {
            FolderChanged("Content Packs", null, null);
        }
        else if (currentCreator != null && currentFolder != "")
        {
            FolderChanged("");
        }
        else if (currentPack != null && currentCreator != null && currentCreator != "" && currentFolder == "")
        {
            FolderChanged("", currentCreator, null);
        }
        else FolderChanged("", null, null);
    }

    /// <summary>
    /// Moves the current location onto the forward stack and reloads the popped one. Passing
    /// selectedDirectly false stops FolderChanged from pushing history or clearing the forward
    /// stack again.
    /// </summary>
    public void GoToPreviousFolder()
    {
        if (prevFolders.Count == 0) return;
        nextFolders.Push(new FolderNavigation(currentFolder, currentCreator, currentPack));
        FolderNavigation path = prevFolders.Pop();
        string folder = path._filePath;
        string creator = path._creator;
        string pack = path._packName;
        currentCreator = creator;
        currentPack = pack;
        FolderChanged(folder, currentCreator, currentPack, false);

    }

    /// <summary>
    /// Mirror of GoToPreviousFolder: the current location goes back onto the previous stack and the
    /// next entry is loaded without further history changes.
    /// </summary>
    public void GoToNextFolder()
    {
        if (nextFolders.Count == 0) return;
        prevFolders.Push(new FolderNavigation(currentFolder, currentCreator, currentPack));
        FolderNavigation path = nextFolders.Pop();
        string folder = path._filePath;
        string creator = path._creator;
        string pack = path._packName;
        currentCreator = creator;
        currentPack = pack;
        FolderChanged(folder, currentCreator, currentPack, false);
    }

    /// <summary>
    /// Changes the folder but keeps the current creator and pack.
    /// </summary>
    void FolderChanged(string folder)
    {
        FolderChanged(folder, currentCreator, currentPack);
    }

    void FolderChanged(string folder, string creator, string pack)
    {
        FolderChanged(folder, creator, pack, true);
    }

    /// <summary>
    /// Public entry point for other components. It records history as a direct navigation.
    /// </summary>
    public void FolderChangedExternal(string folder, string creator, string pack)
    {
        FolderChanged(folder, creator, pack);
    }

    /// <summary>
    /// Every navigation ends here. Search state is reset first, so moving anywhere leaves search
    /// mode.
    /// </summary>
    void FolderChanged(string folder, string creator, string pack, bool selectedDirectly)
    {
        Debug.Log("Folder changed: " + folder);

        searchField.ClearField();
        lockedFilters = new List<SearchIndex.FilterPair>();
        foundFiles = new Queue<string>();
        ShowFilters();

        // History is only written when the target differs from the current location. The forward
        // stack is cleared only when leaving a non-empty folder, or an empty one with a null
        // creator. No entry is pushed when currentFolder is still null, which is the first
        // navigation after startup.
        if (selectedDirectly)
        {
            if (currentFolder != folder || currentPack != pack || currentCreator != creator)
            {
                if (String.IsNullOrEmpty(currentFolder) && currentCreator != null)
                    prevFolders.Push(new FolderNavigation(currentFolder, currentCreator, currentPack));
                else if (currentFolder != null)
                {
                    prevFolders.Push(new FolderNavigation(currentFolder, currentCreator, currentPack));
                    nextFolders = new Stack<FolderNavigation>();
                }
            }
        }
        // Button states use the stacks after the push above.
        nextButton.interactable = nextFolders.Count != 0;
        prevButton.interactable = prevFolders.Count != 0;

        currentFolder = folder;
        currentCreator = creator;
        currentPack = pack;

        // Selections would point at buttons that Refresh is about to destroy, so they are cleared.
        FileSelection.FullDeselect();
        
        CreateFolderNavigationButtons();
        Refresh();
        if (OnFolderChanged != null) OnFolderChanged(CurrentFolderString);
    }

    /// <summary>
    /// Home holds three roots. User Content is encoded as an empty folder, creator and pack.
    /// </summary>
    void LoadBaseFolders()
    {
        CreateFolderButton("Content Packs", null, null, "Content Packs");
        CreateFolderButton("", "", "", "User Content");
        CreateFolderButton("Deleted Content", null, null, "Deleted Content");
    }

    /// <summary>
    /// One button per known creator, each opening that creator's pack list.
    /// </summary>
    void LoadCreators()
    {
        foreach(string creator in DrasavoLibraryUpgrade.AllCreators)
        {
            CreateFolderButton("", creator, null, creator);
        }
    }

    /// <summary>
    /// The "All Packs" entry uses pack "", which LoadContentOverTime treats as a combined view of
    /// the creator's folders. It is followed by one button per pack whose creator matches.
    /// </summary>
    void LoadPacks()
    {
        CreateFolderButton("", currentCreator, "", "All Packs");

        foreach(DrasavoPackMeta meta in DrasavoLibraryUpgrade.AllPacks(false))
        {
            if (meta.Creator == currentCreator)
                CreateFolderButton("", currentCreator, meta.Name, meta.Name);
        }
    }

    /// <summary>
    /// Matches by substring, so a current folder of "" reloads on any folder addition. The location
    /// is unchanged, so no history entry is added, but any active search is cleared.
    /// </summary>
    void FolderUpdated(string folder)
    {
        if (currentFolder != null && folder.Contains(currentFolder))
        {
            FolderChanged(currentFolder);
        }
    }

    /// <summary>
    /// Refreshes only when the updated folder equals this location's pack path plus folder and a
    /// trailing slash.
    /// </summary>
    void FolderContentUpdated(string folder)
    {
        Debug.Log(folder + "\n" + FilePathLocation.ReturnPackPath(currentCreator, currentPack) + currentFolder);
        if (FilePathLocation.ReturnPackPath(currentCreator, currentPack) + currentFolder + "/" == folder)
            Refresh();
    }

    /// <summary>
    /// The data is the four strings built in OnPointerClick: creator, pack, folder, and "1" to
    /// include subfolders. RefreshAfterIndex removes itself after the first completion.
    /// </summary>
    void CallReindex(RightClickProperty p)
    {
        string[] vals = p.Data.As<string[]>();
        IndexFunctionsManager.OnIndexComplete += RefreshAfterIndex;
        IndexFunctionsManager.instance.PartialIndexRebuild(vals[0], vals[1], vals[2], vals[3] == "1");
    }

    void RefreshAfterIndex()
    {
        IndexFunctionsManager.OnIndexComplete -= RefreshAfterIndex;
        Refresh();
    }

    /// <summary>
    /// Stopping all coroutines cancels any folder load or search still running before the view is
    /// rebuilt in browse mode.
    /// </summary>
    public void Refresh()
    {
        if (gameObject == null) return;
        StopAllCoroutines();
        filePathNavigationObj.SetActive(true);
        suggestedSearchObj.SetActive(false);
        searchFilterObj.SetActive(false);

        // Copy, cut, paste and delete follow CurrentFilesEditable for the new location.
        SetFileFunctionButtonState();

        StartCoroutine(SetCorrectComponents(true));
    }

    /// <summary>
    /// Resizes list-view buttons in place without reloading. Icon view is resized through the grid
    /// sizes set in SetCorrectComponents. Coroutines are not stopped, so a running load continues.
    /// </summary>
    void RefreshLayoutOnly()
    {
        if (showAsList)
        {
            foreach (DrasavoBaseMetaViewer content in contentHolder.GetComponentsInChildren<DrasavoBaseMetaViewer>())
            {
                content.UpdateSize(contentSizeMultiplierList);
            }

            foreach (DrasavoFolderIconButton folder in contentHolder.GetComponentsInChildren<DrasavoFolderIconButton>())
            {
                folder.UpdateSize(contentSizeMultiplierList);
            }
        }
        StartCoroutine(SetCorrectComponents(false));
    }

    public void SetIconView()
    {
        showAsList = false;
        Refresh();
    }

    public void SetListView()
    {
        showAsList = true;
        Refresh();
    }

    /// <summary>
    /// Steps the active view's multiplier by 0.1 within 0.5 to 3 and saves it. For example, 2.95
    /// would become 3.0 after clamping.
    /// </summary>
    public void SizeUp()
    {
        if (showAsList)
        {
            contentSizeMultiplierList = Mathf.Clamp(contentSizeMultiplierList + 0.1f, 0.5f, 3f);
            ConfigFileManager.SetConfigVariable("ContentLibrarySizeList", contentSizeMultiplierList);
        }
        else
        {
            contentSizeMultiplierIcon = Mathf.Clamp(contentSizeMultiplierIcon + 0.1f, 0.5f, 3f);
            ConfigFileManager.SetConfigVariable("ContentLibrarySizeIcon", contentSizeMultiplierIcon);
        }
        RefreshLayoutOnly();
    }

    /// <summary>
    /// Same as SizeUp in the other direction. For example, 0.55 clamps to 0.5.
    /// </summary>
    public void SizeDown()
    {
        if (showAsList)
        {
            contentSizeMultiplierList = Mathf.Clamp(contentSizeMultiplierList - 0.1f, 0.5f, 3f);
            ConfigFileManager.SetConfigVariable("ContentLibrarySizeList", contentSizeMultiplierList);
        }
        else
        {
            contentSizeMultiplierIcon = Mathf.Clamp(contentSizeMultiplierIcon - 0.1f, 0.5f, 3f);
            ConfigFileManager.SetConfigVariable("ContentLibrarySizeIcon", contentSizeMultiplierIcon);
        }
        RefreshLayoutOnly();
    }

    /// <summary>
    /// Puts the right layout component on contentHolder for the current view, then either loads
    /// content or only relays out.
    /// </summary>
    IEnumerator SetCorrectComponents(bool fullRefresh)
    {
        if (showAsList)
        {
            if (contentHolder.GetComponent<DrasavoGridLayout>() != null)
                Destroy(contentHolder.GetComponent<DrasavoGridLayout>());
            if (contentHolder.GetComponent<VerticalLayoutGroup>() != null && contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
                Destroy(contentHolder.GetComponent<VerticalLayoutGroup>());
            // Destroy takes effect at the end of the frame, so the new component is fetched or
            // added one frame later.
            yield return null;
            DrasavoVerticalLayoutGroup avlg = contentHolder.GetComponent<DrasavoVerticalLayoutGroup>();
            if (avlg == null)
                avlg = contentHolder.gameObject.AddComponent<DrasavoVerticalLayoutGroup>();
            // List rows keep their own size, and their height scale is respected.
            avlg.padding = new RectOffset(65, 70, 10, 100);
            avlg.spacing = 0;
            avlg.childControlHeight = false;
            avlg.childControlWidth = false;
            avlg.childScaleHeight = true;
        }
        else
        {
            if (contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() != null)
                Destroy(contentHolder.GetComponent<DrasavoVerticalLayoutGroup>());
            if (contentHolder.GetComponent<VerticalLayoutGroup>() != null && contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
                Destroy(contentHolder.GetComponent<VerticalLayoutGroup>());
            yield return null;
            DrasavoGridLayout avlg = contentHolder.GetComponent<DrasavoGridLayout>();
            if (avlg == null)
                avlg = contentHolder.gameObject.AddComponent<DrasavoGridLayout>();
            avlg.padding = new RectOffset(65, 70, 10, 100);
            avlg.SetStartPadding(new RectOffset(65, 70, 10, 100));
            // The first size is 360 scaled by the icon multiplier. For example, 1.2 gives 432 by
            // 432.
            avlg.SetStartSizes(new Vector2(360 * contentSizeMultiplierIcon, 360 * contentSizeMultiplierIcon), new Vector2(75, 150));
        }
        // A full refresh rebuilds the listing. A layout-only refresh just recomputes positions.
        if (fullRefresh)
        {
            LoadContent();
        }
        else
        {
            UIUtilities.RefreshLayout(contentHolder as RectTransform);
        }
    }

    public List<ContentItem> LoadedContent
    {
        get { return loadedContent; }
    }
    /// <summary>
    /// For example, User Content's Audio folder gives "FOLDER|Audio||" and home gives
    /// "FOLDER||?|?", with "?" standing for a null creator or pack.
    /// </summary>
    public string CurrentFolderString
    {
        get { return "FOLDER|" + currentFolder + "|" + (currentCreator == null ? "?" : currentCreator) + "|" + (currentPack == null ? "?" : currentPack) ;  }
    }

    public string CurrentFolderOnly
    {
        get { return currentFolder; }
    }

    void SetFileFunctionButtonState()
    {
        copyBtn.interactable = CurrentFilesEditable;
        cutBtn.interactable = CurrentFilesEditable;
        pasteBtn.interactable = CurrentFilesEditable;
        deleteBtn.interactable = CurrentFilesEditable;
    }

    /// <summary>
    /// Copy, cut and delete run through RightClickButton2 as if chosen from a menu, acting on the
    /// current selection.
    /// </summary>
    public void CopySelectedFiles()
    {
        RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("copyfiles"));
    }

    public void CutSelectedFiles()
    {
        RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("cutfiles"));
    }

    /// <summary>
    /// Pastes into this location's pack path plus folder and a trailing slash.
    /// </summary>
    public void PasteSelectedFiles()
    {
        CopyPasteManager.PasteFiles(FilePathLocation.ReturnPackPath(currentCreator, currentPack) + currentFolder + "/");
    }

    public void DeleteSelectedFiles()
    {
        RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("deleteselected"));
    }

    /// <summary>
    /// With no text and no locked filters, this returns to browsing. Otherwise it runs a search and
    /// shows suggestions once the text is at least two characters. A single character, or an empty
    /// field with filters, searches without new suggestions.
    /// </summary>
    public void SetSearchText(string value)
    {
        ClearFoundFiles();
        if (String.IsNullOrEmpty(value) && lockedFilters.Count == 0)
        {
            // The breadcrumb splits currentFolder, so it must not be null.
            if (currentFolder == null)
                currentFolder = "";
            UIUtilities.RefreshLayoutOneFrameDelay(contentHolder as RectTransform);
            CreateFolderNavigationButtons();
            Refresh();
            return;
        }
        
        if (value.Length > 1)
        {
            StartCoroutine(FindContentWithDelay());
            suggestedFilters = SearchIndex.SuggestedSearch(value, lockedFilters);
            ShowSuggestedFilters();

        }
        else StartCoroutine(FindContentWithDelay());
    }

    /// <summary>
    /// Drops queued results, deselects, cancels every running load or search coroutine, and clears
    /// the content buttons.
    /// </summary>
    void ClearFoundFiles()
    {
        foundFiles = new Queue<string>();
        FileSelection.FullDeselect();
        Debug.Log("Stopping all coroutines!");
        StopAllCoroutines();
        UIUtilities.ClearButtons(contentHolder);
    }

    public void LockInSearchTerm()
    {
        LockInSearchTerm(searchField.text);
    }

    /// <summary>
    /// Turns the typed term into a locked filter (ignored if none results) and empties the field
    /// without firing onValueChanged. It also resets suggestions and redraws the filter row.
    /// </summary>
    public void LockInSearchTerm(string value)
    {
        if (string.IsNullOrEmpty(value)) return;
        SearchIndex.FilterPair pair = SearchIndex.GetFilterPairForSearchTerm(value);
        if (pair != null)
            lockedFilters.Add(pair);
        searchField.SetTextWithoutNotify("");
        searchField.ActivateInputField();
        suggestedFilters = new List<SearchIndex.FilterPair>();
        ShowSuggestedFilters();
        ShowFilters();
    }

    /// <summary>
    /// Recreates one button per locked filter. The filter row is shown only when at least one
    /// exists.
    /// </summary>
    void ShowFilters()
    {
        Debug.Log("No of filters: " + lockedFilters.Count);
        UIUtilities.ClearButtons(searchFilterHolder, new string[] { "ActiveTagsHeader" });
        searchFilterObj.SetActive(lockedFilters.Count > 0);
        foreach (SearchIndex.FilterPair filter in lockedFilters)
            CreateFilterButton(filter);
    }

    void ShowSuggestedFilters()
    {
        UIUtilities.ClearButtons(suggestedSearchFilterHolder, new string[] { "SuggestedText" });
        foreach (SearchIndex.FilterPair filter in suggestedFilters)
            CreateSuggestedFilterButton(filter);
    }

    /// <summary>
    /// Locks the chosen suggestion, clears the field and suggestions, and restarts the search with
    /// the new filter set.
    /// </summary>
    public void AddSuggestedFilter(SearchIndex.FilterPair filter)
    {
        lockedFilters.Add(filter);
        searchField.SetTextWithoutNotify("");
        ShowFilters();
        suggestedFilters = new List<SearchIndex.FilterPair>();
        ShowSuggestedFilters();
        ClearFoundFiles();
        StartCoroutine(FindContentWithDelay());
    }

    /// <summary>
    /// While filters remain, the search reruns. Removing the last one falls back to SetSearchText
    /// with the field's text, which returns to browsing if the field is empty.
    /// </summary>
    public void RemoveFilter(SearchIndex.FilterPair filter)
    {
        lockedFilters.Remove(filter);
        if (lockedFilters.Count > 0)
        {
            ClearFoundFiles();
            StartCoroutine(FindContentWithDelay());
            return;
        }
        SetSearchText(searchField.text);
    }

    /// <summary>
    /// Each filter button is given this browser along with its filter.
    /// </summary>
    void CreateFilterButton(SearchIndex.FilterPair filter)
    {
        GameObject filterButton = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/SearchFilterBtn"), searchFilterHolder) as GameObject;
        filterButton.GetComponent<SearchFilterBtn>().Initialize(filter, this);
    }

    void CreateSuggestedFilterButton(SearchIndex.FilterPair filter)
    {
        GameObject filterButton = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/SuggestedSearchFilterBtn"), suggestedSearchFilterHolder) as GameObject;
        filterButton.GetComponent<SuggestedSearchFilterBtn>().Initialize(filter, this);
    }

    /// <summary>
    /// Waits for the layout swap, switches the panels to search mode and waits two more frames. It
    /// then searches with the locked filters plus a filter for any text still in the field. Results
    /// arrive through AddSearchResult.
    /// </summary>
    IEnumerator FindContentWithDelay()
    {
        yield return StartCoroutine(SetCorrectComponents(false));

        filePathNavigationObj.SetActive(false);
        suggestedSearchObj.SetActive(true);
        searchFilterObj.SetActive(lockedFilters.Count > 0);

        yield return null;
        yield return null;

        List < SearchIndex.FilterPair > filters = new List<SearchIndex.FilterPair>();
        foreach (var filter in lockedFilters) filters.Add(filter);
        if (!string.IsNullOrEmpty(searchField.text))
            filters.Add(SearchIndex.GetFilterPairForSearchTerm(searchField.text));

        Debug.Log("Starting search!");
        SearchIndex.StartSearch(filters, AddSearchResult);
    }

    /// <summary>
    /// Only enqueues, so buttons are created at ManualUpdate's pace.
    /// </summary>
    void AddSearchResult(string file)
    {
        foundFiles.Enqueue(file);
    }

    /// <summary>
    /// Creates at most one search result button per update tick, and only under the same scroll
    /// condition the loading loops wait for. List or icon style follows the current view.
    /// </summary>
    void ManualUpdate()
    {
        if (foundFiles.Count > 0)
            if (contentScrollbar.value < 0.15f || contentScrollbar.size > 0.5f || !contentScrollbar.gameObject.activeInHierarchy)
            {
                if (showAsList)
                    CreateFileListButton(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(foundFiles.Dequeue()));
                else
                    CreateFileIconButton(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(foundFiles.Dequeue()));
            }
    }

    /// <summary>
    /// Rebuilds the breadcrumb one frame later, and only once a folder is set.
    /// </summary>
    public void RefreshFolderNavigation()
    {
        if (currentFolder != null) StartCoroutine(CreateFolderNavigationButtonsOneFrameDelay());
    }

    IEnumerator CreateFolderNavigationButtonsOneFrameDelay()
    {
        yield return null;
        CreateFolderNavigationButtons();
    }

    /// <summary>
    /// Builds the breadcrumb: Home, then either User Content or Content Packs, creator and pack,
    /// then one button per folder segment. Characters are counted against a budget, and parts are
    /// dropped in a fixed order when it is exceeded.
    /// </summary>
    void CreateFolderNavigationButtons()
    {
        UIUtilities.ClearButtons(filePathHolder);

        string[] folders = currentFolder.Split('/');
        string currentFolderForPath = "";

        // The numbers added to characterCount are the label lengths. "Home/" is 5, "User Content/"
        // is 13, "Content Packs/" is 14, "All Packs/" is 10, and a name adds its length plus one
        // for the slash.
        CreateFilePathButton("", null, null, "Home/");
        int characterCount = 5;
        GameObject creatorButton = null;
        GameObject packButton = null;
        if (currentCreator != null)
        {
            if (currentCreator == "")
            {
                CreateFilePathButton("", "", "", "User Content/");
                characterCount += 13;
            }
            else
            {
                CreateFilePathButton("Content Packs", null, null, "Content Packs/");
                characterCount += 14;
                creatorButton = CreateFilePathButton("", currentCreator, null, currentCreator + "/");
                characterCount += currentCreator.Length + 1;

                if (currentPack != null)
                {
                    packButton = CreateFilePathButton("", currentCreator, currentPack, currentPack == "" ? "All Packs/" : currentPack + "/");
                    characterCount += currentPack == "" ? 10 : currentPack.Length + 1;
                }
            }
        }

        // The budget is one character per 28 units of width, minus 4. For example, a width of 700
        // gives 25 − 4 = 21.
        int width = Mathf.FloorToInt(fileNavigationSectionWidth.sizeDelta.x);

        int widthForText = 28;

        int maxCharactesr = (width / widthForText)-4;

        int currentFolderTextLegth = currentFolder.Length;
        characterCount += currentFolderTextLegth;

        int remainder = maxCharactesr - characterCount;
        int skippedFolderCount = 0;

        bool allAreSkipped = false;

        // Over budget, the creator button goes first, then the pack button. Example: creator
        // "Abc", pack "P", folder "Maps/Town" counts 5+14+4+2+9 = 34, so remainder is −13.
        // Dropping the creator gives −9 and dropping the pack gives −7.
        if (remainder < 0)
        {
            // This runs only when remainder is negative; a creator-less path whose folder is
            // longer than the budget adds nothing here.
            remainder += currentCreator == null ? 0 : (currentCreator.Length + 1);
            Destroy(creatorButton);
        }

        if (remainder < 0)
        {
            remainder += currentPack == null ? 0 : currentPack == "" ? 10 : currentPack.Length + 1;
            allAreSkipped = true;
            Destroy(packButton);
        }

        // Leading segments are then hidden until the remainder turns positive. Continuing the
        // example, "Maps" brings −7 to −3 and "Town" brings it to 1, so two segments are counted
        // as skipped.
        if (remainder < 0)
        {
            allAreSkipped = true;
            for (int i = 0; i < folders.Length; i++)
            {
                skippedFolderCount += 1;
                remainder += folders[i].Length;
                if (remainder > 0)
                    break;
            }
        }

        // A ".../" label marks that something was hidden.
        if ((skippedFolderCount > 0 )|| allAreSkipped)
        {
            GameObject skippedFolders = Instantiate(GameObjectReference.instance.drasavoText, filePathHolder);
            skippedFolders.GetComponent<DrasavoText>().selectedTextSize = 2;
            skippedFolders.GetComponent<DrasavoText>().Text = ".../";
        }


        // Skipped segments still extend the path, and the last segment is always shown. In the
        // example, "Maps" is folded in and one button for "Maps/Town" remains. Empty segments,
        // such as the single one from folder "", make no button.
        for (int i = 0; i < folders.Length; i++)
        {
            if (folders[i].Length <= 0) continue;

            currentFolderForPath += folders[i];
            if (skippedFolderCount > 0 && i != folders.Length-1)
            {
                skippedFolderCount -= 1;
                currentFolderForPath += "/";
                continue;
            }

            CreateFilePathButton(currentFolderForPath, currentCreator, currentPack, "");
            currentFolderForPath += "/";
        }

        // Rebuilds layouts from the breadcrumb holder upward so the new buttons are measured in
        // this frame.
        for (RectTransform r = filePathHolder as RectTransform; r.parent != null; r = r.parent as RectTransform)
        {
            if (r.parent.GetComponent<RectTransform>() == null) break; //Check if canvas
            LayoutRebuilder.ForceRebuildLayoutImmediate(r);
        }
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Adds the navigation component at runtime and wires its selection back into FolderChanged.
    /// The button is returned so the creator and pack buttons can be destroyed when space runs out.
    /// </summary>
    GameObject CreateFilePathButton(string folder, string creator, string pack, string folderName="")
    {
        GameObject btn = Instantiate(GameObjectReference.instance.drasavoTextButton, filePathHolder);
        btn.GetComponent<TextButton>().SetTextSizeType(2);
        btn.AddComponent<FolderNavigationButton>().Initialize(folder, creator, pack, folderName);
        btn.GetComponent<FolderNavigationButton>().OnFolderSelected += FolderChanged;
        return btn;
    }

    public void ReturnToRoot()
    {

    }

    /// <summary>
    /// Chooses the listing from the location: the home roots, the creator list, a creator's packs,
    /// deleted content, or a folder inside a pack, User Content or All Packs. Other combinations
    /// produce no buttons. Any running load is stopped first.
    /// </summary>
    void LoadContent()
    {
        StopAllCoroutines();
        orderNo = 0;

        UIUtilities.ClearButtons(contentHolder);

        loadedContent = new List<ContentItem>();
        if (currentFolder == "" && currentCreator == null)
        {
            Debug.Log("Loading base folders");
            LoadBaseFolders();
        }
        else if (currentFolder == "Content Packs" && currentCreator == null)
        {
            Debug.Log("Loading creator folders");
            LoadCreators();
        }
        else if (currentCreator != null && currentCreator != "" && currentPack == null)
        {
            Debug.Log("Loading pack folders");
            LoadPacks();
        }
        else if (currentCreator == null && currentPack == null && currentFolder == "Deleted Content")
        {
            StartCoroutine(LoadDeletedContentOverTime());
        }
        else if (currentCreator != null && currentPack != null)
        {
            StartCoroutine(LoadContentOverTime());
        }

        // Folders can only be created where CanCreateFolder allows. Elsewhere the button is
        // disabled and its tooltip says why.
        newFolderButton.interactable = CanCreateFolder;
        newFolderButton.GetComponent<TooltipTextObject>().SetHighlightText(CanCreateFolder ? "" : "You can not create a folder here");
        if (OnFolderChanged != null) OnFolderChanged(CurrentFolderString);
    }

    /// <summary>
    /// Lists metadata files from the deleted-content path. A frame is yielded only after a button
    /// is actually created, so filtered items cost no frame.
    /// </summary>
    IEnumerator LoadDeletedContentOverTime()
    {
        foreach(string filepath in FilesManager.FilesinDirectory(FilePathLocation.deletePath, "*.rwmeta"))
        {
            if (showAsList)
            {
                if (CreateFileListButton(DrasavoLibraryUpgrade.GetContentForFilepath(filepath, false)))
                    yield return null;
            }
            else
            {
                if (CreateFileIconButton(DrasavoLibraryUpgrade.GetContentForFilepath(filepath, false)))
                    yield return null;
            }
        }
    }

    /// <summary>
    /// Lists subfolders first in string order, then files sorted by Ordered. Each folder and file
    /// step waits while the scroll throttle holds and stops if the browser closes.
    /// </summary>
    IEnumerator LoadContentOverTime()
    {
        // Pack "" is the All Packs view, which combines the creator's folders across packs. A
        // folder named "Saved" is skipped.
        if (currentPack == "")
        {
            foreach (string folder in FilesManager.FoldersInCombinedCreatorDirectory(currentCreator, "", currentFolder).OrderBy(x => x))
            {
                if (folder == "Saved") continue;
                if (browserClosed) yield break;

                while (contentScrollbar.value > 0.15f && contentScrollbar.size < 0.5f && contentScrollbar.gameObject.activeInHierarchy)
                    yield return null;

                // In User Content every folder is shown. For other creators, only folders that
                // contain content are shown.
                if (currentCreator == "")
                {
                    CreateFolderButton(folder.Replace('\\','/'), currentCreator, currentPack, "");
                    yield return null;
                }
                else
                {
                    if (FilesManager.CombinedCreatorFolderContainsContent(folder, currentCreator, ""))
                    {
                        CreateFolderButton(folder.Replace('\\', '/'), currentCreator, currentPack, "");
                        yield return null;
                    }
                }
            }
            
        }
        else
        {
            foreach (string folder in FilesManager.FoldersInDirectory(FilePathLocation.ReturnPackPath(currentCreator, currentPack) + currentFolder).OrderBy(x => x))
            {
                // Folder paths here are full paths, so the pack's Saved folder is compared in
                // full. The pack path prefix is stripped for the button; for example, packPath +
                // "Maps\Town" becomes "Maps/Town".
                if (folder == FilePathLocation.ReturnPackPath(currentCreator, currentPack) + "Saved") continue;
                if (browserClosed) yield break;

                if (FilesManager.FolderContainsContent(folder, ""))
                {
                    CreateFolderButton(folder.Substring(FilePathLocation.ReturnPackPath(currentCreator, currentPack).Length).Replace('\\', '/'), currentCreator, currentPack, "");
                    yield return null;
                }

            }
        }


        // Mode 1 lists files across the creator's packs for the All Packs view. Mode 0 lists files
        // in this pack's folder.
        foreach (string file in Ordered(currentPack == "" ? 1 : 0))
        {
            if (browserClosed) yield break;
            while (contentScrollbar.value > 0.15f && contentScrollbar.size < 0.5f && contentScrollbar.gameObject.activeInHierarchy)
                yield return null;

            if (showAsList)
            {
                if (CreateFileListButton(DrasavoLibraryUpgrade.GetContentForFilepath(file, false)))
                    yield return null;
            }
            else
            {
                if (CreateFileIconButton(DrasavoLibraryUpgrade.GetContentForFilepath(file, false)))
                    yield return null;
            }
            
        }
    }

    void CreateUserContentBaseFolders()
    {
        CreateFolderButton("AmbiencePresets", "", "", "Ambience Presets");
        CreateFolderButton("Audio/Song", "", "", "Songs");
        CreateFolderButton("Audio/SFX", "", "", "SFX");
    }

    /// <summary>
    /// Uses the list or icon prefab to match the view. Only list buttons take the size multiplier,
    /// while icon size comes from the grid.
    /// </summary>
    void CreateFolderButton(string fullPath, string creator, string pack, string overrideName)
    {
        GameObject folder;
        if (showAsList)
            folder = Instantiate(Resources.Load("Prefabs/UI/Files/FolderListButton"), contentHolder) as GameObject;
        else
            folder = Instantiate(Resources.Load("Prefabs/UI/Files/FolderIconButton"), contentHolder) as GameObject;
        folder.GetComponent<DrasavoFolderIconButton>().Initialize(fullPath, creator, pack, overrideName, showAsList ? contentSizeMultiplierList : 1);
    }

    /// <summary>
    /// Returns false without creating anything for null content, hidden metadata, or a type outside
    /// validContentTypes. Callers use the true result to yield a frame per added item.
    /// </summary>
    bool CreateFileIconButton(ContentItem content)
    {
        if (content == null) return false;
        if (content.Content == null) return false;
        if (content.Content is DrasavoBaseMeta && (content.Content as DrasavoBaseMeta).HideFromView) return false;
        if (validContentTypes.Count > 0)
        {
            bool valid = false;
            foreach (var type in validContentTypes) if (content.Content.GetType() == type) { valid = true; break; }
            if (!valid) return false;
        }
        GameObject item = Instantiate(GameObjectReference.instance.drasavoBaseMetaViewerGrid, contentHolder);
        item.GetComponent<DrasavoBaseMetaViewer>().Initialize(content, 1.0f, true, fileSelectedAction);
        // In single-file selection, each item gets the next counter id.
        if (singleFileSelection) item.GetComponent<MultiSelectable>().Initialize("CL" + (singleFilecontentCounter++).ToString());
        loadedContent.Add(content);
        return true;
    }

    /// <summary>
    /// Same checks as CreateFileIconButton, but uses the list prefab and the list size multiplier.
    /// </summary>
    bool CreateFileListButton(ContentItem content)
    {
        if (content == null) return false;
        if (content.Content == null) return false;
        if (content.Content is DrasavoBaseMeta && (content.Content as DrasavoBaseMeta).HideFromView) return false;
        if (validContentTypes.Count > 0)
        {
            bool valid = false;
            foreach (var type in validContentTypes) if (content.Content.GetType() == type) { valid = true; break; }
            if (!valid) return false;
        }
        GameObject item = Instantiate(GameObjectReference.instance.drasavoBaseMetaViewerList, contentHolder);
        item.GetComponent<DrasavoBaseMetaViewer>().Initialize(content, contentSizeMultiplierList, true, fileSelectedAction);
        if (singleFileSelection) item.GetComponent<MultiSelectable>().Initialize("CL" + (singleFilecontentCounter++).ToString());
        loadedContent.Add(content);
        return true;
    }

    /// <summary>
    /// True only inside User Content at a folder path containing a slash that is not one of the
    /// listed exceptions.
    /// </summary>
    bool CurrentFolderEditable
    {
        get { return currentCreator == "" && currentPack == "" && currentFolder.IndexOf('/') != -1 && currentFolder != "Maps/Autosave" && currentFolder != "Encyclopedia" 
                       && currentFolder != "Encyclopedia/NotePresets" && currentFolder != "Audio" && currentFolder != "Media/"; }
    }
    /// <summary>
    /// Enables the file actions in User Content for any non-empty folder except the listed ones.
    /// </summary>
    bool CurrentFilesEditable
    {
        get { return currentCreator == "" && currentPack == "" && !string.IsNullOrEmpty(currentFolder) && currentFolder != "Encyclopedia/NotePresets" 
                && currentFolder != "Audio" && currentFolder != "Media"; }
    }

    /// <summary>
    /// Notifies listeners and rebuilds the listing directly, without the layout swap Refresh
    /// performs.
    /// </summary>
    public void SetOrderBy(string order, bool ascending)
    {
        orderBy = order;
        orderAscending = ascending;
        if (OnOrderChanged != null) OnOrderChanged();
        LoadContent();
    }

    /// <summary>
    /// Builds the right-click menu. Paste appears only when the clipboard holds files, New folder
    /// follows CanCreateFolder, and reindex entries appear for a named pack or for User Content.
    /// Because &amp;&amp; binds before ||, the All Packs view (pack "") gets no reindex entries.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            var rcmenu = UIUtilities.RightClickMenu("File options");
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                rcmenu.SetCustomButton("Paste", new RightClickProperty("pastefiles",
                    new ContentItem("", FilePathLocation.ResolveFolderPath("FOLDER|" + currentFolder + "|" + currentCreator + "|" + currentPack), false)));
                rcmenu.AddDivider();
            }
            rcmenu.SetCustomButton("Refresh", new RightClickProperty("Refresh"));
            if (CanCreateFolder)
            {
                rcmenu.AddDivider();
                rcmenu.SetCustomButton("New folder", new RightClickProperty("Create folder", 
                    new ContentItem("", FilePathLocation.ReturnPackPath("","") + currentFolder, false)));
            }
            if (currentCreator != null && !String.IsNullOrEmpty(currentPack) || (currentCreator == "" && currentPack == ""))
            {
                rcmenu.SetCustomButton("Re-index this folder", new RightClickProperty("Reindex", new ContentItem("", new string[] { currentCreator, currentPack, currentFolder, "0" }, false)));
                rcmenu.SetCustomButton("Re-index this + subfolders", new RightClickProperty("Reindex", new ContentItem("", new string[] { currentCreator, currentPack, currentFolder, "1" }, false)));
            }

            // The handler is removed either by ProcessRightClick after a choice or by
            // RCMenuClosed.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            rcmenu.OnMenuClosed += RCMenuClosed;
        }
    }

    /// <summary>
    /// True only in a User Content subfolder other than Audio, Media and Encyclopedia.
    /// </summary>
    bool CanCreateFolder
    {
        get { return currentCreator == "" && currentPack == "" && currentFolder != "" && currentFolder != "Audio" && currentFolder != "Media" && currentFolder != "Encyclopedia"; }
    }

    /// <summary>
    /// Sends the same "Create folder" command the context menu uses, aimed at the User Content path
    /// plus the current folder.
    /// </summary>
    public void CreateNewFolder()
    {
        RightClickButton2.TriggerButtonClickedExternal(
            new RightClickProperty("Create folder", new ContentItem("", FilePathLocation.ReturnPackPath("", "") + currentFolder, false)));
    }

    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    public string SortType { get { return orderBy; } }
    public bool OrderAscending { get { return orderAscending; } }
    /// <summary>
    /// Content that fails to load is dropped before sorting, and the sorted items are returned as
    /// their full file paths, which LoadContentOverTime loads again to build buttons.
    /// </summary>
    public List<string> Ordered(int mode)
    {
        List<string> files = mode == 1 ? FilesManager.FilesInCombinedCreatorDirectory(currentCreator, "", currentFolder)
            : FilesManager.FilesinDirectory(FilePathLocation.ReturnPackPath(currentCreator, currentPack) + currentFolder, "*.rwmeta");
        // Sorted as the other file panels sort: by orderBy (an unknown key sorts by name) in orderAscending's direction.
        List<ContentItem> content = files.Select(x => DrasavoLibraryUpgrade.GetContentForFilepath(x, false)).Where(x => x != null && x.Content != null).ToList();
        switch (orderBy)
        {
            case "Artist":
                return Ordering.OrderedByArtist("", orderAscending, content).Select(x => x.FullFilePath).ToList();
            case "Duration":
                return Ordering.OrderedByDuration("", orderAscending, content).Select(x => x.FullFilePath).ToList();
            case "Category":
                return Ordering.OrderedByCategory("", orderAscending, content).Select(x => x.FullFilePath).ToList();
            default:
                return Ordering.OrderedByName("", orderAscending, content).Select(x => x.FullFilePath).ToList();
        }
    }
}
