/*
 * Loads the SpacializeUIAudio config flag, which defaults to true, into a checkbox on enable, and
 * saves it whenever the handler is called.
 */
using UnityEngine;

public class SpacializeUIAudioToggle : MonoBehaviour
{
    public DrasavoCheckbox audioState;

    private void OnEnable()
    {
        audioState.isOn = ConfigFileManager.GetVariable("SpacializeUIAudio", true);
    }

    public void SetSpacializeUIaudio(bool val)
    {
        ConfigFileManager.SetConfigVariable("SpacializeUIAudio", val);
    }
}
