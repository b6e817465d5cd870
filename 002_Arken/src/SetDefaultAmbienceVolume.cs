/*
 * Shows the saved default ambience volume on a slider (0.5 if unset) and stores changes in both
 * AmbiencePlayer and the config file.
 */
using UnityEngine;

public class SetDefaultAmbienceVolume : MonoBehaviour
{
    private void OnEnable()
    {
        GetComponent<DrasavoSlider>().value = ConfigFileManager.GetVariable("DefaultAmbienceVolume", 0.5f);
    }

    public void SetVolume(float val)
    {
        AmbiencePlayer._defaultAmbienceVolume = val;

        ConfigFileManager.SetConfigVariable("DefaultAmbienceVolume", val);
    }
}
