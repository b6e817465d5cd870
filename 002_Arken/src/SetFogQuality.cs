/*
 * Shows the stored fog quality on this object's slider and makes the slider interactive only while
 * fog is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetFogQuality : MonoBehaviour
{
    Slider mySlider;

    void Start()
    {
        mySlider = GetComponent<Slider>();
        mySlider.value = FogOfWarOptions.fogOfWarQuality;
        // Interactivity changes only when OnFogEnabled fires; Start does not set it from the
        // current fog state.
        FogOfWarOptions.OnFogEnabled += SetInteractive;
    }

    void OnDestroy()
    {
        FogOfWarOptions.OnFogEnabled -= SetInteractive;
    }

    void SetInteractive(bool enable)
    {
        mySlider.interactable = enable;
    }
}
