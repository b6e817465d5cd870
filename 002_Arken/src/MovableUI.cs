/*
 * Lets a UI element be dragged by the pointer, moving baseTransform, which defaults to this
 * transform. With the left button, pointer down calls SetMouseOffset, drag calls DragUI and
 * pointer up calls ClearMouseOffset. With the middle button and middleMouseMode 2, one press
 * starts a sticky drag that Update drives every frame, and the next left or middle press ends it.
 * OutOfBoundsOffset computes the shift that pushes the element back inside its display. It is
 * applied when the UI size changes and on every frame of a primaryScreenOnly drag. Subclasses
 * extend the three virtual steps.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MovableUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /// <summary>
    /// The gap between baseTransform and the relative mouse position at pickup. DragUI adds it back
    /// so the grab point stays under the cursor.
    /// </summary>
    protected Vector3 mouseOffset;
    public Transform baseTransform;
    /// <summary>
    /// Set on release to the local distance moved since pickup.
    /// </summary>
    protected float dragDistance;
    private Vector2 dragStartPos;
    private Vector3 dragStartScale;
    /// <summary>
    /// Gates both DragUI and the release work. It stays false when pickup is refused because the
    /// window is full screen.
    /// </summary>
    protected bool pickedUp = false;
    public Transform outsideScreenCheckTransform;
    /// <summary>
    /// True during a middle-button sticky drag. While it is set, Update moves the element without
    /// any pointer drag events.
    /// </summary>
    protected bool simulateMouseDown;
    public bool moveToOtherScreens = true;

    private EventTrigger myTrigger;

    private LayoutElement layout;

    public bool primaryScreenOnly = false;
    //Positions to persist
    [SerializeField]
    protected int screen;
    private void Start()
    {
        myTrigger = GetComponent<EventTrigger>();
        // Applies the out-of-bounds correction once at startup. The argument is ignored by
        // UIRefreshed.
        UIRefreshed(1);
    }

    private void OnEnable()
    {
        // The subscription is added in OnEnable and removed in both OnDisable and OnDestroy, so a
        // disabled element ignores UI size changes.
        UISettings.OnUISizeChanged += UIRefreshed;
    }


    private void OnDestroy()
    {
        UISettings.OnUISizeChanged -= UIRefreshed;
    }


    private void OnDisable()
    {
        UISettings.OnUISizeChanged -= UIRefreshed;
    }

    void Update()
    {
        if (simulateMouseDown)
        {
            DragUI();

            if (myTrigger != null)
            {
                // Forwards a synthetic drag to any EventTrigger, so its listeners also see the
                // sticky middle-button drag.
                myTrigger.OnDrag(InputManager.PointerData());
            }
        }
    }

    /// <summary>
    /// Begins a drag. A DrasavoWindowUI header is recoloured to the selected colour and set to
    /// ignore UI colours until release. A full-screen window leaves pickedUp false, so DragUI and
    /// ClearMouseOffset do nothing for it.
    /// </summary>
    public virtual void SetMouseOffset()
    {
        if (baseTransform == null)
        {
            baseTransform = transform;
        }

        var architect = baseTransform.GetComponent<DrasavoWindowUI>();
        if (architect != null)
        {
            if (architect.headerText != null)
            {
                architect.headerText.ignoreUIColours = true;
                architect.headerText.color = UISettings.UISelectedColor;

                if (architect.headerIcon != null)
                {
                    architect.headerIcon.color = UISettings.UISelectedColor;
                }
            }
            if (architect.Window != null)
            {
                if (architect.Window.IsFullScreen)
                {
                    pickedUp = false;
                    return;
                }
            }
        }
        pickedUp = true;
        // The offset is measured against MousePositionRelative, the same value DragUI adds it back
        // to.
        mouseOffset = baseTransform.position - InputManager.MousePositionRelative;
        dragStartPos = baseTransform.localPosition;
        // Records the pickup display and scale, so DragUI can detect a move to another screen and
        // restore the scale after reparenting.
        screen = InputManager.MouseScreen;
        dragStartScale = baseTransform.localScale;
    }

    /// <summary>
    /// Shifts the element back inside the display after a UI size change, then reports the new
    /// local position to its window.
    /// </summary>
    private void UIRefreshed(float i)
    {
        if (baseTransform == null)
        {
            baseTransform = transform;
        }
        baseTransform.position += (Vector3)OutOfBoundsOffset;
        if (baseTransform.GetComponent<DrasavoWindowUI>() != null)
            baseTransform.GetComponent<DrasavoWindowUI>().SetWindowPosition(baseTransform.localPosition);
    }

    /// <summary>
    /// Builds a rect from the world corners, where corner 0 is bottom-left and corner 2 is
    /// top-right, and returns the shift that brings it back inside the display. The margin is 100 ×
    /// UIPercentage. For example, with UIPercentage 1, a map loaded, screen 0 and xMin 40, X
    /// becomes −40 + 100 = 60, so the left edge lands at 100.
    /// </summary>
    private Vector2 OutOfBoundsOffset
    {
        get
        {
            RectTransform rect;
            if (outsideScreenCheckTransform != null)
            {
                rect = outsideScreenCheckTransform.GetComponent<RectTransform>();
            }
            else
            {
                rect = baseTransform.GetComponent<RectTransform>();
            }

            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // Create rect in screen space
            Rect screenRect = new Rect(corners[0], corners[2] - corners[0]);

            float transformX = 0;
            float transformY = 0;
            // The left edge keeps the margin only when a map is loaded; otherwise it only has to
            // stay above 0.
            if (((screenRect.xMin < (100 * UISettings.UIPercentage)) && MapManagerUpgrade.CurrentMap != null) || screenRect.xMin < 0)
            {
                transformX = -screenRect.xMin;
                if (MapManagerUpgrade.CurrentMap != null && screen == 0)
                {
                    transformX += (100 * UISettings.UIPercentage);
                }
            }
            // This assignment overwrites any left-edge result, so if both edges are out, the
            // right-edge correction wins.
            if (((screenRect.xMax > Display.displays[screen].renderingWidth - (100 * UISettings.UIPercentage)) && screen == 0) || screenRect.xMax > Display.displays[screen].renderingWidth)
            {
                transformX = Display.displays[screen].renderingWidth - screenRect.xMax;
                if (screen == 0)
                {
                    transformX -= (100 * UISettings.UIPercentage);
                }
            }
            // On screen 0 the bottom keeps a margin; on other screens it only has to stay above 0.
            if ((screenRect.yMin < (100 * UISettings.UIPercentage) && screen == 0) || screenRect.yMin < 0)
            {
                transformY = -screenRect.yMin;
                if (screen == 0)
                {
                    transformY = -screenRect.yMin + (100 * UISettings.UIPercentage);
                }
            }
            // The top edge has no margin. For example, with yMax 1100 on a 1080-high display, Y
            // becomes −20.
            if (screenRect.yMax > (Display.displays[screen].renderingHeight))
            {
                transformY = Display.displays[screen].renderingHeight - screenRect.yMax;
            }

            return new Vector2(transformX, transformY);
        }
    }

    public virtual void SetSelectedItem()
    {

    }

    /// <summary>
    /// While picked up, moves baseTransform with the pointer. On the first frame it adds a
    /// LayoutElement that ignores layout, so a parent layout group does not pull the element back;
    /// ClearMouseOffset removes it.
    /// </summary>
    public virtual void DragUI()
    {

        if (pickedUp)
        {
            if (layout == null)
            {
                baseTransform.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                layout = baseTransform.gameObject.GetComponent<LayoutElement>();
            }

            //We can hold this UI to drag it around
            //Set Screen
            if (!primaryScreenOnly || InputManager.MouseScreen == screen)
            {
                baseTransform.position = InputManager.MousePositionRelative + mouseOffset;
            }

            // When cross-screen moves are off, the absolute mouse position replaces the relative
            // one set above.
            if (!moveToOtherScreens && !primaryScreenOnly)
            {
                baseTransform.position = InputManager.MousePosition + mouseOffset;
            }

            if (primaryScreenOnly)
            {
                baseTransform.position += (Vector3)OutOfBoundsOffset;
            }

            // On crossing to another display, the element is reparented to the raycaster canvas
            // and its pickup local scale is restored, because SetParent keeps world scale by
            // default.
            if (InputManager.MouseScreen != screen && !primaryScreenOnly && moveToOtherScreens)
            {
                screen = InputManager.MouseScreen;
                baseTransform.SetParent(CanvasManager.CanvasRaycaster.transform);
                baseTransform.localScale = dragStartScale;
            }
        }
    }

    /// <summary>
    /// Ends a drag. It always clears simulateMouseDown and pickedUp, but the rest runs only when
    /// something was actually picked up.
    /// </summary>
    public virtual void ClearMouseOffset()
    {
        simulateMouseDown = false;
        if (pickedUp)
        {

            mouseOffset = Vector3.zero;
            Destroy(baseTransform.GetComponent<LayoutElement>());
            layout = null;
            dragDistance = Vector2.Distance(dragStartPos, baseTransform.localPosition);


            // Tests transform.position, not baseTransform, against a rect running from y 100 to
            // the display size plus 1. If the element is outside, it goes back to its pickup
            // position. If it never moved, it is centred instead: a 1920×1080 parent on a
            // 1920×1080 screen gives (0, 0).
            if (!new Rect(0, 100, Display.displays[screen].renderingWidth + 1, Display.displays[screen].renderingHeight + 1).Contains(transform.position))
            {
                if (dragStartPos == (Vector2)baseTransform.localPosition)
                {                    //If it's been reset to the global default, put it in the middle of its canvas since otherwise it's out of bounds.
                    baseTransform.localPosition = new Vector3((transform.parent as RectTransform).sizeDelta.x / 2 - Screen.width / 2, (transform.parent as RectTransform).sizeDelta.y / 2 - Screen.height / 2);
                }
                else
                {
                    baseTransform.localPosition = dragStartPos;
                }
            }
            // Restores the header colours changed in SetMouseOffset and stores the final position
            // in the window.
            if (baseTransform.GetComponent<DrasavoWindowUI>() != null)
            {
                var architect = baseTransform.GetComponent<DrasavoWindowUI>();
                if (architect.headerText != null)
                {
                    architect.headerText.ignoreUIColours = false;
                    architect.headerText.color = UISettings.UIDarkColor;

                    if (architect.headerIcon != null)
                    {
                        architect.headerIcon.color = UISettings.UIDarkColor;
                    }
                }
                if (baseTransform.GetComponent<DrasavoWindowUI>().Window != null)
                {
                    baseTransform.GetComponent<DrasavoWindowUI>().SetWindowPosition(baseTransform.localPosition);
                    Debug.Log("Base transform: " + baseTransform.gameObject.name);
                    Debug.Log("Setting window position: " + baseTransform.localPosition.ToString());

                }
            }
        }

        pickedUp = false;
    }

    /// <summary>
    /// A left press during a sticky drag ends that drag; otherwise it starts a normal drag. A
    /// middle press toggles the sticky drag only in middleMouseMode 2, and in any other mode it
    /// just clears the flag.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (simulateMouseDown)
            {
                //We are already dragging and this is the mouse up
                ClearMouseOffset();
                if (myTrigger != null)
                {
                    myTrigger.OnPointerUp(InputManager.PointerData());
                }
            }
            else
            {
                SetMouseOffset();
            }
        }
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            if (MapOptions.middleMouseMode == 2)
            {
                if (!simulateMouseDown)
                {
                    SetMouseOffset();
                    simulateMouseDown = true;
                    if (myTrigger != null)
                    {
                        myTrigger.OnPointerDown(InputManager.PointerData());
                    }
                }
                else
                {
                    ClearMouseOffset();
                    simulateMouseDown = false;
                    if (myTrigger != null)
                    {
                        myTrigger.OnPointerUp(InputManager.PointerData());
                    }
                }
            }
            else
            {
                simulateMouseDown = false;
            }
        }
    }

    /// <summary>
    /// Only the left button ends a drag here, so releasing the middle button leaves a sticky drag
    /// running.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            ClearMouseOffset();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            DragUI();
        }
    }
}
