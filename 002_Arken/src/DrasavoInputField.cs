/*
 * TMP input field that scales its size and font with the global UI percentage, swaps to a dyslexic
 * font when that setting is on, and colours its text, background and optional border from the
 * UISettings palette per selection state. Awake records the base size and applies the first
 * refresh. OnEnable and OnDisable pair the size subscription and the end-edit listener, while the
 * colour subscription lasts from Awake to OnDestroy. It raises OnEnterPressed when editing ends by
 * Return or keypad Enter, and forwards scroll-wheel input to the nearest ancestor ScrollRect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DrasavoInputField : TMP_InputField, IScrollHandler
{
    public event StringEvent OnEnterPressed;

    [SerializeField]
    float originalX = 0;
    [SerializeField]
    float originalY = 0;
    public float percentageInfluence = 1;
    float prevUIPercentage = 1;
    public bool selectedColorOnTyping = false;
    public bool overrideDefaultColor = false;
    public Color defaultColor;

    public bool overrideDefaultBGColor = false;
    public Color defaultBGColor;

    int defaultTextSize = -1;

    protected SelectionState myState;


    protected Image border;

    ScrollRect scroller;

    protected override void Awake()
    {
        // Zeroing the serialized values first means the base size is always read from sizeDelta
        // below.
        originalX = 0;
        originalY = 0;

        // The optional child named Border is tinted along with the text.
        if (transform.Find("Border") != null)
        {
            border = transform.Find("Border").GetComponent<Image>();
        }

        base.Awake();
        if (originalX == 0 && originalY == 0)
        {
            originalX = (transform as RectTransform).sizeDelta.x;
            originalY = (transform as RectTransform).sizeDelta.y;
        }

        UISettings.OnRefreshUIColour += ColourChanged;
        prevUIPercentage = UISettings.UIPercentage;
        RefreshUI(UISettings.UIPercentage);
    }

    protected override void Start()
    {
        base.Start();
        Transform p = transform.parent;
        // Walks up to the nearest ancestor with a ScrollRect, stopping at the root; if no ancestor
        // has one, scroller stays null and scrolling is ignored.
        while (p.GetComponent<ScrollRect>() == null && p.parent != null)
        {
            p = p.parent;
        }

        if (p.GetComponent<ScrollRect>() != null)
        {
            scroller = p.GetComponent<ScrollRect>();
        }
    }

    void ColourChanged()
    {
        DoStateTransition(myState, true);
    }


    protected override void OnEnable()
    {
        UISettings.OnUISizeChanged += RefreshUI;
        onEndEdit.AddListener(EnterPressedCheck);

        // Skips the refresh when the percentage has not changed since the last one applied.
        if (prevUIPercentage != UISettings.UIPercentage)
        {
            RefreshUI(UISettings.UIPercentage);
        }

        base.OnEnable();
    }
    protected override void OnDisable()
    {
        UISettings.OnUISizeChanged -= RefreshUI;
        onEndEdit.RemoveListener(EnterPressedCheck);
        base.OnDisable();
    }

    void EnterPressedCheck(string val)
    {
        // onEndEdit also fires when focus is lost, so only a Return or keypad Enter pressed this
        // frame counts.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (OnEnterPressed != null)
            {
                OnEnterPressed(val);
            }
        }
    }

    public void OverrideDefaultColour(Color c)
    {
        overrideDefaultColor = true;
        defaultColor = c;
        // Applies the normal state right away, whatever the current state is.
        DoStateTransition(SelectionState.Normal, true);
    }

    public void OverrideDefaultBGColour(Color c)
    {
        overrideDefaultBGColor = true;
        defaultBGColor = c;
        DoStateTransition(SelectionState.Normal, true);
    }

    public void OverrideDefaultTextSize(int val)
    {
        defaultTextSize = val;
        RefreshUI(UISettings.UIPercentage);
    }

    void RefreshUI(float percentage)
    {
        // On an axis stretched across the full parent, the sizeDelta is kept unscaled.
        bool isFullHorWidth = ((RectTransform)transform).anchorMin.x == 0 && ((RectTransform)transform).anchorMax.x == 1;
        bool isFullVertHeight = ((RectTransform)transform).anchorMin.y == 0 && ((RectTransform)transform).anchorMax.y == 1;

        // percentageInfluence blends between no scaling and full scaling: an influence of 0.5 and
        // a percentage of 1.4 give 1.2, so a base width of 200 becomes 240.
        float p = Mathf.Lerp(1f, percentage, percentageInfluence);
        ((RectTransform)transform).sizeDelta = new Vector2(isFullHorWidth ? originalX : originalX * (p), isFullVertHeight ? originalY : originalY * (p));
        // -1 means UISettings.textSizeSmall is used as is; otherwise the size scales by the full
        // percentage rather than the blended one, so 20 at 1.2 gives 24.
        m_TextComponent.fontSize = (defaultTextSize == -1) ? UISettings.textSizeSmall : defaultTextSize * percentage;

        if (FontReference.instance != null)
        {
            if (UISettings.dyslexicFont)
            {
                fontAsset = FontReference.instance.dyslexicFont;
                m_TextComponent.font = FontReference.instance.dyslexicFont;
            }
            else
            {
                fontAsset = FontReference.instance.standardFont;
                m_TextComponent.font = FontReference.instance.standardFont;
            }
        }

        if (prevUIPercentage != UISettings.UIPercentage)
        {
            prevUIPercentage = percentage;
        }
    }


    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // Unless selectedColorOnTyping is set, a focused field looks normal.
        if (!selectedColorOnTyping && state == SelectionState.Selected)
        {
            state = SelectionState.Normal;
        }

        // The background colour is applied on every transition, independent of the state.
        if (overrideDefaultBGColor)
        {
            GetComponent<Image>().color = defaultBGColor;
        }
        else
        {
            GetComponent<Image>().color = UISettings.UIBackgroundColor;
        }

        switch (state)
        {
            case SelectionState.Normal:

                m_TextComponent.color = UISettings.UILightColor;
                if (border != null)
                {
                    border.color = UISettings.UILightColor;
                }
                // The override replaces only the text colour; the border stays light.
                if (overrideDefaultColor)
                {
                    m_TextComponent.color = defaultColor;
                }

                m_TextComponent.fontStyle = FontStyles.Normal;
                break;
            case SelectionState.Highlighted:
                m_TextComponent.color = UISettings.UIHighlightColor;
                m_TextComponent.fontStyle = FontStyles.Italic;
                if (border != null)
                {
                    border.color = UISettings.UIHighlightColor;
                }

                UISoundManager.PlaySound(UISoundManager.SoundType.Hover, transform.position.x);

                break;
            case SelectionState.Selected:
                m_TextComponent.color = UISettings.UISelectedColor;

                if (border != null)
                {
                    border.color = UISettings.UISelectedColor;
                }
                m_TextComponent.fontStyle = FontStyles.Italic;
                break;

            case SelectionState.Disabled:
                m_TextComponent.color = UISettings.UIDarkColor;
                if (border != null)
                {
                    border.color = UISettings.UIDarkColor;
                }
                m_TextComponent.fontStyle = FontStyles.Normal;
                break;
        }

        // Pressed has no case, so its colours stay as they were, but it is still recorded for
        // ColourChanged to replay.
        myState = state;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        CursorManager.SetCursor(CursorManager.CursorHovering.Text);
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // Only a full exit resets the cursor, so moving onto a child element keeps the text
        // cursor.
        if (eventData.fullyExited)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.None);
        }
        base.OnPointerExit(eventData);
    }

    public void ClearField()
    {
        text = "";
        // Refreshes the displayed text after the value is cleared.
        UpdateLabel();
    }

    public override void OnScroll(PointerEventData data)
    {
        if (scroller == null) { return; }
        scroller.OnScroll(data);
    }

    protected override void OnDestroy()
    {
        // Removing a handler that OnDisable already removed does nothing, so repeating it here has
        // no effect.
        UISettings.OnUISizeChanged -= RefreshUI;
        UISettings.OnRefreshUIColour -= ColourChanged;
        base.OnDestroy();
    }
}
