/*
 * Restores the window size at start from stored percentages of the screen. Nothing is restored
 * when no X percentage is stored, which the -1 default shows. On quit, the current size is saved
 * as percentages.
 */
using UnityEngine;

public class SetCorrectResolution : MonoBehaviour
{
    private void Start()
    {
        Debug.Log("Correct resolution start!");
        if (ConfigFileManager.GetVariable<float>("ScreenSizeXPercent", -1f) == -1)
        {
            Debug.Log("Resolution hasn't been set");
            return;
        }

        // The 0.5 defaults are used only when X is stored but Y is not.
        DisplayManager.SetScreenSizeByPercentage(
            ConfigFileManager.GetVariable<float>("ScreenSizeXPercent", 0.5f),
            ConfigFileManager.GetVariable<float>("ScreenSizeYPercent", 0.5f)
        );
    }

    private void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit called 3");
        DisplayManager.StoreCurrentScreenSizeByPercentage();
    }
}
