/*
 * Colours the compass rose, outer circle and handle for their hover and dragging states. Disabling
 * the window switches its open button off and starts the side button's fade.
 */
using UnityEngine;

public class MapRotationWindow : MonoBehaviour
{
    public DrasavoButton openBtn;
    public SidePanelButtonFade sideFadeBtn;

    public DrasavoUIImage outsideCircle;
    public DrasavoUIImage compassRose;
    public DrasavoUIImage compassHandle;

    bool handleDragging;
    private void OnDisable()
    {
        openBtn.toggledOn = false;
        openBtn.RefreshButton();
        sideFadeBtn.StartFade();
    }

    public void ResetToNorthHover(bool hovered)
    {
        compassRose.color = hovered ? UISettings.UIHighlightColor : UISettings.UILightColor;
    }
    public void MapHandleHover(bool hovered)
    {
        // Hover changes are ignored while dragging, so leaving the handle mid-drag does not dim
        // it. DraggingHandle sets the colours instead.
        if (!handleDragging)
        {
            outsideCircle.color = hovered ? UISettings.UIHighlightColor : UISettings.UILightColor;
            compassHandle.color = hovered ? UISettings.UIHighlightColor : UISettings.UILightColor;
        }
    }
    public void DraggingHandle(bool dragging)
    {
        handleDragging = dragging;

        outsideCircle.color = dragging ? UISettings.UIHighlightColor : UISettings.UILightColor;
        compassHandle.color = dragging ? UISettings.UIHighlightColor : UISettings.UILightColor;
    }
}
