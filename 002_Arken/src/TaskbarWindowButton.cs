/*
 * One taskbar entry for one window state. Initialize runs after WindowManager has opened and
 * registered the window, so the state lookup finds it. The button shows as toggled while the
 * window is visible and untoggled while it is minimised. It destroys itself when the window
 * closes. Clicking it restores a hidden window, or minimises one that is already active and in
 * front.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TaskbarWindowButton : MonoBehaviour
{
    ArkenWindow myWindow;

    public GameObject closeBtn;

    public RawImage windowIcon;

    public void Initialize (string window, string windowType)
    {
        Debug.Log("Window: " + window + " -- " + windowType);
        // The name may be a file-based content name, so the lookup uses it together with the type.
        myWindow = WindowManager.GetWindowStateForWindowName (window, windowType);
        GetComponent<ArkenTextImageButton>().Text = myWindow.WindowName;
        GetComponent<ArkenTextImageButton>().toggledOn = true;
        GetComponent<ArkenTextImageButton>().RefreshButton();

        // Uses the same icon fallback order as the window header.
        var resource = Resources.Load("Textures/WindowIcons/" + window) as Texture2D;
        
        if(resource == null)
        {
            if (windowType == "note")
            {
                resource = Resources.Load("Textures/WindowIcons/Notes") as Texture2D;
            }
            else if (windowType == "sfx palette")
            {
                resource = Resources.Load("Textures/WindowIcons/SFX Palettes") as Texture2D;
            }
            else
            {
                resource = Resources.Load("Textures/WindowIcons/Generic Window") as Texture2D;
            }
        }

        windowIcon.texture = resource;

        myWindow.OnWindowClosed += WindowClosed;
        myWindow.OnWindowMinimised += WindowMinimised;
        myWindow.OnWindowUnMinimised += WindowUnminimised;

        // The window with this exact name gets no close button, so it can only be minimised from
        // here.
        if(myWindow.WindowName == "Shown Content")
        {
            closeBtn.SetActive(false);
        }
    }

    void WindowClosed (ArkenWindow window)
    {
        // Every window close reaches this handler through the event, so only a matching state
        // removes this button.
        if (window == myWindow)
        {
            Destroy (gameObject);
        }
    }

    /// <summary>
    /// Only the button's toggle look changes here; the window's visibility is handled elsewhere.
    /// </summary>
    void WindowMinimised (ArkenWindow window)
    {
        GetComponent<ArkenTextImageButton>().toggledOn = false;
        GetComponent<ArkenTextImageButton>().RefreshButton();
    }

    void WindowUnminimised (ArkenWindow window)
    {
        GetComponent<ArkenTextImageButton>().toggledOn = true;
        GetComponent<ArkenTextImageButton>().RefreshButton();
    }

    public void CloseWindow()
    {
        myWindow.CloseWindow();
    }

    public void WindowSelected ()
    {
        try
        {
            // The state is marked unminimised before the front check runs.
            WindowManager.WindowForName(myWindow.WindowName, this.myWindow.WindowType).SetMinimised(false);
            GameObject window = WindowManager.WindowObjectForName(myWindow.WindowName, this.myWindow.WindowType);
            bool simplyUnminimise = false;
            if (window != null)
            {
                // This runs before SetActive(true), so a hidden window is not active and the check
                // returns false, which keeps the window shown. An active window that is already in
                // front returns true.
                simplyUnminimise = window.GetComponent<ArkenWindowUI>().BringToFront();
            }
            window.SetActive(true);

            GetComponent<ArkenTextImageButton>().toggledOn = true;
            GetComponent<ArkenTextImageButton>().RefreshButton();

            // A true result means the click was on the window already in front, so the click
            // minimises it instead.
            if (simplyUnminimise)
            {
                WindowManager.WindowObjectForName(myWindow.WindowName, this.myWindow.WindowType).GetComponent<ArkenWindowUI>().Minimise();
            }
        }
        catch(System.Exception ex)
        {
            Debug.Log("Taskbar window selected crash!");
            Debug.Log("My window: " + myWindow);
            Debug.Log("My window name: " + myWindow.WindowName);
            Debug.Log("Window: " + WindowManager.WindowForName(myWindow.WindowName, this.myWindow.WindowType));
            Debug.Log("Gameobject: " + WindowManager.WindowObjectForName(myWindow.WindowName, this.myWindow.WindowType));
            // The diagnostics are logged first, then the exception is thrown on.
            throw ex;
        }
    }

    private void OnDestroy()
    {
        myWindow.OnWindowClosed -= WindowClosed;
        myWindow.OnWindowMinimised -= WindowMinimised;
        myWindow.OnWindowUnMinimised -= WindowUnminimised;
    }
}
