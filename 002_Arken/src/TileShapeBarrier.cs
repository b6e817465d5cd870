/*
 * Builds a thin polyline barrier from a repeatable preset's points. A LineRenderer draws it, an
 * EdgeCollider2D of matching thickness makes it solid, and the object goes on the DMOnly layer.
 * RefreshShape reuses the components that SetShape added, so SetShape must run first. RefreshShape
 * then calls SetLightBlocking, which keeps a child object on the Default layer whose edge collider
 * mirrors the barrier's points. Deleted moves both objects to the Deleting layer.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class TileShapeBarrier : ITileShape
{
    /// <summary>
    /// Created lazily by SetLightBlocking and reused on later calls, so each TileShapeBarrier
    /// instance has at most one.
    /// </summary>
    GameObject shadowObject;

    public void ChangeShape(GameObject obj, params object[] shapeData) {
    }

    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetRepeatable pre = (DrasavoTilePresetRepeatable)preset;
        LineRenderer lr = obj.AddComponent<LineRenderer>();
        lr.positionCount = pre.Points.Count;
        lr.useWorldSpace = false;

        List<Vector2> points = new List<Vector2>();

        for (int i = 0; i < pre.Points.Count; i++)
        {
            lr.SetPosition(i, pre.Points[i].ToVector2());
            points.Add(pre.Points[i].ToVector2());
        }

        lr.material = Resources.Load("Materials/InvisibleWall") as Material;
        lr.widthMultiplier = 0.05f;

        lr.sortingLayerName = "Barrier";

        EdgeCollider2D col = obj.AddComponent<EdgeCollider2D>();
        // A radius of 0.025 on each side gives the collider the same 0.05 total thickness as the
        // drawn line.
        col.edgeRadius = 0.025f;
        col.points = points.ToArray();

        obj.layer = LayerMask.NameToLayer("DMOnly");
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetRepeatable pre = (DrasavoTilePresetRepeatable)preset;

        LineRenderer lr = obj.GetComponent<LineRenderer>();
        lr.positionCount = pre.Points.Count;
        lr.useWorldSpace = false;

        List<Vector2> points = new List<Vector2>();

        for (int i = 0; i < pre.Points.Count; i++)
        {
            lr.SetPosition(i, pre.Points[i].ToVector2());
            points.Add(pre.Points[i].ToVector2());
        }

        lr.material = Resources.Load("Materials/InvisibleWall") as Material;

        EdgeCollider2D col = obj.GetComponent<EdgeCollider2D>();
        col.edgeRadius = 0.025f;
        col.points = points.ToArray();

        SetLightBlocking(obj, preset);
    }

    public void ClearShape(GameObject obj)
    {
        // Only the LineRenderer is removed; the edge colliders on the object and its shadow child
        // stay.
        Object.Destroy(obj.GetComponent<LineRenderer>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        if (shadowObject == null)
        {
            shadowObject = Object.Instantiate(new GameObject(), obj.transform);
            shadowObject.layer = LayerMask.NameToLayer("Default");
            shadowObject.AddComponent<EdgeCollider2D>();
        }

        // Copies the barrier collider's current points, so this call must follow any change to
        // them; a radius of 0 gives a zero-width edge.
        shadowObject.GetComponent<EdgeCollider2D>().points = obj.GetComponent<EdgeCollider2D>().points;
        shadowObject.GetComponent<EdgeCollider2D>().edgeRadius = 0;
    }

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
        if (shadowObject != null)
            shadowObject.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
        if (placement == MapOptions.PlacementType.Polygon)
        {
            int i = 0;
            // For polygon placement, one move handle is created per point, and each handle is
            // given its point's index in order.
            foreach (SVector2 vec in ((DrasavoTilePresetRepeatable)preset).Points)
            {
                GameObject handle = Object.Instantiate(Resources.Load("Prefabs/Map/ContentMoveHandle"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
                handle.GetComponent<ContentMoveHandle>().Initialize(preset, i, g.GetComponent<MapObjectUpgrade>());
                i++;
            }
        }
    }
}
