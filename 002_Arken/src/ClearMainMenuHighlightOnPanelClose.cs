/*
 * When this panel is disabled, it clears the linked button's toggled state and redraws the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClearMainMenuHighlightOnPanelClose : MonoBehaviour
{
    public TextButton btn;

    private void OnDisable()
    {
        btn.toggledOn = false;
        btn.RefreshButton();
    }
}
