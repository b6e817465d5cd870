/*
 * Builds a repeatable line tile one vertex per click. StartPlacement creates the tile on the first
 * click and adds each new snapped vertex to positions and the preset. Update stretches one extra
 * line point to the cursor as a rubber-band segment, and Placing repeats StartPlacement while
 * Shift is held. EndPlacement does nothing, so a wall stays open across clicks until Forget
 * finishes it. CanForget is true only when no wall is being drawn.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RepeatablePolygonTilePlacement : IPlacementTool
{
    private GameObject wallTile;
    private bool placing = false;
    DrasavoTilePresetRepeatable preset;
    /// <summary>
    /// The preset's drop-shadow setting, saved before the preview turns it off and applied in
    /// Forget.
    /// </summary>
    bool hasDropShadow;
    private List<Vector3> positions;
    Vector2 startCoord;
    Vector2 currentCoord;
    /// <summary>
    /// Last vertex added, compared against each new position to skip repeats.
    /// </summary>
    Vector2 lastPos;
    GameObject xByX = null;
    public bool CanForget()
    {
        return wallTile == null;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

    }

    public void Forget()
    {
        if(xByX != null)
        {
            UnityEngine.Object.Destroy(xByX);
            xByX = null;
        }
        if (positions == null || wallTile == null) return;
        // Trimming the line to the vertex count drops the rubber-band point, keeping only the
        // committed vertices.
        wallTile.GetComponent<LineRenderer>().positionCount = positions.Count;
        // Two or more vertices make a wall: the pivot goes to TrueMiddlePoint, the offset is
        // corrected, the layer, saved shadow and a refresh are applied, and the creation is
        // recorded. A single vertex is condemned instead.
        if (positions.Count > 1)
        {
            wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPivot(UIUtilities.TrueMiddlePoint(((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).Points), true);
            ((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).CorrectPivotOffset();
            wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
            wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetDropShadow(hasDropShadow);
            wallTile.GetComponent<MapObjectUpgrade>().FullRefresh();
            MapActionManager.AddAction(new MapActionCreate(wallTile.GetComponent<MapObjectUpgrade>()));
            Debug.Log("Wall complete! "+wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.Pivot.ToVector2()+" -- "+wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.Position.ToVector2());
        }
        else
        {
            Condemner.Condemn(wallTile.GetComponent<MapObjectUpgrade>(), false);
        }

        wallTile = null;

        // The sound plays and placing is reset whether the wall was kept or condemned.
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        placing = false;
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Every call while Shift is held goes through StartPlacement, where the repeat check keeps
        // only changed snapped positions.
        if(InputManager.ShiftHeld)
        {
            StartPlacement(currentPreset, mousePos, mapTileHolder);
        }
    }

    public void Update(Vector2 mousePos)
    {
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        if (wallTile != null)
        {
            // The line has one more point than positions, and the last one follows the cursor,
            // e.g. three vertices give four line points with index 3 at the cursor.
            wallTile.GetComponent<LineRenderer>().positionCount = positions.Count + 1;
            wallTile.GetComponent<LineRenderer>().SetPosition(positions.Count, mousePos);
            // The indicator measures from the last vertex's grid cell to the cursor's cell.
            currentCoord = UIUtilities.GridPosition(mousePos);
        }
        if(xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            int xSize = (int)currentCoord.x - (int)startCoord.x;
            int ySize = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xSize), Mathf.Abs(ySize), -1f);
        }
    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Mouse position: "+mousePos);
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        if (wallTile == null)
        {
            wallTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
            preset = new DrasavoTilePresetRepeatable(currentPreset, false);
            preset.SetWidth(MapPlacementOptions.lineWidth);
            preset.SetMapLevel(MapOptions.mapLevel);
            preset.SetScale(1f, true);
            preset.SetPosition(new Vector2(0f, 0f));
            preset.SetRotation(0f, true);
            preset.SetWorldSpaceTexture(MapPlacementOptions.lineWorldspaceTex);
            hasDropShadow = preset.HasDropShadow;
            preset.SetDropShadow(false);
            DrasavoMapTileUpgradeBase presetUpgrade = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Polygon);
            wallTile.GetComponent<MapObjectUpgrade>().Initialize(presetUpgrade);
            wallTile.name = currentPreset.PresetName;
            positions = new List<Vector3>();
            LineRenderer line = wallTile.GetComponent<LineRenderer>();
            // Two points at the first vertex give Update a segment to stretch.
            line.positionCount = 2;
            line.SetPosition(0, mousePos);
            line.SetPosition(1, mousePos);
            line.widthMultiplier = MapPlacementOptions.lineWidth;
        }


        // Identical consecutive points are skipped, so a repeated click at the same snapped spot
        // adds no zero-length segment. The first point of a new wall is always added.
        if (positions.Count == 0 || lastPos != mousePos)
        {
            positions.Add(mousePos);
            lastPos = mousePos;
        }
        preset.SetPoints(positions.ToArray());
        // startCoord moves to each new vertex, so the indicator always measures the current
        // segment.
        startCoord = UIUtilities.GridPosition(mousePos);
        currentCoord = UIUtilities.GridPosition(mousePos);

        if(xByX == null)
        {
            xByX = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform)) as GameObject;
        }
    }

}
