/*
 * Panel for a rotate effect: Initialize loads speed and clockwise state into the slider and
 * checkbox, then hooks both so later changes are written to the ObjectEffectRotate through casts
 * of myEffect.
 */
using UnityEngine;

public class RotateEffectUI : EffectUIBase
{
    public DrasavoSlider speedSlider;
    public DrasavoCheckbox clockwiseCheckbox;

    public void Initialize(ObjectEffectRotate e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        speedSlider.value = e.Speed;
        clockwiseCheckbox.isOn = e.Clockwise;
        speedSlider.onValueChanged.AddListener(SetSpeed);
        clockwiseCheckbox.onValueChanged.AddListener(SetClockwise);
    }

    public void SetSpeed(float val)
    {
        ((ObjectEffectRotate)myEffect).SetSpeed(val);
    }

    public void SetClockwise(bool val)
    {
        ((ObjectEffectRotate)myEffect).SetClockwise(val);
    }
}
