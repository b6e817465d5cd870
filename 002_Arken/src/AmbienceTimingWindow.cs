/*
 * Edits a track's play timing: how often it plays, how many times, and in which unit. Initialize
 * fills the inputs and the dropdown with loading set. Edits made while loading update the track
 * but skip saving. Once loading ends, each valid edit also saves the preset file.
 */
using UnityEngine;

public class AmbienceTimingWindow : MonoBehaviour
{
    ContentItem ambiencePreset;
    AmbienceTrack myTrack;

    public ArkenInputField noOfTimesInput;
    public ArkenInputField timingInput;

    public ArkenDropdown timeUnitDropdown;
    bool loading;

    public void Initialize(ContentItem ambPreset, AmbienceTrack ambTrack)
    {
        // Set back to false once the fields are filled; until then the setters change the track
        // but do not write the file.
        loading = true;
        ambiencePreset = ambPreset;
        myTrack = ambTrack;

        timingInput.text = ambTrack.Timing.ToString();
        noOfTimesInput.text = ambTrack.NoOfTimes.ToString();

        SetDropdownValue();
        loading = false;

        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }

    void SetDropdownValue()
    {
        // Index 0 is seconds, 1 minutes, 2 hours, matching SetTimeInterval; any other unit is
        // shown as seconds.
        switch (myTrack.TimeUnit)
        {
            case UnitConversion.TimeUnit.second:
                timeUnitDropdown.value = 0;
                break;
            case UnitConversion.TimeUnit.minute:
                timeUnitDropdown.value = 1;
                break;
            case UnitConversion.TimeUnit.hour:
                timeUnitDropdown.value = 2;
                break;
            default:
                timeUnitDropdown.value = 0;
                break;
        }
        timeUnitDropdown.RefreshShownValue();
    }

    public void SetTiming(string value)
    {
        int newValue;
        // Text that is not an integer, such as "1.5" or an empty field, is ignored: the track
        // keeps its value and nothing is saved.
        if (!int.TryParse(value, out newValue))
            return;
        myTrack.SetTiming(newValue);
        if(!loading)
            FilesManager.SaveFile(ambiencePreset);
    }

    public void SetNoOfTimePlay(string value)
    {
        int newValue;
        if (!int.TryParse(value, out newValue))
            return;
        myTrack.SetNoOfTimes(newValue);
        if (!loading)
            FilesManager.SaveFile(ambiencePreset);
    }

    public void SetTimeInterval(int dropdownValue)
    {
        switch (dropdownValue)
        {
            case 0:
                myTrack.SetTimeUnit(UnitConversion.TimeUnit.second);
                break;
            case 1:
                myTrack.SetTimeUnit(UnitConversion.TimeUnit.minute);
                break;
            case 2:
                myTrack.SetTimeUnit(UnitConversion.TimeUnit.hour);
                break;
            // An index outside 0 to 2 falls back to seconds.
            default:
                myTrack.SetTimeUnit(UnitConversion.TimeUnit.second);
                break;
        }

        if (!loading)
            FilesManager.SaveFile(ambiencePreset);
    }
}
