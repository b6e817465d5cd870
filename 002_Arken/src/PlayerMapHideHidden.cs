/*
 * While its flag is on, finds objects on the DMOnly layer inside the player camera's view whose
 * tile is hidden or a barrier on the current map level, and calls HiddenCheck(false) on them.
 * prevFoundObjects holds the objects currently switched. Every recheck, every toggle and OnDisable
 * first call HiddenCheck(true) on them to restore them. Rechecks run on each map-move event while
 * the flag is on.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMapHideHidden : MonoBehaviour
{
    private bool hideHiddenObjects;

    public bool HideHidden
    {
        get { return hideHiddenObjects; }
    }

    private List<MapObjectUpgrade> prevFoundObjects;

    private int testMask;

    private void Awake()
    {
        prevFoundObjects = new List<MapObjectUpgrade>();
        hideHiddenObjects = false;

        //Find mask for objects on the DMOnly layer only
        testMask = LayerMask.GetMask("DMOnly");
    }

    /// <summary>
    /// Re-runs the check on enable, so objects in view are switched again if the flag stayed on
    /// while the component was disabled.
    /// </summary>
    private void OnEnable()
    {
        MapMovement.OnMapMoved += HideCheckIfMoved;

        if(hideHiddenObjects)
        {
            HiddenObjectCheck();
        }
    }

    private void HideCheckIfMoved()
    {
        if (hideHiddenObjects)
        {
            HiddenObjectCheck();
        }
    }

    private void HiddenObjectCheck()
    {
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
        float height = cam.orthographicSize;
        // The box covers the full view: an orthographic size of 5 and an aspect of 1.6 give a 16
        // by 10 box centred on the camera.
        Vector2 boxSize = new Vector2(cam.orthographicSize * cam.aspect, height) * 2;
        Collider2D[] results = Physics2D.OverlapBoxAll(cam.transform.position, boxSize, 0, testMask);

        List<MapObjectUpgrade> foundObjects = new List<MapObjectUpgrade>();
        foreach (Collider2D col in results)
        {
            MapObjectUpgrade obj = col.GetComponent<MapObjectUpgrade>();
            if (obj != null)
            {
                if (obj.MyTile.TileInfo.Hidden || obj.MyTile._placementType == MapOptions.ObjectPlacementType.Barrier)
                {
                    if(obj.MyTile.TileInfo.MapLevel == MapOptions.mapLevel)
                    {
                        foundObjects.Add(obj);
                    }                   
                }
            }
        }

        // Previous objects are restored before the new ones are switched, so an object found both
        // times ends at HiddenCheck(false).
        foreach(MapObjectUpgrade obj in prevFoundObjects)
        {
            obj.HiddenCheck(true);
        }

        foreach(MapObjectUpgrade obj in foundObjects)
        {
            obj.HiddenCheck(false);
        }

        prevFoundObjects = foundObjects;
    }

    public void ToggleHideHidden()
    {
        if(prevFoundObjects == null)
        {
            prevFoundObjects = new List<MapObjectUpgrade>();
        }

        hideHiddenObjects = !hideHiddenObjects;

        // Restoring before the flip means turning the flag off leaves no object switched.
        foreach (MapObjectUpgrade obj in prevFoundObjects)
        {
            obj.HiddenCheck(true);
        }

        SetHideHiddenImage();

        if (hideHiddenObjects)
        {
            HiddenObjectCheck();
        }
    }

    public void SetHideHidden(bool val)
    {
        if (prevFoundObjects == null)
        {
            prevFoundObjects = new List<MapObjectUpgrade>();
        }

        // Uses the same restore-then-check order as ToggleHideHidden, but with an explicit value;
        // setting the current value again still rechecks.
        hideHiddenObjects = val;

        foreach (MapObjectUpgrade obj in prevFoundObjects)
        {
            obj.HiddenCheck(true);
        }

        SetHideHiddenImage();

        if (hideHiddenObjects)
        {
            HiddenObjectCheck();
        }
    }

    public void SetHideHiddenImage()
    {
    }

    private void OnDisable()
    {
        foreach(MapObjectUpgrade obj in prevFoundObjects)
        {
            obj.HiddenCheck(true);
        }

        MapMovement.OnMapMoved -= HideCheckIfMoved;
    }
}
