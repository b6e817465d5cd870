/*
 * Applies a search string as a name filter to a FilteredFilePanel and shows the search panel only
 * while the string is non-empty.
 */
using UnityEngine;

public class ModuleSearch : MonoBehaviour {
    public GameObject searchPanel;
    public FilteredFilePanel fileList;

    public void SearchResult(string search)
    {
        bool isSearchEmpty = string.IsNullOrEmpty(search);
        
        if (!isSearchEmpty)
        {
            // Removing first leaves a single name filter, replacing any earlier search term.
            fileList.RemoveFilter(FilteredFilePanel.Filters.Name);
            fileList.AddFilter(FilteredFilePanel.Filters.Name, search);
            fileList.RefreshPanel();
            GetComponent<SwapTabs>().SwapTab();
        }
        else
        {
            fileList.ResetFilters();
        }

        searchPanel.SetActive(!isSearchEmpty);
    }
}
