/*
 * Settings row for the widget named by myWidgetName. On enable it shows the name, sets the
 * checkbox from the widget's current active state and sets the colour selector from the saved
 * colour. Toggling the checkbox or choosing a colour applies the change to the widget through
 * WidgetManager.instance and saves it to the config under the same keys WidgetManager reads.
 */
using UnityEngine;
using TMPro;

public class WidgetSettingsBlock : MonoBehaviour
{
    public string myWidgetName;
    public DrasavoCheckbox widgetActiveToggle;
    public DrasavoColourSelector myColourSelector;

    private void Start()
    {
        // Added in Start, so the listener is registered once for the object's lifetime.
        widgetActiveToggle.onValueChanged.AddListener(SetWidgetActive);
    }

    private void OnEnable()
    {
        GetComponent<DrasavoText>().Text = myWidgetName;
        widgetActiveToggle.isOn = WidgetManager.instance.GetWidget(myWidgetName).activeSelf;

        myColourSelector.ExternalSetColour(ConfigFileManager.GetVariable("WidgetColour-" + myWidgetName, WidgetManager.instance.defaultColour));
    }

    public void SetWidgetActive(bool val)
    {
        WidgetManager.instance.GetWidget(myWidgetName).SetActive(val);
        ConfigFileManager.SetConfigVariable("WidgetActive-" + myWidgetName, val);
    }

    public void SetWidgetColourExternal()
    {
        // Opens the selector with SetWidgetColour as the callback, passing the current colour and
        // the default colour.
        myColourSelector.SelectColour(SetWidgetColour, myColourSelector.CurrentColor, WidgetManager.instance.defaultColour);
    }

    /// <summary>
    /// Updates the selector, the widget image and the saved config together; ResetWidgetColour
    /// reuses it with defaultColour.
    /// </summary>
    private void SetWidgetColour(Color c)
    {
        myColourSelector.ExternalSetColour(c);
        WidgetManager.instance.GetWidget(myWidgetName).GetComponent<DrasavoUIImage>().color = c;
        ConfigFileManager.SetConfigVariable("WidgetColour-" + myWidgetName, c);
    }

    public void ResetWidgetColour()
    {
        SetWidgetColour(WidgetManager.instance.defaultColour);
    }
}
