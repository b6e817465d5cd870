using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AmbienceOptionButton manages the options' value sliders that can be changed included reverb
/// </summary>
public class AmbienceOptionButton : MonoBehaviour
{
    public ArkenText optionText;
    public ArkenSlider valueSlider;
    public GameObject editButton;

    public GameObject percentageText;
    public GameObject removeEffectButton;

    // Unlike the player, the AmbienceOptionButton does not edit the values of the tracks directly, but instead works through the AmbienceTrack
    AmbienceTrack myTrack;
    ContentItem myPreset;
    string myTrackName;

    /// <summary>
    /// Initiaalize this option button with any required details
    /// </summary>
    /// <param name="track">The AmbienceTrack this option pertains to</param>
    /// <param name="option">The name of option that this button manages</param>
    /// <param name="basePreset">The base preset this track it on (may or may not be the preset directly containing the track)</param>
    public void Initialize(AmbienceTrack track, string option, ContentItem basePreset)
    {
        myTrack = track;
        myTrackName = option;
        myPreset = basePreset;

        // Reverb only needs an edit button to launch the window(s) required to set everything up, since it is a complicated affair
        editButton.SetActive(option == "Reverb" || option == "Timing");
        valueSlider.gameObject.SetActive(option != "Reverb" && option != "Timing"); // Similarly, it has no value slider, since that is a single value

        // Only Timing lacks a remove button; every other option, Reverb included, can be dropped
        // from the track.
        removeEffectButton.gameObject.SetActive(option != "Timing"); // Timing isn't a variance option

        optionText.Text = myTrackName;

        // Some options need to be customised slightly - use this method to do so
        CustomSliderMinMaxes(option);

        ShowPercentage(option);

        //Tell the value slider the current value
        valueSlider.value = myTrack.GetValueForOption(myTrackName, AmbiencePlayer.DefaultVarianceSettings[option]);

        // These subscriptions are undone in OnDestroy; the track can outlive this button, so
        // leaving them would keep a destroyed object receiving events.
        myTrack.OnOptionRemoved += OptionRemoved;
        myTrack.OnOptionChanged += UpdateSlider;
    }

    // Fixes the min max for panning, since it goes from left to right
    void CustomSliderMinMaxes(string option)
    {
        switch (option)
        {
            case "Panning":
                valueSlider.minValue = -1;
                valueSlider.maxValue = 1;
                return;
            case "Pitch":
                valueSlider.minValue = 0.1f;
                valueSlider.maxValue = 2f;
                return;
        }
    }

    void UpdateSlider()
    {
        // The current slider value is passed as the fallback, so if the option has just been
        // removed the slider keeps its position instead of jumping.
        valueSlider.value = myTrack.GetValueForOption(myTrackName, valueSlider.value);
    }

    void ShowPercentage(string option)
    {
        if(option == "Panning Variance" || option == "Pitch Variance" || 
            option == "Volume Variance" || option == "Timing Variance" || option == "Volume")
        {
            // Appended after the name is set, so the suffix shows once per Initialize; calling
            // Initialize twice would add it twice.
            optionText.Text += " %";
        }
    }

    /// <summary>
    /// Called by the value slider when its value has changed and sets tha value within the AmbienceTrack
    /// </summary>
    /// <param name="value">The change value</param>
    public void SetValue(float value)
    {
        // SetOptionValue raises OnOptionChanged, which calls UpdateSlider back on this button; the
        // value read back is the one just written, so it settles.
        myTrack.SetOptionValue(myTrackName, value);
    }

    /// <summary>
    /// Called when the remove effect button is pressed, and passes that request to the AmbienceTrack to process
    /// </summary>
    public void RemoveOption()
    {
        myTrack.RemoveOption(myTrackName);
    }

    /// <summary>
    /// For some options - currently the reverb - etiting in directly in the track is not available, hence this button is used which shows an editor window
    /// </summary>
    public void Edit()
    {
        if(myTrackName == "Reverb")
        {
            WindowManager.OpenWindow("Reverb Settings", "reverb settings");
            WindowManager.WindowObjectForName("Reverb Settings", "reverb settings").GetComponent<ReverbWindowUI>().Initialize(myPreset, myTrack);
        }
        else if (myTrackName == "Timing")
        {
            WindowManager.OpenWindow("Ambience Timing", "ambience timing");
            WindowManager.WindowObjectForName("Ambience Timing", "ambience timing").GetComponent<AmbienceTimingWindow>().Initialize(myPreset, myTrack);
        }
    }

    // Happens when the regiester for having this track change options has the option removed within another window (has use when editing the reverb)
    void OptionRemoved(string option)
    {
        // Every button on the same track receives this event, so each one checks that the removed
        // option is its own.
        if (option == myTrackName)
        {
            FilesManager.SaveFile(myPreset);
            // DestroyImmediate removes the row in the same frame, so a layout refresh run from the
            // same removal does not still count it.
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Called from the value slider onpointerup event, signalling that the value slider has finished with it being dragged
    /// </summary>
    public void DragEnded()
    {
        // Saving only when the drag ends avoids writing the file on every slider step.
        FilesManager.SaveFile(myPreset);
    }

    private void OnDestroy()
    {
        if (myTrack != null)
        {
            myTrack.OnOptionRemoved -= OptionRemoved;
            myTrack.OnOptionChanged -= UpdateSlider;
        }
    }
    
}
