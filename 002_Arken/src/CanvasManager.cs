/*
 * Keeps per-display lookups of popup, popunder, raycaster and extended canvases, keyed by display
 * number, where -1 is the player screen rendered through a camera. Initialize creates the popup
 * pair for display 0 and arranges for the -1 entries to be removed when DisplayManager reports the
 * player screen deactivated. Each Register method keeps the first object given for a display and
 * ignores later ones. The property getters pick the display under the mouse through
 * InputManager.MouseScreen, while the ForDisplay methods take the display as an argument. Both
 * return null for a display with nothing registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CanvasManager
{
    static Dictionary<int, Transform> _popupCanvases;
    static Dictionary<int, Transform> _popUnderCanvases;
    static Dictionary<int, GraphicRaycaster> _regularCanvases;
    static Dictionary<int, ExtendedCanvas> _extendedCanvases;

    public static void Initialize ()
    {
        _popupCanvases = new Dictionary<int, Transform>();
        _popUnderCanvases = new Dictionary<int, Transform>();
        _regularCanvases = new Dictionary<int, GraphicRaycaster>();
        _extendedCanvases = new Dictionary<int, ExtendedCanvas>();

        // Only display 0 gets its popup layers here.
        CreatePopupCanvas(0);

        DisplayManager.OnPlayerScreenDeactivated += RemovePlayerScreenCanvas;
    }

    public static void CreatePopupCanvas(int display)
    {
        // Both come from prefabs on GameObjectReference. The popunder is registered as not a
        // player screen, so it becomes an overlay on the given display.
        GameObject popup = GameObject.Instantiate(GameObjectReference.instance.popupCanvas);
        GameObject popunder = GameObject.Instantiate(GameObjectReference.instance.popunderCanvas);

        RegisterPopupCanvas(display, popup);
        RegisterPopunderCanvas(display, popunder, false);
    }

    static void RemovePlayerScreenCanvas()
    {
        Debug.Log("Player screen deactivated - canvas");
        Debug.Log("Canvas exists: " + _extendedCanvases.ContainsKey(-1));
        // Only the extended canvas object is destroyed. The other three -1 entries are just
        // dropped from the lookups, so a later Register call for -1 is accepted again.
        if (_extendedCanvases.ContainsKey(-1))
        {
            GameObject.Destroy(_extendedCanvases[-1].gameObject);
            _popUnderCanvases.Remove(-1);
            _popupCanvases.Remove(-1);
            _regularCanvases.Remove(-1);
            _extendedCanvases.Remove(-1);
        }
    }

 

    public static void RegisterPopupCanvas(int display, GameObject popup)
    {
        if(_popupCanvases.ContainsKey(display)) return;
        // The player screen has no target display of its own. Its popup draws through the PlayerUI
        // camera on the PlayerCamUI sorting layer, and the scaler's target is set to -1 instead.
        if (display == -1) {
            popup.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            popup.GetComponent<Canvas>().worldCamera = CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI);
            popup.GetComponent<Canvas>().sortingLayerName = "PlayerCamUI";
            popup.GetComponent<FixedCanvasScaler>().targetDisplay = -1;
        }
        else popup.GetComponent<Canvas>().targetDisplay = display;
        _popupCanvases.Add(display, popup.transform);
    }

    public static void RegisterPopunderCanvas(int display, GameObject popunder, bool playerScreen)
    {
        if (_popUnderCanvases.ContainsKey(display)) return;
        
        // There are three cases. Display -1 uses the Player camera. A real display flagged as a
        // player screen also uses that camera but keeps its target display. Any other display
        // becomes a screen-space overlay.
        if (display == -1)
        {
            popunder.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            popunder.GetComponent<Canvas>().worldCamera = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            popunder.GetComponent<Canvas>().sortingLayerName = "PlayerCamUI";
           popunder.GetComponent<FixedCanvasScaler>().targetDisplay = -1;
        }
        else if (playerScreen)
        {
            popunder.GetComponent<Canvas>().targetDisplay = display;
            popunder.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera; 
            popunder.GetComponent<Canvas>().worldCamera = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            popunder.GetComponent<Canvas>().sortingLayerName = "PlayerCamUI";
        }
        else
        {
            popunder.GetComponent<Canvas>().targetDisplay = display;
            popunder.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        }
        _popUnderCanvases.Add(display, popunder.transform);
        
        Debug.Log("Adding canvas: " + display);
    }

    public static void RegisterRaycaster(int display, GraphicRaycaster caster)
    {
        if(_regularCanvases.ContainsKey(display)) return;
    
        
        
        _regularCanvases.Add(display, caster);
    }

    public static void RegisterExtendedCanvas(int display, ExtendedCanvas ec)
    {
        if(_extendedCanvases.ContainsKey(display)) return;
        _extendedCanvases.Add(display, ec);
    }

    /// <summary>
    /// Null when the display under the mouse has no popup canvas, so callers must check the result.
    /// </summary>
    public static Transform PopupCanvas
    {
        get
        {
            int screen = InputManager.MouseScreen;

            if(!_popupCanvases.ContainsKey(screen))
                return null;
            return _popupCanvases[screen];
        }
    }

    public static Transform PopunderCanvas
    {
        get
        {
            int screen = InputManager.MouseScreen;

            if(!_popUnderCanvases.ContainsKey(screen))
                return null;
            return _popUnderCanvases[screen];
        }
    }
    
    public static GraphicRaycaster CanvasRaycaster
    {
        get
        {
            return CanvasRaycasterForDisplay(InputManager.MouseScreen);
        }
    }

    public static GraphicRaycaster CanvasRaycasterForDisplay(int screen)
    {
        // Display 0 is filled lazily from the object tagged MainMenuCanvas the first time it is
        // asked for, so that object must exist by then.
        if(screen == 0 && !_regularCanvases.ContainsKey(screen)) {
            _regularCanvases.Add(0, GameObject.FindGameObjectWithTag("MainMenuCanvas").GetComponent<GraphicRaycaster>());
        }

        if(!_regularCanvases.ContainsKey(screen))
            return null;
        return _regularCanvases[screen];
    }

    public static ExtendedCanvas ExtendedCanvasForDisplay(int display)
    {
        if(_extendedCanvases.ContainsKey(display))
            return _extendedCanvases[display];
        return null;
    }

    public static Transform PopunderCanvasForDisplay(int display = 0)
    {
        if(_popUnderCanvases.ContainsKey(display))
            return _popUnderCanvases[display];
        return null;
    }

    public static Transform PopupCanvasForDisplay(int display)
    {
        if(_popupCanvases.ContainsKey(display))
            return _popupCanvases[display];
        return null;
    }
}
