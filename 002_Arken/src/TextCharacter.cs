/*
 * Stores one character of rich text with its formatting: a FontSettings flag set plus a colour
 * hex, size, alignment code and optional link. The setters keep the flags in step with the values,
 * adding a flag when a value leaves its default and removing it when the value returns. Setting a
 * link forces the colour to blue, and clearing it sets white.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TextCharacter
{
    [Flags]
    public enum FontSettings
    {
        None        = 0,
        Bold        = 1 << 0,
        Italic      = 1 << 1,
        Underline   = 1 << 2,
        Strikethrough = 1 << 3,
        Subscript   = 1 << 4,
        Superscript = 1 << 5,
        Color = 1 << 6,
        Size = 1 << 7,
        Alignment = 1 << 8,
        Highlight = 1 << 9,
        Link = 1 << 10,
        Hidden = 1 << 11,
    }
    
    private char _character;
    private int _size;
    private int _alignment;

    private FontSettings _fontSettings;
    private string _hexColour;
    private string _link;

    public TextCharacter(char c)
    {
        _character = c;
        _fontSettings = FontSettings.None;
        _hexColour = "FFFFFF";
        _size = 36;
        _alignment = 0; 
    }

    /// <summary>
    /// Copies the given flags and values unchanged. When hasLink is true it then clears the link,
    /// which drops the Link and Color flags and resets the colour to "FFFFFF". The link text is
    /// never passed in, so callers reapply it with SetLink.
    /// </summary>
    public TextCharacter(char c, FontSettings f, string hex, int size, int alignment, bool hasLink)
    {
        _character = c;
        _fontSettings = f;
        _hexColour = hex;
        _size = size;
        _alignment = alignment;

        if(hasLink)
        {
            RemoveLink();
        }
    }

    public char Character => _character;
    public string Color => _hexColour;
    public int Size => _size;
    public string Link => _link;
    public bool HasLink => !string.IsNullOrEmpty(_link);
    public string Alignment
    {
        get
        {
            // Maps the stored code to a quoted name; any unknown code reads as left.
            switch(_alignment)
            {
                case 0:
                    return "\"left\"";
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

    public void SetColor(string hex)
    {
        _hexColour = hex;

        // This is an exact string match, so only upper-case "FFFFFF" counts as the default white.
        if(_hexColour != "FFFFFF")
        {
            AddTag(FontSettings.Color);
        }
        else
        {
            RemoveTag(FontSettings.Color);
        }
    }

    public void SetSize(string size)
    {
        // Setting the size a character already has turns sizing off. For example, SetSize("48") on
        // a size-48 character resets it to 40 with no Size flag, while on a size-40 character it
        // sets 48 and adds the flag. int.Parse throws on text that is not a whole number.
        if(_size == int.Parse(size))
        {
            RemoveTag(FontSettings.Size);
            _size = 40;
        }
        else
        {
            _size = int.Parse(size);
            if(_size != 40)
            {
                AddTag(FontSettings.Size);
            }
            else
            {
                RemoveTag(FontSettings.Size);
            }
        }
    }

    public void SetAlignment(int alignment)
    {
        _alignment = alignment;

        if(_alignment != 0)
        {
            AddTag(FontSettings.Alignment);
        }
        else
        {
            RemoveTag(FontSettings.Alignment);
        }
    }

    public void SetLink(string link)
    {
        _link = link;
        AddTag(FontSettings.Link);
        AddTag(FontSettings.Color);
        SetColor("0000FF");
    }

    public void RemoveLink()
    {
        _link = null;
        RemoveTag(FontSettings.Link);
        RemoveTag(FontSettings.Color);
        SetColor("FFFFFF");
    }

    public FontSettings CurrentSetting => _fontSettings;

    public List<FontSettings> IndividualSettings
    {
        get
        {
            List<FontSettings> fontSettings = new List<FontSettings>();

            // Enum.GetValues includes None, and HasFlag(None) is true for any value, so the list
            // always contains None.
            foreach (FontSettings setting in Enum.GetValues(typeof(FontSettings)))
            {
                if (_fontSettings.HasFlag(setting))
                {
                    fontSettings.Add(setting);
                }
            }

            return fontSettings;
        }
    }

    public void AddTag(FontSettings tag) 
    {
        if(!_fontSettings.HasFlag(tag))
        {
            _fontSettings |= tag;
        }
    }

    public void RemoveTag(FontSettings tag) 
    {
        if(_fontSettings.HasFlag(tag))
        {
            _fontSettings &= ~tag;
        }
    }

    /// <summary>
    /// Alignment and the stored link text are left unchanged.
    /// </summary>
    public void ClearFontSettings()
    {
        _fontSettings = FontSettings.None;
        _hexColour = "FFFFFF";
        _size = 36;
    }
}
