/*
 * Resizes a RectTransform with the global UI scale. It keeps its first non-zero size as the base
 * and reapplies the scale on enable, on start and whenever UISettings reports a new size.
 */
using UnityEngine;

public class ArkenBlankSpace : MonoBehaviour
{
    /// <summary>
    /// Sets how much of the UI scale applies: 0 keeps the base size and 1 applies the full scale.
    /// Mathf.Lerp clamps values outside 0-1.
    /// </summary>
    public float percentageInfluence = 1;
    public bool influenceX = true;
    public bool influenceY = true;

    public bool hasDependentUI = true;

    private float originalX;
    private float originalY;

    protected void Start()
    {
        UISettings.OnUISizeChanged += RefreshUI;

        // The base size is captured only while both stored values are zero, so a size set earlier
        // through SetOriginalSize is kept.
        if (originalX == 0 && originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        RefreshUI(UISettings.UIPercentage);
    }

    protected void OnRectTransformDimensionsChange()
    {
    }

    protected void OnEnable()
    {
        if (originalX == 0 && originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        RefreshUI(UISettings.UIPercentage);
    }

    private void RefreshUI(float percentage)
    {
        bool xAnchored = ((RectTransform)transform).anchorMin.x == 0 && ((RectTransform)transform).anchorMax.x == 1;
        bool yAnchored = ((RectTransform)transform).anchorMin.y == 0 && ((RectTransform)transform).anchorMax.y == 1;

        Vector2 newSize = new Vector2(originalX, originalY);

        if (influenceX)
        {
            // Example: a base width of 100 at scale 1.5 with influence 0.5 gives Lerp(1, 1.5, 0.5)
            // = 1.25, so the width becomes 125.
            newSize = new Vector2(originalX * Mathf.Lerp(1, percentage, percentageInfluence), newSize.y);
        }

        if (influenceY)
        {
            newSize = new Vector2(newSize.x, originalY * Mathf.Lerp(1, percentage, percentageInfluence));
        }

        ((RectTransform)transform).sizeDelta = newSize;
    }

    /// <summary>
    /// Replaces the base size and applies the current scale to it at once.
    /// </summary>
    public void SetOriginalSize(float x, float y)
    {
        originalX = x;
        originalY = y;
        RefreshUI(UISettings.UIPercentage);
    }

    public void SetOriginalSize(Vector2 size)
    {
        SetOriginalSize(size.x, size.y);
    }

    /// <summary>
    /// Removes the static size hook so destroyed objects are no longer called.
    /// </summary>
    protected void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
    }
}
