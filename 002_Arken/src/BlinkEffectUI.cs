/*
 * Panel for a blink effect: Initialize shows the effect's speed on the slider, then wires slider
 * changes to SetBlinkSpeed, which writes them to the effect.
 */
using UnityEngine;

public class BlinkEffectUI : EffectUIBase
{
    public DrasavoSlider blinkSpeedSlider;

    public void Initialize(ObjectEffectBlink e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        blinkSpeedSlider.value = e.Speed;
        blinkSpeedSlider.onValueChanged.AddListener(SetBlinkSpeed);
    }

    public void SetBlinkSpeed(float val)
    {
        ((ObjectEffectBlink)myEffect).SetSpeed(val);
    }
}
