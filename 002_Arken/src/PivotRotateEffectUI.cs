/*
 * Panel for a pivot-rotation effect: Initialize loads speed and direction into the slider and
 * checkbox, then hooks both so later changes are written to the ObjectEffectRotatePivot through
 * casts of myEffect.
 */
using UnityEngine;

public class PivotRotateEffectUI : EffectUIBase
{
    public DrasavoSlider speedSlider;
    public DrasavoCheckbox clockwiseCheckbox;

    public void Initialize(ObjectEffectRotatePivot e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        speedSlider.value = e.Speed;
        clockwiseCheckbox.isOn = e.Clockwise;
        speedSlider.onValueChanged.AddListener(SetSpeed);
        clockwiseCheckbox.onValueChanged.AddListener(SetClockwise);
    }

    public void SetSpeed(float val)
    {
        ((ObjectEffectRotatePivot)myEffect).SetSpeed(val);
    }

    public void SetClockwise(bool val)
    {
        ((ObjectEffectRotatePivot)myEffect).SetClockwise(val);
    }
}
