/*
 * Keeps a toggle button in step with the map's major object placement type: it listens for type
 * changes while enabled, sets its own type when clicked, and shows as on only while the current
 * type matches. The remaining methods pass clicks straight to the shared tile placer instance.
 */
using UnityEngine;

public class SetMapMajorPlacementMode : MonoBehaviour
{
    DrasavoButton myBtn;

    public MapOptions.ObjectPlacementType myType;

    private void Awake()
    {
        myBtn = GetComponent<DrasavoButton>();
    }

    private void OnEnable()
    {
        MapOptions.OnObjectPlacementTypeChanged += OnMapPlacementChanged;
        // Syncs at once on enable, because changes made while disabled raised no callback here.
        OnMapPlacementChanged();
    }

    private void OnDisable()
    {
        MapOptions.OnObjectPlacementTypeChanged -= OnMapPlacementChanged;
    }

    public void SetMapPlacement()
    {
        MapOptions.SetObjectPlacementType(myType, true);
    }

    private void OnMapPlacementChanged()
    {
        if (myBtn == null)
            return;
        if (myType == MapOptions.ObjectPlacementType.Multi)
            return; //multi does not get toggled ever
        // Keeps the old state so the button is only redrawn when its toggle actually flips.
        bool hasChanged = myBtn.toggledOn;
        myBtn.toggledOn = MapOptions.objectPlacementType == myType;
        if (myBtn.toggledOn != hasChanged)
            myBtn.RefreshButton();
        if (myBtn.toggledOn && GetComponent<SwapTabs>())
            GetComponent<SwapTabs>().SwapTab();
    }

    public void LightPlacement()
    {
        PlaceMapTile.instance.LightPlacement();
    }

    public void BarrierPlacment()
    {
        PlaceMapTile.instance.BarrierPlacement();
    }
    public void FlatColourPlacement()
    {
    }
    public void ContentEyedropper()
    {
        PlaceMapTile.instance.EyedropperPlacement();
    }

}
