using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Default look of note fields (colours, text size, caret width, line thickness), read from the
/// config file's Note* variables, plus the text toolbar's current state: the colour, size and
/// bold/italic/underline/strikethrough that the next typed text takes. The settings panels write
/// the fields directly.
/// </summary>
public static class NoteDefaultValues
{
    // Starting values match NoteManager.LoadNoteDefaultValues, which loads the same variables;
    // UISettings.LoadSettings reads them before either has run and uses these as its defaults.
    public static Color _categoryDefaultColor = Rgb(163, 164, 164);
    public static Color _textDefaultColor = Rgb(90, 90, 90);
    public static Color _textFieldHeadingDefaultColor = Rgb(90, 90, 90);
    public static Color _fieldDefaultColor = Rgb(25, 25, 25);
    public static Color _mediaFrameDefaultColor = Rgb(163, 164, 164);
    public static Color _linkDefaultColor = Rgb(185, 206, 255);
    public static Color _hLineDefaultColor = Rgb(25, 25, 25);
    public static Color _statBlockFieldDefaultNameColour = Rgb(90, 90, 90);
    public static Color _statBlockFieldDefaultFrameColour = Rgb(90, 90, 90);
    public static Color _statFieldDefaultNameColor = Rgb(25, 25, 25);
    public static Color _statFieldDefaultFrameColor = Rgb(25, 25, 25);
    public static Color _statFieldCurrentValueDefaultColor = Rgb(90, 90, 90);
    public static Color _statFieldMaxValueValueDefaultColor = Rgb(90, 90, 90);
    public static Color _visionFieldHeadingDefaultColor = Rgb(90, 90, 90);
    public static Color _sizeFieldHeadingDefaultColor = Rgb(90, 90, 90);

    public static int _textDefaultSize = 40;
    public static int _hLineDefaultThickness = 15;
    public static int _caretWidth = 3;

    /// <summary>
    /// A dragged-in link gets a space before it (only when the field already has text) and after
    /// it, so it does not run into the words around it.
    /// </summary>
    public static bool _addSpacetoStartOfDraggedLink = true;
    public static bool _addSpacetoEndOfDraggedLink = true;

    public static int _currentTextSize = _textDefaultSize;
    public static bool _currentBoldState = false;
    public static bool _currentItalicState = false;
    public static bool _currentUnderlineState = false;
    public static bool _currentStrikethroughState = false;
    private static Color _currentTextColour = _textDefaultColor;

    /// <summary>
    /// Text styles of the stat block fields, by name. Each entry's Font, Color (hex), ColorReal,
    /// Size and flags are applied to the block's text strings and used as the input fields'
    /// default character. The 5e keys use the stat block font ("5eText", see FontReference); black
    /// is body text, red the stat block's dark red for headings and stats, white the text on the
    /// 5.5e dark type banner. DarkVigil blocks sit on the note's dark background, so their text is
    /// light, in the UI font.
    /// </summary>
    public static Dictionary<string, DrasavoTextCharacter> _textDefaults = BuildTextDefaults();

    /// <summary>
    /// Raised whenever the current toolbar state changes, so the formatting buttons can redraw.
    /// </summary>
    public static event VoidEvent OnTextStateRefreshed;

    /// <summary>
    /// Reads the Note* config variables (keeping the present value for any that are missing, as
    /// UISettings does) and resets the toolbar state to the defaults.
    /// </summary>
    public static void Initialize()
    {
        _categoryDefaultColor = ConfigFileManager.GetVariable("NoteCategoryColour", _categoryDefaultColor);
        _textDefaultColor = ConfigFileManager.GetVariable("NoteTextColour", _textDefaultColor);
        _textDefaultSize = ConfigFileManager.GetVariable("NoteTextSize", _textDefaultSize);
        _textFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteTextHeadingColour", _textFieldHeadingDefaultColor);
        _caretWidth = ConfigFileManager.GetVariable("NoteTextCaretWidth", _caretWidth);
        _fieldDefaultColor = ConfigFileManager.GetVariable("NoteTextFieldColour", _fieldDefaultColor);
        _mediaFrameDefaultColor = ConfigFileManager.GetVariable("NoteMediaFrameColour", _mediaFrameDefaultColor);
        _linkDefaultColor = ConfigFileManager.GetVariable("NoteLinkColour", _linkDefaultColor);
        _hLineDefaultColor = ConfigFileManager.GetVariable("NoteHLineColour", _hLineDefaultColor);
        _hLineDefaultThickness = ConfigFileManager.GetVariable("NoteHLineThickness", _hLineDefaultThickness);
        _statBlockFieldDefaultNameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldNameColour", _statBlockFieldDefaultNameColour);
        _statBlockFieldDefaultFrameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldFrameColour", _statBlockFieldDefaultFrameColour);
        _statFieldDefaultNameColor = ConfigFileManager.GetVariable("NoteStatFieldNameColour", _statFieldDefaultNameColor);
        _statFieldDefaultFrameColor = ConfigFileManager.GetVariable("NoteStatFieldFrameColour", _statFieldDefaultFrameColor);
        _statFieldCurrentValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldCurrentValueColour", _statFieldCurrentValueDefaultColor);
        _statFieldMaxValueValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldAltValueColour", _statFieldMaxValueValueDefaultColor);
        _visionFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteVisionFieldHeadingColour", _visionFieldHeadingDefaultColor);
        _sizeFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteSizeFieldHeadingColour", _sizeFieldHeadingDefaultColor);

        _currentTextColour = _textDefaultColor;
        _currentTextSize = _textDefaultSize;
        _currentBoldState = false;
        _currentItalicState = false;
        _currentUnderlineState = false;
        _currentStrikethroughState = false;
    }

    /// <summary>
    /// The colour the next typed text takes.
    /// </summary>
    public static Color CurrentTextColour
    {
        get { return _currentTextColour; }
    }

    public static void SetTextColour(Color c)
    {
        _currentTextColour = c;
        OnTextStateRefreshed?.Invoke();
    }

    /// <summary>
    /// Sets the four style toggles from the flags; the other flags are ignored.
    /// </summary>
    public static void SetCurrentStateFromFontSettings(DrasavoTextCharacter.FontSettings f)
    {
        _currentBoldState = (f & DrasavoTextCharacter.FontSettings.Bold) != 0;
        _currentItalicState = (f & DrasavoTextCharacter.FontSettings.Italic) != 0;
        _currentUnderlineState = (f & DrasavoTextCharacter.FontSettings.Underline) != 0;
        _currentStrikethroughState = (f & DrasavoTextCharacter.FontSettings.StrikeThrough) != 0;
        OnTextStateRefreshed?.Invoke();
    }

    /// <summary>
    /// Takes the whole state from a character, e.g. the one before the caret after it moves.
    /// </summary>
    public static void TextStateRefreshed(DrasavoTextCharacter c)
    {
        _currentTextColour = c.ColorReal;
        _currentTextSize = c.Size;
        SetCurrentStateFromFontSettings(c.Formatting);
    }

    /// <summary>
    /// Flips one of the four style toggles (a formatting button press); other settings only
    /// refresh the buttons.
    /// </summary>
    public static void ToggleCurrentState(DrasavoTextCharacter.FontSettings f)
    {
        if (f == DrasavoTextCharacter.FontSettings.Bold)
        {
            _currentBoldState = !_currentBoldState;
        }
        else if (f == DrasavoTextCharacter.FontSettings.Italic)
        {
            _currentItalicState = !_currentItalicState;
        }
        else if (f == DrasavoTextCharacter.FontSettings.Underline)
        {
            _currentUnderlineState = !_currentUnderlineState;
        }
        else if (f == DrasavoTextCharacter.FontSettings.StrikeThrough)
        {
            _currentStrikethroughState = !_currentStrikethroughState;
        }

        OnTextStateRefreshed?.Invoke();
    }

    /// <summary>
    /// A character in the current toolbar state. Colour and size are flagged only when they differ
    /// from the defaults, so default text follows later changes of the default.
    /// </summary>
    internal static DrasavoTextCharacter CharacterFromCurrentState(char c)
    {
        DrasavoTextCharacter.FontSettings f = DrasavoTextCharacter.FontSettings.None;
        if (_currentBoldState) f |= DrasavoTextCharacter.FontSettings.Bold;
        if (_currentItalicState) f |= DrasavoTextCharacter.FontSettings.Italic;
        if (_currentUnderlineState) f |= DrasavoTextCharacter.FontSettings.Underline;
        if (_currentStrikethroughState) f |= DrasavoTextCharacter.FontSettings.StrikeThrough;

        string hex = ColorUtility.ToHtmlStringRGB(_currentTextColour);
        if (hex != ColorUtility.ToHtmlStringRGB(_textDefaultColor)) f |= DrasavoTextCharacter.FontSettings.Color;
        if (_currentTextSize != _textDefaultSize) f |= DrasavoTextCharacter.FontSettings.Size;

        return new DrasavoTextCharacter(c, f, hex, _currentTextSize, 0);
    }

    private static Dictionary<string, DrasavoTextCharacter> BuildTextDefaults()
    {
        Dictionary<string, DrasavoTextCharacter> d = new Dictionary<string, DrasavoTextCharacter>();
        DrasavoTextCharacter.FontSettings plain = DrasavoTextCharacter.FontSettings.Color;
        DrasavoTextCharacter.FontSettings italic = DrasavoTextCharacter.FontSettings.Color | DrasavoTextCharacter.FontSettings.Italic;

        d.Add("5eBlack", TextDefault(plain, "000000", 32, "5eText"));
        d.Add("5eBlackItalic", TextDefault(italic, "000000", 32, "5eText"));
        d.Add("5eRed", TextDefault(plain, "7A200D", 32, "5eText"));
        d.Add("5eHeading", TextDefault(plain, "7A200D", 32, "5eText"));
        d.Add("5e2024Black", TextDefault(plain, "000000", 32, "5eText"));
        d.Add("5e2024Heading", TextDefault(plain, "58180D", 32, "5eText"));
        d.Add("5e2024White", TextDefault(plain, "FFFFFF", 32, "5eText"));
        d.Add("DarkVigil", TextDefault(plain, "E6E6E6", 40, ""));
        d.Add("DarkVigilItalic", TextDefault(italic, "E6E6E6", 40, ""));

        return d;
    }

    private static DrasavoTextCharacter TextDefault(DrasavoTextCharacter.FontSettings f, string hex, int size, string font)
    {
        DrasavoTextCharacter c = new DrasavoTextCharacter(' ', f, hex, size, 0);
        c.SetFont(font);
        return c;
    }

    private static Color Rgb(int r, int g, int b)
    {
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
