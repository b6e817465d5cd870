/*
 * Clicking a map object makes the current map's player camera follow that object's UID, then calls
 * ForgetBrush. If there is no camera under the mouse, the raycast hits nothing, or the hit has no
 * MapObjectUpgrade, the click does nothing. Dragging and release do nothing, and the tool keeps no
 * state between calls.
 */
using UnityEngine;

public class SelectObjectPlacement : IPlacementTool
{
    public void Update(Vector2 mousePos)
    {

    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Camera selectedCamera = CameraManagement.MouseOnCamera;
        if (!selectedCamera)
        {
            return;
        }

        MapClickableObject clicked = MapRaycast.FireRaycast(-1, 1, selectedCamera, false, true);
        if (!clicked)
        {
            return;
        }

        MapObjectUpgrade clickedObj = clicked.GetComponent<MapObjectUpgrade>();
        if (!clickedObj)
        {
            return;
        }

        // The follow target is stored before the brush is forgotten, so it is already set whatever
        // ForgetBrush does next.
        MapManagerUpgrade.CurrentMap.SetPlayerCameraFollowID(clickedObj.MyTile.TileInfo.UID);
        PlaceMapTile.instance.ForgetBrush();
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }

    public bool CanForget() { return true; }
    public void Forget() { }
}
