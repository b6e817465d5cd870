// Stand-in for UnityEngine types that several stand-in folders refer to; SKELETON declarations, completed by their owners.
using System;

namespace UnityEngine
{
    /// <summary>SKELETON: the maths helper completes this (moves it to its own file).</summary>
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
    }

    /// <summary>SKELETON: the maths helper completes this.</summary>
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    /// <summary>SKELETON: the maths helper completes this.</summary>
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    /// <summary>SKELETON: the graphics helper completes these.</summary>
    public class Texture : Object { public virtual int width { get; set; } public virtual int height { get; set; } }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data) { throw new NotImplementedException(); }
    }
    public sealed class Sprite : Object { public Texture2D texture { get; internal set; } }
    public class Material : Object { }
    public class Shader : Object { }
    public sealed class Font : Object { }
    public sealed class Camera : Behaviour { public static Camera main { get; internal set; } }
}
