/*
 * Slider that scales its size and handle with the global UI percentage, and shows its handle only
 * while the pointer is over it or a drag is in progress, and then only when interactable. Base
 * dimensions are captured once in Start, after which ChangeSize recomputes from them on every
 * UISettings.OnUISizeChanged. Colours come from the UISettings palette: the background is dark,
 * the handle highlighted, and the fill varies by state and drag, re-applied on palette changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DrasavoSlider : Slider
{
    /// <summary>
    /// A zero vector marks the base dimensions as not yet captured.
    /// </summary>
    Vector2 startDimensions = Vector2.zero;
    float handleStartSize = -1;
    bool dragging = false;
    bool pointerIn = false;

    protected SelectionState myState;

    protected override void Start()
    {
        handleRect.gameObject.SetActive(false);
        if (startDimensions == Vector2.zero)
        {
            startDimensions = ((RectTransform)transform).sizeDelta;
            handleStartSize = handleRect.sizeDelta.x;
        }

        base.Start();

        ChangeSize(UISettings.UIPercentage);
        UISettings.OnUISizeChanged += ChangeSize;

        UISettings.OnRefreshUIColour += ColourChanged;
    }

    void ColourChanged()
    {
        DoStateTransition(myState, true);
    }

    void ChangeSize(float percentage)
    {
        // Axes stretched across the full parent keep their base sizeDelta unscaled.
        bool isFullHorWidth = ((RectTransform)transform).anchorMin.x == 0 && ((RectTransform)transform).anchorMax.x == 1;
        bool isFullVertHeight = ((RectTransform)transform).anchorMin.y == 0 && ((RectTransform)transform).anchorMax.y == 1;

        ((RectTransform)transform).sizeDelta = new Vector2(isFullHorWidth ? startDimensions.x : startDimensions.x * percentage,
                                                             isFullVertHeight ? startDimensions.y : startDimensions.y * percentage);
        // The handle's y size is reduced by the slider's base height before scaling, so a handle
        // of 20 on a slider 10 high at 1.5 gives 30 by 15.
        handleRect.sizeDelta = new Vector2(handleStartSize, handleStartSize - startDimensions.y) * percentage;
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        switch (state)
        {
            case SelectionState.Normal:
                targetGraphic.color = UISettings.UIDarkColor;
                handleRect.GetComponent<Image>().color = UISettings.UIHighlightColor;
                // Only the fill depends on dragging; in the normal and disabled states it turns to
                // the selected colour while a drag is active.
                fillRect.GetComponent<Image>().color = (dragging ? UISettings.UISelectedColor : UISettings.UILightColor);
                break;
            case SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIDarkColor;
                handleRect.GetComponent<Image>().color = UISettings.UIHighlightColor;
                fillRect.GetComponent<Image>().color = (dragging ? UISettings.UISelectedColor : UISettings.UIHighlightColor);
                // Hovering plays a hover sound at the handle's horizontal position.
                UISoundManager.PlaySound(UISoundManager.SoundType.Hover, handleRect.position.x);
                break;
            case SelectionState.Selected:
                targetGraphic.color = UISettings.UIDarkColor;
                handleRect.GetComponent<Image>().color = UISettings.UIHighlightColor;
                fillRect.GetComponent<Image>().color = (dragging ? UISettings.UISelectedColor : UISettings.UISelectedColor);
                break;
            case SelectionState.Disabled:
                targetGraphic.color = UISettings.UIDarkColor;
                handleRect.GetComponent<Image>().color = UISettings.UIHighlightColor;
                fillRect.GetComponent<Image>().color = (dragging ? UISettings.UISelectedColor : UISettings.UILightColor);
                break;
            default:
                break;
        }

        myState = state;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        pointerIn = true;
        // The handle stays hidden on a non-interactable slider, even when hovered.
        handleRect.gameObject.SetActive((pointerIn || dragging) && interactable);
        base.OnPointerEnter(eventData);
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        if (eventData.fullyExited)
        {
            pointerIn = false;
            handleRect.gameObject.SetActive((pointerIn || dragging) && interactable);
        }
        base.OnPointerExit(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        dragging = true;
        handleRect.gameObject.SetActive((pointerIn || dragging) && interactable);
        base.OnPointerDown(eventData);
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        // Releasing hides the handle unless the pointer is still over the slider.
        dragging = false;
        handleRect.gameObject.SetActive((pointerIn || dragging) && interactable);

        base.OnPointerUp(eventData);
    }
    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        // With a minimum of 0, value over maxValue runs from 0 to 1, so the third argument goes
        // from 0.6 to 1.4; a value of 5 out of 10 gives 1.0.
        UISoundManager.PlaySound(UISoundManager.SoundType.Slider, handleRect.position.x, 0.6f + (.8f * (value / maxValue)));
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= ChangeSize;
        UISettings.OnRefreshUIColour -= ColourChanged;
        base.OnDestroy();
    }
}
