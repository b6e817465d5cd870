/*
 * A component whose Awake body is empty, so attaching it changes nothing at runtime.
 */
using UnityEngine;

public class HideIfNotWindows : MonoBehaviour
{
    void Awake()
    {

    }
}
