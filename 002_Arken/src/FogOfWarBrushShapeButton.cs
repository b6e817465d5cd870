/*
 * Keeps a brush-shape button in step with FogOfWarOptions. It is clickable only while fog is
 * enabled, shows the tab-on colour while the current shape equals its own, and selects that shape
 * when pressed.
 */
using FoW;
using UnityEngine;
using UnityEngine.UI;

public class FogOfWarBrushShapeButton : MonoBehaviour
{
    private Button myButton;
    public FogOfWarShapeType myShape;

    // Start is called before the first frame update
    void Start()
    {
        myButton = GetComponent<Button>();

        SetInteractive(FogOfWarOptions.fogEnabled);
        FogOfWarOptions.OnFogEnabled += SetInteractive;

        FogOfWarOptions.OnFogBrushShapeChanged += SetColour;
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogEnabled -= SetInteractive;
        FogOfWarOptions.OnFogBrushShapeChanged -= SetColour;
    }

    private void SetInteractive(bool enable)
    {
        myButton.interactable = enable;
    }

    private void SetColour(FogOfWarShapeType shape)
    {
        // Colour changes arrive only when the shape actually changes, because
        // OnFogBrushShapeChanged is raised only for a differing shape.
        if (myShape == shape)
        {
            GetComponent<Image>().color = DrasavoColor.TabOnColor;
        }
        else
        {
            GetComponent<Image>().color = DrasavoColor.TabOffColor;
        }
    }

    public void OnPress()
    {
        FogOfWarOptions.SetBrushShape(myShape);
    }
}
