/*
 * Shared static UI colors; being mutable fields, any change is seen by every reader. The on-state
 * button and tab colors reuse the ArkenBrown RGB values. The off and on button colors share a
 * partial alpha, while the tab, text and brown colors are fully opaque.
 */
using UnityEngine;

public class ArkenColor
{
    public static Color ButtonOffColor = new Color(0.152941f, 0.152941f, 0.152941f, 0.760784f);
    public static Color ButtonOnColor = new Color(0.69411767f, 0.3254902f, 0.07058824f, 0.760784f);
    public static Color ButtonDefaultColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    public static Color TabOffColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public static Color TabOnColor = new Color(0.69411767f, 0.3254902f, 0.07058824f, 1.0f);

    public static Color TextOffColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public static Color TextOnColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    public static Color ArkenBrown = new Color(0.69411767f, 0.3254902f, 0.07058824f, 1.0f);
}
