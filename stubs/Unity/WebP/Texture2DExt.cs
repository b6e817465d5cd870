// Stand-in for the WebP asset's Texture2DExt and Error: no WebP codec is available, so decoding and encoding report an error.
using UnityEngine;

namespace WebP
{
    public enum Error
    {
        Success,
        InvalidHeader,
        UnsupportedFeature
    }

    public static class Texture2DExt
    {
        /// <summary>
        /// Data without a RIFF/WEBP header gives InvalidHeader; real WebP data gives
        /// UnsupportedFeature, as there is no decoder. The texture returned is null either way.
        /// </summary>
        public static Texture2D CreateTexture2DFromWebP(byte[] webp, bool mipmaps, bool linear, out Error error, object scalingFunction = null, bool makeNoLongerReadable = false)
        {
            bool header = webp != null && webp.Length >= 12
                && webp[0] == 'R' && webp[1] == 'I' && webp[2] == 'F' && webp[3] == 'F'
                && webp[8] == 'W' && webp[9] == 'E' && webp[10] == 'B' && webp[11] == 'P';
            error = header ? Error.UnsupportedFeature : Error.InvalidHeader;
            return null;
        }
    }
}

/// <summary>
/// The WebP asset's texture encoder, reachable where only UnityEngine is imported. There is no
/// encoder: it returns null with UnsupportedFeature.
/// </summary>
public static class WebPTexture2DEncoding
{
    public static byte[] EncodeToWebP(this Texture2D texture, float quality, out WebP.Error error)
    {
        error = WebP.Error.UnsupportedFeature;
        return null;
    }
}
