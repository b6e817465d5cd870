/*
 * Vertical layout group whose spacing and, optionally, padding scale with the UI percentage from
 * values captured on first enable. It listens for size changes only while enabled, and for the
 * global refresh trigger from Awake until destroyed, which forces an immediate rebuild.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DrasavoVerticalLayoutGroup : VerticalLayoutGroup
{
    /// <summary>
    /// -1 marks spacing as not yet captured.
    /// </summary>
    float startingSpacing = -1;
    float prevUIPercentage = 1;
    public bool paddingAffectedbyUI = true;

    RectOffset startPadding;

    protected override void Awake()
    {
        childForceExpandHeight = false;
        childForceExpandWidth = false;

        UIUtilities.OnTriggerUIRefresh += RefreshUI;
        base.Awake();
    }

    protected override void OnEnable()
    {
        if (startingSpacing == -1)
        {
            startingSpacing = spacing;
        }

        if(startPadding == null)
        {
            // Keeps the authored padding object; RefreshUI assigns new ones to m_Padding, so this
            // stays unscaled.
            startPadding = m_Padding;
        }

        // to do with UI
        prevUIPercentage = UISettings.UIPercentage;
        RefreshUI(UISettings.UIPercentage);


        childForceExpandHeight = false;
        childForceExpandWidth = false;

        UISettings.OnUISizeChanged += RefreshUI;
        base.OnEnable();
    }


    protected override void OnDisable()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDisable();
    }

    void RefreshUI()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Each padding side is floored, e.g. left 10 at 1.25 gives 12.
    /// </summary>
    void RefreshUI(float percentage)
    {
        spacing = startingSpacing * percentage;
        if (paddingAffectedbyUI)
        {
            m_Padding = new RectOffset(Mathf.FloorToInt(startPadding.left * percentage), Mathf.FloorToInt(startPadding.right * percentage),
            Mathf.FloorToInt(startPadding.top * percentage), Mathf.FloorToInt(startPadding.bottom * percentage));
        }

        prevUIPercentage = percentage;
    }

    /// <summary>
    /// Sets the unscaled spacing and applies the current percentage.
    /// </summary>
    public void SetSpacing(float value)
    {
        startingSpacing = value;

        RefreshUI(UISettings.UIPercentage);
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        UIUtilities.OnTriggerUIRefresh -= RefreshUI;
        base.OnDestroy();
    }

}
