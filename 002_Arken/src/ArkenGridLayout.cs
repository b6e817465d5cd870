/*
 * Two layout groups that rescale with the UI scale from UISettings. ArkenFlowLayoutGroup flows
 * children of varying width into rows and wraps to a new row when the next child would not fit the
 * width. It reports a preferred width close to a square grid and a height estimated from
 * fixed-size cells. ArkenGridLayout is a GridLayoutGroup that stores its spacing, padding and cell
 * size unscaled once, then recomputes them from the current scale and a clamped size modifier on
 * every refresh.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Layout/ArkenFlow Layout Group", 153)]
public class ArkenFlowLayoutGroup : LayoutGroup {
    public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }

    public enum Constraint {
        Flexible = 0,
        FixedColumnCount = 1,
        FixedRowCount = 2
    }
    /// <summary>
    /// Unscaled spacing; zero means it has not been captured yet.
    /// </summary>
    Vector2 startingSpacing = Vector2.zero;    
    protected ArkenFlowLayoutGroup() { }

    public Vector2 cellSize { get { return m_CellSize; } set { SetProperty(ref m_CellSize, value); } }
    protected Vector2 m_CellSize = new Vector2(100, 100);

    public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
     [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
    RectOffset startPadding;

    bool subscribed;
    /// <summary>
    /// Captures the unscaled spacing and padding once, subscribes once, applies the current scale,
    /// then forces a layout rebuild.
    /// </summary>
    protected override void Start() {    
        if (startingSpacing == Vector2.zero) {
            startingSpacing = spacing;
        }
        if (startPadding == null) {
            startPadding = m_Padding;
        }
        if (!subscribed) {
            UISettings.OnUISizeChanged += RefreshUI;
            subscribed = true;
        }

        RefreshUI(UISettings.UIPercentage);
     
        base.Start();
        UIUtilities.RefreshLayout(GetComponent<RectTransform>());

    }


    /// <summary>
    /// Padding values are floored after scaling; for example, 15 at scale 1.5 gives 22. Any
    /// exception thrown while scaling is caught and dropped.
    /// </summary>
    void RefreshUI(float percentage) {
        try {
            if (gameObject == null) {
                return;
            }
            spacing = startingSpacing * percentage;
            m_Padding = new RectOffset(
                Mathf.FloorToInt(startPadding.left * percentage),
                Mathf.FloorToInt(startPadding.right * percentage),
                Mathf.FloorToInt(startPadding.top * percentage),
                Mathf.FloorToInt(startPadding.bottom * percentage));
        }
        catch {

        }

    }

    /// <summary>
    /// The minimum is one column. The preferred count is the square root of the child count rounded
    /// up; for example, 10 children give 4 columns, so the preferred width is horizontal padding +
    /// 4 × (cell + spacing) − one spacing.
    /// </summary>
    public override void CalculateLayoutInputHorizontal() {
        base.CalculateLayoutInputHorizontal();

        int minColumns = 0;
        int preferredColumns = 0;
       
            minColumns = 1;
            preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
        float minWidth = padding.horizontal + (cellSize.x + spacing.x) * minColumns - spacing.x;
        float preferredWidth = padding.horizontal + (cellSize.x + spacing.x) * preferredColumns - spacing.x;
        SetLayoutInputForAxis(
            minWidth,
            preferredWidth,
            -1, 0);
    }

    /// <summary>
    /// Treats every child as one cellSize cell. With width 430, padding 20, cell 100 and spacing
    /// 10, fitColumns = floor(420.001 / 110) = 3, so 10 children need 4 rows. The 0.001 stops an
    /// exact fit from being floored down. Minimum and preferred height are the same value.
    /// </summary>
    public override void CalculateLayoutInputVertical() {
       
        int minRows = 0;
        float width = rectTransform.rect.size.x;
        int fitColumns = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

            minRows = Mathf.CeilToInt(rectChildren.Count / (float)fitColumns);
        float minSpace = padding.vertical + (cellSize.y + spacing.y) * minRows - spacing.y;
        SetLayoutInputForAxis(minSpace,  minSpace,  -1, 1);
    }

    public override void SetLayoutHorizontal() {

        SetCellsAlongAxis(0);
    }

    public override void SetLayoutVertical() {
        SetCellsAlongAxis(1);
    }

    /// <summary>
    /// Working state for SetCellsAlongAxis, kept as fields. lastMaxHeight is reset only when a row
    /// wraps, so it can carry over from one pass to the next.
    /// </summary>
    int cellsPerMainAxis;
    int actualCellCountX, actualCellCountY;
    int positionX, positionY;
    float totalWidth = 0;
    float totalHeight = 0;
    float lastMaxHeight = 0;
    /// <summary>
    /// Ignores axis and positions both axes on each call, so every layout pass places the children
    /// twice. It overwrites cellSize with the first child's sizeDelta, and uses grid-style counts
    /// only to find the alignment start offset.
    /// </summary>
    private void SetCellsAlongAxis(int axis) {
        float width = rectTransform.rect.size.x;
        float height = rectTransform.rect.size.y;

        if (rectChildren.Count > 0) {
            cellSize = rectChildren[0].sizeDelta;
        }

        int cellCountX = 1;
        int cellCountY = 1;
        if (cellSize.x + spacing.x <= 0)
            cellCountX = int.MaxValue;
        else
            cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

        if (cellSize.y + spacing.y <= 0)
            cellCountY = int.MaxValue;
        else
            cellCountY = Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + spacing.y + 0.001f) / (cellSize.y + spacing.y)));

        cellsPerMainAxis = cellCountX;
        actualCellCountX = Mathf.Clamp(cellCountX, 1, rectChildren.Count);
        actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(rectChildren.Count / (float)cellsPerMainAxis));
        Vector2 requiredSpace = new Vector2(
                actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x,
                actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y
        );
        Vector2 startOffset = new Vector2(GetStartOffset(0, requiredSpace.x), GetStartOffset(1, requiredSpace.y));
       totalWidth = 0;
       totalHeight = 0;

       Vector2 sizeYHori = Vector2.zero;

        // Children are placed from the last to the first, each at the running totalWidth across
        // and totalHeight down.
        for (int i = rectChildren.Count -1; i >= 0; i--) {

            if (childAlignment == TextAnchor.UpperRight) {
                // With UpperRight alignment, children are laid from the right edge inward,
                // padding.right in from that edge.
                SetChildAlongAxis(rectChildren[i], 0, width - padding.right - totalWidth - rectChildren[i].rect.width);
                SetChildAlongAxis(rectChildren[i], 1,  startOffset.y + totalHeight);
            } else {
                SetChildAlongAxis(rectChildren[i], 0, startOffset.x + totalWidth);
                SetChildAlongAxis(rectChildren[i], 1,  startOffset.y + totalHeight);
            }

            sizeYHori = spacing;
            // Each child advances the row by its own width, the x spacing and a fixed 3 units.
            totalWidth += rectChildren[i].rect.width + sizeYHori[0] + 3f;

                if (rectChildren[i].rect.height > lastMaxHeight) {
                
                    lastMaxHeight = rectChildren[i].rect.height;
                }

                // Before the next (earlier) child is placed, the row wraps if that child's width
                // plus the x spacing plus 10 units would pass the width. The check after the first
                // placed child leaves out the spacing. On a wrap, the next row starts lower by the
                // tallest child so far plus the y spacing.
                if (i < rectChildren.Count-1) 
                {
                if (i > 0 && totalWidth + rectChildren[i-1].rect.width + sizeYHori[0] + 10f > width) {
                    totalWidth = 0;
                    totalHeight += lastMaxHeight + sizeYHori[1];
                    lastMaxHeight = 0;
                }
            }
             else {
                    if (i > 0 && totalWidth + rectChildren[i-1].rect.width + 10f > width ) {
                        totalWidth = 0;
                        totalHeight += lastMaxHeight + sizeYHori[1];
                        lastMaxHeight = 0;
                    } 
           }
        }
    }
}

public class ArkenGridLayout : GridLayoutGroup
{
    RectOffset startPadding;

    protected override void Awake() {
        base.Awake();
    }

    /// <summary>
    /// Unity runs OnEnable before Start, so these capture checks normally find the values already
    /// set. Start is where the UISettings subscription is added.
    /// </summary>
    protected override void Start()
    {
        if (startingSpacing == Vector2.zero) {
            startingSpacing = spacing;
        }
        if (gridSize == Vector2.zero) {
            gridSize = m_CellSize;
        }
        if (startPadding == null) {
            startPadding = m_Padding;
        }
        
        UISettings.OnUISizeChanged += RefreshUI;
        RefreshUI(UISettings.UIPercentage);

        base.Start();
    }

    protected override void OnEnable() {
        if (startingSpacing == Vector2.zero) {
            startingSpacing = spacing;
        }
        if (gridSize == Vector2.zero) {
            gridSize = m_CellSize;
        }
        if (startPadding == null) {
            startPadding = m_Padding;
        }
        RefreshUI(UISettings.UIPercentage);

        base.OnEnable();
    }

    Vector2 startingSpacing = Vector2.zero;
    /// <summary>
    /// The unscaled cell size; zero means it has not been captured yet.
    /// </summary>
    Vector2 gridSize = Vector2.zero;
    /// <summary>
    /// An extra zoom applied to cells only, kept between 0.7 and 3.
    /// </summary>
    float sizeModifier = 1;

    /// <summary>
    /// Cell size is gridSize × scale × sizeModifier; for example, 100 at scale 1.2 with modifier
    /// 1.5 gives 180. Spacing and padding use the scale alone. SetDirty queues a layout rebuild.
    /// </summary>
    void RefreshUI(float percentage) {
        spacing = startingSpacing * percentage;
        m_CellSize = gridSize * percentage * sizeModifier;
        m_Padding = new RectOffset(
            Mathf.FloorToInt(startPadding.left * percentage),
            Mathf.FloorToInt(startPadding.right * percentage),
            Mathf.FloorToInt(startPadding.top * percentage),
            Mathf.FloorToInt(startPadding.bottom * percentage));
        SetDirty();
    }

    /// <summary>
    /// Replaces the unscaled baselines, then applies the current scale to them.
    /// </summary>
    public void SetStartSizes(Vector2 size, Vector2 spacing) {
        gridSize = size;
        startingSpacing = spacing;
        RefreshUI(UISettings.UIPercentage);
    }

    public void SetStartPadding(RectOffset r) {
        startPadding = r;
        RefreshUI(UISettings.UIPercentage);
    }
    
    /// <summary>
    /// Adds to the modifier and then clamps it; for example, 2.8 + 0.5 is clamped to 3.
    /// </summary>
    public void AddSizeModifier(float mod) {
        sizeModifier += mod;
        sizeModifier = Mathf.Clamp(sizeModifier, 0.7f, 3);
        RefreshUI(UISettings.UIPercentage);
    }

    public void SetSizeModifier(float mod) {
        sizeModifier = mod;
        sizeModifier = Mathf.Clamp(sizeModifier, 0.7f, 3);
        RefreshUI(UISettings.UIPercentage);
    }

    public float SizeModifier {
        get {
            return sizeModifier;
        }
    }

    /// <summary>
    /// Unsubscribes so UISettings stops calling RefreshUI on the destroyed group.
    /// </summary>
    protected override void OnDestroy() {
        UISettings.OnUISizeChanged -= RefreshUI;
        base.OnDestroy();
    }
}
