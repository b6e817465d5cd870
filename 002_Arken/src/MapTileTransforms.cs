using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using System;
using UnityEngine.Rendering;
using System.Linq;

/// <summary>
/// Drives rotation of the selected tiles from a drag handle; Initialize must succeed before any
/// drag method runs, since they all read mapObj and holder.
/// </summary>
public class MapTileTransforms : MonoBehaviour 
{
    // stuff the moveable gameObjects need
    Transform mapObj;
    public GameObject positionObj;
    public RectTransform rotationObj;
    RectTransform myRect;
    Camera mapCam;
    float scaleStartDistance;
    Vector3 startScale;
    Vector3 oldValue;

    float rotationStartValue;

    float prevAngle = 0;

    bool movableObjects = true; // optional for if needed for things that can't be moved     

    //For remembering where the tile is in the list
    TileHolder holder;

    //returns false if error
    public bool Initialize(Transform obj, TileHolder h, Camera cam)
    {
        mapObj = obj;
        // A null map object or holder makes Initialize return false without storing anything, so
        // the caller has to treat false as unusable.
        if(mapObj == null || h == null)
        {
            return false;
        }
        holder = h;
        movableObjects = true;




        // Click Dragging Stuff
        mapCam = cam;
        myRect = GetComponent<RectTransform>();
        SetStartRotation();
        return true;
    }


    public void DragPositionStart()
    {
        // The undo preset is recorded at drag start, before any change, so undo restores the
        // pre-drag state.
        MapActionManager.AddAction(new MapActionPreset(mapObj.GetComponent<TileHolder>().SelectedTiles.ToArray()));
    }

    //To know when to add map action, end of drag is fine
    public void DragPositionEnd()
    {

    }

    public void DragRotationStart()
    {
        MapActionManager.AddAction(new MapActionPreset(mapObj.GetComponent<TileHolder>().SelectedTiles.ToArray()));
        rotationStartValue = 0;
    }

    public void DragRotationTile()
    {
        // Puts rotation in relation to x axis, up 90 to the right is 0 degrees, and the next part will convert at the end
        Vector2 compareRelation = (MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, mapCam) - (Vector2)mapObj.position).normalized;
        // Angle from up, flipped so straight down is 0; e.g. a cursor straight above the object
        // gives 180 - 0 = 180.
        float angle = 180 - Vector2.Angle(Vector2.up, compareRelation);
        // Vector2.Angle is unsigned (0 to 180), so the side of the cursor sets the sign, giving a
        // range of -180 to 180.
        if (compareRelation.x < 0) 
        {
            angle = -angle;
        }

        if (InputManager.CtrlHeld)
        {
            // Snaps to the nearest multiple of 45, e.g. 100 becomes floor(122.5 / 45) * 45 = 90,
            // and 113 becomes 135.
            angle = Mathf.FloorToInt((angle + 22.5f) / 45) * 45;
        }

        // The rotation is applied as a delta from the previous angle, since the tiles' rotation can't be counted on to start at 0 or to be round numbers
        foreach(MapObjectUpgrade tile in holder.SelectedTiles)
        {
            DrasavoTilePresetTileable presetCheck = tile.MyTile.TileInfo as DrasavoTilePresetTileable;
            // Only the change since the last drag frame is added, so a tile's existing rotation is
            // kept rather than overwritten.
            tile.GetComponent<Renderer>().material.SetFloat("_Rotation", tile.GetComponent<Renderer>().material.GetFloat("_Rotation") + angle - prevAngle);
            presetCheck.SetTileRotation(tile.GetComponent<Renderer>().material.GetFloat("_Rotation"));
        }

        // Keeps the handle on a circle of radius 305 around the object, pointing at the cursor.
        rotationObj.localPosition = compareRelation * 305;

        // Must be stored after the loop; the next frame's delta is measured from this value.
        prevAngle = angle;
        UpdateMap();
        UISoundManager.PlaySound(UISoundManager.SoundType.Stretch, transform.position.x, 1f, 1f, false);
    }

    // Clean up after dragging
    public void DragRotationEnd()
    {
        rotationObj.transform.localPosition = Vector2.down * 305;

        // I need this return because it's trying to update the oldValue and oldScaleDim
        if (!movableObjects)
        {
            return;
        }

        oldValue = Vector3.positiveInfinity;
        // Resetting to 0 makes the next drag's first delta the full cursor angle from down.
        prevAngle = 0;
    }

    private void SetStartRotation()
    {
        if (!movableObjects)
            return;
        
        Vector2 relationToMouse = (rotationObj.position - this.transform.position).normalized;
        // Puts the handle on the same radius-305 circle, in its current direction from this
        // object.
        rotationObj.localPosition = relationToMouse * 305;
    }

    void UpdateMap()
    {
    }

    private void OnDestroy()
    {
        rotationObj.gameObject.SetActive(false);
    }
}
