/*
 * Shares one UI-visible flag across all instances. The "Toggle UI" hotkey flips the flag and
 * raises a static event. Each instance then shows or hides its Canvas to match, or sets its
 * ExtendedCanvas hide image instead.
 */
using UnityEngine;

public class HideCartographerUI : MonoBehaviour
{
    private static bool uiEnabled;
    /// <summary>
    /// Only the first instance to start subscribes to the hotkey, so one press flips the shared
    /// flag once rather than once per instance.
    /// </summary>
    private static bool subscribed;

    private static event VoidEvent OnToggleUI;

    private void Start()
    {
        // Every instance that starts resets the shared flag to visible.
        uiEnabled = true;
        if (!subscribed)
        {
            InputManager.OnHotkeyPressed += ProcessHotkey;
            subscribed = true;
        }
        OnToggleUI += UIToggled;
    }

    private void OnDestroy()
    {
        OnToggleUI -= UIToggled;
    }

    private void ProcessHotkey(string hotkey)
    {
        if (hotkey == "Toggle UI")
        {
            uiEnabled = !uiEnabled;
            if (OnToggleUI != null) OnToggleUI();
        }
    }

    private void UIToggled()
    {
        if (GetComponent<Canvas>())
            GetComponent<Canvas>().enabled = uiEnabled;
        else if (GetComponent<ExtendedCanvas>())
            GetComponent<ExtendedCanvas>().hideUIImage.SetActive(!uiEnabled);
    }
}
