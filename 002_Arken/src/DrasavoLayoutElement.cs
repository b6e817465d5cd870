/*
 * Layout element whose preferred width and height scale with the global UI percentage, blended by
 * percentageInfluence, from the values captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrasavoLayoutElement : LayoutElement
{
    float originalX;
    float originalY;

    public float percentageInfluence = 1;
    float prevUIPercentage = 1;

    protected override void Start()
    {
        originalX = preferredWidth;
        originalY = preferredHeight;
        base.Start();

        RefreshUI(UISettings.UIPercentage);
        UISettings.OnUISizeChanged += RefreshUI;
    }

    void RefreshUI(float percentage)
    {
        preferredWidth = originalX * Mathf.Lerp(1f, percentage, percentageInfluence);
        preferredHeight = originalY * Mathf.Lerp(1f, percentage, percentageInfluence);
        Debug.Log("Preferred values: " + preferredWidth + " - " + preferredHeight);
        // The layout is rebuilt only when the percentage differs from the last one seen, so a
        // first call at 1 rebuilds nothing.
        if (prevUIPercentage != percentage)
        {
            UIUtilities.RefreshLayout(GetComponent<RectTransform>());
            prevUIPercentage = percentage;
        }
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
