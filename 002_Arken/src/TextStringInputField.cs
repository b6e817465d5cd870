/*
 * Keeps a per-character formatted model (myText) in step with a TextMeshPro input field by
 * handling the base field's character-entered, text-removed, caret and highlight events.
 * Formatting, colour, size and link changes are applied to the model over the ordered selection,
 * and the display is then refreshed from it. Typing '@' opens a search popup; confirming a result
 * swaps the typed query for linked characters, and dropped content can also be inserted as a link
 * at a stored mouse position. After most edits a coroutine waits for the end of the frame and fits
 * the field's height to the rendered text. Update drives link hover tooltips and cursor changes.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using Unity.RenderStreaming;
using System.Xml.Serialization;
using UnityEngine.UI;
using TMPro.SpriteAssetUtilities;
using UnityEngine.EventSystems;

public class TextStringInputField : TMP_InputField, IPointerDownHandler
{
    /// <summary>
    /// Raised with the ordered start and end of the selection, both from HighlightChanged and on
    /// every drag step.
    /// </summary>
    public IntIntEvent OnHighlightChanged;
    /// <summary>
    /// Formatted model mirrored from the field's plain text. Index i here stands for character i of
    /// text, so every insertion or deletion on one side is repeated on the other.
    /// </summary>
    public DrasavoTextString myText;

    //currently is int (position)
    public IntEvent OnCaretPosChanged;

    /// <summary>
    /// Tooltip component added to this GameObject while a link is hovered. Null means no tooltip
    /// exists; Update destroys it when the mouse leaves a link.
    /// </summary>
    TooltipTextObject tooltip;
    /// <summary>
    /// Single callback set by ClickSubscribe, which replaces any earlier one. It receives each new
    /// right-click menu before the menu's handlers are wired, so callers can add their own buttons.
    /// </summary>
    private System.Action<RightClickMenu2> rcmEvent;

    //For detecting if scrollview needs to be scrolled instead
    ScrollRect scroller;

    /// <summary>
    /// Last position handled by CaretChanged. Formatting is re-read from the text only when the
    /// caret actually moves.
    /// </summary>
    private int prevCaretPosition = 0;

    /// <summary>
    /// Height measured on the previous resize pass. The rect and layout are rewritten only when a
    /// new measurement differs from it.
    /// </summary>
    private float lastHeight;

    /// <summary>
    /// Popup opened by typing '@'. Every new popup destroys the previous one, so at most one is
    /// referenced.
    /// </summary>
    GameObject searchPanel;
    /// <summary>
    /// Formatting seeded into the toolbar when an empty field is selected, and the fallback colour
    /// when a removed link reaches the start of the text. Null means the note-wide defaults apply
    /// instead.
    /// </summary>
    DrasavoTextCharacter defaultCharacterProperties;

    /// <summary>
    /// Wires the base field's edit events to the handlers that sync the model, and finds the
    /// nearest ScrollRect ancestor for scroll forwarding.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        sizeChangeRequired = false;

        prevCaretPosition = 0;

        //Attach logic onto an input field events
        OnCharacterEntered += NewCharacterEntered;
        OnNextCharacterUpdated += SetNextCharacterProperties;

        OnTextRemoved += TextRemoved;
        OnHighlightUpdated += HighlightChanged;
        OnCaretPositionChanged += CaretChanged;
        OnResizeRequired += CallResize;

        tooltip = null;

        //Splice together a method for quick access to the scroll rect if it's a child of a scroll rect
        Transform parent = transform.parent;
        // Walks up the parents until one has a ScrollRect or the root is reached; transform.parent
        // must not be null here. If no ancestor has one, scroller stays null and OnScroll does
        // nothing.
        while (parent.GetComponent<ScrollRect>() == null && parent.parent != null)
        {
            parent = parent.parent;
        }
        if (parent.GetComponent<ScrollRect>() != null)
        {
            scroller = parent.GetComponent<ScrollRect>();
        }

        // Static subscription so UI scale changes re-layout the text; it is removed again in
        // OnDestroy.
        UISettings.OnUISizeChanged += UISizeChanged;
    }

    /// <summary>
    /// Refreshes the label and text mesh for the new UI scale, then resizes. A coroutine cannot be
    /// started on an inactive object, so while inactive it sets sizeChangeRequired, and Update
    /// starts the resize once the object is active again.
    /// </summary>
    void UISizeChanged(float size)
    {

        UpdateLabel();
        Rebuild(CanvasUpdate.LatePreRender);

        m_TextComponent.Rebuild(CanvasUpdate.PreRender);
        //Update size
        if (gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateSizeAfterOneFrame());
        }
        else
        {
            sizeChangeRequired = true;
        }
    }

    /// <summary>
    /// Deferred-resize flag set by UISizeChanged and cleared by Update.
    /// </summary>
    bool sizeChangeRequired;

    public void SetDefaultCharacterProperties(DrasavoTextCharacter c)
    {
        defaultCharacterProperties = c;
    }

    public DrasavoTextCharacter DefaultCharacterProperties
    {
        get { return defaultCharacterProperties; }
    }

    /// <summary>
    /// Subscribes to hotkeys for as long as the field stays selected, and makes this field the
    /// formatting toolbar's target. When this field takes over from another and its text is empty,
    /// the toolbar state is seeded from defaultCharacterProperties or from the note defaults (font
    /// settings 0).
    /// </summary>
    public override void OnSelect(BaseEventData eventData)
    {
        InputManager.OnHotkeyPressed += ProcessHotkey;

        caretWidth = NoteDefaultValues._caretWidth;
        if(NoteFormattingButton.selectedInput != this)
        {
            NoteFormattingButton.SetInput(this);
            //If there is no text, put default text colour in

            if (myText.CharacterCount == 0)
            {
                //If this input has default character properties, use them
                if(defaultCharacterProperties != null)
                {
                    NoteDefaultValues.SetTextColour(defaultCharacterProperties.ColorReal);
                    NoteDefaultValues._currentTextSize = defaultCharacterProperties.Size;
                    NoteDefaultValues.SetCurrentStateFromFontSettings(defaultCharacterProperties.FullFontSettings);
                }
                else
                {
                    NoteDefaultValues.SetTextColour(NoteDefaultValues._textDefaultColor);
                    NoteDefaultValues._currentTextSize = NoteDefaultValues._textDefaultSize;
                    NoteDefaultValues.SetCurrentStateFromFontSettings(0);
                }
            }
        }
        base.OnSelect(eventData);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        InputManager.OnHotkeyPressed -= ProcessHotkey;

        // Keeps this field as the toolbar target while a right-click menu or colour prompt is
        // open. Those take focus from the field but still act on its selection.
        if(RightClickMenuOpen.RCMenuOpen == false && PromptManager.GetColourPrompt == null)
        {
            NoteFormattingButton.SetInput(null);
        }
        base.OnDeselect(eventData);
    }


    //Inter-UI interactions
    #region ToolBox Connections
    private void ProcessRightClick(RightClickProperty value)
    {
        // Matches the command string given to the first custom button in OpenTextRightClickMenu.
        if (value.Command == "Auto generate links")
        {
            GenerateLinks();
        }
    }

    private void ProcessHotkey(string hotkey)
    {
        // Hotkey names are matched as exact strings. Bold, italic and underline act on the current
        // highlight through SetTagOnSelected.
        switch (hotkey)
        {
            case "Bold":
                SetTagOnSelected(DrasavoTextCharacter.FontSettings.BOLD);
                break;
            case "Italic":
                SetTagOnSelected(DrasavoTextCharacter.FontSettings.ITALIC);
                break;
            case "Underline":
                SetTagOnSelected(DrasavoTextCharacter.FontSettings.UNDERLINE);
                break;
            case "Auto generate links":
                GenerateLinks();
                break;
        }
    }
    

    /// <summary>
    /// Lets AutoLink edit the model in place, then forces the text component to re-read it. The
    /// field's string is not reassigned here.
    /// </summary>
    void GenerateLinks()
    {
        AutoLink.FindLinks(myText);
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
    }
    #endregion

    /// <summary>
    /// Replaces text with DrasavoTextString object correlating to the text
    /// </summary>
    /// <param name="t"></param>
    public void SetText(DrasavoTextString t)
    {
        // A null argument becomes an empty model, so myText is never null after this overload.
        if(t == null)
        {
            t = new DrasavoTextString("");
        }
        myText = t;
        text = t.ToString();
        // Points the text component at the same model object, so later changes to myText reach it
        // without another assignment.
        m_TextComponent.tString = myText;
        // Both the field's font asset and the text component's font follow the model's font.
        fontAsset = FontReference.GetFont(t.Font);
        m_TextComponent.font = FontReference.GetFont(t.Font);

        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            // Passes false, so the parent layout is not refreshed, unlike the edit-driven resizes.
            StartCoroutine(UpdateSizeAfterOneFrame(false));
        }
    }

    public void ClickSubscribe(System.Action<RightClickMenu2> e)
    {
        rcmEvent = e;
    }

    /// <summary>
    /// Return the Arkentextstring representing the object
    /// </summary>
    public DrasavoTextString TString
    {
        get { return myText; }
    }

    /// <summary>
    /// Replaces text, only displays text as no formatting options for defaults
    /// </summary>
    /// <param name="t"></param>
    public void SetText(string t)
    {
        // Rebuilds the model by passing each character through NewCharacterEntered with pasted set
        // to true. Each character therefore takes nextCharacterProperties, and an '@' does not
        // start a new search. Example: "a@b" is added at positions 0, 1 and 2.
        myText.ClearAllText();
        for(int i = 0; i < t.Length; i++)
        {
            NewCharacterEntered(t[i], i, true);
        }
        // Assigned only after the model is filled; NewCharacterEntered never writes text itself.
        text = t;
        m_TextComponent.tString = myText;
        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(UpdateSizeAfterOneFrame(false));
        }
    }

    bool searching = false;

    #region Adding character detection
    /// <summary>
    /// Read a character as it's entered via onCharacterValidation. Adds to whatever DrasavoTextstring represents this
    /// </summary>
    private void NewCharacterEntered(char c, int pos, bool pasted)
    {
        // Cancels pending resize coroutines (and any other coroutine on this component), so only
        // the resize started below runs for this keystroke.
        StopAllCoroutines();
        //Put it in our text storage thing
        myText.AddCharacterToPosition(c, pos, nextCharacterProperties);

        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(UpdateSizeAfterOneFrame());
        }

        // While a search is active, each keystroke replaces the popup with a fresh one under the
        // caret. It passes the popup the text typed since the nearest '@' at or before the caret.
        // Example: text "see @ab" with caret 6 scans back to the '@' at 4, so startpos is 5 and
        // the query is Substring(5, 2), which is "ab".
        if (searching)
        {
            if (searchPanel != null)
            {
                Destroy(searchPanel);
            }
            searchPanel = Instantiate(GameObjectReference.instance.popupGlobalSearchPanel, CanvasManager.PopupCanvas);
            // Placed 50 units below the bottom-right corner of the caret's character, converted
            // from text-local space to world space.
            searchPanel.transform.position = transform.TransformPoint(m_TextComponent.textInfo.characterInfo[caretPosition].bottomRight) + new Vector3(0, -50, 0);

            int startpos = caretPosition;
            for (int caretPos = caretPosition; caretPos >= 0; caretPos--)
            {
                if (text[caretPos] == '@')
                {
                    startpos = caretPos + 1;
                    break;
                }
            }

            string searchText = text.Substring(startpos, (caretPosition + 1) - startpos);
            searchPanel.GetComponent<PopupGlobalSearchPanel>().Initialize(searchText, ConfirmAtLink);
        }

        //If "@" inserted and not pasted in
        if (c == '@' && pasted == false)
        {
            //If search panel already exists, overwrite it
            if(searchPanel != null)
            {
                Destroy(searchPanel); //It will reset during the length change event
            }

            // Opening a search only shows an empty popup and sets the flag. The query reaches the
            // popup from the next typed character.
            searching = true;
            searchPanel = Instantiate(GameObjectReference.instance.popupGlobalSearchPanel, CanvasManager.PopupCanvas);
            searchPanel.transform.position = transform.TransformPoint(m_TextComponent.textInfo.characterInfo[caretPosition].bottomRight) + new Vector3(0, -50, 0);
        }
    }
    /// <summary>
    /// Formatting for the next typed character. Set by the base field's event, and by CaretChanged
    /// to the character before the caret (null if there is none).
    /// </summary>
    DrasavoTextCharacter nextCharacterProperties = null;
    private void SetNextCharacterProperties(DrasavoTextCharacter c)
    {
        nextCharacterProperties = c;
    }
    #endregion

    /// <summary>
    /// Called by the search popup with the chosen content's relative path.
    /// </summary>
    void ConfirmAtLink(string link)
    {
        // Returns if this object was destroyed while the popup was open.
        if (!this.gameObject) { return; }

        // Walks back from the caret, deleting every character up to and including the nearest '@'.
        // atSignN counts how many were deleted, and atSignIndex ends on the '@' index, where the link is
        // inserted.
        int atSignIndex = caretPosition - 1;
        int atSignN = 0;
        //Step back through until we find the previous @ sign, deleting all the characters in the time
        for (int i = caretPosition - 1; i >= 0; i--)
        {
            // Deletions run from right to left, and text is not reassigned until after the loop.
            // Each index i therefore still names the same character in text as it did before the
            // loop.
            atSignN++;
            if (text[i] == '@')
            {
                myText.DeleteCharacterFromPosition(i);
                atSignIndex = i;
                break;
            }
            else
            {
                myText.DeleteCharacterFromPosition(i);
            }
        }

        //Find link details based on the path
        ContentItem actualLink = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(link);

        // The visible link text is the content's name, not the query that was typed.
        string linkText = FilesManager.GetContentName(actualLink.Content);
        //Add content link characters
        //Add an DrasavoTextCharacter to each
        DrasavoTextCharacter prior = myText.GetCharacterForPosition(atSignIndex - 1);
        // Index of the last link character, so that the trailing space goes directly after it.
        int maxLinkPos = 0;
        for (int i = 0; i < linkText.Length; i++)
        {
            DrasavoTextCharacter c;
            // With no preceding character, the link gets default formatting plus the link colour.
            // Otherwise it copies the previous character's formatting, size and alignment, but
            // still takes the link colour.
            if (prior == null)
            {
                c = new DrasavoTextCharacter(linkText[i]);
                c.SetColor(NoteDefaultValues._linkDefaultColor);
            }
            else
            {
                c = new DrasavoTextCharacter(linkText[i], prior.Formatting, ColorUtility.ToHtmlStringRGB(NoteDefaultValues._linkDefaultColor), prior.Size, prior.AlignmentAsInt);
            }
            // Every character of the name carries the content's file path as its link.
            c.SetLink(actualLink.FilePath);

            myText.AddCharacterToPosition(c, atSignIndex + i);
            maxLinkPos = atSignIndex + i;
        }
        //Add character back
        DrasavoTextCharacter spaceCharacter;
        // The trailing space has no link set and takes the previous character's own colour, so
        // text typed after it does not continue the link styling.
        if (prior != null)
        {
            spaceCharacter = new DrasavoTextCharacter(' ', prior.Formatting, prior.Color, prior.Size, prior.AlignmentAsInt, false);
        }
        else
        {
            spaceCharacter = new DrasavoTextCharacter(' ');
        }
        myText.AddCharacterToPosition(spaceCharacter, maxLinkPos + 1);

        // Rebuilt from the model, because all the edits above went only into myText.
        text = myText.ToString();
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
        Select();
        // The caret then moves by the link length, minus the deleted characters, plus one for the
        // space. Example: "see @ab" with caret 7 deletes b, a and @ (atSignN 3). Inserting "Map"
        // moves the caret by 3 - 3 + 1, to 8, just after "see Map ".
        Rebuild(CanvasUpdate.LatePreRender);

        //Increment caret position to just after the link
        caretPosition += linkText.Length - atSignN + 1;

        StartCoroutine(UpdateSizeAfterOneFrame(true));

        //Finish searching
        searching = false;
    }


    /// <summary>
    /// Moves the caret to the right of any selection, appends '@' there, then focuses and activates
    /// the field so typing continues after it.
    /// </summary>
    public void InsertContentLinkCharacter()
    {
        //Move caret position one RIGHT (to after any potential highlighted selection)
        MoveRight(false, false);
        //Append @
        Append('@');
        Select();
        ActivateInputField();
    }

    #region Setting size after frame has loaded
    protected override void OnRectTransformDimensionsChange()
    {
        // Any size change of the field's rect schedules a height recalculation with a layout
        // refresh, as long as the object is active.
        base.OnRectTransformDimensionsChange();
        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(UpdateSizeAfterOneFrame(true));
        }
    }

    /// <summary>
    /// Handler for the base field's resize request. Unlike UISizeChanged, it sets no deferred flag
    /// while the object is inactive.
    /// </summary>
    private void CallResize()
    {
        if (gameObject.activeInHierarchy && gameObject.activeSelf)
        {
            StartCoroutine(UpdateSizeAfterOneFrame(true));
        }
    }

    /// <summary>
    /// Waits for the end of the frame so the text mesh reflects this frame's edits. Then it sets
    /// the field's height to the rendered text height plus 16. Example: a rendered height of 48
    /// gives 64, and if lastHeight is already 64 nothing is rewritten. With refreshLayout, the
    /// parent layout is rebuilt one frame later so sibling elements move.
    /// </summary>
    IEnumerator UpdateSizeAfterOneFrame(bool refreshLayout = true)
    {
        yield return new WaitForEndOfFrame();

        //Resize the text input to the text inside
        float height = m_TextComponent.GetRenderedValues(false).y + 16f;
        if (height != lastHeight)
        {
            // The width is kept; only the height changes.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, m_TextComponent.GetRenderedValues(false).y + 16f);
            // Zero offsets stretch the text and caret rects to fill the field's new bounds.
            m_TextComponent.rectTransform.offsetMin = new Vector2(0, 0);
            m_TextComponent.rectTransform.offsetMax = new Vector2(0, 0);

            caretRectTrans.offsetMin = new Vector2(0, 0);
            caretRectTrans.offsetMax = new Vector2(0, 0);

            if (refreshLayout)
            {
                UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
            }
        }
        // Stored even when unchanged, so the next pass compares against the latest measurement.
        lastHeight = height;
    }


    /// <summary>
    /// Forwards the caret position first. When the caret moves to a position with at least one
    /// character before it, that character becomes nextCharacterProperties and its formatting is
    /// pushed to the toolbar. Example: moving from 2 to 5 reads character 4. At position 0, or with
    /// empty text, nothing is read and prevCaretPosition keeps its old value.
    /// </summary>
    void CaretChanged(int pos)
    {
        if (OnCaretPosChanged != null)
        {
            OnCaretPosChanged(pos);
        }

        if(pos == 0 || TString.CharacterCount == 0)
        {
            return;
        }

        if (prevCaretPosition != pos)
        {
            DrasavoTextCharacter c = TString.GetCharacterForPosition(pos - 1);
            nextCharacterProperties = c;
            if (c != null)
            {
                NoteDefaultValues.TextStateRefreshed(c);
            }
        }
        prevCaretPosition = pos;
    }
    #endregion


    #region Removing character detection
    void TextRemoved(int startPos, int number)
    {
        // A count of -1 means the whole text was cleared.
        if (number == -1)
        {
            myText.ClearAllText();
        }
        else
        {
            // A negative start is clamped to 0, so the deletion counts from the beginning of the
            // text.
            if (startPos < 0) { startPos = 0; }
            //Reverse order to make it simpler
            for (int i = number-1; i >= 0; i--)  //For each character we've just deleted (backwards)
            {
                // Deleting from the highest index down keeps the lower indices pointing at the
                // same characters. Example: startPos 3 and number 2 delete index 4, then index 3.
                // Removing an '@' closes any open search popup and ends the search.
                if(myText.Characters[startPos + i].Character == '@')
                {
                    if (searchPanel != null)
                    {
                        Destroy(searchPanel);
                        searching = false;
                    }
                }


                myText.DeleteCharacterFromPosition(startPos + i);   //Delete the object at the position the character was at
            }
        }
        // Always schedules a resize with layout refresh, even if the object is inactive.
        StartCoroutine(UpdateSizeAfterOneFrame(true));
    }
    #endregion



    #region Highlighted Text

    /// <summary>
    /// Ordered bounds of the base field's real text positions, so a backward drag gives the same
    /// substring. The result is empty when nothing is selected.
    /// </summary>
    public string HighlightedText
    {
        get {
            int start = Mathf.Min(GetRealTextPosition(), GetRealTextSelectPosition());
            int end = Mathf.Max(GetRealTextPosition(), GetRealTextSelectPosition());

            return text.Substring(start, end - start);
        }
    }

    /// <summary>
    /// Sets the string anchor and end and the caret anchor and end to the same values, keeping the
    /// two position pairs consistent.
    /// </summary>
    public void SetHighlightPosition(int start, int end)
    {
        m_StringPosition = start;
        m_StringSelectPosition = end;

        m_CaretPosition = start;
        m_CaretSelectPosition = end;
    }

    public int HighlightStartPosition
    {
        get { return Mathf.Min(GetRealTextPosition(), GetRealTextSelectPosition()); }
    }

    public int HighlightEndPosition
    {
        get { return Mathf.Max(GetRealTextPosition(), GetRealTextSelectPosition()); }
    }

    /// <summary>
    /// Called to tell things that the highlighted text has changed
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    void HighlightChanged(int start, int end)
    {
        if (OnHighlightChanged != null)
        {
            OnHighlightChanged(HighlightStartPosition, HighlightEndPosition);
        }
    }


    public int FontSizeAtSelectedPoint
    {
        get
        {
            // Returns -1 when the selection starts at or past the end, for example with the caret
            // after the last character.
            if(HighlightStartPosition > -1 && HighlightStartPosition < text.Length)
            {
                return myText.GetCharacterForPosition(HighlightStartPosition).Size;
            }
            else
            {
                return -1;
            }
        }
    }


    //Main formatting functions
    public void CopySelectedText()
    {
        CopyText();
    }

    public void PasteSelectedText()
    {
        PasteText();
    }

    public bool IsTextinCopyBuffer()
    {
        // Reads the base field's clipboard string; null and empty both count as nothing to paste.
        return !string.IsNullOrEmpty(clipboard);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Runs before base.OnDrag, so the bounds reported are the selection as it stood before
        // this drag step. Each drag also re-targets the toolbar to this field.
        if(OnHighlightChanged != null)
        {
            OnHighlightChanged(HighlightStartPosition, HighlightEndPosition);
        }
        NoteFormattingButton.SetInput(this);
        base.OnDrag(eventData);
    }



    public void SetTagOnSelected(DrasavoTextCharacter.FontSettings mod)
    {
        // Applies the setting through the model over the ordered selection.
        Debug.Log("Setting tag on selected: " + mod.ToString());
        myText.SetTagAtPosition(mod, HighlightStartPosition, HighlightEndPosition);

        //If the text got cut off, readjust to most recent position
        if(HighlightEndPosition < myText.CharacterCount)
        {
            // The first selected character exists here, because the selection ends below
            // CharacterCount and the start never exceeds the end.
            NoteDefaultValues.SetCurrentStateFromFontSettings(myText.Characters[HighlightStartPosition].Formatting);
        }

        // Forces the text component to refresh from the model; the plain text does not change.
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
    }

    /// <summary>
    /// Unlike SetTagOnSelected, takes explicit positions and reassigns text from the model instead
    /// of refreshing the label.
    /// </summary>
    public void SetTag(DrasavoTextCharacter.FontSettings mod, int openTagPos, int closedTagPos)
    {
        myText.SetTagAtPosition(mod, openTagPos, closedTagPos);
        text = myText.ToString();
    }

    /// <summary>
    /// The value arrives as a string for every setting. For Alignment it must parse as an int, or
    /// int.Parse throws before anything is changed.
    /// </summary>
    public void SetTagWithValueOnSelected(TextCharacter.FontSettings mod, string value)
    {
        int startpos = HighlightStartPosition;
        int endpos = HighlightEndPosition;
        switch (mod)
        {
            case TextCharacter.FontSettings.Color:
                myText.SetColourAtPosition(value, startpos, endpos);
                break;
            case TextCharacter.FontSettings.Size:
                myText.SetSizeAtPosition(value, startpos, endpos);
                break;
            case TextCharacter.FontSettings.Alignment:
                myText.SetAlignmentAtPosition(int.Parse(value), startpos, endpos);
                break;
        }

        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();

        // Only a size change can alter the rendered height, so only a size change schedules a
        // resize.
        if (mod == TextCharacter.FontSettings.Size)
        {
            StartCoroutine(UpdateSizeAfterOneFrame(true));
        }
    }

    public bool SelectionHasTag(DrasavoTextCharacter.FontSettings fontTag)
    {
        // Its result supplies the checked state of the formatting items in the right-click menu.
        return myText.AllSelectedCharactersHaveTag(fontTag, HighlightStartPosition, HighlightEndPosition);
    }

    /// <summary>
    /// Colour of the first selected character, or the note default colour when the selection starts
    /// at the end of the text.
    /// </summary>
    public Color GetColourOfSelected
    {
        get
        {
            if (myText.CharacterCount > HighlightStartPosition)
            {
                return myText.Characters[HighlightStartPosition].ColorReal;
            }
            else
            {
                return NoteDefaultValues._textDefaultColor;
            }
        }
    }

    public int TextSizeOfSelected
    {
        get {
            try
            {
                // When the caret sits after the last character, the last character's size is used.
                // Example: with 10 characters and the caret at 10, index 9 is read. With empty
                // text pos becomes -1, and any exception falls back to the default size.
                int pos = HighlightStartPosition;
                //Target last character of text if the highlighted position is at the end of the text lol
                if (myText.CharacterCount == pos)
                {
                    pos -= 1;
                }

                if (myText.Characters[pos] != null)
                {
                    return myText.Characters[pos].Size;
                }
                else
                {
                    return NoteDefaultValues._textDefaultSize;
                }
            }
            catch(Exception)
            {
                return NoteDefaultValues._textDefaultSize;
            }
        }
    }

    public bool TextIsHighlighted
    {
        get {
            // Derived from the ordered selection, so true whenever the anchor and end differ.
            return HighlightedText.Length > 0;
        }
    }

    #endregion

    public void SetCaretToMousePosition()
    {
        CaretPosition pos;
        // Maps the mouse to a character index; a hit on the right side of a character counts as
        // after it. Example: the right side of character 3 puts the caret at 4.
        int textpos = TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, InputManager.mousePosition, null, out pos);

        m_AllowInput = true;
        if(pos == CaretPosition.Right)
        {
            textpos++;
        }

        caretPosition = textpos;
        SetCaretVisible();
        Rebuild(CanvasUpdate.LatePreRender);
    }
    #region Add link functions

    public void SetLinkOnSelected(ContentItem item)
    {
        // Links the already selected characters to the item's path without inserting any text.
        myText.SetLinkAtPosition(item.FilePath, HighlightStartPosition, HighlightEndPosition);
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
    }

    /// <summary>
    /// Mouse position captured when a link drop starts. ConfirmLink and AddTextAtMousePosition
    /// insert at this point, even if the alias panel was shown in between and the mouse has since
    /// moved.
    /// </summary>
    Vector3 positionToAddLink;
    /// <summary>
    /// Chooses the visible link text by content type. A note with aliases defers to the alias
    /// panel, which is given this field. Other notes and other content use their content name,
    /// bookmarks use their description, and paths starting with "http" show the path itself.
    /// </summary>
    public void SetLinkAtMousePos(ContentItem item)
    {
        positionToAddLink = InputManager.MousePosition;

        if (item.Content is DrasavoNoteUpgradeMeta)
        {
            //Detect if there are aliases available
            if(item.As<DrasavoNoteUpgradeMeta>()._aliases.Count > 0)
            {
                //Give user choice of which alias they want
                SelectAliasForLink(item);
            }
            else
            {
                string contentName = FilesManager.GetContentName(item.Content);
                ConfirmLink(item, contentName);
            }
        }else
        if(item.Content is MapBookmark)
        {
            string contentName = item.As<MapBookmark>().Description;
            ConfirmLink(item, contentName);
        }
        else
        {
            if (item.FilePath.StartsWith("http"))
            {
                ConfirmLink(item, item.FilePath);
            }
            else
            {
                string contentName = FilesManager.GetContentName(item.Content);
                ConfirmLink(item, contentName);
            }
        }
    }

    /// <summary>
    /// Removes link on highlighted text, and removes the colour for all characters with that link
    /// </summary>

    public void RemoveLinkFromSelected()
    {
        //If there is NO text, skip all this
        if(myText == null)
        {
            return;
        }

        myText.SetLinkAtPosition(null, HighlightStartPosition, HighlightEndPosition);

        // Walks left from just before the selection, unlinking each linked neighbour, so the whole
        // link loses its path. startInt ends on the first unlinked character before it, or on 0.
        // Example: in "x Map y" with "Map" at 2 to 4 linked and "a" selected (3 to 4), index 2 is
        // unlinked and startInt ends at 1.
        int before = HighlightStartPosition - 1;
        int startInt = before;
        if (before >= 0)
        {
            DrasavoTextCharacter b = myText.GetCharacterForPosition(before);
            while (b.HasLink)
            {
                b.SetLink(null);
                if (before > 0)
                {
                    before--;
                    b = myText.GetCharacterForPosition(before);
                    startInt = before;
                }
            }
        }
        // Walks right the same way from the selection end. endInt ends on the first unlinked
        // character after the link, or on the last index; in the example it is 5.
        int after = HighlightEndPosition;
        int endInt = after;
        if (after <= myText.CharacterCount - 1)
        {
            DrasavoTextCharacter a = myText.GetCharacterForPosition(after);
            while (a.HasLink)
            {
                a.SetLink(null);
                if (after < myText.CharacterCount - 1)
                {
                    after++;
                    a = myText.GetCharacterForPosition(after);
                    endInt = after;
                }
            }
        }
        // The colour comes from the unlinked character just before the link. If the walk reached
        // the start, defaultCharacterProperties' colour is used when set, otherwise the note
        // default.
        Color useCol = NoteDefaultValues._textDefaultColor;
        if(startInt <= 0)
        {
            if(defaultCharacterProperties != null)
            {
                useCol = defaultCharacterProperties.ColorReal;
            }
        }
        else
        {
            useCol = myText.GetCharacterForPosition(startInt).ColorReal;
        }
        Debug.Log("Text start/end pos: " + startInt + " -- " + endInt);
        // endInt is exclusive, and startInt's own character is included and recoloured with its
        // own colour. In the example, indices 1 to 4 take the colour of index 1.
        for(int i = startInt; i < endInt; i++)
        {
            myText.GetCharacterForPosition(i).SetColor(useCol);
        }

        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
    }


    public void AddTextAtMousePosition(string appendText)
    {
        CaretPosition a;
        // Unlike SetCaretToMousePosition, any hit other than the left side counts as after the
        // character.
        int i = TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, positionToAddLink, null, out a);
        if(a != CaretPosition.Left)
        {
            i++;
        }
        // prior is the character currently at the insertion index, which ends up just after the
        // inserted text. Its formatting is copied, or defaults are used when it is null.
        DrasavoTextCharacter prior = myText.GetCharacterForPosition(i);
        for (int j = 0; j < appendText.Length; j++)
        {
            DrasavoTextCharacter c;
            if (prior == null)
            {
                c = new DrasavoTextCharacter(appendText[j]);
            }
            else
            {
                 c = new DrasavoTextCharacter(appendText[j], prior.Formatting, prior.Color, prior.Size, prior.AlignmentAsInt);
            }

            myText.AddCharacterToPosition(c, i + j);
        }

        text = myText.ToString();
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
        Select();
        // The caret moves forward by the inserted length from wherever it was, which is not
        // necessarily the insertion point.
        caretPosition += appendText.Length;
        Rebuild(CanvasUpdate.LatePreRender);
        StartCoroutine(UpdateSizeAfterOneFrame(true));
    }

    void SelectAliasForLink(ContentItem item)
    {
        // Shows the alias choice popup on the popup canvas, passing it the item and this field.
        Instantiate(GameObjectReference.instance.noteAliasSelectionPanel, CanvasManager.PopupCanvas).GetComponent<NoteAliasSelectionPanel>().Initialize(item, this);
    }


    public void ConfirmLink(ContentItem item, string contentName)
    {
        //Get closest text item for mousePosition
        CaretPosition pos;
        // Inserts contentName as linked characters at the stored drop position. It optionally adds
        // spaces around them according to the note settings, then refreshes text, label, caret and
        // height.
        int position =  TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, positionToAddLink, null, out pos);
        if(pos != CaretPosition.Left)
        {
            position++;
        }
        //Return most prior objects's string characteristics
        DrasavoTextCharacter prior = myText.GetCharacterForPosition(position);

        // A leading space is added only when that setting is on and the text is not empty.
        // position then advances so the link follows the space.
        if(NoteDefaultValues._addSpacetoStartOfDraggedLink && myText.CharacterCount > 0)
        {
            myText.AddCharacterToPosition(new DrasavoTextCharacter(' '), position);
            position++;
        }



        for (int i = 0; i < contentName.Length; i++)
        {
            //Create a new DrasavoTextCharacter to add at position+i
            //Each character in contentname should have the same characteristics as prior and should have the characteristics of contentitem
            DrasavoTextCharacter c;
            if (prior == null)
            {
                c = new DrasavoTextCharacter(contentName[i]);
                c.SetColor(NoteDefaultValues._linkDefaultColor);
            }
            else
            {
                // Copies the neighbouring character's formatting, size and alignment, but always
                // uses the link colour.
                c = new DrasavoTextCharacter(contentName[i], prior.Formatting, ColorUtility.ToHtmlStringRGB(NoteDefaultValues._linkDefaultColor), prior.Size, prior.AlignmentAsInt);
            }
            c.SetLink(item.FilePath);

            myText.AddCharacterToPosition(c, position + i);
        }



        // The trailing space is added after the last link character and carries no link.
        if (NoteDefaultValues._addSpacetoEndOfDraggedLink)
        {
            myText.AddCharacterToPosition(new DrasavoTextCharacter(' '), position + contentName.Length);
        }
        
        //Include link to whatever's inside the text box (if that file needs a link back etc.)
        if(transform.parent.GetComponent<DrasavoNoteFieldUIText>() != null && item.Content is LinkableContent)
        {
            // The linked item records the owning note's path and is saved immediately; this only
            // happens when the parent is a note field and the item is linkable.
            item.As<LinkableContent>().AddLink(transform.parent.GetComponent<DrasavoNoteFieldUIText>().NoteWindow.MyNoteContent.FilePath);
            FilesManager.SaveFile(item);
        }
        

        text = myText.ToString();
        m_IsTextComponentUpdateRequired = true;
        UpdateLabel();
        Select();
        Rebuild(CanvasUpdate.LatePreRender);
        // The caret advances by the name length plus 2 whichever spaces were added. Example: "Map"
        // moves it by 5.
        caretPosition += contentName.Length + 2; //Link +2 spaces (one must be there)
        StartCoroutine(UpdateSizeAfterOneFrame(true));
    }


    #endregion

    /// <summary>
    /// Detaches handlers and the static subscriptions, so static events stop calling into a
    /// destroyed field. It also clears the toolbar target and closes any search popup.
    /// </summary>
    protected override void OnDestroy()
    {
        //Remove events
        OnCharacterEntered -= NewCharacterEntered;
        OnTextRemoved -= TextRemoved;
        OnCaretPosChanged -= CaretChanged;
        OnHighlightUpdated -= HighlightChanged;
        OnResizeRequired -= CallResize;

        UISettings.OnUISizeChanged -= UISizeChanged;
        InputManager.OnHotkeyPressed -= ProcessHotkey;

        NoteFormattingButton.SetInput(null);

        if (searchPanel != null)
        {
            Destroy(searchPanel);
            searching = false;
        }

        base.OnDestroy();
    }

    #region Clicking content links
    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);

        // Drags are ignored. Right clicks are handled in OnPointerDown; any other click opens the
        // link under the mouse through ContentLinkManager.
        if (eventData.dragging)
        {
            return;
        }
        else if (eventData.button != PointerEventData.InputButton.Right)
        {
            string pointedLink = TMP_TextUtilities.FindLinkAtMousePosition(textComponent, InputManager.MousePositionRelative, CameraManagement.MouseOnCamera);
            if (pointedLink != null)
            {
                ContentLinkManager.ProcessLink(pointedLink);
            }
        }
    }
    #endregion

    #region Mouse cursor
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        CursorManager.SetCursor(CursorManager.CursorHovering.Text);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
    }
    #endregion

    /// <summary>
    /// Starts a deferred resize once the object is active, then checks the link under the mouse
    /// every frame to manage the cursor and a hover tooltip. The tooltip is created once per hover,
    /// with text chosen by the kind of link.
    /// </summary>
    private void Update()
    {
        if (sizeChangeRequired && gameObject.activeSelf)
        {
            //Update size

            StartCoroutine(UpdateSizeAfterOneFrame(true));

            sizeChangeRequired = false;
        }

        //Link tooltips and actions
        string link = TMP_TextUtilities.FindLinkAtMousePosition(textComponent, InputManager.MousePositionRelative, CameraManagement.MouseOnCamera);


        if (string.IsNullOrEmpty(link) == false)
        {
            CursorManager.SetCursor(CursorManager.CursorHovering.Link);
            // Links containing ".rwmeta|F|" are split on '|' and the first part is looked up as a
            // path. For these links a tooltip is created only as a broken-link warning, when that
            // lookup fails.
            if (link.Contains(".rwmeta|F|"))
            {
                string[] types = link.Split('|');
                if(tooltip == null && DrasavoLibraryUpgrade.GetContentForRelativeFilePath(types[0]) == null)
                {
                    tooltip = gameObject.AddComponent<TooltipTextObject>();
                    tooltip.highlightText = "Link to note field broken! Missing note:\n" + types[0];
                }
            }
            else
            if (tooltip == null)
            {
                tooltip = gameObject.AddComponent<TooltipTextObject>();
                ContentItem p = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(link);
                if(p == null)
                {
                    // Unresolved links are told apart by form. Web addresses are shown as-is.
                    // Links containing ".rwmeta|B|" are split on '|', with the first part looked
                    // up as the map path and the third part shown as the bookmark name. Anything
                    // else is reported as broken.
                    if (link.StartsWith("http"))
                    {
                        tooltip.highlightText = "Website: " + link;
                    }
                    else
                    if (link.Contains(".rwmeta|B|"))
                    {
                        string[] types = link.Split('|');

                        //Search for the map
                        p = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(types[0]);
                        if(p == null)
                        {
                            tooltip.highlightText = "Link to bookmark broken! Missing map:\n" + types[0];
                        }
                        else
                        {
                            tooltip.highlightText = "Bookmark: " + types[2] + "\nMap: " + types[0];
                        }
                    }
                    else
                    {
                        tooltip.highlightText = "Link broken!\n" + link;
                    }
                }
                else
                {
                    string description = "";
                    Texture2D thumb = null;
                    if (p.Content is DrasavoNoteUpgradeMeta)
                    {
                        DrasavoNoteUpgradeMeta note = p.Content as DrasavoNoteUpgradeMeta;
                        if (string.IsNullOrEmpty(note.TooltipSummary) == false)
                        {
                            // Summaries longer than 75 characters are cut to 75 and followed by
                            // "..."; a 100-character summary shows its first 75.
                            description = "\n" + (note.TooltipSummary.Length > 75 ? note.TooltipSummary.Substring(0, 75) + "..." : note.TooltipSummary);
                        }
                    }
                    else
                    if (p.Content is DrasavoTileMeta)
                    {
                        thumb = (p.Content as DrasavoTileMeta).Thumbnail.GetTexture(true, false);
                    }
                    else
                    if (p.Content is DrasavoMapMeta)
                    {
                        DrasavoMapMeta am = p.Content as DrasavoMapMeta;
                        if (am.Thumbnail != null)
                        {
                            thumb = am.Thumbnail.GetTexture(true, false);
                        }
                        description += "\n" + am.Description;
                    }
                    // The heading is the type's display name, followed by the content name and any
                    // description. thumb stays null for content types other than tiles and maps
                    // with a thumbnail.
                    tooltip.highlightText = FilesManager.TypeNiceName(DrasavoLibraryUpgrade.ContentNiceType(p.Content, FilePathLocation.dataPath + link)) + "\n" + FilesManager.GetContentName(p.Content) + description;
                    tooltip.SetHighlightTexture(thumb);
                }
            }
        }
        else if (link != prevLink && string.IsNullOrEmpty(prevLink) == false)
        {
            // Runs only when the mouse has just left a link. Moving straight from one link to
            // another keeps the existing tooltip.
            Destroy(tooltip);
            tooltip = null;

            if (string.IsNullOrEmpty(link))
            {
                CursorManager.SetCursor(CursorManager.CursorHovering.Text);
            }
        }
        prevLink = link;
    }
    /// <summary>
    /// Link hovered on the previous frame; an empty value means none was hovered.
    /// </summary>
    private string prevLink = "";

    #region Right click menu
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        // Right-button presses open the text menu on pointer down, so OnPointerClick only handles
        // other buttons.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            OpenTextRightClickMenu();
        }
    }

    public void OpenTextRightClickMenu()
    {
        // Link generation items are always added. The Formatting submenu, with names joined by
        // '|', appears only when text is highlighted, and its checked states come from
        // SelectionHasTag.
        RightClickMenu2 rightClickMenu = UIUtilities.RightClickMenu("Text options");

        rightClickMenu.SetCustomButton("Generate content links", new RightClickProperty("Auto generate links"));
        rightClickMenu.SetCustomButton("Generate content links for selected", new RightClickProperty("Auto generate links for selected"));

        if (TextIsHighlighted)
        {
            rightClickMenu.SetCustomButton("Formatting", null);
            rightClickMenu.SetCustomButton("Formatting|Bold", new RightClickProperty("boldselection", null, "", true, SelectionHasTag(DrasavoTextCharacter.FontSettings.BOLD)));
            rightClickMenu.SetCustomButton("Formatting|Italic", new RightClickProperty("italicselection", null, "", true, SelectionHasTag(DrasavoTextCharacter.FontSettings.ITALIC)));
            rightClickMenu.SetCustomButton("Formatting|Underline", new RightClickProperty("underlineselection", null, "", true, SelectionHasTag(DrasavoTextCharacter.FontSettings.UNDERLINE)));
            rightClickMenu.SetCustomButton("Formatting|Strikethrough", new RightClickProperty("strikethroughselection", null, "", true, SelectionHasTag(DrasavoTextCharacter.FontSettings.STRIKETHROUGH)));
            rightClickMenu.SetCustomButton("Formatting|Font Size", new RightClickProperty("setsizeselection", null, "", true));
            rightClickMenu.SetCustomButton("Formatting|Colour", new RightClickProperty("setcolourselection", null, "", true));
        }

        if (rcmEvent != null) { rcmEvent(rightClickMenu); }

        rightClickMenu.OnMenuClosed += RCMenuClosed;
        // Subscribed to the global button event each time the menu opens, and removed again in
        // RCMenuClosed.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    void RCMenuClosed()
    {
        Rebuild(CanvasUpdate.LatePreRender);
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }
    #endregion

    public override void OnScroll(PointerEventData data)
    {
        // Wheel input is passed to the enclosing ScrollRect found in Start instead of the base
        // field. With none found, scroll input is ignored.
        if (scroller == null) { return; }
        scroller.OnScroll(data);
    }


    /// <summary>
    /// For making spaces and margins using tabs
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    protected override bool IsValidChar(char c)
    {
        // Tab is accepted without consulting base validation; all other characters follow the base
        // rules.
        if (c == '\t') { return true; }
        return base.IsValidChar(c);
    }
}
