/*
 * A draggable element that, after the base drag step and when MapOptions.SnapToGrid is on, maps
 * its screen position into the world through the main camera, snaps it with
 * MousePointToGridHalfCorner, and maps it back.
 */
using UnityEngine;

public class MapSnappingMovableUI : MovableUI
{
    public override void DragUI()
    {
        base.DragUI();

        if (baseTransform != null)
        {
            if (MapOptions.SnapToGrid)
            {
                transform.position = MapRaycast.MapToScreen(UIUtilities.MousePointToGridHalfCorner(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main))), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            }

        }
    }
}
