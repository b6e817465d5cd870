using TMPro;
using UnityEngine;

/// <summary>
/// Scene singleton holding the font assets text components switch between: the standard font,
/// the dyslexia-friendly font chosen in the accessibility settings, and the 5e stat block font.
/// </summary>
public class FontReference : MonoBehaviour
{
    public static FontReference instance;

    public TMP_FontAsset standardFont;
    public TMP_FontAsset dyslexicFont;
    public TMP_FontAsset dnd5eText;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The font for a rich-text font id (DrasavoTextString.Font): "5eText" is the stat block font;
    /// any other id, including "" and null, is the UI font, dyslexic when that setting is on.
    /// Null when no FontReference is in the scene.
    /// </summary>
    public static TMP_FontAsset GetFont(string id)
    {
        if (instance == null)
        {
            return null;
        }

        if (id == "5eText")
        {
            return instance.dnd5eText;
        }

        return UISettings.dyslexicFont ? instance.dyslexicFont : instance.standardFont;
    }
}
