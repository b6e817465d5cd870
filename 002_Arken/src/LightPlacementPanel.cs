/*
 * Keeps a light-placement panel and the shared static light options in MapPlacementOptions in
 * step, and restarts light placement on PlaceMapTile after each change. Widgets call the public
 * setters; each setter writes one option and then runs LightPlacementCheck, which starts light
 * placement and works out which preset button is highlighted. In the other direction,
 * SetCorrectValues copies the stored options into the widgets. It runs on enable, after a preset
 * is applied, and whenever MapPlacementOptions raises OnLightSettingsChanged. A preset first
 * resets every option to a default set and then overrides a few fields.
 */
using UnityEngine;

public class LightPlacementPanel : MonoBehaviour
{
    public DrasavoColourSelector lightColourSelector;
    public DrasavoInputField lightRadiusInput;
    public DrasavoSlider lightFOVSlider;
    public DrasavoCheckbox lightThroughFogToggle;
    public DrasavoCheckbox flickerToggle;
    public DrasavoCheckbox blinkToggle;
    public DrasavoCheckbox emitsDarknessToggle;
    public DrasavoSlider lightIntensitySlider;
    public DrasavoDropdown updateTypeDropdown;
    public DrasavoDropdown lightQualityDropdown;
    public DrasavoButton candlePresetBtn;
    public DrasavoButton campfirePresetBtn;
    public DrasavoButton lanternPresetBtn;
    public DrasavoButton torchPresetBtn;
    public DrasavoButton lampPresetBtn;
    public DrasavoButton genericPresetBtn;

    /// <summary>
    /// Set by the first SetCorrectValues call. SetLightPlacement pushes the stored values into the
    /// widgets only while this is still false.
    /// </summary>
    private bool initialized = false;

    void OnEnable()
    {
        // The subscription lasts only while the panel is enabled. Changes made while it is hidden
        // are picked up by the SetCorrectValues call that follows, not by the event.
        MapPlacementOptions.OnLightSettingsChanged += ForceRefresh;
        SetCorrectValues();
        // SetCorrectValues has just set initialized, so this call only restarts placement and
        // refreshes the preset buttons.
        SetLightPlacement();
    }

    void OnDisable()
    {
        MapPlacementOptions.OnLightSettingsChanged -= ForceRefresh;
    }

    public void SetLightPlacement()
    {
        LightPlacementCheck();

        if (!initialized)
            SetCorrectValues();
    }

    /// <summary>
    /// Handler for OnLightSettingsChanged. The widgets are updated first so they show the new
    /// values, then placement is restarted with them.
    /// </summary>
    private void ForceRefresh()
    {
        SetCorrectValues();
        LightPlacementCheck();
    }

    private void SetCorrectValues()
    {
        lightColourSelector.ExternalSetColour(MapPlacementOptions.lightColor);
        lightRadiusInput.GetComponent<SliderUIValue>().SetValueDirectly(MapPlacementOptions.lightRadius.ToString());
        lightFOVSlider.value = MapPlacementOptions.lightFOV;
        lightThroughFogToggle.isOn = MapPlacementOptions.lightThroughFog;
        flickerToggle.isOn = MapPlacementOptions.lightFlickers;
        blinkToggle.isOn = MapPlacementOptions.lightBlinks;
        emitsDarknessToggle.isOn = MapPlacementOptions.lightEmitsDarkness;
        lightIntensitySlider.value = MapPlacementOptions.lightIntensity;
        // Update type is a bool mapped to dropdown indices: true is index 0 and false is index 1.
        // SetUpdateType applies the same mapping in reverse.
        updateTypeDropdown.value = MapPlacementOptions.lightUpdateType ? 0 : 1;
        updateTypeDropdown.RefreshShownValue();
        // The quality dropdown lists quality in reverse: stored quality 0 shows index 4, and
        // stored quality 4 shows index 0.
        lightQualityDropdown.value = 4 - MapPlacementOptions.lightQuality;
        lightQualityDropdown.RefreshShownValue();

        initialized = true;
    }

    /// <summary>
    /// Highlights each preset button whose settings match the current options. Colour, quality, fog
    /// and update type are not compared, so a lamp whose colour was changed still shows as the lamp
    /// preset. Every named preset requires intensity 1 and no darkness. The presets differ only in
    /// radius, flicker, blink and FOV, matching the overrides in LightPresets.
    /// </summary>
    private void SetPresetButtons()
    {
        candlePresetBtn.toggledOn = !MapPlacementOptions.lightBlinks &&
                                    !MapPlacementOptions.lightEmitsDarkness &&
                                    MapPlacementOptions.lightRadius == 1 &&
                                    MapPlacementOptions.lightFlickers &&
                                    MapPlacementOptions.lightFOV == 360 &&
                                    MapPlacementOptions.lightIntensity == 1;
        candlePresetBtn.RefreshButton();

        campfirePresetBtn.toggledOn = !MapPlacementOptions.lightBlinks &&
                                    !MapPlacementOptions.lightEmitsDarkness &&
                                    MapPlacementOptions.lightRadius == 8 &&
                                    MapPlacementOptions.lightFlickers &&
                                    MapPlacementOptions.lightFOV == 360 &&
                                    MapPlacementOptions.lightIntensity == 1;
        campfirePresetBtn.RefreshButton();

        torchPresetBtn.toggledOn = !MapPlacementOptions.lightBlinks &&
                                    !MapPlacementOptions.lightEmitsDarkness &&
                                    MapPlacementOptions.lightRadius == 4 &&
                                    MapPlacementOptions.lightFlickers &&
                                    MapPlacementOptions.lightFOV == 360 &&
                                    MapPlacementOptions.lightIntensity == 1;
        torchPresetBtn.RefreshButton();

        // Lantern compares radius and FOV with Mathf.Approximately, which tolerates tiny float
        // differences. The other presets use exact equality.
        lanternPresetBtn.toggledOn = !MapPlacementOptions.lightBlinks &&
                                    !MapPlacementOptions.lightEmitsDarkness &&
                                    Mathf.Approximately(MapPlacementOptions.lightRadius, 6) &&
                                    !MapPlacementOptions.lightFlickers &&
                                    Mathf.Approximately(MapPlacementOptions.lightFOV, 60) &&
                                    MapPlacementOptions.lightIntensity == 1;
        lanternPresetBtn.RefreshButton();

        // Lamp is the only preset that requires blinking. That is what separates it from a plain
        // radius-6 light with a full 360 FOV.
        lampPresetBtn.toggledOn = MapPlacementOptions.lightBlinks &&
                                    !MapPlacementOptions.lightEmitsDarkness &&
                                    MapPlacementOptions.lightRadius == 6 &&
                                    !MapPlacementOptions.lightFlickers &&
                                    MapPlacementOptions.lightFOV == 360 &&
                                    MapPlacementOptions.lightIntensity == 1;
        lampPresetBtn.RefreshButton();

        // Generic lights up exactly when none of the five named presets matched. For example,
        // after the "light" preset the defaults (radius 5, no flicker, no blink) match none of
        // them.
        genericPresetBtn.toggledOn = !candlePresetBtn.toggledOn &&
                                    !campfirePresetBtn.toggledOn &&
                                    !lanternPresetBtn.toggledOn &&
                                    !torchPresetBtn.toggledOn &&
                                    !lampPresetBtn.toggledOn;
        genericPresetBtn.RefreshButton();
    }

    /// <summary>
    /// Runs after every option change and needs the PlaceMapTile singleton to exist. Placement is
    /// restarted before the buttons are recomputed.
    /// </summary>
    private void LightPlacementCheck()
    {
        PlaceMapTile.instance.LightPlacement();
        SetPresetButtons();
    }

    /// <summary>
    /// Applies a named preset on top of the defaults, so any field the preset does not set reverts
    /// instead of keeping an earlier value. Any unrecognised name, like "light", leaves just the
    /// defaults. Afterwards the widgets are reloaded and placement restarted, in the same order as
    /// ForceRefresh.
    /// </summary>
    public void LightPresets(string preset)
    {
        SetDefaultLightSettings();

        switch (preset)
        {
            case "candle":
                MapPlacementOptions.lightRadius = 1;
                MapPlacementOptions.lightFlickers = true;
                break;
            case "campfire":
                MapPlacementOptions.lightRadius = 8;
                MapPlacementOptions.lightFlickers = true;
                break;
            case "torch":
                MapPlacementOptions.lightRadius = 4;
                MapPlacementOptions.lightFlickers = true;
                break;
            case "lantern":
                MapPlacementOptions.lightRadius = 6;
                MapPlacementOptions.lightFOV = 60;
                break;
            case "lamp":
                MapPlacementOptions.lightRadius = 6;
                MapPlacementOptions.lightBlinks = true;
                // Lamp is the only preset that changes colour; the others keep the colour set by
                // SetDefaultLightSettings.
                MapPlacementOptions.lightColor = new Color(0.8f, 0.8f, 0.8f);
                break;
            case "light":
            default:
                break;
        }

        SetCorrectValues();
        LightPlacementCheck();
    }

    /// <summary>
    /// Writes every light option, so a preset starts from radius 5, FOV 360, intensity 1, quality 0
    /// and update type true, with all flags off.
    /// </summary>
    private void SetDefaultLightSettings()
    {
        MapPlacementOptions.lightColor = new Color(0.341f, 0.318f, 0.071f);
        MapPlacementOptions.lightBlinks = false;
        MapPlacementOptions.lightEmitsDarkness = false;
        MapPlacementOptions.lightFlickers = false;
        MapPlacementOptions.lightFOV = 360;
        MapPlacementOptions.lightQuality = 0;
        MapPlacementOptions.lightRadius = 5;
        MapPlacementOptions.lightThroughFog = false;
        MapPlacementOptions.lightUpdateType = true;
        MapPlacementOptions.lightIntensity = 1f;
    }

    public void StartLightColourSelection()
    {
		// Opens the picker at the selector's current colour. The picked colour is delivered to
		// SetColour.
		lightColourSelector.SelectColour(SetColour, lightColourSelector.CurrentColor, Color.white);
	}

	public void SetColour(Color c)
    {
        MapPlacementOptions.lightColor = c;
		LightPlacementCheck();
    }

    /// <summary>
    /// Takes the raw text from the radius input. Empty or unparsable text is ignored, as is any
    /// value of 0.01 or below (including zero and negatives), and the previous radius stays. "2.5"
    /// stores 2.5 and restarts placement. float.TryParse follows the current culture's decimal
    /// separator.
    /// </summary>
    public void SetRadius(string val)
    {
        if (string.IsNullOrEmpty(val))
            return;

        if (!float.TryParse(val, out float v))
            return;

        if (v <= 0.01)
            return;

        MapPlacementOptions.lightRadius = v;
        LightPlacementCheck();
    }

    /// <summary>
    /// The slider and toggle callbacks below store the value exactly as given, with no range check.
    /// </summary>
    public void SetFOV(float val)
    {
        MapPlacementOptions.lightFOV = val;
        LightPlacementCheck();
    }

    public void SetLightIntensity(float val)
    {
        MapPlacementOptions.lightIntensity = val;
        LightPlacementCheck();
    }

    public void SetThroughFog(bool val)
    {
        MapPlacementOptions.lightThroughFog = val;
        LightPlacementCheck();
    }

    public void SetLightFlickers(bool val)
    {
        MapPlacementOptions.lightFlickers = val;
        LightPlacementCheck();
    }

    public void SetLightBlinks(bool val)
    {
        MapPlacementOptions.lightBlinks = val;
        LightPlacementCheck();
    }

    public void SetEmitsDarkness(bool val)
    {
        MapPlacementOptions.lightEmitsDarkness = val;
        LightPlacementCheck();
    }

    public void SetUpdateType(int val)
    {
        MapPlacementOptions.lightUpdateType = (val == 0);
        LightPlacementCheck();
    }

    /// <summary>
    /// Reverses the dropdown mapping in SetCorrectValues: index 4 stores quality 0, and index 3
    /// stores quality 1.
    /// </summary>
    public void SetQuality(int val)
    {
        MapPlacementOptions.lightQuality = (4 - val);
        LightPlacementCheck();
    }
}
