/*
 * ScrollRect whose begin, drag and end handlers pass to the base class only while clickDragEnabled
 * is true, so pointer-drag scrolling is gated as a unit. Scroll-wheel handling is not overridden.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class ScrollRectOverride : ScrollRect {

    bool clickDragEnabled = true;
    #region Pointer Handling
    public override void OnDrag(PointerEventData eventData) {
        if (clickDragEnabled) {
            base.OnDrag(eventData);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData) {
        if (clickDragEnabled)
            base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData) {
        if (clickDragEnabled) {
            base.OnEndDrag(eventData);
        }
    }
    #endregion
}
