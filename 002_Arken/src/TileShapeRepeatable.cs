/*
 * Turns a repeatable preset's point list into a drawn, collidable line on a map object. SetShape
 * adds a tiled LineRenderer and an EdgeCollider2D that follow the same local-space points, and
 * RefreshShape rewrites them on the components already there. SetLightBlocking copies the collider
 * points to a child object that casts shadows and then picks the layer of the main object.
 * StartAlterShape spawns ContentMoveHandle prefabs that point at preset indices, so that the
 * points can be dragged.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileShapeRepeatable : ITileShape
{
    /// <summary>
    /// Child object holding the shadow-casting collider, created and destroyed by SetLightBlocking;
    /// there is one per instance of this class, shared by every object passed to that instance.
    /// </summary>
    private GameObject shadowObject;
    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetRepeatable presetReap = (DrasavoTilePresetRepeatable)preset;
        // Adds new components without checking, so this is for a fresh object; RefreshShape
        // handles one that already has them.
        LineRenderer renderer = obj.AddComponent<LineRenderer>();
        renderer.positionCount = presetReap.Points.Count;
        renderer.useWorldSpace = false;
        List<Vector2> linePoints = new List<Vector2>();
        // The same converted points feed the renderer and the collider list, so the drawn line and
        // the collider match point for point.
        for (int i = 0; i < presetReap.Points.Count; i++)
        {
            renderer.SetPosition(i, presetReap.Points[i].ToVector2());
            linePoints.Add(presetReap.Points[i].ToVector2());
        }
        renderer.loop = presetReap.Loop;
        renderer.material = (Resources.Load("Materials/LineMaterial") as Material);
        renderer.textureMode = LineTextureMode.Tile;
        renderer.generateLightingData = true;
        renderer.widthMultiplier = presetReap.Width;
        // Tapers scale the base width at each end: for example, Width 2 with StartTaper 0.5
        // assigns a start width of 1.
        renderer.startWidth = presetReap.Width * presetReap.StartTaper;
        renderer.endWidth = presetReap.Width * presetReap.EndTaper;
        EdgeCollider2D collider = obj.AddComponent<EdgeCollider2D>();
        // The radius is half the width, but never below 0.25: Width 0.3 gives 0.15, which is
        // raised to 0.25, while Width 2 gives 1.
        collider.edgeRadius = Mathf.Clamp(((DrasavoTilePresetRepeatable)preset).Width / 2, 0.25f, float.PositiveInfinity);
        collider.points = linePoints.ToArray();
        obj.layer = LayerMask.NameToLayer("NoShadow");
    }

    /// <summary>
    /// Expects a LineRenderer already on the object, as SetShape adds one; the collider is added
    /// only if it is absent. Unlike SetShape, it does not touch the layer.
    /// </summary>
    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetRepeatable presetReap = (DrasavoTilePresetRepeatable)preset;
        LineRenderer renderer = obj.GetComponent<LineRenderer>();
        renderer.positionCount = presetReap.Points.Count;
        renderer.useWorldSpace = false;
        List<Vector2> linePoints = new List<Vector2>();
        for (int i = 0; i < presetReap.Points.Count; i++)
        {
            renderer.SetPosition(i, presetReap.Points[i].ToVector2());
            linePoints.Add(presetReap.Points[i].ToVector2());
        }
        renderer.material = (Resources.Load("Materials/LineMaterial") as Material);
        renderer.textureMode = LineTextureMode.Tile;
        renderer.generateLightingData = true;
        renderer.widthMultiplier = presetReap.Width;
        renderer.startWidth = presetReap.Width * presetReap.StartTaper;
        renderer.endWidth = presetReap.Width * presetReap.EndTaper;
        renderer.loop = presetReap.Loop;
        if (obj.GetComponent<EdgeCollider2D>() == null)
        {
            obj.AddComponent<EdgeCollider2D>();
        }
        EdgeCollider2D collider = obj.GetComponent<EdgeCollider2D>();
        collider.edgeRadius = Mathf.Clamp(((DrasavoTilePresetRepeatable)preset).Width / 2, 0.25f, float.PositiveInfinity);
        collider.points = linePoints.ToArray();


    }

    public void ClearShape(GameObject obj)
    {
        GameObject.Destroy(obj.GetComponent<LineRenderer>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        // When nothing is blocked or the tile is hidden, the shadow child is dropped and the field
        // is cleared, so a later call builds a new one.
        if (!preset.Blocking.BlocksAnything || preset.Hidden)
        {
            if (shadowObject != null)
            {
                GameObject.Destroy(shadowObject);
                shadowObject = null;
            }
        }
        else
        {
            if (shadowObject == null)
            {
                shadowObject = new GameObject();
                shadowObject.transform.SetParent(obj.transform, false);
                shadowObject.layer = LayerMask.NameToLayer("Default");
                // The radius is zero, so the shadow outline follows the points exactly, unlike the
                // padded collider on the main object.
                shadowObject.AddComponent<EdgeCollider2D>().edgeRadius = 0;
            }
            // Copies from the main object's collider, so SetShape or RefreshShape must already
            // have set those points.
            shadowObject.GetComponent<EdgeCollider2D>().points = obj.GetComponent<EdgeCollider2D>().points;
            shadowObject.layer = LayerMask.NameToLayer(preset.Blocking.BlocksAnything ? "Default" : "NoShadow");
        }
        // Hidden tiles and the built-in "Barrier" go to DMOnly; other tiles go to TerrainTile or
        // NoShadow, and any shadow is cast by the child, not by the main object.
        if (preset.Hidden || (LoadedTiles.IsBuiltInAsset(preset) && preset.PresetName == "Barrier"))
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
        }
        else if (preset.OnTerrainLayer)
        {
            obj.layer = LayerMask.NameToLayer("TerrainTile");
        }
        else
        {
            obj.layer = LayerMask.NameToLayer("NoShadow");
        }
    }

    public void Deleted(GameObject o)
    {
        // Moves both the object and its shadow child to the "Deleting" layer.
        o.layer = LayerMask.NameToLayer("Deleting");
        if (shadowObject != null)
        {
            shadowObject.layer = LayerMask.NameToLayer("Deleting");
        }
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
        // Clears any handles already shown before new ones are placed.
        ContentMoveHandle.RemoveCurrentHandles();
        if (placement == MapOptions.PlacementType.Line)
        {
            GameObject point1 = Object.Instantiate(Resources.Load("Prefabs/Map/ContentMoveHandle"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
            point1.GetComponent<ContentMoveHandle>().Initialize(preset, 0, g.GetComponent<MapObjectUpgrade>());

            GameObject point2 = Object.Instantiate(Resources.Load("Prefabs/Map/ContentMoveHandle"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
            // Line mode uses three handles: the first point, the middle point found by integer
            // division, and the last point. For example, 5 points give indices 0, 2 and 4; 4
            // points give 0, 2 and 3.
            point2.GetComponent<ContentMoveHandle>().Initialize(preset, ((DrasavoTilePresetRepeatable)preset).Points.Count / 2, g.GetComponent<MapObjectUpgrade>());

            GameObject point3 = Object.Instantiate(Resources.Load("Prefabs/Map/ContentMoveHandle"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
            point3.GetComponent<ContentMoveHandle>().Initialize(preset, ((DrasavoTilePresetRepeatable)preset).Points.Count - 1, g.GetComponent<MapObjectUpgrade>());
        }
        else if (placement == MapOptions.PlacementType.Polygon)
        {
            // Polygon mode places one handle per point, in list order.
            int index = 0;
            foreach (SVector2 point in ((DrasavoTilePresetRepeatable)preset).Points)
            {
                GameObject pointH = Object.Instantiate(Resources.Load("Prefabs/Map/ContentMoveHandle"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
                pointH.GetComponent<ContentMoveHandle>().Initialize(preset, index, g.GetComponent<MapObjectUpgrade>());
                index++;
            }
        }
    }
}
