/*
 * Draws a repeatable line tile freehand. StartPlacement creates the tile and seeds the
 * LineRenderer and the positions list at the cursor. Each Placing call appends a point once the
 * mouse has moved. EndPlacement copies the positions into the preset, centers the pivot and
 * records the creation, and Forget discards the tile. Update does nothing; the line grows only in
 * Placing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RepeatableFreeformTilePlacement : IPlacementTool
{
    private GameObject wallTile;
    private LineRenderer wallLine;
    private Vector2 prevPosition;
    /// <summary>
    /// Points kept for the tile: the seed point once, then each appended point. The line holds the
    /// seed twice, e.g. clicking at A and dragging to B gives line A, A, B and positions A, B.
    /// </summary>
    private List<Vector3> positions;
    DrasavoTilePresetRepeatable preset;

    public bool CanForget()
    {
        return true;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // There is nothing to finish without a tile in progress.
        if (wallTile == null || wallLine == null) return;

        preset.SetPoints(positions.ToArray());
        // The pivot goes to the TrueMiddlePoint of the tile's points, then the pivot offset is
        // corrected.
        wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPivot(UIUtilities.TrueMiddlePoint(((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).Points), true);
        ((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).CorrectPivotOffset();
        wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
        // The drop shadow comes from the chosen preset; the preview copy was created with it off.
        wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetDropShadow(currentPreset.HasDropShadow);
        wallTile.GetComponent<MapObjectUpgrade>().FullRefresh();
        
        MapActionManager.AddAction(new MapActionCreate(wallTile.GetComponent<MapObjectUpgrade>()));
        wallTile = null;
        wallLine = null;

        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
    }

    public void Forget()
    {
        if (wallTile != null && wallTile.GetComponent<MapObjectUpgrade>() != null)
        {
            wallTile.GetComponent<MapObjectUpgrade>().Condemn();
        }
        UnityEngine.Object.Destroy(wallTile);
        wallTile = null;
        wallLine = null;
    }

    public void Update(Vector2 mousePos)
    {
        
    }


    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (wallTile == null || wallLine == null) return;

        // Movement is measured on the raw mouse position, so with snapping on, a small move can
        // append a point equal to the one before it.
        if (Vector2.Distance(mousePos, prevPosition) < 0.01f) return;
        wallLine.positionCount += 1;

        if(MapOptions.SnapToGrid)
        {
            wallLine.SetPosition(wallLine.positionCount - 1, UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints));
        }
        else
        {
            wallLine.SetPosition(wallLine.positionCount - 1, mousePos);
        }

        
        // The stored point is read back from the line, so it is the snapped value when snapping is
        // on.
        positions.Add(wallLine.GetPosition(wallLine.positionCount - 1));
        prevPosition = mousePos;
    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Starting placement");
        if (wallTile == null)
        {
            wallTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
            preset = new DrasavoTilePresetRepeatable(currentPreset, false);
            preset.SetWidth(MapPlacementOptions.lineWidth);
            preset.SetMapLevel(MapOptions.mapLevel);
            preset.SetScale(1f, true);
            preset.SetPosition(new Vector2(0f,0f));
            preset.SetRotation(0f, true);
            preset.SetWorldSpaceTexture(MapPlacementOptions.lineWorldspaceTex);
            preset.SetDropShadow(false);
            DrasavoMapTileUpgradeBase presetUpgrade = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Brush);
            wallTile.GetComponent<MapObjectUpgrade>().Initialize(presetUpgrade);
            wallTile.name = currentPreset.PresetName;
            positions = new List<Vector3>();
            wallLine = wallTile.GetComponent<LineRenderer>();
            wallLine.widthMultiplier = MapPlacementOptions.lineWidth;
        }

        // Two identical points give the line a start before any drag.
        wallLine.positionCount = 2;
        if(MapOptions.SnapToGrid)
        {
            wallLine.SetPosition(0, UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints));
            wallLine.SetPosition(1, UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints));
        }
        else
        {
            wallLine.SetPosition(0, mousePos);
            wallLine.SetPosition(1, mousePos);
        }
        
        positions.Add(wallLine.GetPosition(0));
        prevPosition = mousePos;
    }
}
