// Stand-in for UnityEngine.Rect, RectOffset, Bounds, Ray, Ray2D and LayerMask: shapes with their real geometry, and the project's layer table.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rectangles, box bounds, rays and layer masks, all computed in code: Rect keeps a corner and
    /// a size, and its min setters move one edge while keeping the other fixed; Bounds keeps a
    /// centre and a half-size; Ray normalizes its direction; LayerMask looks names up in a fixed
    /// table of 32 slots.
    /// </summary>
    public struct Rect : IEquatable<Rect>
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } set { x = value.x - width / 2f; y = value.y - height / 2f; } }
        public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
        public float xMin { get { return x; } set { float old = xMax; x = value; width = old - x; } }
        public float yMin { get { return y; } set { float old = yMax; y = value; height = old - y; } }
        public float xMax { get { return x + width; } set { width = value - x; } }
        public float yMax { get { return y + height; } set { height = value - y; } }

        /// <summary>True when the point lies inside (min edges included, max edges excluded).</summary>
        public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
        public bool Contains(Vector3 point) { return Contains(new Vector2(point.x, point.y)); }

        public bool Overlaps(Rect other) { return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax; }
        /// <summary>With allowInverse, rectangles of negative width or height are first turned the right way round.</summary>
        public bool Overlaps(Rect other, bool allowInverse)
        {
            if (allowInverse) return Upright(this).Overlaps(Upright(other));
            return Overlaps(other);
        }
        static Rect Upright(Rect r)
        {
            if (r.width < 0) { r.x += r.width; r.width = -r.width; }
            if (r.height < 0) { r.y += r.height; r.height = -r.height; }
            return r;
        }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public bool Equals(Rect other) { return this == other; }
        public override bool Equals(object other) { return other is Rect r && this == r; }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public override string ToString() { return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")"; }
    }

    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 centre, half;
        public Bounds(Vector3 center, Vector3 size) { centre = center; half = size * 0.5f; }

        public Vector3 center { get { return centre; } set { centre = value; } }
        public Vector3 size { get { return half * 2f; } set { half = value * 0.5f; } }
        public Vector3 extents { get { return half; } set { half = value; } }
        public Vector3 min { get { return centre - half; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return centre + half; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 min, Vector3 max) { half = (max - min) * 0.5f; centre = min + half; }
        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
        public void Expand(float amount) { half += new Vector3(amount, amount, amount) * 0.5f; }

        public static bool operator ==(Bounds a, Bounds b) { return a.centre == b.centre && a.half == b.half; }
        public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }
        public bool Equals(Bounds other) { return centre.Equals(other.centre) && half.Equals(other.half); }
        public override bool Equals(object other) { return other is Bounds b && Equals(b); }
        public override int GetHashCode() { return centre.GetHashCode() ^ (half.GetHashCode() << 2); }
        public override string ToString() { return "Center: " + centre + ", Extents: " + half; }
    }

    public struct Ray
    {
        Vector3 start, dir;
        public Ray(Vector3 origin, Vector3 direction) { start = origin; dir = direction.normalized; }
        public Vector3 origin { get { return start; } set { start = value; } }
        public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
        public Vector3 GetPoint(float distance) { return start + dir * distance; }
        public override string ToString() { return "Origin: " + start + ", Dir: " + dir; }
    }

    /// <summary>Layer numbers: Unity's built-in layers and the project's own (the names its code asks for), as a project's layer settings would declare them.</summary>
    public struct LayerMask
    {
        /// <summary>
        /// Unlike Unity, which takes layer names from the project's layer settings, this stub fixes
        /// them in code: layers 0, 1, 2, 4 and 5 are the built-in ones, 8 to 15 the project's own,
        /// and the rest are null, so NameToLayer("Grid") gives 10 and GetMask("Grid", "UI") gives
        /// 1024 | 32 = 1056.
        /// </summary>
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            string[] own = { "DMOnly", "Deleting", "Grid", "GroupThumbnail", "HideFromDm", "InvisibleWall", "NoShadow", "TerrainTile" };
            for (int i = 0; i < own.Length; i++) names[8 + i] = own[i];
        }

        int mask;
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int m) { return new LayerMask { mask = m }; }

        /// <summary>The layer's number, or -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        /// <summary>
        /// A null array throws NullReferenceException here, where Unity throws
        /// ArgumentNullException; names with no layer are skipped, as in Unity.
        /// </summary>
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}
