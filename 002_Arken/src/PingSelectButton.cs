/*
 * Keeps a ping toolbar button's toggle and icon in step with the placement mode, and lets the
 * button pick which kind of ping to place. When the object placement is Ping, the button is
 * toggled on and its sprite is chosen from the placement type.
 */
using UnityEngine;
using UnityEngine.UI;

public class PingSelectButton : MonoBehaviour
{
    public Sprite questionSprite;
    public Sprite alertSprite;
    public Sprite standardSprite;

    private void Start()
    {
        MapOptions.OnPlacementTypeChangedUI += PlacementChanged;
        MapOptions.OnObjectPlacementTypeChangedUI += PlacementChanged;
    }

    private void OnDestroy()
    {
        MapOptions.OnPlacementTypeChangedUI -= PlacementChanged;
        MapOptions.OnObjectPlacementTypeChangedUI -= PlacementChanged;
    }

    void PlacementChanged()
    {
        // Read up front; the sprite switch below depends on this value.
        MapOptions.PlacementType m = MapOptions.placementType;

        GetComponent<DrasavoButton>().toggledOn = MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Ping;
        GetComponent<DrasavoButton>().RefreshButton();

        // When the button is off, the sprite keeps whatever it last showed.
        if (!GetComponent<DrasavoButton>().toggledOn) return;

        switch (m)
        {
            case MapOptions.PlacementType.Tile:
                GetComponent<Image>().sprite = questionSprite;
                break;
            case MapOptions.PlacementType.Circle:
                GetComponent<Image>().sprite = alertSprite;
                break;
            default:
                GetComponent<Image>().sprite = standardSprite;
                break;
        }
    }

    /// <summary>
    /// 1 selects Circle, 2 selects Tile, and any other value selects Single. With PlacementChanged,
    /// these show the alert, question and standard sprites.
    /// </summary>
    public void SelectPing(int val)
    {
        switch (val)
        {
            case 1:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Circle, false);
                break;
            case 2:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                break;
            default:
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                break;
        }

        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Ping, true);
        // Starts ping placement once both placement types are set.
        PlaceMapTile.instance.MapPingPlacement();
    }
}
