using System;
using UnityEngine;

/// <summary>
/// One character of a note's rich text with its own style flags, colour, size, alignment, font
/// and link. The flags record which properties the character sets itself; ToString of the
/// string writes tags only for those, so the rest shows in the text component's defaults. Saved
/// with the notes (BinaryFormatter), so the colour is kept as a hex string, not a Color.
/// </summary>
[Serializable]
public class DrasavoTextCharacter
{
    /// <summary>
    /// Bit flags so several styles combine in one value. The capitalised and plural spellings are
    /// other names for the same flags (callers use both, and no switch names two of them); Null is
    /// None, the value of a formatting button that sets nothing.
    /// </summary>
    [Flags]
    public enum FontSettings
    {
        None        = 0,
        Null        = None,
        Bold        = 1 << 0,
        BOLD        = Bold,
        Italic      = 1 << 1,
        ITALIC      = Italic,
        Italics     = Italic,
        ITALICS     = Italic,
        Underline   = 1 << 2,
        UNDERLINE   = Underline,
        StrikeThrough = 1 << 3,
        STRIKETHROUGH = StrikeThrough,
        Subscript   = 1 << 4,
        Superscript = 1 << 5,
        Color = 1 << 6,
        Size = 1 << 7,
        Alignment = 1 << 8,
        Highlight = 1 << 9,
        Link = 1 << 10,
    }

    private char _character;
    private int _size;
    private int _alignment;
    private FontSettings _fontSettings;
    private string _hexColour;
    private string _link;
    private string _font;

    /// <summary>
    /// A plain character: no flags, the default note text colour and size, left aligned.
    /// </summary>
    public DrasavoTextCharacter(char c)
    {
        _character = c;
        _fontSettings = FontSettings.None;
        _hexColour = ColorUtility.ToHtmlStringRGB(NoteDefaultValues._textDefaultColor);
        _size = NoteDefaultValues._textDefaultSize;
        _alignment = 0;
        _font = "";
    }

    public DrasavoTextCharacter(char c, FontSettings f, string hex, int size, int alignment) : this(c, f, hex, size, alignment, false)
    {
    }

    /// <summary>
    /// Copies styling given by another character. The Link flag is never taken over, since the
    /// link itself is not; when hasLink is true the colour is also reset to the default text
    /// colour, so a copy of a linked character does not keep the link colour.
    /// </summary>
    public DrasavoTextCharacter(char c, FontSettings f, string hex, int size, int alignment, bool hasLink)
    {
        _character = c;
        _fontSettings = f & ~FontSettings.Link;
        _hexColour = hex;
        _size = size;
        _alignment = alignment;
        _font = "";

        if (hasLink)
        {
            _hexColour = ColorUtility.ToHtmlStringRGB(NoteDefaultValues._textDefaultColor);
            RemoveTag(FontSettings.Color);
        }
    }

    public char Character => _character;
    /// <summary>
    /// Colour as six hex digits without '#', e.g. "FF0000".
    /// </summary>
    public string Color => _hexColour;
    /// <summary>
    /// The colour as a Color; an unreadable hex value gives the default note text colour.
    /// </summary>
    public Color ColorReal
    {
        get
        {
            Color c;
            if (!string.IsNullOrEmpty(_hexColour) && ColorUtility.TryParseHtmlString("#" + _hexColour, out c))
            {
                return c;
            }
            return NoteDefaultValues._textDefaultColor;
        }
    }
    public int Size => _size;
    public string Link => _link;
    public bool HasLink => !string.IsNullOrEmpty(_link);
    /// <summary>
    /// Font id for FontReference.GetFont; "" is the UI font.
    /// </summary>
    public string Font => _font ?? "";
    /// <summary>
    /// The alignment name already wrapped in double quotes, as a TMP align tag takes it; values
    /// outside 0 to 3 are left.
    /// </summary>
    public string Alignment
    {
        get
        {
            switch (_alignment)
            {
                case 1:
                    return "\"center\"";
                case 2:
                    return "\"right\"";
                case 3:
                    return "\"justified\"";
                default:
                    return "\"left\"";
            }
        }
    }
    public int AlignmentAsInt => _alignment;

    /// <summary>
    /// Every flag the character carries, the Link flag included.
    /// </summary>
    public FontSettings FullFontSettings => _fontSettings;

    /// <summary>
    /// The flags a new character copies from this one: all but Link.
    /// </summary>
    public FontSettings Formatting => _fontSettings & ~FontSettings.Link;

    /// <summary>
    /// Replaces the flags as they are, without touching colour, size, alignment or link values.
    /// </summary>
    public void SetFormattingDirectly(FontSettings f)
    {
        _fontSettings = f;
    }

    public void SetColor(string hex)
    {
        if (string.IsNullOrEmpty(hex))
        {
            return;
        }

        _hexColour = hex.TrimStart('#');
        AddTag(FontSettings.Color);
    }

    public void SetColor(Color c)
    {
        SetColor(ColorUtility.ToHtmlStringRGB(c));
    }

    /// <summary>
    /// Takes the size as text (from an input field); text that is not a whole number is ignored.
    /// </summary>
    public void SetSize(string size)
    {
        int value;
        if (int.TryParse(size, out value))
        {
            SetSize(value);
        }
    }

    public void SetSize(int size)
    {
        _size = size;
        AddTag(FontSettings.Size);
    }

    /// <summary>
    /// Alignment 0 (left) is the default and carries no Alignment flag.
    /// </summary>
    public void SetAlignment(int alignment)
    {
        _alignment = alignment;

        if (_alignment != 0)
        {
            AddTag(FontSettings.Alignment);
        }
        else
        {
            RemoveTag(FontSettings.Alignment);
        }
    }

    /// <summary>
    /// A link shows in the character's own colour, so the Color flag is set with it (callers give
    /// the link colour before or after). A null or empty link removes an existing link.
    /// </summary>
    public void SetLink(string link)
    {
        if (string.IsNullOrEmpty(link))
        {
            if (HasLink)
            {
                RemoveLink();
            }
            return;
        }

        _link = link;
        AddTag(FontSettings.Link);
        AddTag(FontSettings.Color);
    }

    /// <summary>
    /// Clearing a link also drops its colour: the character returns to the default text colour.
    /// </summary>
    public void RemoveLink()
    {
        _link = null;
        RemoveTag(FontSettings.Link);
        RemoveTag(FontSettings.Color);
        _hexColour = ColorUtility.ToHtmlStringRGB(NoteDefaultValues._textDefaultColor);
    }

    public void SetFont(string font)
    {
        _font = font ?? "";
    }

    internal void AddTag(FontSettings tag)
    {
        _fontSettings |= tag;
    }

    internal void RemoveTag(FontSettings tag)
    {
        _fontSettings &= ~tag;
    }

    /// <summary>
    /// True when every flag in tag is set; None is never "set".
    /// </summary>
    internal bool HasTag(FontSettings tag)
    {
        return tag != FontSettings.None && (_fontSettings & tag) == tag;
    }

    /// <summary>
    /// A separate character with the same values, link included.
    /// </summary>
    internal DrasavoTextCharacter Copy()
    {
        DrasavoTextCharacter copy = new DrasavoTextCharacter(_character, _fontSettings, _hexColour, _size, _alignment, false);
        copy._font = _font;
        copy._fontSettings = _fontSettings;
        copy._link = _link;
        return copy;
    }

    /// <summary>
    /// The same styling (flags, colour, size, alignment, font) on another character, without the
    /// link; copied from a linked character it also drops the link colour, so text typed after a
    /// link does not look like part of it.
    /// </summary>
    internal DrasavoTextCharacter CopyStyle(char c)
    {
        DrasavoTextCharacter copy = new DrasavoTextCharacter(c, Formatting, _hexColour, _size, _alignment, HasLink);
        copy._font = _font;
        return copy;
    }

    /// <summary>
    /// Takes over another character's flags, colour, size, alignment and font; the link and the
    /// character itself stay.
    /// </summary>
    internal void CopySettingsFrom(DrasavoTextCharacter other)
    {
        _fontSettings = other.Formatting | (_fontSettings & FontSettings.Link);
        _hexColour = other._hexColour;
        _size = other._size;
        _alignment = other._alignment;
        _font = other._font;
    }
}
