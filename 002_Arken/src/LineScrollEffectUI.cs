/*
 * Panel for a line-scroll effect that shows speed and reverse state. Speed changes reach the
 * effect through a listener added in Initialize, and SetReverse is a public method that writes the
 * reverse flag.
 */
using UnityEngine;

public class LineScrollEffectUI : EffectUIBase
{
    public DrasavoSlider scrollSpeedSlider;
    public DrasavoCheckbox reverseCheckbox;

    public void Initialize(ObjectEffectLineScroll e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        scrollSpeedSlider.value = e.Speed;
        reverseCheckbox.isOn = e.Reverse;
        scrollSpeedSlider.onValueChanged.AddListener(SetSpeed);
    }

    public void SetSpeed(float val)
    {
        ((ObjectEffectLineScroll)myEffect).SetSpeed(val);
    }

    public void SetReverse(bool val)
    {
        ((ObjectEffectLineScroll)myEffect).SetReverse(val);
    }
}
