/*
 * Panel for global widget settings. On enable it loads the show-names flag and holder height from
 * the config, using the same defaults WidgetManager uses, and ToggleWidgetNames applies the names
 * choice through WidgetManager and saves it.
 */
using UnityEngine;

public class WidgetSettingsPanel : MonoBehaviour
{
    public DrasavoCheckbox showWidgetNamesToggle;
    public DrasavoSlider widgetHeightSlider;

    private void OnEnable()
    {
        showWidgetNamesToggle.isOn = ConfigFileManager.GetVariable("ShowWidgetNames", true);
        widgetHeightSlider.value = ConfigFileManager.GetVariable("WidgetHolderHeight", 0.75f);
    }

    public void ToggleWidgetNames(bool val)
    {
        if (val)
        {
            WidgetManager.instance.EnableNames();
        }
        else
        {
            WidgetManager.instance.DisableNames();
        }
        ConfigFileManager.SetConfigVariable("ShowWidgetNames", val);
    }
}
