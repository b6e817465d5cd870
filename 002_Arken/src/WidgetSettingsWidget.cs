/*
 * Shows or hides all listed widget close buttons together. buttonsVisible starts false, so the
 * first call shows them.
 */
using System.Collections.Generic;
using UnityEngine;

public class WidgetSettingsWidget : MonoBehaviour
{
    public List<GameObject> widgetCloseButtons;
    bool buttonsVisible;

    public void ToggleCloseButtons()
    {
        buttonsVisible = !buttonsVisible;
        foreach (GameObject go in widgetCloseButtons)
        {
            go.SetActive(buttonsVisible);
        }
    }
}
