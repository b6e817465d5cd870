using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The night or dark vision area on a token's vision attachment: a fan mesh of the vision's
/// distance and field of view, each ray cut short at the first wall the token's fog unit would
/// also stop at. It is rebuilt whenever the vision field changes, and re-sorted above its token
/// when map layers change.
/// </summary>
public class MapObjectVisionMeshGen : MonoBehaviour
{
    private static readonly List<MapObjectVisionMeshGen> liveMeshes = new List<MapObjectVisionMeshGen>();

    /// <summary>
    /// Rays cast for a full circle; narrower fields of view use a share of them.
    /// </summary>
    public int rayCount = 120;

    private DrasavoNoteFieldVision vision;
    private Mesh mesh;

    public void SetProperties(DrasavoNoteFieldVision field)
    {
        if (vision != null)
        {
            vision.OnVisionStatusChanged -= BuildMesh;
        }
        vision = field;
        vision.OnVisionStatusChanged += BuildMesh;
        BuildMesh();
        SortAboveToken();
    }

    /// <summary>
    /// Re-sorts every live vision mesh after the map's layers changed.
    /// </summary>
    public static void LayerUpdate()
    {
        foreach (MapObjectVisionMeshGen g in liveMeshes)
        {
            g.SortAboveToken();
        }
    }

    void OnEnable()
    {
        liveMeshes.Add(this);
    }

    void OnDisable()
    {
        liveMeshes.Remove(this);
    }

    void OnDestroy()
    {
        if (vision != null)
        {
            vision.OnVisionStatusChanged -= BuildMesh;
        }
    }

    /// <summary>
    /// Vertex 0 is the token's centre; the rim follows the field of view, turned the same way as
    /// the fog unit's direction (360 minus the vision direction).
    /// </summary>
    void BuildMesh()
    {
        if (this == null)
        {
            return;
        }

        float radius = vision.VisionDistanceSquares;
        float fov = Mathf.Clamp(vision.VisionFOV, 1, 360);
        float centreAngle = 360 - vision.VisionDirection;
        int rays = Mathf.Max(3, Mathf.CeilToInt(rayCount * fov / 360f));
        int wallMask = LayerMask.GetMask("Default", "InvisibleWall");
        Vector2 origin = transform.position;
        Transform token = transform.parent;

        List<Vector3> vertices = new List<Vector3> { Vector3.zero };
        for (int i = 0; i <= rays; i++)
        {
            float angle = (centreAngle - fov / 2f + fov * i / rays) * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            float distance = radius;
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, dir, radius, wallMask))
            {
                // The token's own collider does not block its sight.
                if (token != null && hit.collider.transform.IsChildOf(token))
                {
                    continue;
                }
                distance = Mathf.Min(distance, hit.distance);
            }
            vertices.Add(transform.InverseTransformPoint(origin + dir * distance));
        }

        List<int> triangles = new List<int>();
        for (int i = 1; i < vertices.Count - 1; i++)
        {
            triangles.Add(0);
            triangles.Add(i + 1);
            triangles.Add(i);
        }

        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.name = "Vision";
        }
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);

        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        filter.mesh = mesh;
    }

    /// <summary>
    /// The mesh draws one order above the token's own sprite, on the token's sorting layer.
    /// </summary>
    void SortAboveToken()
    {
        Renderer own = GetComponent<Renderer>();
        if (own == null || transform.parent == null)
        {
            return;
        }
        Renderer token = transform.parent.GetComponentInParent<Renderer>();
        if (token != null)
        {
            own.sortingLayerID = token.sortingLayerID;
            own.sortingOrder = token.sortingOrder + 1;
        }
    }
}
