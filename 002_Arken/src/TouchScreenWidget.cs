/*
 * Switches on the touch notification when touch clients have been discovered but none is
 * connected. It checks once on enable and again on every client-list update while enabled.
 */
using UnityEngine;

public class TouchScreenWidget : MonoBehaviour
{
    public GameObject touchNotification;

    private void OnEnable()
    {
        UpdateNotificationState();

        TouchClientConnectionManager.OnTouchClientListUpdated += UpdateNotificationState;
    }

    private void OnDisable()
    {
        TouchClientConnectionManager.OnTouchClientListUpdated -= UpdateNotificationState;
    }

    private void UpdateNotificationState()
    {
        if (TouchClientConnectionManager.DiscoveredTouchClients.Count > 0 && TouchClientConnectionManager.ConnectedTouchClient == null)
        {
            touchNotification.SetActive(true);
        }
    }
}
