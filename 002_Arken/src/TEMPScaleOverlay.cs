/*
 * Places and sizes a selection bracket in screen space over the holder's selected map objects
 * every frame. With exactly one selection it chooses a sizing path by the object's renderer
 * (sprite, mesh or line) and, for meshes, by tile preset type; with any other count it wraps the
 * holder's combined extents. Each path projects map-space corners through the main camera, takes
 * the absolute corner difference as the rect size, and divides by the first popunder canvas's
 * scale to get canvas units. The bracket colour is refreshed from the map options on each pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class TEMPScaleOverlay : MonoBehaviour
{
    /// <summary>
    /// Source of the selection; while unassigned the overlay does nothing.
    /// </summary>
    public TileHolder holder;

    public Image bracketImg;
    private int prevSelectedCount;
    /// <summary>
    /// Static, so it is shared by every overlay; RefreshUI sets it and the next Update of any
    /// instance clears it.
    /// </summary>
    static bool flagUIRefresh;

    public RectTransform midPointImg;

    private void Update()
    {
        if(holder == null)
        {
            return;
        }

        if (prevSelectedCount != holder.SelectedTiles.Count || flagUIRefresh)
        {
            flagUIRefresh = false;
        }

        bracketImg.color = MapOptions.selectionBracketColor;
        // Only a single tile uses its own shape and rotation; zero or several tiles fall through
        // to the holder's combined extents.
        if (holder.SelectedTiles.Count == 1)
        {
            SingleSelection();
            prevSelectedCount = holder.SelectedTiles.Count;
        }
        else
        {
            MultiSelection();
        }
    }

    public static void RefreshUI()
    {
        flagUIRefresh = true;
    }

    /// <summary>
    /// Only the top-left and bottom-right extents are given, so the other two corners are made by
    /// reflecting the top-left offset about trueMiddle. Example: middle (0,0) and top-left (-2,3)
    /// give top-right (2,3) and bottom-left (-2,-3). Because the camera may be rotated, the
    /// projected box can be tilted, so the screen min/max over all four corners gives the size.
    /// </summary>
    void MultiSelection()
    {
        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

        Vector2 topLeft = MapRaycast.MapToScreen(holder.TopLeftExtents, cam);
        Vector2 bottomRight = MapRaycast.MapToScreen(holder.BottomRightExtents, cam);

        Vector2 middleOffset = holder.TopLeftExtents - holder.trueMiddle;

        Vector2 topRight = MapRaycast.MapToScreen(holder.trueMiddle + new Vector2(-middleOffset.x, middleOffset.y), cam);
        Vector2 bottomLeft = MapRaycast.MapToScreen(holder.trueMiddle + new Vector2(middleOffset.x, -middleOffset.y), cam);

        float minX = Mathf.Min(topLeft.x, topRight.x, bottomLeft.x, bottomRight.x);
        float maxX = Mathf.Max(topLeft.x, topRight.x, bottomLeft.x, bottomRight.x);
        float minY = Mathf.Min(topLeft.y, topRight.y, bottomLeft.y, bottomRight.y);
        float maxY = Mathf.Max(topLeft.y, topRight.y, bottomLeft.y, bottomRight.y);

        Vector2 realDiff = new Vector2(maxX - minX, maxY - minY);

        transform.position = MapRaycast.MapToScreen(holder.trueMiddle, cam);
        RectTransform rect = (transform as RectTransform);
        rect.eulerAngles = new Vector3(0, 0, CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        rect.sizeDelta = realDiff;

        // Absolute values, because the corner difference can come out negative; dividing by the
        // canvas scale turns screen pixels into canvas units.
        rect.sizeDelta = new Vector2(Mathf.Abs(rect.sizeDelta.x), Mathf.Abs(rect.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
        bracketImg.color = MapOptions.selectionBracketColor;
        prevSelectedCount = holder.SelectedTiles.Count;
    }

    void SingleSelection()
    {
        // Guards against a destroyed or missing object; Update only calls this when the list holds
        // exactly one entry.
        MapObjectUpgrade mapObj = holder.SelectedTiles[0];

        if (mapObj == null)
            return;


        // Renderers are tried in the order sprite, mesh, line; an object with none of them leaves
        // the bracket where it was.
        if (mapObj.GetComponent<SpriteRenderer>() != null)
        {
            SingleSpriteRenderer(mapObj);
        }
        else if (mapObj.GetComponent<MeshRenderer>() != null)
        {
            SingleMeshRenderer(mapObj);
        }
        else if (mapObj.GetComponent<LineRenderer>() != null)
        {
            SingleLineRenderer(mapObj);
        }
    }

    void SingleSpriteRenderer(MapObjectUpgrade mapObj)
    {
        if (mapObj.GetComponent<SpriteRenderer>().sprite == null)
            return;

        Rect spriteData = mapObj.GetComponent<SpriteRenderer>().sprite.rect;
        // Half-extents are pixel size times the quality multiplier times tile scale, divided by
        // 200. Example: a 256-pixel-wide sprite at Medium (2) with scale 1 gives 256*2/200 = 2.56.
        // The corners are rotated by the camera angle before projection.
        Vector2 topLeftCorner = (Vector2)mapObj.transform.position + MathUtilities.RotateVector(new Vector2(-spriteData.width * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.x / 200, spriteData.height * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.y / 200),
                                                                    CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        Vector2 botRightCorner = (Vector2)mapObj.transform.position + MathUtilities.RotateVector(new Vector2(spriteData.width * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.x / 200, -spriteData.height * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.y / 200),
                                                                    CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform rect = (transform as RectTransform);
        rect.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        rect.sizeDelta = MapRaycast.MapToScreen(topLeftCorner, cam) - MapRaycast.MapToScreen(botRightCorner, cam);

        rect.sizeDelta = new Vector2(Mathf.Abs(rect.sizeDelta.x), Mathf.Abs(rect.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// Each lower quality step doubles the multiplier, from High 1 to SuperLow 8, and this
    /// multiplier scales up the sprite's pixel rect; unknown values fall back to 1.
    /// </summary>
    int QualityMultiplier
    {
        get
        {
            switch ((MapOptions.ImageQuality)MapOptions.imageQuality)
            {
                case MapOptions.ImageQuality.SuperLow:
                    return 8;
                case MapOptions.ImageQuality.Low:
                    return 4;
                case MapOptions.ImageQuality.Medium:
                    return 2;
                case MapOptions.ImageQuality.High:
                    return 1;
                default:
                    return 1;
            }
        }
    }

    /// <summary>
    /// Sizes a line tile from the bounding rect of its points, padded on every side by half the
    /// line width so the stroke's thickness sits inside the bracket. Example: points spanning 4 by
    /// 2 with width 1 and scale 1 give corners at ±2.5 and ±1.5.
    /// </summary>
    void SingleLineRenderer(MapObjectUpgrade mapObj)
    {
        Vector2 trueMiddle = UIUtilities.TrueMiddlePoint(((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Points).ToVector2();

        Rect rect = UIUtilities.Extents(((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Points);

        float width = ((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Width / 2;

        Vector2 topLeftCorner = new Vector2(-rect.width * mapObj.MyTile.TileInfo.Scale.x / 2 - width, rect.height * mapObj.MyTile.TileInfo.Scale.y / 2 + width);
        Vector2 botRightCorner = new Vector2(rect.width * mapObj.MyTile.TileInfo.Scale.x / 2 + width, -rect.height * mapObj.MyTile.TileInfo.Scale.y / 2 - width);
        // The points' centre is local to the tile, so it is turned by the tile rotation before the
        // tile position is added.
        trueMiddle = MathUtilities.RotateVector(trueMiddle, mapObj.MyTile.TileInfo.Rotation);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        transform.position = MapRaycast.MapToScreen(trueMiddle + mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform rectTransform = (transform as RectTransform);
        rectTransform.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
        // The corners are offsets around the origin; only their projected difference is used, so
        // the tile position is not added to them.
        rectTransform.sizeDelta = MapRaycast.MapToScreen(topLeftCorner, cam) - MapRaycast.MapToScreen(botRightCorner, cam);

        rectTransform.sizeDelta = new Vector2(Mathf.Abs(rectTransform.sizeDelta.x), Mathf.Abs(rectTransform.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// Video presets and content links flagged as video use transform-based sizing, other content
    /// links leave the bracket unchanged, text uses its RectTransform, and every other preset is
    /// read as tileable points.
    /// </summary>
    void SingleMeshRenderer(MapObjectUpgrade mapObj)
    {
        if (mapObj.MyTile.TileInfo is DrasavoTilePresetVideo)
        {
            SingleVideoRenderer(mapObj);
            return;
        }
        if (mapObj.MyTile.TileInfo is DrasavoTilePresetContentLink)
        {
            if (((DrasavoTilePresetContentLink)mapObj.MyTile.TileInfo)._videoFile)
            {
                SingleVideoRenderer(mapObj);
            }
            return;
        }
        if (mapObj.MyTile.TileInfo is DrasavoTilePresetText)
        {
            SingleTextRenderer(mapObj);
            return;
        }

        UIUtilities.TrueMiddlePoint(((DrasavoTilePresetTileable)mapObj.MyTile.TileInfo).Points).ToVector2();

        Rect rect = UIUtilities.Extents(((DrasavoTilePresetTileable)mapObj.MyTile.TileInfo).Points);

        // Brush-placed tiles grow by the brush width, half on each side. Example: a 10x6 rect with
        // brush width 2 becomes 12x8 and its position moves by (-1,-1).
        if(mapObj.MyTile._brushType == MapOptions.PlacementType.Brush)
        {
            DrasavoTilePresetTileable tile = (DrasavoTilePresetTileable)mapObj.MyTile.TileInfo;
            rect = new Rect(rect.position - new Vector2(tile.BrushWidth / 2, tile.BrushWidth / 2),
                                rect.size + new Vector2(tile.BrushWidth, tile.BrushWidth));
        }

        Vector2 topLeftCorner = new Vector2(-rect.width * mapObj.MyTile.TileInfo.Scale.x / 2, rect.height * mapObj.MyTile.TileInfo.Scale.y / 2);
        Vector2 botRightCorner = new Vector2(rect.width * mapObj.MyTile.TileInfo.Scale.x / 2, -rect.height * mapObj.MyTile.TileInfo.Scale.y / 2);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform rectTransform = (transform as RectTransform);
        rectTransform.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
        rectTransform.sizeDelta = MapRaycast.MapToScreen(topLeftCorner, cam) - MapRaycast.MapToScreen(botRightCorner, cam);

        rectTransform.sizeDelta = new Vector2(Mathf.Abs(rectTransform.sizeDelta.x), Mathf.Abs(rectTransform.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// The object's local scale serves as its world size, so a quad with scale (4,3) gets
    /// half-extents of 2 and 1.5.
    /// </summary>
    void SingleVideoRenderer(MapObjectUpgrade mapObj)
    {

        Rect rect = new Rect(mapObj.transform.position, mapObj.transform.localScale);

        Vector2 topLeftCorner = (Vector2)mapObj.transform.position + new Vector2(-rect.width / 2, rect.height / 2);
        Vector2 botRightCorner = (Vector2)mapObj.transform.position + new Vector2(rect.width / 2, -rect.height / 2);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform rectTransform = (transform as RectTransform);
        rectTransform.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
        rectTransform.sizeDelta = MapRaycast.MapToScreen(topLeftCorner, cam) - MapRaycast.MapToScreen(botRightCorner, cam);

        rectTransform.sizeDelta = new Vector2(Mathf.Abs(rectTransform.sizeDelta.x), Mathf.Abs(rectTransform.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// Size is the RectTransform's rect multiplied by the transform's local scale, rather than the
    /// tile's own Scale.
    /// </summary>
    void SingleTextRenderer(MapObjectUpgrade mapObj)
    {
        Rect rect = mapObj.GetComponent<RectTransform>().rect;

        Vector2 topLeftCorner = (Vector2)mapObj.transform.position + new Vector2(-rect.width * mapObj.transform.localScale.x / 2, rect.height * mapObj.transform.localScale.y / 2);
        Vector2 botRightCorner = (Vector2)mapObj.transform.position + new Vector2(rect.width * mapObj.transform.localScale.x / 2, -rect.height * mapObj.transform.localScale.y / 2);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform rectTransform = (transform as RectTransform);
        rectTransform.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
        rectTransform.sizeDelta = MapRaycast.MapToScreen(topLeftCorner, cam) - MapRaycast.MapToScreen(botRightCorner, cam);

        rectTransform.sizeDelta = new Vector2(Mathf.Abs(rectTransform.sizeDelta.x), Mathf.Abs(rectTransform.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// Runs Update at once on enable, so the bracket is placed as soon as it is shown.
    /// </summary>
    void OnEnable()
    {
        Update();
    }

    void OnDisable()
    {
        prevSelectedCount = 0;
    }
}
