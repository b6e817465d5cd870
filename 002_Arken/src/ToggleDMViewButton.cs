/*
 * Shows or hides the player-view box from a button or hotkeys and keeps the button's highlight and
 * tooltip matched to it. ToggleView is the single path for both: with no player screen active it
 * opens the "Add New Screen" window instead and leaves the box unchanged. ProcessHotkey maps three
 * commands onto it. "Show" and "Hide" toggle only when the box is in the other state, so repeating
 * them does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleDMViewButton : MonoBehaviour
{
    public GameObject playerViewUI;

    private void Start()
    {
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    private void ProcessHotkey(string command)
    {
        // Empty commands and commands not named below are ignored.
        if (string.IsNullOrEmpty(command))
        {
            return;
        }

        switch (command)
        {
            case "Toggle player view window":
                ToggleView();
                break;
            case "Show player view window":
                if (!playerViewUI.activeSelf)
                {
                    ToggleView();
                }
                break;
            case "Hide player view window":
                if (playerViewUI.activeSelf)
                {
                    ToggleView();
                }
                break;
            default:
                break;

        }
    }

    private void OnEnable()
    {
        SetButtonColor();
    }

    void SetButtonColor()
    {
        // The highlight follows whether the player-view box is shown.
        GetComponent<DrasavoImageButton>().toggledOn = playerViewUI.activeSelf;
        GetComponent<DrasavoImageButton>().RefreshButton();
        // When the box is hidden but the player view follows the DM, the tooltip is marked as
        // linked.
        if(!playerViewUI.activeSelf && MapOptions.playerFollowDM)
        {
            GetComponent<TooltipTextObject>().highlightText = "Toggle Player View Box (LINKED)";
        }
        else
        {
            GetComponent<TooltipTextObject>().highlightText = "Toggle Player View Box";
        }
    }

    public void ToggleView()
    {
        if (!DisplayManager.PlayerScreenActivated)
        {
            WindowManager.OpenWindow("Add New Screen", "add new screen");
            return;
        }

        playerViewUI.SetActive(!playerViewUI.activeSelf);

        // Refreshed after each toggle, as well as on enable, so the button never shows a stale
        // state.
        SetButtonColor();
    }
}
