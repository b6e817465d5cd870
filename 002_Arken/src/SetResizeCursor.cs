/*
 * Shows a resize cursor while the pointer hovers over or drags a handle, and resets the cursor on
 * exit, end of drag, disable or destroy. The shape comes from the configured cursor adjusted by
 * the handle's own z rotation, so a turned handle shows the arrow that matches its direction on
 * screen. The top-left diagonal cursor is always used as configured and never rotated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SetResizeCursor : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IDragHandler, IEndDragHandler
{
    public CursorManager.CursorHovering hoverCursor;

    public void OnDrag(PointerEventData eventData)
    {
        // Re-applied on every drag event, so the resize shape returns if a pointer-exit cleared it
        // while the drag was still going.
        CursorManager.SetCursor(hoverCursor == CursorManager.CursorHovering.ResizeableTopLeft ? CursorManager.CursorHovering.ResizeableTopLeft : GetCursorRotation());
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        CursorManager.SetCursor(hoverCursor == CursorManager.CursorHovering.ResizeableTopLeft ? CursorManager.CursorHovering.ResizeableTopLeft : GetCursorRotation());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }

    private void OnDestroy()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }

    /// <summary>
    /// Also cleared on disable and destroy, so the resize cursor does not outlive the handle that
    /// set it.
    /// </summary>
    private void OnDisable()
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }

    /// <summary>
    /// Buckets the z angle (0 to 360) into 45-degree sectors centred on multiples of 45; opposite
    /// sectors give the same cursor because a resize arrow points both ways. Example: z = 100 falls
    /// in (67.5, 112.5], so a horizontal handle reports the vertical cursor.
    /// </summary>
    private CursorManager.CursorHovering GetCursorRotation()
    {
        float z = transform.eulerAngles.z;

        if (z <= 22.5f) //0
            return hoverCursor;
        else if (z <= 67.5f) //45
            return RotatedPlus45Cursor;
        else if (z <= 112.5) //90
            return Rotated90Cursor;
        else if (z <= 157.5f) //-45
            return RotatedMinus45Cursor;
        else if (z <= 202.5f) //180
            return hoverCursor;
        else if (z <= 247.5f) 
            return RotatedPlus45Cursor;
        else if (z <= 292.5)
            return Rotated90Cursor;
        else if (z <= 337.5f)
            return RotatedMinus45Cursor;
        else
            return hoverCursor;
    }

    /// <summary>
    /// Used for z in (112.5, 157.5] and (292.5, 337.5]: horizontal becomes top-left, vertical
    /// becomes top-right, top-left becomes vertical and top-right becomes horizontal; any other
    /// cursor is returned unchanged.
    /// </summary>
    private CursorManager.CursorHovering RotatedMinus45Cursor
    {
        get
        {
            switch (hoverCursor)
            {
                case CursorManager.CursorHovering.ResizeableHorizontal:
                    return CursorManager.CursorHovering.ResizeableTopLeft;
                case CursorManager.CursorHovering.ResizeableVertical:
                    return CursorManager.CursorHovering.ResizeableTopRight;
                case CursorManager.CursorHovering.ResizeableTopLeft:
                    return CursorManager.CursorHovering.ResizeableVertical;
                case CursorManager.CursorHovering.ResizeableTopRight:
                    return CursorManager.CursorHovering.ResizeableHorizontal;
                default:
                    return hoverCursor;
            }
        }
    }

    /// <summary>
    /// Used for z in (22.5, 67.5] and (202.5, 247.5]; mirrors RotatedMinus45Cursor, so horizontal
    /// gives top-right and top-left gives horizontal.
    /// </summary>
    private CursorManager.CursorHovering RotatedPlus45Cursor
    {
        get
        {
            switch (hoverCursor)
            {
                case CursorManager.CursorHovering.ResizeableHorizontal:
                    return CursorManager.CursorHovering.ResizeableTopRight;
                case CursorManager.CursorHovering.ResizeableVertical:
                    return CursorManager.CursorHovering.ResizeableTopLeft;
                case CursorManager.CursorHovering.ResizeableTopLeft:
                    return CursorManager.CursorHovering.ResizeableHorizontal;
                case CursorManager.CursorHovering.ResizeableTopRight:
                    return CursorManager.CursorHovering.ResizeableVertical;
                default:
                    return hoverCursor;
            }
        }
    }

    /// <summary>
    /// Used near 90 and 270 degrees: swaps horizontal with vertical and one diagonal with the
    /// other.
    /// </summary>
    private CursorManager.CursorHovering Rotated90Cursor
    {
        get
        {
            switch (hoverCursor)
            {
                case CursorManager.CursorHovering.ResizeableHorizontal:
                    return CursorManager.CursorHovering.ResizeableVertical;
                case CursorManager.CursorHovering.ResizeableVertical:
                    return CursorManager.CursorHovering.ResizeableHorizontal;
                case CursorManager.CursorHovering.ResizeableTopLeft:
                    return CursorManager.CursorHovering.ResizeableTopRight;
                case CursorManager.CursorHovering.ResizeableTopRight:
                    return CursorManager.CursorHovering.ResizeableTopLeft;
                default:
                    return hoverCursor;
            }
        }
    }


}
