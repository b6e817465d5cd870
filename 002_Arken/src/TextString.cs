/*
 * Holds editable rich text as a list of TextCharacter objects and maps caret positions and
 * selection ranges onto that list. Inserting or deleting next to a link strips the whole adjoining
 * link run through LinkCheck, then raises OnForceRefresh so listeners can redraw. Range setters
 * clamp their bounds to the list and apply the change character by character. The string methods
 * return the raw characters without markup.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TextString
{
    /// <summary>
    /// The event's backing field is non-serialized, so subscribers are not written out with the
    /// text.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnForceRefresh;
    
    private List<TextCharacter> _characters;

    public TextString()
    {
        _characters = new List<TextCharacter>();
    }

    public TextString(string text)
    {
        _characters = new List<TextCharacter>();
        foreach (char character in text) 
        {
            _characters.Add(new TextCharacter(character));
        }
    }

    /// <summary>
    /// Each character is rebuilt through the full constructor, which drops links, so the link is
    /// reapplied wherever the source had one. The copy gets its own list and character objects.
    /// </summary>
    public void CopyFromTextString(TextString other)
    {
        _characters = new List<TextCharacter>();

        for(int i = 0; i < other.CharacterCount; i++)
        {
            TextCharacter copy = other._characters[i];
            TextCharacter text;

            text = new TextCharacter(copy.Character, copy.CurrentSetting, copy.Color, copy.Size, copy.AlignmentAsInt, copy.HasLink);

            if(copy.HasLink)
            {
                text.SetLink(copy.Link);
            }
            
            _characters.Add(text);
        }
    }

    public TextCharacter GetCharacterForPosition(int pos)
    {
        if(pos < 0 || pos >= _characters.Count)
        {
            return null;
        }

        return _characters[pos];
    }

    public List<TextCharacter> Characters => _characters;
    public int CharacterCount => _characters.Count;

    public void AddCharacterToPosition(char c, int pos, bool pastedText)
    {
        bool didRemove = false;

        // Typed input at a linked character removes that link and moves the insertion point back
        // one place. Pasted text skips this check and never raises OnForceRefresh.
        if(!pastedText)
        {
            didRemove = LinkCheck(pos);

            if(didRemove)
            {
                pos--;
            }
        }

        pos = Mathf.Clamp(pos, 0, _characters.Count);

        TextCharacter text;

        // A new character inherits the formatting of the one before it, or the defaults at the
        // start. For example, inserting at 3 copies flags, colour, size and alignment from index
        // 2. Because the constructor clears links, text typed right after a linked character is
        // unlinked and white.
        if(pos == 0)
        {
            text = new TextCharacter(c);
        }
        else
        {
            TextCharacter copy = _characters[pos-1];
            text = new TextCharacter(c, copy.CurrentSetting, copy.Color, copy.Size, copy.AlignmentAsInt, copy.HasLink);
        }
        
        

        _characters.Insert(pos, text);

        if(didRemove)
        {
            OnForceRefresh?.Invoke();
        }
    }

    public void DeleteCharacterFromPosition(int pos)
    {
        bool didRemove = false;
        
        if(_characters.Count > pos && pos >= 0)
        {
            // When the target is linked and not first, the character one place to the left is
            // link-checked and removed instead.
            if(_characters[pos].HasLink && pos > 0)
            {
                pos--;
            }

            didRemove = LinkCheck(pos);

            _characters.RemoveAt(pos);
        }

        if(didRemove)
        {
            OnForceRefresh?.Invoke();
        }
    }

    /// <summary>
    /// Returns true only when the character at pos carried a link.
    /// </summary>
    bool LinkCheck(int pos)
    {
        if(pos < 0 || pos > _characters.Count-1)
        {
            return false;
        }

        //If a character is a link, the link is removed from it and all adjacent characters sharing it
        if(_characters[pos].HasLink)
        {
            // Both scans stop at the first unlinked character. Linked characters with a different
            // link are passed over rather than ending the scan.
            for(int i = pos+1; i < _characters.Count; i++)
            {
                if(!_characters[i].HasLink) break;

                if(_characters[i].HasLink && _characters[i].Link == _characters[pos].Link)
                {
                    _characters[i].RemoveLink();
                }
            }

            for(int i = pos-1; i >= 0; i--)
            {
                if(!_characters[i].HasLink) break;

                if(_characters[i].HasLink && _characters[i].Link == _characters[pos].Link)
                {
                    _characters[i].RemoveLink();
                }   
            }

            // The character at pos is cleared last because both scans compare against its link
            // text.
            _characters[pos].RemoveLink();
            return true;
        }

        return false;
    }

    public void ClearAllText()
    {
        _characters = new List<TextCharacter>();
    }


    public void SetTagAtPosition(TextCharacter.FontSettings tag, int startPos, int endPos)
    {
        // Acts as a toggle: if every character in the range already has the tag, it is removed
        // from all of them; otherwise it is added to all. An empty range counts as all having the
        // tag, so nothing changes.
        bool isBeingAdded = !AllSelectedCharactersHaveTag(tag, startPos, endPos);
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            if(isBeingAdded)
            {
                if(!_characters[i].CurrentSetting.HasFlag(tag))
                {
                    _characters[i].AddTag(tag);
                }
            }
            else
            {
                if(_characters[i].CurrentSetting.HasFlag(tag))
                {
                    _characters[i].RemoveTag(tag);
                }
            }
        }
    }


    public void SetAlignmentAtPosition(int alignment, int startPos, int endPos)
    {
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetAlignment(alignment);
        }
    }

    public void SetColourAtPosition(string colourHex, int startPos, int endPos)
    {
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetColor(colourHex);
        }
    }

    public void SetSizeAtPosition(string size, int startPos, int endPos)
    {
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetSize(size);
        }
    }

    public void SetLinkAtPosition(string link, int startPos, int endPos)
    {
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            _characters[i].SetLink(link);
        }
    }

    bool AllSelectedCharactersHaveTag(TextCharacter.FontSettings tag, int startPos, int endPos)
    {
        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            if(!_characters[i].CurrentSetting.HasFlag(tag))
            {
                return false;
            }
        }

        return true;
    }

    public TextCharacter.FontSettings GetAllCompleteTagsForSelection(int startPos, int endPos)
    {
        // Starts from every flag and clears each one that any selected character lacks, returning
        // early once none remain. An empty range returns every flag. For example, characters with
        // Bold|Italic and Bold give Bold.
        TextCharacter.FontSettings completeSettings = TextCharacter.FontSettings.None;

        foreach (TextCharacter.FontSettings setting in System.Enum.GetValues(typeof(TextCharacter.FontSettings)))
        {
            completeSettings |= setting;
        }

        for(int i = Mathf.Max(0, startPos); i < Mathf.Min(endPos, _characters.Count); i++)
        {
            foreach (TextCharacter.FontSettings setting in System.Enum.GetValues(typeof(TextCharacter.FontSettings)))
            {
                if(!_characters[i].CurrentSetting.HasFlag(setting))
                {
                    completeSettings &= ~setting;
                }

                if(completeSettings == TextCharacter.FontSettings.None)
                {
                    return completeSettings;
                }
            }
        }
        
        return completeSettings;
    }

    public string ToStringNoFormatting()
    {
        string s = "";
        for(int i = 0; i < CharacterCount; i++)
        {
            s += _characters[i].Character.ToString();
        }
        return s;
    }

    public string ToStringBasicSize()
    {
        return ToString();
    }

    public override string ToString()
    {
        return ToStringNoFormatting();
    }

    public string SubstringNoFormatting(int start, int length)
    {
        if(start < 0)
        {
            start = 0;
        }
        

        // Length is cut so the range ends at the end of the list. A start past the end or a
        // negative length leaves the loop empty.
        if(length + start > _characters.Count)
        {
            length = _characters.Count - start;
        }

        string s = "";
        for(int i = start; i < start + length; i++)
        {
            s += _characters[i].Character.ToString();
        }

        return s;
    }
}
