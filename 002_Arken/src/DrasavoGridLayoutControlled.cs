/*
 * Scales a grid layout's spacing, cell size and padding by the global UI percentage, with an extra
 * per-instance modifier applied to cell size only. The inspector values are captured once as base
 * values, in OnEnable or Start, whichever first finds them unset. RefreshUI always recomputes from
 * those bases, so repeated resizes never compound. Start subscribes RefreshUI to
 * UISettings.OnUISizeChanged and OnDestroy removes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrasavoGridLayoutControlled : GridLayoutGroup
{
    /// <summary>
    /// Unscaled bases; a zero vector marks a base as not yet captured.
    /// </summary>
    Vector2 startingSpacing = Vector2.zero;
    Vector2 gridSize = Vector2.zero;

    /// <summary>
    /// Multiplies only the cell size; the setters keep it within 0.7 to 3.
    /// </summary>
    float sizeModifier = 1;

    RectOffset startPadding;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        if (startingSpacing == Vector2.zero) { startingSpacing = spacing; }
        if (gridSize == Vector2.zero) { gridSize = m_CellSize; }
        if (startPadding == null)
        {
            startPadding = m_Padding;
        }

        UISettings.OnUISizeChanged += RefreshUI;

        RefreshUI(UISettings.UIPercentage);
        base.Start();
    }

    protected override void OnEnable()
    {
        // Unity runs OnEnable before Start, so this is normally where the bases are first
        // captured.
        if (startingSpacing == Vector2.zero) { startingSpacing = spacing; }
        if (gridSize == Vector2.zero) { gridSize = m_CellSize; }
        if (startPadding == null)
        {
            startPadding = m_Padding;
        }

        RefreshUI(UISettings.UIPercentage);
        base.OnEnable();
    }

    void RefreshUI(float percentage)
    {
        spacing = startingSpacing * percentage;
        // Example: cell size 100x50 at percentage 1.2 with modifier 1.5 gives 180x90.
        m_CellSize = gridSize * percentage * sizeModifier;
        // Each side is floored, so a left padding of 10 at percentage 1.25 becomes 12.
        m_Padding = new RectOffset(Mathf.FloorToInt(startPadding.left * percentage),
            Mathf.FloorToInt(startPadding.right * percentage),
            Mathf.FloorToInt(startPadding.top * percentage),
            Mathf.FloorToInt(startPadding.bottom * percentage));
        // Marks the layout for rebuild so the new values take effect.
        SetDirty();
    }

    public void SetStartSizes(Vector2 size, Vector2 spacing)
    {
        this.gridSize = size;
        startingSpacing = spacing;
        RefreshUI(UISettings.UIPercentage);
    }

    public void SetStartPadding(RectOffset r)
    {
        startPadding = r;
        RefreshUI(UISettings.UIPercentage);
    }

    public void AddSizeModifier(float mod)
    {
        sizeModifier += mod;
        // Kept within 0.7 to 3, so adding 0.5 to 2.8 gives 3, not 3.3.
        sizeModifier = Mathf.Clamp(sizeModifier, .7f, 3);

        RefreshUI(UISettings.UIPercentage);
    }
    public void SetSizeModifier(float mod)
    {
        sizeModifier = mod;
        sizeModifier = Mathf.Clamp(sizeModifier, .7f, 3);
        RefreshUI(UISettings.UIPercentage);
    }

    public float SizeModifier { get { return sizeModifier; } }

    protected override void OnDestroy()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
