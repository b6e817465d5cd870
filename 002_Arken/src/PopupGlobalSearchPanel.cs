/*
 * Runs a name search over the global index and shows the results as clickable buttons. Initialize
 * resets the panel and queries the index two frames later. Results arrive through ResultFound into
 * a queue, and Update turns at most one per frame into a button. Clicking a result runs the
 * caller's callback and then destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupGlobalSearchPanel : MonoBehaviour
{
    public Transform contentHolder;

    Queue<string> results;

    Action<string> resultClickedAction;

    private void Awake()
    {
        results = new Queue<string>();
    }

    public void Initialize(string search, Action<string> resultClicked)
    {
        resultClickedAction = resultClicked;
        // Chained after the caller's handler, so the click is handled before the panel is
        // destroyed.
        resultClickedAction += ItemSelected;

        UIUtilities.ClearButtons(contentHolder);
        StopAllCoroutines();
        // Replacing the queue drops results still waiting from an earlier search.
        results = new Queue<string>();
        StartCoroutine(StartSearch(search));
    }

    private void Update()
    {
        if(results.Count > 0)
        {
            CreateGlobalSearchResult(results.Dequeue());
        }
    }

    IEnumerator StartSearch(string search)
    {
        yield return null;
        yield return null;
        List<SearchIndex.FilterPair> filters = new List<SearchIndex.FilterPair>();
        filters.Add(new SearchIndex.FilterPair("name", search));
        SearchIndex.StartSearch(filters, ResultFound);
    }

    void ResultFound(string val)
    {
        results.Enqueue(val);
    }

    void CreateGlobalSearchResult(string result)
    {
        ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(result);
        // Paths that do not resolve to content produce no button.
        if (content == null)
            return;

        PopupGlobalSearchResult psr = Instantiate(GameObjectReference.instance.popupGlobalSearchResultButton, contentHolder).GetComponent<PopupGlobalSearchResult>();
        psr.Initialize(content, resultClickedAction);
    }

    private void ItemSelected(string val)
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        resultClickedAction = null;
        resultClickedAction -= ItemSelected;
    }
}
