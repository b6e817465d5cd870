/*
 * Moves and zooms the main map camera, and can drive the player camera, in response to input
 * events: right-drag panning, edge scrolling during a left drag, hotkey movement and zoom, and
 * smooth pans toward a target point. Start registers the input handlers and a per-frame
 * ManualUpdate callback. ManualUpdate mirrors the main camera onto the player camera when
 * following is on, and advances pending pans. Most handlers that move or zoom by input clear the
 * pan flags, so that input overrides a pan in progress. Each move raises OnMapMoved, and each zoom
 * also raises OnMapZoomed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapMovement : MonoBehaviour
{
	/// <summary>
	/// Orthographic size thresholds for Scale, checked from smallMedRange upward, so they are
	/// expected in ascending order.
	/// </summary>
	public float smallMedRange;
	public float medRange;
	public float medBigRange;
	public float bigRange;
	public float minZoom;
	public float maxZoom;

    /// <summary>
    /// World point under the cursor when a right-drag began; Vector3.zero means no drag anchor has
    /// been recorded yet.
    /// </summary>
    private Vector3 mouseOffset;
    private Vector3 startPosition;
    private Vector3 prevMousePos;
    public Camera myCamera;

    /// <summary>
    /// Set by every move; ManualUpdate clears it each frame unless a right-drag is in progress.
    /// </summary>
    public static bool MapMoving;
    public static bool playerMapMoving = false;
    private bool mapPositionAdjust;
    public static MapMovement instance;
    /// <summary>
    /// Set on right-button press only when the cursor is off the UI, so drags that start on UI
    /// panels don't move the map.
    /// </summary>
    private bool validMoveStart = false;

    public static event VoidEvent OnMapMoved;
    public static event VoidEvent OnPlayerMapMoved;
    public static event VoidEvent OnMapZoomed;

    /// <summary>
    /// Hotkey direction, built up in ProcessHotkey and cleared after each WASDMovement step.
    /// </summary>
    Vector2 movement = new Vector2(0, 0);
    bool panning = false;
    Vector3 proposedPoint;

    bool playerPanning = false;
    Vector3 proposedPlayerPoint;

    private void Start()
    {
        instance = this;
        myCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        panning = false;
        playerPanning = false;

        InputManager.OnRightClickDown += TestUIForMovement;
        InputManager.OnRightClickDrag += AdjustPosition;
        InputManager.OnRightClickRelease += ResetAdjustPosition;
        InputManager.OnHotkeyPressed += ProcessHotkey;
        InputManager.OnLeftClickDrag += AutoPanMap;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    /// <summary>
    /// Runs each frame through EverythingManager. Mirroring copies size, position and rotation, so
    /// the player camera matches the main one exactly.
    /// </summary>
    private void ManualUpdate()
	{
        if (!mapPositionAdjust)
        {
            MapMoving = false;
        }

        CameraTest();
        if (MapOptions.playerFollowDM)
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize;
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position;
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles = CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles;
        }

        if (panning)
        {
            // Moves at 25.6 units per second. Example: a target 12.8 units away is reached in
            // about half a second; within 0.1 the pan ends.
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position = Vector3.MoveTowards(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position, proposedPoint, 25.6f * Time.deltaTime);
            if (Vector3.Distance(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position, proposedPoint) < .1f)
            {
                panning = false;
            }
        }
        if(playerPanning)
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position = Vector3.MoveTowards(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position, proposedPlayerPoint, 25.6f * Time.deltaTime);
            if (Vector3.Distance(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position, proposedPlayerPoint) < .1f)
            {
                playerPanning = false;
            }
        }
    }

    private void ProcessHotkey(string function)
    {
        // Mouse-wheel zoom is handled before the textbox and Ctrl guard, so it still works in
        // those states.
        if (function == "Zoom In MouseWheel")
        {
            ZoomIn();
        }
        else if (function == "Zoom Out MouseWheel")
        {
            ZoomOut();
        }

        if(TextBoxActive.isInTextbox || InputManager.CtrlHeld)
        {
            //don't allow non MouseWheel zooming while selecting an input or while holding down control.
            return;
        }

        switch (function)
        {
            case "Zoom In":
                ZoomIn();
                break;
            case "Zoom Out":
                ZoomOut();
                break;
            case "Map Scroll Up":
                // Movement follows the camera's own axes, so the direction keys stay
                // screen-relative when the camera is rotated.
                movement += ((Vector2)myCamera.transform.up) * MapOptions.wasdMoveSpeed;
                WASDMovement();
                break;
            case "Map Scroll Down":
                movement -= ((Vector2)myCamera.transform.up) * MapOptions.wasdMoveSpeed;
                WASDMovement();
                break;
            case "Map Scroll Left":
                movement -= ((Vector2)myCamera.transform.right) * MapOptions.wasdMoveSpeed;
                WASDMovement();
                break;
            case "Map Scroll Right":
                movement += ((Vector2)myCamera.transform.right) * MapOptions.wasdMoveSpeed;
                WASDMovement();
                break;
            case "Move camera to selected content":
                if(SelectedContentManager.NoOfSelectedContent == 0)
                {
                    return;
                }

                // Jumps to the centre kept by TileHolder, at the z of -100 used by every camera
                // placement here.
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position = new Vector3(TileHolder.instance.trueMiddle.x, TileHolder.instance.trueMiddle.y, -100);
                break;
        }
    }

    private void WASDMovement()
    {
        MapMoving = true;
        panning = false;
        playerPanning = false;

        // Scaled by orthographic size and frame time, so the on-screen speed stays the same at
        // every zoom.
        myCamera.transform.position += ((Vector3)movement * myCamera.orthographicSize * Time.deltaTime);
        OnMapMoved?.Invoke();
        movement = Vector2.zero;
    }

    /// <summary>
    /// Scrolls when the cursor is within 1/64 of the screen from an edge. Example: a
    /// 1920-pixel-wide screen gives a 30-pixel band.
    /// </summary>
    public void AutoPanMap()
	{
        if(CursorOnUI.StopPanning || !MapOptions.autoScroll || !MapRaycast.MouseOnScreen() || DraggedContent.dragging)
		{
            return;
		}

        panning = false;
        playerPanning = false;

        Vector2 resolution = new Vector2(Screen.width, Screen.height);
        float x = 0;
        float y = 0;

        if (InputManager.mousePosition.x < resolution.x / 64)
        {
            x = -1;
        }

        if (InputManager.mousePosition.x > resolution.x - (resolution.x / 64))
        {
            x = 1;
        }

        if (InputManager.mousePosition.y < resolution.y / 64)
        {
            y = -1;
        }

        if (InputManager.mousePosition.y > resolution.y - (resolution.y / 64))
        {
            y = 1;
        }

        if (x == 0 && y == 0)
        {
            return;
        }

        // Rotated by the negative map rotation, so pushing against a screen edge moves the view
        // toward that edge.
        movement = MathUtilities.RotateVector(new Vector2(x, y), -MapManagerUpgrade.CurrentMap.MapRotation);

        myCamera.transform.position += ((Vector3)movement * myCamera.orthographicSize * Time.deltaTime);

        OnMapMoved?.Invoke();
    }

    private void ZoomIn()
	{
        if(MapRaycast.CursorOnUI||!MapRaycast.MouseOnScreen() || InputManager.HotkeyHeldDown("Rotate placement") || InputManager.HotkeyHeldDown("Scale placement"))
		{
            return;
		}

        panning = false;
        playerPanning = false;

        if (myCamera.orthographicSize > minZoom)
        {
            MapMoving = true;

            // Compares the world point under the cursor before and after resizing, and shifts the
            // camera by the difference, so that point stays under the cursor. Example: size 20
            // becomes about 19.05.
            Vector2 mouseWorldPoint1 = myCamera.ScreenToWorldPoint(InputManager.mousePosition);
            myCamera.orthographicSize /= 1.05f;
            Vector2 mouseWorldPoint2 = myCamera.ScreenToWorldPoint(InputManager.mousePosition);
            Vector2 moveVector = mouseWorldPoint1 - mouseWorldPoint2;
            myCamera.transform.position += new Vector3(moveVector.x, moveVector.y, 0);

            // Clamps the size to minZoom once the step has overshot it.
            if (myCamera.orthographicSize < minZoom)
            {
                myCamera.orthographicSize = minZoom;
            }
            OnMapMoved?.Invoke();
            OnMapZoomed?.Invoke();
        }
    }

    /// <summary>
    /// Divides the size by value, so value above 1 zooms in; it has no cursor anchoring and does
    /// not cancel pans.
    /// </summary>
    public void ZoomInByAmount(float value)
	{
        if (myCamera.orthographicSize > minZoom)
        {
            MapMoving = true;

            myCamera.orthographicSize /= value;

            if (myCamera.orthographicSize < minZoom)
            {
                myCamera.orthographicSize = minZoom;
            }
            OnMapMoved?.Invoke();
            OnMapZoomed?.Invoke();
        }
    }

    /// <summary>
    /// Mirror of ZoomIn: it multiplies the size by 1.05, keeps the cursor point fixed, and clamps
    /// at maxZoom.
    /// </summary>
    private void ZoomOut()
	{
        if (MapRaycast.CursorOnUI || !MapRaycast.MouseOnScreen() || InputManager.HotkeyHeldDown("Rotate placement") || InputManager.HotkeyHeldDown("Scale placement"))
        {
            return;
        }

        panning = false;
        playerPanning = false;

        if (myCamera.orthographicSize < maxZoom)
        {
            MapMoving = true;

            Vector2 mouseWorldPoint1 = myCamera.ScreenToWorldPoint(InputManager.mousePosition);
            myCamera.orthographicSize *= 1.05f;
            Vector2 mouseWorldPoint2 = myCamera.ScreenToWorldPoint(InputManager.mousePosition);
            Vector2 moveVector = mouseWorldPoint1 - mouseWorldPoint2;
            myCamera.transform.position += new Vector3(moveVector.x, moveVector.y, 0);

            if (myCamera.orthographicSize > maxZoom)
            {
                myCamera.orthographicSize = maxZoom;
            }
            OnMapMoved?.Invoke();
            OnMapZoomed?.Invoke();
        }
    }

    public void ZoomOutByAmount(float value)
    {
        if (myCamera.orthographicSize < maxZoom)
        {
            MapMoving = true;

            myCamera.orthographicSize *= value;

            if (myCamera.orthographicSize > maxZoom)
            {
                myCamera.orthographicSize = maxZoom;
            }
            OnMapMoved?.Invoke();
            OnMapZoomed?.Invoke();
        }
    }

    /// <summary>
    /// Sets the orthographic size to 20.
    /// </summary>
    public void ResetZoomto100()
	{
        MapMoving = true;
        myCamera.orthographicSize = 20;
        OnMapMoved?.Invoke();
        OnMapZoomed?.Invoke();
    }

    /// <summary>
    /// Buckets the current orthographic size into five bands; a missing camera reports Small.
    /// </summary>
    public MapScale Scale
    {
        get
        {
            if (myCamera == null)
            {
                return MapScale.Small;
            }

            float i = myCamera.orthographicSize;

            if (i < smallMedRange)
            {
                return MapScale.Small;
            }

            if (i < medRange)
            {
                return MapScale.SmallMed;
            }

            if (i < medBigRange)
            {
                return MapScale.Med;
            }

            if (i < bigRange)
            {
                return MapScale.MedBig;
            }

            return MapScale.Big;
        }
    }

    public enum MapScale
    {
        Small,
        SmallMed,
        Med,
        MedBig,
        Big
    }

    private void TestUIForMovement()
    {
        validMoveStart = !MapRaycast.CursorOnUI;
    }

    /// <summary>
    /// On the first drag frame it records the anchor; each later frame shifts the camera by how far
    /// the cursor's world point has moved from it, so the map follows the cursor. Z is zeroed so
    /// depth is kept.
    /// </summary>
    private void AdjustPosition()
    {
        if (!validMoveStart)
        {
            return;
        }

        if (!MapRaycast.ValidInteractionCamera)
        {
            return;
        }

        panning = false;

        MapMoving = true;

        mapPositionAdjust = true;
        if (mouseOffset == Vector3.zero)
        {
            mouseOffset = myCamera.ScreenToWorldPoint(InputManager.mousePosition);
            startPosition = transform.position;
        }
        Vector3 MCoffset = (myCamera.ScreenToWorldPoint(InputManager.mousePosition) - mouseOffset + startPosition);
        MCoffset = new Vector3(MCoffset.x, MCoffset.y, 0);
        myCamera.transform.position -= MCoffset;
        OnMapMoved?.Invoke();
    }

    public void PlayerMapMoved()
    {
        OnMapMoved?.Invoke();
        OnPlayerMapMoved?.Invoke();
    }

    /// <summary>
    /// Clears the anchor so the next drag records a new one, and moves this object's offset into
    /// the camera before resetting it to zero.
    /// </summary>
    private void ResetAdjustPosition()
    {
        mouseOffset = Vector3.zero;
        startPosition = transform.position;
        myCamera.transform.position -= transform.position;
        transform.position = Vector3.zero;
        MapMoving = false;
        mapPositionAdjust = false;
        validMoveStart = false;
    }

    /// <summary>
    /// Finds the main camera again by tag whenever the reference is null.
    /// </summary>
    private void CameraTest()
	{
        if(myCamera == null)
		{
            myCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		}
    }

    public void MoveToDirectPoint(Vector2 point)
    {
        CameraTest();
        myCamera.transform.position = new Vector3(point.x, point.y, -100);
        OnMapMoved?.Invoke();
    }
    /// <summary>
    /// Only sets the target; ManualUpdate does the movement over the following frames.
    /// </summary>
    public void PanToPoint(Vector2 point)
    {
        panning = true;
        CameraTest();
        proposedPoint = new Vector3(point.x, point.y, -100);
    }
    public void PanPlayerToPoint(Vector2 point)
    {
        playerPanning = true;
        CameraTest();
        proposedPlayerPoint = new Vector3(point.x, point.y, -100);
    }

    public void SetDMCamZoom(float value)
    {
        CameraTest();
        panning = false;
        playerPanning = false;
        myCamera.orthographicSize = value;
        OnMapMoved?.Invoke();
        OnMapZoomed?.Invoke();
    }

    /// <summary>
    /// Cancels both pans, so a pan in progress can't pull the camera away from the new point.
    /// </summary>
    public void MovePlayerToDirectPoint(Vector2 point)
    {
        CameraTest();
        panning = false;
        playerPanning = false;
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position = new Vector3(point.x, point.y, -100);
    }

    /// <summary>
    /// Like MovePlayerToDirectPoint, but raises no event.
    /// </summary>
    public void SetPlayerCamPositionFromMapLoad(Vector2 point)
    {
        panning = false;
        playerPanning = false;
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position = new Vector3(point.x, point.y, -100);
    }
}
