/*
 * Places a copy of every object in a group preset at the clicked point, spreading the work over
 * frames behind a progress bar. StartPlacement stores the click position and starts the
 * CreateTiles coroutine, capturing whether Shift was held at that moment. While the bar exists,
 * Update keeps it at the screen position of the stored point. Each copy is offset from the click
 * by its stored group position and level, and is optionally added to a new group number. All
 * copies are recorded together as one create action at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GroupObjectTilePlacement : IPlacementTool
{
    /// <summary>
    /// Progress bar created by CreateTiles; Update repositions it only while it exists.
    /// </summary>
    private GameObject loadBar;
    /// <summary>
    /// Map-space click point that the progress bar follows.
    /// </summary>
    private Vector2 placementPos;

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    private IEnumerator CreateTiles(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder, bool shiftHeld)
    {
        GameObject groupLoadBar = Object.Instantiate(Resources.Load("Prefabs/UI/LoadBar"), CanvasManager.PopunderCanvas) as GameObject;
        loadBar = groupLoadBar;
        LoadBar bar = groupLoadBar.GetComponent<LoadBar>();
        List<MapObjectUpgrade> allObjs = new List<MapObjectUpgrade>();

        // Holding Shift at click time places the copies as separate objects instead of as one new
        // group.
        bool placeGrouped = !shiftHeld;
        if (currentPreset is not ArkenTilePresetGroup && currentPreset.TileType == ArkenTile.TileType.MultiLevel)
        {
            yield break;
        }

        ArkenTilePresetGroup preset = currentPreset as ArkenTilePresetGroup;
        bar.Initialize(preset.GroupObjects.Count, true);

        // Read once, so every copy from this click shares the same group number.
        int nextGroupNo = TileManager.NextGroupNo;

        if (MapOptions.SnapToGrid)
        {
            // With snapping on, the whole group is anchored to the snapped point, so relative
            // offsets are kept.
            mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
        }

        // Polygon tile points are refreshed only for presets from this creator and these listed
        // tile packs.
        bool refreshPolygonTiles = currentPreset.TileCreator == "Quavobex" && (currentPreset.TilePack == "Essentials" || currentPreset.TilePack == "Towns and Cities" ||
                                                                                currentPreset.TilePack == "Dungeons Deep" || currentPreset.TilePack == "Halloween" ||
                                                                                currentPreset.TilePack == "Ice and Snow" || currentPreset.TilePack == "The Wild");


        int noOfObjects = preset.GroupObjects.Count;
        // 1-based counter shown in the status text alongside the total.
        int currentlyLoadingObject = 1;
        bar.SetStatusText("Loading group objects\n" + currentlyLoadingObject + "/" + noOfObjects);
        bool containsLockedAsset = false;

        foreach (ArkenMapTileUpgradeBase groupObject in preset.GroupObjects)
        {
            // Refresh polygon points 
            if (groupObject._placementType == MapOptions.ObjectPlacementType.Tile && groupObject._brushType == MapOptions.PlacementType.Polygon && refreshPolygonTiles)
            {
                // The cast assumes that polygon tile entries carry tileable preset info.
                ArkenTilePresetTileable tilePreset = (ArkenTilePresetTileable)groupObject.TileInfo;

                if (tilePreset.IsGroupDuplicate) // Special handling of duplicated groups
                {
                    // When polygon refresh applies, a group-duplicate entry is skipped entirely:
                    // it is not instantiated, not counted on the bar and no frame is yielded for
                    // it.
                    continue;
                }

                tilePreset.RefreshPointsOffset();
            }

            ArkenMapTileUpgradeBase newTile = new ArkenMapTileUpgradeBase(groupObject);

            // Example: a snapped click at (10, 4) with a stored offset of (1.5, -2) places the
            // copy at (11.5, 2).
            newTile.TileInfo.SetPosition(mousePos + groupObject.TileInfo.Position.ToVector2());
            // Levels are relative: current level 2 plus a stored level of 1 puts the copy on level
            // 3.
            newTile.TileInfo.SetMapLevel(MapOptions.mapLevel + groupObject.TileInfo.MapLevel);

            // A non-zero resulting level briefly shows the map level widget.
            if (newTile.TileInfo.MapLevel != 0)
            {
                WidgetManager.instance.SetWidgetActiveTemporary("Map level");
            }

            if (newTile.TileInfo.Locked)
            {
                containsLockedAsset = true;
            }

            GameObject newGO = Object.Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            // The component is initialized with a further copy of newTile, and that copy's info is
            // what is grouped below.
            ArkenMapTileUpgradeBase newBase = new ArkenMapTileUpgradeBase(newTile);
            newGO.GetComponent<MapObjectUpgrade>().Initialize(newBase);
            allObjs.Add(newGO.GetComponent<MapObjectUpgrade>());

            if (placeGrouped)
            {
                TileManager.AddToGroup(newBase.TileInfo, nextGroupNo);
            }

            bar.AddProcessedObject(1);
            // The text is set before the counter increments, so after the first object it reads
            // 1/N.
            bar.SetStatusText("Loading group objects\n" + currentlyLoadingObject + "/" + noOfObjects);
            currentlyLoadingObject++;

            if (newBase._placementType == MapOptions.ObjectPlacementType.Tile && newBase._brushType == MapOptions.PlacementType.Polygon && refreshPolygonTiles)
            {
                ArkenTilePresetTileable tilePreset = (ArkenTilePresetTileable)groupObject.TileInfo;

                if (tilePreset.IsGroupDuplicate) // Special handling of duplicated groups
                {
                    continue;
                }

                tilePreset.RefreshPointsOffset();
            }

            // Yields one frame per placed object so the bar can redraw; N placed objects take at
            // least N frames.
            yield return null;
        }

        Object.Destroy(groupLoadBar);

        if (containsLockedAsset)
        {
            PromptManager.TempPrompt("Placed group object contains locked content\nHold SHIFT when clicking to select locked content", 0f);
        }

        // Recording after the loop means a single undo removes every copy placed by this click.
        MapActionManager.AddAction(new MapActionCreate(allObjs.ToArray()));
    }


    public void Forget()
    {
        // Do nothing
    }

    public void Update(Vector2 mousePos)
    {
        if (loadBar != null)
        {
            // Converts the stored map point to screen space each frame, so the bar stays over the
            // placement as the camera moves.
            loadBar.transform.position = MapRaycast.MapToScreen(placementPos, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        }
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        placementPos = mousePos;
        // The coroutine runs on the shared RunCoroutine host, so StartPlacement returns at once
        // and the objects appear over the following frames.
        RunCoroutine.instance.Begin(CreateTiles(currentPreset, mousePos, mapTileHolder, InputManager.ShiftHeld));
    }
}
