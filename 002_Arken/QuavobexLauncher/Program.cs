using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Launcher's start, doing the Unity player's part: registers the scene, loads it and runs
/// frames until Application.Quit. Web requests go where ARKEN_WEB_BASE points (the Servers stand-in).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        LauncherScenes.Register();
        SceneManager.LoadScene(LauncherScenes.Scene);
        EngineHost.RunUntilQuit();
    }
}
