/*
 * Panel for a light-flicker effect: the intensity slider is loaded from the effect, then each
 * change is written back through SetIntensity.
 */
using UnityEngine;

public class LightFlickerEffectUI : EffectUIBase
{
    public DrasavoSlider intensitySlider;

    public void Initialize(ObjectEffectLightFlicker e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        intensitySlider.value = e.Intensity;
        intensitySlider.onValueChanged.AddListener(SetIntensity);
    }

    public void SetIntensity(float val)
    {
        ((ObjectEffectLightFlicker)myEffect).SetIntensity(val);
    }
}
