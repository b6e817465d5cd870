/*
 * Converts a slider value in hours to a day fraction and sets the ambient time directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmbientLightSlider : MonoBehaviour
{
    public void SetTimeOfDay(float time)
    {
        // Passing true also switches off time cycling when the slider moves.
        AmbientLight.SetTimeOfDay(time / 24, true);
    }
}
