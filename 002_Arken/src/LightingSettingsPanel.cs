/*
 * Shows the saved lighting quality in a dropdown and forwards later dropdown changes to
 * MapOptions.SetLightingQuality.
 */
using UnityEngine;


public class LightingSettingsPanel : MonoBehaviour
{
    public DrasavoDropdown lightingQualityDropdown;

    void Start()
    {
        Unsubscribe();
        // The listener is detached while the saved value (default 1) is assigned, so loading it
        // does not call SetLightingQuality.
        lightingQualityDropdown.value = ConfigFileManager.GetVariable("LightingQuality", 1);
        Resubscribe();
    }

    void Unsubscribe()
    {
        lightingQualityDropdown.onValueChanged.RemoveListener(SetLightingQuality);
    }

    void Resubscribe()
    {
        lightingQualityDropdown.onValueChanged.AddListener(SetLightingQuality);
    }

    public void SetLightingQuality(int val)
    {
        MapOptions.SetLightingQuality(val);
    }
}
