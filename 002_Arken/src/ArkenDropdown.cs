/*
 * A TextMeshPro dropdown and an option toggle restyled with the UISettings palette, sound effects
 * and font choice. ArkenDropdown stores its authored size once and rescales its size, arrow, fonts
 * and item rows whenever UISettings reports a new UI scale. It re-applies the current selection
 * state when the palette changes. While its list is open, it keeps a highlighted, underlined look,
 * mirrors its arrow, and uses its own click-to-close blocker, which can be moved beside the
 * dropdown in its parent. ArkenDropdownOption gives list entries the same colours, plus hover and
 * click sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ArkenDropdown : TMP_Dropdown {
    bool dropdownListCreated;
    Image arrow;
    /// <summary>
    /// The authored sizeDelta, captured once, so each rescale starts from it rather than
    /// compounding on the last one.
    /// </summary>
    float originalX;
    float originalY;

    /// <summary>
    /// The scale used at the last refresh. A layout rebuild only happens when the scale differs
    /// from this.
    /// </summary>
    float prevUIPercentage = 1;
    public bool dropdownHoverProtection;
    /// <summary>
    /// 0 ignores UI scaling and 1 applies it fully; values between blend the two (see RefreshUI).
    /// </summary>
    public float percentageInfluence = 1;
    public float extraMultiplier = 1;

    /// <summary>
    /// The arrow is taken from child 1, or found by the name "Arrow" if child 1 is named something
    /// else. OnEnable is called here so the authored size is captured before the first RefreshUI
    /// runs.
    /// </summary>
    protected override void Awake() {
        arrow = transform.GetChild(1).GetComponent<Image>();
        if (arrow.gameObject.name != "Arrow") {
            arrow = transform.Find("Arrow").GetComponent<Image>();
        }
        base.Awake();
        OnEnable();
        RefreshUI(UISettings.UIPercentage);

        UISettings.OnUISizeChanged += RefreshUI;
        UISettings.OnRefreshUIColour += ColourChanged;
    }

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
    }

    protected SelectionState myState;

    void ColourChanged() {
        DoStateTransition(myState, true);
    }

    protected override void OnEnable() {
        // Both values being zero means nothing has been captured yet, so later enables keep the
        // first capture.
        if (originalX == 0 && originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        // Set before RefreshUI so that enabling never triggers a layout rebuild.
        prevUIPercentage = UISettings.UIPercentage;
        RefreshUI(UISettings.UIPercentage);
        base.OnEnable();
    }

    /// <summary>
    /// An axis stretched across its parent keeps its sizeDelta unscaled. Otherwise the size is
    /// original × Lerp(1, percentage, percentageInfluence) × extraMultiplier; for example, 300 wide
    /// at scale 1.5 with influence 0.5 gives 300 × 1.25 = 375.
    /// </summary>
    void RefreshUI(float percentage) {
        bool horizontal = transform.As<RectTransform>().anchorMin.x == 0 && transform.As<RectTransform>().anchorMax.x == 1;
        bool vertical = transform.As<RectTransform>().anchorMin.y == 0 && transform.As<RectTransform>().anchorMax.y == 1;

        transform.As<RectTransform>().sizeDelta = new Vector2(horizontal ? originalX : (originalX * Mathf.Lerp(1, percentage, percentageInfluence)) * extraMultiplier, 
        vertical ? originalY : (originalY * Mathf.Lerp(1, percentage, percentageInfluence)) * extraMultiplier); 
        captionText.fontSize = UISettings.textSizeSmall;
        // The arrow is a 45 unit square scaled by the full percentage, ignoring
        // percentageInfluence and extraMultiplier.
        arrow.rectTransform.sizeDelta = new Vector2(45, 45) * percentage;

        itemText.fontSize = UISettings.textSizeSmall;
        // Sets the height of the item template's parent row to 100 units times the scale.
        itemText.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 100 * percentage);

        if (FontReference.instance != null) {
            if (UISettings.dyslexicFont) {
                captionText.font = FontReference.instance.dyslexicFont;
                itemText.font = FontReference.instance.dyslexicFont;
            } else {
                captionText.font = FontReference.instance.standardFont;
                itemText.font = FontReference.instance.standardFont;
            }
        }
        if (prevUIPercentage != percentage) {
            UIUtilities.RefreshLayout(GetComponent<RectTransform>());
            prevUIPercentage = percentage;
        }
    }

    /// <summary>
    /// Colours both the text (targetGraphic, cast to TextMeshProUGUI) and the arrow. Pressed has no
    /// case, so it keeps whichever colours were last applied. The state is stored so ColourChanged
    /// can replay it instantly.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant) {
        if (arrow == null) {
            arrow = transform.GetChild(1).GetComponent<Image>();
            if (arrow.gameObject.name != "Arrow") {
                arrow = transform.Find("Arrow").GetComponent<Image>();
            }
        }
        switch (state) {
            case Selectable.SelectionState.Normal:
                // While the list is open, Normal looks like Highlighted, so the control stays
                // marked as open.
                targetGraphic.color = dropdownListCreated ? UISettings.UIHighlightColor : UISettings.UILightColor;
                arrow.color = dropdownListCreated ? UISettings.UIHighlightColor : UISettings.UILightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = dropdownListCreated ? FontStyles.Underline : FontStyles.Normal;
                break;
            case Selectable.SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIHighlightColor;
                arrow.color = UISettings.UIHighlightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                // No hover sound plays while the list is open.
                if (!dropdownListCreated) {
                    UISoundManager.PlaySound(UISoundManager.SoundType.Hover, transform.position.x);
                }
                break;
            case Selectable.SelectionState.Selected:
                targetGraphic.color = UISettings.UISelectedColor;
                arrow.color = UISettings.UIHighlightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                break;
            case Selectable.SelectionState.Disabled:
                targetGraphic.color = UISettings.UIDarkColor;
                arrow.color = UISettings.UIDarkColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                break;
        }
        myState = state;
    }

    protected override GameObject CreateDropdownList(GameObject template) {
        dropdownListCreated = true;
        // The arrow is mirrored horizontally while the list is open, and DestroyDropdownList flips
        // it back.
        arrow.transform.localScale = new Vector3(-1, 1, 1);
        return base.CreateDropdownList(template);
    }

    protected override void DestroyDropdownList(GameObject dropdownList) {
        dropdownListCreated = false;
        arrow.transform.localScale = new Vector3(1, 1, 1);
        base.DestroyDropdownList(dropdownList);
    }

    /// <summary>
    /// Replaces the base blocker with a full-canvas transparent button whose click hides the list.
    /// It is sorted one below the canvas on DropdownObj, so it sits under the list but over the
    /// rest of that sorting layer.
    /// </summary>
    protected override GameObject CreateBlocker(Canvas rootCanvas) {
        GameObject go = new GameObject("Blocker");
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(rootCanvas.transform, false);
        rect.anchorMin = Vector3.zero;
        rect.anchorMax = Vector3.one;
        rect.sizeDelta = Vector2.zero;

        Canvas blockerCanvas = go.AddComponent<Canvas>();
        blockerCanvas.overrideSorting = true;
        Canvas myCanvas = DropdownObj.GetComponent<Canvas>();
        blockerCanvas.sortingLayerID = myCanvas.sortingLayerID;
        blockerCanvas.sortingOrder = myCanvas.sortingOrder - 1;

        go.AddComponent<GraphicRaycaster>();
        go.AddComponent<Image>().color = Color.clear;
        Button blockerButton = go.AddComponent<Button>();
        blockerButton.onClick.AddListener(Hide);

        // Moves the blocker under the dropdown's parent, keeps it out of layout, and gives it the
        // sibling index just before the dropdown.
        if (dropdownHoverProtection) {
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            rect.SetParent(this.gameObject.transform.parent);
            rect.SetSiblingIndex(this.gameObject.transform.GetSiblingIndex() - 1);
        }

        return go;
    }

    /// <summary>
    /// Exits into child elements are ignored, so the highlight holds until the pointer has left the
    /// whole control.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData) {
        if (eventData.fullyExited)
            base.OnPointerExit(eventData);
    }

    /// <summary>
    /// Unsubscribes from the static UISettings events so they stop calling into this destroyed
    /// component.
    /// </summary>
    protected override void OnDestroy() {
        UISettings.OnUISizeChanged -= RefreshUI;
        UISettings.OnRefreshUIColour -= ColourChanged;
        base.OnDestroy();
    }
}

public class ArkenDropdownOption : Toggle {
    /// <summary>
    /// Uses the same palette as ArkenDropdown but has no arrow. Any state without its own case
    /// falls back to the Normal look.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant) {
        switch (state) {
            case Selectable.SelectionState.Normal:
                targetGraphic.color = UISettings.UILightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                break;
            case Selectable.SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIHighlightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                break;
            case Selectable.SelectionState.Selected:
                targetGraphic.color = UISettings.UISelectedColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                break;
            case Selectable.SelectionState.Disabled:
                targetGraphic.color = UISettings.UIDarkColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                break;
            default:
                targetGraphic.color = UISettings.UILightColor;
                (targetGraphic as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                break;

        }
    }

    /// <summary>
    /// The hover sound plays before the base handling. For clicks, the sound plays after the base
    /// toggle has run.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData) {
        UISoundManager.PlaySound(UISoundManager.SoundType.Dropdown, transform.position.x);
        base.OnPointerEnter(eventData);
    }
    public override void OnPointerClick(PointerEventData eventData) {
        base.OnPointerClick(eventData);
        UISoundManager.PlaySound(UISoundManager.SoundType.Click, transform.position.x);
    }
}
