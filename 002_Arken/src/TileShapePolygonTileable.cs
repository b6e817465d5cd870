/*
 * Builds a filled polygon tile from a tileable preset's points by driving the shared Draw
 * singleton. NewShape starts a shape, AddNewPoint adds each point in order, and FinishDrawing
 * writes the result onto the object. SetShape also adds the renderer and filter components and
 * sets the TerrainTile layer. RefreshShape repeats the draw sequence on an object that already has
 * these components.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Polydraw;

public class TileShapePolygonTileable : ITileShape
{
    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        obj.AddComponent<MeshRenderer>();
        List<SVector2> points = ((DrasavoTilePresetTileable)preset).Points;
        obj.AddComponent<MeshFilter>();

        // Draw.instance holds the shape in progress, so this start, add and finish sequence must
        // not interleave with another shape being drawn.
        Draw.instance.NewShape();
        foreach (SVector2 v in points)
        {
            Draw.instance.AddNewPoint(v.ToVector2());
        }

        Draw.instance.FinishDrawing(obj);

        obj.layer = LayerMask.NameToLayer("TerrainTile");
    }

	public void ChangeShape(GameObject obj, params object[] shapeData) {
	}

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        Debug.Log("Refreshing shape! " + preset.FlipH);
        List<SVector2> points = ((DrasavoTilePresetTileable)preset).Points;

        Draw.instance.NewShape();
        foreach(SVector2 p in points)
        {
            Vector2 point = p.ToVector2();
            point = new Vector2(point.x * (preset.FlipH ? -1 : 1), point.y * (preset.FlipV ? -1 : 1));
            Draw.instance.AddNewPoint(p.ToVector2());
        }
        Draw.instance.FinishDrawing(obj);
    }

    public void ClearShape(GameObject obj)
    {
        // The mesh is destroyed before the MeshFilter that holds it, and the MeshRenderer remains.
        Object.Destroy(obj.GetComponent<MeshFilter>().mesh);
        Object.Destroy(obj.GetComponent<MeshFilter>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Uses the same layer rules as the other tileable shapes, checked in this order: hidden,
        // then light, then terrain layer, then blocking.
        if (preset.Hidden)
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
            return;
        }

        if (!preset.HasLight)
        {
            if (preset.OnTerrainLayer)
            {
                obj.layer = LayerMask.NameToLayer("TerrainTile");
            }
            else
            {
                obj.layer = LayerMask.NameToLayer(preset.Blocking.BlocksAnything ? "Default" : "NoShadow");
            }
        }
        else
        {
            obj.layer = LayerMask.NameToLayer("NoShadow");
        }
    }

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {

    }
}
