/*
 * Drives the flat colour brush. On enable, PlaceMapTile switches to flat colour placement using
 * the selector's colour. The colour picker's SetColour callback then re-applies the brush with
 * each colour chosen.
 */
using UnityEngine;

public class FlatColourPlacementPanel : MonoBehaviour
{
    public DrasavoColourSelector flatColourSelector;

    void OnEnable()
    {
        SetFlatColourPlacement();
    }

    private void OnDisable() {
        Debug.Log("Disablin panel");
    }

    // Set the brush that places flat colour
    public void SetFlatColourPlacement()
    {
        // If the brush is already flat colour, the selector first takes the selected preset's
        // tint, so re-enabling the panel keeps that colour rather than the selector's own.
        if(PlaceMapTile.instance.IsFlatColourPlacement())
        {
            flatColourSelector.SetColour(SelectedContentManager.CurrentlySelectedPreset.Tint);
        }
        PlaceMapTile.instance.FlatColourPlacement(flatColourSelector.CurrentColor);
    }

    public void StartFlatColourSelection()
    {
        flatColourSelector.SelectColour(SetColour, flatColourSelector.CurrentColor, Color.white);
    }

    public void SetColour(Color c)
    {
        PlaceMapTile.instance.FlatColourPlacement(c);
    }
}
