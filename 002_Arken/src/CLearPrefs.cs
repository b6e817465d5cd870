/*
 * Wipes every saved PlayerPrefs key as soon as this component wakes.
 */
using UnityEngine;

public class CLearPrefs : MonoBehaviour
{
    private void Awake()
    {
        PlayerPrefs.DeleteAll();
    }
}
