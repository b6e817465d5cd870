/*
 * Sizes and places a translucent UI Image over a selected map object as its selection box.
 * Initialize picks a content type from the renderer component on the object, tints the image,
 * builds the box, and subscribes to map movement and to the tile's transform updates so the box is
 * rebuilt whenever either fires. Each builder finds two opposite corners of the object, converts
 * them to screen points with MapRaycast.MapToScreen, and uses their absolute difference, divided
 * by the popunder canvas scale, as the rect size. The box is centered on the tile's position and
 * turned by the tile rotation, minus the camera's z angle except for video and text. OnDestroy
 * removes both subscriptions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class ObjSeelctionHighlight : MonoBehaviour
{
    MapObjectUpgrade mapObj;

    /// <summary>
    /// Set once in Initialize; SetSelectionBox branches on it at every rebuild.
    /// </summary>
    int contentType;
    /*
    0 = none
    1 = Sprite
    2 = Mesh
    3 = Line
    */

    public void Initialize(MapObjectUpgrade obj)
    {
        // A null object destroys the highlight before any event is subscribed.
        if (obj == null)
        {
            Destroy(gameObject);
            return;
        }

        mapObj = obj;

        // we learned it is not wise to pass the tile, since that can actually change dynamically, probably we should search the scene with the tile index, but for now we'll settle with searching the topmost sprite or mesh renderer
        if (mapObj.GetComponent<SpriteRenderer>() != null)
            contentType = 1;
        else if (mapObj.GetComponent<MeshRenderer>() != null)
            contentType = 2;
        else if(mapObj.GetComponent<LineRenderer>() != null)
            contentType = 3;
        else
            contentType = 0;

        // Only the RGB of the option color is kept; alpha is forced to 0.2 so the object stays
        // visible under the box.
        Color prevHighlightColor = MapOptions.subSelectionBracketColor;
        GetComponent<Image>().color = new Color(prevHighlightColor.r, prevHighlightColor.g, prevHighlightColor.b, 0.2f);

        SetSelectionBox();

        // Both events rebuild the box through MapMoved; OnDestroy must remove them, or these
        // events would still hold a destroyed component.
        MapMovement.OnMapMoved += MapMoved;
        obj.MyTile.TileInfo.OnTransformUpdated += MapMoved;
    }

    void SetSelectionBox()
    {
        // With type 0 nothing is set, so the image keeps whatever rect it already had.
        if (contentType == 1)
            SingleSpriteRenderer(mapObj);
        else if (contentType == 2)
            SingleMeshRenderer(mapObj);
        else if (contentType == 3)
            SingleLineRenderer(mapObj);
        else
            return;
    }

    private void MapMoved()
    {
        SetSelectionBox();
    }

    /// <summary>
    /// The highlight destroys itself if the object, its SpriteRenderer or its sprite is missing,
    /// since there is nothing to measure.
    /// </summary>
    void SingleSpriteRenderer(MapObjectUpgrade mapObj)
    {
        if (mapObj == null)
        {
            Destroy(gameObject);
            return;
        }

        SpriteRenderer r = mapObj.GetComponent<SpriteRenderer>();
        if (r == null)
        {
            Destroy(gameObject);
            return;
        }
        if(r.sprite == null)
        {
            Destroy(gameObject);
            return;
        }

        Rect spriteRect = mapObj.GetComponent<SpriteRenderer>().sprite.rect;

        // Half-extents are sprite pixels times QualityMultiplier times tile scale over 200; a
        // 256-pixel-wide sprite at multiplier 4 and scale 1 gives 256 * 4 / 200 = 5.12.
        Vector2 extremePointNegative = (Vector2)mapObj.transform.position + MathUtilities.RotateVector(
            new Vector2(-spriteRect.width * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.x/ 200, spriteRect.height * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.y / 200),
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        Vector2 extremePointPositive = (Vector2)mapObj.transform.position + MathUtilities.RotateVector(
            new Vector2(spriteRect.width * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.x / 200, -spriteRect.height * QualityMultiplier * mapObj.MyTile.TileInfo.Scale.y / 200),
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform t = transform as RectTransform;
        // Subtracting the camera's z angle keeps the box turned with the tile on screen when the
        // main camera is rotated.
        t.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        t.sizeDelta = MapRaycast.MapToScreen(extremePointNegative, cam) - MapRaycast.MapToScreen(extremePointPositive, cam);
        // Absolute values are taken because which corner lands left or top depends on the
        // rotation; the division rescales screen pixels by the popunder canvas's x scale.
        t.sizeDelta = new Vector2(Mathf.Abs(t.sizeDelta.x), Mathf.Abs(t.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    /// <summary>
    /// Maps imageQuality 0, 1, 2, 3 to 8, 4, 2, 1; any other value also gives 1.
    /// </summary>
    int QualityMultiplier 
    { 
        get 
        {
            switch (MapOptions.imageQuality)
            {
                case 0:
                    return 8;

                case 1:
                    return 4;

                case 2:
                    return 2;

                case 3:
                default:
                    return 1;
            }
        }
    }

    /// <summary>
    /// Sets line renderer highlight
    /// </summary>
    void SingleLineRenderer(MapObjectUpgrade mapObj)
    {
        // Centered on the middle of the line's points offset by tile position; with points
        // spanning 10 by 4, Width 2 and scale 1, the box is 12 by 6 before screen conversion.
        Vector2 middlePoint = UIUtilities.TrueMiddlePoint(((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Points).ToVector2();
        Rect lineRect =  UIUtilities.Extents(((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Points, 0);
        float width = ((DrasavoTilePresetRepeatable)mapObj.MyTile.TileInfo).Width / 2;
        Vector2 extremePointNegative = MathUtilities.RotateVector(
            new Vector2(-lineRect.width * mapObj.MyTile.TileInfo.Scale.x / 2 - width, lineRect.height * mapObj.MyTile.TileInfo.Scale.y / 2 + width),
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
        Vector2 extremePointPositive = MathUtilities.RotateVector(
            new Vector2(lineRect.width * mapObj.MyTile.TileInfo.Scale.x / 2 + width, -lineRect.height * mapObj.MyTile.TileInfo.Scale.y / 2 - width),
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

        transform.position = MapRaycast.MapToScreen(middlePoint + mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform t = transform as RectTransform;
        t.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation - cam.transform.eulerAngles.z);
        t.sizeDelta = MapRaycast.MapToScreen(extremePointNegative, cam) - MapRaycast.MapToScreen(extremePointPositive, cam);
        t.sizeDelta = new Vector2(Mathf.Abs(t.sizeDelta.x), Mathf.Abs(t.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    // Tried OnBecameVisible, multiple ways to get the actual top left coordinate of the camera so it works in all aspect ratios, supposedly it works in some CameraType.UI scenarios, but we can't use UI camera. 
    void SingleMeshRenderer(MapObjectUpgrade mapObj)
    {
        // Failures are logged with the object and its preset type, then rethrown.
        try
        {
            // Video presets, video placement, and content links flagged as video use the video
            // builder; text presets use the text builder. A content link without video falls
            // through to the tileable path below.
            if (mapObj.MyTile.TileInfo is DrasavoTilePresetVideo || mapObj.MyTile._placementType == MapOptions.ObjectPlacementType.Video)
            {
                SingleVideoRenderer(mapObj);
                return;
            }
            else if (mapObj.MyTile.TileInfo is DrasavoTilePresetContentLink)
            {
                Debug.Log("Is content link");
                if (((DrasavoTilePresetContentLink)mapObj.MyTile.TileInfo)._videoFile)
                {
                    SingleVideoRenderer(mapObj);
                    return;
                }
            }
            else if(mapObj.MyTile.TileInfo is DrasavoTilePresetText)
            {
                SingleTextRenderer(mapObj);
                return;
            }

            // Any other preset is cast to tileable; the box comes from the extents of its points
            // times the tile scale.
            Vector2 middlePoint = UIUtilities.TrueMiddlePoint(((DrasavoTilePresetTileable)mapObj.MyTile.TileInfo).Points).ToVector2();
            Rect spriteRect = UIUtilities.Extents(((DrasavoTilePresetTileable)mapObj.MyTile.TileInfo).Points, 0);
            // Brush placement grows the rect by half the brush width on every side, so BrushWidth
            // 4 turns a 10 by 6 rect into 14 by 10.
            if (mapObj.MyTile._brushType == MapOptions.PlacementType.Brush)
            {
                DrasavoTilePresetTileable tile = (DrasavoTilePresetTileable)mapObj.MyTile.TileInfo;
                spriteRect = new Rect(spriteRect.position - new Vector2(tile.BrushWidth / 2, tile.BrushWidth / 2), spriteRect.size + new Vector2(tile.BrushWidth, tile.BrushWidth));
            }

            Vector2 extremePointNegative = MathUtilities.RotateVector(
                new Vector2(-spriteRect.width * mapObj.MyTile.TileInfo.Scale.x / 2, spriteRect.height * mapObj.MyTile.TileInfo.Scale.y / 2),
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);
            Vector2 extremePointPositive = MathUtilities.RotateVector(
                new Vector2(spriteRect.width * mapObj.MyTile.TileInfo.Scale.x / 2, -spriteRect.height * mapObj.MyTile.TileInfo.Scale.y / 2),
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z);

            Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

            transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
            RectTransform t = transform as RectTransform;
            t.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation - cam.transform.eulerAngles.z);
            t.sizeDelta = MapRaycast.MapToScreen(extremePointNegative, cam) - MapRaycast.MapToScreen(extremePointPositive, cam);
            t.sizeDelta = new Vector2(Mathf.Abs(t.sizeDelta.x), Mathf.Abs(t.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
        }
        catch (Exception e)
        {
            Debug.Log("Single mesh selection crash!");
            Debug.Log("Map object: " + mapObj);
            Debug.Log("Preset type: " + mapObj.MyTile.TileInfo.GetType());
            throw e;
        }
    }

    private void SingleVideoRenderer(MapObjectUpgrade mapObj)
    {
        try
        {
            // The box comes from the object's transform: localScale is taken as width and height
            // around transform.position, and the rect's position is not used.
            Rect objDimension = new Rect(mapObj.transform.position, mapObj.transform.localScale);

            Vector2 extremePointNegative = (Vector2)mapObj.transform.position + new Vector2(-objDimension.width / 2, objDimension.height / 2);
            Vector2 extremePointPositive = (Vector2)mapObj.transform.position + new Vector2(objDimension.width / 2, -objDimension.height / 2);

            Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

            transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
            RectTransform t = transform as RectTransform;
            // Only the tile rotation is used here, with no camera angle subtracted.
            t.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
            t.sizeDelta = MapRaycast.MapToScreen(extremePointNegative, cam) - MapRaycast.MapToScreen(extremePointPositive, cam);
            t.sizeDelta = new Vector2(Mathf.Abs(t.sizeDelta.x), Mathf.Abs(t.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
        }
        catch (Exception e)
        {
            Debug.Log("Video renderer crash!");
            Debug.Log("Map object: " + mapObj);
            Debug.Log("Map obj transform: " + mapObj.transform);
            Debug.Log("RectTransform: " + (transform as RectTransform));
            throw e;
        }
    }

    /// <summary>
    /// Size is the object's RectTransform rect times its local scale; a 200 by 50 rect at scale
    /// 0.01 gives 2 by 0.5.
    /// </summary>
    void SingleTextRenderer(MapObjectUpgrade mapObj)
    {
        Rect textRect = mapObj.GetComponent<RectTransform>().rect;

        Vector2 extremePointPositive = (Vector2)mapObj.transform.position +
         new Vector2(textRect.width * mapObj.transform.localScale.x / 2, -textRect.height * mapObj.transform.localScale.y / 2);
        Vector2 extremePointNegative = (Vector2)mapObj.transform.position +
            new Vector2(-textRect.width * mapObj.transform.localScale.x / 2, textRect.height * mapObj.transform.localScale.y / 2);

        Camera cam = CameraManagement.GetCamera(CameraManagement.Cameras.Main);

        transform.position = MapRaycast.MapToScreen(mapObj.MyTile.TileInfo.Position.ToVector2(), cam);
        RectTransform t = transform as RectTransform;
        t.eulerAngles = new Vector3(0, 0, mapObj.MyTile.TileInfo.Rotation);
        t.sizeDelta = MapRaycast.MapToScreen(extremePointNegative, cam) - MapRaycast.MapToScreen(extremePointPositive, cam);
        t.sizeDelta = new Vector2(Mathf.Abs(t.sizeDelta.x), Mathf.Abs(t.sizeDelta.y)) / CanvasManager.PopunderCanvasForDisplay(0).localScale.x;
    }

    private void OnDestroy()
    {
        // The map event is removed even when mapObj is null, because Initialize may have destroyed the
        // highlight before subscribing.
        MapMovement.OnMapMoved -= MapMoved;
        if (mapObj != null)
            mapObj.MyTile.TileInfo.OnTransformUpdated -= MapMoved;
    }
}
