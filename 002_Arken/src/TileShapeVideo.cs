/*
 * Plays video on a map object through an AVPro MediaPlayer, whose frames ApplyToMesh draws onto a
 * unit quad made here. The player loops and is muted, but it does not open or start on its own, so
 * playback has to be started elsewhere. ClearShape removes the renderer, the mesh and the filter,
 * but keeps the player and ApplyToMesh.
 */
using RenderHeads.Media.AVProVideo;
using System.Collections.Generic;
using UnityEngine;

public class TileShapeVideo : ITileShape
{
    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        MediaPlayer MP = obj.AddComponent<MediaPlayer>();
        MP.m_Loop = true;
        MP.m_Muted = true;
        MP.m_AutoOpen = false;
        MP.m_AutoStart = false;
        ApplyToMesh APM = obj.AddComponent<ApplyToMesh>();
        // ApplyToMesh links the player to the MeshRenderer added on the same line, which draws the
        // frames.
        APM.Player = MP;
        APM.MeshRenderer = obj.AddComponent<MeshRenderer>();

        Mesh m = new Mesh();
        // A 1×1 quad centred on the origin, with corners in this order: top-left, top-right,
        // bottom-left, bottom-right.
        m.SetVertices(new List<Vector3>
        {
            new Vector3(-.5f,.5f),
            new Vector3(.5f,.5f),
            new Vector3(-.5f,-.5f),
            new Vector3(0.5f,-.5f),
        });
        // Both triangles wind clockwise when seen from negative z, so the front face points toward
        // -z.
        m.SetTriangles(new int[] {
            0,3,2,
            0,1,3
        }, 0);
        // The UVs match the corner order, so texture (0,1) sits at the top-left and the image
        // shows upright.
        m.SetUVs(0, new List<Vector2>
        {
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(0, 0),
            new Vector2(1, 0),
        });
        m.RecalculateNormals();

        obj.AddComponent<MeshFilter>().mesh = m;
        Debug.Log("Video shape set");
    }

    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {

    }

    public void ClearShape(GameObject obj)
    {
        GameObject.Destroy(obj.GetComponent<MeshRenderer>());
        GameObject.Destroy(obj.GetComponent<MeshFilter>().mesh);
        GameObject.Destroy(obj.GetComponent<MeshFilter>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        if (preset.Hidden)
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
        }
        else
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
    }

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
    }
}
