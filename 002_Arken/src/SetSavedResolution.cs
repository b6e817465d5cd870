using UnityEngine;

/// <summary>
/// At startup, reapplies the main display size and mode saved by GMScreenDisplay. Without saved
/// values, the current screen size is used.
/// </summary>
public class SetSavedResolution : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        //If we never saved a resolution, we want to return current settings..
        int screenWidth = 0;
        int screenHeight = 0;
        int fullScreen = 0;
        screenWidth = ConfigFileManager.GetVariable("MainScreenX", Screen.width);
        screenHeight = ConfigFileManager.GetVariable("MainScreenY", Screen.height);
        // 0 means fullscreen, matching the fullscreen dropdown index.
        fullScreen = ConfigFileManager.GetVariable("MainScreenFullscreen", 0);

        //Get last used display
        if (PlayerPrefs.HasKey("MainScreenDisplay"))
        {
            PlayerPrefs.GetInt("MainScreenDisplay");
        }
        
        // A width of 0 leaves the display as it is.
        if(screenWidth != 0)
            DisplayManager.SetMainDisplayProperties(0, screenWidth, screenHeight, fullScreen == 0);
        
    }
}
