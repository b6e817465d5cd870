/*
 * Forwards pointer-down and click events on this object to callbacks registered by another script,
 * optionally limited to one mouse button. Each subscribe method replaces the stored callback
 * rather than adding to it, so only the last registrant is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PassClickToOther : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    /// <summary>If true, this component will only respond to left clicks.</summary>
    public bool leftClickOnly;
    /// <summary>If true, this component will only respond to right clicks.</summary>
    public bool rightClickOnly;

    private System.Action<PointerEventData> parentMouseDownEvent;
    private System.Action<PointerEventData> parentClickEvent;

    public void MouseDownSubscribe(System.Action<PointerEventData> e)
    {
        parentMouseDownEvent = e;
    }

    public void MouseClickSubscribe(System.Action<PointerEventData> e)
    {
        parentClickEvent = e;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // With both leftClickOnly and rightClickOnly set, every button fails one of the two checks
        // and nothing is forwarded.
        if (leftClickOnly && eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (rightClickOnly && eventData.button != PointerEventData.InputButton.Right)
        {
            return;
        }
        if (parentMouseDownEvent != null)
        {
            parentMouseDownEvent(eventData);
        }
    }

    /// <summary>
    /// Applies the same button filtering as OnPointerDown before calling the click callback.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (leftClickOnly && eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (rightClickOnly && eventData.button != PointerEventData.InputButton.Right)
        {
            return;
        }
        if (parentClickEvent != null)
        {
            parentClickEvent(eventData);
        }
    }
}
