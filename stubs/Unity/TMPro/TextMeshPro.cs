// Stand-in for TextMesh Pro's text components (TextMeshProUGUI, TextMeshPro), font asset, style enums and the edited TMP_UISettingsMirror.
namespace TMPro
{
    /// <summary>The UI text component.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>The world-space text component; laid out like the UI one, drawn by the MeshRenderer it requires.</summary>
    [UnityEngine.RequireComponent(typeof(UnityEngine.MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        /// <summary>The material is its MeshRenderer's.</summary>
        public override UnityEngine.Material material { get { return GetComponent<UnityEngine.MeshRenderer>().material; } set { GetComponent<UnityEngine.MeshRenderer>().material = value; } }
    }

    /// <summary>Plain: a named font; glyphs are not read.</summary>
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Left,
        BaselineLeft,
        BaselineRight
    }

    /// <summary>The edited TextMeshPro's copy of the UI scale; UISettings keeps it in step.</summary>
    public static class TMP_UISettingsMirror
    {
        public static float UIPercentage = 1f;
    }
}

namespace TMPro.SpriteAssetUtilities
{
}
