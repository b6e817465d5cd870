/*
 * Holds four placement tools that the map editor drives through one protocol: StartPlacement on
 * press, Placing while dragging, EndPlacement on release, Update each frame for the size widget,
 * and Forget to cancel. TiledObjectPlacement drags a green selection rectangle, then fills it over
 * several frames with objects drawn at random from the current selection. TiledTilePlacement
 * stretches one tiled sprite over the drag, and that preview becomes the placed tile.
 * VideoTilePlacement places one video object on press alone. WallTilePlacement drags a two-point
 * line and commits it as a three-point repeatable preset. Each committed result is recorded
 * through MapActionManager.AddAction as a MapActionCreate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a dragged rectangle with object tiles; the fields carry the preview rectangle, the drag
/// anchor and the size widget from StartPlacement through Placing to EndPlacement.
/// </summary>
public class TiledObjectPlacement : IPlacementTool
{
    //starting positions for placing tiles
    GameObject placingTile;
    /// <summary>
    /// Drag anchor set in StartPlacement, in map space, snapped to a grid half-centre when
    /// SnapToGrid is on.
    /// </summary>
    Vector2 startPos;
    /// <summary>
    /// Moving corner, rewritten by every Placing call; CreateTiles reads it together with startPos
    /// to get the fill area.
    /// </summary>
    Vector2 endPos;

    //map objects
    List<MapObjectUpgrade> allObjs;

    //grid positions
    Vector2 startCoord;
    /// <summary>
    /// Grid cell under the raw mouse at the last Placing call; Update compares it with startCoord
    /// to show the cell count.
    /// </summary>
    Vector2 currentCoord;

    //x by x placement tool widget
    GameObject xByX;
    /// <summary>
    /// Returning true lets the editor cancel this tool at any time through Forget.
    /// </summary>
    public bool CanForget()
    {
        return true;
    }

    /// <summary>
    /// Nothing happens unless StartPlacement made a preview. The animation option is packed into an
    /// int: 0 none, 1 play once, 2 destroy after one play; destroy is checked second, so it wins
    /// when both options are set.
    /// </summary>
    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (placingTile != null)
        {
            int animPlacement = 0;

            if (MapPlacementOptions.playOnce)
            {
                animPlacement = 1;
            }
            if (MapPlacementOptions.destroyAfterOnePlay)
            {
                animPlacement = 2;
            }

            // Randomisation is on if Shift is held or the randomise option is set. The fill runs
            // as a coroutine through RunCoroutine because this class has no MonoBehaviour of its
            // own.
            RunCoroutine.instance.Begin(CreateTiles(currentPreset, mousePos, mapTileHolder, InputManager.ShiftHeld || MapPlacementOptions.randomise, animPlacement));
        }
    }
    /// <summary>
    /// Spreads one object per frame over the area between startPos and endPos, adds them all to
    /// fillObjs, records them as a single undo action, then removes the preview and widget it
    /// captured at the start.
    /// </summary>
    IEnumerator CreateTiles(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder, bool shiftHeld, int animPlacement)
    {
        List<MapObjectUpgrade> fillObjs = new List<MapObjectUpgrade>();
        // CreateObject appends to the allObjs field, so it is pointed at this run's list here and
        // again before every object, because another run may have repointed it during a yield.
        allObjs = fillObjs;
        // Preview and widget are captured locally, so a new drag started while this fill is still
        // running keeps its own preview.
        GameObject fillArea = placingTile;
        GameObject fillIndicator = xByX;
        // Spacing comes from the current preset's sprite radius, using the first animation frame
        // for animated tiles, even though each placed object may be a different selected preset.
        float objWidth = UIUtilities.SpriteTrueRadius(currentPreset.Category.Equals(DrasavoTileUpgrade.TileCategory.Animated) ? LoadedTiles.GetTileForPreset(currentPreset).AnimationContent[0].GetSprite() : LoadedTiles.GetTileForPreset(currentPreset).ObjectContent.GetSprite());

        float areaWidth = Mathf.Abs(startPos.x - endPos.x);
        float areaHeight = Mathf.Abs(startPos.y - endPos.y);

        // Corner with the smallest x and y, so the drag direction does not matter; a drag from
        // (3,5) to (1,2) gives (1,2), with width 2 and height 3.
        Vector2 bottomLeft = new Vector2(Mathf.Min(startPos.x, endPos.x), Mathf.Min(startPos.y, endPos.y));

        List<DrasavoTilePresetBase> allSelectedTiles = new List<DrasavoTilePresetBase>();

        // Selection is copied before the loop's first yield, so changing the selection during the
        // fill does not change the pool of presets.
        foreach (DrasavoTilePresetBase tile in SelectedContentManager.AllSelectedContent)
        {
            allSelectedTiles.Add(tile);
        }

        float pitch = 1;

        Debug.Log("Selected tiles: " + allSelectedTiles.Count);

        // Step is objWidth / objectDensity. With width 5, objWidth 1 and density 2, x runs 0, 0.5
        // … 4.5, giving ten columns centred from 0.5 to 5.0 past bottomLeft. Max with 0 keeps one
        // column when the area is narrower than half an object.
        for (float x = 0; x <= Mathf.Max(areaWidth - objWidth / 2, 0); x += objWidth / MapPlacementOptions.objectDensity)
        {
            for (float y = 0; y <= Mathf.Max(areaHeight - objWidth / 2, 0); y += objWidth / MapPlacementOptions.objectDensity)
            {
                // Yielding before each object spreads the creation cost over frames.
                yield return null;

                Vector2 objPos = bottomLeft + new Vector2(x + objWidth / 2, y + objWidth / 2);

                allObjs = fillObjs;
                CreateObject(allSelectedTiles[Random.Range(0, allSelectedTiles.Count)], objPos, mapTileHolder, shiftHeld, animPlacement);
            }
        }

        // Pitch stays at its initial 1 throughout.
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, pitch, 1f, false);

        // Every object of this fill goes into one MapActionCreate, so undo removes them together.
        MapActionManager.AddAction(new MapActionCreate(fillObjs.ToArray()));

        Object.Destroy(fillArea);
        // Field is cleared only if it still holds this run's preview; a newer drag's preview is
        // left in place.
        if (placingTile == fillArea)
        {
            placingTile = null;
        }
        Object.Destroy(fillIndicator);
        if (xByX == fillIndicator)
        {
            xByX = null;
        }
    }
    /// <summary>
    /// Cancels the drag by destroying the preview and widget; objects that a running fill has
    /// already made stay on the map.
    /// </summary>
    public void Forget()
    {
        Object.Destroy(placingTile);
        placingTile = null;
        Object.Destroy(xByX);
        xByX = null;
    }
    /// <summary>
    /// Widget sits 100 screen units right of the cursor. Counts are inclusive, so start and current
    /// in the same cell show 1 by 1, and a drag over three columns shows 3.
    /// </summary>
    public void Update(Vector2 mousePos)
    {
        if(xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            int xDiff = (int)currentCoord.x - (int)startCoord.x;
            int yDiff = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xDiff) + 1, Mathf.Abs(yDiff) + 1, -1);
        }
    }
    /// <summary>
    /// Resizes the green rectangle between startPos and the mouse. With snapping, 1.28 is added on
    /// each axis, so an undragged click still shows a 1.28 square; without snapping the size is the
    /// raw drag and starts at zero.
    /// </summary>
    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if(placingTile != null)
        {
            if (MapOptions.SnapToGrid)
            {
                endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
            }
            else
            {
                endPos = mousePos;
            }

            placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);

            Vector2 difference = endPos - startPos;
            difference = new Vector2(Mathf.Abs(difference.x), Mathf.Abs(difference.y)) + (MapOptions.SnapToGrid ? new Vector2(1.28f, 1.28f) : new Vector2(0, 0));
            placingTile.GetComponent<SpriteRenderer>().size = difference;

            // Uses the raw mouse rather than the snapped endPos, so the widget count follows the
            // cell under the cursor.
            currentCoord = UIUtilities.GridPosition(mousePos);
        }
    }
    /// <summary>
    /// Loads the SelectionArea prefab as a green preview and sets start and end to the same point,
    /// so the first size is zero, or 1.28 per axis when snapping. The widget is created under the
    /// object tagged MapCanvas.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        placingTile = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Map/SelectionArea"), mapTileHolder);
        placingTile.GetComponent<SpriteRenderer>().color = Color.green;
        if (MapOptions.SnapToGrid)
        {
            startPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
        }
        else
        {
            startPos = mousePos;
        }

        if (MapOptions.SnapToGrid)
        {
            endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
        }
        else
        {
            endPos = mousePos;
        }

        placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);

        Vector2 difference = endPos - startPos;
        difference = new Vector2(Mathf.Abs(difference.x), Mathf.Abs(difference.y)) + (MapOptions.SnapToGrid ? new Vector2(1.28f, 1.28f) : new Vector2(0, 0));
        placingTile.GetComponent<SpriteRenderer>().size = difference;

        startCoord = UIUtilities.GridPosition(endPos);
        currentCoord = UIUtilities.GridPosition(endPos);

        xByX = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform);
    }
    /// <summary>
    /// Builds one map object for CreateTiles: instantiates the base object, wraps a copy of the
    /// preset as a Single object, writes placement, randomisation and animation settings, then
    /// initialises it and adds it to allObjs, which must already point at the caller's list.
    /// </summary>
    void CreateObject(DrasavoTilePresetBase currentPreset, Vector2 position, Transform mapTileHolder, bool shiftHeld, int animPlacement)
    {
        GameObject createdTile;
        createdTile = Object.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        createdTile.name = currentPreset.PresetName;
        createdTile.transform.position = position;

        DrasavoMapTileUpgradeBase newTile = 
            new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase(currentPreset), MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
        //transfer data onto the new tile
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.Object;
        newTile.TileInfo.Blocking.SetColliderMode(MapPlacementOptions.colliderMode);
        // Position is read back from the transform, so data and scene object agree.
        newTile.TileInfo.SetPosition(createdTile.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
        newTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
        //control randomisation
        if (shiftHeld)
        {
            // Each value is drawn around the preset's own value; a hue of 0.5 with randomHue 0.1
            // lands between 0.4 and 0.6.
            newTile.TileInfo.SetHue(Random.Range(currentPreset.Hue - MapPlacementOptions.randomHue, currentPreset.Hue + MapPlacementOptions.randomHue));
            newTile.TileInfo.SetSaturation(Random.Range(currentPreset.Saturation - MapPlacementOptions.randomSaturation, currentPreset.Saturation + MapPlacementOptions.randomSaturation));
            newTile.TileInfo.SetBrightness(Random.Range(currentPreset.Brightness - MapPlacementOptions.randomBrightness, currentPreset.Brightness + MapPlacementOptions.randomBrightness));
            // Rotation is centred on zero rather than on the preset's rotation.
            newTile.TileInfo.SetRotation(Random.Range(-MapPlacementOptions.randomRotation, MapPlacementOptions.randomRotation));
            // One random factor scales the current x scale, so the result is a single uniform
            // value.
            newTile.TileInfo.SetScale(Random.Range(MapPlacementOptions.randomScaleMin, MapPlacementOptions.randomScaleMax) * newTile.TileInfo.Scale.x);

        }
        //play once
        if (animPlacement == 1)
        {
            // Mode 1 from EndPlacement marks the animation as triggered.
            newTile.TileInfo.Animation._triggered = true;
        }
        //destroy after one play
        if (animPlacement == 2)
        {
            newTile.TileInfo.Animation._destroyAfterOnePlay = true;
        }
        // Initialise runs only after every field is set, so the object is built from the final
        // data.
        createdTile.GetComponent<MapObjectUpgrade>().Initialize(newTile, false);
        allObjs.Add(createdTile.GetComponent<MapObjectUpgrade>());
    }
}

/// <summary>
/// Stretches one tiled sprite over a dragged rectangle; unlike the object fill, the preview is a
/// real map object and becomes the placed tile on release.
/// </summary>
public class TiledTilePlacement : IPlacementTool
{
    //starting positions for placing tiles
    GameObject placingTile;
    Vector2 startPos;
    Vector2 endPos;

    //grid positions
    Vector2 startCoord;
    /// <summary>
    /// Grid cell under the raw mouse at the last Placing call, used only for the widget count.
    /// </summary>
    Vector2 currentCoord;

    //x by x placement tool widget
    GameObject xByX;

    public bool CanForget()
    {
        return true;
    }

    /// <summary>
    /// Commits the preview: the widget goes first, then the sprite is switched back from Tiled to
    /// Simple, its position is saved and the scale is stored in quality units before the undo
    /// record.
    /// </summary>
    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (xByX != null)
        {
            Object.Destroy(xByX);
            xByX = null;
        }

        if (placingTile != null)
        {
            //sizing
            placingTile.GetComponent<SpriteRenderer>().drawMode = SpriteDrawMode.Simple;
            placingTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPosition(new SVector2((Vector2)placingTile.transform.position), false);
            // Divisor per imageQuality: 2 gives 2, 1 gives 4, 0 gives 8, any other value keeps 1.
            // A localScale of 1 at quality 1 is stored as 0.25.
            int resoValue = 1;
            if (MapOptions.imageQuality == 2)
            {
                resoValue = 2;
            }
            if(MapOptions.imageQuality == 1)
            {
                resoValue = 4;
            }
            else if(MapOptions.imageQuality == 0)
            {
                resoValue = 8;
            }

            placingTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetScale(new SVector2((Vector2)(placingTile.transform.localScale / resoValue)), false);
            // Recorded before placingTile is cleared, so a later Forget cannot condemn the
            // committed tile.
            MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { placingTile.GetComponent<MapObjectUpgrade>() }));

            placingTile = null;
            // Sound x is the cursor converted to screen space, unlike the other tools, which pass
            // InputManager.mousePosition.x.
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x, 1f, 1f, false);
        }
    }
    /// <summary>
    /// Preview is a real map object, so it is condemned before destruction; after a commit
    /// placingTile is null and nothing happens here.
    /// </summary>
    public void Forget()
    {
        if(placingTile != null && placingTile.GetComponent<MapObjectUpgrade>() != null)
        {
            placingTile.GetComponent<MapObjectUpgrade>().Condemn(false);
        }
        Object.Destroy(placingTile);
        placingTile = null;
        Object.Destroy(xByX);
        xByX = null;
    }
    /// <summary>
    /// Ctrl snaps to grid half-centres with 1.28 padding; otherwise to full centres with 2.56
    /// padding, so an undragged click shows a 2.56 square.
    /// </summary>
    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (placingTile != null)
        {
            if (InputManager.CtrlHeld)
            {
                endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
            }
            else
            {
                endPos = UIUtilities.MousePointToGridCenter(mousePos);
            }

            placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);
            // Tile data follows the transform during the drag.
            placingTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPosition((Vector2)placingTile.transform.position);

            Vector2 difference = endPos - startPos;
            difference = new Vector2(Mathf.Abs(difference.x), Mathf.Abs(difference.y)) + (InputManager.CtrlHeld ? new Vector2(1.28f, 1.28f) : new Vector2(2.56f, 2.56f));
            placingTile.GetComponent<SpriteRenderer>().size = difference;
            // Scale is reset to 1 each frame, so the tiled size alone sets the visible area.
            placingTile.transform.localScale = new Vector3(1, 1, 1);

            currentCoord = UIUtilities.GridPosition(mousePos);
        }
    }
    /// <summary>
    /// Returns early while the eyedropper is active or when no preset is given; placingTile then
    /// stays null and Placing and EndPlacement do nothing.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Starting preset: " + currentPreset + " -- " + currentPreset?.GetType());
        //don't attempt to place down tiles if the eyedropper is active
        if (ColourEyedropper.Eyedroppering)
        {
            return;
        }
        //check if there's a programming error
        if(currentPreset != null)
        {
            // These resets change the caller's preset object, not a copy.
            currentPreset.SetPosition(new Vector2(0, 0));
            currentPreset.SetScale(1);
            currentPreset.SetRotation(0);

            // Wraps the preset as a tileable preset; blur presets get the blur variant instead,
            // chosen by their type.
            placingTile = Object.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
            DrasavoMapTileUpgradeBase curTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetTileable(currentPreset), MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Tile);
            //handle specific instances of tileables
            if (currentPreset is DrasavoTilePresetTileableBlur)
            {
                curTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetTileableBlur(currentPreset), MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Tile);
            }

            //set the opacity of the tile
            curTile.TileInfo.SetOpacity(MapPlacementOptions.tileOpacity);
            ((DrasavoTilePresetTileable)curTile.TileInfo).SetPoints(new List<SVector2>());
            // layerPlacement off means the tile goes on the terrain layer.
            curTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
            curTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
            curTile.TileInfo.SetScale(1);
            // Initialised before positioning; Placing keeps TileInfo's position in step
            // afterwards.
            placingTile.GetComponent<MapObjectUpgrade>().Initialize(curTile, false);
            if (InputManager.CtrlHeld)
            {
                startPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
            }
            else
            {
                startPos = UIUtilities.MousePointToGridCenter(mousePos);
            }
            if (InputManager.CtrlHeld)
            {
                endPos = UIUtilities.MousePointToGridHalfCenter(mousePos);
            }
            else
            {
                endPos = UIUtilities.MousePointToGridCenter(mousePos);
            }

            placingTile.transform.position = UIUtilities.TilableGridCenterPoint(startPos, endPos);

            Vector2 difference = endPos - startPos;
            difference = new Vector2(Mathf.Abs(difference.x), Mathf.Abs(difference.y)) + (InputManager.CtrlHeld ? new Vector2(1.28f, 1.28f) : new Vector2(2.56f, 2.56f));
            // Tiled draw mode makes the size repeat the sprite rather than stretch it;
            // EndPlacement switches back to Simple.
            placingTile.GetComponent<SpriteRenderer>().drawMode = SpriteDrawMode.Tiled;
            placingTile.GetComponent<SpriteRenderer>().size = difference;

            startCoord = UIUtilities.GridPosition(endPos);
            currentCoord = UIUtilities.GridPosition(endPos);
            placingTile.transform.localScale = new Vector3(1, 1, 1);

            xByX = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform);
        }

    }
    /// <summary>
    /// Same inclusive count as the object tool, but it also passes the current tile opacity to the
    /// widget.
    /// </summary>
    public void Update(Vector2 mousePos)
    {
        if (xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            int xDiff = (int)currentCoord.x - (int)startCoord.x;
            int yDiff = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xDiff) + 1, Mathf.Abs(yDiff) + 1, MapPlacementOptions.tileOpacity);
        }
    }
}


/// <summary>
/// Places one video object the moment placement starts; drag and release do nothing.
/// </summary>
public class VideoTilePlacement : IPlacementTool
{
    //starting positions for placing tiles
    GameObject placingTile;

    public bool CanForget()
    {
        return true;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        //do nothing
    }
    /// <summary>
    /// Nothing to cancel, since StartPlacement commits and clears placingTile at once.
    /// </summary>
    public void Forget()
    {

    }
    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
       //do nothing
    }
    /// <summary>
    /// Instantiates the base object, sets its position snapped to a grid half-corner or raw,
    /// packages a video preset from the current options and commits it with an undo record and a
    /// sound.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Vector2 mouseP = mousePos;
        if (currentPreset != null)
        {
            placingTile = (Object.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder));
            placingTile.name = currentPreset.TileName;
            if (MapOptions.SnapToGrid)
            {
                placingTile.transform.position = UIUtilities.MousePointToGridHalfCorner(mouseP);
            }
            else
            {
                placingTile.transform.position = mouseP;
            }

            //handle packaging new tiles
            DrasavoTilePresetVideo newTile = new DrasavoTilePresetVideo(currentPreset);
            newTile.SetPosition(mouseP);
            newTile.SetScale(currentPreset.Scale, true);
            newTile.SetMapLevel(MapOptions.mapLevel);
            // Looping is on unless play-once is chosen.
            newTile.SetVideoLoop(!MapPlacementOptions.playOnce);
            newTile.SetDestroyAfterOnePlay(MapPlacementOptions.destroyAfterOnePlay);
            newTile.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);

            //handle webms
            DrasavoMapTileUpgradeBase curTile;
            // Looks up the library content for the tile path with its extension swapped to
            // .rwfile; an original video path ending in webm selects the WEBM type, anything else
            // the Video type.
            if (DrasavoLibraryUpgrade.UpgradedTile(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(currentPreset.TilePath.ReplaceExtension(".rwfile")).Content).VideoContent.OriginalPath.EndsWith("webm"))
            {
                curTile = new DrasavoMapTileUpgradeBase(newTile, MapOptions.ObjectPlacementType.WEBM, MapOptions.PlacementType.Single);
            }
            else
            {
                curTile = new DrasavoMapTileUpgradeBase(newTile, MapOptions.ObjectPlacementType.Video, MapOptions.PlacementType.Single);
            }

            placingTile.GetComponent<MapObjectUpgrade>().Initialize(curTile, false);

            MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { placingTile.GetComponent<MapObjectUpgrade>()}));
            // Cleared at once because the tile is already committed.
            placingTile = null;
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f, false);
        }
    }
    public void Update(Vector2 mousePos)
    {
       //do nothing
    }
}

/// <summary>
/// Draws a wall as a line from the press point to the release point; a LineRenderer shows the
/// preview, and the line is committed as a repeatable preset.
/// </summary>
public class WallTilePlacement : IPlacementTool
{
    GameObject wallTile;
    /// <summary>
    /// LineRenderer on wallTile; EndPlacement and Placing return early when it or wallTile is
    /// missing.
    /// </summary>
    LineRenderer wallLine;
    Vector2 startPos;

    //grid positions
    Vector2 startCoord;
    Vector2 currentCoord;

    //x by x placement tool widget
    GameObject xByX;

    //cached data for placing
    float texWidth;
    /// <summary>
    /// Texture size cached in StartPlacement for SetCorrectTextureProperties.
    /// </summary>
    float texHeight;
    public bool CanForget()
    {
        return true;
    }

    /// <summary>
    /// Commits the line, snapped to custom grid corners when snapping. Shift or the overhang option
    /// extends each end by half the line width: start (0,0), end (4,0), width 2 gives (-1,0) and
    /// (5,0). A zero-length line gets no offset.
    /// </summary>
    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if(xByX != null)
        {
            Object.Destroy(xByX);
            xByX = null;
        }
        if (wallTile == null || wallLine == null)
        {
            return;
        }

        Vector2 endPos;

        if (MapOptions.SnapToGrid)
        {
            endPos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        else
        {
            endPos = mousePos;
        }
        Vector2 offset = (startPos - endPos).normalized * MapPlacementOptions.lineWidth / 2;

        // Cast relies on StartPlacement having wrapped the preset as repeatable.
        DrasavoTilePresetRepeatable wallPreset = ((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo);
        wallPreset.SetWidth(MapPlacementOptions.lineWidth);

        if (InputManager.ShiftHeld || MapPlacementOptions.lineOverhang)
        {
            // Midpoint is stored as the third point, between the two ends.
            wallPreset.SetPoints(new Vector3[] { startPos + offset, (startPos + endPos) / 2, endPos - offset });
        }
        else
        {
            wallPreset.SetPoints(new Vector3[] { startPos, (startPos + endPos) / 2, endPos });
        }
        // Pivot goes to the middle of the points, then CorrectPivotOffset adjusts it.
        wallPreset.SetPivot(UIUtilities.TrueMiddlePoint(wallPreset.Points), true);
        wallPreset.CorrectPivotOffset();
        wallPreset.SetWorldSpaceTexture(MapPlacementOptions.lineWorldspaceTex);
        // Preview was built without a drop shadow; the preset's own setting is applied only now.
        wallPreset.SetDropShadow(currentPreset.HasDropShadow);

        // FullRefresh rebuilds the object from the changed preset before it is recorded.
        wallTile.GetComponent<MapObjectUpgrade>().FullRefresh();
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { wallTile.GetComponent<MapObjectUpgrade>() }));
        // References are cleared, so Forget will not condemn the committed wall.
        wallTile = null;
        wallLine = null;
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f, false);
    }
    public void Forget()
    {
        if (wallTile != null && wallTile.GetComponent<MapObjectUpgrade>() != null)
        {
            wallTile.GetComponent<MapObjectUpgrade>().Condemn(false);
        }
        Object.Destroy(wallTile);
        wallTile = null;
        wallLine = null;
        Object.Destroy(xByX);
        xByX = null;
    }

    //do nothing
    public void Update()
    {

    }
    /// <summary>
    /// Moves the preview end to the mouse, snapped to custom corners when snapping, and applies the
    /// same overhang rule as EndPlacement.
    /// </summary>
    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (wallTile == null || wallLine == null)
        {
            return;
        }
        if (MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }

        wallLine.SetPosition(1, mousePos);

        // Offset is measured from the freshly set end, so it does not build up over frames.
        Vector2 offset = (startPos - (Vector2)wallLine.GetPosition(1)).normalized * MapPlacementOptions.lineWidth / 2;
        if (InputManager.ShiftHeld || MapPlacementOptions.lineOverhang)
        {
            wallLine.SetPosition(0, (startPos + offset));
            wallLine.SetPosition(1, (Vector2)wallLine.GetPosition(1) - offset);
        }
        else
        {
            wallLine.SetPosition(0, startPos);
            wallLine.SetPosition(1, (Vector2)wallLine.GetPosition(1));
        }

        // Uses the snapped mouse when snapping is on.
        currentCoord = UIUtilities.GridPosition(mousePos);
    }
    /// <summary>
    /// Wraps the preset as a repeatable line with reset scale, position and rotation, initialises
    /// the object, caches the texture size and pins both line ends at the start point.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        DrasavoTileUpgrade currentTile = LoadedTiles.GetTileForPreset(currentPreset);
        wallTile = Object.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        DrasavoMapTileUpgradeBase curTile;
        curTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetRepeatable(currentPreset), MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Line);
        //reset the packaged tile to be within reason
        curTile.TileInfo.SetScale(1);
        curTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
        curTile.TileInfo.SetPosition(new Vector2(0, 0));
        curTile.TileInfo.SetRotation(0);
        curTile.TileInfo.SetDropShadow(false); //preview always loads without drop shadows, but existing tiles are initally loaded with drop shadows
        curTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);

        // Animated tiles use the first frame's tiled texture.
        Texture activeTex = curTile.TileInfo.Category.Equals(DrasavoTileUpgrade.TileCategory.Animated) ? currentTile.AnimationContent[0].GetTiledTexture() : currentTile.ObjectContent.GetTiledTexture();
        texWidth = activeTex.width;
        texHeight = activeTex.height;
        ((DrasavoTilePresetRepeatable)curTile.TileInfo).SetWorldSpaceTexture(MapPlacementOptions.lineWorldspaceTex);
        ((DrasavoTilePresetRepeatable)curTile.TileInfo).SetTint(currentPreset.Tint);
        wallTile.GetComponent<MapObjectUpgrade>().Initialize(curTile, false);

        wallTile.name = currentPreset.PresetName;
        wallLine = wallTile.GetComponent<LineRenderer>();
        wallLine.positionCount = 2;
        wallLine.widthMultiplier = MapPlacementOptions.lineWidth;
        
        if (MapOptions.SnapToGrid)
        {
            startPos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        else
        {
            startPos = mousePos;
        }
        
        wallLine.SetPosition(0, startPos);
        wallLine.SetPosition(1, startPos);

        startCoord = UIUtilities.GridPosition(startPos);
        currentCoord = UIUtilities.GridPosition(startPos);
        // An existing widget is reused rather than duplicated.
        if (xByX == null)
        {
            xByX = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform);
        }

        // Must run after wallLine and the texture size are set, since both are read there.
        SetCorrectTextureProperties(curTile.TileInfo as DrasavoTilePresetRepeatable);
    }

    /// <summary>
    /// In world space, a scale of 0 or 1 becomes 500 / texWidth divided by 8, 4 or 2 for quality 0,
    /// 1 or 2; texWidth 250 at quality 1 gives 0.5, passed to the shader as _BaseScale z. Otherwise
    /// x tiling is texHeight / texWidth / width; 128 by 256 at width 2 gives 0.25.
    /// </summary>
    void SetCorrectTextureProperties(DrasavoTilePresetRepeatable rPreset)
    {
        if (rPreset.WorldSpaceTexture)
        {
            if(rPreset.WorldTextureScale == 0 || rPreset.WorldTextureScale == 1) //to combat when packaged
            {
                rPreset.SetWorldSpaceTextureScale(500 / texWidth);
                if (MapOptions.imageQuality == 0)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 8);
                }
                if (MapOptions.imageQuality == 1)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 4);
                }
                if (MapOptions.imageQuality == 2)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 2);
                }
            }

            wallLine.material.SetVector("_BaseScale", new Vector4(1, 1, rPreset.WorldTextureScale, 1));
        }
        else
        {
            wallLine.material.mainTextureScale = new Vector2(texHeight / texWidth / wallLine.widthMultiplier, 1);
        }
    }

    /// <summary>
    /// Counts here are not inclusive: start and current in the same cell show 0 by 0. The widget is
    /// placed from a half-corner snap, not the custom corners used for the line.
    /// </summary>
    public void Update(Vector2 mousePos)
    {
        //update the editor tool
        if (xByX != null)
        {
            if (MapOptions.SnapToGrid)
            {
                mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
            }

            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            int xDiff = (int)currentCoord.x - (int)startCoord.x;
            int yDiff = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xDiff), Mathf.Abs(yDiff), -1);
        }
    }
}
