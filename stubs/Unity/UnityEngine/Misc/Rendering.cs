// Stand-in for UnityEngine's renderers and their assets: Renderer, SpriteRenderer, MeshRenderer, LineRenderer, Mesh, MeshFilter, Material, Shader, Sprite and Light. Plain holders: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }

    /// <summary>The sorting layers, back to front. The project's layer settings are not among its files, so these are the names its code sets,
    /// in the order the stand-in gives them: the map's grid below barriers, the UI over the map, the player camera's UI on top. A layer's id is its place.</summary>
    public struct SortingLayer
    {
        static readonly string[] order = { "Default", "MapGrid", "Barrier", "InGameUI", "PlayerCamUI" };

        /// <summary>The layer's id; an unknown name gives Default's (0).</summary>
        public static int NameToID(string name) { return Math.Max(0, Array.IndexOf(order, name)); }
        public static string IDToName(int id) { return id >= 0 && id < order.Length ? order[id] : "<unknown layer>"; }
        /// <summary>The layer's place back to front; an unknown id is Default's.</summary>
        public static int GetLayerValueFromID(int id) { return id >= 0 && id < order.Length ? id : 0; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>The part of the texture the sprite shows, in pixels.</summary>
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom left.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        /// <summary>The sprite's extent in local units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 centre = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(centre, new Vector3(size.x, size.y, 0f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false); }
        /// <summary>A sprite showing rect of the texture; pivot is given as a fraction of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            if (pixelsPerUnit <= 0) pixelsPerUnit = 100f;
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    /// <summary>A shader by name; Find gives a placeholder of that name (no shaders are compiled here).</summary>
    public sealed class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>A material keeps the values set on it; it has the properties that were set on it or on the material it was copied from.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material() : this((Shader)null) { }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.values) values[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        T Get<T>(string name, T fallback) { object v; return values.TryGetValue(name, out v) && v is T t ? t : fallback; }

        public bool HasProperty(string name) { return values.ContainsKey(name); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { object v; values.TryGetValue(name, out v); return v is float f ? f : v is int i ? i : 0f; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return Get(name, new Color(0, 0, 0, 0)); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_ST.offset"] = value; }
        public void SetTextureScale(string name, Vector2 value) { values[name + "_ST.scale"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
    }

    /// <summary>The base of renderers: materials, sorting and visibility as values.</summary>
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool[] instanced = new bool[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>The name of sortingLayerID's layer; an unknown name sets Default.</summary>
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }

        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = new bool[shared.Length]; } }

        /// <summary>This renderer's own copy of its first material (one assigned here too), made on first use and named "&lt;name&gt; (Instance)".</summary>
        public Material material
        {
            get { return shared.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        Material Own(int i)
        {
            if (shared[i] != null && !instanced[i])
            {
                shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                instanced[i] = true;
            }
            return shared[i];
        }

        /// <summary>The drawn extent's box in world space; with nothing drawn, a point at the position.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>The world box around a local box under this renderer's transform.</summary>
        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return b;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Vector2 drawSize;
        bool sizeSet;

        /// <summary>A new sprite renderer draws with the Sprites-Default material.</summary>
        public SpriteRenderer() { sharedMaterial = new Material((Shader)null) { name = "Sprites-Default" }; }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        /// <summary>The drawn size in Sliced and Tiled modes; until set, the sprite's own size.</summary>
        public Vector2 size
        {
            get { return sizeSet ? drawSize : sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero; }
            set { drawSize = value; sizeSet = true; }
        }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds local = sprite.bounds;
                if (drawMode != SpriteDrawMode.Simple) local = new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
                return WorldBounds(local);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? WorldBounds(f.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public LineTextureMode textureMode { get; set; }
        public bool generateLightingData { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return base.bounds;
                Func<Vector3, Vector3> world = p => useWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(world(points[0]), Vector3.zero);
                foreach (Vector3 p in points) b.Encapsulate(world(p));
                float w = Math.Max(startWidth, endWidth) * widthMultiplier;
                b.Expand(w);
                return b;
            }
        }
    }

    /// <summary>Vertices, triangles and UVs, with bounds and normals worked out from them.</summary>
    public sealed class Mesh : Object
    {
        List<Vector3> verts = new List<Vector3>();
        List<Vector3> norms = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();

        public Mesh() { name = ""; }

        public Bounds bounds { get; set; }

        public void Clear() { verts.Clear(); norms.Clear(); uvs.Clear(); tris.Clear(); bounds = new Bounds(); }
        public void SetVertices(List<Vector3> inVertices) { verts = new List<Vector3>(inVertices); RecalculateBounds(); }
        public void SetUVs(int channel, List<Vector2> inUVs) { if (channel == 0) uvs = new List<Vector2>(inUVs); }
        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(new List<int>(triangles ?? new int[0]), submesh); }
        /// <summary>Indices must name existing vertices and come in threes.</summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (triangles.Count % 3 != 0) throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
            if (triangles.Any(i => i < 0 || i >= verts.Count)) throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            tris = new List<int>(triangles);
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Count == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each vertex's normal is the normalised sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Count];
            for (int i = 0; i + 2 < tris.Count; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
            }
            norms = n.Select(v => v.normalized).ToList();
        }

        /// <summary>Joins the meshes, each moved by its matrix, into this one (one sub-mesh). More than 65535 vertices throws, as 16-bit indices cannot name them.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            var v = new List<Vector3>();
            var nn = new List<Vector3>();
            var u = new List<Vector2>();
            var t = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int start = v.Count;
                v.AddRange(ci.mesh.verts.Select(p => ci.transform.MultiplyPoint3x4(p)));
                nn.AddRange(ci.mesh.norms.Select(p => ci.transform.MultiplyVector(p).normalized));
                u.AddRange(ci.mesh.uvs);
                t.AddRange(ci.mesh.tris.Select(i => i + start));
            }
            if (v.Count > 65535) throw new ArgumentException("Mesh.CombineMeshes: the combined mesh has " + v.Count + " vertices, over the 65535 that 16-bit indices allow.");
            verts = v; norms = nn; uvs = u; tris = t;
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    /// <summary>A light's settings as values; nothing is lit.</summary>
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
