/*
 * At start, deactivates this object when the touch screen manager reports touch input as inactive.
 */
using UnityEngine;

public class HideIfNotTouchScreenActive : MonoBehaviour
{
    private void Start()
    {
        if (!TouchScreenManager.instance.touchScreenActive)
        {
            gameObject.SetActive(false);
        }
    }
}
