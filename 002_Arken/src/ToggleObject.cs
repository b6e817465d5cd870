/*
 * Flips the target's own active flag. activeSelf ignores its parents, so the toggle works while a
 * parent is hidden.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ToggleObject : MonoBehaviour
{
    public GameObject toggleObj;

    public void Toggle()
    {
        toggleObj.SetActive(!toggleObj.activeSelf);
    }
}
