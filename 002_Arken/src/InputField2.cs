/*
 * Keeps a TextString model and the visible text of a TextMeshPro input field in step. Typed
 * characters and removals from the field are applied to the model, and the field's text is rebuilt
 * from the model's ToString after tag changes or when the model raises OnForceRefresh. Highlight
 * and caret changes are re-raised as this class's own events, with the highlight given as an
 * ordered start and end. The handlers expect myText to be assigned, as SetText does.
 */
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine;

public class InputField2 : TMP_InputField
{
    public IntIntEvent OnHighlightChanged;
    public TextString myText;
    public IntEvent OnCaretPosChanged;

    protected override void Start()
    {
        base.Start();

        // Routes the field's own edit, highlight and caret callbacks into the handlers below; they
        // are added after base.Start so the base field is set up first.
        OnCharacterEntered += NewCharacterEntered;
        OnTextRemoved += TextRemoved;
        OnHighlightUpdated += HighlightChanged;
        OnCaretPositionChanged += CaretChanged;
    }

    public void SetText(TextString t)
    {
        myText = t;

        text = t.ToString();
        myText.OnForceRefresh += RefreshText;
    }

    public TextString TString { get { return myText; } }

    void RefreshText()
    {
        // Saving and restoring the raw caret index keeps the caret where it was after the text is
        // rebuilt from the model.
        int pos = m_CaretPosition;
        text = myText.ToString();
        m_CaretPosition = pos;
    }

    void NewCharacterEntered(char c, int pos, bool pasted)
    {
        myText.AddCharacterToPosition(c, pos, pasted);
    }

    void CaretChanged(int pos)
    {
        if (OnCaretPosChanged != null)
        {
            OnCaretPosChanged(pos);
        }
    }

    void TextRemoved(int startPos, int number)
    {
        Debug.Log("Text removed: " + startPos + " - " + number);
        // A count of -1 means the whole text was removed, so the model is cleared rather than
        // edited.
        if (number == -1)
        {
            myText.ClearAllText();
        }
        else
        {
            if (startPos < 0)
            {
                startPos = 0;
            }

            // Deleting from the highest index down keeps the earlier indices valid: startPos 3
            // with number 2 deletes 4 and then 3.
            for (int i = number-1; i >= 0; i--)
            {
                myText.DeleteCharacterFromPosition((startPos+i));
            }
            // Only removals of more than one character rebuild the field from the model; a single
            // deletion relies on the field's own edit matching the model.
            if (number > 1)
            {
                RefreshText();
            }
        }
    }

    public string HighlightedText
    {
        get
        {
            // Caret and selection anchor can be either way round, so min and max give the range;
            // positions 7 and 3 yield text.Substring(3, 4).
            int start = Mathf.Min(GetRealTextPosition(), GetRealTextSelectPosition());
            int end = Mathf.Max(GetRealTextPosition(), GetRealTextSelectPosition());

            return text.Substring(start, end - start);
        }
    }

    int HighlightStartPosition
    {
        get
        {
            return Mathf.Min(GetRealTextPosition(), GetRealTextSelectPosition());
        }
    }

    int HighlightEndPosition
    {
        get
        {
            return Mathf.Max(GetRealTextPosition(), GetRealTextSelectPosition());
        }
    }

    /// <summary>
    /// The positions the field passes in are ignored and the ordered highlight range is reported
    /// instead.
    /// </summary>
    void HighlightChanged(int start, int end)
    {
        if (OnHighlightChanged != null)
        {
            OnHighlightChanged(HighlightStartPosition, HighlightEndPosition);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // The range is reported before base.OnDrag handles this event.
        if (OnHighlightChanged != null)
        {
            OnHighlightChanged(HighlightStartPosition, HighlightEndPosition);
        }

        base.OnDrag(eventData);
    }

    public void SetTag(TextCharacter.FontSettings mod, int openTagPos, int closedTagPos)
    {
        myText.SetTagAtPosition(mod, openTagPos, closedTagPos);
        text = myText.ToString();
    }

    public void SetTagWithValue(TextCharacter.FontSettings mod, string value, int openTagPos, int closedTagPos)
    {
        Debug.Log("Setting tag: " + mod + " - " + value);
        switch (mod)
        {
            case TextCharacter.FontSettings.Color:
                myText.SetColourAtPosition(value, openTagPos, closedTagPos);
                break;
            case TextCharacter.FontSettings.Size:
                myText.SetSizeAtPosition(value, openTagPos, closedTagPos);
                break;
            case TextCharacter.FontSettings.Alignment:
                // Alignment arrives as text and is parsed as an int, so a non-numeric value makes
                // int.Parse throw; other settings fall through and only rebuild the text.
                myText.SetAlignmentAtPosition(int.Parse(value), openTagPos, closedTagPos);
                break;
        }
        text = myText.ToString();
    }

    public void TextEdited(string newText)
    {
        // The incoming string is ignored and the field is reset to the model's text.
        text = myText.ToString();
    }

    public void SetCaretPosition(int val)
    {
        caretPosition = val;
    }

    protected override void OnDestroy()
    {
        OnCharacterEntered -= NewCharacterEntered;
        OnTextRemoved -= TextRemoved;
        myText.OnForceRefresh -= RefreshText;
        OnCaretPosChanged -= CaretChanged;

        OnHighlightUpdated -= HighlightChanged;

        base.OnDestroy();
    }

    
    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        // With Ctrl held, a click looks up a link under the mouse through Camera.main and only
        // logs it when one is found.
        if (InputManager.CtrlHeld)
        {
            string link = TMPro.TMP_TextUtilities.FindLinkAtMousePosition(m_TextComponent, Input.mousePosition, Camera.main);

            if (link != null)
            {
                Debug.Log("Link hovered: " + link);
            }
        }
    }
    
}
