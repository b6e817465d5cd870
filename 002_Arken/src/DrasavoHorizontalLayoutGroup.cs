/*
 * Horizontal layout group whose spacing, and optionally its padding, follow the global UI
 * percentage. Each refresh recomputes from base values captured from the inspector. Child
 * force-expand is switched off in Awake, before the base class initialises.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DrasavoHorizontalLayoutGroup : HorizontalLayoutGroup
{
    /// <summary>
    /// -1 marks the base spacing as not yet captured.
    /// </summary>
    float startingSpacing = -1;
    float prevUIPercentage = 1;

    RectOffset startPadding;

    public bool paddingAffectedbyUI = true;

    protected override void Awake()
    {
        childForceExpandHeight = false;
        childForceExpandWidth = false;

        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        if (startingSpacing == -1) { startingSpacing = spacing; }

        if (startPadding == null)
        {
            startPadding = m_Padding;
        }

        UISettings.OnUISizeChanged += RefreshUI;
    }

    protected override void OnEnable()
    {
        if (startingSpacing == -1) { startingSpacing = spacing; }
        // OnEnable precedes Start, so this first refresh runs before Start subscribes to size
        // changes; that is why RefreshUI captures the padding base itself.
        RefreshUI(UISettings.UIPercentage);
        base.OnEnable();
    }

    void RefreshUI(float percentage)
    {
        spacing = startingSpacing * percentage;
        if (startPadding == null)
        {
            startPadding = m_Padding;
        }
        if (paddingAffectedbyUI)
        {
            // Floored per side from the captured base, so a top padding of 9 at 1.5 becomes 13.
            m_Padding = new RectOffset(Mathf.FloorToInt(startPadding.left * percentage),
                Mathf.FloorToInt(startPadding.right * percentage),
                Mathf.FloorToInt(startPadding.top * percentage),
                Mathf.FloorToInt(startPadding.bottom * percentage));
        }
        prevUIPercentage = percentage;

    }

    public void OverrideStartingSpacing(float val)
    {
        startingSpacing = val;
        RefreshUI(UISettings.UIPercentage);
    }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
