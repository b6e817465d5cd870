/*
 * Keeps the player screen widget's buttons in step with the player display and the player view
 * box. On enable it subscribes to MapOptions and DisplayManager events, then pushes the current
 * state through the same handlers; OnDisable removes those handlers. Button clicks open the
 * add-screen window, toggle the view box, copy the main camera's position and zoom to the player
 * camera, reset the player zoom, toggle the hidden player map or open a menu through a hotkey.
 */
using UnityEngine;

public class PlayerScreenWidget : MonoBehaviour
{
    public DrasavoButton activateDisplayBtn;
    public DrasavoButton playerScreenBtn;
    public GameObject playerViewBox;

    public GameObject playerScreenNotification;

    private void OnEnable()
    {
        MapOptions.OnPlayerViewBoxVisible += PlayerViewBoxActivated;
        DisplayManager.OnPlayerScreenActivated += PlayerScreenActivated;
        DisplayManager.OnPlayerScreenDeactivated += PlayerScreenDeactivated;

        // The handlers only run on changes, so the state at enable time is pushed through them by
        // hand.
        PlayerViewBoxActivated(playerViewBox.activeSelf);

        if (DisplayManager.PlayerScreenActivated)
        {
            PlayerScreenActivated();
        }

        // Shows the notification when more than one display exists and none has been activated as
        // the player screen.
        if(!DisplayManager.PlayerScreenActivated && Display.displays.Length > 1)
        {
            playerScreenNotification.SetActive(true);
        }
    }


    private void OnDisable()
    {
        MapOptions.OnPlayerViewBoxVisible -= PlayerViewBoxActivated;
        DisplayManager.OnPlayerScreenActivated -= PlayerScreenActivated;
        DisplayManager.OnPlayerScreenDeactivated -= PlayerScreenDeactivated;
    }

    public void ActivatePlayerDisplay()
    {
        WindowManager.OpenWindow("Add New Screen", "add new screen");
    }

    /// <summary>
    /// Reads activeSelf after SetActive, so MapOptions and the toggle button both receive the new
    /// state.
    /// </summary>
    public void TogglePlayerViewBox()
    {
        playerViewBox.SetActive(!playerViewBox.activeSelf);
        MapOptions.SetPlayerViewBoxVisible(playerViewBox.activeSelf);

        playerScreenBtn.toggledOn = playerViewBox.activeSelf;
        playerScreenBtn.RefreshButton();
    }

    private void PlayerViewBoxActivated(bool val)
    {
        playerScreenBtn.toggledOn = val;
        playerScreenBtn.RefreshButton();
    }

    /// <summary>
    /// While a player screen is active, the activate button stays toggled on and takes no clicks
    /// until PlayerScreenDeactivated runs. The view box is forced visible and that state is
    /// reported to MapOptions.
    /// </summary>
    private void PlayerScreenActivated()
    {
        activateDisplayBtn.toggledOn = true;
        activateDisplayBtn.RefreshButton();

        activateDisplayBtn.interactable = false;

        playerViewBox.SetActive(true);

        MapOptions.SetPlayerViewBoxVisible(playerViewBox.activeSelf);
        playerScreenBtn.toggledOn = playerViewBox.activeSelf;
        playerScreenBtn.RefreshButton();
    }

    private void PlayerScreenDeactivated()
    {
        activateDisplayBtn.toggledOn = false;
        activateDisplayBtn.interactable = true;
        activateDisplayBtn.RefreshButton();
    }

    /// <summary>
    /// Re-runs the OnEnable sync, first removing the current handlers so that only one set stays
    /// subscribed.
    /// </summary>
    public void RefreshButtonState()
    {
        OnDisable();
        OnEnable();
    }

    public void MatchCurrentView()
    {
        // Moves the player view to the main camera's position and copies the main camera's
        // orthographic size, so the player camera shows the same centre at the same zoom.
        MapMovement.instance.MovePlayerToDirectPoint(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position);
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = CameraManagement.GetCamera(CameraManagement.Cameras.Main).orthographicSize;
    }

    public void ResetToOneInch()
    {
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = DisplayManager.playerMapSetSize;
    }

    public void ToggleHideView()
    {
        MapOptions.SetPlayerMapHidden(!MapOptions.playerMapHidden);
    }

    public void MoreOptions()
    {
        InputManager.ExternalHotkeyPress("Menu - Live Play - Player Screen");
    }
}
