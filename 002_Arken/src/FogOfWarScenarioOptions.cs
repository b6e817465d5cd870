/*
 * Shows the stored brush size on a slider each time the object is enabled, and can reset the
 * slider to 0.95.
 */
using UnityEngine;
using UnityEngine.UI;
using FoW;

public class FogOfWarScenarioOptions : MonoBehaviour
{
    public Slider brushSizeSlider;

    void OnEnable()
    {
        brushSizeSlider.value = FogOfWarOptions.brushSize;
    }

    public void ResetBrushSize()
    {
        brushSizeSlider.value = 0.95f;
    }
}
