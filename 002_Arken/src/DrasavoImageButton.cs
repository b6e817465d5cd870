/*
 * Button that colours its target graphic per selection state from the UISettings palette, with
 * optional per-instance overrides for the normal and selected colours. It subscribes to
 * OnRefreshUIColour, so a palette change instantly re-runs the transition for myState.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrasavoImageButton : DrasavoButton
{
    protected bool overrideDefaultColour;
    protected Color defaultColour;

    protected bool overrideSelectedColour;
    protected Color selectedColourOverride;

    protected override void Start()
    {
        UISettings.OnRefreshUIColour += ColourChanged;
        base.Start();
    }

    /// <summary>
    /// Only sets the flag; unlike the colour setters, it does not refresh the button.
    /// </summary>
    public void SetColourOverride(bool val)
    {
        overrideDefaultColour = val;
    }

    public void SetDefaultColour(Color c)
    {
        overrideDefaultColour = true;
        defaultColour = c;

        RefreshButton();
    }

    public void SetSelectionColour(Color c)
    {
        overrideSelectedColour = true;
        selectedColourOverride = c;

        RefreshButton();
    }

    void ColourChanged()
    {
        DoStateTransition(myState, true);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // The forced states are applied in order and the last match wins, so toggledOn beats
        // disabled, which beats a MultiMenuHighlight selection.
        MultiMenuHighlight h = GetComponent<MultiMenuHighlight>();
        if (h != null && h.Selected)
        {
            state = SelectionState.Selected;
        }

        if (!interactable)
        {
            state = SelectionState.Disabled;
        }
        if (toggledOn)
        {
            state = SelectionState.Selected;
        }

        switch (state)
        {
            case SelectionState.Normal:
                // With a RevealOnHover component, the normal state leaves the colour as it is.
                if (GetComponent<RevealOnHover>())
                {
                    break;
                }
                if (overrideDefaultColour)
                {
                    targetGraphic.color = defaultColour;
                }
                else
                {
                    targetGraphic.color = UISettings.UILightColor;
                }
                // Keeps the chosen RGB but replaces the alpha with opacity.
                targetGraphic.color = new Color(targetGraphic.color.r, targetGraphic.color.g, targetGraphic.color.b, opacity);
                break;
            case SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIHighlightColor;

                // Hovering plays a hover sound at the button's horizontal position.
                UISoundManager.PlaySound(UISoundManager.SoundType.Hover, transform.position.x);
                break;
            case SelectionState.Selected:
                if (overrideSelectedColour)
                {
                    targetGraphic.color = selectedColourOverride;
                }
                else
                {
                    targetGraphic.color = UISettings.UISelectedColor;
                }

                break;
            case SelectionState.Pressed:
                // Pressed leaves the current colour unchanged.
                break;
            case SelectionState.Disabled:
                if (!GetComponent<RevealOnHover>())
                {
                    targetGraphic.color = UISettings.UIDarkColor;
                    targetGraphic.color = new Color(targetGraphic.color.r, targetGraphic.color.g, targetGraphic.color.b, opacity);
                }
                break;
            default:
                break;
        }
    }

    protected override void OnDestroy()
    {
        UISettings.OnRefreshUIColour -= ColourChanged;
    }
}
