/*
 * Panel for a pulse effect with scale amount, on time and off time sliders. Values are loaded from
 * the effect before the listeners are added, so loading them triggers no setter. Each later slider
 * change goes to the matching setter on the ObjectEffectPulse.
 */
using UnityEngine;

public class PulseEffectUI : EffectUIBase
{
    public DrasavoSlider scaleAmountSlider;
    public DrasavoSlider onTimeSlider;
    public DrasavoSlider offTimeSlider;

    public void Initialize(ObjectEffectPulse e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        scaleAmountSlider.value = e.ScaleAmount;
        onTimeSlider.value = e.OnTime;
        offTimeSlider.value = e.OffTime;

        scaleAmountSlider.onValueChanged.AddListener(SetScaleAmount);
        onTimeSlider.onValueChanged.AddListener(SetOnTime);
        offTimeSlider.onValueChanged.AddListener(SetOffTime);
    }

    public void SetScaleAmount(float val)
    {
        ((ObjectEffectPulse)myEffect).SetScaleAmount(val);
    }

    public void SetOnTime(float val)
    {
        ((ObjectEffectPulse)myEffect).SetOnTime(val);
    }

    public void SetOffTime(float val)
    {
        ((ObjectEffectPulse)myEffect).SetOffTime(val);
    }
}
