/*
 * Binds the time-of-day, ambience, light-strength and drop-shadow controls to AmbientLight, the
 * current map and MapOptions. On enable, SetCorrectValues removes the control listeners, copies
 * the current state into every control, then adds the listeners back. This way filling the
 * controls in code doesn't run the setters, and no listener is registered twice across enable
 * cycles. From then on, each control change goes to one setter that forwards it to its store. Time
 * changes that AmbientLight announces are written back into the time slider without echoing
 * through SetTimeOfDay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimeOfDayPanel : MonoBehaviour
{
    public DrasavoSlider timeOfDaySlider;
    public DrasavoCheckbox timeForwardOnlyCheckbox;
    public DrasavoSlider timeFadeSpeedSlider;
    public DrasavoCheckbox useCustomAmbienceToggle;
    public DrasavoColourSelector customAmbienceColour;
    public DrasavoCheckbox useCustomDynamicLightIntensityCheckbox;
    public DrasavoSlider customDynamicLightIntensitySlider;
    public DrasavoCheckbox dropShadowsEnabledCheckbox;
    public DrasavoSlider shadowDirectionSlider;
    public DrasavoSlider shadowDistanceSlider;
    public DrasavoSlider shadowSizeSlider;
    public DrasavoSlider shadowStrengthSlider;
    public DrasavoCheckbox shadowFollowsSunCheckbox;
    public DrasavoCheckbox shadowFollowsSunNorthernHemisphereCheckbox;
    /// <summary>
    /// Shown only while drop shadows don't follow the sun; SetCorrectValues and SetShadowFollowsSun
    /// both keep them in sync.
    /// </summary>
    public List<GameObject> visibleIfNotFollowingSunObjects;

    private void OnEnable()
    {
        // Values are loaded before the AmbientLight event is subscribed, so the panel starts from
        // the current state.
        SetCorrectValues();
        AmbientLight.OnAmbientLightSliderUpdateRequired += TimeOfDayValueUpdated;
    }

    private void OnDisable()
    {
        AmbientLight.OnAmbientLightSliderUpdateRequired -= TimeOfDayValueUpdated;
    }

    private void SetCorrectValues()
    {
        // OnDisable never removes these listeners, so this call is what keeps them from being
        // added a second time on the next enable.
        Unsubscribe();
        timeOfDaySlider.value = AmbientLight.TimeInHours;
        timeForwardOnlyCheckbox.isOn = AmbientLight.timeOnlyMovesForward;
        timeFadeSpeedSlider.value = AmbientLight.FadeTimeHoursPerSecond;
        // Read straight from MapManagerUpgrade.CurrentMap, so a map must be loaded whenever this
        // panel is enabled.
        useCustomAmbienceToggle.isOn = MapManagerUpgrade.CurrentMap.UseCustomAmbientLight;
        customAmbienceColour.ExternalSetColour(MapManagerUpgrade.CurrentMap.CustomAmbientColour);
        useCustomDynamicLightIntensityCheckbox.isOn = MapManagerUpgrade.CurrentMap.UseCustomLightStrength;
        customDynamicLightIntensitySlider.value = MapManagerUpgrade.CurrentMap.CustomLightStrength;
        dropShadowsEnabledCheckbox.isOn = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowsEnabled;
        shadowDirectionSlider.value = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowDirectionValue;
        // Inverse of SetShadowDistance: a stored distance of 25.6 shows as 10 on the slider, and
        // moving the slider to 10 stores 25.6 again.
        shadowDistanceSlider.value = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowDistance / 2.56f;
        shadowSizeSlider.value = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowSize;
        shadowStrengthSlider.value = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowStrength;
        shadowFollowsSunCheckbox.isOn = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowFollowsSun;
        shadowFollowsSunNorthernHemisphereCheckbox.isOn = MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowFollowsSunNorthernHemisphere;

        foreach (var obj in visibleIfNotFollowingSunObjects)
        {
            obj.SetActive(!MapManagerUpgrade.CurrentMap.DropShadowProperties.DropShadowFollowsSun);
        }

        Subscribe();
    }

    // Time of day
    public void SetTimeOfDay(float val)
    {
        AmbientLight.SetTimeOfDayHours(val);
    }

    public void SetTimeOfDayMovesForwardOnly(bool val)
    {
        // The only setter here that also writes to config itself; the rest forward to
        // AmbientLight, the map or MapOptions.
        AmbientLight.timeOnlyMovesForward = val;
        ConfigFileManager.SetConfigVariable("TimeOnlyMovesForward", val);
    }

    public void SetTimeOfDayFade(float val)
    {
        AmbientLight.SetTimeOfDayFadeHours(val);
    }

    public void SetTimeFadeSpeed(float val)
    {
        AmbientLight.SetFadeTimeHoursPerSecond(val);
    }

    /// <summary>
    /// Handles AmbientLight's slider-update event. The value is scaled by 24 onto the slider, so
    /// 0.5 shows as 12. The listener is removed around the assignment so any change event doesn't
    /// send the value back through SetTimeOfDay.
    /// </summary>
    private void TimeOfDayValueUpdated(float val)
    {
        timeOfDaySlider.onValueChanged.RemoveListener(SetTimeOfDay);
        timeOfDaySlider.value = val * 24f;
        timeOfDaySlider.onValueChanged.AddListener(SetTimeOfDay);
    }

    public void SetUseCustomAmbience(bool val)
    {
        MapManagerUpgrade.CurrentMap.SetUseCustomAmbientLight(val);
        // The map's setting is changed first, then AmbientLight reapplies the ambience colour from
        // it.
        AmbientLight.SetAmbienceColourDirectly();
    }

    public void StartSetCustomAmbienceColour()
    {
        // The selector reports the chosen colour back through SetCustomAmbienceColour, which
        // stores it on the map and reapplies the ambience.
        customAmbienceColour.SelectColour(SetCustomAmbienceColour, MapManagerUpgrade.CurrentMap.CustomAmbientColour, Color.white);
    }

    private void SetCustomAmbienceColour(Color c)
    {
        MapManagerUpgrade.CurrentMap.SetAmbientColour(c);
        AmbientLight.SetAmbienceColourDirectly();
    }

    public void SetUseCustomDynamicLightIntensity(bool val)
    {
        MapManagerUpgrade.CurrentMap.SetUseCustomLightStrength(val);
        // The map state is updated before AmbientLight is asked to update, so the light is
        // recalculated from the new setting.
        AmbientLight.UpdateAmbientLight();
    }

    public void SetCustomDynamicLightIntensity(float val)
    {
        MapManagerUpgrade.CurrentMap.SetCustomLightStrength(val);
        AmbientLight.UpdateAmbientLight();
    }

    public void SetDropShadowsEnabled(bool val)
    {
        MapOptions.SetDropShadowsEnabled(val);
    }

    public void SetShadowDirection(float val)
    {
        // The cast truncates, so a slider value of 12.7 sets direction 12.
        MapOptions.SetDropShadowDirection((int)val);
    }

    public void SetShadowDistance(float val)
    {
        // Scales the slider value by 2.56, so 10 stores 25.6; SetCorrectValues divides by the same
        // factor when it reads the value back.
        MapOptions.SetDropShadowDistance(val * 2.56f);
    }

    public void SetShadowSize(float val)
    {
        MapOptions.SetDropShadowSize(val);
    }

    public void SetShadowStrength(float val)
    {
        MapOptions.SetDropShadowStrength(val);
    }

    public void SetShadowFollowsSun(bool val)
    {
        MapOptions.SetDropShadowFollowsSun(val);

        // Keeps the visibleIfNotFollowingSunObjects rule from SetCorrectValues in step as the
        // checkbox changes.
        foreach (var obj in visibleIfNotFollowingSunObjects)
        {
            obj.SetActive(!val);
        }
    }

    public void SetShadowFollowsSunNorthernHemisphere(bool val)
    {
        MapOptions.SetDropShadowFollowsSunNorthernHemisphere(val);
    }

    private void Subscribe()
    {
        // Each control gets exactly one setter; Unsubscribe below must list the same pairs for
        // SetCorrectValues to avoid duplicate listeners.
        timeOfDaySlider.onValueChanged.AddListener(SetTimeOfDay);
        timeForwardOnlyCheckbox.onValueChanged.AddListener(SetTimeOfDayMovesForwardOnly);
        timeFadeSpeedSlider.onValueChanged.AddListener(SetTimeFadeSpeed);
        useCustomAmbienceToggle.onValueChanged.AddListener(SetUseCustomAmbience);
        useCustomDynamicLightIntensityCheckbox.onValueChanged.AddListener(SetUseCustomDynamicLightIntensity);
        customDynamicLightIntensitySlider.onValueChanged.AddListener(SetCustomDynamicLightIntensity);
        dropShadowsEnabledCheckbox.onValueChanged.AddListener(SetDropShadowsEnabled);
        shadowDirectionSlider.onValueChanged.AddListener(SetShadowDirection);
        shadowDistanceSlider.onValueChanged.AddListener(SetShadowDistance);
        shadowSizeSlider.onValueChanged.AddListener(SetShadowSize);
        shadowStrengthSlider.onValueChanged.AddListener(SetShadowStrength);
        shadowFollowsSunCheckbox.onValueChanged.AddListener(SetShadowFollowsSun);
        shadowFollowsSunNorthernHemisphereCheckbox.onValueChanged.AddListener(SetShadowFollowsSunNorthernHemisphere);
    }

    private void Unsubscribe()
    {
        timeOfDaySlider.onValueChanged.RemoveListener(SetTimeOfDay);
        timeForwardOnlyCheckbox.onValueChanged.RemoveListener(SetTimeOfDayMovesForwardOnly);
        timeFadeSpeedSlider.onValueChanged.RemoveListener(SetTimeFadeSpeed);
        useCustomAmbienceToggle.onValueChanged.RemoveListener(SetUseCustomAmbience);
        useCustomDynamicLightIntensityCheckbox.onValueChanged.RemoveListener(SetUseCustomDynamicLightIntensity);
        customDynamicLightIntensitySlider.onValueChanged.RemoveListener(SetCustomDynamicLightIntensity);
        dropShadowsEnabledCheckbox.onValueChanged.RemoveListener(SetDropShadowsEnabled);
        shadowDirectionSlider.onValueChanged.RemoveListener(SetShadowDirection);
        shadowDistanceSlider.onValueChanged.RemoveListener(SetShadowDistance);
        shadowSizeSlider.onValueChanged.RemoveListener(SetShadowSize);
        shadowStrengthSlider.onValueChanged.RemoveListener(SetShadowStrength);
        shadowFollowsSunCheckbox.onValueChanged.RemoveListener(SetShadowFollowsSun);
        shadowFollowsSunNorthernHemisphereCheckbox.onValueChanged.RemoveListener(SetShadowFollowsSunNorthernHemisphere);
    }
}
