/*
 * Logs a message each time this component or its object is disabled.
 */
using UnityEngine;

public class DisabledTest : MonoBehaviour
{
    private void OnDisable()
    {
        Debug.Log("Disabled!");
    }
}
