/*
 * Places a repeatable line tile drawn as a closed circle. StartPlacement creates the tile if none
 * is in progress and fixes the center. Placing sets the radius from the center to the cursor and
 * copies the generated circle points into the LineRenderer. EndPlacement finalizes the tile and
 * records it. Update shows the radius in inches on an indicator, and Forget discards an unfinished
 * tile.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RepeatableCircleTilePlacement : IPlacementTool
{
    private GameObject wallTile;
    private Vector2 centerPos;
    /// <summary>
    /// Last edge point set by Placing; its distance to centerPos is the radius that Update reports.
    /// </summary>
    private Vector2 placementPos;
    private DrasavoTilePresetRepeatable preset;
    private GameObject xByX = null;
    public bool CanForget()
    {
        return true;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if(xByX != null)
        {
            UnityEngine.Object.Destroy(xByX);
            xByX = null;
        }

        // With no tile in progress there is nothing to finish. Otherwise the pivot offset is
        // corrected, then the layer and drop shadow are applied. The shadow comes from the chosen
        // preset because the preview copy was created with it off.
        if (wallTile == null) return;


        ((DrasavoTilePresetRepeatable)wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).CorrectPivotOffset();
        wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
        wallTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetDropShadow(currentPreset.HasDropShadow);
        wallTile.GetComponent<MapObjectUpgrade>().FullRefresh();
        
        MapActionManager.AddAction(new MapActionCreate(wallTile.GetComponent<MapObjectUpgrade>()));
        // Clearing the tile lets the next StartPlacement create a new one.
        wallTile = null;

        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
    }

    public void Forget()
    {
        UnityEngine.Object.Destroy(xByX);
        xByX = null;
        if (wallTile != null && wallTile.GetComponent<MapObjectUpgrade>() != null)
        {
            // When the tile has a MapObjectUpgrade, it is condemned before the object is
            // destroyed.
            wallTile.GetComponent<MapObjectUpgrade>().Condemn();
        }
        UnityEngine.Object.Destroy(wallTile);
        wallTile = null;
    }

    public void Update(Vector2 mousePos)
    {
        if(xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            // The radius is converted from Unity units to inches for display.
            xByX.GetComponent<XbyXIndicator>().SetRadius(UnitConversion.ConvertDistanceUnit(Vector2.Distance(centerPos, placementPos), UnitConversion.DistanceUnit.unity, UnitConversion.DistanceUnit.inch));
        }
    }


    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if(wallTile == null)
        {
            return;
        }


        placementPos = mousePos;
        if(MapOptions.SnapToGrid)
        {
            placementPos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        // The radius is the distance from the center to the cursor, snapped when snapping is on,
        // e.g. center (0,0) and cursor (3,4) give 5. The generated points replace the line's
        // points one for one, and loop closes the ring.
        preset.SetCircularPoints(centerPos, Vector2.Distance(centerPos, placementPos));
        LineRenderer line = wallTile.GetComponent<LineRenderer>();
        line.positionCount = preset.Points.Count;
        for(int i = 0; i < line.positionCount; i++)
        {
            line.SetPosition(i, preset.Points[i].ToVector2());
        }

        line.loop = true;
    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Debug.Log("Starting placement");
        // The tile is built only when none is in progress, with the line width from the placement
        // options and the drop shadow off for the preview.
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
            preset.SetPoints(new Vector3[] { centerPos, centerPos });
            DrasavoMapTileUpgradeBase presetUpgrade = new DrasavoMapTileUpgradeBase(preset, MapOptions.ObjectPlacementType.Line, MapOptions.PlacementType.Circle);
            wallTile.GetComponent<MapObjectUpgrade>().Initialize(presetUpgrade);
            wallTile.name = currentPreset.PresetName;
            wallTile.GetComponent<LineRenderer>().widthMultiplier = MapPlacementOptions.lineWidth;
        }

        
        if(MapOptions.SnapToGrid)
        {
            centerPos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }
        else
        {
            centerPos = mousePos;
        }
        // Both line points start on the center, giving a zero-radius line until Placing runs.
        wallTile.GetComponent<LineRenderer>().SetPosition(0, centerPos);
        wallTile.GetComponent<LineRenderer>().SetPosition(1, centerPos);

        // The pivot is the circle's center.
        preset.SetPivot(centerPos, true);



        // The indicator starts at radius 0.
        xByX = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform)) as GameObject;
        xByX.GetComponent<XbyXIndicator>().SetRadius(0f);
    }
}
