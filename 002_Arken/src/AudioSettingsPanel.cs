/*
 * Loads the saved UI and music volumes into two sliders when the panel starts, then hooks up their
 * change events so that UI slider moves go straight to the UI sound manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Quavobex;
using Quavobex.UI;

public class AudioSettingsPanel : MonoBehaviour
{
    public ArkenSlider UIVolumeSlider;
    public ArkenSlider musicVolumeSlider;

    void Start()
    {
        // If the config has no entry, the UI volume defaults to 1 and the music volume to 0.5. The
        // values are set before the listeners are added, so seeding them does not run the setters.
        UIVolumeSlider.value = ConfigFileManager.GetVariable("UIVolume", 1f);
        musicVolumeSlider.value = ConfigFileManager.GetVariable("MusicVolume", 0.5f);

        UIVolumeSlider.onValueChanged.AddListener(SetUIVolume);
        musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
    }

    public void SetUIVolume(float volume)
    {
        UISoundManager.SetVolume(volume);
    }

    public void SetMusicVolume(float volume)
    {

    }
}
