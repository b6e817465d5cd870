/*
 * Binds a settings panel to the touch-screen state held on TouchScreenManager.instance and the
 * static TouchClientConnectionManager. On enable it copies the current touch settings into its
 * widgets, lists the discovered clients and subscribes to the manager's list-updated, connect and
 * disconnect events. OnDisable removes the same three handlers. The public Set methods are UI
 * callbacks that write a value back to the manager, and several of them also save it through
 * ConfigFileManager. Which holders are visible depends only on whether a client is connected, and
 * SetCorrectPanels recomputes this on enable and on each connect or disconnect event.
 */
using UnityEngine;

public class TouchFogSettingsPanel : MonoBehaviour
{
    /// <summary>
    /// SetCorrectPanels shows detectedTouchClientsHolder and manualConnectionHolder only while no
    /// client is connected, and touchClientPropertiesHolder and touchOptionsHolder only while one
    /// is.
    /// </summary>
    public GameObject detectedTouchClientsHolder, manualConnectionHolder, touchClientPropertiesHolder, touchOptionsHolder, touchRevealFogOptionsHolder;
    public ArkenInputField directConnectionInput;
    /// <summary>
    /// Parent of the generated client buttons; it is cast to RectTransform when the layout is
    /// refreshed.
    /// </summary>
    public Transform touchClientList;
    public ArkenText touchClientNameText;
    public ArkenCheckbox receiveInput;
    public ArkenTextImageButton streamPlayerScreenBtn;
    public ArkenInputField maxTouchPoints;
    public ArkenInputField framesBeforeRemovalInput;
    public ArkenCheckbox flip90, flipX, flipY;
    public ArkenSlider touchPointSize;
    public ArkenButton touchRevealsFog, touchDoesntRevealFog;
    public ArkenInputField visionRadius;
    public ArkenSlider fovSlider;
    public ArkenCheckbox touchPointsVisible, touchWhilePlayerScreenMoving;
    /// <summary>
    /// These two preset buttons mirror one boolean in opposite states, kept in step by
    /// SetTouchPresetsButtonsState.
    /// </summary>
    public ArkenButton touchPointsRevealFogPresetBtn, tokensRevealFogPresetBtn;
    public ArkenCheckbox playersSeeTouchPoints;

    private void OnEnable()
    {
        SetCorrectPanels();

        // Widgets are read from the manager each time the panel opens, so values changed elsewhere
        // while it was hidden appear here.
        receiveInput.isOn = TouchScreenManager.instance.receiveTouchInput;
        // touchRevealsFog and touchDoesntRevealFog show the same flag in opposite states, and
        // RefreshButton is called after each toggledOn change so the button's look follows the new
        // value.
        touchRevealsFog.toggledOn = TouchScreenManager.instance.touchPointsRevealFog;
        touchRevealsFog.RefreshButton();
        touchDoesntRevealFog.toggledOn = !TouchScreenManager.instance.touchPointsRevealFog;
        touchDoesntRevealFog.RefreshButton();

        flip90.isOn = TouchScreenManager.instance.flip90;
        flipX.isOn = TouchScreenManager.instance.flipX;
        flipY.isOn = TouchScreenManager.instance.flipY;
        // Numeric settings are shown as plain ToString text; SetVisionRadius, SetMaxTouchPoints
        // and SetFramesBeforeTouchRemoval parse the edited text back.
        visionRadius.text = TouchScreenManager.instance.visionRadiusSquares.ToString();
        maxTouchPoints.text = TouchScreenManager.instance.maxTouchPoints.ToString();
        touchPointSize.value = TouchScreenManager.instance.touchPointSize;
        framesBeforeRemovalInput.text = TouchScreenManager.instance.framesBeforeRemoval.ToString();
        fovSlider.value = TouchScreenManager.instance.visionFOV;
        touchPointsVisible.isOn = TouchScreenManager.instance.touchPointsVisible;
        playersSeeTouchPoints.isOn = TouchScreenManager.instance.playersSeeTouchPoints;
        touchWhilePlayerScreenMoving.isOn = TouchScreenManager.instance.touchActiveWhenPlayerScreenMoving;
        // The label is chosen from the current streaming flag; ToggleTouchClientStream uses the
        // same expression after switching.
        streamPlayerScreenBtn.Text = TouchClientConnectionManager.TouchClientStreaming ? "Stop player screen stream" : "Start player screen stream";

        // The list is built once here and then rebuilt on every OnTouchClientListUpdated event.
        // Each += must be matched by a -= in OnDisable, otherwise every re-enable would add one
        // more subscription and one event would rebuild the list several times.
        ListDetectedTouchClients();
        TouchClientConnectionManager.OnTouchClientListUpdated += ListDetectedTouchClients;
        TouchClientConnectionManager.OnTouchClientConnected += TouchScreenConnected;
        TouchClientConnectionManager.OnTouchClientDisconnected += TouchScreenDisconnected;
    }

    private void SetCorrectPanels()
    {
        // A non-null ConnectedTouchClient is the only test of being connected used by this panel.
        bool connected = TouchClientConnectionManager.ConnectedTouchClient != null;
        detectedTouchClientsHolder.SetActive(!connected);
        manualConnectionHolder.SetActive(!connected);
        touchClientPropertiesHolder.SetActive(connected);
        touchOptionsHolder.SetActive(connected);

        if (connected)
        {
            // Shows the name and IP address on two lines; TouchClientRenamed later replaces this
            // text with the new name alone.
            touchClientNameText.Text = TouchClientConnectionManager.ConnectedTouchClient.Name + "\n" + TouchClientConnectionManager.ConnectedTouchClient.IPAddress;
        }
    }

    private void OnDisable()
    {
        // These are static events, so they keep a reference to this component until the handlers
        // are removed; without this a hidden panel would keep rebuilding its list and toggling
        // holders.
        TouchClientConnectionManager.OnTouchClientConnected -= TouchScreenConnected;
        TouchClientConnectionManager.OnTouchClientDisconnected -= TouchScreenDisconnected;
        TouchClientConnectionManager.OnTouchClientListUpdated -= ListDetectedTouchClients;
    }

    private void ListDetectedTouchClients()
    {
        // Clears the previous buttons before rebuilding, passing the heading's name so that entry
        // is kept.
        UIUtilities.ClearButtons(touchClientList, new string[] { "DetectedTouchClientsHeading" });
        foreach (TouchClient tc in TouchClientConnectionManager.DiscoveredTouchClients)
        {
            // One prefab instance per discovered client is loaded from Resources, and each button
            // receives its TouchClient through Initialize.
            GameObject newTouchClientBtn = Instantiate(Resources.Load("Prefabs/UI/Touch/TouchClientBtn"), touchClientList) as GameObject;
            newTouchClientBtn.GetComponent<DetectedTouchClientBtn>().Initialize(tc);
        }

        // Layout is refreshed through the one-frame-delayed helper after the children change.
        UIUtilities.RefreshLayoutOneFrameDelay(touchClientList as RectTransform);
    }

    public void DirectTouchClientConnection()
    {
        // The typed text becomes the client's address and "Name" its name. If the manager then
        // raises OnTouchClientConnected, TouchScreenConnected re-runs SetCorrectPanels and the
        // holders switch.
        PromptManager.TempPrompt("Attempting to connect to touch client at: " + directConnectionInput.text, 0);
        TouchClientConnectionManager.ConnectToTouchClient(new TouchClient("Name", directConnectionInput.text));
    }

    private void TouchScreenConnected()
    {
        // Both connection handlers recompute the panel layout from ConnectedTouchClient instead of
        // assuming the new state.
        SetCorrectPanels();
    }

    private void TouchScreenDisconnected()
    {
        SetCorrectPanels();
    }

    public void RenameTouchClient()
    {
        // Pre-fills the prompt with the connected client's current name and passes the answer to
        // TouchClientRenamed.
        PromptManager.InputPrompt("Set a new name for the connected Touch Client", TouchClientRenamed, TouchClientConnectionManager.ConnectedTouchClient.Name, TMPro.TMP_InputField.ContentType.Standard);
    }

    private void TouchClientRenamed(string newName)
    {
        // A null or empty answer leaves both the label and the client name unchanged.
        if (string.IsNullOrEmpty(newName)) { return; }

        // The label is updated right away without waiting for the manager.
        touchClientNameText.Text = newName;
        TouchClientConnectionManager.RenameActiveTouchClient(newName);
    }

    public void ToggleTouchClientStream()
    {
        // The branch is chosen from the current flag, and the label is read from the flag again
        // afterwards rather than assumed.
        if (TouchClientConnectionManager.TouchClientStreaming)
        {
            TouchClientConnectionManager.StopTouchClientStream();
        }
        else
        {
            TouchClientConnectionManager.StartTouchClientStream();
        }

        streamPlayerScreenBtn.Text = TouchClientConnectionManager.TouchClientStreaming ? "Stop player screen stream" : "Start player screen stream";
    }

    public void SetTouchScreenReceiveInput(bool val)
    {
        // Receive-input and the three flip settings write the manager field directly and save
        // under their own config keys.
        TouchScreenManager.instance.receiveTouchInput = val;
        ConfigFileManager.SetConfigVariable("TouchReceiveInput", val);
    }

    public void SetRotate90(bool val)
    {

        TouchScreenManager.instance.flip90 = val;
        ConfigFileManager.SetConfigVariable("TouchFlip90", val);
    }

    public void SetFlipX(bool val)
    {

        TouchScreenManager.instance.flipX = val;
        ConfigFileManager.SetConfigVariable("TouchFlipX", val);
    }

    public void SetFlipY(bool val)
    {
        TouchScreenManager.instance.flipY = val;
        ConfigFileManager.SetConfigVariable("TouchFlipY", val);
    }

    public void SetTouchPointsVisible(bool val)
    {
        // These callbacks only forward to TouchScreenManager setters and write no config here.
        TouchScreenManager.instance.SetTouchPointsVisible(val);
    }

    public void SetTouchPointsRevealFog(bool val)
    {
        // Unlike SetTouchReveals and SetTokensReveal, this path does not refresh the preset
        // buttons.
        TouchScreenManager.instance.SetTouchPointsRevealFog(val);
    }

    public void SetTouchPointSize(float val)
    {
        TouchScreenManager.instance.SetTouchPointSize(val);
    }

    public void SetPlayersSeeTouchPoints(bool val)
    {
        TouchScreenManager.instance.SetPlayersSeeTouchPoints(val);
    }

    public void SetTouchActiveWhilePlayerScreenMoving(bool val)
    {
        TouchScreenManager.instance.SetTouchActiveWhilePlayerScreenMoving(val);
    }

    /// <summary>
    /// The presets set the same reveal-fog flag, then redraw both preset buttons from the stored
    /// value.
    /// </summary>
    public void SetTouchReveals()
    {
        TouchScreenManager.instance.SetTouchPointsRevealFog(true);
        SetTouchPresetsButtonsState();
    }

    public void SetTokensReveal()
    {
        TouchScreenManager.instance.SetTouchPointsRevealFog(false);
        SetTouchPresetsButtonsState();
    }

    private void SetTouchPresetsButtonsState()
    {
        touchPointsRevealFogPresetBtn.toggledOn = TouchScreenManager.instance.touchPointsRevealFog;
        touchPointsRevealFogPresetBtn.RefreshButton();
        tokensRevealFogPresetBtn.toggledOn = !TouchScreenManager.instance.touchPointsRevealFog;
        tokensRevealFogPresetBtn.RefreshButton();
    }

    public void SetVisionRadius(string val)
    {
        // Empty text and a lone "." are ignored, and so is any text that float.TryParse rejects,
        // which keeps the previous radius. For example, "2.5" sets the radius to 2.5 and saves 2.5
        // under TouchVisionRadius.
        if (string.IsNullOrEmpty(val)) { return; }
        if (val == ".") { return; }
        if (!float.TryParse(val, out float resolution)) { return; }

        TouchScreenManager.instance.SetVisionRadius(resolution);
        ConfigFileManager.SetConfigVariable("TouchVisionRadius", resolution);
    }

    public void SetMaxTouchPoints(string val)
    {
        if (string.IsNullOrEmpty(val)) { return; }
        // Only whole numbers are accepted: "3.5" fails int.TryParse and nothing changes.
        if (!int.TryParse(val, out int resolution)) { return; }

        TouchScreenManager.instance.SetMaxTouchpoints(resolution);
        ConfigFileManager.SetConfigVariable("MaxTouchPoints", resolution);
    }

    public void SetFramesBeforeTouchRemoval(string val)
    {
        if (string.IsNullOrEmpty(val)) { return; }
        if (!int.TryParse(val, out int resolution)) { return; }
        // Zero and negatives are raised to 1, so "-4" becomes 1. The value is passed to the
        // manager only.
        if (resolution < 1) { resolution = 1; }
        TouchScreenManager.instance.SetFramesBeforeTouchPointRemoval(resolution);
    }

    public void SetFOV(float val)
    {
        // The slider's float is truncated to an int for the manager, so 89.7 becomes 89, but the
        // untruncated 89.7 is what gets saved under TouchScreenFOV.
        TouchScreenManager.instance.SetVisionFOV((int)val);
        ConfigFileManager.SetConfigVariable("TouchScreenFOV", val);
    }

    public void CloseMTTouchClient()
    {
        // Nothing happens until the prompt answers yes through ConfirmCloseClient.
        PromptManager.YesNoPrompt("Are you sure you would like to close the Quavobex Touch Client?", ConfirmCloseClient);
    }

    private void ConfirmCloseClient(bool confirm)
    {
        if (confirm)
        {
            TouchClientConnectionManager.CloseTouchClient();
        }
    }

    public void DisconnectTouchClient()
    {
        // The disconnect is requested only on a yes answer. The holders switch back when the
        // manager raises OnTouchClientDisconnected.
        PromptManager.YesNoPrompt("Are you sure you would like to disconnect from the connected Touch Client?", ConfirmDisconnectTouchClient);
    }

    private void ConfirmDisconnectTouchClient(bool confirm)
    {
        if (confirm)
        {
            TouchClientConnectionManager.DisconnectTouchClient();
        }
    }
}
