/*
 * Mirrors stored accessibility and input settings into the panel's controls on Start, and pushes
 * edits from those controls back into the settings classes. The dyslexic-font and fade-effect
 * choices are also written to the config file, while UI size, middle-mouse mode and the two input
 * values go to their own settings classes. Every optional control except the font toggle and
 * UI-size dropdown is null-checked, so a panel built without them still loads.
 */
using UnityEngine;

public class AccessibilitySettingsPanel : MonoBehaviour
{
    public DrasavoCheckbox dyslexicFontToggle;
    public DrasavoCheckbox selectionFadeEffectToggle;
    [SerializeField] DrasavoDropdown uiSizeOption;
    public DrasavoDropdown middleMouseOption;
    public DrasavoInputField doubleClickTiming;
    public DrasavoInputField clickDragThreshold;

    void Start()
    {
        dyslexicFontToggle.isOn = ConfigFileManager.GetVariable("DyslexicFont", false);

        if (selectionFadeEffectToggle != null)
        {
            selectionFadeEffectToggle.isOn = ConfigFileManager.GetVariable("SelectionFadeEffect", true);
        }
        
        uiSizeOption.value = UISettings.UISize;
        uiSizeOption.RefreshShownValue();

        if (doubleClickTiming != null)
        {
            // Shown with two decimals, e.g. a timing of 0.3 appears as "0.30".
            doubleClickTiming.text = InputManager.DoubleClickTiming.ToString("F2");
        }

        if (clickDragThreshold != null)
        {
            clickDragThreshold.text = InputManager.ClickDragThreshold.ToString();
        }

        if (middleMouseOption != null)
        {
            middleMouseOption.value = MapOptions.middleMouseMode;
        }
    }

    public void SetDyslexicFont(bool val)
    {
        UISettings.dyslexicFont = val;
        // RefreshUI runs so text already on screen picks up the new font choice.
        UISettings.RefreshUI();
        ConfigFileManager.SetConfigVariable("DyslexicFont", val);
    }

    public void SetUISize(int value)
    {
        UISettings.SetUISize(value);
    }

    public void SetDoubleClickTimingValue(string val)
    {
        // Unparsable text is ignored, and zero or negative times are dropped, leaving the previous
        // timing in place.
        if (!float.TryParse(val, out float clickTime)) return;
        if(clickTime > 0f) InputManager.SetDoubleClickTiming(clickTime);
    }

    public void SetSelectionFadeEffectValue(bool val)
    {
        UISettings.selectionFadeEffect = val;
        ConfigFileManager.SetConfigVariable("SelectionFadeEffect", val);
    }
    
    public void SetClickDragThreshold(string val)
    {
        // Same rule as the timing: non-integer text and values below 1 are ignored.
        if (!int.TryParse(val, out var dragThreshold)) return;
        if(dragThreshold > 0) InputManager.SetClickDragThreshold(dragThreshold);
    }

    public void SetMiddleMouseMode(int val)
    {
        MapOptions.SetMiddleMouseMode(val);
    }
}
