/*
 * Shows a restart-required alert each time the object is enabled. Restart quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartApplication : MonoBehaviour
{

    private void OnEnable()
    {
        PromptManager.AlertPrompt("The Launcher has been updated and must now restart");
    }

    void Restart()
    {
        Application.Quit();
    }
}
