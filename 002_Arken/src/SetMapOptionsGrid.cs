/*
 * Holds a grid display mode, grid type and colour set on the component, and each method applies
 * one of them to MapOptions.
 */
using UnityEngine;

public class SetMapOptionsGrid : MonoBehaviour
{
    public MapOptions.GridDisplay myDisplay;
    public MapOptions.GridType myGridType;
    public Color myGridColor;

    public void SetGridType()
    {
        MapOptions.SetGridType(myGridType);
    }

    public void SetGridDisplay()
    {
        MapOptions.SetGridDisplay(myDisplay);
    }

    public void SetGridColor()
    {
        MapOptions.SetGridColour(myGridColor);
    }
}
