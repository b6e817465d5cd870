/*
 * Sets one grid tile's sprite, colour and sorting when it starts, then keeps its sorting in line
 * with the grid-behind-objects option and the map level. Every SetLayer overload ends in the
 * parameterless one. That one puts the tile on the MapGrid layer at a fixed top order when the
 * grid is in front, or on the Default layer at a level-dependent order when it is behind. Clearing
 * the map sets canSet to false, which blocks further layering until the next map load sets it
 * again.
 */
using UnityEngine;

public class GridObject : MonoBehaviour
{
    /// <summary>
    /// Static, so UpdateGridLayering re-sorts every tile currently subscribed.
    /// </summary>
    private static event VoidEvent OnLayeringUpdated;
    
    public string baseSpriteName;
    public Sprite fullSprite;
    public Sprite halfSprite;
    public Sprite dotSprite;

    SpriteRenderer myRenderer;
    bool canSet;

    void Start()
    {
        canSet = true;
        myRenderer = GetComponent<SpriteRenderer>();
        MapOptions.OnGridLayerChanged += SetLayer;
        MapOptions.OnMapLevelChanged += SetLayer;
        MapManagerUpgrade.OnMapCleared += Unsubscribe;
        MapManagerUpgrade.OnMapLoaded += Subscribe;

        // A GridDisplay value outside Full, Half and Dot leaves the prefab's own sprite in place.
        switch (MapOptions.gridDisplay)
        {
            case MapOptions.GridDisplay.Full:
                GetComponent<SpriteRenderer>().sprite = fullSprite;
                break;
            case MapOptions.GridDisplay.Half:
                GetComponent<SpriteRenderer>().sprite = halfSprite;
                break;
            case MapOptions.GridDisplay.Dot:
                GetComponent<SpriteRenderer>().sprite = dotSprite;
                break;
            default: break;
        }

        Color c = MapOptions.gridColour;
        myRenderer.color = new Color(c.r, c.g, c.b, MapOptions.gridTransparency);
        SetLayer(MapOptions.gridBehindObjects);
        OnLayeringUpdated += SetLayer;
    }

    public static void UpdateGridLayering()
    {
        if (OnLayeringUpdated != null) OnLayeringUpdated();
    }

    void Unsubscribe()
    {
        canSet = false;
        MapOptions.OnMapLevelChanged -= SetLayer;
        OnLayeringUpdated -= SetLayer;
    }

    void Subscribe(DrasavoMapUpgrade map)
    {
        canSet = true;
        // Removing before adding keeps the handler from being subscribed twice across repeated map
        // loads.
        OnLayeringUpdated -= SetLayer;
        OnLayeringUpdated += SetLayer;
        SetLayer(MapOptions.gridBehindObjects);
    }

    void SetLayer(int newLevel)
    {
        SetLayer(MapOptions.gridBehindObjects);
    }

    void SetLayer(bool val)
    {
        SetLayer();
    }

    void SetLayer()
    {
        // The level handler is removed on every call and re-added only in the behind-objects
        // branch. Level changes therefore reach the tile only while the grid is behind objects,
        // and at most once per change.
        MapOptions.OnMapLevelChanged -= SetLayer;
        if (!canSet) return;
        if (!MapOptions.gridBehindObjects)
        {
            myRenderer.sortingLayerName = "MapGrid";
            // 32767 is the highest sorting order Unity allows, so the tile draws above everything
            // else on the MapGrid layer.
            myRenderer.sortingOrder = 32767;
        }
        else
        {
            myRenderer.sortingLayerName = "Default";
            myRenderer.sortingOrder = MapLayerManagerUpgrade.GridTerrainLayer(MapOptions.mapLevel);
            MapOptions.OnMapLevelChanged += SetLayer;
        }
    }

    void OnDestroy() {
        MapOptions.OnGridLayerChanged -= SetLayer;
        MapOptions.OnMapLevelChanged -= SetLayer;
        MapManagerUpgrade.OnMapCleared -= Unsubscribe;
        MapManagerUpgrade.OnMapLoaded -= Subscribe;
        OnLayeringUpdated -= SetLayer;
    }
}
