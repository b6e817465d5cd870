using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Forwards drag and end-drag pointer callbacks to two UnityEvents assigned in the inspector,
/// skipping either one that is null.
/// </summary>
public class DragEventHolder : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public UnityEvent dragEvent, endDragEvent;

    public void OnDrag(PointerEventData eventData)
    {
        if(dragEvent != null)
        {
            dragEvent.Invoke();
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (endDragEvent != null)
        {
            endDragEvent.Invoke();
        }
    }

}
