/*
 * Gives code a static way to quit and a button handler for quitting. When the application quits,
 * the config variables are written out through ConfigFileManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuitApplication : MonoBehaviour
{

    public static void QuitSoftware()
    {
        Debug.Log("Quit application called");
        Application.Quit();
    }

    public void Quit()
    {
        Debug.Log("Quit button pressed");
        QuitSoftware();
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit called 1");
        ConfigFileManager.WriteConfigVariables();
    }
}
