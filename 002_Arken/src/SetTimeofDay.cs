/*
 * Keeps a 0–24 hour slider and its text field in step with AmbientLight's time of day, which is a
 * 0–1 fraction.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTimeOfDay : MonoBehaviour
{
    public DrasavoSlider todSlider;
    public DrasavoInputField todSliderValue;


    private void OnEnable()
    {
        // Example: a time of day of 0.5 shows as 12 on the slider.
        todSlider.value = AmbientLight.timeOfDay * 24f;
        todSlider.onValueChanged.AddListener(SetTime);

        AmbientLight.OnAmbientLightSliderUpdateRequired += UpdateSliderValue;
    }

    private void OnDisable()
    {
        // RemoveAllListeners drops every runtime listener on the slider, not only SetTime.
        todSlider.onValueChanged.RemoveAllListeners();

        AmbientLight.OnAmbientLightSliderUpdateRequired -= UpdateSliderValue;
    }

    public void SetTime(float val)
    {
        AmbientLight.SetTimeOfDay(val / 24f, true);
    }

    /// <summary>
    /// Writes the hours as text with two decimals (0.5 becomes "12.00"), with SetTime detached from
    /// the slider while it does so.
    /// </summary>
    void UpdateSliderValue(float val)
    {
        todSlider.onValueChanged.RemoveAllListeners();
        todSliderValue.text = (val * 24).ToString("F2");
        todSlider.onValueChanged.AddListener(SetTime);
    }
}
