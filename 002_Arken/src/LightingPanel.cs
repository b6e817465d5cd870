/*
 * Binds the light settings panel's toggles, sliders, dropdowns, colour selector and radius field
 * to the static ContentEditingManager, which applies each change to the current selection.
 * SetCorrectValues detaches the control listeners, reads the manager's light values into the
 * controls, and then reattaches the listeners; it runs on enable and on every selection change. A
 * preset resets the controls to a default light, adjusts a few values and effects for that preset,
 * and then refreshes. SetUndoPoint records the selected tiles with MapActionManager.
 */
using UnityEngine;

public class LightingPanel : MonoBehaviour
{
    public DrasavoCheckbox lightOnToggle;
    public DrasavoColourSelector lightColourSelector;
    public DrasavoInputField lightRadiusInput;
    public DrasavoSlider lightFOVSlider;
    public DrasavoSlider lightDirectionSlider;
    public DrasavoCheckbox lightThroughFogToggle;
    public DrasavoCheckbox emitsDarknessToggle;
    public DrasavoSlider lightIntensitySlider;
    public DrasavoDropdown updateTypeDropdown;
    public DrasavoDropdown lightQualityDropdown;
    public GameObject lightSettingsDisabledHeader;

    void OnEnable()
    {
        Debug.Log("Lighting panel active");
        SetCorrectValues();

        // The header is shown when dynamic lighting is off in MapOptions and hidden when it is on;
        // this is checked only on enable.
        lightSettingsDisabledHeader.SetActive(!MapOptions.dynamicLightEnabled);

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    public void SetLightEnabled(bool val)
    {
        ContentEditingManager.SetLightEnabled(val);
    }

    public void SetLightColour()
    {
        // The chosen colour reaches the selection through the SetLightColour callback passed here,
        // and the selector starts from the selection's current LightColour.
        lightColourSelector.SelectColour(ContentEditingManager.SetLightColour, ContentEditingManager.LightColour, Color.white);
    }

    public void SetLightRadius(string value)
    {
        ContentEditingManager.SetLightRadius(value);
    }

    /// <summary>
    /// Slider values are truncated to whole numbers before they are applied, so 59.8 becomes 59.
    /// </summary>
    public void SetLightFOV(float val)
    {
        ContentEditingManager.SetLightFOV((int)val);
    }

    public void SetLightDirection(float val)
    {
        ContentEditingManager.SetLightDirection((int)val);
    }

    public void SetLightThroughFog(bool value)
    {
        ContentEditingManager.SetLightThroughFog(value);
    }

    public void SetEmitsDarkness(bool value)
    {
        ContentEditingManager.SetLightEmitsDarkness(value);
    }

    public void SetBlocksLight(bool value)
    {
        ContentEditingManager.SetBlocksLight(value);
    }

    public void SetLightIntensity(float val)
    {
        ContentEditingManager.SetLightIntensity(val);
    }

    /// <summary>
    /// Dropdown index 0 turns light updates on, and any other index turns them off.
    /// SetCorrectValues maps them back, with true giving index 0 and false giving index 1.
    /// </summary>
    public void SetUpdateType(int value)
    {
        ContentEditingManager.SetLightUpdates(value == 0);
    }

    /// <summary>
    /// The dropdown lists quality in reverse order: index 0 sends level 4, index 1 sends level 3,
    /// and index 4 sends level 0. SetCorrectValues uses the same 4 - x mapping, so the two
    /// directions agree.
    /// </summary>
    public void SetLightQuality(int value)
    {
        ContentEditingManager.SetLightQualityLevel(4 - value);
    }


    /// <summary>
    /// Sets the panel's controls to the base light: a fixed colour, a 360 FOV, direction 0, radius
    /// 5, intensity 1, and darkness and through-fog off. It also removes both the flicker and the
    /// blink effect from the selection.
    /// </summary>
    void SetDefaultLightSettings()
    {
        lightColourSelector.ExternalSetColour(new Color(0.341f, 0.318f, 0.071f));
        emitsDarknessToggle.isOn = false;
        lightFOVSlider.value = 360f;
        lightDirectionSlider.value = 0;
        lightRadiusInput.text = "5";
        lightThroughFogToggle.isOn = false;
        lightIntensitySlider.value = 1f;
        ContentEditingManager.RemoveEffect(new ObjectEffectLightFlicker());
        ContentEditingManager.RemoveEffect(new ObjectEffectLightBlink());
    }
    public void LightPresets(string preset)
    {
        // Every preset starts from the defaults, so effects and values from a previously applied
        // preset do not carry over. The name "light", or any unknown name, keeps just the
        // defaults.
        SetDefaultLightSettings();

        switch (preset)
        {
            case "candle":
                lightRadiusInput.text = "1";
                ContentEditingManager.AddEffect(new ObjectEffectLightFlicker());
                break;
            case "campfire":
                lightRadiusInput.text = "8";
                ContentEditingManager.AddEffect(new ObjectEffectLightFlicker());
                break;
            case "torch":
                lightRadiusInput.text = "4";
                ContentEditingManager.AddEffect(new ObjectEffectLightFlicker());
                break;
            case "lantern":
                lightRadiusInput.text = "6";
                lightFOVSlider.value = 60;
                break;
            case "lamp":
                lightRadiusInput.text = "6";
                ContentEditingManager.AddEffect(new ObjectEffectLightBlink());
                lightColourSelector.ExternalSetColour(new Color(1f, 1f, 1f));
                lightIntensitySlider.value = 0.75f;
                break;
            case "light":
                break;
        }

        // Reloads every control from ContentEditingManager, so the panel shows the selection's
        // stored values once the preset has been applied.
        SetCorrectValues();
    }

    void SetCorrectValues()
    {
        // Listeners are removed while the controls are filled in, so that setting values here does
        // not call back into the setters and rewrite the selection; Subscribe restores them at the
        // end.
        Unsubscribe();

        lightOnToggle.isOn = ContentEditingManager.LightIsOn;
        lightColourSelector.ExternalSetColour(ContentEditingManager.LightColour);
        // The radius is written through the field's SliderUIValue component with two decimals, so
        // a radius of 5 appears as "5.00".
        lightRadiusInput.GetComponent<SliderUIValue>().SetValueDirectly(ContentEditingManager.LightRadius.ToString("F2"));
        lightFOVSlider.value = ContentEditingManager.LightFOV;
        lightDirectionSlider.value = ContentEditingManager.LightDirection;
        lightThroughFogToggle.isOn = ContentEditingManager.LightThroughFog;
        emitsDarknessToggle.isOn = ContentEditingManager.LightEmitsDarkness;
        updateTypeDropdown.value = ContentEditingManager.LightUpdates ? 0 : 1;
        updateTypeDropdown.RefreshShownValue();
        lightQualityDropdown.value = 4 - ContentEditingManager.LightQuality;   
        lightQualityDropdown.RefreshShownValue();
        lightIntensitySlider.value = ContentEditingManager.LightIntensity;


        Subscribe();
    }

    void Subscribe()
    {
        lightOnToggle.onValueChanged.AddListener(SetLightEnabled);
        lightRadiusInput.onValueChanged.AddListener(SetLightRadius);
        lightFOVSlider.onValueChanged.AddListener(SetLightFOV);
        lightDirectionSlider.onValueChanged.AddListener(SetLightDirection);
        lightThroughFogToggle.onValueChanged.AddListener(SetLightThroughFog);
        emitsDarknessToggle.onValueChanged.AddListener(SetEmitsDarkness);
        updateTypeDropdown.onValueChanged.AddListener(SetUpdateType);
        lightQualityDropdown.onValueChanged.AddListener(SetLightQuality);
        lightIntensitySlider.onValueChanged.AddListener(SetLightIntensity);
    }

    void Unsubscribe()
    {
        lightOnToggle.onValueChanged.RemoveListener(SetLightEnabled);
        lightRadiusInput.onValueChanged.RemoveListener(SetLightRadius);
        lightFOVSlider.onValueChanged.RemoveListener(SetLightFOV);
        lightDirectionSlider.onValueChanged.RemoveListener(SetLightDirection);
        lightThroughFogToggle.onValueChanged.RemoveListener(SetLightThroughFog);
        emitsDarknessToggle.onValueChanged.RemoveListener(SetEmitsDarkness);
        updateTypeDropdown.onValueChanged.RemoveListener(SetUpdateType);
        lightQualityDropdown.onValueChanged.RemoveListener(SetLightQuality);
        lightIntensitySlider.onValueChanged.RemoveListener(SetLightIntensity);
    }

    public void SetUndoPoint()
    {
        // Pushes a MapActionPreset, built from an array copy of TileHolder's selected tiles, onto
        // MapActionManager.
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
    }
}
