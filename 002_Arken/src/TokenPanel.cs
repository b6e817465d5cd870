using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

/// <summary>
/// Token browser. Search results are queued and then turned into viewer buttons one at a time.
/// </summary>
public class TokenPanel : MonoBehaviour
{
    public Transform tokenHolder;

    private Queue<string> foundFiles;

    public DrasavoButton playerPlacementBtn;
    public DrasavoButton npcPlacementBtn;
    public DrasavoInputField searchText;
    public DrasavoScrollbar scrollbar;

    public static bool arePlayerTokens = false;

    private void OnEnable()
    {
        EverythingManager.OnUpdate += ManualUpdate;
        searchText.text = "";
        LoadTokens("");
        SetCorrectButtons();
    }

    private void OnDisable()
    {
        EverythingManager.OnUpdate -= ManualUpdate;
    }

    public void LoadTokens(string search)
    {
        // A fresh queue drops results still waiting from an earlier search; StopAllCoroutines drops that search.
        foundFiles = new Queue<string>();
        UIUtilities.ClearButtons(tokenHolder);

        StopAllCoroutines();
        StartCoroutine(FindContentWithDelay(search));
        return;
    }

    private IEnumerator FindContentWithDelay(string search)
    {
        // Waits two frames before searching, so the cleared buttons are gone first.
        yield return null;
        yield return null;

        List<SearchIndex.FilterPair> filters = new List<SearchIndex.FilterPair>();
        // The folder filter always applies. A name filter is added only for a non-empty search.
        SearchIndex.FilterPair p1 = new SearchIndex.FilterPair("folder", "Media/Encyclopedia/Tokens");
        filters.Add(p1);

        if (!String.IsNullOrEmpty(search))
        {
            SearchIndex.FilterPair p2 = new SearchIndex.FilterPair("name", search);
            filters.Add(p2);
        }

        SearchIndex.StartSearch(filters, AddSearchResult);
    }

    private void AddSearchResult(string file)
    {
        foundFiles.Enqueue(file);
    }

    private void ManualUpdate()
    {
        if (foundFiles.Count > 0)
        {
            // Only spawn one object at a time, especially if we are using the scrollbar
            // Only if the thumbs are within the size so we are not spawning new ones while they are off screen
            if (scrollbar.value < .3 || scrollbar.size > .5 || !scrollbar.gameObject.activeInHierarchy)
            {
                // Content that can't be shown is still taken off the queue and skipped.
                CreateToken(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(foundFiles.Dequeue()));
            }
        }
    }

    private bool CreateToken(ContentItem content)
    {
        if (content == null)
        {
            return false;
        }

        if (content.Content == null)
        {
            return false;
        }

        // Content from the drasavo library is a parent class of all drasavo content, so we need to cast it
        if (content.Content is DrasavoBaseMeta && ((DrasavoBaseMeta)content.Content).HideFromView)
        {
            return false;
        }

        // Create a new object using the library ui prefab
        GameObject obj = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/DrasavoTokenViewer"), tokenHolder) as GameObject;
        obj.GetComponent<DrasavoTokenViewer>().Initialize(content);
        obj.AddComponent<TooltipTextObjectOnClick>().SetHighlightText("Click and drag this onto the map");
        obj.GetComponent<TooltipTextObjectOnClick>().minimumHoverTime = 1f;

        return true;
    }

    public void SetIsPlayerToken(bool val)
    {
        arePlayerTokens = val;
        SetCorrectButtons();
    }

    private void SetCorrectButtons()
    {
        playerPlacementBtn.toggledOn = arePlayerTokens;
        npcPlacementBtn.toggledOn = !arePlayerTokens;
        playerPlacementBtn.RefreshButton();
        npcPlacementBtn.RefreshButton();
    }
}
