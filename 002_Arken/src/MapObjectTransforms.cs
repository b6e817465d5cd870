/*
 * Drives an on-screen gizmo that moves, rotates and re-pivots the tiles selected in a TileHolder,
 * using mouse drags and named hotkeys. Initialize binds the gizmo to the group transform, the
 * holder and a camera. After that, ProcessHotkey and Update turn held hotkeys into start,
 * per-frame and end calls of the drag methods. Each edit moves or rotates the group transform or
 * single tiles, and UpdateMap then writes every child tile's position into its TileInfo and
 * reports lighting and listener changes. The position and rotation start methods record a
 * MapActionPreset of the selection and mark tiles as moving or rotating. The matching end methods
 * clear those marks, flag the holder's centre for recalculation, mark the map unsaved and raise
 * OnInteracting(false).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class MapObjectTransforms : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake and cleared in OnDestroy only while it still points at this
    /// component.
    /// </summary>
    public static MapObjectTransforms instance;
    public Transform mapObj;
    public RectTransform rotationObj;
    public RectTransform rotationGraphicObj;
    public RectTransform pivotObj;
    public RectTransform rotationPivotLine;
    private RectTransform myRect;
    private Camera mapCam;
    /// <summary>
    /// Handle angle around the pivot at the previous rotation frame, so each DragRotation call
    /// turns the objects only by the change since then. It is reset to 0 when the drag ends.
    /// </summary>
    private float prevAngle;
    /// <summary>
    /// Handle angle when the rotation drag began, used to show the total angle turned.
    /// </summary>
    private float startAngle;

    public event BoolEvent OnInteracting;

    /// <summary>
    /// Frame countdowns for the two hold hotkeys. Each press sets a counter to 2 and Update counts
    /// it down, so the drag ends shortly after presses stop arriving. The move counter rests at -1
    /// when idle, because Update turns its initial 0 into -1 on the first frame. The rotation
    /// counter rests at 0.
    /// </summary>
    int moveInputHotkey, rotationInputHotkey;
    bool positionDragging;

    TileHolder holder;
    /// <summary>
    /// Group position minus the mouse's world point at drag start. It is added back each frame so
    /// the group keeps its offset from the cursor instead of jumping onto it.
    /// </summary>
    Vector2 posDragOffset;
    /// <summary>
    /// Screen mouse position at drag start; the axis locks in DragPosition keep one of its
    /// coordinates.
    /// </summary>
    Vector2 mousePosStart;

    bool interacting;

    void Awake()
    {
        instance = this;
        // Hotkeys arrive as name strings and are matched in ProcessHotkey.
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Returns false without changes when either argument is null; otherwise it returns true or
    /// throws. It places this gizmo over the group's screen position and sets up the pivot handle.
    /// </summary>
    public bool Initialize(Transform obj, TileHolder h, Camera cam)
    {
        #region No tile holder
        if (obj == null || h == null)//Is a double check, it is also done at the call - but somehow it has happened that it goes in here when there is no tileholder.
        {
            return false;
        }

        holder = h;
        // Any TEMPScaleOverlay on this object gets the same holder.
        if (GetComponent<TEMPScaleOverlay>() != null)
        {
            GetComponent<TEMPScaleOverlay>().holder = h;
        }
        #endregion
        try
        {
            gameObject.SetActive(true);

            mapCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            mapObj = obj;
            myRect = this.GetComponent<RectTransform>();
            // The camera passed in replaces the one just found by tag, and is used for all later
            // screen and world conversions.
            mapCam = cam;
            myRect.transform.position = mapCam.WorldToScreenPoint(mapObj.position);

            // The rotation drag handle starts on top of its graphic.
            rotationObj.transform.position = rotationGraphicObj.transform.position;
            if (holder.SelectedTiles.Count > 0)
            {
                // With one tile, or with all pivots together, the handle is hidden and placed on
                // the shared pivot a frame later by SetPivotPos. With differing pivots it goes to
                // this gizmo's anchor origin. With no selected tiles the handle is left as it was.
                if (holder.SelectedTiles.Count == 1 || PivotsInSameLocation)
                {
                    pivotObj.gameObject.SetActive(false);
                    StartCoroutine(SetPivotPos());
                }
                else
                {
                    pivotObj.anchoredPosition = new Vector2(0, 0);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.Log("MapObjectTransform Initialization error. Details: ");
            Debug.Log("Message: " + e.Message);
            Debug.Log("Inner: " + e.InnerException);
            Debug.Log("MapCam: " + mapCam);
            Debug.Log("Obj: " + obj.name);
            Debug.Log("Map Obj: " + mapObj.name);
            Debug.Log("TileHolder: " + obj.GetComponent<TileHolder>());
            Debug.Log("MyRect: " + myRect);
            // Logs the state that was available, then rethrows as a NullReferenceException
            // carrying the original message and the original's inner exception.
            throw new NullReferenceException(e.Message, e.InnerException);
        }

    }

    /// <summary>
    /// Places the pivot handle on the first selected tile's pivot, converted to screen space, one
    /// frame after being started.
    /// </summary>
    IEnumerator SetPivotPos()
    {
        yield return null;

        // Stops if this object no longer exists by then.
        if (this.gameObject == null) yield break;
        if (PivotsInSameLocation) pivotObj.position = MapRaycast.MapToScreen(holder.SelectedTiles[0].transform.TransformPoint(holder.SelectedTiles[0].MyTile.TileInfo.Pivot.ToVector3), mapCam);
    }

    /// <summary>
    /// True when every non-null selected tile's pivot, taken in world space, lies within 0.1 units
    /// of the first one found. Also true when the list is null or holds no usable tile. Failures
    /// are logged in detail and rethrown.
    /// </summary>
    bool PivotsInSameLocation
    {
        get
        {
            try
            {
                Vector2 pivot = Vector2.zero;
                if (holder.SelectedTiles == null) return true;
                foreach (MapObjectUpgrade m in holder.SelectedTiles)
                {
                    if (m == null) continue;
                    Vector2 thisPivot = m.transform.TransformPoint(m.MyTile.TileInfo.Pivot.ToVector2());

                    // Vector2.zero means no reference yet, so the first pivot becomes the
                    // reference and is compared with itself. For example, pivots at (1,1),
                    // (1.05,1) and (2,1) give distances 0, 0.05 and 1, and the third returns
                    // false.
                    if (pivot == Vector2.zero)
                    {
                        pivot = thisPivot;
                    }

                    if (Vector2.Distance(pivot, thisPivot) > 0.1f)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.Log("Get pivot error!");
                Debug.Log("Me: " + gameObject);
                Debug.Log("Holder: " + holder);
                Debug.Log("Selected tiles list exists: " + holder.SelectedTiles);
                Debug.Log("No of selected tiles: " + holder.SelectedTiles.Count);
                Debug.Log("Each selected tile:");
                int tc = 0;
                foreach (MapObjectUpgrade m in holder.SelectedTiles)
                {
                    tc++;
                    Debug.Log("Tile " + tc + ": " + m.gameObject);
                    Debug.Log("Tile preset" + tc + ": " + m.MyTile.TileInfo);
                }
                Debug.Log("Message + Stack: " + e.Message + " -- " + e.StackTrace);
                throw e;
            }

        }
    }

    public bool Interacting
    {
        get
        {
            return interacting;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing in the gizmo runs while a tile is being placed.
        if (PlaceMapTile.isPlacingTile) return;
        if (mapObj != null && myRect != null)
        {
            // The pivot handle is visible only while Shift is held.
            pivotObj.gameObject.SetActive(InputManager.ShiftHeld);
            UpdatePivotLocation();
        }

        // A press sets the counter to 2; this frame drags and leaves 1. If no press comes, the
        // next frame drags again and leaves 0. The check below then ends the drag and parks the
        // counter at -1.
        if (moveInputHotkey > 0)
        {
            DragPosition();
            moveInputHotkey--;
        }
        if (moveInputHotkey == 0)
        {
            DragPositionEnd();
            moveInputHotkey = -1;
        }
        // The rotation handle follows the mouse before rotating. When the count reaches 0 the drag
        // ends in the same frame, so this counter rests at 0 instead of -1.
        if (rotationInputHotkey > 0)
        {
            rotationObj.position = InputManager.mousePosition;
            DragRotation();
            rotationInputHotkey--;
            if (rotationInputHotkey == 0) DragRotationEnd();
        }
    }

    /// <summary>
    /// Maps hotkey names to moves and rotations. Hotkeys are ignored during tile placement, while
    /// TileManager.Selecting is set, and before Initialize has bound a group.
    /// </summary>
    void ProcessHotkey(string key)
    {
        if (PlaceMapTile.isPlacingTile) return;
        if (TileManager.Selecting) return;
        if (mapObj != null && myRect != null)
        {
            switch (key)
            {
                case "Move up one square":
                    Debug.Log("MOving up! Selected countent count: " + SelectedContentManager.NoOfSelectedContent + " -- " + TileHolder.instance.SelectedTiles.Count);
                    MoveAmount(new Vector2(0, 1));
                    break;
                case "Move down one square":
                    MoveAmount(new Vector2(0, -1));
                    break;
                case "Move left one square":
                    MoveAmount(new Vector2(-1, 0));
                    break;
                case "Move right one square":
                    MoveAmount(new Vector2(1, 0));
                    break;
                case "Move up left one square":
                    MoveAmount(new Vector2(-1, 1));
                    break;
                case "Move up right one square":
                    MoveAmount(new Vector2(1, 1));
                    break;
                case "Move down left one square":
                    MoveAmount(new Vector2(-1, -1));
                    break;
                case "Move down right one square":
                    MoveAmount(new Vector2(1, -1));
                    break;
                // The X-square moves use MapOptions.customMoveValue as the step count.
                case "Move up X squares":

                    MoveAmount(new Vector2(0, MapOptions.customMoveValue));

                    break;
                case "Move down X squares":

                    MoveAmount(new Vector2(0, -MapOptions.customMoveValue));
                    break;
                case "Move left X squares":

                    MoveAmount(new Vector2(-MapOptions.customMoveValue, 0));
                    break;
                case "Move right X squares":

                    MoveAmount(new Vector2(MapOptions.customMoveValue, 0));

                    break;
                // Clockwise is a negative z angle, since positive z rotations turn
                // counter-clockwise in Unity's 2D view.
                case "Rotate 45 CW":
                    RotateCenterAmount(-45f);
                    break;
                case "Rotate 45 CCW":
                    RotateCenterAmount(+45f);
                    break;
                case "Rotate Pivot 45 CW":
                    RotatePivotAmount(-45f);
                    break;
                case "Rotate Pivot 45 CCW":
                    RotatePivotAmount(+45f);
                    break;
                case "Hold for movement":
                    // A drag starts only when the move counter is idle; repeated presses just
                    // refresh it to 2.
                    if (moveInputHotkey == -1) DragPositionStart();
                    moveInputHotkey = 2;
                    break;
                case "Hold for rotation":
                    // Same for rotation, whose idle value is 0.
                    if (rotationInputHotkey == 0) DragRotationStart();
                    rotationInputHotkey = 2;
                    break;
            }
        }
    }

    /// <summary>
    /// Moves the group by value steps at once. The step is scaled by 2.56 and turned by the player
    /// camera's z angle so it follows screen directions. For example, (0,1) with an unrotated
    /// camera moves 2.56 units up. The move is skipped if MoveTest finds a blocker.
    /// </summary>
    void MoveAmount(Vector2 value)
    {
        // Set so that DragPositionEnd does not return early and commits the move the same way as
        // after a drag.
        positionDragging = true;

        Vector2 mov = MathUtilities.RotateVector(value * 2.56f, CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles.z);

        if (MoveTest(mov)) mapObj.position += (Vector3)mov;

        DragPositionEnd();
    }

    /// <summary>
    /// Returns false if any selected tile with BlockedByMovementBlockers would cross a blocking
    /// tile along movement; an empty selection returns true. Each such tile casts a ray from its
    /// own position, as long as the movement.
    /// </summary>
    bool MoveTest(Vector2 movement)
    {
        for (int i = 0; i < holder.SelectedTiles.Count; i++)
        {
            MapObjectUpgrade myTile = holder.SelectedTiles[i];

            if (myTile.MyTile.TileInfo.BlockedByMovementBlockers)
            {
                RaycastHit2D[] hits = Physics2D.RaycastAll(myTile.transform.position, movement, movement.magnitude);

                foreach (RaycastHit2D h in hits)
                {
                    // Skips the tile's own collider.
                    if (h.collider.gameObject == myTile.gameObject) continue;
                    MapObjectUpgrade thisTile = h.collider.GetComponent<MapObjectUpgrade>();

                    // Only tiles that block movement, sit on the current map level and are not
                    // hidden count.
                    if (thisTile != null && thisTile.MyTile.TileInfo.Blocking.Movement && thisTile.MyTile.TileInfo.MapLevel == MapOptions.mapLevel && thisTile.MyTile.TileInfo.Hidden == false)
                    {
                        // Non-edge colliders always block. Edge colliders block only for
                        // repeatable presets; other edge hits are passed over.
                        if (h.collider is EdgeCollider2D)
                        {
                            if (!(thisTile.MyTile.TileInfo is DrasavoTilePresetRepeatable)) continue;
                            if (thisTile.MyTile.TileInfo.Blocking.OneWay)
                            {
                                // For one-way walls, the signed angle from the movement to the
                                // wall's direction at the hit point, taken in the wall's local
                                // space, decides. With OneWayDirection set, a positive angle
                                // blocks, meaning the wall direction lies counter-clockwise of the
                                // movement. Without it, a negative angle blocks. An angle of
                                // exactly 0 never blocks.
                                float angle = Vector2.SignedAngle(movement, (thisTile.MyTile.TileInfo as DrasavoTilePresetRepeatable).DirectionAtPosition(thisTile.transform.InverseTransformPoint(h.point)));
                                if (thisTile.MyTile.TileInfo.Blocking.OneWayDirection && angle > 0)
                                {
                                    return false;
                                }
                                else if (!thisTile.MyTile.TileInfo.Blocking.OneWayDirection && angle < 0)
                                {
                                    return false;
                                }
                            }
                            else return false;
                        }
                        else return false;
                    }
                }
            }

        }

        return true;
    }

    void RotateCenterAmount(float value)
    {
        // Turns the group about its own origin, then writes each selected tile's new world angle
        // and position to its TileInfo.
        mapObj.eulerAngles += new Vector3(0, 0, value);

        foreach (MapObjectUpgrade m in holder.SelectedTiles)
        {
            m.MyTile.TileInfo.SetRotation(m.transform.eulerAngles.z, false);
            m.MyTile.TileInfo.SetPosition(new SVector2(m.transform.position), false);
        }

        UpdateMap();
    }

    void RotatePivotAmount(float value)
    {
        // Turns the group about the world point under the pivot handle, so that point stays fixed.
        mapObj.RotateAround(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam), new Vector3(0, 0, 1), value);

        foreach (MapObjectUpgrade m in holder.SelectedTiles)
        {
            m.MyTile.TileInfo.SetRotation(m.transform.eulerAngles.z, false);
            m.MyTile.TileInfo.SetPosition(new SVector2(m.transform.position), false);
        }

        UpdateMap();
    }

    /// <summary>
    /// Sets the flag and raises OnInteracting with it.
    /// </summary>
    public void SetInteracting(bool val)
    {
        interacting = val;
        if (OnInteracting != null)
        {
            OnInteracting(val);
        }
    }

    /// <summary>
    /// Starts a position drag: records the selection with MapActionManager, marks selected tiles as
    /// moving and raises OnInteracting(true). Does nothing without a bound group or while
    /// selecting.
    /// </summary>
    public void DragPositionStart()
    {
        if (mapObj == null) return;
        if (TileManager.Selecting) return;
        MapActionManager.AddAction(new MapActionPreset(mapObj.GetComponent<TileHolder>().SelectedTiles.ToArray()));
        positionDragging = true;
        Vector2 a;
        if (CameraManagement.MouseOnCamera != null)
        {
            a = MapRaycast.ScreenToWorldPoint(Display.RelativeMouseAt(InputManager.mousePosition), CameraManagement.MouseOnCamera);
        }
        else a = MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, mapCam);

        // The mouse point is converted with the camera under the mouse if there is one, else the
        // map camera. DragPosition makes the same choice, so the offset stays consistent.
        posDragOffset = (Vector2)mapObj.position - MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera != null ? CameraManagement.MouseOnCamera : mapCam);
        foreach (MapObjectUpgrade m in TileHolder.instance.SelectedTiles)
        {
            m.MyTile.TileInfo.SetMoving(true);
        }
        mousePosStart = InputManager.mousePosition;
        if (OnInteracting != null)
        {
            OnInteracting(true);
        }

    }

    /// <summary>
    /// Called each frame of a drag. Does nothing while the map itself is moving or when no drag was
    /// started.
    /// </summary>
    public void DragPosition()
    {
        if ((!MapMovement.MapMoving) && positionDragging)
        {
            Vector2 mousePos = InputManager.mousePosition;
            // Lock state 1 keeps the start row and 2 keeps the start column; other values leave
            // the mouse free.
            if (MapOptions.lockPositionState == 1)//Horizontal
            {
                mousePos = new Vector2(mousePos.x, mousePosStart.y);
            }
            else if (MapOptions.lockPositionState == 2)//Vertical
            {
                mousePos = new Vector2(mousePosStart.x, mousePos.y);
            }
            if (MapOptions.SnapToGrid)
            {
                // With snapping, the target is the grid point for cursor plus offset, plus the
                // holder's trueMiddle-minus-snapPosition offset folded into one square by
                // NearestSquarePosition. This keeps the group's own offset from the grid.
                mousePos = UIUtilities.MousePointToGridCustomCorner(MapRaycast.ScreenToWorldPoint(mousePos, CameraManagement.MouseOnCamera != null ? CameraManagement.MouseOnCamera : mapCam) + posDragOffset, MapOptions.gridSnappingPoints) + NearestSquarePosition(new Vector2(holder.trueMiddle.x - holder.snapPosition.x, holder.trueMiddle.y - holder.snapPosition.y));
            }
            else
            {
                mousePos = MapRaycast.ScreenToWorldPoint(mousePos, CameraManagement.MouseOnCamera != null ? CameraManagement.MouseOnCamera : mapCam) + posDragOffset;
            }

            // The group moves only when the path is free, unless Shift is held to pass blockers.
            // It is moved through its Rigidbody2D, and UpdateMap still runs when the move is
            // refused.
            if (MoveTest(mousePos - (Vector2)mapObj.position) || InputManager.ShiftHeld) mapObj.GetComponent<Rigidbody2D>().position = mousePos;
            UpdateMap();
            interacting = true;
        }
    }

    /// <summary>
    /// Folds each coordinate into about -1.28 to 1.28 by adding or subtracting 2.56. For example, x
    /// 3.0 becomes 0.44 and y -2.0 becomes 0.56; values already in range come back unchanged.
    /// </summary>
    Vector2 NearestSquarePosition(Vector2 pos)
    {
        float outputX = pos.x;
        float outputY = pos.y;

        while(outputX > 1.28f)
        {
            outputX -= 2.56f;
        }
        while(outputX < -1.28f)
        {
            outputX += 2.56f;
        }
        while (outputY > 1.28f)
        {
            outputY -= 2.56f;
        }
        while (outputY < -1.28f)
        {
            outputY += 2.56f;
        }

        return new Vector2(outputX, outputY);
    }

    /// <summary>
    /// Ends a position drag and commits it: flags the holder's centre for recalculation, stops
    /// tiles moving, requests lighting updates for tiles whose _lightUpdates is false, refreshes
    /// and marks the map unsaved. Returns early when no drag is active, so a second call does
    /// nothing.
    /// </summary>
    public void DragPositionEnd()
    {
        if (mapObj == null) return;
        if (TileManager.Selecting) return;
        if (!positionDragging) return;
        positionDragging = false;
        mapObj.GetComponent<TileHolder>().FlagTrueMiddleCalculation();
        interacting = false;
        foreach (MapObjectUpgrade m in TileHolder.instance.SelectedTiles)
        {
            m.MyTile.TileInfo.SetMoving(false);
            if (!m.MyTile.TileInfo.LightProperties._lightUpdates) m.MyTile.TileInfo.LightingUpdateRequired();
        }
        UpdateMap();
        if (MapManagerUpgrade.CurrentMap != null) MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        if (OnInteracting != null)
        {
            OnInteracting(false);
        }
    }

    /// <summary>
    /// While not interacting and when all pivots coincide, keeps the pivot handle on the first
    /// selected tile's pivot in screen space; otherwise the handle stays where it is. Errors are
    /// logged and rethrown.
    /// </summary>
    public void UpdatePivotLocation()
    {
        try
        {
            if (gameObject == null) return;
            if (gameObject.activeSelf && gameObject.activeInHierarchy && interacting == false)
            {
                if (holder.SelectedTiles.Count == 0) return;
                if (holder.SelectedTiles[0] == null) return;
                if (holder.SelectedTiles[0].gameObject == null) return;
                if (PivotsInSameLocation) pivotObj.position = MapRaycast.MapToScreen(holder.SelectedTiles[0].transform.TransformPoint(holder.SelectedTiles[0].MyTile.TileInfo.Pivot.ToVector3), mapCam);
            }
        }
        catch (Exception e)
        {
            Debug.Log("PIVOT CRASH!");
            Debug.Log("Gameobject: " + gameObject);
            Debug.Log("PivotObj: " + pivotObj);
            Debug.Log("Holder: " + holder);
            Debug.Log("Holder selected tiles: " + holder.SelectedTiles);
            Debug.Log("No of selected tiles: " + holder.SelectedTiles.Count);
            Debug.Log("TileInfo: " + holder.SelectedTiles[0].MyTile.TileInfo);
            Debug.Log("Selected tile transform: " + holder.SelectedTiles[0].transform);
            Debug.Log("Pivot: " + holder.SelectedTiles[0].MyTile.TileInfo.Pivot.ToVector3);
            Debug.Log("Map camera: " + mapCam);
            Debug.Log("Pivot object position: " + pivotObj.position);
            Debug.Log("Pivots in same location? " + PivotsInSameLocation);
            Debug.Log("I'm active 1? " + gameObject.activeSelf);
            Debug.Log("I'm active 2? " + gameObject.activeInHierarchy);
            Debug.Log("Map raycast: " + MapRaycast.MapToScreen(holder.SelectedTiles[0].transform.TransformPoint(holder.SelectedTiles[0].MyTile.TileInfo.Pivot.ToVector3), mapCam));
            Debug.Log("Interacting: " + interacting);
            throw e;
        }

    }

    public void DragPivotStart()
    {
        if (OnInteracting != null)
        {
            OnInteracting(true);
        }
    }

    /// <summary>
    /// Writes the handle's world point into every tile under the group as its pivot, converted into
    /// that tile's local space. With snapping, the handle is first moved to the point
    /// MousePointToGridHalfCorner gives.
    /// </summary>
    public void DragPivot()
    {
        foreach (MapObjectUpgrade m in mapObj.GetComponentsInChildren<MapObjectUpgrade>())
        {
            if (MapOptions.SnapToGrid)
            {
                pivotObj.position = MapRaycast.MapToScreen(UIUtilities.MousePointToGridHalfCorner(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam)), mapCam);
                m.MyTile.TileInfo.SetPivot(m.transform.InverseTransformPoint(UIUtilities.MousePointToGridHalfCorner(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam))), true);
            }
            else
            {
                m.MyTile.TileInfo.SetPivot(m.transform.InverseTransformPoint(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam)), true);
            }
        }
        interacting = true;
    }

    /// <summary>
    /// Holding Ctrl at release snaps the handle and all pivots the same way as snapping during the
    /// drag; the map is then marked unsaved.
    /// </summary>
    public void DragPivotEnd()
    {
        if (InputManager.CtrlHeld)
        {
            pivotObj.position = MapRaycast.MapToScreen(UIUtilities.MousePointToGridHalfCorner(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam)), mapCam);
            foreach (MapObjectUpgrade m in mapObj.GetComponentsInChildren<MapObjectUpgrade>())
            {
                m.MyTile.TileInfo.SetPivot(m.transform.InverseTransformPoint(UIUtilities.MousePointToGridHalfCorner(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam))), true);
            }
        }
        interacting = false;
        if (MapManagerUpgrade.CurrentMap != null) MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        if (OnInteracting != null)
        {
            OnInteracting(false);
        }
    }

    /// <summary>
    /// Starts a rotation drag: records the selection, reads the handle's start angle around the
    /// pivot, reparents the handle, shows the pivot line and marks tiles as rotating.
    /// </summary>
    public void DragRotationStart()
    {
        if (TileManager.Selecting) return;
        MapActionManager.AddAction(new MapActionPreset(mapObj.GetComponent<TileHolder>().SelectedTiles.ToArray()));
        Vector2 direction = (rotationObj.position - pivotObj.position).normalized;
        // This angle is counter-clockwise from up, in -180 to 180: direction (-1,0) gives 90 and
        // (1,0) gives -90. DragRotation measures in 0 to 360, where (1,0) gives 270, so the first
        // step can differ by a full 360 turn, which leaves the objects in place.
        float angle = -Vector2.Angle(Vector2.up, direction);
        if (direction.x < 0) angle = -angle;
        prevAngle = angle;
        startAngle = angle;
        // The handle leaves this object's hierarchy for the drag; DragRotationEnd parents it back
        // and resets it onto its graphic.
        rotationObj.transform.parent = CanvasManager.PopunderCanvas.transform;
        SetRotationLine();
        rotationPivotLine.gameObject.SetActive(true);
        foreach (MapObjectUpgrade m in TileHolder.instance.SelectedTiles)
        {
            m.MyTile.TileInfo.SetRotating(true);
        }
        if (OnInteracting != null)
        {
            OnInteracting(true);
        }
    }

    void SetRotationLine()
    {
        rotationPivotLine.position = pivotObj.position;
        rotationPivotLine.sizeDelta = new Vector2(5, Vector2.Distance(pivotObj.position, rotationGraphicObj.position));
        rotationPivotLine.eulerAngles = new Vector3(0, 0, Mathf.Atan2(rotationGraphicObj.position.y - pivotObj.position.y, rotationGraphicObj.position.x - pivotObj.position.x) * Mathf.Rad2Deg + 270);
    }

    /// <summary>
    /// Each call measures the handle's angle around the pivot and turns by the change since
    /// prevAngle.
    /// </summary>
    public void DragRotation()
    {
        if (TileManager.Selecting) return;

        Vector3 directionFull;
        Vector2 direction;
        float angle;
        directionFull = rotationObj.position - pivotObj.position;
        direction = directionFull.normalized;
        angle = Vector2.SignedAngle(Vector2.up, direction);
        if (angle < 0) angle += 360;
        if (InputManager.CtrlHeld)
        {
            // Ctrl snaps the handle angle to the nearest multiple of 45. For example, 100 gives
            // (int)122.5 / 45 = 2, so 90; 350 becomes 360.
            angle = ((int)(angle + 22.5f) / 45) * 45;
        }
        // With Shift, each tile turns about its own pivot; otherwise the whole group turns about
        // the handle point.
        if (InputManager.ShiftHeld)
        {
            foreach (MapObjectUpgrade m in holder.SelectedTiles)
            {
                m.transform.RotateAround(m.transform.TransformPoint(m.MyTile.TileInfo.Pivot.ToVector3), new Vector3(0, 0, 1), (angle - prevAngle));
                m.MyTile.TileInfo.SetRotation(m.transform.eulerAngles.z, false);
                m.MyTile.TileInfo.SetPosition(new SVector2(m.transform.position), false);
            }
        }
        else
        {
            mapObj.RotateAround(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam), new Vector3(0, 0, 1), (angle - prevAngle));
            if (InputManager.CtrlHeld)
            {
                // With Ctrl, the group's own angle is also pulled to the nearest multiple of 45.
                // For example, z 100 has remainder 10 and turns back to 90, while z 130 has
                // remainder 40 and turns forward 5 to 135.
                float mod = MathUtilities.mod(mapObj.transform.eulerAngles.z, 45f);
                if (mod < 22.5f)
                {
                    mapObj.RotateAround(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam), new Vector3(0, 0, 1), -mod);
                }
                else
                {
                    mapObj.RotateAround(MapRaycast.ScreenToWorldPoint(pivotObj.position, mapCam), new Vector3(0, 0, 1), 45 - mod);
                }

            }
            foreach (MapObjectUpgrade m in holder.SelectedTiles)
            {
                m.MyTile.TileInfo.SetRotation(m.transform.eulerAngles.z, false);
                m.MyTile.TileInfo.SetPosition(new SVector2(m.transform.position), false);
            }
        }
        // The shown total turn is wrapped into -180 to 180. For example, start -90 and current 270
        // give -360, which wraps to 0.
        float aDiff = startAngle - angle;
        if (aDiff < -180)
        {
            aDiff += 360;
        }
        if (aDiff > 180)
        {
            aDiff -= 360;
        }
        AltHighlighter.instance.infoTextText = (aDiff).ToString("F2") + " deg";
        SetRotationLine();

        UpdateMap();
        UISoundManager.PlaySound(UISoundManager.SoundType.Rotate, transform.position.x);
        // Stored so the next frame turns only by the new change.
        prevAngle = angle;
        interacting = true;
    }

    /// <summary>
    /// Ends a rotation drag and commits angles and positions. It resets the handle and line, flags
    /// the holder's centre for recalculation, requests lighting updates, clears the angle readout
    /// and marks the map unsaved.
    /// </summary>
    public void DragRotationEnd()
    {
        if (TileManager.Selecting) return;
        foreach (MapObjectUpgrade m in holder.SelectedTiles)
        {
            m.MyTile.TileInfo.SetRotation(m.gameObject.transform.eulerAngles.z, false);
            m.MyTile.TileInfo.SetPosition(m.gameObject.transform.position);
        }
        prevAngle = 0;
        rotationObj.transform.parent = transform;
        rotationObj.transform.position = rotationGraphicObj.transform.position;
        rotationPivotLine.gameObject.SetActive(false);
        interacting = false;
        holder.FlagTrueMiddleCalculation();
        foreach (MapObjectUpgrade m in TileHolder.instance.SelectedTiles)
        {
            m.MyTile.TileInfo.SetRotating(false);
            if (!m.MyTile.TileInfo.LightProperties._lightUpdates) m.MyTile.TileInfo.LightingUpdateRequired();
        }
        AltHighlighter.instance.infoTextText = "";
        if (MapManagerUpgrade.CurrentMap != null) MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        if (OnInteracting != null)
        {
            OnInteracting(false);
        }
    }

    /// <summary>
    /// Writes the world position of every tile under the group into its TileInfo, then reports the
    /// change. When lighting is affected, a single child is reported at its own position and radius
    /// on the first selected tile's level. Several children are reported once per distinct map
    /// level, using the group centre and the holder's total radius.
    /// </summary>
    public void UpdateMap()
    {

        foreach (MapObjectUpgrade m in mapObj.GetComponentsInChildren<MapObjectUpgrade>())
        {
            m.MyTile.TileInfo.SetPosition(m.transform.position);
        }

        if (holder.triggersLightingChange)
        {
            if (mapObj.childCount == 1)
            {
                MapManagerUpgrade.MapChanged(mapObj.GetChild(0).position, UIUtilities.ObjectTrueRadius(mapObj.GetChild(0).gameObject), holder.SelectedTiles[0].MyTile.TileInfo.MapLevel);
            }
            else
            {
                List<int> mapLevels = new List<int>();
                foreach (MapObjectUpgrade m in holder.SelectedTiles)
                {
                    if (!mapLevels.Contains(m.MyTile.TileInfo.MapLevel)) mapLevels.Add(m.MyTile.TileInfo.MapLevel);
                }
                foreach (int i in mapLevels)
                {
                    MapManagerUpgrade.MapChanged(mapObj.transform.position, holder.totalObjectRadius, i);
                }
            }
        }
        // Listeners are refreshed only when holder.listenerSelected is set.
        if (holder.listenerSelected) MapManagerUpgrade.ListenerUpdateRequired();
    }
    /// <summary>
    /// Clears the static handle only if it still refers to this component, so a newer instance is
    /// kept.
    /// </summary>
    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
