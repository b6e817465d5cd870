/*
 * Toggles the eraser options panel; opening it also switches tile placement to the eraser tool.
 */
using UnityEngine;

public class EraserButton : MonoBehaviour {
    public GameObject eraserPanel;

    public void ButtonPressed() {
        if (!eraserPanel.activeSelf) {
            eraserPanel.SetActive(true);
            PlaceMapTile.instance.EraserTool();
        } else {
            eraserPanel.SetActive(false);
        }
    }
}
