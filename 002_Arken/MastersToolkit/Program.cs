using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The Toolkit's start: the player's part, registering the scenes, loading the first and running frames until quit.</summary>
static class Program
{
    static void Main()
    {
        ToolkitScenes.Register();
        SceneManager.LoadScene(ToolkitScenes.FirstScene);
        EngineHost.RunUntilQuit();
    }
}
