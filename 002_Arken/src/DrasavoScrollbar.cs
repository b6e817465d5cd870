/*
 * Scrollbar whose thickness and handle scale by half of the UI percentage's distance from 1. The
 * handle's first child is hidden at start and shown only while the pointer is over the bar or a
 * drag is in progress. Colours come from the UISettings palette, with dragging forcing the
 * selected colour, and are re-applied when the palette changes. Dragging plays a slider sound
 * pitched by the current value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DrasavoScrollbar : Scrollbar
{
    /// <summary>
    /// -1 marks the base sizes as not yet captured; OnEnable runs before Start, so they are
    /// normally captured there.
    /// </summary>
    float primaryAxisStartSize = -1;
    float handleStartSize = -1;
    bool dragging = false;
    bool pointerIn = false;

    protected SelectionState myState;

    protected override void Start()
    {
        handleRect.transform.GetChild(0).gameObject.SetActive(false);
        if (primaryAxisStartSize == -1)
        {
            // For a vertical bar the x size is its thickness, and for a horizontal one the y size,
            // so this stores the size across the scroll direction.
            if (direction == Direction.BottomToTop || direction == Direction.TopToBottom)
            {
                primaryAxisStartSize = ((RectTransform)transform).sizeDelta.x;
            }
            else
            {
                primaryAxisStartSize = ((RectTransform)transform).sizeDelta.y;
            }
            // Only the handle's x size is kept, and it is later used for both axes.
            handleStartSize = handleRect.sizeDelta.x;
        }
        UISizeChanged(UISettings.UIPercentage);
        UISettings.OnUISizeChanged += UISizeChanged;
        UISettings.OnRefreshUIColour += ColourChanged;
        base.Start();
    }

    void ColourChanged()
    {
        DoStateTransition(myState, true);
    }


    protected override void OnEnable()
    {
        if (primaryAxisStartSize == -1)
        {
            if (direction == Direction.BottomToTop || direction == Direction.TopToBottom)
            {
                primaryAxisStartSize = ((RectTransform)transform).sizeDelta.x;
            }
            else
            {
                primaryAxisStartSize = ((RectTransform)transform).sizeDelta.y;
            }
            handleStartSize = handleRect.sizeDelta.x;
        }
        UISizeChanged(UISettings.UIPercentage);
        base.OnEnable();
    }

    void UISizeChanged(float percentage)
    {
        // Moves the percentage halfway toward 1, so 1.4 becomes 1.2 and 0.8 becomes 0.9.
        percentage += (1 - percentage) / 2;
        if (direction == Direction.BottomToTop || direction == Direction.TopToBottom)
        {
            ((RectTransform)transform).sizeDelta = new Vector2(primaryAxisStartSize * percentage, ((RectTransform)transform).sizeDelta.y);
        }
        else
        {
            ((RectTransform)transform).sizeDelta = new Vector2(((RectTransform)transform).sizeDelta.x, primaryAxisStartSize * percentage);
        }
        // The handle is made square from its base x size, and its child is scaled by the same
        // factor.
        handleRect.sizeDelta = new Vector2(handleStartSize, handleStartSize) * percentage;
        handleRect.transform.GetChild(0).transform.localScale = Vector3.one * percentage;
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        switch (state)
        {
            case SelectionState.Normal:
                // While dragging, every handled state shows the selected colour, and the handle
                // child always mirrors the target graphic.
                targetGraphic.color = (dragging ? UISettings.UISelectedColor : UISettings.UILightColor);
                handleRect.transform.GetChild(0).GetComponent<Image>().color = targetGraphic.color;
                break;
            case SelectionState.Highlighted:
                targetGraphic.color = (dragging ? UISettings.UISelectedColor : UISettings.UIHighlightColor);
                handleRect.transform.GetChild(0).GetComponent<Image>().color = targetGraphic.color;
                break;
            case SelectionState.Selected:
                targetGraphic.color = (dragging ? UISettings.UISelectedColor : UISettings.UISelectedColor);
                handleRect.transform.GetChild(0).GetComponent<Image>().color = targetGraphic.color;
                break;
            case SelectionState.Disabled:
                targetGraphic.color = (dragging ? UISettings.UISelectedColor : UISettings.UIDarkColor);
                handleRect.transform.GetChild(0).GetComponent<Image>().color = targetGraphic.color;
                break;
            default:
                break;
        }

        myState = state;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        pointerIn = true;
        // The child is visible while the pointer is over the bar or a drag is in progress.
        handleRect.transform.GetChild(0).gameObject.SetActive(pointerIn || dragging);
        base.OnPointerEnter(eventData);
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        // Only a full exit counts, so moving onto a child keeps the pointer marked as inside.
        if (eventData.fullyExited)
        {
            pointerIn = false;
            handleRect.transform.GetChild(0).gameObject.SetActive(pointerIn || dragging);
        }
        base.OnPointerExit(eventData);

    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        dragging = true;
        handleRect.transform.GetChild(0).gameObject.SetActive(pointerIn || dragging);

        base.OnPointerDown(eventData);
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        // Releasing hides the child unless the pointer is still over the bar.
        dragging = false;
        handleRect.transform.GetChild(0).gameObject.SetActive(pointerIn || dragging);

        base.OnPointerUp(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        // The scrollbar value runs from 0 to 1, so the third argument goes from 0.8 to 1.2.
        UISoundManager.PlaySound(UISoundManager.SoundType.Slider, handleRect.position.x, 0.8f + (.4f * value));
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= UISizeChanged;
        UISettings.OnRefreshUIColour -= ColourChanged;
        base.OnDestroy();
    }
}
