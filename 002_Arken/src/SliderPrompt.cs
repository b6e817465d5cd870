/*
 * Slider popup that reports each value through OnSliderChanged to the caller's method and closes
 * on right click or Enter. Initialize sets the range and value, configures the displayed value
 * scale, then focuses the value's input field.
 */
using System.Collections;
using TMPro;
using UnityEngine;
public class SliderPrompt : MonoBehaviour {
    public DrasavoText promptText;
    public DrasavoSlider slider;
    public SliderUIValue sliderValue;
    public event FloatEvent OnSliderChanged;
    public void Initialize(string value, System.Action<float> resultMethod, float minVal, float maxVal,float currentVal,float sliderValueScale, bool showDecimals) {
        transform.localPosition = Vector2.zero;
        promptText.Text = value;
        slider.minValue = minVal;
        slider.maxValue = maxVal;
        slider.value = currentVal;
        sliderValue.multiplier = sliderValueScale;
        sliderValue.showDecimals = showDecimals;
        sliderValue.Refresh();
        // Whole-number snapping applies only to unscaled integer display; e.g. a scale of 100, or
        // showDecimals, keeps continuous values.
        if (sliderValueScale == 1 && !showDecimals)
        {
            slider.wholeNumbers = true;
        }
        sliderValue.GetComponent<DrasavoInputField>().Select();
        InputManager.OnRightClick += Close;
        InputManager.OnEnter += Close;
        if (resultMethod != null) {
            OnSliderChanged += resultMethod.Invoke;
        }
    }
    public void  SetSliderValue(float value) {
        if(OnSliderChanged != null) {
            OnSliderChanged(value);
        }
    }
    public void Close() {
        // Unsubscribing first means a second right click or Enter before destruction does not
        // start another close.
        InputManager.OnRightClick -= Close;
        InputManager.OnEnter -= Close;
        StartCoroutine(DestroyAfterOneFrame());
    }
    IEnumerator DestroyAfterOneFrame() {
        yield return null;
        Destroy(this.gameObject);
    }
}
