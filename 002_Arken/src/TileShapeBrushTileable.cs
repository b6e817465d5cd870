/*
 * Turns a tileable brush stroke into one mesh. SetShape places a MapBrushCap prefab under the
 * object at each stroke point, sized from the brush width. CombineBrushMesh then bakes these
 * pieces into a single mesh on the object's MeshFilter and destroys the pieces. SetLightBlocking
 * picks the object's layer from the preset's hidden, light, terrain and blocking flags.
 */
using UnityEngine;
using System.Collections.Generic;
using GDE.GenericSelectionUI;

public class TileShapeBrushTileable : ITileShape
{
    /// <summary>
    /// Holds the pieces that CreateBrushPoint made for the current stroke; SetShape replaces the
    /// list on each call.
    /// </summary>
    List<GameObject> brushObjs;
    
    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        obj.AddComponent<MeshRenderer>();
        obj.AddComponent<MeshFilter>();


        brushObjs = new List<GameObject>();

        foreach (SVector2 dpoint in ((DrasavoTilePresetTileable)preset).Points)
        {
            Vector3 point = dpoint.ToVector2();
            CreateBrushPoint(point, obj.transform, ((DrasavoTilePresetTileable)preset).BrushWidth);
        }

        CombineBrushMesh(obj, brushObjs);
    }


    public void ChangeShape(GameObject obj, params object[] shapeData) {
    }

    public void CombineBrushMesh(GameObject myObject, List<GameObject> brushObjects, bool loadedFromMap = true)
    {
        try
        {
            CombineInstance[] combine = new CombineInstance[brushObjects.Count];
            for (int i = 0; i < combine.Length; i++)
            {
                combine[i].mesh = brushObjects[i].GetComponent<MeshFilter>().mesh;
                // Each piece's world matrix is baked into the combined vertices. Destroy is
                // deferred to the end of the frame, so the piece's mesh can still be read here.
                combine[i].transform = brushObjects[i].transform.localToWorldMatrix;
                Object.Destroy(brushObjects[i]);
            }
            MeshFilter ourMeshFilter = myObject.GetComponent<MeshFilter>();
            ourMeshFilter.mesh = new Mesh();
            // Passing true merges everything into a single submesh.
            ourMeshFilter.mesh.CombineMeshes(combine, true);
            ourMeshFilter.mesh.RecalculateNormals();
            myObject.layer = LayerMask.NameToLayer("TerrainTile");
        }
        catch (System.Exception e)
        {
            // Only a vertex-count error is reported, as a brush too large to process, and the
            // pieces are then destroyed; other exceptions are caught with no further action.
            if (e.Message.Contains("The number of vertices"))
            {
                PromptManager.TempPrompt("This brush is too large to process", 1.5f);

                foreach (GameObject o in brushObjs.ToArray())
                {
                    Object.Destroy(o);
                }

                brushObjs = null;
            }
        }
    }

    void CreateBrushPoint(Vector3 position, Transform t, float width)
    {
        GameObject brushPoint = Object.Instantiate(Resources.Load("Prefabs/Map/MapBrushCap"), t) as GameObject;
        brushPoint.transform.position = position;
        // Pieces are 95% of the brush width, so a width of 2 gives a uniform scale of 1.9.
        brushPoint.transform.localScale = Vector3.one * 0.95f * width;
        brushObjs.Add(brushPoint);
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
        // The checks run in priority order. Hidden presets go to DMOnly and presets with light go
        // to NoShadow. Terrain-layer presets go to TerrainTile, and anything else goes to Default
        // if it blocks anything and to NoShadow if not.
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
