/*
 * Drives a panel for choosing a screen and its use. Each enable rebuilds one button per available
 * display, and each button calls SetSelectedScreen. That call enables or disables the player and
 * GM mode buttons, and SetSelectedScreenMode then shows the matching property panels and passes
 * the selected screen to secondScreenPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AddNewScreenPanel : MonoBehaviour
{
    public List<GameObject> screenFunctionSelection;
    public List<GameObject> screenProperties;
    public GameObject screenPropertiesPlayer;
    public GameObject screenPropertiesGMExtenson;
    public List<GameObject> streamingProperties;
    public GameObject activateScreenBtn;
    public Transform screenHolder;
    public DrasavoButton playerScreenFunctionBtn;
    public DrasavoButton gmScreenFunctionBtn;
    public SecondScreenPanel secondScreenPanel;

    /// <summary>
    /// 0 = no mode, 1 = player screen, 2 = GM extension; reset to 0 on every enable.
    /// </summary>
    public int selectedSceenMode;
    
    void OnEnable()
    {
        selectedSceenMode = 0;
        // -2 means no screen picked, since -1 already marks the local stream display.
        selectedScreen = -2;
        
        LoadDisplays();
    }

    void LoadDisplays()
    {
        UIUtilities.ClearButtons(screenHolder);

        foreach (var display in DisplayManager.AvailableDisplays)
        {
            CreateScreenButton(display);
        }
    }

    void CreateScreenButton(DisplayManager.ActiveDisplay display)
    {
        // The stream display (-1) gets its own button prefab.
        if (display.DisplayNo == -1)
        {
            var obj = Instantiate(GameObjectReference.instance.availableStreamBtn, screenHolder);
            obj.GetComponent<ScreenSelectionButton>().Initialize(display, this);
        }
        else
        {
            var obj = Instantiate(GameObjectReference.instance.availableScreenBtn, screenHolder);
            obj.GetComponent<ScreenSelectionButton>().Initialize(display, this);
        }
    }

    int selectedScreen = -2;
    
    public void SetSelectedScreen(int screen)
    {
        selectedScreen = screen;

        // Only displays numbered above 0 can be GM extensions, and player mode is blocked once a
        // player screen is activated; e.g. picking screen 0 or the stream (-1) disables the GM
        // button.
        gmScreenFunctionBtn.interactable = screen > 0;
        playerScreenFunctionBtn.interactable = !DisplayManager.PlayerScreenActivated;

        // If the current mode has just become unavailable, it falls back to 0 and its button is
        // deselected.
        if (selectedSceenMode == 1 && !playerScreenFunctionBtn.interactable)
        {
            selectedSceenMode = 0;
            playerScreenFunctionBtn.ForceSelectionState(0);
            SetSelectedScreenMode(0);
        }
        if (selectedSceenMode == 2 && !gmScreenFunctionBtn.interactable)
        {
            selectedSceenMode = 0;
            gmScreenFunctionBtn.ForceSelectionState(0);
            SetSelectedScreenMode(0);
        }
        
        foreach (var tog in screenFunctionSelection)
        {
            tog.SetActive(true);
        }

        // Re-applies a still-valid mode so the property panels reflect the newly picked screen.
        if (selectedSceenMode > 0)
        {
            SetSelectedScreenMode(selectedSceenMode);
        }
    }

    public void SetSelectedScreenMode(int value)
    {
        selectedSceenMode = value;
        
        activateScreenBtn.SetActive(selectedSceenMode != 0);

        screenPropertiesPlayer.SetActive(false);
        screenPropertiesGMExtenson.SetActive(false);
        
        foreach (var prop in screenProperties)
        {
            prop.SetActive(selectedSceenMode > 0);
        }

        if (selectedSceenMode == 1)
        {
            screenPropertiesPlayer.SetActive(true);

            // Stream settings are switched on only when the stream display is selected.
            if (selectedScreen == -1)
            {
                foreach (var streamSetting in streamingProperties)
                {
                    streamSetting.SetActive(true);
                }
            }
            
            secondScreenPanel.Initialize(selectedScreen);
        }
        else
        {
            screenPropertiesGMExtenson.SetActive(true);
            
            secondScreenPanel.Initialize(selectedScreen);
        }
        
        playerScreenFunctionBtn.toggledOn = selectedSceenMode == 1;
        playerScreenFunctionBtn.RefreshButton();
        gmScreenFunctionBtn.toggledOn = selectedSceenMode == 2;
        gmScreenFunctionBtn.RefreshButton();
    }
    
    
}
