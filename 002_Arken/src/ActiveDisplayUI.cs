/*
 * Shows one display's settings in a panel row and applies edits back through DisplayManager.
 * Initialize stores the display and fills either the player-screen controls or the GM-extension
 * controls, depending on its type. Applysettings later reads those controls, and DisableStream
 * tears down the local stream display. A display number of -1 marks the local stream, which is
 * activated through the stream path rather than as a physical screen.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ActiveDisplayUI : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize; Applysettings and DisableStream both read it, so Initialize must run
    /// first.
    /// </summary>
    DisplayManager.ActiveDisplay myDisplay;
    
    public DrasavoTextImageButton displayNameText;
    public DrasavoText displayNoText;
    public DrasavoText displayTypeText;
    
    //player screen properties
    public GameObject playerScreenUI;
    public DrasavoInputField xValueInput;
    public DrasavoInputField yValueInput;
    public DrasavoDropdown unitsDropdown;
    //streaming properties
    public DrasavoDropdown streamResolutionDropdown;
    public DrasavoInputField streamFramerateInput;
    public GameObject streamHolderGameobject;
    
    //extended screen properties
    public GameObject extendedScreenUI;
    public DrasavoInputField extendedScreenNameText;
    public DrasavoText localIPAddressText;
    
    
    public void Initialize(DisplayManager.ActiveDisplay display)
    {
        myDisplay = display;
        
        displayNameText.Text = display.Name;
        displayNoText.Text = display.DisplayNo.ToString();
        
        switch (display.DisplayType)
        {
            case DisplayManager.DisplayType.PlayerScreen:
                
                displayTypeText.Text = "Player screen";
                playerScreenUI.SetActive(true);
                extendedScreenUI.SetActive(false);
                
                xValueInput.text = display.XSize.ToString();
                yValueInput.text = display.YSize.ToString();
                unitsDropdown.value = display.Units;
                unitsDropdown.RefreshShownValue();

                // Stream controls are revealed only while streaming is on; Applysettings uses this
                // holder's active state to decide whether to push stream settings.
                if (PlayerScreenStreaming.instance.isStreaming)
                {
                    streamHolderGameobject.SetActive(true);
                    localIPAddressText.Text = "IP address: " + NetworkUtilities.GetLocalIPAddress();
                    streamResolutionDropdown.value = display.StreamResolution;
                    streamResolutionDropdown.RefreshShownValue();
                    streamFramerateInput.text = display.StreamFramerate.ToString();
                }
                
                
                break;
            case DisplayManager.DisplayType.ExtendedGMScreen:
                
                displayTypeText.Text = "GM Extension screen";
                playerScreenUI.SetActive(false);
                extendedScreenUI.SetActive(true);
               
                extendedScreenNameText.text = display.Name;

                break;
        }
    }

    public void Applysettings()
    {
        // Stream values go to PlayerScreenStreaming first, then the display copies the streamer's
        // resulting resolution and framerate rather than the raw input.
        if (streamHolderGameobject.activeSelf)
        {
            PlayerScreenStreaming.instance.SetStreamFramerate(streamFramerateInput.text);
            PlayerScreenStreaming.instance.SetStreamResolution(streamResolutionDropdown.value);
            myDisplay.SetStreamResolution(PlayerScreenStreaming.instance.resolutionDropdownVal);
            myDisplay.SetStreamFramerate(PlayerScreenStreaming.instance.framerate);
        }
        
        switch (myDisplay.DisplayType)
        {
            case DisplayManager.DisplayType.PlayerScreen:
                
                // If either size field is blank, the size falls back to the screen resolution
                // divided by 60, in centimetres; e.g. 1920×1080 gives 32×18 with integer division.
                if (string.IsNullOrEmpty(xValueInput.text) || string.IsNullOrEmpty(yValueInput.text))
                {
                    // -1 is the local stream display, activated with its stream resolution and
                    // framerate; any other number updates a physical screen's camera.
                    if (myDisplay.DisplayNo == -1)
                    {
                        DisplayManager.ActivatePlayerStreamDisplay(Screen.width / 60, Screen.height / 60, UnitConversion.DistanceUnit.centimeter, myDisplay.SquareSize, myDisplay.StreamResolution, myDisplay.StreamFramerate);
                    }
                    else
                    {
                        DisplayManager.SetPlayerCamProperties(myDisplay.DisplayNo, Screen.width / 60, Screen.height / 60, UnitConversion.DistanceUnit.centimeter, myDisplay.SquareSize);
                    }
                }
                else
                {
                    // A bad value shows a prompt and returns before any display change, though the
                    // stream settings above may already have been applied.
                    if (!float.TryParse(xValueInput.text, out var xVal))
                    {
                        PromptManager.TempPrompt("Invalid X value",0);
                        return;
                    }
                    if (!float.TryParse(yValueInput.text, out var yVal))
                    {
                        PromptManager.TempPrompt("Invalid Y Value",0);
                        return;
                    }
                    if (myDisplay.DisplayNo == -1)
                    {
                        // Dropdown index 0 means centimetres; any other index means inches.
                        DisplayManager.ActivatePlayerStreamDisplay(xVal, yVal, unitsDropdown.value == 0 ? UnitConversion.DistanceUnit.centimeter : UnitConversion.DistanceUnit.inch, myDisplay.SquareSize, myDisplay.StreamResolution, myDisplay.StreamFramerate);
                    }
                    else
                    {
                        DisplayManager.SetPlayerCamProperties(myDisplay.DisplayNo, xVal, yVal, unitsDropdown.value == 0 ? UnitConversion.DistanceUnit.centimeter : UnitConversion.DistanceUnit.inch, myDisplay.SquareSize);
                    }
                }
                break;
            case DisplayManager.DisplayType.ExtendedGMScreen:
                
                // Re-activates the display under the name typed into the field.
                DisplayManager.ActivateDisplay(myDisplay.DisplayNo, extendedScreenNameText.text);
                break;
        }

    }

    public void DisableStream()
    {
        // The local stream is the only display stopped here: the stream ends, display -1 is
        // deactivated and this row destroys itself.
        if (myDisplay.DisplayNo == -1)
        {
            PlayerScreenStreaming.instance.StopStream();
            DisplayManager.DeactivateDisplay(-1);
            Destroy(this.gameObject);
            PromptManager.TempPrompt("Local streaming stopped");
        }
        else
        {
            // Physical screens stay active; the user only gets an alert.
            PromptManager.AlertPrompt("Projection can only be stopped for Local Streaming.\nA Physical screen can only be disabled by restarting the Quavobex Toolkit.");
        }
    }
    
}
