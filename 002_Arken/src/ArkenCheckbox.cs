/*
 * A Toggle that scales its size with the UI setting and paints its target graphic with the
 * UISettings colours instead of using the Toggle's own transition. Each state change records the
 * state so it can be repainted later. RefreshButton repaints and also refreshes a
 * ToggleReplacement child when there is one, so callers that change isOn silently, such as
 * ArkenCheckboxGroup, must call it afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArkenCheckbox : Toggle
{
    private float originalX;
    private float originalY;

    protected SelectionState myState = SelectionState.Normal;

    #region UIScaling

    protected override void Start()
    {
        base.Start();
        UISettings.OnUISizeChanged += RefreshUI;

        base.Start();

        // The base size is captured only while either stored value is zero, so a size set through
        // SetOriginalSize beforehand is kept.
        if (originalX == 0 || originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        RefreshUI(UISettings.UIPercentage);

        // A box that starts on is repainted once after sizing.
        if (isOn)
            RefreshButton();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
    }

    /// <summary>
    /// Both axes scale fully with the UI percentage, so a 20x20 box at 1.25 becomes 25x25.
    /// </summary>
    private void RefreshUI(float percentage)
    {
        ((RectTransform)transform).sizeDelta = new Vector2(originalX * percentage, originalY * percentage);
    }

    public void SetOriginalSize(float x, float y)
    {
        originalX = x;
        originalY = y;
        RefreshUI(UISettings.UIPercentage);
    }

    public void SetOriginalSize(Vector2 size)
    {
        SetOriginalSize(size.x, size.y);
    }

    #endregion

    /// <summary>
    /// The toggle's SetIsOnWithoutNotify, in the form the pack rows call it (val:).
    /// </summary>
    public new void SetIsOnWithoutNotify(bool val)
    {
        base.SetIsOnWithoutNotify(val);
    }

    public void RefreshButton()
    {
        DoStateTransition(currentSelectionState, true);

        if(GetComponentInChildren<ToggleReplacement>() != null)
        GetComponentInChildren<ToggleReplacement>().Refresh();
    }

    /// <summary>
    /// Repaints the last recorded state.
    /// </summary>
    private void ColourChanged()
    {
        DoStateTransition(myState, true);
    }

    /// <summary>
    /// Does not call the base, so these colours are the only state visual. A non-interactable box
    /// is always painted dark, and the recorded state is the one actually painted.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (!interactable)
            state = SelectionState.Disabled;

        switch (state)
        {
            case SelectionState.Normal:
                targetGraphic.color = UISettings.UILightColor;
                break;
            case SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIHighlightColor;
                // The hover sound is positioned by the box's x position.
                UISoundManager.PlaySound(UISoundManager.SoundType.Hover, transform.position.x);
                break;
            case SelectionState.Pressed:
                targetGraphic.color = UISettings.UISelectedColor;
                break;
            case SelectionState.Disabled:
                targetGraphic.color = UISettings.UIDarkColor;
                break;
        }

        myState = state;
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        UISettings.OnRefreshUIColour -= ColourChanged;

        base.OnDestroy();
    }

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.Clickable);
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (eventData.fullyExited)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.None);
            base.OnPointerExit(eventData);
        }
    }
}
