// Stand-in for UnityEngine's textures: Texture, Texture2D (a real pixel array; PNG/JPG through StbImageSharp/StbImageWriteSharp), RenderTexture and their enums.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>Pixel layouts; the numbers are the ones saved files record.</summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    /// <summary>The base of textures. Pixels are kept row by row from the bottom row up, as Unity numbers them.</summary>
    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int pixelWidth, pixelHeight;

        public virtual int width { get { return pixelWidth; } set { Allocate(value, pixelHeight); } }
        public virtual int height { get { return pixelHeight; } set { Allocate(pixelWidth, value); } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int mipmapCount { get; internal set; } = 1;

        /// <summary>Sets a new size with every pixel clear.</summary>
        internal void Allocate(int w, int h)
        {
            if (w < 0 || h < 0) throw new UnityException("Texture has out of range width / height");
            pixelWidth = w;
            pixelHeight = h;
            pixels = new Color32[w * h];
        }

        internal Color32 PixelAt(int x, int y)
        {
            if (pixelWidth == 0 || pixelHeight == 0) return new Color32(0, 0, 0, 0);
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % pixelWidth) + pixelWidth) % pixelWidth;
                y = ((y % pixelHeight) + pixelHeight) % pixelHeight;
            }
            else
            {
                x = Math.Max(0, Math.Min(pixelWidth - 1, x));
                y = Math.Max(0, Math.Min(pixelHeight - 1, y));
            }
            return pixels[y * pixelWidth + x];
        }

        /// <summary>The colour at a point given in [0, 1] across and up, by the filter mode.</summary>
        internal Color Sample(float u, float v)
        {
            if (filterMode == FilterMode.Point) return PixelAt((int)Math.Floor(u * pixelWidth), (int)Math.Floor(v * pixelHeight));
            float fx = u * pixelWidth - 0.5f, fy = v * pixelHeight - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = PixelAt(x0, y0), b = PixelAt(x0 + 1, y0), c = PixelAt(x0, y0 + 1), d = PixelAt(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(a, b, tx), Color.Lerp(c, d, tx), ty);
        }

        /// <summary>Draws the whole source scaled into a box of this texture's pixels.</summary>
        internal void DrawScaled(Texture source, int x0, int y0, int w, int h)
        {
            if (source == null || w <= 0 || h <= 0) return;
            for (int y = Math.Max(0, y0); y < Math.Min(pixelHeight, y0 + h); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(pixelWidth, x0 + w); x++)
                    pixels[y * pixelWidth + x] = source.Sample((x - x0 + 0.5f) / w, (y - y0 + 0.5f) / h);
        }
    }

    public class Texture2D : Texture
    {
        TextureFormat textureFormat;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain ? -1 : 1, false) { }
        /// <summary>mipCount -1 means the full chain down to 1x1.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            Allocate(width, height);
            this.textureFormat = textureFormat;
            mipmapCount = mipCount < 0 ? FullChain(width, height) : Math.Max(1, mipCount);
            if (!HasAlpha) for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255;
        }

        static int FullChain(int w, int h)
        {
            int n = 1;
            for (int s = Math.Max(w, h); s > 1; s >>= 1) n++;
            return n;
        }

        public TextureFormat format { get { return textureFormat; } }
        public bool isReadable { get; private set; } = true;
        bool HasAlpha { get { return textureFormat != TextureFormat.RGB24; } }

        Color32 Stored(Color32 c) { if (!HasAlpha) c.a = 255; return c; }

        public Color GetPixel(int x, int y) { return PixelAt(x, y); }
        public Color[] GetPixels()
        {
            var result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
            return result;
        }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= pixelWidth || y >= pixelHeight) return;
            pixels[y * pixelWidth + x] = Stored(color);
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels: the array holds fewer colours than the texture has pixels");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(colors[i]);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels32: the array holds fewer colours than the texture has pixels");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(colors[i]);
        }

        /// <summary>Uploads to the GPU in Unity; here the pixels already are the texture.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        /// <summary>New size, every pixel cleared.</summary>
        public bool Reinitialize(int width, int height) { Allocate(width, height); return true; }

        int BytesPerPixel { get { return textureFormat == TextureFormat.RGB24 ? 3 : 4; } }

        /// <summary>Loads pixels as laid out by the format (ARGB32: a r g b; RGBA32: r g b a; RGB24: r g b), bottom row first; the data must be exactly the size of every mip level together.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            long expected = 0;
            int w = pixelWidth, h = pixelHeight;
            for (int level = 0; level < mipmapCount; level++)
            {
                expected += (long)w * h * bpp;
                w = Math.Max(1, w / 2);
                h = Math.Max(1, h / 2);
            }
            if (data == null || data.Length != expected)
                throw new UnityException("LoadRawTextureData: the data holds " + (data == null ? 0 : data.Length) + " bytes where " + expected + " were expected");
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * bpp;
                switch (textureFormat)
                {
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.RGBA32: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                }
            }
        }

        /// <summary>Decodes PNG, JPG, BMP, TGA, GIF (…) data into this texture, which takes the image's size: RGB24 for images without alpha, ARGB32 with.
        /// Data that is no image gives false and turns the texture into the 8x8 error image (a red frame on white), which callers recognise by its red pixels.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                if (data == null || data.Length == 0) throw new ArgumentException("no data");
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                SetErrorImage();
                return false;
            }
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            textureFormat = alpha ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(image.Width, image.Height);
            if (mipmapCount > 1) mipmapCount = FullChain(image.Width, image.Height);
            byte[] d = image.Data;
            for (int y = 0; y < image.Height; y++)
            {
                int row = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int o = row + x * 4;
                    pixels[y * image.Width + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            }
            if (markNonReadable) isReadable = false;
            return true;
        }

        void SetErrorImage()
        {
            Allocate(8, 8);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    pixels[y * 8 + x] = x == 0 || y == 0 || x == 7 || y == 7 ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255);
        }

        /// <summary>The pixels as bytes, top row first, 3 or 4 per pixel.</summary>
        byte[] TopDownBytes(int components)
        {
            var data = new byte[pixelWidth * pixelHeight * components];
            for (int y = 0; y < pixelHeight; y++)
                for (int x = 0; x < pixelWidth; x++)
                {
                    Color32 c = pixels[y * pixelWidth + x];
                    int o = ((pixelHeight - 1 - y) * pixelWidth + x) * components;
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                    if (components == 4) data[o + 3] = c.a;
                }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            if (pixelWidth == 0 || pixelHeight == 0) return new byte[0];
            using (var stream = new MemoryStream())
            {
                int comp = HasAlpha ? 4 : 3;
                new ImageWriter().WritePng(TopDownBytes(comp), pixelWidth, pixelHeight, comp == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            if (pixelWidth == 0 || pixelHeight == 0) return new byte[0];
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(3), pixelWidth, pixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Math.Max(1, Math.Min(100, quality)));
                return stream.ToArray();
            }
        }

        /// <summary>Copies a block of the active RenderTexture (source in its pixels, from the bottom left) to this texture at (destX, destY).
        /// With no active RenderTexture the source is the screen, where nothing is drawn: the pixels stay as they were.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= from.pixelWidth || fy >= from.pixelHeight) continue;
                    if (tx < 0 || ty < 0 || tx >= pixelWidth || ty >= pixelHeight) continue;
                    pixels[ty * pixelWidth + tx] = Stored(from.pixels[fy * from.pixelWidth + fx]);
                }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
    }

    /// <summary>A texture the GPU draws into. Nothing renders here, so it holds only what Blit, CopyTexture, GL.Clear and DrawTexture put in it.</summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
            this.depth = depth;
            this.format = format;
        }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        bool created;
        public bool IsCreated() { return created; }
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public void DiscardContents() { }
    }
}
