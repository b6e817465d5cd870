using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class GenerateThumbnail : MonoBehaviour
{
    /// <summary>
    /// Returns a new texture of the given size, read back from the render target that _gpu_scale
    /// leaves active. The source texture is not changed apart from its filter mode.
    /// </summary>
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        RenderTexture prev = RenderTexture.active;
        _gpu_scale(src, width, height, mode);

        //Get rendered data back to a new texture
        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, false);
        result.Reinitialize(width, height);
        // ReadPixels copies from the active render target, so this has to come right after
        // _gpu_scale sets that target.
        result.ReadPixels(texR, 0, 0, true);
        _restore_target(prev);
        return result;
    }

    /// <summary>
    /// Resizes tex in place. Apply(true) uploads the pixels and regenerates mipmaps.
    /// </summary>
    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        RenderTexture prev = RenderTexture.active;
        _gpu_scale(tex, width, height, mode);

        //Update new texture
        tex.Reinitialize(width, height);
        tex.ReadPixels(texR, 0, 0, true);
        _restore_target(prev);
        tex.Apply(true);        //Remove this if you hate us applying textures for you :)
    }

    // Restores the previous render target and frees the one created by _gpu_scale, if any.
    private static void _restore_target(RenderTexture prev)
    {
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = prev;
        if (rt != null && rt != prev)
        {
            rt.Release();
            Destroy(rt);
        }
    }

    // Internal unility that renders the source texture into the RTexture and stores result in destination texture.
    private static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
    {
        //We need the source texture in VRAM because we render with it
        src.filterMode = fmode;
        // Apply uploads the texture so the GPU draw uses its current pixels.
        src.Apply(true);

        //Using RTT for best quality and performance. Thanks, Unity 5
        //With a bit of tweaking you can use this method to replace Texture2D's Resize method for potentially better performance
        int w = Mathf.Max(width, 1);
        int h = Mathf.Max(height, 1);
        RenderTexture rtt = null;

        bool created = false;
        try
        {
            rtt = new RenderTexture(w, h, 32);
            created = true;
        }
        catch
        {
            //Fall back to smaller depth buffers, but skip rendering
            if (!created)
            {
                try
                {
                    rtt = new RenderTexture(w, h, 24);
                    created = true;
                }
                catch
                {
                }
            }
            if (!created)
            {
                try
                {
                    rtt = new RenderTexture(w, h, 16);
                    created = true;
                }
                catch
                {
                }
            }
            if (!created)
            {
                try
                {
                    rtt = new RenderTexture(w, h, 0);
                    created = true;
                }
                catch
                {
                }
            }
            // After any failure at 32-bit depth the method returns here, whether or not a smaller
            // fallback succeeded. Nothing is drawn in that case, so the caller reads back whatever
            // target is active.
            if (rtt != null)
            {
                rtt.Release();
                Destroy(rtt);
            }
            return;
        }

        Graphics.SetRenderTarget(rtt);
        // The 0..1 projection lets the unit rect below fill the entire target.
        GL.LoadPixelMatrix(0, 1, 1, 0);     //Set up the simplest possible pixel-perfect orthographic projection

        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }

    /// <summary>
    /// Returns (width, height, scale) so that the longer side equals thumbnailDimensions. Example:
    /// 2000×1000 with 200 gives (200, 100, 0.1). An image that already fits comes back unchanged as
    /// a Vector2, which means z is 0 and not 1.
    /// </summary>
    public static Vector3 ThumbnailSize(float width, float height, float thumbnailDimensions)
    {
        if (width <= thumbnailDimensions && height <= thumbnailDimensions)
        {
            return new Vector2(width, height);
        }

        float aspectRatio = width / height;

        float scaleFactor = 1;

        //If square, scaled proportionally so that width == thumb dimension || height == thumb dimension
        //If wider than tall, scaled in x-axis then y, so that width == thumb dimension, height is proportional
        //If taller than wide, scaled in y-axis then x, so that height == thumb dimension, width is proportional
        if (aspectRatio >= 1)
        {
            scaleFactor = thumbnailDimensions / width;
        }
        else if (aspectRatio < 1)
        {
            scaleFactor = thumbnailDimensions / height;
        }

        width = width * scaleFactor;
        height = height * scaleFactor;

        return new Vector3(width, height, scaleFactor);
    }
}
