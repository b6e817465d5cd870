/*
 * Requests a one-frame-delayed layout rebuild of this RectTransform on every enable.
 */
using UnityEngine;

public class RefreshUIOnEnable : MonoBehaviour {
    void OnEnable() {
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }
}
