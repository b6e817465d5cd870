/*
 * Draws a rubber-band selection rectangle on the UI and, on release, selects the map tiles under
 * it. Mouse down records the start point in world space and shows the image. Each drag event
 * resizes the rect between that point, projected back to the screen, and the cursor. Release turns
 * the rect's canvas size into world units from the camera's orthographic size and aspect. It then
 * box-casts and passes the matching MapObjectUpgrade components to TileManager. All three input
 * handlers act only in Select mode and while no tile is being placed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class MapBoxSelect : MonoBehaviour
{
    Vector2 startPos;
    Vector2 endPos;
    Camera mapCam;
    bool dragStarted;

    void Start()
    {
        InputManager.OnLeftClickDrag += DragBox;
        InputManager.OnLeftClickDown += SetBoxStartPosition;
        InputManager.OnLeftClickRelease += EndBoxDrag;
        mapCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        dragStarted = false;

        // Applies the current colour straight away so the box never shows its prefab colour.
        MapOptions.OnSelectionBoxColorChanged += ColourChanged;
        ColourChanged(MapOptions.selectionBoxColor);
    }

    void OnDestroy()
    {
        InputManager.OnLeftClickDrag -= DragBox;
        InputManager.OnLeftClickDown -= SetBoxStartPosition;
        InputManager.OnLeftClickRelease -= EndBoxDrag;
        MapOptions.OnSelectionBoxColorChanged -= ColourChanged;
    }

    void ColourChanged(Color c)
    {
        GetComponent<DrasavoUIImage>().color = c;
    }

    void DragBox()
    {
        // The second test compares placementType with the numeric value of
        // ObjectPlacementType.Select, cast across the two enums.
        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Select || MapOptions.placementType == (MapOptions.PlacementType)MapOptions.ObjectPlacementType.Select)
        {
            if (dragStarted && !PlaceMapTile.isPlacingTile)
            {
                // endPos is updated only here, so a click with no drag leaves it equal to
                // startPos.
                endPos = mapCam.ScreenToWorldPoint(InputManager.mousePosition);
                // The start corner is kept in world space and projected again on every drag, so it
                // stays on the same map point if the camera moves during the drag.
                Vector2 pos1 = mapCam.WorldToScreenPoint(startPos);
                Vector2 pos2 = InputManager.mousePosition;
                transform.position = UIUtilities.TrueMiddlePoint(new List<Vector2> { pos1, pos2 });
                Vector2 size = pos2 - pos1;
                // sizeDelta is in canvas units, so the screen size is divided by the canvas scale.
                // For example, a 200 px drag at scale 2 gives 100.
                size = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) / CanvasManager.PopupCanvas.localScale.x;
                transform.GetComponent<RectTransform>().sizeDelta = size;
            }
        }
    }

    void SetBoxStartPosition()
    {
        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Select || MapOptions.placementType == (MapOptions.PlacementType)MapOptions.ObjectPlacementType.Select)
        {
            // A drag starts only on empty map space, not on the UI or on an object that is already
            // selected.
            if (!MapRaycast.CursorOnUI && !MapRaycast.ObjectUnderMouseIsSelected && MapRaycast.ValidInteractionCamera && !PlaceMapTile.isPlacingTile)
            {
                startPos = mapCam.ScreenToWorldPoint(InputManager.mousePosition);
                endPos = startPos;
                GetComponent<DrasavoUIImage>().enabled = true;
                transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                dragStarted = true;
            }
        }
    }

    void EndBoxDrag()
    {
        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Select || MapOptions.placementType == (MapOptions.PlacementType)MapOptions.ObjectPlacementType.Select)
        {
            // A plain click, with startPos equal to endPos, selects nothing here.
            if (dragStarted && startPos != endPos && !PlaceMapTile.isPlacingTile)
            {
                Vector2 boxCenter = MapRaycast.ScreenToWorldPoint(transform.position, mapCam);
                float height = (mapCam.orthographicSize * 2);
                // This gives the fraction of the screen height times the world height. For
                // example, sizeDelta.y 100, resolution 1080, scale 1 and orthographicSize 5 give
                // 100/1080 × 10 ≈ 0.93 world units.
                float boxHeight = (GetComponent<RectTransform>().sizeDelta.y / (DisplayManager.ScreenResolution.y / CanvasManager.PopupCanvas.transform.localScale.y)) * height;

                float width = height * mapCam.aspect;
                float boxWidth = (GetComponent<RectTransform>().sizeDelta.x / (DisplayManager.ScreenResolution.x / CanvasManager.PopupCanvas.transform.localScale.x)) * width;

                Vector2 boxSize = new Vector2(boxWidth, boxHeight);

                boxSize = new Vector2(Mathf.Abs(boxSize.x), Mathf.Abs(boxSize.y));

                // The cast uses the camera's z rotation so it lines up with a rotated view. A
                // distance of 0 makes it a pure overlap test.
                RaycastHit2D[] hits = Physics2D.BoxCastAll(boxCenter, boxSize, mapCam.transform.eulerAngles.z, Vector2.up, 0f);

                //get colliders from raycast info
                List<Collider2D> colliders = new List<Collider2D>();
                foreach (RaycastHit2D h in hits)
                {
                    colliders.Add(h.collider);
                }

                List<MapObjectUpgrade> col = new List<MapObjectUpgrade>();
                //if no tiles are appropriate, then see if there's an appropriate clickable object
                if (col.Count == 0)
                {
                    //first, convert to tiles
                    foreach (Collider2D c in colliders)
                    {
                        if (c.GetComponent<MapClickableObject>() != null)
                        {
                            // Holding Shift also picks objects whose MapClickableObject component
                            // is disabled.
                            if (c.GetComponent<MapClickableObject>().enabled || InputManager.ShiftHeld)
                            {
                                MapObjectUpgrade o = c.GetComponent<MapObjectUpgrade>();
                                // Only tiles on the current map level that are not SuperLocked are
                                // kept.
                                if (o != null && o.MyTile.TileInfo.MapLevel == MapOptions.mapLevel && !o.MyTile.TileInfo.SuperLocked)
                                {
                                    col.Add(o);
                                }
                            }
                        }
                    }
                }


                // This runs even when nothing matched, and then passes an empty array.
                TileManager.SelectTiles(col.ToArray());
            }
        }
        // The reset runs on every release, whatever the mode, so the box is hidden and the next
        // drag starts clean.
        startPos = Vector2.zero;
        endPos = Vector2.zero;
        GetComponent<DrasavoUIImage>().enabled = false;
        dragStarted = false;
    }
}
