/*
 * Moves the selected content to the layer position of the object clicked on release. EndPlacement
 * raycasts under the cursor and records the selection's current layering as an undoable action. It
 * then sets the sorting order of each selected item whose terrain-layer flag matches the clicked
 * object's. Finally it drops the brush and resets the placement type one frame later.
 */
using System.Collections;
using UnityEngine;

public class LayerPlacement : IPlacementTool
{
    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Start hit!");
        Camera c = CameraManagement.MouseOnCamera;
        if (c == null)
        {
            Debug.Log("No cam to hit");
            return;
        }

        MapClickableObject o = MapRaycast.FireRaycast(-1, 1, c);
        if (o == null)
        {
            Debug.Log("No object hit");
            return;
        }

        MapObjectUpgrade mou = o.GetComponent<MapObjectUpgrade>();
        if (mou == null)
        {
            Debug.Log("No clicked obj");
            return;
        }

        ArkenTilePresetBase clickedTile = mou.MyTile.TileInfo;
        // Recorded before any move, so the action captures the layering from before this click.
        MapActionManager.AddAction(new MapActionLayering(TileHolder.instance.SelectedTiles.ToArray()));

        if (MapOptions.placementType == MapOptions.PlacementType.Single)
        {
            foreach (ArkenTilePresetBase thisTile in SelectedContentManager.AllSelectedContent)
            {
                // Items whose terrain-layer flag differs from the clicked object's are left in
                // place.
                if (thisTile.OnTerrainLayer == clickedTile.OnTerrainLayer)
                {
                    // Single mode gives the content the clicked object's own sorting order.
                    MapLayerManagerUpgrade.MoveToSetLayer(thisTile, clickedTile.SortingOrder);
                }
            }
        }
        else if (MapOptions.placementType == MapOptions.PlacementType.Tile)
        {
            foreach (ArkenTilePresetBase thisTile in SelectedContentManager.AllSelectedContent)
            {
                if (thisTile.OnTerrainLayer == clickedTile.OnTerrainLayer)
                {
                    // Tile mode places the content one below the clicked object: a clicked order
                    // of 10 gives 9. Any other placement type moves nothing.
                    MapLayerManagerUpgrade.MoveToSetLayer(thisTile, clickedTile.SortingOrder - 1);
                }
            }
        }

        PlaceMapTile.instance.ForgetOnlyBrush();
        RunCoroutine.instance.Begin(SetPlacementAsNone());
    }

    public void Forget()
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    private IEnumerator SetPlacementAsNone()
    {
        yield return null; //Delay for one frame so that the mass deselect doesn't do anything
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, true);
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }
}
