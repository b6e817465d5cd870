/*
 * Drives the scene light's colour from a time of day stored as a fraction of 24 hours (0.5 is
 * noon), sampled from a gradient. Hotkeys, sliders and static callers either jump straight to a
 * time, fade toward it with a coroutine, or start continuous cycling through
 * EverythingManager.OnUpdate. Each change recomputes luminance and raises events so sliders and
 * other listeners can update. The static members go through the single instance set in Awake, so
 * it must exist and have run Start (which caches the Light) before any call.
 */
using System.Collections;
using UnityEngine;

public class AmbientLight : MonoBehaviour
{
    private static AmbientLight instance;

    public Gradient colorsForTime;
    public static float timeOfDay;
    public static Color lightColor;

    public static event VoidEvent OnTimeOfDayChangedEmpty;
    public static event FloatEvent OnAmbientLightChanged;
    public static event FloatEvent OnAmbientLightSliderUpdateRequired;

    private static float luminance;
    private static float fadeTimeHoursPerSecond;
    public static bool timeOnlyMovesForward;
    private static bool timeofDayChanged;

    private Light myLight;

    private static Vector2 sunLightDirection;
    private static bool timeCycling;
    private static bool timeCyclingSubscribed;

    void Awake()
    {
        instance = this;

        InputManager.OnHotkeyPressed += ProcessHotkeys;
    }

    private void ProcessHotkeys (string command)
    {
        switch (command)
        {
            // Hour steps and preset times use day fractions: 0.25 is 06:00, 0.5 is 12:00,
            // 0.7083333 is 17:00 (17/24), and 1.0 is 24:00.
            case "Advance one hour":
                AdvanceOneHour();
                break;
            case "Go back one hour":
                GoBackOneHour();
                break;
            case "Set time: Morning":
                SetTimeOfDayFade(0.25f);
                break;
            case "Set time: Noon":
                SetTimeOfDayFade(0.50f);
                break;
            case "Set time: Evening":
                SetTimeOfDayFade(0.7083333f);
                break;
            case "Set time: Midnight":
                SetTimeOfDayFade(1.00f);
                break;
            case "Set time instant: Morning":
                // Any running fade is stopped first, so it cannot keep moving the time after the
                // jump; the slider is then told the new value directly.
                StopAllCoroutines();
                SetTimeOfDay(0.25f);
                OnAmbientLightSliderUpdateRequired?.Invoke(timeOfDay);
                break;
            case "Set time instant: Noon":
                StopAllCoroutines();
                SetTimeOfDay(0.50f);
                OnAmbientLightSliderUpdateRequired?.Invoke(timeOfDay);
                break;
            case "Set time instant: Evening":
                StopAllCoroutines();
                SetTimeOfDay(0.7083333f);
                OnAmbientLightSliderUpdateRequired?.Invoke(timeOfDay);
                break;
            case "Set time instant: Midnight":
                StopAllCoroutines();
                SetTimeOfDay(1.00f);
                OnAmbientLightSliderUpdateRequired?.Invoke(timeOfDay);
                break;
            case "Time Cycling: Activate":
                SetTimeCycling(true);
                break;
            case "Time Cycling: Deactivate":
                SetTimeCycling(false);
                break;
            case "Time Cycling: Toggle":
                SetTimeCycling(!timeCycling);
                break;
        }
    }

    void Start()
    {
        myLight = GetComponent<Light>();
        fadeTimeHoursPerSecond = ConfigFileManager.GetVariable("FadeTimeHoursPerSecond", 3f);
        timeOnlyMovesForward = ConfigFileManager.GetVariable("TimeOnlyMovesForward", true);
        timeCycling = false;
        SetTimeOfDay(0.5f);
    }

    /// <summary>
    /// Moves the time forward each frame while cycling is on. With 3 hours per second and a 0.02 s
    /// frame, the step is 3/24 × 0.02 = 0.0025 of a day, so 0.999 becomes 1.0015 and wraps to
    /// 0.0015.
    /// </summary>
    static void ManualUpdate ()
    {
        float t = timeOfDay + (fadeTimeHoursPerSecond / 24f) * Time.deltaTime;

        if (t > 1f) t -= 1f;

        // Passes false so this call leaves cycling switched on.
        SetTimeOfDay(t, false);

        if (OnAmbientLightSliderUpdateRequired != null)
            OnAmbientLightSliderUpdateRequired(timeOfDay);
    }

    public static float TimeInHours
    {
        get
        {
            return timeOfDay * 24;
        }
    }

    public static float FadeTimeHoursPerSecond
    {
        get
        {
            return fadeTimeHoursPerSecond;
        }
    }

    static void SetTimeCycling (bool val)
    {
        timeCycling = val;

        // Guarded so the handler is added only once; turning cycling off unsubscribes, which is
        // harmless when nothing was subscribed.
        if (val && !timeCyclingSubscribed)
        {
            EverythingManager.OnUpdate += ManualUpdate;
            timeCyclingSubscribed = true;
        }
        else if (!val)
        {
            EverythingManager.OnUpdate -= ManualUpdate;
            timeCyclingSubscribed = false;
        }
    }

    public static void CalculateLuminance ()
    {
        var color = lightColor;
        // Uses the Rec. 709 luma weights, so pure green gives 0.7152 and white gives 1.0.
        luminance = 0.2126f * color.r + 0.7152f * color.g + 0.0722f * color.b;
    }

    public static void SetAmbienceColourDirectly()
    {
        if (MapManagerUpgrade.CurrentMap.UseCustomAmbientLight)
        {
            instance.myLight.color = MapManagerUpgrade.CurrentMap.CustomAmbientColour;
            lightColor = instance.myLight.color;
            CalculateLuminance();
        }
        else
        {
            // With no custom colour, re-applies the gradient at the current time; the default
            // argument also switches cycling off.
            SetTimeOfDay(timeOfDay);
        }
        UpdateAmbientLight();
    }

    public static void UpdateAmbientLight ()
    {
        if (OnAmbientLightChanged != null)
            OnAmbientLightChanged(timeOfDay);

        if (OnTimeOfDayChangedEmpty != null)
            OnTimeOfDayChangedEmpty();
    }

    public static void SetTimeOfDayHours (float time)
    {
        // Stops any fade first so the jump is not overwritten on the next frame.
        instance.StopAllCoroutines();
        SetTimeOfDay(time / 24f);
    }

    public static void SetTimeOfDay (float time, bool overrideCycle = true)
    {
        // Every direct set, including each fade step, switches cycling off unless the caller
        // passes false.
        if (overrideCycle) SetTimeCycling(false);

        if (MapManagerUpgrade.CurrentMap != null)
            if (MapManagerUpgrade.CurrentMap.UseCustomAmbientLight)
            {
                // A map with a custom ambient colour keeps that colour; timeOfDay, luminance and
                // the events are left unchanged.
                instance.myLight.color = MapManagerUpgrade.CurrentMap.CustomAmbientColour;
                return;
            }
        
        timeOfDay = time;

        lightColor = instance.colorsForTime.Evaluate(timeOfDay);
        CalculateLuminance();

        instance.myLight.color = lightColor;

        UpdateAmbientLight();

        if(MapManagerUpgrade.CurrentMap != null)
        {
            MapOptions.DropShadowUpdated();
        }
    }

    public void FadeToTime(float time, bool forwardOnly)
    {
        StopAllCoroutines();
        StartCoroutine(FadeToTimeCR(time, forwardOnly));
    }

    IEnumerator FadeToTimeCR(float time, bool forwardOnly = false)
    {
        // Each frame moves at most the configured hours per second toward the target; the loop
        // ends once the current time is approximately equal to the target.
        while (!Mathf.Approximately(time, timeOfDay))
        {
            yield return null;

            // For a forward-only fade to an earlier time, the target is treated as the next day.
            // From 0.9 toward 0.25 it heads to 1.25, and once past 1.0 it wraps, after which the
            // plain branch finishes the fade.
            if (forwardOnly && time < timeOfDay)
            {
                SetTimeOfDay(Mathf.MoveTowards(timeOfDay, 1 + time, (fadeTimeHoursPerSecond / 24f) * Time.deltaTime));
                if (timeOfDay > 1f) SetTimeOfDay(timeOfDay - 1f);
            }
            else
                SetTimeOfDay(Mathf.MoveTowards(timeOfDay, time, (fadeTimeHoursPerSecond / 24f) * Time.deltaTime));

            if (OnAmbientLightSliderUpdateRequired != null)
                OnAmbientLightSliderUpdateRequired(timeOfDay);
        }
    }

    public static void AdvanceOneHour()
    {
        SetTimeCycling(false);

        // Past 23:00 the time is reset to 0 without recolouring, so the fade runs from midnight to
        // 01:00 instead of aiming past 1.0.
        if (timeOfDay > ((23f) / 24f))
            timeOfDay = 0;

        instance.FadeToTime(timeOfDay + (1 / 24f), timeOnlyMovesForward);
    }

    public static void GoBackOneHour()
    {
        SetTimeCycling(false);

        // Below 01:00 the time is set to 1.0, so the fade goes from 24:00 to 23:00.
        if (timeOfDay < ((1f) / 24f))
            timeOfDay = 1;

        instance.FadeToTime(timeOfDay - (1 / 24f), false);
    }

    public static void SetTimeOfDayFadeHours(float time)
    {
        SetTimeCycling(false);
        SetTimeOfDayFade(time / 24f);
    }

    public static void SetTimeOfDayFade(float time)
    {
        SetTimeCycling(false);

        instance.FadeToTime(time, timeOnlyMovesForward);
    }

    public static void SetFadeTimeHoursPerSecond (float val)
    {
        fadeTimeHoursPerSecond = val;
        // The new rate is also saved to the config file, so the value read in Start persists.
        ConfigFileManager.SetConfigVariable("FadeTimeHoursPerSecond", val);
    }

    public static bool IsNight
    {
        get
        {
            // Night covers 16:48 (0.7 × 24) through midnight to 04:48 (0.2 × 24), with both ends
            // included.
            return timeOfDay <= .2f || timeOfDay >= .7f;
        }
    }    

    public static float Luminance
    {
        get
        {
            if (MapManagerUpgrade.CurrentMap != null)
                if (MapManagerUpgrade.CurrentMap.UseCustomLightStrength)
                    return 1 - MapManagerUpgrade.CurrentMap.CustomLightStrength;
            return luminance;
        }
    }

    public static Vector2 SunDropShadowDirection
    {
        get
        {
            return sunLightDirection;
        }
    }
}
