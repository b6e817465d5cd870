/*
 * Ties a rotation slider to RotateMap, starting the slider from the main camera's current z
 * rotation.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapRotationPanel : MonoBehaviour
{
    public RotateMap r;
    public DrasavoSlider mapRotationSlider;

    private void OnEnable()
    {
        SetCorrectValues();
    }

    void SetCorrectValues()
    {
        // The camera turns the opposite way to the map; e.g. z of 90 gives 270, and z of 0 gives
        // 360 % 360 = 0.
        mapRotationSlider.value = (360 - CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.eulerAngles.z) % 360f;
    }

    public void SetMapRotation(float value)
    {
        r.SetMapRotation(value);
    }

    public void ResetMapRotation()
    {
        r.ResetToNorth();
    }
}
