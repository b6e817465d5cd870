/*
 * Lights the time-of-day button that matches the ambient light and sends time-change hotkeys when
 * a button is clicked. Start subscribes FindClosestTimeButton to
 * AmbientLight.OnAmbientLightChanged. That method clears all four toggles, picks one from the
 * value and refreshes every button. Each click handler sends the instant hotkey while Shift is
 * held and the gradual one otherwise.
 */
using UnityEngine;

public class TimeOfDayWidget : MonoBehaviour
{
    public DrasavoButton nightBtn;
    public DrasavoButton morningBtn;
    public DrasavoButton noonBtn;
    public DrasavoButton eveningBtn;

    bool panelEnabled;

    private void Start()
    {
        AmbientLight.OnAmbientLightChanged += FindClosestTimeButton;
        panelEnabled = false;
    }

    public void FindClosestTimeButton(float val)
    {
        nightBtn.toggledOn = false;
        morningBtn.toggledOn = false;
        noonBtn.toggledOn = false;
        eveningBtn.toggledOn = false;

        // Treats the value as a fraction of a day scaled to hours: 0.5 becomes 12 and lights Noon,
        // and 0.8 becomes 19.2 and lights Night.
        val = val * 24;
        // Hour ranges: below 6 is night, 6 to 10 morning, 10 to 15 noon, 15 to 18.5 evening, and
        // 18.5 or above night again.
        if (val < 6)
        {
            nightBtn.toggledOn = true;
        }
        else if (val < 10)
        {
            morningBtn.toggledOn = true;
        }
        else if (val < 15)
        {
            noonBtn.toggledOn = true;
        }
        else if (val < 18.5f)
        {
            eveningBtn.toggledOn = true;
        }
        else
        {
            nightBtn.toggledOn = true;
        }

        // All four buttons are refreshed because any of them may just have been switched off.
        nightBtn.RefreshButton();
        morningBtn.RefreshButton();
        noonBtn.RefreshButton();
        eveningBtn.RefreshButton();
    }

    public void Morning()
    {
        if (InputManager.ShiftHeld)
        {
            InputManager.ExternalHotkeyPress("Set time instant: Morning");
        }
        else
        {
            InputManager.ExternalHotkeyPress("Set time: Morning");
        }
    }

    public void Noon()
    {
        if (InputManager.ShiftHeld)
        {
            InputManager.ExternalHotkeyPress("Set time instant: Noon");
        }
        else
        {
            InputManager.ExternalHotkeyPress("Set time: Noon");
        }
    }

    public void Evening()
    {
        if (InputManager.ShiftHeld)
        {
            InputManager.ExternalHotkeyPress("Set time instant: Evening");
        }
        else
        {
            InputManager.ExternalHotkeyPress("Set time: Evening");
        }
    }

    /// <summary>
    /// The night button sends the Midnight hotkeys.
    /// </summary>
    public void Night()
    {
        if (InputManager.ShiftHeld)
        {
            InputManager.ExternalHotkeyPress("Set time instant: Midnight");
        }
        else
        {
            InputManager.ExternalHotkeyPress("Set time: Midnight");
        }
    }

    public void OpenAmbientLightingPanel()
    {
        InputManager.ExternalHotkeyPress("Menu - Map Tools - Time of Day");
    }
}
