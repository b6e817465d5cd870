/*
 * Panel for a light-blink effect with wait time, wait-time variance and maximum blink count
 * sliders. The values are loaded before the listeners are added, and later changes go to the
 * ObjectEffectLightBlink through casts of myEffect.
 */
using UnityEngine;

public class LightBlinkEffectUI : EffectUIBase
{
    public DrasavoSlider waitTimeSlider;
    public DrasavoSlider waitTimeVarianceSlider;
    public DrasavoSlider maxBlinkCountSlider;

    public void Initialize(ObjectEffectLightBlink e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        waitTimeSlider.value = e.WaitTime;
        waitTimeVarianceSlider.value = e.WaitTimeVariance;
        maxBlinkCountSlider.value = e.MaxNoOfBlinks;

        waitTimeSlider.onValueChanged.AddListener(SetWaitTime);
        waitTimeVarianceSlider.onValueChanged.AddListener(SetWaitTimeVariance);
        maxBlinkCountSlider.onValueChanged.AddListener(SetMaxBlinkCount);
    }

    public void SetWaitTime(float val)
    {
        ((ObjectEffectLightBlink)myEffect).SetWaitTime(val);
    }

    public void SetWaitTimeVariance(float val)
    {
        ((ObjectEffectLightBlink)myEffect).SetWaitTimeVariance(val);
    }

    public void SetMaxBlinkCount(float val)
    {
        ((ObjectEffectLightBlink)myEffect).SetMaxNoOfBlinks((int)val);
    }
}
