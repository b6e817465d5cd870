/*
 * Shows the current map's name on this object's TextButton, refreshing it when a map is about to
 * load or has been saved. It also lets the user rename the map, drag the map's content out, and
 * see a clickable cursor on hover. The map event subscriptions made in Start are removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DisplayMapName : MonoBehaviour, IDragHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler {
    // Start is called before the first frame update
    void Start() {
        MapManagerUpgrade.OnMapPreLoad += SetMapName;
        MapManagerUpgrade.OnMapSaved += SetMapName;
    }

    private void OnDestroy() {
        MapManagerUpgrade.OnMapPreLoad -= SetMapName;
        MapManagerUpgrade.OnMapSaved -= SetMapName;
    }

    private void SetMapName(ArkenMapUpgrade map) {
        GetComponent<TextButton>().Text = map.Name;
    }

    /// <summary>
    /// The prompt is pre-filled with "New Map" when no map metadata exists, otherwise with the
    /// current name; the entered text goes to MapManagerUpgrade.RenameMap.
    /// </summary>
    public void RenameMap() {
        if (MapManagerUpgrade.CurrentMapMeta == null) {
            PromptManager.InputPrompt("Enter a new name for this map", MapManagerUpgrade.RenameMap, "New Map");
        } else {
            PromptManager.InputPrompt("Enter a new name for this map", MapManagerUpgrade.RenameMap, MapManagerUpgrade.CurrentMapMeta.Name);
        }
    }

    /// <summary>
    /// Every drag event passes the current map's content to UIUtilities.CreateDraggable.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
        UIUtilities.CreateDraggable(MapManagerUpgrade.CurrentMapMetaContent);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        CursorManager.SetCursor(CursorManager.CursorHovering.Clickable);
    }

    public void OnPointerExit(PointerEventData eventData) {
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }
}
