/*
 * Passes left-button pointer down, drag and up events from the UI event system to three
 * inspector-assigned UnityEvents, so a handle can drive drag callbacks. When middle mouse mode is
 * 2, a middle click toggles a simulated press: Update fires the drag event every frame until
 * another middle click or a left click ends it with the up event. A TooltipTextObject on the same
 * object, if present, is disabled on any press and re-enabled on any release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[System.Serializable] 
    public class UnityVoidEvent : UnityEvent { }

public class MapTransformHandle : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler 
{
    // This represents the one method you  want to call at the time the user clicks your game object - like clicking a button.
    public UnityVoidEvent OnDragEvent;
    public UnityVoidEvent OnPointerUpEvent;
    public UnityVoidEvent OnPointerDownEvent;

    /// <summary>
    /// True while a middle-click toggle is holding a simulated press; only mode 2 sets it.
    /// </summary>
    private bool simulateMouseDown = false;

    private void Update()
    {
        if (simulateMouseDown)
        {
            OnDragEvent.Invoke();
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnDragEvent.Invoke();
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A left press during a simulated hold ends that hold with the up event instead of
            // starting a new press.
            if (simulateMouseDown) OnPointerUpEvent.Invoke();
            else OnPointerDownEvent.Invoke();

            simulateMouseDown = false;
        }

        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            switch (MapOptions.middleMouseMode)
            {
                case 2:
                    // Each middle click flips the state, so the first click sends down and the
                    // next sends up.
                    simulateMouseDown = !simulateMouseDown;

                    if (simulateMouseDown) OnPointerDownEvent.Invoke();
                    else OnPointerUpEvent.Invoke();
                    break;

                case 1:
                case 0:
                default: 
                    // Other modes drop any simulated hold without sending the up event.
                    simulateMouseDown = false; break;
            }
        }

        if (GetComponent<TooltipTextObject>() != null)
        {
            GetComponent<TooltipTextObject>().enabled = false;
        }
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnPointerUpEvent.Invoke();
        }

        if (GetComponent<TooltipTextObject>() != null)
        {
            GetComponent<TooltipTextObject>().enabled = true;
        }
    }
}
