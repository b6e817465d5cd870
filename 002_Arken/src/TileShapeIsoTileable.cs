/*
 * Builds an isometric terrain tile as a single mesh. SetShape applies the preset's scale and
 * places an IsoTile prefab at each of the preset's points. CombineBrushMesh merges them into the
 * object's MeshFilter, destroys them and sets the TerrainTile layer. SetLightBlocking then chooses
 * the final layer from the preset's hidden, light, terrain and blocking flags.
 */
using UnityEngine;
using System.Collections.Generic;
using GDE.GenericSelectionUI;

public class TileShapeIsoTileable : ITileShape
{
    List<GameObject> objPoints;

    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        obj.AddComponent<MeshRenderer>();
        obj.AddComponent<MeshFilter>();

        obj.transform.localScale = preset.ScaleAsVector2;

        // Refilled from scratch on every SetShape, so pieces from an earlier call are not combined
        // again.
        objPoints = new List<GameObject>();

        foreach (SVector2 dpoint in ((DrasavoTilePresetTileable)preset).Points)
        {
            Vector3 point = dpoint.ToVector2();
            CreateBrushPoint(point);
        }

        CombineBrushMesh(obj, objPoints);
    }


    public void ChangeShape(GameObject obj, params object[] shapeData) 
    {
    }

    public void CombineBrushMesh(GameObject myObject, List<GameObject> brushObjects, bool loadedFromMap = true)
    {
        CombineInstance[] combine = new CombineInstance[brushObjects.Count];
        for (int i = 0; i < combine.Length; i++)
        {
            // Each CombineInstance takes the piece's world matrix, so the piece positions are
            // baked into the one mesh.
            combine[i].mesh = brushObjects[i].GetComponent<MeshFilter>().mesh;
            combine[i].transform = brushObjects[i].transform.localToWorldMatrix;
            Object.Destroy(brushObjects[i]);
        }
        MeshFilter ourMeshFilter = myObject.GetComponent<MeshFilter>();
        ourMeshFilter.mesh = new Mesh();
        // Passing true merges all pieces into a single submesh.
        ourMeshFilter.mesh.CombineMeshes(combine, true);
        ourMeshFilter.mesh.RecalculateNormals();
        myObject.layer = LayerMask.NameToLayer("TerrainTile");
    }

    void CreateBrushPoint(Vector3 position)
    {
        // Instantiated without a parent, so the point serves as a world position.
        GameObject brushPoint = Object.Instantiate(Resources.Load("Prefabs/Map/IsoTile")) as GameObject;
        brushPoint.transform.position = position;
        objPoints.Add(brushPoint);
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {

    }

    public void ClearShape(GameObject obj)
    {
        Object.Destroy(obj.GetComponent<MeshFilter>().mesh);
        Object.Destroy(obj.GetComponent<MeshFilter>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Hidden tiles go to DMOnly and stop there, and a light forces NoShadow. Otherwise
        // terrain-layer tiles take TerrainTile, and the rest take Default or NoShadow depending on
        // whether they block anything.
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
