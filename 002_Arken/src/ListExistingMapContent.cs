/*
 * Fills a list area with one layer-stack entry for each piece of map content of one kind, chosen
 * by contentType: text objects or built-in blur tiles. Enabling rebuilds the list over several
 * frames, and disabling detaches the entries.
 */
using System.Collections;
using UnityEngine;

public class ListExistingMapContent : MonoBehaviour
{
    public Transform textHolder;
    public string contentType;
    private GameObject layerStackTemplate;

    private void Awake()
    {
		// Loaded once in Awake; every entry is instantiated from this prefab.
		layerStackTemplate = Resources.Load("Prefabs/UI/Cartographer/Layering/LayerStackItem") as GameObject;
	}

    private void OnEnable()
    {
		StartCoroutine(PopulateExistingText());   
    }

    private void OnDisable()
    {
        ClearContent();
    }

	/// <summary>
	/// Walks the children from last to first because SetParent removes each child from textHolder,
	/// which would shift the indices of a forward loop. Each entry is hidden and unsubscribed
	/// before it is moved to the condemn pile.
	/// </summary>
	public void ClearContent()
    {
		for (int i = textHolder.childCount - 1; i >= 0; --i)
		{
            textHolder.GetChild(i).gameObject.SetActive(false);
            textHolder.GetChild(i).gameObject.GetComponent<LayerStackItemUI>().Unsubscribe();
            textHolder.GetChild(i).SetParent(Condemner.condemnPile);
		}
	}

	private IEnumerator PopulateExistingText()
    {
        ClearContent();
        
        // Matching content is gathered into a separate list first. Only objects that exist and are
        // active count.
        System.Collections.Generic.List<DrasavoMapTileUpgradeBase> contentList = new System.Collections.Generic.List<DrasavoMapTileUpgradeBase>();
        foreach (var content in MapManagerUpgrade.CurrentMap.AllContentDirectly)
            if (IsCorrectPlacementTypeForContent(content) && content.MyObject != null && content.MyObject.activeSelf)
                contentList.Add(content);

        foreach (var content in contentList)
        {
			CreateLayerItem(content.TileInfo);
			// Yields after each entry, so a long list is built one item per frame.
			yield return null;
		}
    }

    private bool IsCorrectPlacementTypeForContent(DrasavoMapTileUpgradeBase obj)
    {
        // contentType is matched case-insensitively. "blur" needs a built-in tile asset whose
        // preset name contains "Blur" (case-sensitive). Any other value, including "text", selects
        // text placements.
        switch (contentType.ToLower())
        {
            case "blur":
                return LoadedTiles.IsBuiltInAsset(obj.TileInfo) && obj._placementType == MapOptions.ObjectPlacementType.Tile && obj.TileInfo.PresetName.Contains("Blur");
            case "text":
			default:
                return obj._placementType == MapOptions.ObjectPlacementType.Text;
        }
	}

    private LayerStackItemUI CreateLayerItem(DrasavoTilePresetBase tileBase)
    {
		GameObject newLayerItem = Instantiate(layerStackTemplate, textHolder);
        // PreInitialize receives the tile info before Initialize runs.
        newLayerItem.GetComponent<LayerStackItemUI>().PreInitialize(tileBase);
        newLayerItem.GetComponent<LayerStackItemUI>().Initialize();

		return newLayerItem.GetComponent<LayerStackItemUI>();
	}
}
