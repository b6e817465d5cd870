using UnityEngine;

/// <summary>
/// Puts the main (GM) window back into windowed mode after a player display is activated, so
/// both windows stay reachable.
/// </summary>
public class WindowHandler
{
    public void WindowedMode()
    {
        Screen.fullScreenMode = FullScreenMode.Windowed;
    }
}
