/*
 * Mirrors the minor placement type onto a toggle button and, when clicked, sets that type, first
 * switching the major object placement type to the one this button sits under if it differs. It
 * listens for UI placement changes while enabled and refreshes on enable to catch changes made
 * while it was off.
 */
using UnityEngine;

public class SetMapMinorPlacementMode : MonoBehaviour
{
    public MapOptions.ObjectPlacementType majorType;
    public MapOptions.PlacementType myType;

    private void OnEnable()
    {
        MapOptions.OnPlacementTypeChangedUI += PlacementChanged;
        PlacementChanged();
    }

    public void SetMapPlacement()
    {
        if(MapOptions.objectPlacementType != majorType)
        {
            MapOptions.SetObjectPlacementType(majorType, true);
        }
        MapOptions.SetPlacementType(myType, true);
    }

    private void PlacementChanged()
    {
        if (this.gameObject == null)
            return;
        if (GetComponent<DrasavoButton>() != null)
        {
            GetComponent<DrasavoButton>().toggledOn = MapOptions.placementType == myType;
            GetComponent<DrasavoButton>().RefreshButton();
        }
        else
            Debug.Log("I still have minor placement!", this.gameObject);
    }

    private void OnDisable()
    {
        MapOptions.OnPlacementTypeChangedUI -= PlacementChanged;
    }

    /// <summary>
    /// Also unsubscribes here; removing a handler that is no longer attached is a no-op for C#
    /// events.
    /// </summary>
    private void OnDestroy()
    {
        MapOptions.OnPlacementTypeChangedUI -= PlacementChanged;
    }
}
