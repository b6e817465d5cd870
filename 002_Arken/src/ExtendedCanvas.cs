/*
 * Sets up one extended UI, either for a numbered display or for a given camera. For a display it
 * points the canvases and camera at that display; for a camera it renders in camera space. Both
 * paths register the popup canvas, popunder canvas and raycaster with CanvasManager under one key,
 * the display number or -1. They also point the FixedCanvasScaler at the same target. The camera
 * path, and displays of the player screen type, lose all children under the popunder canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtendedCanvas : MonoBehaviour
{
    public GameObject popunderCanvas;
    public GameObject extendedCanvas;
    public GameObject popupCanvas;
    public Camera extendedCam;
    public GameObject hideUIImage;
    public DrasavoText displayName;

    public void Initialize(DisplayManager.ActiveDisplay display)
    {
        int no = display.DisplayNo;
        string name = display.Name;

        //set both canvases on same display to function together
        extendedCanvas.GetComponent<Canvas>().targetDisplay = no;
        extendedCam.targetDisplay = no;

        // The popunder registration passes true only when the display is a player screen.
        CanvasManager.RegisterPopupCanvas(no, popupCanvas);
        CanvasManager.RegisterPopunderCanvas(no, popunderCanvas, display.DisplayType == DisplayManager.DisplayType.PlayerScreen);
        CanvasManager.RegisterRaycaster(no, extendedCanvas.GetComponent<GraphicRaycaster>());

        hideUIImage.GetComponent<Canvas>().targetDisplay = no;

        extendedCanvas.GetComponent<FixedCanvasScaler>().targetDisplay = display.DisplayNo;

        displayName.Text = name;

        // Popunder children are removed only for player screen displays.
        if(display.DisplayType == DisplayManager.DisplayType.PlayerScreen)
        {
            // Counts down from the last child so every index stays valid while children are
            // destroyed.
            for (int i = popunderCanvas.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(popunderCanvas.transform.GetChild(i).gameObject);
            }
        }
    }

    public void Initialize(Camera c)
    {
        extendedCanvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        extendedCanvas.GetComponent<Canvas>().worldCamera = c;

        // The key -1 identifies this camera-based set, apart from the display-number keys used by
        // the other overload.
        CanvasManager.RegisterPopupCanvas(-1, popupCanvas);
        CanvasManager.RegisterPopunderCanvas(-1, popunderCanvas, true);
        CanvasManager.RegisterRaycaster(-1, extendedCanvas.GetComponent<GraphicRaycaster>());

        hideUIImage.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        // The hide-UI image is drawn through the player camera, not through the camera passed in.
        hideUIImage.GetComponent<Canvas>().worldCamera = CameraManagement.GetCamera(CameraManagement.Cameras.Player);

        extendedCanvas.GetComponent<FixedCanvasScaler>().targetDisplay = -1;

        for (int i = popunderCanvas.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(popunderCanvas.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Updates only the shown label, not any registration.
    /// </summary>
    public void ChangeName(string newName)
    {
        displayName.Text = newName;
    }
}
