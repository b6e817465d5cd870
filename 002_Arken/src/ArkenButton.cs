/*
 * A Button whose toggledOn flag makes it draw as pressed whatever the pointer does, with helpers
 * to set its visual state by number and read back a stored state. Callers set toggledOn, directly
 * or through SetToggled, and then call RefreshButton so the flag shows. The pointer overrides also
 * switch the cursor between clickable and none.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArkenButton : Button
{
    public bool toggledOn;
    public float opacity = 1;

    protected SelectionState myState = SelectionState.Normal;

    /// <summary>
    /// Shows a state by number (0 Normal, 1 Highlighted, 2 Pressed, 3 Disabled) without storing it,
    /// so CurrentState is unchanged; any other number reapplies the current state.
    /// </summary>
    public void SetStateDirectly(int state)
    {
        SelectionState val;
        switch (state)
        {
            case 0:
                val = SelectionState.Normal;
                break;
            case 1:
                val = SelectionState.Highlighted;
                break;
            case 2:
                val = SelectionState.Pressed;
                break;
            case 3:
                val = SelectionState.Disabled;
                break;
            default:
                val = currentSelectionState;
                break;
        }

        DoStateTransition(val, true);
    }

    /// <summary>
    /// Reapplies the current selection state, which DoStateTransition turns into Pressed while
    /// toggledOn, and stores the unforced state for CurrentState.
    /// </summary>
    public void RefreshButton()
    {
        DoStateTransition(currentSelectionState, true);
        myState = currentSelectionState;

    }

    /// <summary>
    /// Simulates a click using the pointer data supplied by InputManager.
    /// </summary>
    public void ExternalClick()
    {
        OnPointerClick(InputManager.PointerData());
    }

    /// <summary>
    /// Unlike SetStateDirectly, an unknown number falls back to Normal here.
    /// </summary>
    public void ForceSelectionState(int state)
    {
        SelectionState val;
        switch (state)
        {
            case 0:
                val = SelectionState.Normal;
                break;
            case 1:
                val = SelectionState.Highlighted;
                break;
            case 2:
                val = SelectionState.Pressed;
                break;
            case 3:
                val = SelectionState.Disabled;
                break;
            default:
                val = SelectionState.Normal;
                break;
        }

        DoStateTransition(val, true);
        // The forced state is stored so CurrentState reports it.
        myState = val;
    }

    /// <summary>
    /// Names of CurrentState's numbers; a pressed or toggled-on button is Active.
    /// </summary>
    public static class State
    {
        public const int Normal = 0, Highlighted = 1, Active = 2, Disabled = 3;
    }

    /// <summary>
    /// Reports the state last stored by RefreshButton or ForceSelectionState, using the same 0-3 numbering.
    /// </summary>
    public int CurrentState
    {
        get
        {
            switch (myState)
            {
                case SelectionState.Normal:
                    return 0;
                case SelectionState.Highlighted:
                    return 1;
                case SelectionState.Pressed:
                    return 2;
                case SelectionState.Disabled:
                    return 3;
                default:
                    return 0;
            }
        }
    }

    public void SetToggled(bool val)
    {
        toggledOn = val;
        RefreshButton();
    }

    #region Overrides

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.Clickable);
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Only a full exit resets the cursor and state, so moving onto a child keeps the hover; a
        // Ping cursor is left in place.
        if (eventData.fullyExited)
        {
            if (CursorManager.CurrentCursor != CursorManager.CursorHovering.Ping)
                CursorManager.SetCursor(CursorManager.CursorHovering.None);

            base.OnPointerExit(eventData);
        }

    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // Every transition, whether from the pointer or from the helpers above, passes through
        // here, so toggledOn always overrides the requested state.
        if (toggledOn)
            state = SelectionState.Pressed;

        base.DoStateTransition(state, instant);
    }

    #endregion
}
