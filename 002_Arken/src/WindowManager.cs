/*
 * Static registry for all windows. A list keeps every window state ever registered, and a
 * dictionary maps each currently live state to its GameObject. OpenWindow restores an existing
 * window or instantiates a prefab whose ArkenWindowUI registers itself. It then raises
 * OnWindowOpened for new instances and OnWindowsChanged every time. Each registered state's close
 * event is routed to CloseWindow, which destroys the object and drops it from the dictionary while
 * leaving the state in the list. This lets a reopened window reuse its size, position and
 * fullscreen flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowManager : MonoBehaviour
{
    public static WindowManager instance;

    /// <summary>
    /// Entries are added in RegisterWindow and not removed by CloseWindow.
    /// </summary>
    static List<ArkenWindow> _windowStates;
    /// <summary>
    /// Holds only windows whose GameObject is still live; the Opened and ForName lookups search
    /// here.
    /// </summary>
    static Dictionary<ArkenWindow, GameObject> _registeredWindows;

    public static event StringStringEvent OnWindowOpened;
    public static event StringStringEvent OnWindowClosed;

    public static event VoidEvent OnWindowsChanged;

    public RectTransform taskbarAnchor;
    public RectTransform arkenbarAnchor;

    void Awake ()
    {
        // The attach-point methods read this instance, so they need Awake to have run.
        instance = this;
        Initialize();
    }

    public static void Initialize ()
    {
        _registeredWindows = new Dictionary<ArkenWindow, GameObject> ();
        _windowStates = new List<ArkenWindow> ();
    }

    public static void RegisterWindow (ArkenWindow w, GameObject g)
    {
        if (!_registeredWindows.ContainsKey (w))
        {
            _registeredWindows.Add (w, g);
        }
        // The close handler is added only when the state is first listed, so a reopened state
        // keeps a single handler.
        if (!_windowStates.Contains (w))
        {
            Debug.Log("Registering window: " + w.WindowName + " -- " + w.WindowType);
            _windowStates.Add (w);
            w.OnWindowClosed += CloseWindow;
        }
    }

    /// <summary>
    /// Searches every state ever registered, closed windows included, and returns the first
    /// matching name and type.
    /// </summary>
    public static ArkenWindow GetWindowStateForWindowName (string windowName, string wType)
    {
        foreach (ArkenWindow window in _windowStates)
        {
            if (window.WindowName == windowName && window.WindowType == wType)
            {
                return window;
            }
        }
        return null;
    }

    /// <summary>
    /// True only while a live GameObject is registered for that name and type.
    /// </summary>
    public static bool WindowOpened (string windowName, string wType)
    {
        foreach (ArkenWindow window in _registeredWindows.Keys)
        {
            if(window.WindowName == windowName && window.WindowType == wType)
            {
                return true;
            }
        }
        return false;
    }

    public static Dictionary<ArkenWindow, GameObject> RegisteredWindows
    {
        get
        {
            return _registeredWindows;
        }
    }

    public static ArkenWindow WindowForName (string name, string wType)
    {
        foreach(ArkenWindow window in _registeredWindows.Keys)
        {
            if (window.WindowName == name && window.WindowType == wType)
            {
                return window;
            }
        }

        return null;
    }

    public static GameObject WindowObjectForName (string name, string wType)
    {
        ArkenWindow window = WindowForName(name, wType);
        if (window != null)
        {
            return _registeredWindows [window];
        }
        return null;
    }

    /// <summary>
    /// Only screen 0 has an anchor; every other screen number returns null.
    /// </summary>
    public static RectTransform BottomAttachPoint(int screenNo)
    {
        if(screenNo == 0)
        {
            return instance.taskbarAnchor;
        }

        return null;
    }

    public static RectTransform RightAttachPoint(int screenNo)
    {
        if (screenNo == 0)
        {
            return instance.arkenbarAnchor;
        }

        return null;
    }

    public static ArkenWindow OpenWindow (string windowName, string wType)
    {
        Debug.Log ("Opening window: " + windowName + " -- " + wType);
        string fileName = "";

        // A name shaped like "A|B" loads file B and uses its content name as the window name,
        // while A names the prefab.
        if (windowName.IndexOf ('|') > -1)
        {
            fileName = FilesManager.GetContentName(FilesManager.LoadFile(windowName.Split('|')[1], false));
            // If a window with that content name is already registered it is reactivated and
            // returned without instantiating the prefab.
            if(WindowForName (fileName, wType) != null)
            {
                GameObject go = WindowObjectForName (fileName, wType);
                go.SetActive (true);
                go.GetComponent<ArkenWindowUI> ().Window.SetMinimised (false);
                go.GetComponent<ArkenWindowUI> ().BringToFront ();
                if (OnWindowsChanged != null)
                {
                    OnWindowsChanged();
                }
                return WindowForName (fileName, wType);
            }
            // From here on, windowName is the prefab part and fileName is the window's name.
            windowName = windowName.Split('|')[0];
        }

        GameObject window = WindowObjectForName (string.IsNullOrEmpty(fileName) ? windowName : fileName, wType);

        if (window == null)
        {
            // The prefab path comes from the prefab name, never from the file's content name.
            var resource = Resources.Load("Prefabs/UI/Windows/" + windowName);

            if (resource == null)
            {
                PromptManager.TempPrompt("This window doesn't exist!", 1f);
                return null;
            }

            GameObject go = Instantiate(resource, CanvasManager.CanvasRaycaster.transform) as GameObject;

            // Initialize registers the state, so the WindowForName lookup at the end can find it.
            if (string.IsNullOrEmpty(fileName))
            {
                go.GetComponent<ArkenWindowUI>().Initialize();
            }
            else
            {
                go.GetComponent<ArkenWindowUI> ().Initialize (fileName);
            }

            window = go;

            // Raised only for newly instantiated windows, which gives the taskbar one button per
            // window.
            if (OnWindowOpened != null)
            {
                OnWindowOpened (String.IsNullOrEmpty(fileName) ? windowName : fileName, wType);
            }
        }
        // Runs for both new and existing windows: show it, clear the minimised flag, and raise it
        // to the front.
        window.SetActive (true);
        window.GetComponent<ArkenWindowUI> ().Window.SetMinimised (false);
        window.GetComponent<ArkenWindowUI> ().BringToFront ();

        if (OnWindowsChanged != null)
        {
            OnWindowsChanged();
        }

        Debug.Log("Window opened: " + windowName);
        return WindowForName(string.IsNullOrEmpty(fileName) ? windowName : fileName, wType);
    }

    /// <summary>
    /// Hooked to each registered state's close event; removing the dictionary entry makes
    /// WindowOpened return false for this window.
    /// </summary>
    public static void CloseWindow (ArkenWindow window)
    {
        Debug.Log("Closing window: " + window.WindowName);
        if (_registeredWindows.ContainsKey (window))
        {
            UnityEngine.Object.Destroy(_registeredWindows [window]);
            _registeredWindows.Remove(window);
        }

        // Both events fire even when no object was registered for the state.
        if (OnWindowClosed != null)
        {
            OnWindowClosed(window.WindowName, window.WindowType);
        }

        if (OnWindowsChanged != null)
        {
            OnWindowsChanged();
        }
    }

    /// <summary>
    /// Each window is both flagged as minimised and hidden; no window event is raised from here.
    /// </summary>
    public static void MinimiseAllWindows ()
    {
        foreach(ArkenWindow window in _registeredWindows.Keys)
        {
            window.SetMinimised(true);
            _registeredWindows [window].SetActive(false);
        }
    }
}
