/*
 * When the mouse is released, finds the map object under the cursor on whichever camera the cursor
 * is over and passes it to SelectViaEyedropper.Eyedrop; every other tool callback is empty.
 */
using UnityEngine;

public class EyedropperPlacement : IPlacementTool
{
    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Start hit!");
        // Each lookup step (camera, raycast hit, MapObjectUpgrade component) returns early with a
        // log message if it finds nothing, so Eyedrop is only reached with a non-null object.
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

        SelectViaEyedropper.Eyedrop(mou);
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

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }
}
