/*
 * Runs the taskbar content search. Typed text and locked filters feed FindContentWithDelay, which
 * waits two frames and calls SearchIndex.StartSearch with a callback that only queues result
 * paths. ManualUpdate is subscribed to EverythingManager.OnUpdate while the results box is shown;
 * each call takes one path off the queue and creates its list entry. Locked filters come from
 * typed terms, suggestions or content types, and each is shown as a SearchFilterBtn. The
 * subscribed flag keeps the update subscription from being added twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TaskbarSearch : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake is the one referenced.
    /// </summary>
    public static TaskbarSearch instance;

    public GameObject searchContentBox;
    public Transform contentHolder;
    public ArkenInputField searchField;
    public Transform searchFilterHolder;
    public GameObject searchFilterObj;

    /// <summary>
    /// Filled by the search callback and emptied one entry per update, so a large result set
    /// appears gradually.
    /// </summary>
    Queue<string> foundFiles;
    List<SearchIndex.FilterPair> lockedFilters;
    bool subscribed;

    void Awake()
    {
        instance = this;
        foundFiles = new Queue<string>();
        lockedFilters = new List<SearchIndex.FilterPair>();
        searchField.OnEnterPressed += LockInSearchTerm;
        
    }

    public void SelectSearchBar()
    {
        if (lockedFilters.Count == 0)
        {
            // "a" only selects the branch that shows the box and starts a search. The search
            // itself reads searchField.text, not this value.
            SetSearchText("a");
        }
        else
        {
            SetSearchText("");
        }
        searchField.Select();
        searchField.ActivateInputField();
    }

    public void SelectSearchBarExternal()
    {
        SetSearchText("");
        searchField.Select();
        searchField.ActivateInputField();
        searchContentBox.SetActive(true);
    }

    public void SelectSearchBar(string contentType, string subType = null)
    {
        if (!string.IsNullOrEmpty(contentType))
        {
            // For example, contentType "X" locks the filter "type:X" through the same path as a
            // typed term.
            LockInSearchTerm("type:" + contentType);
        }
        if (!string.IsNullOrEmpty(subType))
        {
            LockInSearchTerm("subtype:" + subType);
        }
        SelectSearchBar();
    }

    public void SetSearchText(string value)
    {
        // Every call first empties the queue, deselects files, stops pending searches and removes
        // the result buttons.
        ClearFoundFiles();
        // value must not be null while filters are locked, since the next branch reads
        // value.Length.
        if (string.IsNullOrEmpty(value)&&lockedFilters.Count==0)
        {
            searchContentBox.SetActive(false);
            if (subscribed)
            {
                EverythingManager.OnUpdate -= ManualUpdate;
                subscribed = false;
            }
            return;
        }
        else if(value.Length>1)
        {
            StartCoroutine(FindContentWithDelay());
            searchContentBox.SetActive(true);
            if (!subscribed)
            {
                EverythingManager.OnUpdate += ManualUpdate;
                subscribed = true;
            }
            return;
        }
        else
        {
            searchContentBox.SetActive(true);
            if (!subscribed)
            {
                EverythingManager.OnUpdate += ManualUpdate;
                subscribed = true;
            }
            StartCoroutine(FindContentWithDelay());
        }
    }

    void ClearFoundFiles()
    {
        foundFiles = new Queue<string>();
        FileSelection.FullDeselect();
        // Cancels a FindContentWithDelay still waiting out its two frames, so only the latest
        // request starts a search.
        StopAllCoroutines();
        UIUtilities.ClearButtons(contentHolder);
    }

    public void LockInSearchTerm()
    {
        LockInSearchTerm(searchField.text);
    }

    public void LockInSearchTerm(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        // A term the index cannot turn into a filter is dropped, but the field is still cleared.
        SearchIndex.FilterPair f = SearchIndex.GetFilterPairForSearchTerm(value);
        if (f != null)
        {
            lockedFilters.Add(f);
        }
        searchField.SetTextWithoutNotify("");
        searchField.ActivateInputField();
        ShowFilters();
    }

    void ShowFilters()
    {
        Debug.Log("No of filters: " + lockedFilters.Count);
        UIUtilities.ClearButtons(searchFilterHolder);
        searchFilterObj.SetActive(lockedFilters.Count > 0);
        foreach (SearchIndex.FilterPair p in lockedFilters)
        {
            CreateFilterButton(p);
        }
    }

    public void ClearFilters()
    {
        lockedFilters = new List<SearchIndex.FilterPair>();
        SetSearchText("");
    }

    public void AddSuggestedFilter(SearchIndex.FilterPair filter)
    {
        lockedFilters.Add(filter);
        searchField.SetTextWithoutNotify("");
        ShowFilters();
        ClearFoundFiles();
        StartCoroutine(FindContentWithDelay());
        
    }

    public void RemoveFilter(SearchIndex.FilterPair filter)
    {
        lockedFilters.Remove(filter);
        // With filters left, searches again with the current text; with none, SetSearchText
        // decides whether to hide the box or search.
        if (lockedFilters.Count > 0)
        {
            ClearFoundFiles();
            StartCoroutine(FindContentWithDelay());
        }
        else
        {
            SetSearchText(searchField.text);
        }
    }

    void CreateFilterButton(SearchIndex.FilterPair filter)
    {
        GameObject btnObj = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/SearchFilterBtn"), searchFilterHolder) as GameObject;
        btnObj.GetComponent<SearchFilterBtn>().Initialize(filter, this);
    }

    IEnumerator FindContentWithDelay()
    {
        searchFilterObj.SetActive(lockedFilters.Count > 0);
        yield return null;
        yield return null;
        // Copies the locked filters, so later changes to lockedFilters do not alter the list
        // handed to the search.
        List<SearchIndex.FilterPair> searchTerms = new List<SearchIndex.FilterPair>();
        foreach (var v in lockedFilters)
        {
            searchTerms.Add(v);
        }
        if(!string.IsNullOrEmpty(searchField.text))
        {
            // Text still in the field is added as one more filter without being locked.
            searchTerms.Add(SearchIndex.GetFilterPairForSearchTerm(searchField.text));
        }
        Debug.Log("Starting search!");
        SearchIndex.StartSearch(searchTerms, (x) => AddSearchResult(x));
    }

    void AddSearchResult(string file)
    {
        foundFiles.Enqueue(file);
    }

    void ManualUpdate()
    {
        if(foundFiles.Count>0)
        {
            // Shows one result per update; CreateFileListButton skips null content.
            CreateFileListButton(ArkenLibraryUpgrade.GetContentForRelativeFilePath(foundFiles.Dequeue()));
        }
    }

    bool CreateFileListButton(ContentItem content)
    {
        if (content == null)
        {
            return false;
        }
        if (content.Content == null)
        {
            return false;
        }
        // Items whose metadata is marked HideFromView are left out of the list.
        if (content.Content is ArkenBaseMeta && ((ArkenBaseMeta)content.Content).HideFromView)
        {
            return false;
        }
        Instantiate(GameObjectReference.instance.arkenBaseMetaViewerList, contentHolder).GetComponent<ArkenBaseMetaViewer>().Initialize(content);
        
        return true;
    }
}
