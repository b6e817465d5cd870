/*
 * Toggles the linked window between fullscreen and windowed on a left-button double click; other
 * buttons and click counts are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DoubleClickWindowHeader : MonoBehaviour, IPointerClickHandler
{
    public ArkenWindowUI window;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (eventData.clickCount == 2)
            {
                window.ToggleWindowFullScreen();
            }
        }
    }
}
