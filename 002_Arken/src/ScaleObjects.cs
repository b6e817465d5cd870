/*
 * Stretches the current map selection through a box of eight on-screen handles: edge handles scale
 * along one axis, corner handles along both. Each drag runs in order. A StartDrag method records a
 * MapActionPreset of the selected tiles, measures the box in this transform's local space and
 * calls StartDragAllocations, which snapshots each item's scale and position and stores every tile
 * and line point as a fraction of the box. Each Drag call divides the current box size by that
 * measure, rescales items and rebuilds positions from the fractions. DragEnd reparents the handle
 * and snaps all handles to rest positions cached in Start.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class ScaleObjects : MonoBehaviour
{
    /// <summary>
    /// Handles the user drags. The four edge handles also bound the box that RelativePosition and
    /// NewRelativePos map fractions against, so corner drags move them along.
    /// </summary>
    public RectTransform leftHandle;
    public RectTransform rightHandle;
    public RectTransform topHandle;
    public RectTransform bottomHandle;
    public RectTransform topLeftHandle;
    public RectTransform topRightHandle;
    public RectTransform bottomLeftHandle;
    public RectTransform bottomRightHandle;
    /// <summary>
    /// Read only as the third argument of MathUtilities.GetPointOnLine in SetCorrectDiagonalSize;
    /// they are never dragged or reset here.
    /// </summary>
    public RectTransform invisibleTopLeftHandle;
    public RectTransform invisibleTopRightHandle;
    public RectTransform invisibleBottomLeftHandle;
    public RectTransform invisibleBottomRightHandle;

    /// <summary>
    /// Set true by every Drag method; together with twoAxisDrag it lets SetCorrectDiagonalSize act.
    /// </summary>
    bool dragging;
    /// <summary>
    /// True for corner drags: makes CalculateCenterPosition use the corner handles and lets
    /// SetCorrectDiagonalSize run.
    /// </summary>
    bool twoAxisDrag;
    /// <summary>
    /// Which corner is dragged: 1 top-left, 2 top-right, 3 bottom-left, 4 bottom-right, as set by
    /// the StartDrag methods and read by CalculateCenterPosition.
    /// </summary>
    int draggedTwoAxisHandle;

    /// <summary>
    /// The dragged handle's anchoredPosition at drag start. Only the corner DragEnd methods read it
    /// back, and every DragEnd clears it to zero.
    /// </summary>
    Vector2 anchorPos;
    /// <summary>
    /// Box size in local units at drag start along the dragged axis or axes. An edge drag stores 1
    /// for the axis it does not drive.
    /// </summary>
    Vector2 originalScale;
    Vector2 originalPos;
    /// <summary>
    /// Per selected tile, its position as fractions of the box taken at drag start: x is 0 at the
    /// right handle and 1 at the left, y is 0 at the top handle and 1 at the bottom. Awake creates
    /// it empty and StartDragAllocations replaces it on each drag.
    /// </summary>
    Dictionary<MapObjectUpgrade, Vector2> relativePos;
    /// <summary>
    /// Per repeatable tile, the fraction of each of its points in the same order as its Points, so
    /// CalculateNewPosition can hand them to SetPoints in order. Only StartDragAllocations creates
    /// it, so it must run before CalculateNewPosition's multi-selection path.
    /// </summary>
    Dictionary<MapObjectUpgrade, List<Vector2>> relativeLinePositions;

    /// <summary>
    /// Rest anchored positions of the eight visible handles, captured in Start and restored by
    /// ResetHandlePositions after every drag.
    /// </summary>
    Vector2 leftHandleAnchorPosition;
    Vector2 rightHandleAnchorPosition;
    Vector2 topHandleAnchorPosition;
    Vector2 bottomHandleAnchorPosition;
    Vector2 topLeftHandleAnchorPosition;
    Vector2 topRightHandleAnchorPosition;
    Vector2 bottomLeftHandleAnchorPosition;
    Vector2 bottomRightHandleAnchorPosition;

    void Awake()
    {
        relativePos = new Dictionary<MapObjectUpgrade, Vector2>();
    }

    /// <summary>
    /// Must run before any drag: the cached positions are what ResetHandlePositions restores, so
    /// they are taken while the handles are still at rest.
    /// </summary>
    private void Start()
    {
        leftHandleAnchorPosition = leftHandle.anchoredPosition;
        rightHandleAnchorPosition = rightHandle.anchoredPosition;
        topHandleAnchorPosition = topHandle.anchoredPosition;
        bottomHandleAnchorPosition = bottomHandle.anchoredPosition;
        topLeftHandleAnchorPosition = topLeftHandle.anchoredPosition;
        topRightHandleAnchorPosition = topRightHandle.anchoredPosition;
        bottomLeftHandleAnchorPosition = bottomLeftHandle.anchoredPosition;
        bottomRightHandleAnchorPosition = bottomRightHandle.anchoredPosition;

        // Re-evaluates handle visibility whenever the selection changes.
        SelectedContentManager.OnSelectedItemUpdated += TestSelection;
    }
    

    /// <summary>
    /// Maps a tile's TileInfo position to fractions of the box. Ymax and Ymin hold the right and
    /// left handles' world x, Xmax and Xmin the top and bottom handles' world y. Example: left 0,
    /// right 10, tile x 2.5 gives X = (10 - 2.5) / 10 = 0.75; top 8, bottom 0, tile y 6 gives Y =
    /// (8 - 6) / 8 = 0.25.
    /// </summary>
    Vector2 RelativePosition(MapObjectUpgrade preset)
    {
        float Ymax = MapRaycast.ScreenToWorldPoint(rightHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Ymin = MapRaycast.ScreenToWorldPoint(leftHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Xmax = MapRaycast.ScreenToWorldPoint(topHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float Xmin = MapRaycast.ScreenToWorldPoint(bottomHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float X = (Ymax - preset.MyTile.TileInfo.Position.x) / (Ymax - Ymin);
        float Y = (Xmax - preset.MyTile.TileInfo.Position.y) / (Xmax - Xmin);

        return new Vector2(X, Y);
    }

    /// <summary>
    /// Same mapping as the tile overload, for a world point. StartDragAllocations uses it for line
    /// points after moving them out of the tile's local space.
    /// </summary>
    Vector2 RelativePosition(Vector2 point)
    {
        float Ymax = MapRaycast.ScreenToWorldPoint(rightHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Ymin = MapRaycast.ScreenToWorldPoint(leftHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Xmax = MapRaycast.ScreenToWorldPoint(topHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float Xmin = MapRaycast.ScreenToWorldPoint(bottomHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float X = (Ymax - point.x) / (Ymax - Ymin);
        float Y = (Xmax - point.y) / (Xmax - Xmin);

        return new Vector2(X, Y);
    }

    /// <summary>
    /// Inverse of RelativePosition against the box as it is now: Lerp from right to left by the
    /// stored x fraction, and from top to bottom by y. With the earlier 0.75 and a box widened to
    /// left 0, right 20, X becomes 20 + (0 - 20) * 0.75 = 5, so the tile keeps its share of the
    /// width. Mathf.Lerp clamps the fraction to 0..1, so anything that started outside the handles
    /// comes back on an edge. The dictionary indexer throws for a tile not recorded at drag start,
    /// so CalculateNewPosition checks ContainsKey first.
    /// </summary>
    Vector2 NewRelativePos(MapObjectUpgrade preset)
    {
        float Ymax = MapRaycast.ScreenToWorldPoint(rightHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Ymin = MapRaycast.ScreenToWorldPoint(leftHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Xmax = MapRaycast.ScreenToWorldPoint(topHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float Xmin = MapRaycast.ScreenToWorldPoint(bottomHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float X = Mathf.Lerp(Ymax, Ymin, relativePos[preset].x);
        float Y = Mathf.Lerp(Xmax, Xmin, relativePos[preset].y);

        return new Vector2(X, Y);
    }

    /// <summary>
    /// Like NewRelativePos but for a stored line-point fraction. The result is a world point, which
    /// CalculateNewPosition converts back into the line tile's local space.
    /// </summary>
    Vector2 NewRelativelinePos(Vector2 point)
    {
        float Ymax = MapRaycast.ScreenToWorldPoint(rightHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Ymin = MapRaycast.ScreenToWorldPoint(leftHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x;
        float Xmax = MapRaycast.ScreenToWorldPoint(topHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float Xmin = MapRaycast.ScreenToWorldPoint(bottomHandle.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).y;
        float X = Mathf.Lerp(Ymax, Ymin, point.x);
        float Y = Mathf.Lerp(Xmax, Xmin, point.y);

        return new Vector2(X, Y);
    }

    /// <summary>
    /// Hides the eight visible handles when exactly one item is selected and only lines are
    /// selected. It shows them in every other case, including when nothing is selected.
    /// </summary>
    private void TestSelection()
    {
        bool state = !(SelectedContentManager.OnlyLinesSelected && SelectedContentManager.NoOfSelectedContent == 1);

        leftHandle.gameObject.SetActive(state);
        rightHandle.gameObject.SetActive(state);
        topHandle.gameObject.SetActive(state);
        bottomHandle.gameObject.SetActive(state);
        topLeftHandle.gameObject.SetActive(state);
        topRightHandle.gameObject.SetActive(state);
        bottomLeftHandle.gameObject.SetActive(state);
        bottomRightHandle.gameObject.SetActive(state);
    }

    /// <summary>
    /// During a corner drag, replaces each visible corner with MathUtilities.GetPointOnLine of its
    /// own position, its opposite corner and its invisible counterpart. The order matters:
    /// bottom-left reads top-right, and bottom-right reads top-left, after those two have already
    /// been moved in this call.
    /// </summary>
    void SetCorrectDiagonalSize()
    {
        if (dragging && twoAxisDrag)
        {
            topLeftHandle.position = MathUtilities.GetPointOnLine(topLeftHandle.position, bottomRightHandle.position, invisibleTopLeftHandle.position);
            topRightHandle.position = MathUtilities.GetPointOnLine(topRightHandle.position, bottomLeftHandle.position, invisibleTopRightHandle.position);
            bottomLeftHandle.position = MathUtilities.GetPointOnLine(bottomLeftHandle.position, topRightHandle.position, invisibleBottomLeftHandle.position);
            bottomRightHandle.position = MathUtilities.GetPointOnLine(bottomRightHandle.position, topLeftHandle.position, invisibleBottomRightHandle.position);
        }
    }

    #region Handle Drags
    /// <summary>
    /// Each handle runs StartDrag once, then Drag on each move, then DragEnd once; the variants
    /// differ only in which handles they measure. The action is added first, before any scale or
    /// position changes.
    /// </summary>
    public void LeftHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = false;
        anchorPos = leftHandle.anchoredPosition;
        // Width between the edge handles in this transform's local space. The vertical entry is
        // fixed at 1 because a side handle does not drive height.
        originalScale = new Vector2(transform.InverseTransformPoint(rightHandle.position).x - transform.InverseTransformPoint(leftHandle.position).x, 1f);
        originalPos = CalculateCenterPosition();
        // The dragged handle leaves this transform for the drag. DragEnd reparents it before
        // anchored positions are restored, since anchoredPosition is relative to the parent.
        leftHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void LeftHandleDrag()
    {
        dragging = true;
        // Current width over start width: a box that was 200 units wide and is now 300 gives 1.5.
        // If the handles cross, the ratio goes negative and CalculateNewScale keeps only its
        // absolute size.
        float newScale = (transform.InverseTransformPoint(rightHandle.position).x - transform.InverseTransformPoint(leftHandle.position).x) / originalScale.x;
        CalculateNewScale(new Vector2(newScale, 1));
        CalculateNewPosition();
    }

    public void LeftHandleDragEnd()
    {
        leftHandle.parent = transform;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void RightHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = false;
        anchorPos = rightHandle.anchoredPosition;
        originalScale = new Vector2(transform.InverseTransformPoint(rightHandle.position).x - transform.InverseTransformPoint(leftHandle.position).x, 1f);
        originalPos = CalculateCenterPosition();
        rightHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void RightHandleDrag()
    {
        dragging = true;
        float newScale = (transform.InverseTransformPoint(rightHandle.position).x - transform.InverseTransformPoint(leftHandle.position).x) / originalScale.x;
        CalculateNewScale(new Vector2(newScale, 1));
        CalculateNewPosition();
    }

    public void RightHandleDragEnd()
    {
        rightHandle.parent = transform;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void TopHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = false;
        anchorPos = topHandle.anchoredPosition;
        // Height is stored as an absolute value while TopHandleDrag divides a signed difference by
        // it. Pulling the top handle below the bottom one therefore gives a negative ratio, and
        // CalculateNewScale applies Mathf.Abs to the resulting scales.
        originalScale = new Vector2(1f, Mathf.Abs(transform.InverseTransformPoint(topHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y));
        originalPos = CalculateCenterPosition();
        topHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void TopHandleDrag()
    {
        dragging = true;
        float newScale = (transform.InverseTransformPoint(topHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y) / originalScale.y;
        CalculateNewScale(new Vector2(1, newScale));
        CalculateNewPosition();
    }

    public void TopHandleDragEnd()
    {
        topHandle.parent = transform;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void BottomHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = false;
        anchorPos = bottomHandle.anchoredPosition;
        originalScale = new Vector2(1f, Mathf.Abs(transform.InverseTransformPoint(topHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y));
        originalPos = CalculateCenterPosition();
        bottomHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void BottomHandleDrag()
    {
        dragging = true;
        float newScale = (transform.InverseTransformPoint(topHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y) / originalScale.y;
        CalculateNewScale(new Vector2(1, newScale));
        CalculateNewPosition();
    }

    public void BottomHandleDragEnd()
    {
        bottomHandle.parent = transform;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void TopLeftHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        // Corner drags set twoAxisDrag and a corner code so that CalculateCenterPosition and
        // SetCorrectDiagonalSize use the corner handles.
        twoAxisDrag = true;
        draggedTwoAxisHandle = 1;
        anchorPos = topLeftHandle.anchoredPosition;
        // Both entries are signed differences, here top-left minus right and top-left minus
        // bottom. Drag divides the same differences, so the signs cancel while the corner stays on
        // its side. For example, start (-200, 100) and now (-300, 150) give a ratio of (1.5, 1.5).
        originalScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(rightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y);
        originalPos = CalculateCenterPosition();
        topLeftHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void TopLeftHandleDrag()
    {
        dragging = true;
        // Corners are adjusted first so that the scale below is measured from the adjusted
        // top-left handle.
        SetCorrectDiagonalSize();
        Vector2 newScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(rightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y);
        Vector2 finalScale = new Vector2(newScale.x / originalScale.x, newScale.y / originalScale.y);
        // The left and top edge handles follow the corner, because the relative-position maps read
        // the edge handles as the box bounds.
        leftHandle.position = new Vector3(topLeftHandle.position.x, leftHandle.position.y);
        topHandle.position = new Vector3(topHandle.position.x, topLeftHandle.position.y);
        CalculateNewScale(finalScale);
        CalculateNewPosition();
    }

    public void TopLeftHandleDragEnd()
    {
        topLeftHandle.parent = transform;
        // Restores the corner's anchoredPosition once it is back under this transform.
        // ResetHandlePositions then sets every handle, this one included, from the values cached
        // in Start.
        topLeftHandle.anchoredPosition = anchorPos;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void TopRightHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = true;
        draggedTwoAxisHandle = 2;
        anchorPos = topRightHandle.anchoredPosition;
        originalScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(topRightHandle.position).x, transform.InverseTransformPoint(topRightHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y);
        originalPos = CalculateCenterPosition();
        topRightHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void TopRightHandleDrag()
    {
        dragging = true;
        SetCorrectDiagonalSize();
        // Edge handles are moved before measuring here. The measurement reads top-left, top-right
        // and bottom, none of which these two lines move.
        rightHandle.position = new Vector3(topRightHandle.position.x, rightHandle.position.y);
        topHandle.position = new Vector3(topHandle.position.x, topRightHandle.position.y);
        Vector2 newScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(topRightHandle.position).x, transform.InverseTransformPoint(topRightHandle.position).y - transform.InverseTransformPoint(bottomHandle.position).y);
        Vector2 finalScale = new Vector2(newScale.x / originalScale.x, newScale.y / originalScale.y);
        CalculateNewScale(finalScale);
        CalculateNewPosition();
    }

    public void TopRightHandleDragEnd()
    {
        topRightHandle.parent = transform;
        topRightHandle.anchoredPosition = anchorPos;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void BottomLeftHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = true;
        draggedTwoAxisHandle = 3;
        anchorPos = bottomLeftHandle.anchoredPosition;
        originalScale = new Vector2(transform.InverseTransformPoint(bottomLeftHandle.position).x - transform.InverseTransformPoint(rightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomLeftHandle.position).y);
        originalPos = CalculateCenterPosition();
        bottomLeftHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void BottomLeftHandleDrag()
    {
        dragging = true;
        SetCorrectDiagonalSize();
        leftHandle.position = new Vector3(bottomLeftHandle.position.x, leftHandle.position.y);
        bottomHandle.position = new Vector3(bottomHandle.position.x, bottomLeftHandle.position.y);
        Vector2 newScale = new Vector2(transform.InverseTransformPoint(bottomLeftHandle.position).x - transform.InverseTransformPoint(rightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomLeftHandle.position).y);
        Vector2 finalScale = new Vector2(newScale.x / originalScale.x, newScale.y / originalScale.y);
        CalculateNewScale(finalScale);
        CalculateNewPosition();
    }

    public void BottomLeftHandleDragEnd()
    {
        bottomLeftHandle.parent = transform;
        bottomLeftHandle.anchoredPosition = anchorPos;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }

    public void BottomRightHandleStartDrag()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
        twoAxisDrag = true;
        draggedTwoAxisHandle = 4;
        anchorPos = bottomRightHandle.anchoredPosition;
        originalScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(bottomRightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomRightHandle.position).y);
        originalPos = CalculateCenterPosition();
        bottomRightHandle.parent = CanvasManager.PopunderCanvas;
        StartDragAllocations();
    }

    public void BottomRightHandleDrag()
    {
        dragging = true;
        SetCorrectDiagonalSize();
        rightHandle.position = new Vector3(bottomRightHandle.position.x, rightHandle.position.y);
        bottomHandle.position = new Vector3(bottomHandle.position.x, bottomRightHandle.position.y);
        Vector2 newScale = new Vector2(transform.InverseTransformPoint(topLeftHandle.position).x - transform.InverseTransformPoint(bottomRightHandle.position).x, transform.InverseTransformPoint(topLeftHandle.position).y - transform.InverseTransformPoint(bottomRightHandle.position).y);
        Vector2 finalScale = new Vector2(newScale.x / originalScale.x, newScale.y / originalScale.y);
        CalculateNewScale(finalScale);
        CalculateNewPosition();
    }

    public void BottomRightHandleDragEnd()
    {
        bottomRightHandle.parent = transform;
        bottomRightHandle.anchoredPosition = anchorPos;
        ResetHandlePositions();
        anchorPos = Vector2.zero;
    }
    #endregion

    /// <summary>
    /// Sets the baseline for one drag: every selected item's current scale and position become its
    /// temp values, which CalculateNewScale multiplies by the ratio on each frame. Tile fractions
    /// are measured against the box as it is before the first Drag call.
    /// </summary>
    void StartDragAllocations()
    {
        foreach (ArkenTilePresetBase item in SelectedContentManager.AllSelectedContent)
        {
            item.SetTempScale(item.ScaleAsVector2);
            item.SetTempPosition(item.Position.ToVector2());
        }

        // Fresh dictionaries on each drag, so tiles and lines from a previous selection are
        // dropped.
        relativePos = new Dictionary<MapObjectUpgrade, Vector2>();
        relativeLinePositions = new Dictionary<MapObjectUpgrade, List<Vector2>>();
        foreach (MapObjectUpgrade tile in TileHolder.instance.SelectedTiles)
        {
            relativePos.Add(tile, RelativePosition(tile));
            if (tile.MyTile.TileInfo is ArkenTilePresetRepeatable)
            {
                relativeLinePositions.Add(tile, new List<Vector2>());
                foreach (SVector2 vector in ((ArkenTilePresetRepeatable)tile.MyTile.TileInfo).Points)
                {
                    // Points are stored in the tile's local space. TransformPoint moves each one
                    // to world space before it becomes a fraction, and CalculateNewPosition
                    // reverses this with InverseTransformPoint.
                    relativeLinePositions[tile].Add(RelativePosition((Vector2)tile.gameObject.transform.TransformPoint(vector.ToVector2())));
                }
            }
        }

        // Paired with SetInteracting(false) in ResetHandlePositions at drag end.
        MapObjectTransforms.instance.SetInteracting(true);
    }

    /// <summary>
    /// Turns the box ratio into item scales, always starting from the temp scale taken at drag
    /// start so repeated Drag calls do not compound. Does nothing while TileManager.Selecting is
    /// set.
    /// </summary>
    void CalculateNewScale(Vector2 scaleDifference)
    {
        if (TileManager.Selecting) { return; }

        if (SelectedContentManager.NoOfSelectedContent == 1)
        {
            foreach (ArkenTilePresetBase item in SelectedContentManager.AllSelectedContent)
            {
                // A single item takes the ratio directly on each axis: temp scale (2, 1) with
                // ratio (1.5, 1) becomes (3, 1). Mathf.Abs keeps the scale positive if the ratio
                // turns negative.
                item.SetScale(new SVector2(Mathf.Abs(scaleDifference.x * item.TempScale.x), Mathf.Abs(scaleDifference.y * item.TempScale.y)), true);
            }
        }
        else
        {
            foreach (ArkenTilePresetBase item in SelectedContentManager.AllSelectedContent)
            {
                // With several items, the box axes are projected onto each item's rotation. The
                // horizontal ratio's change goes to local x by |cos| and to local y by |sin|, and
                // the vertical ratio the other way round. At 90 degrees, temp scale (1, 3) and
                // ratio (2, 1) give (0, 3) here and (0, 0) on the next line, so the result is (1,
                // 6): a horizontal stretch lengthens the rotated item's local y. At 0 degrees this
                // reduces to the single-item rule.
                Vector2 newScale = new Vector2((scaleDifference.x * item.TempScale.x - item.TempScale.x) * Mathf.Abs(Mathf.Cos(item.RotationRads)), (scaleDifference.x * item.TempScale.y - item.TempScale.y) * Mathf.Abs(Mathf.Sin(item.RotationRads)));
                newScale += new Vector2((scaleDifference.y * item.TempScale.x - item.TempScale.x) * Mathf.Abs(Mathf.Sin(item.RotationRads)), (scaleDifference.y * item.TempScale.y - item.TempScale.y) * Mathf.Abs(Mathf.Cos(item.RotationRads)));
                item.SetScale(new SVector2(Mathf.Abs(newScale.x + item.TempScale.x), Mathf.Abs(newScale.y + item.TempScale.y)), true);
            }
        }

        // The third argument falls as the stretch grows. Ratio (1, 1) has magnitude about 1.41 and
        // gives about 0.71; (4, 4) gives about 0.18, clamped up to 0.4; a zero ratio gives
        // infinity, clamped to 2. Plays on every Drag call that gets past the early return.
        UISoundManager.PlaySound(UISoundManager.SoundType.Stretch, InputManager.mousePosition.x, Mathf.Clamp(1f / scaleDifference.magnitude, 0.4f, 2f), 1f, false);
    }

    /// <summary>
    /// Rebuilds positions from the current handle box and does nothing while TileManager.Selecting
    /// is set. changedMaps collects each touched map level once, so MapChanged runs once per level
    /// rather than once per item.
    /// </summary>
    private void CalculateNewPosition()
    {
        if (TileManager.Selecting) { return; }

        List<int> changedMaps = new List<int>();

        // A single item is centred in the box instead of using a stored fraction. A line keeps its
        // position, and holding Shift leaves any item where it is. The drop shadow is refreshed
        // either way.
        if (SelectedContentManager.NoOfSelectedContent == 1)
        {
            Vector2 middlePos = CalculateCenterPosition();

            foreach (ArkenTilePresetBase preset in SelectedContentManager.AllSelectedContent)
            {                
                if (!changedMaps.Contains(preset.MapLevel))
                {
                    changedMaps.Add(preset.MapLevel);
                }

                if (!(preset is ArkenTilePresetRepeatable) && !InputManager.ShiftHeld)
                {
                    preset.SetPosition(middlePos);
                    preset.SetTempPosition(middlePos);                    
                }
                preset.UpdateDropshadow();
            }

            foreach (int changedLevel in changedMaps)
            {
                MapManagerUpgrade.MapChanged(TileHolder.instance.transform.position, TileHolder.instance.totalObjectRadius, changedLevel);
            }
            return;
        }

        // With several items, each tile is placed from its stored fraction unless Shift is held or
        // it was not selected when the drag started. The temp position is kept equal to the new
        // position.
        foreach (MapObjectUpgrade item in TileHolder.instance.SelectedTiles)
        {
            if (!changedMaps.Contains(item.MyTile.TileInfo.MapLevel))
            {
                changedMaps.Add(item.MyTile.TileInfo.MapLevel);
            }

            if (relativePos.ContainsKey(item) && !InputManager.ShiftHeld)
            {
                item.MyTile.TileInfo.SetPosition(NewRelativePos(item));
                item.MyTile.TileInfo.SetTempPosition(item.MyTile.TileInfo.Position.ToVector2());
                item.RefreshDropShadow();
            }
        }

        // Line points are rebuilt whether or not Shift is held. Each stored fraction gives a world
        // point, which is converted back into the tile's local space before SetPoints and
        // RefreshShape.
        foreach (MapObjectUpgrade obj in relativeLinePositions.Keys)
        {
            List<Vector2> newPts = new List<Vector2>();
            foreach (Vector2 pt in relativeLinePositions[obj])
            {
                Vector2 newpt = NewRelativelinePos(pt);
                newPts.Add(obj.gameObject.transform.InverseTransformPoint(newpt));
            }
            ((ArkenTilePresetRepeatable)obj.MyTile.TileInfo).SetPoints(newPts.ToArray());
            obj.RefreshShape();
        }

        foreach (int changedLevel in changedMaps)
        {
            MapManagerUpgrade.MapChanged(TileHolder.instance.transform.position, TileHolder.instance.totalObjectRadius, changedLevel);
        }
    }

    /// <summary>
    /// Finds the box centre in map coordinates, using the camera under the mouse or, failing that,
    /// the main camera. Midpoints are taken in this transform's local space, turned back with
    /// TransformPoint and passed to ScreenToWorldPoint.
    /// </summary>
    Vector2 CalculateCenterPosition()
    {
        Camera cam = CameraManagement.MouseOnCamera;
        if (cam == null)
        {
            cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        }

        if (!twoAxisDrag)
        {
            Vector2 middleLeft = transform.InverseTransformPoint(leftHandle.position);
            Vector2 middleRight = transform.InverseTransformPoint(rightHandle.position);
            Vector2 middleTop = transform.InverseTransformPoint(topHandle.position);
            Vector2 middleBottom = transform.InverseTransformPoint(bottomHandle.position);

            // For edge drags, the centre is halfway between the left and right handles in x and
            // between the top and bottom handles in y.
            Vector2 center = new Vector2((middleRight.x + middleLeft.x) / 2, (middleTop.y + middleBottom.y) / 2);
            center = MapRaycast.ScreenToWorldPoint(transform.TransformPoint(center), cam);

            return center;
        }
        else
        {
            Vector2 topLeft = transform.InverseTransformPoint(topLeftHandle.position);
            Vector2 topRight = transform.InverseTransformPoint(topRightHandle.position);
            Vector2 bottomLeft = transform.InverseTransformPoint(bottomLeftHandle.position);
            Vector2 bottomRight = transform.InverseTransformPoint(bottomRightHandle.position);

            // For corner drags, each code picks its own corner pair per axis. For code 1, top-left
            // (-120, 80), bottom-right (100, -60) and bottom-left (-100, -60) give x = (-120 +
            // 100) / 2 = -10 and y = (80 - 60) / 2 = 10.
            if (draggedTwoAxisHandle == 1)
            {
                Vector2 center = new Vector2((topLeft.x + bottomRight.x) / 2, (topLeft.y + bottomLeft.y) / 2);
                center = MapRaycast.ScreenToWorldPoint(transform.TransformPoint(center), cam);
                return center;
            }
            else if (draggedTwoAxisHandle == 2)
            {
                Vector2 center = new Vector2((topLeft.x + topRight.x) / 2, (topRight.y + bottomLeft.y) / 2);
                center = MapRaycast.ScreenToWorldPoint(transform.TransformPoint(center), cam);
                return center;
            }
            else if (draggedTwoAxisHandle == 3)
            {
                Vector2 center = new Vector2((bottomLeft.x + bottomRight.x) / 2, (topLeft.y + bottomLeft.y) / 2);
                center = MapRaycast.ScreenToWorldPoint(transform.TransformPoint(center), cam);
                return center;
            }
            else if (draggedTwoAxisHandle == 4)
            {
                Vector2 center = new Vector2((topLeft.x + bottomRight.x) / 2, (topLeft.y + bottomRight.y) / 2);
                center = MapRaycast.ScreenToWorldPoint(transform.TransformPoint(center), cam);
                return center;
            }
                    
            // Reached only if the corner code is not 1 to 4.
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Ends a drag: handles return to their rest positions from Start, and TileHolder is flagged to
    /// recompute its middle. The open map, if any, is marked as having unsaved changes, and the
    /// interacting mode set in StartDragAllocations is switched off.
    /// </summary>
    void ResetHandlePositions()
    {
        leftHandle.anchoredPosition = leftHandleAnchorPosition;
        rightHandle.anchoredPosition = rightHandleAnchorPosition;
        topHandle.anchoredPosition = topHandleAnchorPosition;
        bottomHandle.anchoredPosition = bottomHandleAnchorPosition;
        topLeftHandle.anchoredPosition = topLeftHandleAnchorPosition;
        topRightHandle.anchoredPosition = topRightHandleAnchorPosition;
        bottomLeftHandle.anchoredPosition = bottomLeftHandleAnchorPosition;
        bottomRightHandle.anchoredPosition = bottomRightHandleAnchorPosition;

        TileHolder.instance.FlagTrueMiddleCalculation();

        if (MapManagerUpgrade.CurrentMap != null)
        {
            MapManagerUpgrade.CurrentMap.SetUnsavedChanges();
        }

        MapObjectTransforms.instance.SetInteracting(false);
    }
}
