// Stand-in for the ZippyLights2D asset (global namespace, with the project's additions): light settings and hidden state; no light is drawn.
using UnityEngine;

public class ZippyLights2D : MonoBehaviour
{
    public bool hidden;
    public Color vertexColor = Color.white;

    object properties;

    public void SetHidden(bool value)
    {
        hidden = value;
    }

    /// <summary>Redraws the light mesh; there is none to redraw.</summary>
    public void ForceUpdate()
    {
    }

    /// <summary>Project addition: takes the tile's lighting properties, optionally fading in.</summary>
    public void SetProperties(object lightingProperties, bool fade)
    {
        properties = lightingProperties;
        hidden = false;
    }

    /// <summary>Project addition: fades the light out; here it is hidden at once.</summary>
    public void RemoveLight()
    {
        hidden = true;
    }

    /// <summary>Project addition: re-sorts every light after map layers change; nothing is drawn.</summary>
    public static void LayerUpdate()
    {
    }
}

public class ZippyLights2DPlacement : MonoBehaviour
{
    public int qualitySetting;
    public float degrees = 360f;

    Color color;
    float range;
    bool darkness;

    public void SetColor(Color value) { color = value; }
    public void SetRange(float value) { range = value; }
    public void SetDarkness(bool value) { darkness = value; }
}
