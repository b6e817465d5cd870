using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Ordered list of styled characters making up a note's rich text, with one font for the whole
/// string. ToString gives the TextMeshPro rich-text form, ToStringNoFormatting the bare text.
/// Position ranges are half-open, [startPos, endPos), and clipped to the string, so (0, 50) on a
/// 10-character string covers all 10. Saved with the notes (BinaryFormatter).
/// </summary>
[System.Serializable]
public class DrasavoTextString
{
    private List<DrasavoTextCharacter> _characters;
    private string _font;

    public DrasavoTextString()
    {
        _characters = new List<DrasavoTextCharacter>();
        _font = "";
    }

    /// <summary>
    /// Each character starts plain (see DrasavoTextCharacter(char)); a null text gives an empty
    /// string.
    /// </summary>
    public DrasavoTextString(string text) : this()
    {
        if (text == null)
        {
            return;
        }

        foreach (char character in text)
        {
            _characters.Add(new DrasavoTextCharacter(character));
        }
    }

    public List<DrasavoTextCharacter> Characters => _characters;
    public int CharacterCount => _characters.Count;

    /// <summary>
    /// Font id for FontReference.GetFont; "" is the UI font.
    /// </summary>
    public string Font => _font ?? "";

    public void SetFont(string font)
    {
        _font = font ?? "";
    }

    /// <summary>
    /// Deep copy: each character is rebuilt so later edits to one string never change the other.
    /// Links and the font are copied too.
    /// </summary>
    public void CopyFromTextString(DrasavoTextString other)
    {
        _characters = new List<DrasavoTextCharacter>();

        for (int i = 0; i < other.CharacterCount; i++)
        {
            _characters.Add(other._characters[i].Copy());
        }

        _font = other._font;
    }

    /// <summary>
    /// Null outside the string.
    /// </summary>
    public DrasavoTextCharacter GetCharacterForPosition(int pos)
    {
        if (pos < 0 || pos >= _characters.Count)
        {
            return null;
        }

        return _characters[pos];
    }

    /// <summary>
    /// Typed text takes the style of properties when given (the field's next-character style),
    /// otherwise of the character before it; at position 0 it takes the current toolbar state
    /// (NoteDefaultValues). A new character never carries a link. Out-of-range positions are
    /// clamped, e.g. pos 10 on a 4-character string inserts at the end.
    /// </summary>
    public void AddCharacterToPosition(char c, int pos, DrasavoTextCharacter properties)
    {
        pos = Mathf.Clamp(pos, 0, _characters.Count);

        DrasavoTextCharacter text;

        if (properties != null)
        {
            text = properties.CopyStyle(c);
        }
        else if (pos > 0)
        {
            text = _characters[pos - 1].CopyStyle(c);
        }
        else
        {
            text = NoteDefaultValues.CharacterFromCurrentState(c);
        }

        _characters.Insert(pos, text);
    }

    /// <summary>
    /// Inserts the character object itself, as built by the caller (links included).
    /// </summary>
    public void AddCharacterToPosition(DrasavoTextCharacter c, int pos)
    {
        if (c == null)
        {
            return;
        }

        pos = Mathf.Clamp(pos, 0, _characters.Count);
        _characters.Insert(pos, c);
    }

    public void DeleteCharacterFromPosition(int pos)
    {
        if (pos >= 0 && pos < _characters.Count)
        {
            _characters.RemoveAt(pos);
        }
    }

    public void ClearAllText()
    {
        _characters = new List<DrasavoTextCharacter>();
    }

    /// <summary>
    /// Toggle: if every character in the range already has the tag it is removed, otherwise added
    /// to all. An empty range counts as all having it, so nothing changes.
    /// </summary>
    public void SetTagAtPosition(DrasavoTextCharacter.FontSettings tag, int startPos, int endPos)
    {
        bool isBeingAdded = !AllSelectedCharactersHaveTag(tag, startPos, endPos);

        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            if (isBeingAdded)
            {
                _characters[i].AddTag(tag);
            }
            else
            {
                _characters[i].RemoveTag(tag);
            }
        }
    }

    /// <summary>
    /// True when every character in the range has the tag; an empty range gives true.
    /// </summary>
    public bool AllSelectedCharactersHaveTag(DrasavoTextCharacter.FontSettings tag, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            if (!_characters[i].HasTag(tag))
            {
                return false;
            }
        }

        return true;
    }

    public void SetAlignmentAtPosition(int alignment, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetAlignment(alignment);
        }
    }

    /// <summary>
    /// colourHex is six hex digits, with or without '#'.
    /// </summary>
    public void SetColourAtPosition(string colourHex, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetColor(colourHex);
        }
    }

    public void SetColourAtPosition(Color colour, int startPos, int endPos)
    {
        SetColourAtPosition(ColorUtility.ToHtmlStringRGB(colour), startPos, endPos);
    }

    /// <summary>
    /// Size as text from an input field; text that is not a whole number changes nothing.
    /// </summary>
    public void SetSizeAtPosition(string size, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetSize(size);
        }
    }

    public void SetSizeAtPosition(int size, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetSize(size);
        }
    }

    /// <summary>
    /// A null or empty link removes the link from the range.
    /// </summary>
    public void SetLinkAtPosition(string link, int startPos, int endPos)
    {
        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetLink(link);
        }
    }

    /// <summary>
    /// Gives the range the style of settings (flags, colour, size, alignment, font); links stay.
    /// </summary>
    public void SetCharacterSettingsAtPosition(DrasavoTextCharacter settings, int startPos, int endPos)
    {
        if (settings == null)
        {
            return;
        }

        for (int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].CopySettingsFrom(settings);
        }
    }

    /// <summary>
    /// Each distinct link once, in the order it first appears.
    /// </summary>
    public List<string> AllLinks()
    {
        List<string> links = new List<string>();

        foreach (DrasavoTextCharacter c in _characters)
        {
            if (c.HasLink && !links.Contains(c.Link))
            {
                links.Add(c.Link);
            }
        }

        return links;
    }

    /// <summary>
    /// Points links at oldLink to newLink after content moves. A link to a part of the old content
    /// ("old|F|uid", "old|B|...") keeps its part: "Notes/a.rwmeta|F|3" becomes
    /// "Notes/b.rwmeta|F|3". A null or empty newLink removes those links. Returns whether any
    /// character changed.
    /// </summary>
    public bool ChangeLink(string oldLink, string newLink)
    {
        if (string.IsNullOrEmpty(oldLink))
        {
            return false;
        }

        bool changed = false;

        foreach (DrasavoTextCharacter c in _characters)
        {
            if (!c.HasLink)
            {
                continue;
            }

            if (c.Link == oldLink || c.Link.StartsWith(oldLink + "|"))
            {
                if (string.IsNullOrEmpty(newLink))
                {
                    c.RemoveLink();
                }
                else
                {
                    c.SetLink(newLink + c.Link.Substring(oldLink.Length));
                }
                changed = true;
            }
        }

        return changed;
    }

    public string ToStringNoFormatting()
    {
        StringBuilder sb = new StringBuilder(_characters.Count);
        for (int i = 0; i < _characters.Count; i++)
        {
            sb.Append(_characters[i].Character);
        }
        return sb.ToString();
    }

    /// <summary>
    /// TextMeshPro rich text. Consecutive characters with the same style share one run of tags,
    /// e.g. "Hi" bold then " there" plain gives "&lt;b&gt;Hi&lt;/b&gt; there". Only flagged
    /// properties get tags; a '&lt;' in the text is wrapped in noparse so it is not read as a tag.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        int i = 0;

        while (i < _characters.Count)
        {
            List<string> closing = new List<string>();
            string opening = OpeningTags(_characters[i], closing);
            sb.Append(opening);

            int j = i;
            while (j < _characters.Count && (j == i || OpeningTags(_characters[j], null) == opening))
            {
                char c = _characters[j].Character;
                if (c == '<')
                {
                    sb.Append("<noparse><</noparse>");
                }
                else
                {
                    sb.Append(c);
                }
                j++;
            }

            for (int k = closing.Count - 1; k >= 0; k--)
            {
                sb.Append(closing[k]);
            }

            i = j;
        }

        return sb.ToString();
    }

    /// <summary>
    /// The opening tags for a character's style, outermost first; the matching closing tags are
    /// added to closing in the same order when it is given.
    /// </summary>
    private static string OpeningTags(DrasavoTextCharacter c, List<string> closing)
    {
        StringBuilder sb = new StringBuilder();

        if (c.HasLink)
        {
            AddTag(sb, closing, "<link=\"" + c.Link + "\">", "</link>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Alignment))
        {
            AddTag(sb, closing, "<align=" + c.Alignment + ">", "</align>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Size))
        {
            AddTag(sb, closing, "<size=" + c.Size + ">", "</size>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Color))
        {
            AddTag(sb, closing, "<color=#" + c.Color + ">", "</color>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Highlight))
        {
            AddTag(sb, closing, "<mark=#FFFF0064>", "</mark>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Bold))
        {
            AddTag(sb, closing, "<b>", "</b>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Italic))
        {
            AddTag(sb, closing, "<i>", "</i>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Underline))
        {
            AddTag(sb, closing, "<u>", "</u>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.StrikeThrough))
        {
            AddTag(sb, closing, "<s>", "</s>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Subscript))
        {
            AddTag(sb, closing, "<sub>", "</sub>");
        }
        if (c.HasTag(DrasavoTextCharacter.FontSettings.Superscript))
        {
            AddTag(sb, closing, "<sup>", "</sup>");
        }

        return sb.ToString();
    }

    private static void AddTag(StringBuilder sb, List<string> closing, string open, string close)
    {
        sb.Append(open);
        if (closing != null)
        {
            closing.Add(close);
        }
    }
}
