/*
 * Keeps the layer stack's search term and selection filter, and routes content changes to the
 * terrain or object heading by each preset's OnTerrainLayer flag. Additions and removals come from
 * selection events or from map layer events, depending on showOnlySelected, and
 * SetShowOnlySelected swaps one source for the other. Layer updates reposition single rows through
 * UpdateContent. Anything that needs a full rebuild raises OnRefreshSelection, which the headings
 * answer with ShowContent.
 */
using System.Collections.Generic;
using UnityEngine;

public class LayerStackPanel : MonoBehaviour
{
    public DrasavoCheckbox showSelectedToggle;
    bool showOnlySelected = false;

    private bool showTerrainLayer = true;
    private bool showObjectLayer = true;

    public LayerStackHeadingUI terrainLayerHeader;
    public LayerStackHeadingUI objectLayerHeader;

    public event VoidEvent OnRefreshSelection;

    string searchTerm;

    private void OnEnable()
    {
        // The refresh comes before subscribing, so the headings rebuild on every enable.
        RefreshLayerStack();
        MapOptions.OnMapLevelChanged += MapLevelChanged;

        MapLayerManagerUpgrade.OnLayersUpdated += LayersUpdated;

        // Only one source of add and remove events is attached, matching the current filter.
        if (showOnlySelected)
        {
            SelectedContentManager.OnSelectedItemAdded += ContentAdded;
            SelectedContentManager.OnSelectedItemRemoved += ContentRemoved;
        }
        else
        {
            MapLayerManagerUpgrade.OnContentAdded += ContentAdded;
            MapLayerManagerUpgrade.OnContentRemoved += ContentRemoved;
        }
    }

    private void OnDisable()
    {
        // Handlers are removed from both sources; removing one that was never attached does
        // nothing, so the active source need not be tracked.
        MapOptions.OnMapLevelChanged -= MapLevelChanged;
        SelectedContentManager.OnSelectedItemComplete -= RefreshLayerStack;
        SelectedContentManager.OnSelectedItemAdded -= ContentAdded;
        SelectedContentManager.OnSelectedItemRemoved -= ContentRemoved;

        MapLayerManagerUpgrade.OnLayersUpdated -= LayersUpdated;
        MapLayerManagerUpgrade.OnContentAdded -= ContentAdded;
        MapLayerManagerUpgrade.OnContentRemoved -= ContentRemoved;
    }

    void LayersUpdated(List<DrasavoTilePresetBase> content)
    {
        for (int i = 0; i < content.Count; i++)
        {
            if (content[i].OnTerrainLayer)
            {
                // UpdateContent rebuilds the matching row and moves it to its new layer order.
                terrainLayerHeader.UpdateContent(content[i]);
            }
            else
            {
                objectLayerHeader.UpdateContent(content[i]);
            }
        }
    }

    void ContentRemoved(List<DrasavoTilePresetBase> content)
    {
        for (int i = 0; i < content.Count; i++)
        {
            if (content[i].OnTerrainLayer)
            {
                terrainLayerHeader.ContentRemoved(content[i]);
            }
            else
            {
                objectLayerHeader.ContentRemoved(content[i]);
            }
        }
    }

    void ContentRemoved(DrasavoTilePresetBase content)
    {
        if (content.OnTerrainLayer)
        {
            terrainLayerHeader.ContentRemoved(content);
        }
        else
        {
            objectLayerHeader.ContentRemoved(content);
        }
    }

    void ContentAdded(List<DrasavoTilePresetBase> content)
    {
        // The list overloads route each preset the same way as the single-preset ones.
        for (int i = 0; i < content.Count; i++)
        {
            ContentAdded(content[i]);
        }
    }

    void ContentAdded(DrasavoTilePresetBase content)
    {
        if (content.OnTerrainLayer)
        {
            terrainLayerHeader.ContentAdded(content);
        }
        else
        {
            objectLayerHeader.ContentAdded(content);
        }
    }

    public void OpenWithCurrentlySelected()
    {
        // Only the toggle is switched on; the headings read its isOn when they rebuild and then
        // list selected content.
        showSelectedToggle.isOn = true;

        RefreshLayerStack();
    }

    void RefreshLayerStack()
    {
        Debug.Log("Refreshing stack");

        // The event is null when no heading is enabled and subscribed.
        if (OnRefreshSelection != null)
        {
            OnRefreshSelection();
        }
    }

    public void SetShowOnlySelected(bool val)
    {
        showOnlySelected = val;

        if (showOnlySelected)
        {
            //Unsubscribe
            MapLayerManagerUpgrade.OnContentAdded -= ContentAdded;
            MapLayerManagerUpgrade.OnContentRemoved -= ContentRemoved;

            //Subscribe
            SelectedContentManager.OnSelectedItemAdded += ContentAdded;
            SelectedContentManager.OnSelectedItemRemoved += ContentRemoved;
        }
        else
        {
            //Unsubscribe
            SelectedContentManager.OnSelectedItemAdded -= ContentAdded;
            SelectedContentManager.OnSelectedItemRemoved -= ContentRemoved;

            //Subscribe
            MapLayerManagerUpgrade.OnContentAdded += ContentAdded;
            MapLayerManagerUpgrade.OnContentRemoved += ContentRemoved;
        }

        RefreshLayerStack();
    }

    void MapLevelChanged(int level)
    {
        RefreshLayerStack();
    }

    public void SetSearchTerm(string term)
    {
        // Stored lowercased because the headings compare it with lowercased preset names; it stays
        // null until first set, and the headings treat null as no filter.
        searchTerm = term.ToLower();

        RefreshLayerStack();
    }

    public string SearchTerm
    {
        get
        {
            return searchTerm;
        }
    }
}
