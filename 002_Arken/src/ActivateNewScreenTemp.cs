/*
 * Pressing T activates the second connected display and spawns an extended canvas prefab,
 * initialized for display index 1 under a fixed label.
 */
using System;
using UnityEngine;

public class ActivateNewScreenTemp : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            Display.displays[1].Activate();
            UnityEngine.Object.Instantiate<GameObject>(GameObjectReference.instance.extendedCanvas, null).GetComponent<ExtendedCanvas>().Initialize(new DisplayManager.ActiveDisplay(1, "Test display"));
        }
    }
}
