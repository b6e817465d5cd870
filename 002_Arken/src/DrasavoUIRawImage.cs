/*
 * Raw image that multiplies the size it had at Start by the UI percentage on each size change,
 * rebuilding its layout when the percentage changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrasavoUIRawImage : RawImage
{
    public float uiInfluence = 0;

    float originalX, originalY;
    float prevUIPercentage;

    protected override void Start()
    {

        UISettings.OnUISizeChanged += RefreshUI;

        base.Start();
        // The base size comes from Start and is scaled fully, e.g. 200x100 at percentage 0.8
        // becomes 160x80.
        originalX = (transform as RectTransform).sizeDelta.x;
        originalY = (transform as RectTransform).sizeDelta.y;
        prevUIPercentage = UISettings.UIPercentage;

        RefreshUI(UISettings.UIPercentage);
    }

    void RefreshUI(float percentage)
    {
        (transform as RectTransform).sizeDelta = new Vector2(originalX, originalY) * percentage;


        if (prevUIPercentage != percentage)
        {
            UIUtilities.RefreshLayout(GetComponent<RectTransform>());
            prevUIPercentage = percentage;
        }
    }

    /// <summary>
    /// Replaces the base size and rescales at once.
    /// </summary>
    public void SetOriginalSize(float x, float y)
    {
        originalX = x;
        originalY = y;
        RefreshUI(UISettings.UIPercentage);
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
