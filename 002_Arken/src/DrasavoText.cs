/*
 * Extends TextMeshPro UI text so its content, colour, font and size follow global UI settings and
 * optional translation. Text and SetTextNoEvent store a string as originalText and show it as is,
 * while RefreshText and RefreshTextWithoutUIRefresh redisplay originalText (translated when
 * isTranslated is set) and re-apply the dark UI colour, bold or italic style, font and a size
 * picked by selectedTextSize. Start subscribes to the UISettings size, refresh and colour events,
 * and OnDestroy removes those handlers. Whenever content or rect size changes while active, a
 * coroutine waits two frames and then adds a tooltip holding the full text if the text is
 * truncated, or removes the tooltip once the text fits.
 */
using System.Collections;
using System.Collections.Generic;
using Topology;
using TMPro;
using Tooltips;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Topology { }
namespace Tooltips { }

[ExecuteAlways]
public class DrasavoText : TextMeshProUGUI
{
    /// <summary>
    /// When true the colour is left as set; otherwise every refresh overwrites it with
    /// UISettings.UIDarkColor.
    /// </summary>
    public bool ignoreUIColours = false;
    /// <summary>
    /// Forces bold on each refresh; when false, italic is kept and any other style becomes normal.
    /// </summary>
    public bool darkText = false;
    /// <summary>
    /// Chooses whether refreshes show LocalisationManager's translation of originalText or
    /// originalText itself.
    /// </summary>
    public bool isTranslated = true;

    /// <summary>
    /// Index into the UISettings text sizes used by SetTextSize: 0 large, 1 medium, 2 small, 3
    /// folder, 4 very small, 5 tiny; any other value gives small.
    /// </summary>
    public int selectedTextSize = 0;

    /// <summary>
    /// Untranslated source string that refreshes redisplay; while it is empty, refreshes leave the
    /// current text untouched.
    /// </summary>
    public string originalText;
    /// <summary>
    /// Set in Awake when a tooltip component is already present; such objects skip the truncation
    /// check, so that component is never added or removed here.
    /// </summary>
    bool startedWithTooltip = false;

    /// <summary>
    /// Raycast setting to fall back on when no tooltip needs pointer events.
    /// </summary>
    bool overrideRaycastTarget = false;

    /// <summary>
    /// UI percentage seen at the last refresh, so the Text setter rebuilds the parent layout only
    /// once per size change.
    /// </summary>
    float prevPercentage;

    protected override void Awake()
    {
        base.Awake();

        // Captures text authored in the inspector as the source string; an empty text keeps a
        // serialized originalText, and a null one becomes empty.
        if (!string.IsNullOrEmpty(this.text))
        {
            originalText = this.text;
        }
        else if (originalText == null)
        {
            originalText = "";
        }


        // overrideRaycastTarget is normally still false here, so the text starts ignoring pointer
        // events until a tooltip or OverrideRaycastTarget turns them on.
        raycastTarget = overrideRaycastTarget;
        richText = true;

        startedWithTooltip = GetComponent<TooltipTextObject>() != null;

    }

    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            // Stores the value as originalText and starts the truncation check; the value is
            // displayed as is, and only a later refresh translates it.
            SetOriginalText(value);
            text = value;

            // Rebuilds the parent layout only when the percentage changed since last seen, e.g.
            // going from 1.0 to 1.25 rebuilds once and later sets at 1.25 do not.
            if (prevPercentage != UISettings.UIPercentage)
            {
                prevPercentage = UISettings.UIPercentage;
                UIUtilities.RefreshLayout(transform.parent as RectTransform);
            }
        }
    }

    void ColourChanged()
    {
        RefreshTextColour();
    }

    /// <summary>
    /// Same as setting Text but without the parent layout rebuild.
    /// </summary>
    public void SetTextNoEvent(string t)
    {
        SetOriginalText(t);
        text = t;
    }

    public void SetOriginalText(string newText)
    {
        originalText = newText;

        // Coroutines can't start on inactive objects, so inactive ones skip the truncation check
        // until OnEnable's refresh starts it.
        if(gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            StartCoroutine(TooltipTest());
        }
    }

    protected override void Start ()
    {


        base.Start();

        if (!ignoreUIColours)
        {
            color = UISettings.UIDarkColor;
        }

        // Bold when darkText; otherwise italic survives and every other style, such as underline,
        // resets to normal.
        fontStyle = (darkText) ? FontStyles.Bold : ((fontStyle == FontStyles.Italic) ? FontStyles.Italic : FontStyles.Normal);
        
        // These handlers stay attached while disabled, since only OnDestroy removes them.
        UISettings.OnUISizeChanged += SetTextSize;
        UISettings.OnRefreshText += RefreshText;
        UISettings.OnRefreshUIColour += ColourChanged;
        // SetTextSize reads selectedTextSize and the font setting, not its argument.
        SetTextSize(0);
        RefreshTextWithoutUIRefresh();

    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Records the current percentage so a Text set right after enabling does not trigger an
        // extra layout rebuild.
        prevPercentage = UISettings.UIPercentage;
        RefreshText();
    }

    protected override void OnDisable()
    {
        

        base.OnDisable();
    }

    /// <summary>
    /// Subscribed to UISettings.OnRefreshText; besides the shared refresh steps it records the
    /// percentage and restarts the tooltip check.
    /// </summary>
    public void RefreshText()
    {
        if (isTranslated)
        {
            if(!string.IsNullOrEmpty(originalText))
                text = LocalisationManager.Translation(originalText);
        }
        else
        {
            if (!string.IsNullOrEmpty(originalText))
                text = originalText;
        }

        if (!ignoreUIColours)
        {
            color = UISettings.UIDarkColor;
        }

        fontStyle = (darkText)? FontStyles.Bold : ((fontStyle == FontStyles.Italic) ? FontStyles.Italic : FontStyles.Normal);

        SetTextSize(0);

        if(prevPercentage != UISettings.UIPercentage)
        {
            prevPercentage = UISettings.UIPercentage;
        }

        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(TooltipTest());
        }
    }

    /// <summary>
    /// Same steps as RefreshText without the percentage record or tooltip check; Start calls it.
    /// </summary>
    public void RefreshTextWithoutUIRefresh()
    {
        if (isTranslated)
        {
            if (!string.IsNullOrEmpty(originalText))
                text = LocalisationManager.Translation(originalText);
        }
        else
        {
            if (!string.IsNullOrEmpty(originalText))
                text = originalText;
        }

        if (!ignoreUIColours)
        {
            color = UISettings.UIDarkColor;
        }

        fontStyle = (darkText) ? FontStyles.Bold : ((fontStyle == FontStyles.Italic) ? FontStyles.Italic : FontStyles.Normal);

        SetTextSize(0);
    }

    void RefreshTextColour()
    {
        if (!ignoreUIColours)
        {
            color = UISettings.UIDarkColor;
        }
    }

    void SetTextSize(float percentage)
    {
        // The font swaps between standard and dyslexic only when a FontReference instance exists;
        // otherwise the current font stays.
        if(FontReference.instance != null)
        {
            if (UISettings.dyslexicFont)
            {
                font = FontReference.instance.dyslexicFont;
            }
            else
            {
                font = FontReference.instance.standardFont;
            }
        }
        

        // want to reference the value and then just set it
        if (selectedTextSize == 3)
        {
            GetComponent<TextMeshProUGUI>().fontSize = UISettings.textSizeFolder;
            return;
        }

        // The starting 48 is replaced in every branch because default shares case 2, e.g.
        // selectedTextSize 7 gives UISettings.textSizeSmall.
        int resultToUse = 48;
        switch (selectedTextSize)
        {
            case 0:
                resultToUse = UISettings.textSizeLarge;
                break;
            case 1:
                resultToUse = UISettings.textSizeMedium;
                break;
            default:
            case 2:
                resultToUse = UISettings.textSizeSmall;
                break;
            case 3:
                resultToUse = UISettings.textSizeFolder;
                break;
            case 4:
                resultToUse = UISettings.textSizeVerySmall;
                break;
            case 5:
                resultToUse = UISettings.textSizeTiny;
                break;
        }

        GetComponent<TextMeshProUGUI>().fontSize = resultToUse;
    }

    /// <summary>
    /// True makes the text always take raycasts; false keeps them only if a tooltip component was
    /// added after Awake.
    /// </summary>
    public void OverrideRaycastTarget(bool val)
    {
        overrideRaycastTarget = val;
        raycastTarget = val || (!startedWithTooltip && GetComponent<TooltipTextObject>() != null);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // Rechecks truncation whenever the rect resizes while the object is active and tString is
        // null.
        if(gameObject.activeInHierarchy && tString == null)
            StartCoroutine(TooltipTest());
    }

    protected override Vector2 CalculatePreferredValues(float defaultFontSize, Vector2 marginSize, bool ignoreTextAutoSizing)
    {
        Vector2 v = base.CalculatePreferredValues(defaultFontSize, marginSize, ignoreTextAutoSizing);

        

        return v;
    }

    IEnumerator TooltipTest()
    {
        if (startedWithTooltip)
            yield break;

        // Waits two frames so the new text and size are laid out before isTextTruncated is read.
        yield return null;
        yield return null;

        if (isTextTruncated)
        {
            if (GetComponent<TooltipTextObject>() == null)
            {
                // The tooltip shows the full Text, and raycasts are enabled so the pointer can
                // reach it.
                gameObject.AddComponent<TooltipTextObject>().highlightText = Text;
                raycastTarget = true;
            }
        }
        else
        {
            // destroy previous things
            if (GetComponent<TooltipTextObject>() != null)
            {
                Destroy(GetComponent<TooltipTextObject>());
                // Restores the raycast setting chosen through OverrideRaycastTarget.
                raycastTarget = overrideRaycastTarget;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the handlers Start added so the static UISettings events stop calling this
        // destroyed object.
        UISettings.OnUISizeChanged -= SetTextSize;
        UISettings.OnRefreshText -= RefreshText;
        UISettings.OnRefreshUIColour -= ColourChanged;
    }
}
