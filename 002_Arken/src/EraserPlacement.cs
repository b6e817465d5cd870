/*
 * Erases map objects under the cursor during a drag and records the whole stroke as one undoable
 * delete. StartPlacement opens a fresh list. Placing hides each eligible object in a small circle
 * around the mouse and appends it to that list. EndPlacement turns the list into one
 * MapActionDelete, clears it and signals a map change. Forget also records whatever was collected,
 * and switches the tool off if the eraser is still selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class EraserPlacement : IPlacementTool
{
    /// <summary>
    /// Objects hidden during the current stroke; null between strokes.
    /// </summary>
    private List<MapObjectUpgrade> deletedObjects;

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // An empty stroke records no action, but the map-changed notice below is still sent every
        // time.
        if (deletedObjects != null && deletedObjects.Count > 0)
        {
            Debug.Log(deletedObjects.Count);
            MapActionManager.AddAction(new MapActionDelete(deletedObjects.ToArray()));
        }

        // Clearing the list means the next stroke starts from nothing, even if Placing runs before
        // StartPlacement.
        deletedObjects = null;
        MapManagerUpgrade.MapChanged(Vector2.zero, 0f, MapOptions.mapLevel);
    }

    public void Forget()
    {
        // Unlike EndPlacement, a non-null but empty list still produces a delete action here.
        if (deletedObjects != null)
        {
            MapActionManager.AddAction(new MapActionDelete(deletedObjects.ToArray()));
        }

        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Eraser)
        {
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, true);
        }
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Creates the list if Placing is reached while no stroke list exists.
        if (deletedObjects == null)
        {
            deletedObjects = new List<MapObjectUpgrade>();
        }

        // Every collider within 0.3 world units of the mouse is checked on each drag step.
        Collider2D[] hits = Physics2D.OverlapCircleAll(mousePos, 0.3f);
        foreach (Collider2D c in hits)
        {
            MapObjectUpgrade hitTile = c.gameObject.GetComponent<MapObjectUpgrade>();

            // Only unlocked objects on the map level being edited are eligible. The enabled eraser
            // flags then select by placement type: with only Barriers and Tiles set, objects and
            // lines under the brush are left alone.
            if (hitTile != null && hitTile.MyTile.TileInfo.MapLevel == MapOptions.mapLevel && !hitTile.MyTile.TileInfo.Locked)
            {
                if (MapOptions.eraserOptions.HasFlag(MapOptions.EraserOptions.Barriers) && hitTile.MyTile._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    // The object is deactivated, not destroyed, and is kept in the list for the
                    // delete action. A deactivated object's collider leaves the physics scene, so
                    // later overlap queries in the same stroke do not find it again.
                    c.gameObject.SetActive(false);
                    deletedObjects.Add(c.gameObject.GetComponent<MapObjectUpgrade>());
                }

                if (MapOptions.eraserOptions.HasFlag(MapOptions.EraserOptions.Objects) && hitTile.MyTile._placementType == MapOptions.ObjectPlacementType.Object)
                {
                    c.gameObject.SetActive(false);
                    deletedObjects.Add(c.gameObject.GetComponent<MapObjectUpgrade>());
                }

                if (MapOptions.eraserOptions.HasFlag(MapOptions.EraserOptions.Tiles) && hitTile.MyTile._placementType == MapOptions.ObjectPlacementType.Tile)
                {
                    c.gameObject.SetActive(false);
                    deletedObjects.Add(c.gameObject.GetComponent<MapObjectUpgrade>());
                }

                if (MapOptions.eraserOptions.HasFlag(MapOptions.EraserOptions.Repeatables) && hitTile.MyTile._placementType == MapOptions.ObjectPlacementType.Line)
                {
                    c.gameObject.SetActive(false);
                    deletedObjects.Add(c.gameObject.GetComponent<MapObjectUpgrade>());
                }
            }
        }
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        deletedObjects = new List<MapObjectUpgrade>();
    }
}
