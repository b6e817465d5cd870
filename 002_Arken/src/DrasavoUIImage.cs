/*
 * Image that scales its size with the UI percentage from a base size captured the first time it is
 * enabled, and rebuilds its layout when the percentage changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrasavoUIImage : Image
{
    /// <summary>
    /// Blend between no scaling (0) and full UI scaling (1); e.g. percentage 1.5 with influence 0.5
    /// gives factor 1.25.
    /// </summary>
    public float percentageInfluence = 1;
    public float extraMultiplier = 1;

    float originalX, originalY;

    float prevUIPercentage = 1;

    protected override void Start()
    {
        base.Start();
        RefreshUI(UISettings.UIPercentage);

        UISettings.OnUISizeChanged += RefreshUI;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
    }

    protected override void OnEnable()
    {
        // The base size is captured once; a zero size counts as not yet captured.
        if (originalX == 0 && originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        prevUIPercentage = UISettings.UIPercentage;
        base.OnEnable();
    }

    void RefreshUI(float percentage)
    {
        // An axis stretched across its parent (anchors 0 to 1) keeps its original delta, since
        // sizeDelta there is an offset from the anchors rather than a size.
        bool horizontalAnchored = (transform as RectTransform).anchorMin.x == 0 && (transform as RectTransform).anchorMax.x == 1;
        bool verticalAnchored = (transform as RectTransform).anchorMin.y == 0 && (transform as RectTransform).anchorMax.y == 1;

        (transform as RectTransform).sizeDelta = new Vector2(horizontalAnchored ? originalX : originalX * Mathf.Lerp(1, percentage, percentageInfluence) * extraMultiplier,
            verticalAnchored ? originalY : originalY * Mathf.Lerp(1, percentage, percentageInfluence) * extraMultiplier);

        // Rebuilds only when the percentage differs from the last one seen, so SetOriginalSize at
        // the same percentage resizes without a rebuild.
        if (prevUIPercentage != percentage)
        {
            UIUtilities.RefreshLayout(GetComponent<RectTransform>());
            prevUIPercentage = percentage;
        }
    }

    /// <summary>
    /// Replaces the base size and reapplies scaling at once.
    /// </summary>
    public void SetOriginalSize(float x, float y)
    {
        originalX = x;
        originalY = y;
        RefreshUI(UISettings.UIPercentage);
    }

    public Vector2 OriginalSize
    {
        get
        {
            return new Vector2(originalX, originalY);
        }
    }

    public void SetOriginalSize(Vector2 size)
    {
        SetOriginalSize(size.x, size.y);
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
