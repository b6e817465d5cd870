/*
 * Panel for a shake effect: the intensity slider is loaded from the effect, then its changes are
 * written back through SetIntensity.
 */
using UnityEngine;

public class ShakeEffectUI : EffectUIBase
{
    public DrasavoSlider intensitySlider;

    public void Initialize(ObjectEffectShake e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        intensitySlider.value = e.Intensity;
        intensitySlider.onValueChanged.AddListener(SetIntensity);
    }

    public void SetIntensity(float val)
    {
        ((ObjectEffectShake)myEffect).SetIntensity(val);
    }
}
