/*
 * Ties a drop-shadow object to one map tile and keeps the shadow's image, position and sorting
 * order in step with that tile. Initialize binds the tile, builds a shadow-properties object
 * chosen by the tile's placement type, and subscribes to map-level, shadow-direction and
 * layer-refresh events. The subscribed flag keeps repeated calls from attaching those handlers
 * twice. Sorting order comes from MapLayerManagerUpgrade for the tile's map level, and OnDestroy
 * detaches every handler.
 */
using UnityEngine;

public class MapDropShadowUpgrade : MonoBehaviour
{
    private ITileDropShadow myDropShadowProperties;
    private DrasavoMapTileUpgradeBase baseTile;
    private Renderer myRenderer;
    private bool subscribed;

    public void Initialize(DrasavoMapTileUpgradeBase tile, bool fromMapLoad)
    {
        baseTile = tile;
        // For a preset named "Rock" this gives "Rock- DropShadow".
        gameObject.name = tile.TileInfo.PresetName + "- DropShadow";
        if (fromMapLoad)
        {
            // This handler is one-shot, because MapLoaded removes itself after its first call.
            MapManagerUpgrade.OnMapLoaded += MapLoaded;
        }

        // The shadow properties are built only on the first call, and later calls reuse them.
        if (myDropShadowProperties == null)
            CreateDSP();

        // Without this guard, each event would run its handler once per Initialize call.
        if (!subscribed)
        {
            MapOptions.OnMapLevelChanged += MapLevelChanged;
            MapOptions.OnDropShadowDirectionChanged += RefreshDropShadowPosition;
            baseTile.TileInfo.OnLayerUpdateRequired += SetSortLayerFromLayerRefresh;
            subscribed = true;
        }
    }

    void MapLoaded(DrasavoMapUpgrade map)
    {
        if (!subscribed)
        {
            subscribed = true;
        }
        SetSortLayer();
        MapManagerUpgrade.OnMapLoaded -= MapLoaded;
    }

    void MapLevelChanged(int i)
    {
        SetSortLayer();
    }

    void CreateDSP(bool fromMapLoad = false)
    {
        // Placement types not listed here leave myDropShadowProperties null, so the methods that
        // check it do nothing.
        switch (baseTile._placementType)
        {
            case MapOptions.ObjectPlacementType.Line:
                myDropShadowProperties = new TileDropShadowRepeatable();
                break;
            case MapOptions.ObjectPlacementType.Object:
            case MapOptions.ObjectPlacementType.ContentLink:
                myDropShadowProperties = new TileDropShadowObject();
                break;
        }

        if (myDropShadowProperties != null)
        {
            myDropShadowProperties.SetDropShadow(gameObject, baseTile.TileInfo);
            myDropShadowProperties.PositionUpdate(gameObject, baseTile.TileInfo);
            // The renderer is cached together with the properties, so SetSortLayer can rely on it
            // whenever the properties are non-null.
            myRenderer = GetComponent<Renderer>();

            if (!fromMapLoad)
                SetSortLayer();
        }
    }

    public void UpdateDropShadowImage(DrasavoMapTileUpgradeBase tile)
    {
        // If creation produced nothing earlier, it is retried here, and CreateDSP already applies
        // the image.
        if (myDropShadowProperties == null)
        {
            CreateDSP();
            return;
        }

        myDropShadowProperties.SetDropShadow(gameObject, baseTile.TileInfo);
    }

    public void RefreshDropShadow()
    {
        if (myDropShadowProperties != null)
        {
            RefreshDropShadowPosition();
            SetSortLayer();
        }
    }

    public void RefreshDropShadowPosition()
    {
        // Unity's bool conversion is false once the component is destroyed, and static events can
        // still reach it after that.
        if (!this)
            return;

        try
        {
            if (myDropShadowProperties != null && baseTile != null)
            {
                // The vector is recomputed from the current map settings before the shadow is
                // moved.
                baseTile.TileInfo.DropShadowProperties.RefreshDropShadowVector();
                myDropShadowProperties.PositionUpdate(gameObject, baseTile.TileInfo);
            }
        }
        catch(System.Exception ex)
        {
            if (!this)
                return;
            Debug.Log("Drop shadow issue detected!");
            Debug.Log("Message: " + ex.Message);
            Debug.Log("Properties: " + myDropShadowProperties);
            Debug.Log("Base tile: " + baseTile);
            Debug.Log("Object: " + gameObject);
            Debug.Log("Name: " + gameObject.name);
            Debug.Log("Tile info: " + baseTile.TileInfo);
            Debug.Log("Stack: " + ex.StackTrace);
            throw ex;
        }
    }

    private void SetSortLayerFromLayerRefresh()
    {
        SetSortLayer();
    }

    private void SetSortLayer()
    {
        try
        {
            if (myDropShadowProperties != null)
            {
                if (baseTile == null)
                {
                    Debug.Log("Base tile null");
                    return;
                }

                if (baseTile.TileInfo == null)
                {
                    Debug.Log("Preset null");
                    return;
                }
                // On levels without content, the current sorting order is left unchanged.
                if (!MapLayerManagerUpgrade.LevelHasContent(baseTile.TileInfo.MapLevel))
                    return;

                myRenderer.sortingOrder = MapLayerManagerUpgrade.DropShadowLayer(baseTile.TileInfo.MapLevel);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("Drop Shadow error! " + ex.Message);
        }
    }

    private void OnDestroy()
    {
        // The static events would otherwise keep a reference to this destroyed component, and
        // removing a handler that was never added has no effect.
        MapManagerUpgrade.OnMapLoaded -= MapLoaded;
        MapOptions.OnMapLevelChanged -= MapLevelChanged;
        MapOptions.OnDropShadowDirectionChanged -= RefreshDropShadowPosition;
        baseTile.TileInfo.OnLayerUpdateRequired -= SetSortLayerFromLayerRefresh;
    }
}
