/*
 * Sets a static flag while any instance is being dragged, so other code can read StopPanning.
 * During a drag the flag takes the dragged object's dontPanWhenSelected value, and it clears when
 * any drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorOnUI : MonoBehaviour, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Shared by all instances, so the most recent drag event from any of them decides the value.
    /// </summary>
    private static bool stopPanning = false;
    public static GameObject thisObj;
    public bool log = false;
    private Canvas myCanvas;

    public bool dontPanWhenSelected = true;

    public static void SetCursorState(bool isInUI)
    {
    }

    public static bool StopPanning
    {
        get
        {
            return stopPanning;
        }
    }


    public void OnDrag(PointerEventData eventData)
    {
        stopPanning = dontPanWhenSelected;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        stopPanning = false;
    }
}
