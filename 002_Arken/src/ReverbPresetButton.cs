/*
 * Passes its assigned built-in reverb preset to the reverb window when selected.
 */
using UnityEngine;

public class ReverbPresetButton : MonoBehaviour
{
    public AudioReverbPreset preset;

    public ReverbWindowUI reverbWindow;

    public void Select() { reverbWindow.SelectPredefinedPreset(preset); }
}
