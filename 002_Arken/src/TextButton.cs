/*
 * A DrasavoButton whose target graphic is a TextMeshPro label. It keeps the untranslated source in
 * originalText and rebuilds the shown label from it, translated when isTranslated is set. When
 * textUnderlines is on, the label is wrapped in square brackets while highlighted or selected. It
 * reapplies font, text and size when UISettings reports a size change, and recolours through
 * DoStateTransition when UI colours refresh; both subscriptions are made in Start and dropped in
 * OnDestroy. Two frames after a text or size change, it adds or removes a TooltipTextObject
 * depending on whether the label is truncated, unless the button began with its own tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[ExecuteAlways]
public class TextButton : DrasavoButton
{
    /// <summary>
    /// The shown label is rebuilt from this string, and Awake fills it from the label itself when
    /// it was left empty.
    /// </summary>
    public string originalText;
    public TextMeshProUGUI textComponent;
    /// <summary>
    /// 0 selects UISettings.textSizeLarge, 1 selects textSizeMedium and any other value selects
    /// textSizeSmall; this is used only when no font size override is set.
    /// </summary>
    public int selectedTextSize = 2;
    public bool textUnderlines = true;
    public bool isTranslated = true;
    /// <summary>
    /// When true, the Normal state uses defaultColour instead of UILightColor.
    /// </summary>
    protected bool overrideDefaultColour;
    protected Color defaultColour;
    /// <summary>
    /// When true, SetTextSize uses newfontSize scaled by a UI percentage instead of the
    /// selectedTextSize preset.
    /// </summary>
    protected bool overrideDefaultFontSize;
    protected int newfontSize;

    /// <summary>
    /// The UI percentage seen at the last layout refresh, which lets the Text setter rebuild the
    /// parent layout once per percentage change.
    /// </summary>
    public float prevUIPercentage;
    /// <summary>
    /// When a TooltipTextObject already existed in Awake, TooltipTest leaves tooltips alone
    /// entirely.
    /// </summary>
    bool startedWithTooltip;

    protected override void Awake()
    {
        base.Awake();

        if (string.IsNullOrEmpty(originalText))
        {
            ((TextMeshProUGUI)targetGraphic).tString = null;
            originalText = ((TextMeshProUGUI)targetGraphic).text;
        }
        // The rest of the class casts targetGraphic directly, so the target graphic must be a
        // TextMeshProUGUI.
        textComponent = targetGraphic as TextMeshProUGUI;
        prevUIPercentage = UISettings.UIPercentage;
        startedWithTooltip = GetComponent<TooltipTextObject>() != null;

    }

    protected override void Start()
    {
        base.Start();


        UISettings.OnUISizeChanged += SetTextSize;
        UISettings.OnRefreshUIColour += ColourChanged;

        // Passing zero applies the current UI percentage; with an override the size becomes
        // newfontSize scaled by UISettings.UIPercentage.
        SetTextSize(0f);
    }

    /// <summary>
    /// Stores the preset index and reapplies font, text and size immediately.
    /// </summary>
    public void SetTextSizeType(int size)
    {
        selectedTextSize = size;
        SetTextSize(0f);
    }

    /// <summary>
    /// Unlike the Text setter, this leaves the label untouched when isTranslated is false and skips
    /// the layout and tooltip checks.
    /// </summary>
    public void SetOriginalText(string text)
    {
        originalText = text;

        if (isTranslated)
        {
            ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
        }
    }

    public string Text
    {
        get
        {
            // Returns the untranslated source rather than the shown label, and returns an empty
            // string when the graphic isn't a TextMeshProUGUI.
            if (targetGraphic != null && targetGraphic is TextMeshProUGUI)
            {
                return originalText;
            }
            return "";
        }

        set
        {
            // The label is written without brackets whatever the current state; the next state
            // transition or size change adds them back.
            originalText = value;
            if (isTranslated)
            {
                ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
            }
            else
            {
                ((TextMeshProUGUI)targetGraphic).text = originalText;
            }

            // The parent layout is rebuilt a frame later only when UISettings.UIPercentage differs
            // from the last value seen, and that value is then recorded.
            if (prevUIPercentage != UISettings.UIPercentage)
            {
                UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
                prevUIPercentage = UISettings.UIPercentage;
            }

            // A coroutine can only start on an active object, so the tooltip check is skipped
            // while the object is inactive.
            if (gameObject.activeInHierarchy && gameObject.activeSelf)
            {
                StartCoroutine(TooltipTest());
            }
        }
    }

    /// <summary>
    /// Called with 0 from Start and SetTextSizeType, and with a float from OnUISizeChanged. Zero
    /// means "use UISettings.UIPercentage". Example: with an override of newfontSize 20, passing 0
    /// while UIPercentage is 1.5 gives 30, and passing 0.8 gives 16.
    /// </summary>
    void SetTextSize(float percentage)
    {
        // The font swap is skipped while no FontReference instance exists.
        if (FontReference.instance != null)
        {
            if (UISettings.dyslexicFont)
            {
                ((TextMeshProUGUI)targetGraphic).font = FontReference.instance.dyslexicFont;
            }
            else
            {
                ((TextMeshProUGUI)targetGraphic).font = FontReference.instance.standardFont;
            }
        }

        if (isTranslated)
        {
            // The emptiness test reads the label as it is now, so a label that currently shows
            // nothing gets the plain text without brackets.
            if (myState == SelectionState.Highlighted || myState == SelectionState.Selected)
            {
                if (!string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                {
                    ((TextMeshProUGUI)targetGraphic).text = "[" + LocalisationManager.Translation(originalText) + "]";
                }
                else
                {
                    ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
                }
            }
            else
            {
                ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
            }
        }
        else
        {
            if (myState == SelectionState.Highlighted || myState == SelectionState.Selected)
            {
                if (!string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                {
                    ((TextMeshProUGUI)targetGraphic).text = "[" + originalText + "]";
                }
                else
                {
                    ((TextMeshProUGUI)targetGraphic).text = originalText;
                }
            }
            else
            {
                ((TextMeshProUGUI)targetGraphic).text = originalText;
            }
        }

        //specified font sizes are overridden after the size percentage, as there's a chance some items
        //(like change nad repeat directly beside the attempts field) might become too big
        if (overrideDefaultFontSize)
        {
            ((TextMeshProUGUI)targetGraphic).fontSize = newfontSize * (percentage == 0f ? UISettings.UIPercentage : percentage);
        }
        else
        {
            ((TextMeshProUGUI)targetGraphic).fontSize = selectedTextSize == 0 ? UISettings.textSizeLarge : selectedTextSize == 1 ? UISettings.textSizeMedium : UISettings.textSizeSmall;
        }

        // Rebuilds this button's own layout at once so the new text and size are measured in the
        // same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    /// <summary>
    /// Turning this on without SetDefaultColour uses whatever defaultColour already holds; the
    /// colour appears at the next transition.
    /// </summary>
    public void SetColourOverride(bool val)
    {
        overrideDefaultColour = val;
    }

    public void SetDefaultColour(Color c)
    {
        overrideDefaultColour = true;
        defaultColour = c;
    }

    public void SetFontSizeOverride(bool val)
    {
        overrideDefaultFontSize = val;
    }
    /// <summary>
    /// A size set here takes effect at the next SetTextSize call, not immediately.
    /// </summary>
    public void SetFontSizeDirectly(int val)
    {
        overrideDefaultFontSize = true;
        newfontSize = val;
    }


    /// <summary>
    /// Reapplies the current state instantly so the refreshed UISettings colours appear.
    /// </summary>
    void ColourChanged()
    {
        DoStateTransition(myState, true);
    }

    /// <summary>
    /// A size change can make the label truncate or fit, so the tooltip check runs again.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(TooltipTest());
        }
    }

    /// <summary>
    /// Waits two frames so layout changes made this frame are applied before isTextTruncated is
    /// read.
    /// </summary>
    IEnumerator TooltipTest()
    {
        yield return null;
        yield return null;

        if (startedWithTooltip) { yield break; }

        if (((TextMeshProUGUI)targetGraphic).isTextTruncated)
        {
            if (GetComponent<TooltipTextObject>() == null)
            {
                // The tooltip shows the untranslated Text value.
                gameObject.AddComponent<TooltipTextObject>().highlightText = Text;


                // Turns on raycasting for the label so pointer events reach it and its new
                // tooltip.
                targetGraphic.raycastTarget = true;
            }
        }
        else
        {
            // Once the text fits again, a tooltip added earlier is removed.
            if (GetComponent<TooltipTextObject>() != null)
            {
                Destroy(GetComponent<TooltipTextObject>());
            }
        }
    }

    /// <summary>
    /// Resolves the requested state in priority order. A selected MultiMenuHighlight or toggledOn
    /// forces Selected, and a non-interactable button becomes Disabled, overriding both. Example: a
    /// button that is toggled on but not interactable ends up Disabled.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        MultiMenuHighlight m = GetComponent<MultiMenuHighlight>();

        if (m != null)
        {
            if (m.Selected)
            {
                state = SelectionState.Selected;
            }
        }

        if (toggledOn)
        {
            state = SelectionState.Selected;
        }

        if (!interactable)
        {
            state = SelectionState.Disabled;
        }

        switch (state)
        {
            case SelectionState.Normal:

                if (overrideDefaultColour)
                {
                    targetGraphic.color = defaultColour;
                }
                else
                {
                    targetGraphic.color = UISettings.UILightColor;
                }

                if (isTranslated)
                {
                    ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
                }
                else
                {
                    ((TextMeshProUGUI)targetGraphic).text = originalText;
                }
                break;
            case SelectionState.Highlighted:
                targetGraphic.color = UISettings.UIHighlightColor;

                // Brackets are added only when the label already shows text, so an empty label
                // stays empty.
                if (textUnderlines)
                {
                    if (isTranslated && !string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                    {
                        ((TextMeshProUGUI)targetGraphic).text = "[" + LocalisationManager.Translation(originalText) + "]";
                    }
                    else if (!string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                    {
                        ((TextMeshProUGUI)targetGraphic).text = "[" + originalText + "]";
                    }
                }

                // A hover sound plays on each entry into Highlighted, passing the button's x
                // position.
                UISoundManager.PlaySound(UISoundManager.SoundType.Hover, transform.position.x, 1, 1, false);
                break;
            case SelectionState.Selected:
                targetGraphic.color = UISettings.UISelectedColor;

                if (textUnderlines)
                {
                    if (isTranslated && !string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                    {
                        ((TextMeshProUGUI)targetGraphic).text = "[" + LocalisationManager.Translation(originalText) + "]";
                    }
                    else if (!string.IsNullOrEmpty(((TextMeshProUGUI)targetGraphic).text))
                    {
                        ((TextMeshProUGUI)targetGraphic).text = "[" + originalText + "]";
                    }
                }

                break;
            case SelectionState.Disabled:
                targetGraphic.color = UISettings.UIDarkColor;

                if (isTranslated)
                {
                    ((TextMeshProUGUI)targetGraphic).text = LocalisationManager.Translation(originalText);
                }
                else
                {
                    ((TextMeshProUGUI)targetGraphic).text = originalText;
                }
                break;
        }
        // The resolved state is stored, so later SetTextSize calls also treat toggled buttons as
        // Selected.
        myState = state;

        // Brackets change the text width, so the parent layout is rebuilt, except under a parent
        // named CondemnObjects or a parent that isn't a RectTransform.
        if (transform.parent != null)
        {
            if (transform.parent is RectTransform)
            {
                if (transform.parent.name != "CondemnObjects")
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Unsubscribes from the static UISettings events so a destroyed button is no longer
        // called.
        UISettings.OnUISizeChanged -= SetTextSize;
        UISettings.OnRefreshUIColour -= ColourChanged;
    }
}
