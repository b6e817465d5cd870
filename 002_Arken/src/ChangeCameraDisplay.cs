/*
 * Keeps this camera's target display matched to targetCam's whenever DisplayManager reports a
 * display change, unsubscribing on destroy.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ChangeCameraDisplay : MonoBehaviour
{
    public Camera targetCam;

    void Start()
    {
        DisplayManager.OnDisplayUpdated += UpdateTargetDisplay;
    }

    void OnDestroy()
    {
        DisplayManager.OnDisplayUpdated -= UpdateTargetDisplay;
    }

    void UpdateTargetDisplay()
    {
        GetComponent<Camera>().targetDisplay = targetCam.targetDisplay;
    }
}
