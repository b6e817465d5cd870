/*
 * Offers a suggested filter as a button labelled "type: text". Selecting it adds the filter to the
 * browser or taskbar search it was initialized with, then destroys the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SuggestedSearchFilterBtn : MonoBehaviour
{
    public TextButton myText;
    private ContentLibraryFileBrowser browser;
    private TaskbarSearch taskbarBrowser;
    private SearchIndex.FilterPair myFilter;

    public void Initialize(SearchIndex.FilterPair filter, ContentLibraryFileBrowser b)
    {
        myText.Text = filter.FilterType + ": " + filter.FilterText;
        myFilter = filter;
        browser = b;
    }
    public void Initialize(SearchIndex.FilterPair filter, TaskbarSearch b)
    {
        myText.Text = filter.FilterType + ": " + filter.FilterText;
        myFilter = filter;
        taskbarBrowser = b;
    }

    public void SelectFilter()
    {
        if (browser!=null)
        {
            browser.AddSuggestedFilter(myFilter);
        }
        // Unlike SearchFilterBtn, both targets are checked independently, so if both were set,
        // both receive the filter.
        if (taskbarBrowser != null)
        {
            taskbarBrowser.AddSuggestedFilter(myFilter);
        }
        Destroy(gameObject);
    }
}
