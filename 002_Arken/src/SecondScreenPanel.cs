/*
 * A dialog that switches on a second screen. Initialize sets the target display (−1 means a
 * network stream) and fills the fields from saved config. Activate then either sets up a player
 * screen from the physical size, unit and square size, or turns the display on as a named
 * extension screen. For the player screen, the values are checked, saved back to config as the
 * next defaults, and used to start the stream or to point the player canvas and camera at the
 * chosen display. The window closes only when setup finishes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SecondScreenPanel : MonoBehaviour
{
    [SerializeField]
    TMP_InputField widthField;
    [SerializeField]
    TMP_InputField heightField;
    [SerializeField]
    TMP_Dropdown unitTypeDropdown;

    [SerializeField]
    TMP_InputField squareSizeField;
    
    [SerializeField]
    DrasavoDropdown streamSizeDropdown;
    [SerializeField]
    TMP_InputField streamFramerateField;
    
    public DrasavoInputField extensionScreenName;
    public DrasavoWindowUI window;
    public DrasavoText localIPAddress;
    public AddNewScreenPanel newScreenPanel;

    /// <summary>
    /// Display number chosen for this panel, or −1 for streaming.
    /// </summary>
    int proposedScreen;
    bool streaming;

    public void Initialize(int screen)
    {
        proposedScreen = screen;
        extensionScreenName.text = DisplayManager.ActiveDisplayForDisplayNo(screen).Name;
        // Defaults used when nothing is stored: width 69.8 and height 39.3, in unit index 0
        // (centimeters).
        widthField.text = ConfigFileManager.GetVariable("SecondScreenX", "69.8");
        heightField.text = ConfigFileManager.GetVariable("SecondScreenY", "39.3");
        unitTypeDropdown.value = ConfigFileManager.GetVariable("SecondScreenUnit", 0);

        streaming = screen == -1;
        if (streaming)
        {
            // Only streaming mode shows the local IP address.
            localIPAddress.Text = NetworkUtilities.GetLocalIPAddress();
        }
    }

    public void Activate()
    {
        // Screen mode 1 sets up a player view; any other mode activates a plain extension screen.
        if (newScreenPanel.selectedSceenMode == 1)
        {
            ConfirmPressed();
            return;
        }
        ActivateExtensionScreen();
    }

    public void ConfirmPressed()
    {
        float cm_width;
        float cm_height;
        float squareSize;
        UnitConversion.DistanceUnit unit;

        if(string.IsNullOrEmpty(widthField.text) || string.IsNullOrEmpty(heightField.text))
        {
            // With width or height left blank, the size comes from the window instead, for example
            // 1920 × 1080 gives 32 × 18 centimeters with a square size of 1. None of the fields
            // are parsed in this case.
            cm_width = Screen.width / 60;
            cm_height = Screen.height / 60;
            unit = UnitConversion.DistanceUnit.centimeter;
            squareSize = 1f;
        }
        else
        {         
            //Valdiate values
            if (!float.TryParse(widthField.text, out cm_width))
            {
                PromptManager.AlertPrompt("Width value is not valid number");
                return;
            }

            if (!float.TryParse(heightField.text, out cm_height))
            {
                PromptManager.AlertPrompt("Height value is not valid number");
                return;
            }

            // The square size must parse too, but only width and height are tested to be greater
            // than 0 below.
            if (!float.TryParse(squareSizeField.text, out squareSize))
            {
                PromptManager.AlertPrompt("Square size value is not valid number");
                return;
            }

            if (cm_width <= 0 || cm_height <= 0)
            {
                PromptManager.AlertPrompt("Values must be greater than 0");
                return;
            }

            //Set unit type
            Debug.Log("Unit value: " + unitTypeDropdown.value);
            // Unit index 0 means centimeters; any other index means inches.
            unit = unitTypeDropdown.value == 0 ? UnitConversion.DistanceUnit.centimeter : UnitConversion.DistanceUnit.inch;
        }

        //Write these as default values
        ConfigFileManager.SetConfigVariable("SecondScreenX", widthField.text);
        ConfigFileManager.SetConfigVariable("SecondScreenY", heightField.text);
        ConfigFileManager.SetConfigVariable("SecondScreenUnit", unitTypeDropdown.value);
        ConfigFileManager.SetConfigVariable("SecondScreenSquareSize", squareSizeField.text);

        //Toggle secondary screen on
        if (streaming)
        {
            // The camera is enabled and the stream is configured and started before the display is
            // registered, and the framerate is then read back from the streaming instance rather
            // than from the field text.
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).enabled = true;
            PlayerScreenStreaming.instance.SetStreamResolution(streamSizeDropdown.value);
            PlayerScreenStreaming.instance.SetStreamFramerate(streamFramerateField.text);
            PlayerScreenStreaming.instance.StartStream();
            DisplayManager.ActivatePlayerStreamDisplay(
                cm_width, cm_height, unit, squareSize,
                streamSizeDropdown.value, PlayerScreenStreaming.instance.framerate);
        }
        else
        {
            // The player canvas is found by its "PlayerCanvas" tag and moved to the chosen display
            // before the camera properties are set.
            GameObject.FindGameObjectWithTag("PlayerCanvas").GetComponent<Canvas>().targetDisplay = proposedScreen;
            DisplayManager.SetPlayerCamProperties(
                proposedScreen, cm_width, cm_height, unit, squareSize);
        
        }
        // Every failed check above returns early, so the window stays open until the input is
        // valid.
        window.CloseWindow();
    }

    public void ActivateExtensionScreen()
    {
        // An empty name shows an alert and leaves the window open.
        if(string.IsNullOrEmpty(extensionScreenName.text))
        {
            PromptManager.AlertPrompt("You must enter a name for the screen");
            return;
        }

        DisplayManager.ActivateDisplay(proposedScreen, extensionScreenName.text);
        window.CloseWindow();
    }

    private void Update()
    {
        // Tab moves focus from width to height, and Shift+Tab moves it from height back to width.
        // No other field changes focus here.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (!InputManager.ShiftHeld)
            {
                if(widthField.isFocused)
                {
                    heightField.Select();
                    return;
                }
            }
            else
            {
                if(heightField.isFocused)
                {
                    widthField.Select();
                }
            }
        }
    }
}
