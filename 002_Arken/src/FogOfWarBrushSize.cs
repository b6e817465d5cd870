/*
 * Syncs a size slider with FogOfWarOptions.brushSize when enabled, and sends slider changes back
 * to it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FogOfWarBrushSize : MonoBehaviour
{
    void OnEnable()
    {
        GetComponent<Slider>().value = FogOfWarOptions.brushSize;
    }

    public void SetBrushSize(float size)
    {
        FogOfWarOptions.SetBrushSize(size);
    }
}
