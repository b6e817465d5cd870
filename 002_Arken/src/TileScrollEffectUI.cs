/*
 * Panel for a tile-scroll effect with direction and speed sliders. Both are loaded from the effect
 * before their listeners are added, and later changes are written to the ObjectEffectTileScroll
 * through casts of myEffect.
 */
using UnityEngine;

public class TileScrollEffectUI : EffectUIBase
{
    public DrasavoSlider scrollDirectionSlider;
    public DrasavoSlider scrollSpeedSlider;

    public void Initialize(ObjectEffectTileScroll e, DrasavoTilePresetBase preset)
    {
        base.Initialize(e, preset);
        scrollDirectionSlider.value = e.Direction;
        scrollSpeedSlider.value = e.Speed;
        scrollDirectionSlider.onValueChanged.AddListener(SetDirection);
        scrollSpeedSlider.onValueChanged.AddListener(SetSpeed);
    }

    public void SetDirection(float val)
    {
        ((ObjectEffectTileScroll)myEffect).SetDirection(val);
    }

    public void SetSpeed(float val)
    {
        ((ObjectEffectTileScroll)myEffect).SetSpeed(val);
    }
}
