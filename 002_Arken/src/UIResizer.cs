/*
 * Keeps a resizer handle's horizontal offset within limits and stores it per resizerName in the
 * config file. The stored value is unscaled and is multiplied by UISettings.UIPercentage when
 * applied. Start and UI size changes load it; UpdateSize clamps it, and UpdateSizeComplete
 * flattens the handle vertically and saves it.
 */
using UnityEngine;

public class UIResizer : MonoBehaviour
{
    public RectTransform resizer;
    public float minWidth = 700f;
    public string resizerName;

    private void Start()
    {
        // If nothing is saved, the default is the current x plus 100. For example, a saved 800 at
        // percentage 1.25 gives an offset of 1000.
        resizer.anchoredPosition = new Vector3(ConfigFileManager.GetVariable("UIResize" + resizerName, resizer.anchoredPosition.x + 100), 0) * UISettings.UIPercentage;
        UpdateSizeComplete();
    }
    private void OnEnable()
    {
        UISettings.OnUISizeChanged += UISizeChanged;
    }
    private void OnDisable()
    {
        UISettings.OnUISizeChanged -= UISizeChanged;
    }
    private void UISizeChanged(float percentage)
    {
        resizer.anchoredPosition = new Vector3(ConfigFileManager.GetVariable("UIResize" + resizerName, resizer.anchoredPosition.x), 0) * UISettings.UIPercentage;
        UpdateSize();
    }

    public void UpdateSize()
    {
        // The lower bound is minWidth × percentage, for example 700 × 1.25 = 875. The upper bound
        // is half the parent's width. If half the width is below the minimum, the second clamp
        // wins.
        if (resizer.anchoredPosition.x < minWidth * UISettings.UIPercentage)
        {
            resizer.anchoredPosition = new Vector2(minWidth * UISettings.UIPercentage, resizer.anchoredPosition.y);
        }
        if (resizer.anchoredPosition.x > ((RectTransform)transform.parent).rect.width / 2)
        {
            resizer.anchoredPosition = new Vector2(((RectTransform)transform.parent).rect.width / 2, resizer.anchoredPosition.y);
        }
        GetComponent<AnchoredPanel>().ForceRefresh();
    }

    public void UpdateSizeComplete()
    {
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
        resizer.position = new Vector3(resizer.position.x, 0);
        resizer.offsetMax = new Vector2(resizer.offsetMax.x, 0);
        resizer.offsetMin = new Vector2(resizer.offsetMin.x, 0);
        // Dividing by the percentage saves the unscaled value, so 1000 at 1.25 is stored as 800.
        ConfigFileManager.SetConfigVariable("UIResize" + resizerName, resizer.anchoredPosition.x / UISettings.UIPercentage);
        GetComponent<AnchoredPanel>().ForceRefresh();
    }

    public void SetUICursor(bool resizeHovered)
    {
        CursorManager.SetCursor(resizeHovered ? CursorManager.CursorHovering.ResizeableLeft : CursorManager.CursorHovering.None);
    }
}
