/*
 * An on-screen box over the DM view that marks where the player camera looks. Dragging or resizing
 * the box moves and zooms that camera. Each frame, Update picks a mode from
 * MapOptions.playerFollowDM: linked mode fills a fixed rect at screen centre. Unlinked mode either
 * mirrors the player camera into screen space or, while moving is set by MouseDown, writes the box
 * back into the camera. ResizeView switches the pivot between the centre and the top-left corner
 * depending on Shift, and MouseUp restores the centre pivot. A bookmarks menu saves the box centre
 * as the start point or as a bookmark.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerMapBoxUI : MonoBehaviour
{
    RectTransform myTransform;
    public RectTransform header;
    public RectTransform resizer;
    /// <summary>
    /// moving and resizing are set together in MouseDown and cleared together in MouseUp.
    /// </summary>
    bool moving;
    /// <summary>
    /// True while the pivot is the top-left corner (0,1). In that state myTransform.position is the
    /// box corner rather than its centre.
    /// </summary>
    bool cornerPivot;
    public DrasavoButton playerScreenLinkBtn;
    public Image border;
    public DrasavoUIRawImage resizeUI;
    bool resizing;

    void Start()
    {
        myTransform = GetComponent<RectTransform>();
        resizing = false;
    }

    void OnEnable()
    {
        MapOptions.OnPlayerGMViewLinkChanged += SetLinkedButton;
        MapOptions.OnPlayerBorderColourChanged += SetBorderColour;
        // Centres the DM view on the player camera. If the DM camera is zoomed in further, meaning
        // its orthographicSize is smaller, the DM view is zoomed out to the player size plus 5.
        MapMovement.instance.MoveToDirectPoint(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position);
        if (CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize < CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize)
        {
            MapMovement.instance.SetDMCamZoom(CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize + 5);
        }
        SetLinkedButton();
        SetBorderColour(MapOptions.playerMapColor);
        // While resizing is set, any left-click release ends the drag through MouseUp.
        InputManager.OnLeftClickRelease += LeftClickReleaseTest;
    }

    private void LeftClickReleaseTest()
    {
        if (resizing)
        {
            MouseUp();
        }
    }

    void OnDisable()
    {
        MapOptions.OnPlayerGMViewLinkChanged -= SetLinkedButton;
        MapOptions.OnPlayerBorderColourChanged -= SetBorderColour;
        // Removes the three handlers OnEnable added; the DM camera moves made in OnEnable stay as
        // they are.
        InputManager.OnLeftClickRelease -= LeftClickReleaseTest;
    }

    void Update()
    {
        if (MapOptions.playerFollowDM)
        {
            MapLinked();
        }
        else
        {
            MapNotLinked();
        }
        // The header is pinned every frame. The resizer is pinned only when no resize is under
        // way, so the handle can move during a drag.
        header.anchoredPosition = new Vector2(0, 0);
        if (!resizing)
        {
            resizer.anchoredPosition = Vector3.zero;
        }
    }

    private void MapNotLinked()
    {
        // When not moving, the box follows the camera. While moving, the camera follows the box.
        // With cornerPivot set, half the box size, scaled by the popup canvas, is added to reach
        // the box centre. That point is converted to world space and its z is lowered by 100.
        if (!moving)
        {
            Camera playerCam = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            SetPosition(MapRaycast.MapToScreen(playerCam.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)));
            // Viewport (0,1) is the camera's top-left corner, projected to screen through the main
            // camera.
            Vector2 topRight = MapRaycast.MapToScreen(playerCam.ViewportToWorldPoint(new Vector3(0, 1, 0)), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            // The corner-to-centre difference, divided by the canvas scale, gives canvas units.
            // The next line takes absolute values and doubles them. For example, a centre at
            // (500,300) and a corner at (400,360) at scale 1 give (−100,60), then a size of
            // (200,120).
            myTransform.sizeDelta = (topRight - (Vector2)transform.position)/CanvasManager.CanvasRaycasterForDisplay(0).transform.localScale.x;
            myTransform.sizeDelta = new Vector2(Mathf.Abs(myTransform.sizeDelta.x), Mathf.Abs(myTransform.sizeDelta.y)) * 2;
        } else
        {
            //mouse dragging the rect
            //set player map position based on changes made to the rect representing sizes
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position = (Vector3)MapRaycast.ScreenToWorldPoint(transform.position + (cornerPivot ? new Vector3(myTransform.sizeDelta.x / 2, -myTransform.sizeDelta.y / 2) * CanvasManager.PopupCanvas.localScale.x : new Vector3(0, 0)), CameraManagement.GetCamera(CameraManagement.Cameras.Main)) - new Vector3(0, 0, 100);
            // The box's top-left corner is rotated by the negative of the player camera's z angle,
            // so a rotated camera still yields its true world corner.
            Vector2 topLeft = MapRaycast.ScreenToWorldPoint((Vector2)transform.position + MathUtilities.RotateVector(new Vector2(-myTransform.sizeDelta.x, myTransform.sizeDelta.y)/2, -CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.eulerAngles.z) * CanvasManager.CanvasRaycasterForDisplay(0).transform.localScale.x, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            Vector2 center = MapRaycast.ScreenToWorldPoint((Vector2)transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            // Snapping moves the camera so the corner lands on a grid corner. The corner and the
            // centre move by the same offset, so the size set from them is unchanged by snapping.
            if (MapOptions.SnapToGrid)
            {
                Vector2 topLeftGrid = UIUtilities.MousePointToGridFullCorner(topLeft);
                Vector2 addingTo = topLeftGrid - topLeft;
                CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position += (Vector3)addingTo;
                topLeft += addingTo;
                center += addingTo;
            }
            //need to do magic so that it will always be an x by y garanteed. zoom based on resizer y
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = Mathf.Abs(topLeft.y - center.y);
            // The size set just above is the vertical distance from corner to centre, which is
            // half the view height; for example, 12.5 − 7.5 gives 5. The map is then told the view
            // moved, and its player-camera follow is set off.
            MapMovement.instance.PlayerMapMoved();
            MapManagerUpgrade.CurrentMap.SetPlayerCameraFollowEnabled(false);
        }
        // The header layout differs by mode. Unlinked uses a bottom-left pivot with zero width
        // offset; linked uses a top-left pivot and is 100 units narrower.
        header.pivot = new Vector2(0, 0);
        header.sizeDelta = new Vector2(0, header.sizeDelta.y);
    }

    private void MapLinked()
    {
        // Linked mode ignores the camera and shows a fixed 3840×2160 rect centred on screen, using
        // integer-divided screen coordinates.
        transform.position = new Vector3(Screen.width / 2, Screen.height / 2);
        myTransform.sizeDelta = new Vector2(3840, 2160);
        header.pivot = new Vector2(0, 1);
        header.sizeDelta = new Vector2(-100, header.sizeDelta.y);
    }

    public void TogglePlayerMapLinked()
    {
        MapOptions.SetPlayerViewLinked(!MapOptions.playerFollowDM);
    }

    public void ResetToOneInchSize()
    {
        // Unlinking first means the next Update runs MapNotLinked, which redraws the box from the
        // new camera size.
        if (MapOptions.playerFollowDM)
        {
            MapOptions.SetPlayerViewLinked(false);
        }
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = DisplayManager.playerMapSetSize;
        resizer.anchoredPosition = Vector3.zero;
    }

    private void SetBorderColour(Color c)
    {
        border.color = c;
        resizeUI.color = c;
    }

    private void SetLinkedButton()
    {
        playerScreenLinkBtn.toggledOn = MapOptions.playerFollowDM;
        playerScreenLinkBtn.RefreshButton();
    }

    /// <summary>
    /// Setting moving makes the next Update drive the player camera from the box.
    /// </summary>
    public void MouseDown()
    {
        moving = true;
        resizer.anchoredPosition = Vector3.zero;
        resizing = true;
    }

    /// <summary>
    /// Puts the resizer back under this transform at zero offset. From the corner pivot it returns
    /// to the centre pivot, shifting the position by half the size times the popup scale, so the
    /// box stays in place. For example, size (200,120) at scale 1 moves the corner (400,360) to the
    /// centre (500,300).
    /// </summary>
    public void MouseUp()
    {
        moving = false;
        resizer.transform.SetParent(transform);
        resizer.anchoredPosition = Vector3.zero;
        resizing = false;
        if (cornerPivot)
        {
            cornerPivot = false;
            myTransform.pivot = new Vector2(.5f, 0.5f);
            myTransform.position = myTransform.position + new Vector3(myTransform.sizeDelta.x, -myTransform.sizeDelta.y, 0) / 2 * CanvasManager.PopupCanvas.localScale.x;
        }
    }
    void SetSize(Vector2 size)
    {
        myTransform.sizeDelta = size;
    }
    void SetPosition(Vector2 position)
    {
        myTransform.position = position;
    }

    /// <summary>
    /// With Shift held, the box resizes about its centre and the size is doubled. Without Shift, it
    /// resizes from the top-left corner.
    /// </summary>
    public void ResizeView()
    {
        if (InputManager.ShiftHeld)
        {
            if (cornerPivot)
            {
                myTransform.pivot = new Vector2(.5f, 0.5f);
                myTransform.position = myTransform.position + new Vector3(myTransform.sizeDelta.x, -myTransform.sizeDelta.y, 0) / 2 * CanvasManager.PopupCanvas.localScale.x;
                cornerPivot = false;
            }
        } else
        {
            if (!cornerPivot)
            {
                myTransform.pivot = new Vector2(0, 1);
                // The pivot shift here is scaled by the popup canvas scale, as is each switch back
                // to the centre pivot.
                myTransform.position = myTransform.position - new Vector3(myTransform.sizeDelta.x, -myTransform.sizeDelta.y, 0)/2 * CanvasManager.PopupCanvas.localScale.x;
                cornerPivot = true;
            }
        }
            // The resizer's local position has y flipped, and the width is set to height × camera
            // aspect, so the box keeps the player camera's shape. For example, a local position of
            // (80,−90) with a 16:9 aspect gives (160,90), or (320,180) with Shift.
            Vector2 delta = base.transform.InverseTransformPoint(resizer.transform.position);
        delta = new Vector2(delta.x, -delta.y);
        delta = new Vector2(delta.y * CameraManagement.GetCamera(CameraManagement.Cameras.Player).aspect, delta.y);
        SetSize(InputManager.ShiftHeld ? delta * 2 : delta);
    }

    public void SetResizeCursorOn()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.ResizeableTopLeft);
    }

    public void SetResizeCursorOff()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }

    /// <summary>
    /// The handler is removed when the menu closes, so ProcessRightClick only hears button presses
    /// while this menu exists.
    /// </summary>
    public void BookmarkButtonSelected()
    {
        RightClickMenu2 rcm = UIUtilities.RightClickMenu("Bookmarks");
        rcm.SetCustomButton("Set start point", new RightClickProperty("Player Box: Set start point"));
        rcm.SetCustomButton("Create bookmark here", new RightClickProperty("Player Box: Create bookmark here"));
        rcm.OnMenuClosed += RCMenuDestroyed;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    private void RCMenuDestroyed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty value)
    {
        if (value.Command == "Player Box: Set start point")
        {
            OverrideStartPoint();
        }
        if (value.Command == "Player Box: Create bookmark here")
        {
            PromptManager.BookmarkCreationPrompt(SetBookmarkName);
        }
    }

    private void OverrideStartPoint()
    {
        // The box centre, converted through the main camera, becomes the start point on the
        // current map level.
        MapManagerUpgrade.CurrentMap.StartPointBookmark.UpdatePosition(MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)));
        MapManagerUpgrade.CurrentMap.StartPointBookmark.UpdateLevel(MapOptions.mapLevel);
        PromptManager.TempPrompt("Start point set!", 1f);
    }

    private void SetBookmarkName(string identifier, string bookmarkName)
    {
        // Both values being null is treated as nothing entered.
        if (identifier == null && bookmarkName == null)
        {
            PromptManager.TempPrompt("No bookmark created", 0.75f);
            return;
        }
        MapBookmark b = null;
        Vector2 worldPos = MapRaycast.ScreenToWorldPoint(transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        // Every bookmark whose name or description matches is moved to the box centre and the
        // current level. b ends as the last match, or is built new if none matched.
        foreach (MapBookmark bookmark in MapManagerUpgrade.CurrentMap.Bookmarks)
        {
            if (bookmark.Name == identifier || bookmark.Description == bookmarkName)
            {
                b = bookmark;
                b.UpdatePosition(worldPos);
                b.UpdateLevel(MapOptions.mapLevel);
            }
        }
        if (b == null)
        {
            b = new MapBookmark(identifier, bookmarkName, worldPos, MapOptions.mapLevel);
        }
        // b is removed before it is added, so a bookmark that is already present is not listed
        // twice.
        MapManagerUpgrade.CurrentMap.RemoveBookmark(b);
        MapManagerUpgrade.CurrentMap.AddBookmark(b);
        Instantiate(Resources.Load("Prefabs/Map/MapBookmarkIconIndicator"), CanvasManager.PopunderCanvas);
        PromptManager.TempPrompt("Bookmark created!", 1f);
    }
}
