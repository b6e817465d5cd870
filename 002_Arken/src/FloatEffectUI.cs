/*
 * Panel for a float effect with direction, distance and speed sliders. Initialize loads all three
 * values before adding listeners, so any change event raised by loading reaches no handler. After
 * that, each slider feeds its setter, which casts myEffect to ObjectEffectFloat and so relies on
 * Initialize having received one.
 */
using UnityEngine;

public class FloatEffectUI : EffectUIBase
{
    public DrasavoSlider floatDirectionSlider;
    public DrasavoSlider floatDistanceSlider;
    public DrasavoSlider floatSpeedSlider;

    public void Initialize(ObjectEffectFloat e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        floatDirectionSlider.value = e.Direction;
        floatDistanceSlider.value = e.Distance;
        floatSpeedSlider.value = e.Speed;

        floatDirectionSlider.onValueChanged.AddListener(SetDirection);
        floatDistanceSlider.onValueChanged.AddListener(SetDistance);
        floatSpeedSlider.onValueChanged.AddListener(SetSpeed);
    }

    public void SetDirection(float val)
    {
        ((ObjectEffectFloat)myEffect).SetDirection(val);
    }

    public void SetDistance(float val)
    {
        ((ObjectEffectFloat)myEffect).SetDistance(val);
    }

    public void SetSpeed(float val)
    {
        ((ObjectEffectFloat)myEffect).SetSpeed(val);
    }
}
