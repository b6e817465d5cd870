/*
 * Schedules a delayed layout rebuild on each enable; OnDisable clears the flag so the next enable
 * refreshes again.
 */
using UnityEngine;

public class RefreshLayoutOnAwake : MonoBehaviour {
    bool layoutRefreshed;
    void OnEnable()
    {
        if (!layoutRefreshed) {
            UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
            layoutRefreshed = true;
        }
    }
    void OnDisable() {
        layoutRefreshed = false;
    }
}
