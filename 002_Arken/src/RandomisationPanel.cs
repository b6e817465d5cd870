/*
 * Lets six sliders control the randomisation ranges used when placing content: rotation, minimum
 * scale, maximum scale, hue, saturation and brightness. Each slider change stores the value in
 * MapPlacementOptions and also saves it under its own config key. On enable, the sliders are
 * loaded from the config, with built-in defaults used for any missing key.
 */
using UnityEngine;

public class RandomisationPanel : MonoBehaviour
{
    public DrasavoSlider rotationSlider;
    public DrasavoSlider scaleMinSlider;
    public DrasavoSlider scaleMaxSlider;
    public DrasavoSlider hueSlider;
    public DrasavoSlider satSlider;
    public DrasavoSlider briSlider;

    public void OnEnable()
    {
        SetCorrectValues();
    }

    /// <summary>
    /// Each setter writes both the runtime option and the config key that SetCorrectValues reads
    /// back, so the key names must match.
    /// </summary>
    public void SetRotationRandomisation(float val)
	{
        MapPlacementOptions.randomRotation = val;
        ConfigFileManager.SetConfigVariable("RotationRandomVal", val);
    }

	public void SetScaleMinRandomisation(float val)
	{
		MapPlacementOptions.randomScaleMin = val;
        ConfigFileManager.SetConfigVariable("ScaleMinRandomVal", val);
	}

	public void SetScaleMaxRandomisation(float val)
	{
		MapPlacementOptions.randomScaleMax = val;
        ConfigFileManager.SetConfigVariable("ScaleMaxRandomVal", val);
	}

	public void SetHueRandomisation(float val)
	{
		MapPlacementOptions.randomHue = val;
		ConfigFileManager.SetConfigVariable("HueRandomVal", val);
	}

	public void SetSatRandomisation(float val)
	{
		MapPlacementOptions.randomSaturation = val;
		ConfigFileManager.SetConfigVariable("SaturationRandomVal", val);
	}

	public void SetBriRandomisation(float val)
	{
		MapPlacementOptions.randomBrightness = val;
		ConfigFileManager.SetConfigVariable("BrightnessRandomVal", val);
	}

	private void SetCorrectValues()
    {
        // Listeners are removed while the values are assigned and added back afterwards, so
        // loading the stored values does not route through the setters and write them straight
        // back. Removing them first also stops repeated enables from adding a second copy of each
        // listener.
        Unsubscribe();

        // Defaults used when a key is missing: rotation 180, scale 0.75 to 1.25, hue 0.04,
        // saturation 0.03, brightness 0.02.
        rotationSlider.value = ConfigFileManager.GetVariable("RotationRandomVal", 180);
        scaleMinSlider.value = ConfigFileManager.GetVariable("ScaleMinRandomVal", 0.75f);
        scaleMaxSlider.value = ConfigFileManager.GetVariable("ScaleMaxRandomVal", 1.25f);
        hueSlider.value = ConfigFileManager.GetVariable("HueRandomVal", 0.04f);
        satSlider.value = ConfigFileManager.GetVariable("SaturationRandomVal", 0.03f);
        briSlider.value = ConfigFileManager.GetVariable("BrightnessRandomVal", 0.02f);

        Subscribe();
	}

	private void Subscribe()
	{
		rotationSlider.onValueChanged.AddListener(SetRotationRandomisation);
		scaleMinSlider.onValueChanged.AddListener(SetScaleMinRandomisation);
		scaleMaxSlider.onValueChanged.AddListener(SetScaleMaxRandomisation);
		hueSlider.onValueChanged.AddListener(SetHueRandomisation);
		satSlider.onValueChanged.AddListener(SetSatRandomisation);
		briSlider.onValueChanged.AddListener(SetBriRandomisation);
	}

	private void Unsubscribe()
	{
		rotationSlider.onValueChanged.RemoveListener(SetRotationRandomisation);
		scaleMinSlider.onValueChanged.RemoveListener(SetScaleMinRandomisation);
		scaleMaxSlider.onValueChanged.RemoveListener(SetScaleMaxRandomisation);
		hueSlider.onValueChanged.RemoveListener(SetHueRandomisation);
		satSlider.onValueChanged.RemoveListener(SetSatRandomisation);
		briSlider.onValueChanged.RemoveListener(SetBriRandomisation);
	}
}
