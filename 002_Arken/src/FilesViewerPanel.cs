/*
 * Browses the folders and library items of one content type inside a root folder, and shows them
 * as a list or a grid of buttons with breadcrumb buttons above. Navigation from folder buttons,
 * breadcrumbs, ReturnToRoot and FolderAdded all goes through FolderChanged. It normalises the
 * path, rebuilds the breadcrumbs and calls Refresh. Refresh restarts a coroutine that swaps the
 * layout component, then LoadContent clears the buttons and spawns new ones over several frames.
 * The items come from Ordered, which reads the current directory's content and sorts it by orderBy
 * and orderAscending. Static event subscriptions are added in OnEnable and removed in OnDisable,
 * so the panel reacts only while active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.IO;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public class FilesViewerPanel : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Used in several ways: to find the base folder, to pick the item type shown through
    /// TypeForString, to form the "&lt;type&gt;Panel" selection group name, and to choose between
    /// the song and sfx branches.
    /// </summary>
    public string contentType;

    public bool showAsList;

    public Transform contentHolder, filePathHolder;

    public FolderNavigationButton root;

    public PassClickToOther clickthrough;

    /// <summary>
    /// Recognised values are "Artist", "Name", "Duration" and "Category", and any other value sorts
    /// by name.
    /// </summary>
    private string orderBy = "Name";

    private bool orderAscending = true;

    public bool showNewFolderBtn = true;

    /// <summary>
    /// Null until the first enable. Once FolderChanged has set it, it ends with '/', and
    /// CreateFilePathButtons expects it to start with rootFolder.
    /// </summary>
    private string currentFolder;

    private string rootFolder;

    public event VoidEvent OnOrderChanged;

    /// <summary>
    /// A running index handed to each list button and reset by every LoadContent, so rows are
    /// numbered 1, 2, 3 in display order.
    /// </summary>
    private int orderNo;

    /// <summary>
    /// Items are added only by CreateFileListButton, so the list stays empty in grid mode and is
    /// null while the panel is disabled.
    /// </summary>
    private List<ContentItem> loadedContent;

    void Awake()
    {
        clickthrough.MouseDownSubscribe(OnPointerClick);
    }

    void OnEnable()
    {
        loadedContent = new List<ContentItem>();

        // Only the first enable jumps to the root folder, and later enables keep the folder the
        // user was browsing.
        if (currentFolder == null)
        {
            rootFolder = FilesManager.GetBasePathForType("", "", contentType);
            Debug.Log("Enabled with content type: " + contentType);

            // Tile and map types start as an icon grid, and every other type starts as a list.
            if (contentType.ToLower() == "arkentilemeta" || contentType.ToLower() == "map")
            {
                showAsList = false;
            }
            else
            {
                showAsList = true;
            }

            FolderChanged(rootFolder, "", "");
            CreateFilePathButtons();
        }

        DrasavoFolderIconButton.OnFolderChanged += FolderChanged;
        FilesManager.OnFolderAdded += FolderAdded;
        DrasavoLibraryUpgrade.OnContentLoaded += ContentLoaded;
        FilesManager.OnFilesChanged += Refresh;
        NewFolderButton.OnNewFolder += NewFolderClicked;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        FileImporter.OnContentImported += Refresh;
    }

    void OnDisable()
    {
        DrasavoFolderIconButton.OnFolderChanged -= FolderChanged;
        FilesManager.OnFolderAdded -= FolderAdded;
        DrasavoLibraryUpgrade.OnContentLoaded -= ContentLoaded;
        FilesManager.OnFilesChanged -= Refresh;
        FileImporter.OnContentImported -= Refresh;
        NewFolderButton.OnNewFolder -= NewFolderClicked;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;

        loadedContent = null;
    }

    /// <summary>
    /// The root folder is resolved from the type as passed in, before it is mapped to a meta type
    /// name. currentFolder is assigned directly rather than through FolderChanged, so the
    /// breadcrumbs are not rebuilt here.
    /// </summary>
    public void SetContentType(string t)
    {
        Debug.Log("Setting content type: " + t);
        contentType = t;
        rootFolder = FilesManager.GetBasePathForType("", "", contentType);
        currentFolder = rootFolder;

        // Encyclopedia, cartographer and token share the tile meta type, and uvtt and map share
        // the map meta type, so TypeForString sees a single name for each group.
        if (contentType == "encyclopedia" || contentType == "cartographer" || contentType == "token")
        {
            contentType = "arkentilemeta";
        }

        if (contentType == "uvtt" || contentType == "map")
        {
            contentType = "arkenmapmeta";
        }

        if (contentType.ToLower() == "arkentilemeta" || contentType.ToLower() == "arkenmapmeta")
        {
            showAsList = false;
        }
        else
        {
            showAsList = true;
        }

        showAsList = false;

        // Cancels any load in progress before the content loader thread is ended and the panel is
        // refreshed a frame later.
        this.StopAllCoroutines();
        StartCoroutine(SetContentTypeWithDelay());
    }

    IEnumerator SetContentTypeWithDelay()
    {
        DrasavoLibraryUpgrade.EndContentLoadThread();
        yield return null;
        Refresh();
    }


    private void ProcessRightClick(RightClickProperty prop)
    {
        switch (prop.Command)
        {
            case "refresh":
                Refresh();
                break;
            case "createfolder":
                NewFolderClicked();
                break;
        }
    }

    void FolderChanged(string folder, string creator, string pack)
    {
        Debug.Log("Folder changed: " + folder);

        currentFolder = folder;
        // Precondition: folder must be non-empty, because its last character is read. For example,
        // "Maps/Dungeons" becomes "Maps/Dungeons/".
        if (currentFolder[currentFolder.Length - 1] != '/')
        {
            currentFolder += "/";
        }

        // For a folder outside the path returned for an empty creator and pack, rootFolder becomes
        // the first pack path that prefixes it, so the breadcrumbs start at that pack.
        if (!folder.StartsWith(FilePathLocation.ReturnPackPath("","")))
        {
            foreach (DrasavoPackMeta m in DrasavoLibraryUpgrade.AllPacks(true))
            {
                if (folder.StartsWith(FilePathLocation.ReturnPackPath(m.Creator, m.Name)))
                {
                    rootFolder = FilePathLocation.ReturnPackPath(m.Creator, m.Name);
                    break;
                }
            }
        }

        // Selection is cleared first so no selected button outlives the folder it came from. The
        // breadcrumbs and content are then rebuilt.
        FileSelection.FullDeselect();
        CreateFilePathButtons();
        Refresh();
    }

    void FolderAdded(string folder)
    {
        // This is a substring test, so any new folder whose path contains the current one,
        // including nested ones, reloads the current folder.
        if (folder.Contains(currentFolder))
        {
            FolderChanged(currentFolder, "", "");
        }
    }

    private void Refresh(string originalFile, ContentItem i)
    {

    }

    public void Refresh()
    {
        // Restarting stops any half-finished layout swap or load, so only the latest refresh fills
        // contentHolder.
        this.StopAllCoroutines();
        StartCoroutine(SetCorrectComponents());
    }

    IEnumerator SetCorrectComponents()
    {
        if (showAsList)
        {
            if (contentHolder.GetComponent<DrasavoGridLayout>() != null)
            {
                Destroy(contentHolder.GetComponent<DrasavoGridLayout>());
            }
            if (contentHolder.GetComponent<VerticalLayoutGroup>() != null && contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
            {
                Destroy(contentHolder.GetComponent<VerticalLayoutGroup>());
            }
            // Destroy takes effect at the end of the frame. Waiting one frame lets the removed
            // layout components actually go before the new one is added.
            yield return null;
            if (contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
            {
                DrasavoVerticalLayoutGroup avlg = contentHolder.gameObject.AddComponent<DrasavoVerticalLayoutGroup>();
                // RectOffset runs left, right, top, bottom, which gives a 65 px left, 70 px right,
                // 10 px top and 100 px bottom margin around the list.
                avlg.padding = new RectOffset(65, 70, 10, 100);
                avlg.spacing = 0;
                avlg.childControlHeight = false;
                avlg.childControlWidth = false;
            }
        }
        else
        {
            if (contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() != null)
            {
                Destroy(contentHolder.GetComponent<DrasavoVerticalLayoutGroup>());
            }
            if (contentHolder.GetComponent<VerticalLayoutGroup>() != null && contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
            {
                Destroy(contentHolder.GetComponent<VerticalLayoutGroup>());
            }
            yield return null;
            if (contentHolder.GetComponent<DrasavoGridLayout>() == null)
            {
                DrasavoGridLayout agl = contentHolder.gameObject.AddComponent<DrasavoGridLayout>();
                agl.padding = new RectOffset(65, 70, 10, 100);
                agl.SetStartPadding(new RectOffset(65, 70, 10, 100));
                agl.SetStartSizes(new Vector2(360, 360), new Vector2(75, 120));
            }
        }
        LoadContent();
    }

    public List<ContentItem> LoadedContent
    {
        get { return loadedContent; }
    }

    public string CurrentFolder
    {
        get { return currentFolder; }
    }

    private void CreateFilePathButtons()
    {
        UIUtilities.ClearButtons(filePathHolder);

        // Example: with root "Lib/" and current "Lib/A/B/", the relative part "A/B/" splits into
        // "A", "B" and "". Buttons are made for "Lib/A" and "Lib/A/B", and the empty segment is
        // skipped.
        string relativePath = currentFolder.Substring(rootFolder.Length);
        string[] relativePathSplit = relativePath.Split('/');
        string buttonPath = rootFolder;

        for (int i = 0; i < relativePathSplit.Length; i++)
        {
            if (relativePathSplit[i].Length > 0)
            {
                buttonPath += relativePathSplit[i];
                CreateFilePathButton(buttonPath);
                buttonPath += "/";
            }
        }

        RectTransform r = filePathHolder as RectTransform;

        // Rebuilds the breadcrumb holder and then each ancestor in turn, stopping before the first
        // one whose parent is null or has no RectTransform. The new button widths then propagate
        // at once instead of a frame later.
        while (r.parent != null)
        {
            if (r.parent.GetComponent<RectTransform>() == null)
            {
                break;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(r);

            r = r.parent as RectTransform;
        }

        Canvas.ForceUpdateCanvases();
    }

    private void CreateFilePathButton(string path)
    {
        GameObject g = Instantiate(GameObjectReference.instance.drasavoTextButton, filePathHolder);
        g.GetComponent<TextButton>().SetTextSizeType(2);
        FolderNavigationButton fd = g.AddComponent<FolderNavigationButton>();
        fd.Initialize(path, "", "", "");
        // Clicking a breadcrumb navigates through the same FolderChanged path as any other folder
        // button.
        fd.OnFolderSelected += FolderChanged;
    }

    public void NewFolderClicked()
    {
        PromptManager.InputPrompt("Enter a name for your new folder:", ConfirmNewFolder, "", TMP_InputField.ContentType.Standard);
    }

    private void ConfirmNewFolder(string folder)
    {
        // An empty name does nothing, and a name that already exists does nothing silently.
        // Otherwise the folder is created under currentFolder and the view reloads.
        if (string.IsNullOrEmpty(folder))
        {
            return;
        }
        if (!FilesManager.DirectoryExists(currentFolder + folder))
        {
            FilesManager.CreateDirectory(currentFolder + folder);
            Refresh();
        }
    }

    public void ReturnToRoot()
    {
        FolderChanged(rootFolder, "", "");
    }

    private void LoadContent()
    {
        // Stops any earlier LoadContentOverTime so buttons from two loads never interleave in
        // contentHolder.
        this.StopAllCoroutines();

        orderNo = 0;

        UIUtilities.ClearButtons(contentHolder);

        loadedContent = new List<ContentItem>();

        // The new-folder button is instantiated before any other button, so it appears first in
        // the layout.
        if (showNewFolderBtn)
        {
            if (showAsList)
            {
                Instantiate(Resources.Load("Prefabs/UI/Files/NewFolderListButton"), contentHolder);
            }
            else
            {
                Instantiate(Resources.Load("Prefabs/UI/Files/NewFolderIconButton"), contentHolder);
            }
        }

        StartCoroutine(LoadContentOverTime());
    }

    private IEnumerator LoadContentOverTime()
    {
        // Admins viewing the root also get a "Pack: <name>" folder button for each pack, but only
        // for the song and sfx types. These are created in the same frame, without yielding.
        if (AccountManager.AdminUser && currentFolder == rootFolder)
        {
            foreach (DrasavoPackMeta p in DrasavoLibraryUpgrade.AllPacks(true))
            {
                if (contentType == "song")
                {
                    CreateFolderButton(FilePathLocation.ReturnNewSongPath(p.Creator, p.Name), "Pack: " + p.Name);
                }
                else if (contentType == "sfx")
                {
                    CreateFolderButton(FilePathLocation.ReturnNewSFXPath(p.Creator, p.Name), "Pack: " + p.Name);
                }
            }
        }

        // Subfolders are sorted by the default string comparison and added one per frame so large
        // folders do not stall a single frame.
        foreach (string f in Directory.GetDirectories(currentFolder).OrderBy(x => x))
        {
            string s = f.Replace('\\', '/');
            CreateFolderButton(s);
            yield return null;
        }

        foreach (ContentItem s in Ordered)
        {
            // Only items whose runtime type matches the type for contentType get a button. In list
            // mode the loop yields only when a button was accepted.
            if (s.Content.GetType().IsEquivalentTo(DrasavoLibraryUpgrade.TypeForString(contentType)))
            {
                if (showAsList)
                {
                    if (CreateFileListButton(s))
                    {
                        yield return null;
                    }
                }
                else
                {
                    CreateFileIconButton(s);
                    yield return null;
                }
            }
        }
    }

    private void CreateFolderButton(string fullPath, string overrideName = "")
    {
        GameObject g;

        if (showAsList)
        {
            g = Instantiate(Resources.Load("Prefabs/UI/Files/FolderListButton"), contentHolder) as GameObject;
        }
        else
        {
            g = Instantiate(Resources.Load("Prefabs/UI/Files/FolderIconButton"), contentHolder) as GameObject;
        }

        g.GetComponent<DrasavoFolderIconButton>().Initialize(fullPath, "", "", overrideName);
        g.GetComponent<MultiSelectable>().Initialize(contentType + "Panel");
    }

    private void CreateFileIconButton(ContentItem content)
    {
        GameObject g = Instantiate(Resources.Load("Prefabs/UI/Files/FileIconButton"), contentHolder) as GameObject;

        g.GetComponent<DrasavoFileIconButton>().Initialize(content);
        g.GetComponent<MultiSelectable>().Initialize(contentType + "Panel");
    }

    /// <summary>
    /// Returns false only for pack content whose file lies outside that pack's song or sfx folder
    /// for the current type. Everything else returns true, including items that get no button
    /// because they are not audio meta.
    /// </summary>
    private bool CreateFileListButton(ContentItem content)
    {
        GameObject g = null;

        DrasavoBaseMeta meta = content.Content as DrasavoBaseMeta;

        if (meta != null)
        {
            if(!string.IsNullOrEmpty(meta.Pack))
            {
                // For example, a song meta from pack P by creator C is shown only when its file
                // path contains the song path built from C and P.
                if (!content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(meta.Creator, meta.Pack)) && contentType == "song")
                {
                    Debug.Log("Song wrong path");
                    return false;
                }
                else if (!content.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(meta.Creator, meta.Pack)) && contentType == "sfx")
                {
                    Debug.Log("SFX wrong path");
                    return false;
                }
            }

            if(meta is DrasavoAudioMeta)
            {
                if (contentType == "song")
                {
                    g = Instantiate(Resources.Load("Prefabs/UI/Files/SongMetaListButton"), contentHolder) as GameObject;
                    g.GetComponent<SongMetaListButton>().Initialize(content, ++orderNo);
                }
                else
                {
                    g = Instantiate(Resources.Load("Prefabs/UI/Files/SFXMetaListButton"), contentHolder) as GameObject;
                    g.GetComponent<SFXMetaListButton>().Initialize(content, ++orderNo);
                }
            }

            // Any meta item that passes the pack check is recorded, whether or not an audio button
            // was created for it.
            loadedContent.Add(content);
        }

        if (g != null)
        {
            g.GetComponent<MultiSelectable>().Initialize(contentType + "Panel");
        }

        return true;
    }

    private void SearchContent(string search)
    {
        LoadContent();
    }

    private void ContentLoaded(ContentItem content)
    {
    }

    /// <summary>
    /// Listeners are told first, then the view reloads with the new order. No layout swap happens
    /// because LoadContent is called directly.
    /// </summary>
    public void SetOrderBy(string order, bool ascending)
    {
        orderBy = order;
        orderAscending = ascending;
        if (OnOrderChanged != null)
        {
            OnOrderChanged();
        }

        LoadContent();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu r = UIUtilities.RightClickMenu("Folder panel");
            // The menu entry carries the current folder as its content item for whichever handler
            // acts on the command.
            r.SetCustomButton("New folder", new RightClickProperty("Create folder", new ContentItem("", currentFolder, false)));
        }
    }

    public string SortType
    {
        get { return orderBy; }
    }

    public bool OrderAscending
    {
        get { return orderAscending; }
    }

    /// <summary>
    /// Each access reads the directory content anew and sorts it, so the result always reflects the
    /// current folder and order settings.
    /// </summary>
    public List<ContentItem> Ordered
    {
        get
        {
            switch (orderBy)
            {
                case "Artist":
                    return Ordering.OrderedByArtist(contentType, orderAscending, DrasavoLibraryUpgrade.AllContentInDirectory(currentFolder));

                case "Name":
                    return Ordering.OrderedByName(contentType, orderAscending, DrasavoLibraryUpgrade.AllContentInDirectory(currentFolder));

                case "Duration":
                    return Ordering.OrderedByDuration(contentType, orderAscending, DrasavoLibraryUpgrade.AllContentInDirectory(currentFolder));

                case "Category":
                    return Ordering.OrderedByCategory(contentType, orderAscending, DrasavoLibraryUpgrade.AllContentInDirectory(currentFolder));

                default:
                    return Ordering.OrderedByName(contentType, orderAscending, DrasavoLibraryUpgrade.AllContentInDirectory(currentFolder));
            }
        }
    }
}
