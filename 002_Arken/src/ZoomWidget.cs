/*
 * Shows the main camera's zoom as a percentage, refreshed on enable and on each
 * MapMovement.OnMapZoomed while enabled.
 */
using UnityEngine;
using TMPro;

public class ZoomWidget : MonoBehaviour
{
    public DrasavoText currentZoomLevelText;

    private void OnEnable()
    {
        MapMovement.OnMapZoomed += UpdateZoomLevel;

        UpdateZoomLevel();
    }

    private void OnDisable()
    {
        MapMovement.OnMapZoomed -= UpdateZoomLevel;
    }

    private void UpdateZoomLevel()
    {
        // Zoom is 2000 divided by the orthographic size: size 400 gives 5.00% and size 20 gives
        // 100%. Values under 10 keep two decimals; larger ones are floored to whole numbers.
        float zL = (2000 / CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize);
        if(zL < 10f)
        {
            currentZoomLevelText.Text = $"{zL:F2}%";
        }
        else
        {
            currentZoomLevelText.Text = $"{Mathf.FloorToInt(zL)}%";
        }
    }
}
