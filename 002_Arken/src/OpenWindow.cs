/*
 * Button that opens a window by name through WindowManager. The lowercased name is also passed as
 * the window type. It marks itself toggled while the window lives, listens for that window's close
 * to switch the look back, and fades an optional side panel out on open and in on close. With
 * toggleWindow set, pressing it while the window is open closes the window instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OpenWindow : MonoBehaviour, IPointerDownHandler
{
    ArkenWindow myWindow;

    public string windowName;

    bool middleClick = false;

    public bool toggleWindow = false;

    public SidePanelButtonFade fadeButton;

    bool openWindowSubscribed = false;

    public void Open(string wName)
    {
        windowName = wName;
        Open();
    }

    public void Open()
    {
        // The type is the lowercased name, so "Notes", for example, is looked up with type
        // "notes".
        bool alreadyOpen = WindowManager.WindowOpened(windowName, this.windowName.ToLower());
        if (alreadyOpen && toggleWindow)
        {
            WindowManager.WindowObjectForName(windowName, this.windowName.ToLower()).GetComponent<ArkenWindowUI> ().CloseWindow ();
        }
        else
        {
            Debug.Log("Opening window: " + this.windowName, gameObject);
            // If the window already exists it is restored and brought forward, so the same state
            // comes back and the prompt below reports it.
            myWindow = WindowManager.OpenWindow (windowName, this.windowName.ToLower());
            if (fadeButton != null)
            {
                fadeButton.fadeInward = false;
                fadeButton.StartFade();
            }
            GetComponent<ArkenButton>().toggledOn = true;
            GetComponent<ArkenButton>().RefreshButton();
            if (transform.childCount > 0)
            {
                TextButton text = transform.GetChild(0).GetComponent<TextButton>();
                if (text != null)
                {
                    text.SetToggled(true);
                }
            }
            // Subscribes only once per window instance, so repeated opens don't add more handlers.
            myWindow.OnWindowClosed -= WindowClosed;
            myWindow.OnWindowClosed += WindowClosed;
            openWindowSubscribed = true;
            // The handlers above are refreshed even when the window was already open.
            if (alreadyOpen)
            {
                PromptManager.TempPrompt(windowName + " already open", 1);
            }
            middleClick = false;
        }
    }

    void WindowClosed(ArkenWindow w)
    {
        // Every instance of this button can hear closes of windows it did not open, so only its
        // own window resets its look.
        if(w == myWindow)
        {
            if (GetComponent<ArkenButton>() != null)
            {
                GetComponent<ArkenButton>().toggledOn = false;
                GetComponent<ArkenButton>().RefreshButton();
            }
            if (transform.childCount > 0)
            {
                TextButton text = transform.GetChild(0).GetComponent<TextButton>();
                if (text != null)
                {
                    text.SetToggled(false);
                }
            }
            if (fadeButton != null)
            {
                fadeButton.fadeInward = true;
                fadeButton.StartFade();
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A middle click opens only when a window name is set, and it never toggles a window
        // closed unless toggleWindow is on.
        if (eventData.button == PointerEventData.InputButton.Middle && !string.IsNullOrEmpty(this.windowName))
        {
            middleClick = true;
            Open();
        }
    }

    private void OnDestroy()
    {
        if(myWindow != null)
            myWindow.OnWindowClosed -= WindowClosed;
    }
}
