using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Turns input events into map picks: clicks select the topmost clickable object on the current map
/// level, and a press on selected content drags it.
/// </summary>
public class MapRaycast: MonoBehaviour
{
    /// <summary>
    /// Static so every instance shares one main camera; SetCamera swaps it for them all.
    /// </summary>
    private static Camera mainCam;
    /// <summary>
    /// Excluded from the next single-click pick so that repeated clicks without moving cycle down
    /// through stacked objects.
    /// </summary>
    private static MapClickableObject prevClickedObject;
    private bool dragging;
    private bool subscribed;
    private static int subscriberCount;

    void Start()
    {
        // Only the first instance looks the camera up, unless SetCamera was already called.
        if(mainCam == null)
        {
            mainCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }

        // The static handlers are attached once while any instance that has run Start is alive.
        subscribed = true;
        if(subscriberCount++ == 0)
        {
            InputManager.OnLeftClick         += LeftSingleRaycast;
            InputManager.OnLeftDoubleClick   += LeftDoubleRaycast;
            InputManager.OnLeftTripleClick   += LeftTripleRaycast;
            InputManager.OnRightClick        += RightSingleClick;
            InputManager.OnMouseMoved        += ResetLastSelectedObject;
        }
        InputManager.OnLeftClickDown     += StartDrag;
        InputManager.OnLeftClickHold     += ContinueDrag;
        InputManager.OnLeftClickRelease  += EndDrag;
    }

    void OnDestroy()
    {
        if(!subscribed)
        {
            return;
        }

        subscribed = false;
        InputManager.OnLeftClickDown     -= StartDrag;
        InputManager.OnLeftClickHold     -= ContinueDrag;
        InputManager.OnLeftClickRelease  -= EndDrag;

        if(--subscriberCount == 0)
        {
            InputManager.OnLeftClick         -= LeftSingleRaycast;
            InputManager.OnLeftDoubleClick   -= LeftDoubleRaycast;
            InputManager.OnLeftTripleClick   -= LeftTripleRaycast;
            InputManager.OnRightClick        -= RightSingleClick;
            InputManager.OnMouseMoved        -= ResetLastSelectedObject;
        }
    }

    /// <summary>
    /// Sets the camera for the map raycast
    /// </summary>
    /// <param name="cam">The camera we want to set</param>
    public static void SetCamera(Camera cam)
    {
        mainCam = cam;
    }

    public static void ResetCamera()
    {
        mainCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Checks if the camera on the mouse is in an 'allowed camera state' e.g. the program is focused and the mouse in on the PlayerScreen window
    /// </summary>
    public static bool ValidInteractionCamera
    {
        get
        {
            //Ignore check if it's on the main screen, normal rules apply
            if (InputManager.MouseScreen != 0)
            {
                //Return false if we're not running the player screen or if the program is not focused
                if (!DisplayManager.PlayerScreenActivated)
                {
                    return false;
                }

                //Return false if the programm is focused, but not on the player screen window
                if (InputManager.MouseScreen != DisplayManager.PlayerScreenNumber)
                {
                    return false;
                }
            }

            return true;            
        }
    }

    /// <summary>
    /// Left click triggering a raycast
    /// </summary>
    public static void LeftSingleRaycast()
    {
        // These modes handle clicks themselves, so a single click fires no selection raycast;
        // double and triple clicks still do.
        if(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Eyedropper
          || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.ContentSelector
          || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.LayerSelection
          || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.FoW)
        {
            return;
        }

        if(!ValidInteractionCamera)
        {
            return;
        }

        Camera cam = CameraManagement.MouseOnCamera;

        if(cam != null)
        {
            FireRaycast(0, 1, cam, false);
        }
    }

    /// <summary>
    /// Double click triggering a raycast
    /// </summary>
    public static void LeftDoubleRaycast()
    {
        if(!ValidInteractionCamera)
        {
            return;
        }

        Camera cam = CameraManagement.MouseOnCamera;

        if(cam != null)
        {
            FireRaycast(0, 2, cam, false);
        }
    }

    /// <summary>
    /// Triple click triggering a raycast
    /// </summary>
    public static void LeftTripleRaycast()
    {
        if(!ValidInteractionCamera)
        {
            return;
        }

        Camera cam = CameraManagement.MouseOnCamera;
        
        if(cam != null)
        {
            // A triple click also reaches locked objects and takes part in click cycling.
            FireRaycast(0, 3, cam, true);
        }
    }

    /// <summary>
    /// Right click resets the last clicked object
    /// </summary>
    public static void RightSingleClick()
    {
        if(!ValidInteractionCamera)
        {
            return;
        }
        
        prevClickedObject = null;
    }

    /// <summary>
    /// True if the mouse is currently on the given display
    /// </summary>
    /// <param name="display"></param>
    public static bool MouseOnScreen(int display = 0)
    {
        // Throws if display is not a valid index into Display.displays.
        return new Rect(0, 0, Display.displays[display].renderingWidth, Display.displays[display].renderingHeight).Contains(InputManager.mousePosition);
    }

    /// <summary>
    /// True if the cursor is currently on a UI Element
    /// </summary>
    public static bool CursorOnUI
    {
        get
        {
            // This only says the pointer is over some event-system object; the loop below keeps
            // just raycast-target graphics on the UI layer.
            if(EventSystem.current.IsPointerOverGameObject())
            {
                PointerEventData ped = new PointerEventData(EventSystem.current);
                ped.position = Input.mousePosition;
                
                List<RaycastResult> resultsBlocking = new List<RaycastResult>();
                EventSystem.current.RaycastAll(ped, resultsBlocking);

                if(resultsBlocking.Count > 0)
                {
                    foreach(RaycastResult r in resultsBlocking)
                    {
                        if(r.gameObject.layer == LayerMask.NameToLayer("UI"))
                        {
                            Graphic image = r.gameObject.GetComponent<Graphic>();
                            
                            if(image != null)
                            {
                                if(image.raycastTarget) return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
    
    /// <summary>
    /// Fires off a 'map raycast' and interacts with the top item that's hit (if any)
    /// </summary>
    /// <param name="mouse">0 for left, 1 for right, 2 for middle</param>
    /// <param name="clickCount">Argument input into Map Clicked that determines what should happen in a double click</param>
    /// <param name="camToHit">Camera to hit with a raycast</param>
    /// <param name="hitLocked">hit locked objects or not</param>
    /// <param name="setLastClicked">object hit will be set to last clicked object so repeats are ignored</param>
    public static MapClickableObject FireRaycast(int mouse, int clickCount, Camera camToHit, bool hitLocked = false, bool setLastClicked = true)
    {
        // Clicks are ignored over UI, and while a tile is being placed unless the mode is one that
        // picks existing objects.
        if (CursorOnUI || (PlaceMapTile.isPlacingTile && 
                            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Replace &&
                            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Eyedropper &&
                            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.ContentSelector &&
                            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.LayerSelection &&
                            MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.ObjectSelection))
        {
            return null;
        }

        // Runs for every click that gets past the gate, even one that hits nothing.
        FileSelection.FullDeselect(); 

        List<MapClickableObject> hitObjects = new List<MapClickableObject>();

        RaycastHit2D[] hits;

        // Cameras other than the main one may be on another display, so the mouse position is
        // first made relative to that display.
        if(camToHit != mainCam)
        {
            hits = Physics2D.GetRayIntersectionAll(camToHit.ScreenPointToRay(Display.RelativeMouseAt(InputManager.mousePosition)), 1000);
        }
        else
        {
            hits = Physics2D.GetRayIntersectionAll(camToHit.ScreenPointToRay(InputManager.mousePosition), 1000);
        }

        foreach ( RaycastHit2D hit in hits )
        {
            // Disabled clickables count as locked; they are only hit with Shift held, with
            // hitLocked, or on a triple click.
            if( hit.collider.GetComponent<MapClickableObject>() != null && (hit.collider.GetComponent<MapClickableObject>().enabled || InputManager.ShiftHeld || hitLocked || clickCount == 3))
            {
                hitObjects.Add(hit.collider.GetComponent<MapClickableObject>());
            }
        }

        // Cycling through stacked objects applies to single clicks with setLastClicked, and always
        // to triple clicks; a double click reuses the object from the first click.
        MapClickableObject hitObject = TopObject(hitObjects, (setLastClicked && clickCount == 1) || clickCount == 3);

        if(hitObject != null)
        {
            hitObject.Clicked(mouse, clickCount); 
        }
        else if(!InputManager.CtrlHeld && mouse >= 0)
        {
            TileManager.DeselectAll();
        }

        return hitObject;
    }

    /// <summary>
    /// Static method for 'maps raycast below the mouse' makes code easier to write
    /// </summary>
    /// <param name="camToHit"></param>
    public static MapClickableObject ObjectUnderMouse(Camera camToHit)
    {
        if(camToHit == null)
        {
            return null;
        }

        List<MapClickableObject> hitObjects = new List<MapClickableObject>();
        // Unlike TopObjectIsLocked this always uses the display-relative position, whatever camera
        // is passed.
        RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(camToHit.ScreenPointToRay(Display.RelativeMouseAt(InputManager.mousePosition)), 1000);

        foreach ( RaycastHit2D hit in hits )
        {
            if( hit.collider.GetComponent<MapClickableObject>() != null)
            {
                hitObjects.Add(hit.collider.GetComponent<MapClickableObject>());
            }
        }

        return TopObject(hitObjects, false);
    }

    /// <summary>
    /// Similar to above, but returns all objects that are hit
    /// </summary>
    /// <param name="camToHit"></param>
    public static List<MapClickableObject> AllObjectsUnderMouse(Camera camToHit)
    {
        if(camToHit == null)
        {
            return new List<MapClickableObject>();
        }

        List<MapClickableObject> hitObjects = new List<MapClickableObject>();

        RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(camToHit.ScreenPointToRay(Display.RelativeMouseAt(InputManager.mousePosition)), 1000);

        foreach ( RaycastHit2D hit in hits )
        {
            if( hit.collider.GetComponent<MapClickableObject>() != null)
            {
                hitObjects.Add(hit.collider.GetComponent<MapClickableObject>());
            }
        }

        return hitObjects;
    }
    

    /// <summary>
    /// Converts a screen point to a point it would be on the cartography map
    /// </summary>
    public static Vector2 ScreenToWorldPoint(Vector2 position, Camera cam)
    {
        return cam.ScreenToWorldPoint(position);
    }

    /// <summary>
    /// Converts a point on the cartography map to a screen point
    /// </summary>
    public static Vector2 MapToScreen(Vector2 position, Camera cam)
    {
        return cam.WorldToScreenPoint(position);
    }

    /// <summary>
    /// Converts a point on the cartography map to a point it would be on a player anchored screen
    /// </summary>
    public static Vector2 MapToPlayerAnchoredScreen(Vector2 position, RectTransform canvasTransform)
    {
        if (!DisplayManager.PlayerScreenActivated)
        {
            return Vector2.zero;
        }

        // The camera position is in pixels; it is scaled to canvas units and then shifted so the
        // canvas centre is the origin.
        Vector2 point = MapToScreen(position, CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI));
        point.x *= canvasTransform.rect.width/CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI).pixelWidth;
        point.y *= canvasTransform.rect.height/CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI).pixelHeight;

        return point - canvasTransform.sizeDelta/2;
    }

    /// <summary>
    /// True if the top object under the mouse is locked
    /// </summary>
    public static bool TopObjectIsLocked
    {
        get
        {
            if(CursorOnUI)
            {
                return false;
            }

            List<MapClickableObject> hitObjects = new List<MapClickableObject>();
            // Always the main camera with a raw mouse position, whatever screen the mouse is on.
            RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(mainCam.ScreenPointToRay(InputManager.mousePosition), 1000);

            foreach ( RaycastHit2D hit in hits )
            {
                if( hit.collider.GetComponent<MapClickableObject>() != null)
                {
                    hitObjects.Add(hit.collider.GetComponent<MapClickableObject>());
                }
            }

            if(hitObjects.Count == 0)
            {
                return false;
            }

            MapClickableObject topObject = TopObject(hitObjects, false);

            if(topObject == null)
            {
                return false;
            }

            // Locked content is shown by a disabled MapClickableObject.
            return topObject.enabled == false;
        }
    }

    /// <summary>
    /// Sorts through a list of map objects and returns the top object in both layers and on the map
    /// </summary>
    /// <param name="objects">List of objects to sort</param>
    private static MapClickableObject TopObject(List<MapClickableObject> objects, bool setLastClicked = true)
    {
        // -40000 is a floor below any layer or order value expected here; an object with no
        // renderer keeps it and wins only if nothing else does.
        int topLayer = -40000;
        List<MapClickableObject> topMapObjects = new List<MapClickableObject>();

        foreach(MapClickableObject m in objects)
        {
            // Every hit must carry MapObjectUpgrade with a tile, or this line throws.
            if(m.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.MapLevel == MapOptions.mapLevel)
            {
                int layerOffset = -40000;
            
                if(m.GetComponent<SpriteRenderer>() != null)
                {
                    layerOffset = SortingLayer.GetLayerValueFromID(m.GetComponent<SpriteRenderer>().sortingLayerID);
                }
                else if(m.GetComponent<LineRenderer>() != null)
                {
                    layerOffset = SortingLayer.GetLayerValueFromID(m.GetComponent<LineRenderer>().sortingLayerID);
                }
                else if(m.GetComponent<MeshRenderer>() != null)
                {
                    layerOffset = SortingLayer.GetLayerValueFromID(m.GetComponent<MeshRenderer>().sortingLayerID);
                }

                if(layerOffset > topLayer)
                {
                    topLayer = layerOffset;
                    topMapObjects = new List<MapClickableObject>();
                    topMapObjects.Add(m);
                }
                else if(layerOffset == topLayer)
                {
                    topMapObjects.Add(m);
                }
            }
        }

        int bestSelectedSorting = -40000;
        MapClickableObject bestMapObject = null;

        foreach(MapClickableObject map in topMapObjects)
        {
            // Skipping the previous pick gives the next object down; if it was the only candidate
            // the result is null, and the click then deselects.
            if(map == prevClickedObject && setLastClicked) continue;

            if(map.GetComponent<SpriteRenderer>())
            {
                if(map.GetComponent<SpriteRenderer>().sortingOrder > bestSelectedSorting)
                {
                    bestSelectedSorting = map.GetComponent<SpriteRenderer>().sortingOrder;
                    bestMapObject = map;
                }
            }
            else if(map.GetComponent<LineRenderer>())
            {
                if(map.GetComponent<LineRenderer>().sortingOrder > bestSelectedSorting)
                {
                    bestSelectedSorting = map.GetComponent<LineRenderer>().sortingOrder;
                    bestMapObject = map;
                }
            }
            else if(map.GetComponent<MeshRenderer>() && map.GetComponent<MeshRenderer>().sortingOrder > bestSelectedSorting)
            {
                bestSelectedSorting = map.GetComponent<MeshRenderer>().sortingOrder;
                bestMapObject = map;
            }
        }

        // Storing null here lets the next click start again at the top of the stack.
        if(setLastClicked)
        {
            prevClickedObject = bestMapObject;
        }

        return bestMapObject;
    }

    /// <summary>
    /// Resets prevClickedObject after mouse moved so that you can 'click' the same object with multiple clicks
    /// </summary>
    private static void ResetLastSelectedObject()
    {
        // Fired on mouse move, so cycling only goes on while the cursor stays still.
        prevClickedObject = null;
    }

    public static bool ObjectUnderMouseIsSelected
    {
        get
        {
            List<MapClickableObject> objects = MapRaycast.AllObjectsUnderMouse(CameraManagement.MouseOnCamera);

            if(objects.Count == 0)
            {
                return false;
            }

            foreach(MapClickableObject o in objects)
            {
                // True if any object under the cursor is selected, not only the top one.
                if(SelectedContentManager.IsPresetSelected(o.GetComponent<MapObjectUpgrade>().MyTile.TileInfo))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Start dragging if neccesary
    /// </summary>
    void StartDrag()
    {
        if(CursorOnUI)
        {
            return;
        }

        if(!ValidInteractionCamera)
        {
            return;
        }

        // Drags only start on already selected content; a press elsewhere falls through to normal
        // click selection.
        if(ObjectUnderMouseIsSelected && MapObjectTransforms.instance != null)
        {
            MapObjectTransforms.instance.DragPositionStart();
            dragging = true;
        }
    }
    
    /// <summary>
    /// Drag if neccesary
    /// </summary>
    void ContinueDrag()
    {
        // Once a drag has started it goes on over UI, so passing over a panel does not stop it.
        if(CursorOnUI && !dragging)
        {
            return;
        }

        if(dragging && MapObjectTransforms.instance != null)
        {
            MapObjectTransforms.instance.DragPosition();
        }
    }

    /// <summary>
    /// End click drag
    /// </summary>
    void EndDrag()
    {
        if(CursorOnUI && !dragging)
        {
            return;
        }

        // Cleared before DragPositionEnd, which is called on every release that gets this far, not
        // only after a drag.
        dragging = false;

        if(MapObjectTransforms.instance != null)
        {
            MapObjectTransforms.instance.DragPositionEnd();
        }
    }
}
