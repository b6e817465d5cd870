/*
 * Opens the content selector either as a floating window or as a docked panel, based on the
 * "CartographerContentSelectorDocked" config value. Open either opens the window or toggles the
 * docked panel. DockStateChanged is subscribed to
 * CartographerContentSelectionMenu.OnDockStatusChanged; it stores the choice and switches between
 * the two forms, closing the window or hiding the panel so that only one is shown. WindowClosed
 * starts the side button fade when the window closes while the docked panel is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenContentSelectionPanel : MonoBehaviour {
    public SidePanelButtonFade buttonFade;
    public GameObject dockedPanel, dockedPanelWindowButtons;
    public ArkenWindowUI assetBrowserWindow;

    // Start is called before the first frame update
    void Start() {
        CartographerContentSelectionMenu.OnDockStatusChanged += DockStateChanged;
    }

    void OnDestroy() {
        CartographerContentSelectionMenu.OnDockStatusChanged -= DockStateChanged;
    }

    public void Open() {
        // Window mode: clears the static docked flag, hides the docked panel and its buttons, and
        // subscribes WindowClosed when a window state exists. The window is looked up by its name
        // and by its lower-case name.
        if (!ConfigFileManager.GetVariable("CartographerContentSelectorDocked", false)) {
            CartographerContentSelectionMenu.docked = false;
            GetComponent<OpenWindow>().Open();
            dockedPanel.SetActive(false);
            dockedPanelWindowButtons.SetActive(false);
            if (WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()) != null) {
                WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()).OnWindowClosed += WindowClosed;
            }
        } else {
            CartographerContentSelectionMenu.docked = true;
            // Docked mode toggles the panel, so a second Open hides it; the window buttons follow
            // the panel, and any open window is closed.
            dockedPanel.SetActive(!dockedPanel.activeSelf);
            dockedPanelWindowButtons.SetActive(dockedPanel.activeSelf);
            assetBrowserWindow.Initialize("");
            ArkenWindow window = WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower());
            if (window != null) {
                window.CloseWindow();
            }
            GetComponent<ArkenButton>().toggledOn = dockedPanel.activeSelf;
            GetComponent<ArkenButton>().RefreshButton();
            // The fade starts only when this call has just hidden the docked panel.
            if (!dockedPanel.activeSelf) {
                buttonFade.StartFade();
            }
        }
    }

    void WindowClosed(ArkenWindow window) {
        // Reacts only to the window named by this object's OpenWindow.
        if (window.WindowName == GetComponent<OpenWindow>().windowName) {
            if (!dockedPanel.activeSelf) {
                buttonFade.StartFade();
            }
        }
    }

    void DockStateChanged(bool docked) {
        // The new state is stored first, so the next Open picks the matching mode.
        ConfigFileManager.SetConfigVariable("CartographerContentSelectorDocked", docked);
        if (docked) {
            dockedPanel.SetActive(true);
            dockedPanelWindowButtons.SetActive(true);
            Debug.Log("Window: " + GetComponent<OpenWindow>(), gameObject);
            if (WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()) != null) {
                WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()).CloseWindow();
            }
            GetComponent<ArkenButton>().toggledOn = dockedPanel.activeSelf;
            GetComponent<ArkenButton>().RefreshButton();
        } else {
            dockedPanel.SetActive(false);
            dockedPanelWindowButtons.SetActive(false);
            // After undocking, the window is opened and WindowClosed is subscribed to it, as in
            // Open.
            GetComponent<OpenWindow>().Open();
            assetBrowserWindow.Initialize("");
            if (WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()) != null) {
                WindowManager.GetWindowStateForWindowName(GetComponent<OpenWindow>().windowName, GetComponent<OpenWindow>().windowName.ToLower()).OnWindowClosed += WindowClosed;
            }
        }
    }
}
