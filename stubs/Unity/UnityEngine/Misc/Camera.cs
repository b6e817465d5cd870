// Stand-in for UnityEngine.Camera, Graphics, GL and ScreenCapture: cameras hold their settings and convert between screen, viewport and world with real projection maths; nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        public Camera() { lock (cameras) cameras.Add(this); }

        static IEnumerable<Camera> Live()
        {
            lock (cameras)
            {
                cameras.RemoveAll(c => c == null);
                return cameras.Where(c => c.isActiveAndEnabled).ToArray();
            }
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main { get { return Live().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        /// <summary>The vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        /// <summary>The part of the target drawn to, in [0, 1] of its width and height.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
            set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        float? fixedAspect;
        /// <summary>Width over height; until set, that of the pixel rect.</summary>
        public float aspect
        {
            get { return fixedAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { fixedAspect = value; }
        }

        /// <summary>Renders into targetTexture in Unity; nothing is drawn here.</summary>
        public void Render() { }

        /// <summary>Half the width and height of the view at a distance in front of the camera.</summary>
        Vector2 HalfExtent(float distance)
        {
            float h = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0 ? (p.x - r.x) / r.width : 0f, r.height != 0 ? (p.y - r.y) / r.height : 0f, p.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
        }

        /// <summary>The world point at viewport (x, y), z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector2 half = HalfExtent(p.z);
            Transform t = transform;
            return t.position + t.right * ((p.x - 0.5f) * 2f * half.x) + t.up * ((p.y - 0.5f) * 2f * half.y) + t.forward * p.z;
        }
        /// <summary>Viewport (x, y) of a world point, and its distance in front of the camera as z.</summary>
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (world - t.position);
            Vector2 half = HalfExtent(local.z);
            float x = half.x != 0 ? local.x / (2f * half.x) + 0.5f : 0.5f;
            float y = half.y != 0 ? local.y / (2f * half.y) + 0.5f : 0.5f;
            return new Vector3(x, y, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
        public Vector3 WorldToScreenPoint(Vector3 world) { return ViewportToScreenPoint(WorldToViewportPoint(world)); }

        /// <summary>The ray from the near plane through a screen point: parallel to the view for orthographic cameras, from the camera for perspective ones.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 v = ScreenToViewportPoint(p);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return orthographic ? new Ray(near, transform.forward) : new Ray(near, near - transform.position);
        }
    }

    /// <summary>Copies and scaled draws between textures, worked out on their pixel arrays.</summary>
    public static class Graphics
    {
        /// <summary>Draws source over the whole of dest (the screen when dest is null, where nothing is kept).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            dest.DrawScaled(source, 0, 0, dest.width, dest.height);
        }

        /// <summary>Copies every pixel; the textures must be the same size.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) throw new ArgumentNullException(src == null ? "src" : "dst");
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes (" + src.width + "x" + src.height + " to " + dst.width + "x" + dst.height + ")");
            Array.Copy(src.pixels, dst.pixels, src.pixels.Length);
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
            GL.ResetPixelMatrix();
        }

        /// <summary>Draws the texture scaled into screenRect, given in the coordinates of GL's pixel matrix.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            RenderTexture target = RenderTexture.active;
            if (target == null || texture == null) return;
            Vector2 a = GL.ToPixels(target, screenRect.xMin, screenRect.yMin), b = GL.ToPixels(target, screenRect.xMax, screenRect.yMax);
            int x0 = (int)Math.Round(Math.Min(a.x, b.x)), y0 = (int)Math.Round(Math.Min(a.y, b.y));
            int x1 = (int)Math.Round(Math.Max(a.x, b.x)), y1 = (int)Math.Round(Math.Max(a.y, b.y));
            target.DrawScaled(texture, x0, y0, x1 - x0, y1 - y0);
        }
    }

    /// <summary>The pixel matrix (which coordinates span the target) and clearing the active target.</summary>
    public static class GL
    {
        static float left, right, bottom, top;
        static bool custom;

        internal static void ResetPixelMatrix() { custom = false; }

        /// <summary>From here on, x runs left..right and y bottom..top across the target.</summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            GL.left = left; GL.right = right; GL.bottom = bottom; GL.top = top;
            custom = true;
        }

        /// <summary>A point in pixel-matrix coordinates as pixels of the target (from its bottom left). Without a matrix: pixels, y down from the top.</summary>
        internal static Vector2 ToPixels(Texture target, float x, float y)
        {
            float l = 0, r = target.width, b = target.height, t = 0;
            if (custom) { l = left; r = right; b = bottom; t = top; }
            return new Vector2((x - l) / (r - l) * target.width, (y - b) / (t - b) * target.height);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            if (target == null || !clearColor) return;
            Color32 c = backgroundColor;
            for (int i = 0; i < target.pixels.Length; i++) target.pixels[i] = c;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes the screen as a PNG: nothing is drawn on this screen, so a black image of Screen's size. A relative path is taken from the current folder.</summary>
        public static void CaptureScreenshot(string filename)
        {
            var shot = new Texture2D(Math.Max(1, Screen.width), Math.Max(1, Screen.height), TextureFormat.RGB24, false);
            File.WriteAllBytes(Path.GetFullPath(filename), shot.EncodeToPNG());
        }
    }
}
