/*
 * Shows numeric map options in an input field or slider at Start, chosen by myOption, and parses
 * edited text back into MapOptions. Each setter parses its own string; text that fails to parse is
 * ignored, except for the autosave timer, which resets the field to 5. Parsing uses the current
 * culture, so the decimal separator follows system settings.
 */
using System;
using UnityEngine;

public class SetMapOptionFloat : MonoBehaviour
{
    public string myOption;
    
    void Start() 
    {
        switch(myOption)
        {
            case "AutosaveTimer":
                GetComponent<TMPro.TMP_InputField>().text = MapOptions.autosaveTimer.ToString();
                break;
            case "CustomMoveAmount":
                GetComponent<TMPro.TMP_InputField>().text = MapOptions.customMoveValue.ToString();
                break;
            case "WASDMoveSpeed":
                GetComponent<TMPro.TMP_InputField>().text = MapOptions.wasdMoveSpeed.ToString();
                break;
            case "LinePlacementWidth":
                // The shown value is the configured width divided by 2.56; with no stored setting
                // the 0.48 fallback appears as 0.1875.
                GetComponent<TMPro.TMP_InputField>().text = (ConfigFileManager.GetVariable("DefaultLinePlacementWidth", 0.48f)/2.56f).ToString();
                break;
            case "PingSize":
                GetComponent<TMPro.TMP_InputField>().text = MapOptions.pingSize.ToString();
                break;
            case "QuickMenuVisibleOptions":
                // This case uses DrasavoInputField and the next a DrasavoSlider, so the component
                // on the object must match the option.
                GetComponent<DrasavoInputField>().text = MapOptions.noOfQuickMenuVisiblebyDefault.ToString();
                break;
            case "UpperLevelShadowStrength":
                GetComponent<DrasavoSlider>().value = MapOptions.upperLevelShadowStregth;
                break;
        }
    }

    public void SetAutosaveTimer(string value)
    {
        int time = 5;
        // Unparseable text or a value of zero or less puts "5" back in the field and returns
        // without calling MapOptions, so the stored timer keeps its previous value.
        if(!Int32.TryParse(value, out time))
        {
            GetComponent<TMPro.TMP_InputField>().text = "5";
            return;
        }
        if(time <= 0)
        {
            time = 5;
            GetComponent<TMPro.TMP_InputField>().text = "5";
            return;
        }

        MapOptions.SetAutosaveTimer(time);
    }

    public void SetCustomMoveValue(string value)
    {
        float newValue = MapOptions.customMoveValue;
        // On failure nothing is written and the field keeps the rejected text; any parsed number,
        // negative included, is forwarded.
        if(Single.TryParse(value, out newValue))
        {
            MapOptions.SetCustomMoveValue(newValue);
        }
    }

    public void SetWASDMoveSpeed(string value)
    {
        float newValue = MapOptions.wasdMoveSpeed;
        if(Single.TryParse(value, out newValue))
        {
            MapOptions.SetWASDMoveValue(newValue);
        }
    }

    public void SetDefaultLinePlacementWidth(string value)
    {
        float newValue;
        if(Single.TryParse(value, out newValue))
        {
            MapOptions.SetDefaultLineWidth(newValue);
        }
    }

    public void SetPingSize(string value)
    {
        float newValue;
        if(Single.TryParse(value, out newValue))
        {
            MapOptions.SetPingSize(newValue);
        }
    }

    public void SetQuickMenuVisibleOptions(string value)
    {
        int newValue;
        if(Int32.TryParse(value, out newValue))
        {
            MapOptions.SetQuickMenuVisibleOptions(newValue);
        }
    }

    public void SetUpperShadowStrength(float value)
    {
        MapOptions.SetUpperLevelShadowStrength(value);
    }
}
