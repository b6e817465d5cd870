/*
 * Binds one checkbox to the on/off state of the UI sound named by uiSoundName, reading it on each
 * enable and writing it on every checkbox change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class AudioSettingsUIToggle : MonoBehaviour
{
    public string uiSoundName;
    public DrasavoCheckbox audioState;
    
    void Awake()
    {
        audioState.onValueChanged.AddListener(SetUISoundActive);
    }
    
    void OnEnable()
    {
        audioState.isOn = UISoundManager.SoundActive(uiSoundName);
    }

    public void SetUISoundActive(bool val)
    {
        UISoundManager.SetSoundActive(uiSoundName, val);
    }
    
}
