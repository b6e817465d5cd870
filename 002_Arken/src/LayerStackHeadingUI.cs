/*
 * Builds and keeps up the rows listed under one heading, for terrain or object content as set by
 * showTerrainLayer. Rows are instantiated as siblings placed right after the heading's parent,
 * created from LayerContent in batches spread over frames, and then initialized. The panel's
 * refresh event triggers a full rebuild through ShowContent, while ContentAdded, ContentRemoved
 * and UpdateContent patch single rows. Each rebuild first stops running coroutines, so two
 * population passes never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LayerStackHeadingUI : MonoBehaviour
{
    public LayerStackPanel panel;
    public bool showTerrainLayer;
    public Transform toggledIndicator;
    /// <summary>
    /// The expanded state is mirrored onto the DrasavoButton and onto the indicator's flip.
    /// </summary>
    bool toggledOn = false;

    List<GameObject> layerStackItems;
    GameObject layerStackTemplate;

    void Start()
    {
        layerStackItems = new List<GameObject>();
        layerStackTemplate = Resources.Load("Prefabs/UI/Cartographer/Layering/LayerStackItem") as GameObject;

        // The heading starts out expanded and populates at once.
        toggledOn = true;
        StartCoroutine(PopulateLayerStack());
        GetComponent<DrasavoButton>().toggledOn = toggledOn;
        GetComponent<DrasavoButton>().RefreshButton();
    }

    private void OnEnable()
    {
        // ShowContent stays subscribed to the panel's refresh event only while this heading is
        // enabled.
        panel.OnRefreshSelection += ShowContent;
    }

    private void OnDisable()
    {
        panel.OnRefreshSelection -= ShowContent;
    }

    public void Toggle()
    {
        toggledOn = !toggledOn;
        // The indicator is flipped vertically (Y scale −1) while expanded.
        toggledIndicator.transform.localScale = new Vector3(1, toggledOn ? -1 : 1, 1);

        StopAllCoroutines();
        ShowContent();
    }

    /// <summary>
    /// Rebuilds the matching item in place and moves it after the last sibling whose preset has a
    /// lower LayerOrder (higher when the stack is reversed); presets not in the list are ignored.
    /// </summary>
    public void UpdateContent(DrasavoTilePresetBase preset)
    {
        LayerStackItemUI updatedItem = null;
        //Show new position than sort
        for (int i = 0; i < layerStackItems.Count; i++ )
        {
            LayerStackItemUI item = layerStackItems[i].GetComponent<LayerStackItemUI>();
            if (item.MyPreset == preset)
            {
                // OnDestroy is called directly to drop the row's preset handlers and pointer lines
                // before PreInitialize subscribes again, so handlers are not doubled.
                item.OnDestroy();
                item.PreInitialize(preset);
                item.Initialize();

                updatedItem = item;
                break;
            }
        }

        //We didnt find item
        if(updatedItem == null)
        {
            return;
        }

        // Tracks the highest sibling index among items that come before it in the stack order,
        // e.g. such items at indices 3 and 5 put the updated item after 5.
        int zeroIndex = 0;
        //Check if the content is lower or higher
        for (int i = 0; i < layerStackItems.Count; i++)
        {
            LayerStackItemUI item = layerStackItems[i].GetComponent<LayerStackItemUI>();
            if(MapOptions.reverseLayerStack ? item.MyPreset.LayerOrder > updatedItem.MyPreset.LayerOrder : item.MyPreset.LayerOrder < updatedItem.MyPreset.LayerOrder)
            {
                if(item.transform.GetSiblingIndex() > zeroIndex)
                {
                    zeroIndex = item.transform.GetSiblingIndex();
                }
                // SetSiblingIndex shifts the other siblings. A row at index 2 with a predecessor
                // at 5 goes to 5, and the predecessor drops to 4. A row at index 7 goes to 6.
                updatedItem.transform.SetSiblingIndex(updatedItem.transform.GetSiblingIndex() > zeroIndex ? zeroIndex + 1 : zeroIndex);
            }
        }
    }

    public void ContentAdded(DrasavoTilePresetBase preset)
    {
        // The new row is initialized, then rebuilt and repositioned by UpdateContent.
        LayerStackItemUI item = CreateLayerItem(preset);
        InitalizeLayerItem(item);
        UpdateContent(preset);
    }

    public void ContentRemoved(DrasavoTilePresetBase preset)
    {
        // Only the first row found for the preset is removed and destroyed.
        for (int i = 0; i < layerStackItems.Count; i++)
        {
            if (layerStackItems[i].GetComponent<LayerStackItemUI>().MyPreset == preset)
            {
                layerStackItems[i].GetComponent<LayerStackItemUI>().RemovedFromLayerStack();
                layerStackItems.RemoveAt(i);
                break;
            }
        }
    }

    void ShowContent()
    {
        // Any unfinished population pass is stopped before a new one starts or the rows are
        // cleared.
        StopAllCoroutines();
        if (toggledOn)
        {
            StartCoroutine(PopulateLayerStack());
        }
        else
        {
            ClearContent();
        }

        GetComponent<DrasavoButton>().toggledOn = toggledOn;
        GetComponent<DrasavoButton>().RefreshButton();
    }

    public void ClearContent()
    {
        // layerStackItems is only created in Start, so a call that arrives earlier would otherwise
        // meet null.
        if (layerStackItems == null)
        {
            layerStackItems = new List<GameObject>();
        }
        //Remove all content objects
        for (int i = layerStackItems.Count - 1; i >= 0; i--)
        {
            // Rows are hidden, detached from their preset's events and moved under the condemn
            // pile instead of being destroyed here.
            layerStackItems[i].SetActive(false);
            layerStackItems[i].GetComponent<LayerStackItemUI>().Unsubscribe();
            layerStackItems[i].transform.SetParent(Condemner.condemnPile);
        }

        layerStackItems = new List<GameObject>();

    }

    IEnumerator PopulateLayerStack()
    {
        ClearContent();

        int createdItems = 0;
        // SearchTerm arrives lowercased from the panel and names are lowercased here, so matching
        // ignores case; a null or empty term shows every preset.
        bool searchPanelEmpty = string.IsNullOrEmpty(panel.SearchTerm);
        foreach (var preset in LayerContent)
        {
            // Each preset adds 1 and each created row adds 10 more. When every preset matches, a
            // frame is yielded after 11 rows (121 > 110) and the count restarts.
            createdItems++;

            if(searchPanelEmpty || preset.PresetName.ToLower().Contains(panel.SearchTerm))
            {
                createdItems += 10;
                CreateLayerItem(preset);

                if (createdItems > 110)
                {
                    createdItems = 0;
                    yield return null;
                }
            }

        }

        // Rows are initialized only after every row has been created.
        foreach (GameObject item in layerStackItems)
        {
            InitalizeLayerItem(item.GetComponent<LayerStackItemUI>());
        }
    }

    List<DrasavoTilePresetBase> LayerContent
    {
        get
        {
            // With the panel's show-selected toggle on, this lists every selected preset on this
            // heading's layer, whatever its map level.
            if (panel.showSelectedToggle.isOn)
            {
                return SelectedContentManager.AllSelectedContent.Where(x => x.OnTerrainLayer == showTerrainLayer).ToList();
            }
            else
            {
                List<DrasavoTilePresetBase> sortedContent = new List<DrasavoTilePresetBase>();

                List<DrasavoMapTileUpgradeBase> tiles;

                if(MapOptions.reverseLayerStack)
                {
                    // Otherwise it lists current-map content on this layer and the current map
                    // level, ordered by LayerOrder (descending when the stack is reversed), and
                    // skips tiles whose object is missing or inactive.
                    tiles = MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull.Where(x => x.TileInfo.OnTerrainLayer == showTerrainLayer)
                                                                            .Where(x => x.TileInfo.MapLevel == MapOptions.mapLevel)
                                                                            .OrderByDescending(x => x.TileInfo.LayerOrder).ToList();
                }
                else
                {
                    tiles = MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull.Where(x => x.TileInfo.OnTerrainLayer == showTerrainLayer)
                                                                            .Where(x => x.TileInfo.MapLevel == MapOptions.mapLevel)
                                                                            .OrderBy(x => x.TileInfo.LayerOrder).ToList();
                }

                //Put in layerstack order!
                foreach (var tile in tiles)
                {
                    if (tile.MyObject != null)
                    {
                        if (tile.MyObject.activeSelf)
                        {
                            sortedContent.Add(tile.TileInfo);
                        }
                    }
                }

                return sortedContent;
            }
        }
    }

    LayerStackItemUI CreateLayerItem(DrasavoTilePresetBase p)
    {
        GameObject go = Instantiate(layerStackTemplate, transform.parent.parent);
        go.GetComponent<LayerStackItemUI>().PreInitialize(p);

        // The row goes after the heading's parent and the rows already made: with the parent at
        // index 4 and two rows, the new one lands at 7.
        go.transform.SetSiblingIndex(this.transform.parent.GetSiblingIndex() + 1 + layerStackItems.Count);

        layerStackItems.Add(go);

        return go.GetComponent<LayerStackItemUI>();
    }

    void InitalizeLayerItem(LayerStackItemUI item)
    {
        item.Initialize();
    }
}
