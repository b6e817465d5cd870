/*
 * Recolours lists of extra and background graphics to follow the button's selection state, and
 * resizes graphics that don't scale themselves when the UI size changes. SetStartSizes records
 * each eligible graphic's unscaled size once, UIUpdated multiplies those sizes by the UI
 * percentage or sets text to the small size, and DoStateTransition folds multi-highlight,
 * multi-select, disabled and toggled states into one state before picking UISettings colours.
 * Start subscribes to the size and colour events, ColourChanged reapplies the current state, and
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button that recolours extra and background graphics by selection state and scales non-Drasavo
/// graphics with the UI size.
/// </summary>
public class DrasavoTextImageButton : TextButton
{
    /// <summary>
    /// Recoloured per state; TextMeshPro entries also switch between normal and underlined.
    /// </summary>
    public List<Graphic> extraImages;
    /// <summary>
    /// Transparent when normal or disabled, UIBackgroundColor when highlighted or selected.
    /// </summary>
    public List<Graphic> backgroundImages;
    /// <summary>
    /// Only resized with the UI, never recoloured.
    /// </summary>
    public List<Graphic> otherImages;

    public bool textChangesColourToo = false;

    /// <summary>
    /// Size each graphic had before any UI scaling, so scaling never compounds; e.g. 100x40 at 1.5
    /// becomes 150x60 and returns to 100x40 at 1.0.
    /// </summary>
    Dictionary<Graphic, Vector2> startSizes;

    protected override void Awake()
    {
        base.Awake();

        // need to ignore the UI always, might as well just make it default
        Navigation n = new Navigation();
        n.mode = Navigation.Mode.None;
        navigation = n;

        // A DrasavoText target gets ignoreUIColours set so its own refreshes leave its colour to
        // the button.
        if (targetGraphic != null)
        {
            if ((targetGraphic as DrasavoText) != null)
            {
                (targetGraphic as DrasavoText).ignoreUIColours = true;
            }
        }

    }

    void ColourChanged()
    {
        // Reapplies the current state instantly so a palette change shows at once.
        DoStateTransition(myState, true);
    }

    protected override void Start()
    {
        SetStartSizes();
        base.Start();

        UISettings.OnUISizeChanged += UIUpdated;
        UISettings.OnRefreshUIColour += ColourChanged;

        UIUpdated(UISettings.UIPercentage);
    }

    protected override void OnEnable()
    {
        // OnEnable runs before Start, so sizes are normally recorded here; later calls only add
        // graphics not seen yet, never overwriting a scaled size.
        SetStartSizes();
        base.OnEnable();

        UIUpdated(UISettings.UIPercentage);
    }

    void SetStartSizes()
    {
        if (startSizes == null)
        {
            startSizes = new Dictionary<Graphic, Vector2>();
        }

        // A graphic in several lists is recorded once with its first size; null entries are
        // skipped.
        foreach (var i in extraImages)
        {
            if(i != null && !startSizes.ContainsKey(i))
            {
                // Drasavo images scale themselves, so they are left out here to avoid scaling them
                // twice.
                if (!(i is DrasavoUIImage) && !(i is DrasavoUIRawImage))
                    startSizes.Add(i, i.rectTransform.sizeDelta);
            }
        }

        foreach (var i in backgroundImages)
        {
            if (i != null && !startSizes.ContainsKey(i))
            {
                if (!(i is DrasavoUIImage) && !(i is DrasavoUIRawImage))
                    startSizes.Add(i, i.rectTransform.sizeDelta);
            }
        }

        foreach (var i in otherImages)
        {
            if (i != null && !startSizes.ContainsKey(i))
            {
                if (!(i is DrasavoUIImage) && !(i is DrasavoUIRawImage))
                    startSizes.Add(i, i.rectTransform.sizeDelta);
            }
        }
    }

    /// <summary>
    /// Replaces the base size used for scaling; it takes effect at the next UIUpdated, not
    /// immediately.
    /// </summary>
    public void OverrideStartSize(Graphic g, Vector2 size)
    {

        if (!startSizes.ContainsKey(g))
        {
            startSizes.Add(g, size);
        }
        else
        {
            startSizes[g] = size;
            Debug.Log("Overriding start size: " + size.ToString());
        }
    }

    void UIUpdated(float percentage)
    {
        // Text graphics take UISettings.textSizeSmall whatever the percentage; other graphics get
        // start size times percentage.
        foreach (var i in startSizes.Keys.ToList())
        {
            if (i is TextMeshProUGUI)
            {
                (i as TextMeshProUGUI).fontSize = UISettings.textSizeSmall;
            }
            else
            {
                i.rectTransform.sizeDelta = startSizes[i] * percentage;
            }
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // Multi-highlight, multi-select and toggledOn force Selected and non-interactable forces
        // Disabled, but toggledOn is checked last, so a toggled, non-interactable button still
        // shows Selected.
        MultiMenuHighlight multi = GetComponent<MultiMenuHighlight>();
        if(multi != null)
        {
            if (multi.Selected)
                state = SelectionState.Selected;
        }

        MultiSelectable multiSel = GetComponent<MultiSelectable>();
        if (multiSel != null)
        {
            if (multiSel.IsSelected)
                state = SelectionState.Selected;
        }

        if (!interactable)
            state = SelectionState.Disabled;

        // check toggled on
        if (toggledOn)
        {
            state = SelectionState.Selected;
        }

        // Normal and Disabled clear backgrounds and set normal text; Highlighted and Selected fill
        // backgrounds and underline text, differing only in the extra graphics' colour.
        switch (state)
        {
            case SelectionState.Normal:
                {
                    foreach (var i in extraImages)
                    {
                        i.color = UISettings.UILightColor;

                        if (i is TextMeshProUGUI)
                        {
                            (i as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                        }
                    }

                    foreach (var i in backgroundImages)
                    {
                        // Fully transparent, so the background disappears without being
                        // deactivated.
                        i.color = new Color(0, 0, 0, 0);
                    }

                    break;
                }


            case SelectionState.Highlighted:
                {
                    foreach (var i in extraImages)
                    {
                        i.color = UISettings.UIHighlightColor;

                        if (i is TextMeshProUGUI)
                        {
                            (i as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                        }
                    }

                    foreach (var i in backgroundImages)
                    {
                        i.color = UISettings.UIBackgroundColor;
                    }

                    break;
                }


            case SelectionState.Selected:
                {
                    foreach (var i in extraImages)
                    {
                        // selected colour could be a pressed colour
                        i.color = UISettings.UISelectedColor;

                        if (i is TextMeshProUGUI)
                        {
                            (i as TextMeshProUGUI).fontStyle = FontStyles.Underline;
                        }
                    }

                    foreach (var i in backgroundImages)
                    {
                        i.color = UISettings.UIBackgroundColor;
                    }
                    break;
                }


            case SelectionState.Disabled:
                {
                    foreach (var i in extraImages)
                    {
                        i.color = UISettings.UIDarkColor;

                        if (i is TextMeshProUGUI)
                        {
                            (i as TextMeshProUGUI).fontStyle = FontStyles.Normal;
                        }
                    }

                    foreach (var j in backgroundImages)
                    {
                        j.color = new Color(0, 0, 0, 0);
                    }
                    break;
                }



        }

        // if we have multiple images then recolour them too
        base.DoStateTransition(state, instant);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Handlers are removed only on destroy, so disabled buttons still receive size and colour
        // events.
        UISettings.OnUISizeChanged -= UIUpdated;
        UISettings.OnRefreshUIColour -= ColourChanged;
    }
}
