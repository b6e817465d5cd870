/*
 * Fills a holder with selection tiles for map-tile content, either by listing the metadata files
 * of the current folder or by running an index search. Folder browsing runs as a coroutine that
 * creates one tile per frame and pauses until the user scrolls near the bottom, so tiles are added
 * as they are needed. Search goes through SetSearchText, which starts a SearchIndex query. The
 * query's callback pushes paths onto the foundFiles queue, and ManualUpdate, hooked to
 * EverythingManager.OnUpdate while the panel is enabled, turns them into tiles one per update
 * under the same scroll rule. currentFolder and rootFolder are static, so the folder being browsed
 * carries over to later panel instances.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CartographerContentSelectionPanel : MonoBehaviour {
    public Transform holder;
    /// <summary>
    /// Shared by every instance; FolderChanged always stores it with a trailing slash.
    /// </summary>
    private static string currentFolder;
    /// <summary>
    /// Null until the first panel runs Start; after that later panels reopen currentFolder instead
    /// of the root.
    /// </summary>
    private static string rootFolder;
    /// <summary>
    /// Null or empty means folder mode; ManualUpdate and ContentTypeChanged use this to choose
    /// between folder listing and search.
    /// </summary>
    private string searchText = null;
    /// <summary>
    /// True while search results are being turned into tiles; each change of state schedules a
    /// one-frame-delayed layout refresh of the search field's parent.
    /// </summary>
    private bool searching = false;
    /// <summary>
    /// Set when a queued index path resolved to no content; reported once when the search finishes,
    /// then cleared.
    /// </summary>
    private bool foundNonexistantFile = false;
    /// <summary>
    /// Relative paths from the search callback, waiting to become tiles.
    /// </summary>
    private Queue<string> foundFiles;
    public ArkenText searchingStatusText;
    public ArkenInputField searchField;
    public ArkenScrollbar scrollbar;
    /// <summary>
    /// 0 shows everything; 1 to 4 select Image, Animated, Video and Group tiles, and in search mode
    /// the same number is cast to ContentSubType.
    /// </summary>
    [SerializeField] int contentType = 0;
    // Start is called before the first frame update
    void Start() {
        if (rootFolder == null) {
            rootFolder = FilePathLocation.ReturnCartographerMediaPath("", "");
            FolderChanged(rootFolder);
        } else {
            FolderChanged(currentFolder);
        }
        ArkenGridLayout arkenGridLayout = holder.GetComponent<ArkenGridLayout>();
    }

    private void OnEnable() {
        // The queue is kept when a search text is set, so results gathered before the panel was
        // disabled are still shown when it is enabled again.
        if (string.IsNullOrEmpty(searchText)) {
            foundFiles = new Queue<string>();
        }
        SetFilenamesVisibleState();
        EverythingManager.OnUpdate += ManualUpdate;
    }

    private void OnDisable() {
        EverythingManager.OnUpdate -= ManualUpdate;
    }

    private void ManualUpdate() {
        if (foundFiles.Count > 0) {
            // Proceeds when the view is near the bottom (value above 0.9), when the visible part
            // is a large share of the content (size above 0.2), or when the scrollbar is hidden;
            // this is the reverse of the wait loop in LoadContentOverTime.
            if (scrollbar.value > 0.9f || scrollbar.size > 0.2f || !scrollbar.gameObject.activeInHierarchy) {
                searchingStatusText.Text = "Populating search results..";
                ContentItem item = ArkenLibraryUpgrade.GetContentForRelativeFilePath(foundFiles.Dequeue());
                // The null item is still passed on, and CreateSelectionTile ignores it; here it is
                // only recorded for the warning.
                if (item == null) {
                    foundNonexistantFile = true;
                }
                CreateSelectionTile(item, searchText);
                if (!searching) {
                    searching = true;
                    UIUtilities.RefreshLayoutOneFrameDelay(searchField.transform.parent as RectTransform);
                }
                // Returning keeps it to one tile per update and leaves the "Populating" status in
                // place.
                return;
            }
        }
        // Reached when the queue is empty or when scrolling holds back the next tile.
        if (string.IsNullOrEmpty(searchText)) {
            searchingStatusText.Text = "";
            if (searching) {
                searching = false;
                foundNonexistantFile = false;
                UIUtilities.RefreshLayoutOneFrameDelay(searchField.transform.parent as RectTransform);
            }
        } else {
            searchingStatusText.Text = "Search complete!";
            if (searching) {
                searching = false;
                UIUtilities.RefreshLayoutOneFrameDelay(searchField.transform.parent as RectTransform);
                if (foundNonexistantFile) {
                    PromptManager.TempPrompt("Your index contains missing files. Consider reindexing your content", 0);
                    foundNonexistantFile = false;
                }
            }
        }
    }

    /// <summary>
    /// Skips null items, non-tile content, tiles of the wrong category and hidden items; otherwise
    /// it instantiates the button prefab under holder with the search text to highlight.
    /// </summary>
    void CreateSelectionTile(ContentItem item, string highlightedText = "") {
        if (item == null)
            return;
        if (!(item.Content is ArkenTileMeta))
            return;
        if (!IsCorrectContentType(item.As<ArkenTileMeta>()))
            return;
        if (item.As<ArkenBaseMeta>().HideFromView)
            return;
        CartographerContentSelectionButton tile = Instantiate(Resources.Load("Prefabs/UI/Cartographer/CartographerContentButton") as GameObject, holder).GetComponent<CartographerContentSelectionButton>();
        tile.Initialize(item, highlightedText);
    }

    /// <summary>
    /// The category is judged only by the first variation.
    /// </summary>
    private bool IsCorrectContentType(ArkenTileMeta meta) {
        if (meta.Variations == null)
            return false;
        // A tile with an empty variation list gets a default preset built from its own meta, which
        // changes the meta object itself.
        if (meta.Variations.Count == 0) {
            meta.Variations.Add(new ArkenTilePresetBase(meta));
        }
        if (meta.Variations.Count == 0)
            return false;
        // For example, contentType 2 accepts a tile only when Variations[0].Category is Animated;
        // values outside 0 to 4 accept everything.
        switch (contentType) {
            case 0: return true;
            case 1: return meta.Variations[0].Category == ArkenTileUpgrade.TileCategory.Image;
            case 2: return meta.Variations[0].Category == ArkenTileUpgrade.TileCategory.Animated;
            case 3: return meta.Variations[0].Category == ArkenTileUpgrade.TileCategory.Video;
            case 4: return meta.Variations[0].Category == ArkenTileUpgrade.TileCategory.Group;
            default: return true;
        }
    }

    /// <summary>
    /// Rebuilds whichever view is active so the tiles reflect the new filter.
    /// </summary>
    public void ContentTypeChanged(int val) {
        contentType = val;
        if (string.IsNullOrEmpty(searchText)) {
            FolderChanged(currentFolder);
        } else {
            SetSearchText(searchText);
        }
    }

    /// <summary>
    /// Clears the search field, adds a trailing slash ("Maps/Forest" becomes "Maps/Forest/"),
    /// deselects files, stops any running load or search, removes the old tiles and starts loading
    /// the new folder.
    /// </summary>
    public void FolderChanged(string folder) {
        searchField.ClearField();
        currentFolder = folder;
        if (currentFolder[currentFolder.Length - 1] != '/') {
            currentFolder += '/';
        }
        FileSelection.FullDeselect();
        // Without this, an earlier folder load would keep adding its tiles alongside the new ones.
        StopAllCoroutines();
        UIUtilities.ClearButtons(holder);
        StartCoroutine(LoadContentOverTime(currentFolder));
    }

    /// <summary>
    /// A folder of the form "RELATIVE|x|y/" is split on '|', and tokens[1] and tokens[2] go to the
    /// combined creator directory lookup; the slash on the last token comes from FolderChanged. Any
    /// other folder is listed directly for .rwmeta files.
    /// </summary>
    IEnumerator LoadContentOverTime(string folder) {
        if (folder.StartsWith("RELATIVE|")) {
            string[] tokens = folder.Split('|');
            foreach (string meta in FilesManager.FilesInCombinedCreatorDirectory(tokens[1], "arkentilemeta", tokens[2])) {
                // Waits while the user is not near the bottom, the content is long and the
                // scrollbar is visible.
                while (scrollbar.value < 0.9f && scrollbar.size < 0.2f && scrollbar.gameObject.activeInHierarchy) {
                    yield return null;
                }
                CreateSelectionTile(ArkenLibraryUpgrade.GetContentForFilepath(meta));
                // Yielding after each tile spreads the prefab instantiation over frames.
                yield return null;
            }
        } else {
            foreach (string meta in FilesManager.FilesinDirectory(folder, "*.rwmeta")) {
                while (scrollbar.value < 0.9f && scrollbar.size < 0.2f && scrollbar.gameObject.activeInHierarchy) {
                    yield return null;
                }
                CreateSelectionTile(ArkenLibraryUpgrade.GetContentForFilepath(meta));
                yield return null;
            }
        }
        UIUtilities.RefreshLayoutOneFrameDelay(holder as RectTransform);
    }

    /// <summary>
    /// Each press adds 0.1 to the grid's size modifier and stores the resulting value in the
    /// config.
    /// </summary>
    public void IconSizeUp() {
        holder.GetComponent<ArkenGridLayout>().AddSizeModifier(0.1f);
        ConfigFileManager.SetConfigVariable("CartographerTileIconSize", holder.GetComponent<ArkenGridLayout>().SizeModifier);
    }

    public void IconSizeDown() {
        holder.GetComponent<ArkenGridLayout>().AddSizeModifier(-0.1f);
        ConfigFileManager.SetConfigVariable("CartographerTileIconSize", holder.GetComponent<ArkenGridLayout>().SizeModifier);
    }

    /// <summary>
    /// Flips the global filename option and reloads currentFolder through FolderChanged, which also
    /// clears the search field.
    /// </summary>
    public void ToggleShowFilenameState() {
        MapOptions.SetContentFilenamesVisible(!MapOptions.contentFilenamesVisible);
        FolderChanged(currentFolder);
        SetFilenamesVisibleState();
    }

    private void SetFilenamesVisibleState() {
    }

    /// <summary>
    /// A fresh queue drops results from the previous query; an empty value leaves search mode and
    /// reloads the current folder.
    /// </summary>
    public void SetSearchText(string value) {
        foundFiles = new Queue<string>();
        FileSelection.FullDeselect();
        StopAllCoroutines();
        UIUtilities.ClearButtons(holder);
        if (string.IsNullOrEmpty(value)) {
            searchText = null;
            searchingStatusText.Text = "";
            UIUtilities.RefreshLayoutOneFrameDelay(holder as RectTransform);
            FolderChanged(currentFolder);
            return;
        } else {
            searchText = value;
            StartCoroutine(FindContentWithDelay());
        }
    }

    /// <summary>
    /// The query starts two frames after SetSearchText.
    /// </summary>
    IEnumerator FindContentWithDelay() {
        yield return null;
        yield return null;
        List<SearchIndex.FilterPair> filters = new List<SearchIndex.FilterPair>();
        filters.Add(new SearchIndex.FilterPair("content type", "maptile"));
        filters.Add(new SearchIndex.FilterPair("name", searchText));
        // With contentType 3, for example, the subtype filter gets the name of ContentSubType
        // value 3; with 0 no subtype filter is added.
        ArkenIndexItem.ContentSubType subType = (ArkenIndexItem.ContentSubType)contentType;
        if (contentType != 0) {
            filters.Add(new SearchIndex.FilterPair("content subtype", subType.ToString()));
        }
        SearchIndex.StartSearch(filters, AddSearchResult);
    }

    /// <summary>
    /// Only queues the path; ManualUpdate creates the tile later.
    /// </summary>
    private void AddSearchResult(string file) {
        foundFiles.Enqueue(file);
    }
}
