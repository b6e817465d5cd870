using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scales against the rendering resolution of the canvas's own display instead of the main screen.
/// </summary>
public class FixedCanvasScaler : CanvasScaler
{
    private Canvas _attachedCanvas;
    private int _targetDisplay = 0;

    const float kLogBase = 2;

    protected override void Start()
    {
        base.Start();

        _attachedCanvas = GetComponent<Canvas>();
        // Until Start runs, display 0 is assumed.
        _targetDisplay = _attachedCanvas.targetDisplay;
        Debug.Log("Display created! " + _targetDisplay, gameObject);
    }

    public int targetDisplay
    {
        get { return _targetDisplay; }
        set {
            _targetDisplay = value;
            // Setting the display recomputes the scale at once.
            HandleScaleWithScreenSize();
        }
    }

    protected override void HandleScaleWithScreenSize()
    {
        // This is used when the display index is not among Display.displays, which lists only
        // connected displays.
        Vector2 referenceScreenResolution = new Vector2(1920, 1080);

        if (targetDisplay >= 0 && Display.displays.Length > targetDisplay)
        {
            // For example, with a reference of 1920x1080 and a display of 2560x1440, both ratios
            // are about 1.333, so every mode gives a scale of about 1.333.
            referenceScreenResolution = new Vector2(Display.displays[targetDisplay].renderingWidth, Display.displays[targetDisplay].renderingHeight);
        }

        float scaleFactor = 0;
        switch (m_ScreenMatchMode)
        {
            case ScreenMatchMode.MatchWidthOrHeight:
                {
                    // We take the log of the relative width and height before taking the average.
                    // Then we transform it back in the original space.
                    // the reason to transform in and out of logarithmic space is to have better behavior.
                    // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                    // In normal space the average would be (0.5 + 2) / 2 = 1.25
                    // In logarithmic space the average is (-1 + 1) / 2 = 0
                    float logWidth = Mathf.Log(referenceScreenResolution.x / m_ReferenceResolution.x, kLogBase);
                    float logHeight = Mathf.Log(referenceScreenResolution.y / m_ReferenceResolution.y, kLogBase);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                    break;
                }
            // For a 3840x1080 display against 1920x1080, Shrink takes the smaller ratio, 1, and
            // Expand the larger, 2.
            case ScreenMatchMode.Shrink:
                {
                    scaleFactor = Mathf.Min(referenceScreenResolution.x / m_ReferenceResolution.x, referenceScreenResolution.y / m_ReferenceResolution.y);
                    break;
                }
            case ScreenMatchMode.Expand:
                {
                    scaleFactor = Mathf.Max(referenceScreenResolution.x / m_ReferenceResolution.x, referenceScreenResolution.y / m_ReferenceResolution.y);
                    break;
                }
        }

        SetScaleFactor(scaleFactor);
        SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
    }
}
