// Stand-in for UnityEngine's 2D physics: colliders as real shapes (box, polygon, edge) and Physics2D's queries over the live ones; no simulation (bodies never move by themselves).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ColliderErrorState2D { None = 0, NoShapes = 1, RemovedShapes = 2 }

    /// <summary>A body's settings; moving its position moves its object (nothing is simulated).</summary>
    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        /// <summary>
        /// Unity applies a new body position to the transform only after the next physics update;
        /// this stub writes transform.position at once, keeping the transform's own z.
        /// </summary>
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); } }
    }

    /// <summary>The base of 2D colliders: a shape in the object's local space, placed in the world by its transform.</summary>
    public class Collider2D : Behaviour
    {
        static readonly List<Collider2D> registry = new List<Collider2D>();
        public Collider2D() { lock (registry) registry.Add(this); }

        /// <summary>The colliders that take part in queries: alive, enabled, on active objects.</summary>
        internal static Collider2D[] Live()
        {
            lock (registry)
            {
                registry.RemoveAll(c => c == null);
                return registry.Where(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>The shape in world space.</summary>
        internal virtual Shape2D WorldShape() { return new Shape2D(); }
        internal Vector2 World(Vector2 local) { return transform.TransformPoint(local + offset); }
        internal float WorldScale { get { Vector3 s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }

        /// <summary>The sprite on this object, whose size sets the shape of a new collider.</summary>
        internal Sprite OwnSprite { get { SpriteRenderer r = GetComponent<SpriteRenderer>(); return r != null ? r.sprite : null; } }

        public Bounds bounds { get { return WorldShape().Bounds(transform.position.z); } }
        public bool OverlapPoint(Vector2 point) { return WorldShape().Contains(point); }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        Vector2? boxSize;
        /// <summary>Until set, the size of the object's sprite (1x1 without one).</summary>
        public Vector2 size
        {
            // Unity fits the box to the sprite when the collider is added. This stub reads the
            // sprite only on the first get, so a sprite assigned after the collider but before
            // size is first read still sets the size.
            get { if (boxSize == null) { Sprite s = OwnSprite; boxSize = s != null ? (Vector2)s.bounds.size : Vector2.one; } return boxSize.Value; }
            set { boxSize = value; }
        }
        public float edgeRadius { get; set; }
        internal override Shape2D WorldShape()
        {
            Vector2 h = size / 2f;
            return new Shape2D { closed = true, radius = edgeRadius * WorldScale, paths = { new[] { World(new Vector2(-h.x, -h.y)), World(new Vector2(h.x, -h.y)), World(new Vector2(h.x, h.y)), World(new Vector2(-h.x, h.y)) } } };
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths;
        /// <summary>Until set, one path around the object's sprite rectangle (a unit square without one).</summary>
        List<Vector2[]> Paths
        {
            get
            {
                if (paths == null)
                {
                    Sprite s = OwnSprite;
                    // Unity traces the sprite's outline into one or more paths. This stub takes
                    // only the sprite's bounding rectangle, so a sprite that is not a rectangle
                    // still gets a four-point box path.
                    Vector2 lo = s != null ? (Vector2)s.bounds.min : new Vector2(-0.5f, -0.5f), hi = s != null ? (Vector2)s.bounds.max : new Vector2(0.5f, 0.5f);
                    paths = new List<Vector2[]> { new[] { new Vector2(lo.x, lo.y), new Vector2(hi.x, lo.y), new Vector2(hi.x, hi.y), new Vector2(lo.x, hi.y) } };
                }
                return paths;
            }
        }

        public int pathCount
        {
            get { return Paths.Count; }
            set { List<Vector2[]> p = Paths; while (p.Count > Math.Max(0, value)) p.RemoveAt(p.Count - 1); while (p.Count < value) p.Add(new Vector2[0]); }
        }
        public Vector2[] GetPath(int index) { return (Vector2[])Paths[index].Clone(); }
        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0 || index >= Paths.Count) throw new ArgumentOutOfRangeException("index", "Path " + index + " does not exist; pathCount is " + Paths.Count);
            Paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        }
        /// <summary>The first path; setting it makes it the only path.</summary>
        public Vector2[] points { get { return Paths.Count > 0 ? GetPath(0) : new Vector2[0]; } set { paths = new List<Vector2[]> { (Vector2[])(value ?? new Vector2[0]).Clone() }; } }
        /// <summary>Paths of fewer than three points make no shape: NoShapes when no path makes one, RemovedShapes when only some do.</summary>
        public ColliderErrorState2D errorState
        {
            get
            {
                int good = Paths.Count(p => p.Length >= 3);
                return good == 0 ? ColliderErrorState2D.NoShapes : good == Paths.Count ? ColliderErrorState2D.None : ColliderErrorState2D.RemovedShapes;
            }
        }

        internal override Shape2D WorldShape()
        {
            var s = new Shape2D { closed = true };
            foreach (Vector2[] p in Paths) s.paths.Add(p.Select(World).ToArray());
            return s;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        Vector2[] linePoints = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get { return (Vector2[])linePoints.Clone(); } set { linePoints = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int pointCount { get { return linePoints.Length; } }
        public float edgeRadius { get; set; }
        internal override Shape2D WorldShape()
        {
            return new Shape2D { closed = false, radius = edgeRadius * WorldScale, paths = { linePoints.Select(World).ToArray() } };
        }
    }

    /// <summary>World-space geometry: closed paths are polygon outlines (a one-point closed path with a radius is a circle); open paths are lines. A radius widens every edge.</summary>
    internal sealed class Shape2D
    {
        internal bool closed;
        internal float radius;
        internal readonly List<Vector2[]> paths = new List<Vector2[]>();

        IEnumerable<KeyValuePair<Vector2, Vector2>> Edges()
        {
            foreach (Vector2[] p in paths)
            {
                if (p.Length == 1) yield return new KeyValuePair<Vector2, Vector2>(p[0], p[0]);
                for (int i = 0; i + 1 < p.Length; i++) yield return new KeyValuePair<Vector2, Vector2>(p[i], p[i + 1]);
                if (closed && p.Length > 2) yield return new KeyValuePair<Vector2, Vector2>(p[p.Length - 1], p[0]);
            }
        }

        /// <summary>Even-odd rule over all closed paths, or within the radius of an edge.</summary>
        internal bool Contains(Vector2 q)
        {
            if (closed)
            {
                bool inside = false;
                foreach (Vector2[] p in paths)
                    for (int i = 0, j = p.Length - 1; i < p.Length && p.Length > 2; j = i++)
                        if ((p[i].y > q.y) != (p[j].y > q.y) && q.x < (p[j].x - p[i].x) * (q.y - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                            inside = !inside;
                if (inside) return true;
            }
            return radius > 0f && Edges().Any(e => SegmentDistance(q, e.Key, e.Value) <= radius);
        }

        internal static float SegmentDistance(Vector2 q, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len > 0f ? Mathf.Clamp01(Vector2.Dot(q - a, ab) / len) : 0f;
            return (q - (a + ab * t)).magnitude;
        }

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            Func<Vector2, Vector2, Vector2, float> cross = (o, p, r) => (p.x - o.x) * (r.y - o.y) - (p.y - o.y) * (r.x - o.x);
            float d1 = cross(c, d, a), d2 = cross(c, d, b), d3 = cross(a, b, c), d4 = cross(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return SegmentDistance(a, c, d) < 1e-6f || SegmentDistance(b, c, d) < 1e-6f || SegmentDistance(c, a, b) < 1e-6f || SegmentDistance(d, a, b) < 1e-6f;
        }

        static float SegmentSegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            if (SegmentsCross(a, b, c, d)) return 0f;
            return Math.Min(Math.Min(SegmentDistance(a, c, d), SegmentDistance(b, c, d)), Math.Min(SegmentDistance(c, a, b), SegmentDistance(d, a, b)));
        }

        /// <summary>True when the two shapes share any point.</summary>
        internal bool Overlaps(Shape2D other)
        {
            foreach (var e in Edges())
                foreach (var f in other.Edges())
                    if (SegmentSegmentDistance(e.Key, e.Value, f.Key, f.Value) <= radius + other.radius) return true;
            return paths.SelectMany(p => p).Take(1).Any(other.Contains) || other.paths.SelectMany(p => p).Take(1).Any(Contains);
        }

        /// <summary>Where a segment from origin first meets the shape: the distance along it and the surface normal there (an origin inside gives distance 0).</summary>
        internal bool Cast(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = -dir;
            if (Contains(origin)) return true;
            float best = float.PositiveInfinity;
            Vector2 bestNormal = Vector2.zero;
            foreach (var e in Edges())
            {
                float t;
                Vector2 n;
                if (radius > 0f ? CapsuleHit(origin, dir, e.Key, e.Value, radius, out t, out n) : SegmentHit(origin, dir, e.Key, e.Value, out t, out n))
                    if (t >= 0f && t <= maxDistance && t < best) { best = t; bestNormal = n; }
            }
            if (float.IsInfinity(best)) return false;
            distance = best;
            normal = bestNormal;
            return true;
        }

        static bool SegmentHit(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t, out Vector2 n)
        {
            t = 0f;
            Vector2 e = b - a;
            n = new Vector2(e.y, -e.x).normalized;
            if (Vector2.Dot(n, d) > 0f) n = -n;
            float denom = d.x * e.y - d.y * e.x;
            if (Math.Abs(denom) < 1e-12f) return false;
            Vector2 ao = a - o;
            t = (ao.x * e.y - ao.y * e.x) / denom;
            float u = (ao.x * d.y - ao.y * d.x) / denom;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        /// <summary>A segment widened by r: the nearest of its two offset sides and its two end circles.</summary>
        static bool CapsuleHit(Vector2 o, Vector2 d, Vector2 a, Vector2 b, float r, out float t, out Vector2 n)
        {
            t = float.PositiveInfinity;
            n = Vector2.zero;
            var candidates = new List<KeyValuePair<float, Vector2>>();
            foreach (Vector2 c in new[] { a, b })
            {
                Vector2 oc = o - c;
                float bq = Vector2.Dot(oc, d), cq = oc.sqrMagnitude - r * r, disc = bq * bq - cq;
                if (disc >= 0f)
                {
                    float hit = -bq - (float)Math.Sqrt(disc);
                    if (hit >= 0f) candidates.Add(new KeyValuePair<float, Vector2>(hit, (o + d * hit - c).normalized));
                }
            }
            Vector2 e = b - a;
            if (e.sqrMagnitude > 0f)
            {
                Vector2 side = new Vector2(-e.y, e.x).normalized * r;
                foreach (Vector2 s in new[] { side, -side })
                {
                    float hit;
                    Vector2 hn;
                    if (SegmentHit(o, d, a + s, b + s, out hit, out hn)) candidates.Add(new KeyValuePair<float, Vector2>(hit, hn));
                }
            }
            if (candidates.Count == 0) return false;
            var first = candidates.OrderBy(c => c.Key).First();
            t = first.Key;
            n = first.Value;
            return true;
        }

        internal Bounds Bounds(float z)
        {
            Vector2[] all = paths.SelectMany(p => p).ToArray();
            if (all.Length == 0) return new Bounds(new Vector3(0, 0, z), Vector3.zero);
            var b = new Bounds(new Vector3(all[0].x, all[0].y, z), Vector3.zero);
            foreach (Vector2 p in all) b.Encapsulate(new Vector3(p.x, p.y, z));
            b.Expand(radius * 2f);
            b.extents = new Vector3(b.extents.x, b.extents.y, 0f);
            return b;
        }

        internal static Shape2D Circle(Vector2 centre, float r) { return new Shape2D { closed = true, radius = r, paths = { new[] { centre } } }; }
        internal static Shape2D Box(Vector2 centre, Vector2 size, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
            Vector2 h = size / 2f;
            Func<float, float, Vector2> corner = (x, y) => centre + (Vector2)(q * new Vector3(x, y, 0f));
            return new Shape2D { closed = true, paths = { new[] { corner(-h.x, -h.y), corner(h.x, -h.y), corner(h.x, h.y), corner(-h.x, h.y) } } };
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Vector2 centroid { get; set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>A 3D hit; there is no 3D physics here, so none is ever made.</summary>
    public struct RaycastHit
    {
    }

    /// <summary>Queries over the live 2D colliders (layer masks and triggers honoured); there is no simulation.</summary>
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            return Collider2D.Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }
        /// <summary>Every collider the segment meets, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                float d;
                Vector2 n;
                if (c.WorldShape().Cast(origin, dir, distance, out d, out n))
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * d, normal = n, distance = d, fraction = float.IsInfinity(distance) ? 0f : d / distance, centroid = origin + dir * d });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault(); }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance) { return GetRayIntersectionAll(ray, distance, DefaultRaycastLayers); }
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask))
            {
                float z = c.transform.position.z;
                if (Math.Abs(ray.direction.z) < 1e-9f) continue;
                float t = (z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance) continue;
                Vector3 p = ray.GetPoint(t);
                if (c.OverlapPoint(p))
                    hits.Add(new RaycastHit2D { collider = c, point = p, normal = -(Vector2)ray.direction, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / distance, centroid = p });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static Collider2D[] Overlapping(Shape2D area, int layerMask) { return Candidates(layerMask).Where(c => c.WorldShape().Overlaps(area)).ToArray(); }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return Overlapping(Shape2D.Circle(point, radius), layerMask); }
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask) { return Overlapping(Shape2D.Box(point, size, angle), layerMask); }

        /// <summary>The colliders a box (turned by angle degrees) meets while moving distance along direction; those it starts in come first at distance 0.</summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance) { return BoxCastAll(origin, size, angle, direction, distance, DefaultRaycastLayers); }
        /// <summary>
        /// Unity sweeps the box continuously and reports the contact point on the collider with its
        /// surface normal. This stub tests only evenly spaced box positions, so each distance is
        /// rounded up to the next multiple of distance/32. For distance 10, a first touch at 1.0
        /// lies between the samples at 0.9375 and 1.25, so it reports 1.25. A collider lying wholly
        /// between two sampled positions is not reported. Point and centroid are both the box
        /// centre, and normal is always -dir.
        /// </summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            const int steps = 32;
            foreach (Collider2D c in Candidates(layerMask))
            {
                Shape2D shape = c.WorldShape();
                // With an infinite distance this stub tests only the start position, whereas Unity
                // casts an infinite distance without limit.
                int n = distance > 0f && !float.IsInfinity(distance) ? steps : 0;
                for (int i = 0; i <= n; i++)
                {
                    float d = n == 0 ? 0f : distance * i / n;
                    Vector2 centre = origin + dir * d;
                    if (shape.Overlaps(Shape2D.Box(centre, size, angle)))
                    {
                        hits.Add(new RaycastHit2D { collider = c, point = centre, normal = -dir, distance = d, fraction = distance > 0f ? d / distance : 0f, centroid = centre });
                        break;
                    }
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
