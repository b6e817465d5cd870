/*
 * Cuts a polygon out of the fog of war. Each StartPlacement call adds a vertex to the shared
 * Polydraw preview shape and drops a marker object at it. Placing repeats StartPlacement while
 * Shift is held, so dragging lays down vertices, and Update keeps a size indicator beside the
 * cursor. Forget closes the shape: it turns the marker positions into the polygon that both the
 * main and player cameras unfog. The placing flag stays set from the first vertex until Forget
 * runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Polydraw;

public class PolygonFogPlacement : IPlacementTool
{
    bool placing = false;
    Vector2 startCoord;
    Vector2 currentCoord;
    GameObject xByX = null;
    List<GameObject> markers;
    Transform tileHolder;
    Vector2 lastPlacementPos;


    /// <summary>
    /// True only when no shape is open, since Forget is what closes and applies an open shape.
    /// </summary>
    public bool CanForget()
    {
        return !placing;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

    }

    public void Forget()
    {
        Debug.Log("Forget");
        if (xByX != null)
        {
            UnityEngine.Object.Destroy(xByX);
        }

        xByX = null;
        Debug.Log("Placing: "+ placing);
        // The indicator is removed even when no shape was started; the steps below need the
        // markers of an open shape.
        if (!placing) return;
        Polydraw.Draw.instance.CleanUp();

        // Marker transforms hold the snapped click positions in click order, which sets the
        // polygon's edges; assigning each Vector3 to a Vector2 drops z.
        Vector2[] shapePoints = new Vector2[markers.Count];
        Debug.Log("Number of markers: "+ markers.Count);
        for(int i = 0; i < markers.Count; i++)
        {
            shapePoints[i] = markers[i].transform.position;
        }

        Debug.Log("Defogging: " + shapePoints.Length);

        // The fog action is recorded first, then each camera's FogOfWar gets the same vertices so
        // the main and player views match.
        MapActionManager.AddAction(new MapActionFogOfWar());
        CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FoW.FogOfWar>().Unfog(shapePoints);
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FoW.FogOfWar>().Unfog(shapePoints);

        if(markers != null)
        {
            for(int i = markers.Count-1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(markers[i]);
            }
            markers = null;
        }
        placing = false;
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Shift-drag adds a vertex once the cursor is more than 0.05 units from the last one, e.g.
        // last (1,1) and cursor (1.03,1.03) are about 0.042 apart, so nothing is added.
        if(InputManager.ShiftHeld && Vector2.Distance(mousePos, lastPlacementPos) > 0.05f)
        {
            StartPlacement(currentPreset, mousePos, mapTileHolder);
        }
    }

    public void Update(Vector2 mousePos)
    {
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
        }
        currentCoord = UIUtilities.GridPosition(mousePos);

        if(xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            // Each coordinate is cast to int before subtracting and the indicator shows absolute
            // values, e.g. start (2,3) and current (5,1) show 3 by 2.
            int xSize = (int)currentCoord.x - (int)startCoord.x;
            int ySize = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xSize), Mathf.Abs(ySize), -1f);
        }
    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

        tileHolder =  mapTileHolder;
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }

        if (!placing)
        {
            placing = true;

            Polydraw.Draw.instance.NewShape();
            markers = new List<GameObject>();
        }

        Polydraw.Draw.instance.AddNewPoint(mousePos);

        // The erase preview material is loaded and put on the preview shape again on every vertex.
        Material mat = Resources.Load("Materials/FogErasePreview") as Material;
        Polydraw.Draw.instance.GetPreviewShape().GetComponent<Renderer>().material = mat;
        

        markers.Add((UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/PolyTerrainMarker"), mousePos, Quaternion.identity)) as GameObject);
        lastPlacementPos = mousePos;

        startCoord = UIUtilities.GridPosition(mousePos);
        currentCoord = UIUtilities.GridPosition(mousePos);

        if(xByX == null)
        {
            xByX = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform)) as GameObject;
        }

    }


}
