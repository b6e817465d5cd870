/*
 * Initializes its SFXPalettePanel with the palette it is given.
 */
using UnityEngine;

public class StandaloneSFXPanel : MonoBehaviour
{
    public SFXPalettePanel panel;

    public void Initialize (ContentItem palette)
    {
        panel.Initialize(palette);
    }
}
