/*
 * After scene index 2 loads, polls DisplayManager.ScreenResolution every quarter second until the
 * object is disabled or destroyed. It calls UISettings.RefreshUI whenever the resolution differs
 * from the last value seen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResolutionTest : MonoBehaviour {

    /// <summary>
    /// Both start at 0, so the first check after loading refreshes unless the resolution reads as
    /// zero.
    /// </summary>
    float xRes;
    float yRes;

    void OnLevelWasLoaded(int level)
    {
        if (level == 2)
        {
            StartCoroutine(TestResolution());
        }
    }

    IEnumerator TestResolution()
    {
        const float WaitTimeBetweenTests = 0.25f;

        while (true)
        {
            yield return new WaitForSeconds(WaitTimeBetweenTests);

            var newRes = DisplayManager.ScreenResolution;
            if (xRes != DisplayManager.ScreenResolution.x ||
                yRes != DisplayManager.ScreenResolution.y)
            {
                UISettings.RefreshUI();
                xRes = newRes.x;
                yRes = newRes.y;
            }
        }
    }
}
