/*
 * Fills a UI container with buttons for content items of one type, keeping only those that pass a
 * list of filters and sorting them by a chosen key. Loading runs as a coroutine chain. LoadContent
 * cancels any load in progress, SetCorrectComponents swaps the container between a vertical list
 * and a grid layout, and StartContentLoad clears the old buttons before LoadContentOverTime adds
 * new ones a frame at a time. Items come from filesToLoadOverride when it is non-empty, otherwise
 * from the library for contentType. SetOrderBy reloads at once, but adding or removing filters
 * does not, so RefreshPanel must follow those calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilteredFilePanel : MonoBehaviour, IOrderable
{
    /// <summary>
    /// Parent of the generated buttons; its layout component is replaced to match ShowAsList on
    /// every load.
    /// </summary>
    public Transform contentHolder;
    /// <summary>
    /// ShowAsList reads this case-insensitively, but it is passed as given to the type lookup, the
    /// orderers and the selection group name, so "Song" gives the group "SongPanel".
    /// </summary>
    public string contentType;
    /// <summary>
    /// ApplyFilters has no check for ContentType, so adding that kind changes nothing; Pack only
    /// takes effect together with Creator.
    /// </summary>
    public enum Filters
    {
        Name,
        Pack,
        Creator,
        Tag,
        Artist,
        Category,
        ContentType
    }

    /// <summary>
    /// Pairs of filter kind and search term. Starts empty, so no filter is active until one is added.
    /// </summary>
    private List<KeyValuePair<Filters, string>> filters = new List<KeyValuePair<Filters, string>>();
    /// <summary>
    /// Running number handed to song and SFX list buttons. It is reset to 0 at each load, so the
    /// first such button gets 1.
    /// </summary>
    int orderNo = 0;

    /// <summary>
    /// When non-empty, this list replaces the library query as the source of items; Ordered fills
    /// it from the library when it is empty.
    /// </summary>
    private List<ContentItem> filesToLoadOverride;

    /// <summary>
    /// Items that passed the filters, in display order; null while the component is disabled.
    /// </summary>
    private List<ContentItem> loadedContent;

    /// <summary>
    /// Raised by SetOrderBy before the reload starts.
    /// </summary>
    public event VoidEvent OnOrderChanged;

    /// <summary>
    /// Each enable resets the order to name ascending, so an order chosen before disabling is lost;
    /// a fresh load then starts.
    /// </summary>
    void OnEnable()
    {
        loadedContent = new List<ContentItem>();

        // Keeps an override set through SetLoadContentDirectly before enabling; only a missing
        // list is replaced by an empty one.
        if (filesToLoadOverride == null)
        {
            filesToLoadOverride = new List<ContentItem>() { };
        }

        DrasavoLibraryUpgrade.OnContentLoaded += ContentLoaded;

        orderBy = "Name";
        orderAscending = true;

        LoadContent();
    }

    void OnDisable()
    {
        // Until the next enable, LoadedContent returns null.
        loadedContent = null;

        DrasavoLibraryUpgrade.OnContentLoaded -= ContentLoaded;
    }

    public void RefreshPanel()
    {
        LoadContent();
    }

    /// <summary>
    /// Only stores the list; nothing is shown until the next load from OnEnable, RefreshPanel or
    /// SetOrderBy. An empty list makes loads read from the library.
    /// </summary>
    public void SetLoadContentDirectly(List<ContentItem> content)
    {
        filesToLoadOverride = content;
    }

    private void LoadContent()
    {
        // Stopping first cancels a half-finished load or layout swap, so two loads never add
        // buttons to the same container.
        StopAllCoroutines();
        StartCoroutine(SetCorrectComponents());
    }

    /// <summary>
    /// Runs only at the end of SetCorrectComponents, after the layout is in place. Clearing before
    /// the coroutine starts keeps old buttons from mixing with new ones.
    /// </summary>
    private void StartContentLoad()
    {
        loadedContent = new List<ContentItem>();
        orderNo = 0;

        UIUtilities.ClearButtons(contentHolder);
        StartCoroutine(LoadContentOverTime());
    }

    private bool ShowAsList
    {

        get
        {
            // Compares the lowercased type with a fixed set, so "Song" or "SFX" gives a list and
            // any other value gives a grid.
            string type = contentType.ToLower();
            return type == "song" || type == "sfx" || type == "playlist"
                || type == "ambience preset" || type == "sfx palette"
                || type == "sound effect" || type == "note";
        }
    }

    private IEnumerator SetCorrectComponents()
    {
        if (ShowAsList)
        {
            if (contentHolder.GetComponent<DrasavoGridLayout>() != null)
            {
                Destroy(contentHolder.GetComponent<DrasavoGridLayout>());
            }
            // A plain VerticalLayoutGroup is removed only when no DrasavoVerticalLayoutGroup is
            // present.
            if (contentHolder.GetComponent<VerticalLayoutGroup>() != null && contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
            {
                Destroy(contentHolder.GetComponent<VerticalLayoutGroup>());
            }

            // Destroy takes effect at the end of the frame. Waiting one frame lets the checks
            // below see the old component gone before another layout is added.
            yield return null;

            if (contentHolder.GetComponent<DrasavoVerticalLayoutGroup>() == null)
            {             
                var verticalLayout = contentHolder.gameObject.AddComponent<DrasavoVerticalLayoutGroup>();

                // RectOffset takes left, right, top and bottom, here 65, 70, 10 and 100 pixels.
                // With child control off, the group positions buttons without resizing them.
                verticalLayout.padding = new RectOffset(65, 70, 10, 100);
                verticalLayout.spacing = 0f;
                verticalLayout.childControlHeight = false;
                verticalLayout.childControlWidth = false;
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

            // Same one-frame wait as in the list branch.
            yield return null;

            if (contentHolder.GetComponent<DrasavoGridLayout>() == null)
            {
                var gridLayout = contentHolder.gameObject.AddComponent<DrasavoGridLayout>();

                gridLayout.padding = new RectOffset(65, 70, 10, 100);
                gridLayout.SetStartSizes(new Vector2(300, 300), new Vector2(75, 120));
            }

        }

        StartContentLoad();

    }

    /// <summary>
    /// Adds a button for each item that passes ApplyFilters. It yields one frame after every
    /// accepted item and one frame after every 20th rejected item, so 45 rejections cost two
    /// frames, after the 20th and the 40th. Accepted items do not reset the rejection count.
    /// </summary>
    private IEnumerator LoadContentOverTime()
    {
        int noTested = 0;
        Debug.Log("Loading files: " + filesToLoadOverride.Count);
        // A non-empty override is sorted through Ordered; otherwise items are fetched from the
        // library for the mapped content type.
        if (filesToLoadOverride.Count > 0)
        {
            foreach (ContentItem content in Ordered)
            {
                if (ApplyFilters(content))
                {
                    Debug.Log("Filter succeeded!  " + content);
                    loadedContent.Add(content);
                    // ShowAsList is read again for each item; SetCorrectComponents used the same
                    // test to choose the layout.
                    if (ShowAsList)
                    {
                        CreateFileListButton(content);
                    }
                    else
                    {
                        CreateFileIconButton(content);
                    }

                    yield return null;
                }
                else
                {
                    Debug.Log("Filter failed!  " + content);
                    noTested++;
                    if (noTested % 20 == 0)
                    {
                        yield return null;
                    }

                }
            }
        }
        else
        {
            // Sorted as Ordered sorts the override content: by orderBy (an unknown key sorts by
            // name) in orderAscending's direction.
            List<ContentItem> libraryContent = DrasavoLibraryUpgrade.GetContentForType(DrasavoLibraryUpgrade.RealContentType(contentType), null, null);
            switch (orderBy)
            {
                case "Artist":
                    libraryContent = Ordering.OrderedByArtist(contentType, orderAscending, libraryContent);
                    break;
                case "Duration":
                    libraryContent = Ordering.OrderedByDuration(contentType, orderAscending, libraryContent);
                    break;
                case "Category":
                    libraryContent = Ordering.OrderedByCategory(contentType, orderAscending, libraryContent);
                    break;
                default:
                    libraryContent = Ordering.OrderedByName(contentType, orderAscending, libraryContent);
                    break;
            }
            foreach (ContentItem content in libraryContent)
            {
                Debug.Log("Tested content: " + content.FullFilePath);
                if (ApplyFilters(content))
                {
                    Debug.Log("Content successful!");

                    loadedContent.Add(content);
                    if (ShowAsList)
                    {
                        CreateFileListButton(content);
                    }
                    else
                    {
                        CreateFileIconButton(content);
                    }

                    yield return null;
                }
                else
                {
                    noTested++;
                    if (noTested % 20 == 0)
                    {
                        yield return null;
                    }
                }           
            }
        }
    }

    /// <summary>
    /// Null while disabled. Otherwise this is the list the running load is filling, so it can be
    /// incomplete until loading ends.
    /// </summary>
    public List<ContentItem> LoadedContent
    {
        get { return loadedContent; }
    }

    /// <summary>
    /// Grid tile. Its MultiSelectable group is contentType plus "Panel", the same as for list
    /// buttons, so all items of one panel share a selection group.
    /// </summary>
    private void CreateFileIconButton(ContentItem content)
    {
        var prefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/FileIconButton"), contentHolder) 
            as GameObject;
        prefab.GetComponent<DrasavoFileIconButton>().Initialize(content);
        prefab.GetComponent<MultiSelectable>().Initialize(contentType + "Panel");

    }

    /// <summary>
    /// Audio metadata picks its prefab by where its file lives: under the song path for its creator
    /// and pack it gets a numbered SongMetaListButton, under the SFX path a numbered
    /// SFXMetaListButton, and elsewhere no button at all. Any other content gets a plain
    /// FileListButton with no number.
    /// </summary>
    private void CreateFileListButton(ContentItem content)
    {
        GameObject prefab;
        var  meta = content.Content as DrasavoAudioMeta;
        if (meta != null)
        {
            if (!string.IsNullOrEmpty(meta.Pack))
            {
                if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(
                    content.As<DrasavoAudioMeta>().Creator, content.As<DrasavoAudioMeta>().Pack)))
                {
                    if (!content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(meta.Creator, meta.Pack))) 
                    {
                        return;
                    }
                }
                else if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(
                    content.As<DrasavoAudioMeta>().Creator, content.As<DrasavoAudioMeta>().Pack)))
                {
                    if (!content.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(meta.Creator, meta.Pack)))
                    {
                        return;
                    }
                }
            }


            // orderNo advances only here and in the SFX branch, so the numbering counts only song
            // and SFX buttons.
            if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(
                    content.As<DrasavoAudioMeta>().Creator, content.As<DrasavoAudioMeta>().Pack)))
            {
                prefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/SongMetaListButton"), contentHolder)
                           as GameObject;
                prefab.GetComponent<SongMetaListButton>().Initialize(content, ++orderNo);
            }
            else if (content.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(
                content.As<DrasavoAudioMeta>().Creator, content.As<DrasavoAudioMeta>().Pack)))
            {
                prefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/SFXMetaListButton"), contentHolder)
                           as GameObject;
                prefab.GetComponent<SFXMetaListButton>().Initialize(content, ++orderNo);
            }
            else
            {
                // No button is made, yet the caller has already added the item to loadedContent.
                prefab = null;
            }


        }
        else
        {
            prefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/FileListButton"), contentHolder)
                           as GameObject;
            prefab.GetComponent<DrasavoFileListButton>().Initialize(content);
        }

        // Skipped when no button was created.
        if (prefab != null)
        {
            prefab.GetComponent<MultiSelectable>().Initialize(contentType + "Panel");
        }



    }

    /// <summary>
    /// The search string is not read; this only reloads with the current filters.
    /// </summary>
    private void SearchContent(string search)
    {
        LoadContent();
    }

    private void ContentLoaded(ContentItem content)
    {
    }

    /// <summary>
    /// Appends without checking for an existing filter of the same kind. ValueForFilter returns the
    /// first match, so a second Name filter is ignored until the first is removed. The filter takes
    /// effect on the next load.
    /// </summary>
    public void AddFilter(Filters category, string term)
    {
        if (filters == null)
        {
            filters = new List<KeyValuePair<Filters, string>>();
        }
        filters.Add(new KeyValuePair<Filters, string>(category, term));
    }

    /// <summary>
    /// Removes only the first filter of that kind, so duplicates need further calls. Does not
    /// reload.
    /// </summary>
    public void RemoveFilter(Filters category)
    {
        if (filters == null)
        {
            filters = new List<KeyValuePair<Filters, string>>();
        }
        for (int x = 0; x < filters.Count; x++)
        {
            if (filters[x].Key == category)
            {
                filters.RemoveAt(x);
                return;
            }
        }
    }

    /// <summary>
    /// Also empties the override, so the next load reads from the library.
    /// </summary>
    public void ResetFilters()
    {
        filters = new List<KeyValuePair<Filters, string>>();

        this.filesToLoadOverride = new List<ContentItem>();
    }

    public bool FilterExists(Filters category)
    {
        foreach (KeyValuePair<Filters, string> filter in filters)
        {
            if (filter.Key == category)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the value of the first filter of that kind, or null when there is none. The filter
    /// methods below call it only after FilterExists has succeeded.
    /// </summary>
    public string ValueForFilter(Filters category)
    {
        foreach (KeyValuePair<Filters, string> filter in filters)
        {
            if (filter.Key == category)
            {
                return filter.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Rejects hidden metadata, then requires the item's runtime type to equal the type named by
    /// contentType exactly, so a subclass fails. Each filter that is present is then ANDed in;
    /// because of &amp;&amp;, later filter methods are not called once one has failed. The path
    /// argument is not read.
    /// </summary>
    private bool ApplyFilters(object item, string path)
    {
        bool good = true;
        bool typeCheck = false;
        var type = DrasavoLibraryUpgrade.TypeForString(contentType);
        if ((item is DrasavoBaseMeta) && ((item as DrasavoBaseMeta).HideFromView == true))
        {
            return false;
        }
        if (item.GetType().IsEquivalentTo(type))
        {
            typeCheck = true;
        }

        good &= typeCheck;


        if (FilterExists(Filters.Name))
        {
            good = good && NameFilter(item);
        }

        // Pack is checked only when Creator is also set; a Pack filter on its own is ignored.
        if (FilterExists(Filters.Pack) && FilterExists(Filters.Creator))
        {
            good = good && PackFilter(item);
        }
        if (FilterExists(Filters.Tag))
        {
            good = good && TagFilter(item);
        }

        if (FilterExists(Filters.Artist))
        {
            good = good && ArtistFilter(item);
        }

        if (FilterExists(Filters.Category))
        {
            good = good && CategoryFilter(item);
        }

        return good;
    }

    // For the apply filters on the actual content item. 
    public bool ApplyFilters(ContentItem item)
    {
        return ApplyFilters(item.Content, item.FullFilePath);
    }

    /// <summary>
    /// Case-insensitive substring test on the display name from FilesManager, so the name "Forest
    /// Theme" with the term "forest" passes. An empty term passes every item.
    /// </summary>
    private bool NameFilter(object item)
    {
        return FilesManager.GetContentName(item).ToLower().Contains(ValueForFilter(Filters.Name).ToLower());
    }

    /// <summary>
    /// Pack and creator must equal the filter values exactly, case included. Only the four listed
    /// types are checked; anything else fails.
    /// </summary>
    private bool PackFilter(object item)
    {
        if (item is DrasavoBaseMeta)
        {
            var meta = item as DrasavoBaseMeta;
            return meta.Pack == ValueForFilter(Filters.Pack) && meta.Creator == ValueForFilter(Filters.Creator);
        }
        if (item is DrasavoPlaylist)
        {
            var meta = item as DrasavoPlaylist;
            return meta.Pack == ValueForFilter(Filters.Pack) && meta.Creator == ValueForFilter(Filters.Creator);
        }
        if (item is AmbiencePreset)
        {
            var meta = item as AmbiencePreset;
            return meta.Pack == ValueForFilter(Filters.Pack) && meta.Creator == ValueForFilter(Filters.Creator);
        }
        if (item is SFXPalette)
        {
            var meta = item as SFXPalette;
            return meta.Pack == ValueForFilter(Filters.Pack) && meta.Creator == ValueForFilter(Filters.Creator);
        }

        return false;
    }

    /// <summary>
    /// The tag filter value holds several tags separated by '|'. Empty segments are skipped and
    /// every remaining tag must be found in meta.Tags, so "battle||night" needs both "battle" and
    /// "night". A value made only of separators passes any base metadata, and non-metadata items
    /// fail.
    /// </summary>
    private bool TagFilter(object item)
    {
        var tags = ValueForFilter(Filters.Tag).Split('|');

        if (item is DrasavoBaseMeta)
        {
            var meta = item as DrasavoBaseMeta;
            foreach (var tag in tags)
            {
                if (tag.Length == 0)
                {
                    continue;
                }

                if (!(meta.Tags.Contains(tag)))
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Case-insensitive substring match on ArtistString; non-audio items fail.
    /// </summary>
    private bool ArtistFilter(object item)
    {
        if (item is DrasavoAudioMeta)
        {
            return (item as DrasavoAudioMeta).ArtistString.ToLower().Contains(ValueForFilter(Filters.Artist).ToLower());
        }

        return false;
    }

    /// <summary>
    /// Same substring rule as ArtistFilter, applied to Category.
    /// </summary>
    private bool CategoryFilter(object item)
    {
        if (item is DrasavoAudioMeta)
        {
            return (item as DrasavoAudioMeta).Category.ToLower().Contains(ValueForFilter(Filters.Category).ToLower());
        }

        return false;
    }

    /// <summary>
    /// Listeners of OnOrderChanged run before the reload starts. The reload discards all buttons,
    /// so every order switch rebuilds the panel.
    /// </summary>
    public void SetOrderBy(string order, bool ascending)
    {
        orderBy = order;
        orderAscending = ascending;
        OnOrderChanged?.Invoke();


        LoadContent();
    }

    // Orders the data based upon various feilds such as artist, name, duration.
    string orderBy = "Name";
    /// <summary>
    /// Direction used by every orderer call; OnEnable resets it to true.
    /// </summary>
    bool orderAscending = true;

    public string SortType => orderBy;
    public bool OrderAscending => orderAscending;

    /// <summary>
    /// Sorts again on each read. When the override is empty, it is first filled from the library
    /// using contentType as given, which makes later loads take the override branch. "Name" and any
    /// unknown key sort by name.
    /// </summary>
    public List<ContentItem> Ordered
    {
        get
        {
            if (filesToLoadOverride.Count == 0)
            {
                filesToLoadOverride = DrasavoLibraryUpgrade.GetContentForType(contentType);
            }

            switch (orderBy)
            {
                case "Artist":
                    return Ordering.OrderedByArtist(contentType, orderAscending, filesToLoadOverride);
                case "Name":
                    return Ordering.OrderedByName(contentType, orderAscending, filesToLoadOverride);
                case "Duration":
                    return Ordering.OrderedByDuration(contentType, orderAscending, filesToLoadOverride);
                case "Category":
                    return Ordering.OrderedByCategory(contentType, orderAscending, filesToLoadOverride);
                default:
                    return Ordering.OrderedByName(contentType, orderAscending, filesToLoadOverride);
            }
        }
    }


}
