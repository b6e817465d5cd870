/*
 * Each frame, fades this UI to 0.15 alpha and lets clicks pass through it while the user works on
 * the map. If onlyTransparentWhenExporting is set, it does this only in Export mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransparentWhenInteracting : MonoBehaviour
{
    private CanvasGroup myGroup;
    public bool onlyTransparentWhenExporting = false;
    // Start is called before the first frame update
    void Start() {
        myGroup = GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update() {
        if (onlyTransparentWhenExporting)
        {
            SetTransparency(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Export);
            return;
        }

        SetTransparency(MapObjectTransforms.instance.Interacting || PlaceMapTile.isDraggingTile || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Export || MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Bookmark);
    }

    void SetTransparency(bool interacting) {
        if (myGroup == null) {
            return;
        }

        // Turning off blocksRaycasts lets pointer input go through the faded panel to the map
        // beneath it.
        myGroup.alpha = interacting ? 0.15f : 1f;
        myGroup.blocksRaycasts = !interacting;
    }
}
