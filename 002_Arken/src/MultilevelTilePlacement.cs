/*
 * Holds a list of tile objects for a multi-level placement. EndPlacement clears the list and the
 * private PlaceObject helper adds to it; Forget, Update, Placing and StartPlacement are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultilevelTilePlacement : IPlacementTool
{
    private List<GameObject> placingTiles;

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        placingTiles = null;
    }

    public void Forget()
    {
        // Do nothing
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

    }


    /// <summary>
    /// Instantiates the single-tile prefab under the holder at the mouse point, snapped when
    /// snapping is on, and appends it to placingTiles, which must be non-null at that point.
    /// </summary>
    void PlaceObject(ArkenTile t, int level, ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Vector2 startPos = mousePos;
        GameObject temp = Object.Instantiate(Resources.Load("Prefabs/Map/MapSingleTile"), mapTileHolder) as GameObject;
        if (MapOptions.SnapToGrid)
        {
            temp.transform.position = UIUtilities.MousePointToGridHalfCorner(startPos);
        }
        else
        {
            temp.transform.position = startPos;
        }
        placingTiles.Add(temp);
    }
}
