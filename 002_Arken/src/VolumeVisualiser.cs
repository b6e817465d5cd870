/*
 * Shows a value on a slider and tints an image with the gradient colour at that same value.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeVisualiser : MonoBehaviour
{
    public Slider visualiser;
    public Gradient colours;
    public Image color;

    public void SetSliderValue(float value)
    {
        visualiser.value = value;

        color.color = colours.Evaluate(value);
    }
}
