/*
 * Shows one locked search filter as "type: text". It is initialized with either the content
 * library browser or the taskbar search, and RemoveFilter tells whichever one was set before
 * destroying this button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchFilterBtn : MonoBehaviour
{
    public ArkenText myText;
    private ContentLibraryFileBrowser browser;
    private TaskbarSearch taskbarBrowser;
    private SearchIndex.FilterPair myFilter;

    public void Initialize(SearchIndex.FilterPair filter, ContentLibraryFileBrowser b)
    {
        myText.Text = filter.FilterType + ": " + filter.FilterText;
        myFilter = filter;
        browser = b;
        // Started on RunCoroutine.instance rather than on this object, so it does not depend on
        // this object being active. It rebuilds this button's layout two frames later.
        RunCoroutine.instance.StartCoroutine(RefreshLayout());
    }

    public void Initialize(SearchIndex.FilterPair filter, TaskbarSearch b)
    {
        myText.Text = filter.FilterType + ": " + filter.FilterText;
        myFilter = filter;
        taskbarBrowser = b;
        RunCoroutine.instance.StartCoroutine(RefreshLayout());
    }

    public void RemoveFilter()
    {
        // The browser is checked first; the taskbar search is only told when no browser was set.
        if (browser != null)
        {
            browser.RemoveFilter(myFilter);
        }
        else if (taskbarBrowser!=null)
        {
            taskbarBrowser.RemoveFilter(myFilter);
        }
        Destroy(gameObject);
    }

    IEnumerator RefreshLayout()
    {
        yield return null;
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}
