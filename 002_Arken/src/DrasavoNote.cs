/*
 * Holds one note: its name, world, aliases, tags, short description, a per-campaign open flag and
 * a text value for each element of its NoteType. The NoteType reference is not serialized. Its
 * name and category are kept as plain fields, so that after loading EnsureNoteTypeExists can find
 * it in NoteManager or rebuild it from the stored value keys. EnsureVariablesExist replaces null
 * collections. Values are keyed by NoteElement, and two notes compare equal when name, type name,
 * world and category all match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Runtime.Serialization;

[Serializable]
public class DrasavoNote
{
    private string _name;
    /// <summary>
    /// Only CopyNoteContents assigns this, so a freshly constructed note keeps it null, and that
    /// null still takes part in equality.
    /// </summary>
    private string _world;
    private List<string> _aliases;
    private List<string> _tags;
    
    private string _shortDesc;
    
    [NonSerialized]
    private NoteType _noteType;
    private string _noteTypeName;
    private NoteType.Categories _noteTypeCategory;
    
    // Contents of note.
    // Dictionary obfuscated from the Inspector to make sure people don't break stuff by changing sizes/keys.
    private Dictionary<NoteElement, TextString> _noteValues;

    // bool for if this note is open in a given campaign.
    protected Dictionary<string, bool> _openInScenario;

    public DrasavoNote(string name, NoteType noteType)
    {
        _name = name;
        _aliases = new List<string>();
        _tags = new List<string>();
        _openInScenario = new Dictionary<string, bool>();
        _noteType = noteType;
        _noteTypeName = _noteType.Name;
        _noteTypeCategory = _noteType.Category;
        _noteValues = new Dictionary<NoteElement, TextString>();

        // Seeds one empty TextString per field of the type; GetFields must not yield two elements
        // with the same name and type, because Dictionary.Add throws on a duplicate key.
        foreach (NoteElement n in _noteType.GetFields)
        {
            _noteValues.Add(n, new TextString(""));
        }
    }

    public string Name { get { return _name; } private set { } }

    public string NoteTypeName { get { return _noteTypeName; } }

    public NoteType.Categories NoteTypeCategory { get { return _noteTypeCategory; } }

    public NoteType NoteType { get { return _noteType; } }

    public string ShortDescription { get { return _shortDesc; } }
    
    public List<string> Aliases { get { return _aliases; } }

    public Dictionary<NoteElement, TextString> AllValues { get { return _noteValues; } }

    public string AliasString { get {
            // Joins aliases with ", " and then trims the trailing separator; for Red and Ash the
            // loop builds "Red, Ash, " and Substring leaves "Red, Ash", while an empty list
            // returns an empty string.
            string a = "";
            foreach (string s in _aliases)
            {
                a += s + ", ";
            }
            // Ensure aliases ends without a comma.
            if (a.Length > 1)
            {
                a = a.Substring(0, a.Length - 2);
            }
            return a;
        }
    }

    public List<string> Tags { get { return _tags; } }

    // For tag lookup purposes, convert the string into a CommaString for easier comparison.
    public string TagString
    {
        get
        {
            // Joined the same way as AliasString, so a single tag "town" becomes "town, " and is
            // trimmed back to "town".
            string t = "";
            foreach (string s in _tags)
            {
                t += s + ", ";
            }
            // Ensure tags ends without a comma.
            if (t.Length > 1)
            {
                t = t.Substring(0, t.Length - 2);
            }
            return t;
        }
    }

    // For duplicating notes, to preserve dictionary references.
    public virtual void CopyNoteContents(DrasavoNote fromNote)
    {
        // A new dictionary is built so later SetNoteValue or ClearNoteValue calls on either note
        // leave the other note's key set unchanged.
        _noteValues = new Dictionary<NoteElement, TextString>();
        foreach (NoteElement n in fromNote._noteValues.Keys)
        {
            _noteValues.Add(n, fromNote._noteValues[n]);
            Debug.Log("Note value added: "+n.Name+" - "+_noteValues[n]);
        }

        _aliases = new List<string>();
        foreach (string s in fromNote._aliases)
        {
            _aliases.Add(s);
        }

        _tags = new List<string>();
        foreach (string s in fromNote._tags)
        {
            _tags.Add(s);
        }

        // The name and the open-in-scenario flags are not copied and stay as they were on this
        // note.
        _world = fromNote._world;
        _noteTypeName = fromNote._noteTypeName;
        _noteTypeCategory = fromNote._noteTypeCategory;
        _shortDesc = fromNote._shortDesc;
        _noteType = fromNote._noteType;
    }

    // Check if this note is open in a given campaign, used for filtering.
    public bool OpenInScenario(string campaign)
    {
        // A campaign with no entry counts as closed.
        if (_openInScenario.ContainsKey(campaign) && _openInScenario[campaign])
            { return true; }
        return false;
    }
    
    // Writes in a note value.
    public virtual void SetNoteValue(NoteElement e, TextString value)
    {
        // Adds the element when it is absent, so values can be stored for elements outside the
        // current type's field list.
        if (_noteValues.ContainsKey(e))
        {
            _noteValues[e] = value;
        } else
        {
            _noteValues.Add(e, value);
        }
    }

    public void SetTags(List<string> tags)
    {
        // Stores the caller's list itself, so later edits to that list change this note's tags;
        // SetAliases behaves the same way.
        _tags = tags;
    }

    public void SetAliases(List<string> aliases)
    {
        _aliases = aliases;
    }

    public void SetNewNoteType(NoteType t)
    {
        // Only the type reference and its cached name and category change; values keyed by the old
        // type's elements stay until ClearNoteValue removes them.
        _noteType = t;
        _noteTypeCategory = t.Category;
        _noteTypeName = t.Name;
    }

    // Wipes a given element from this note. Useful if the element type changes and you need to clean up, for instance.
    public virtual void ClearNoteValue(NoteElement e)
    {
        _noteValues.Remove(e);
    }

    public TextString GetValueForElement(NoteElement e)
    {
        // A missing element yields a new empty TextString that is not added to the note.
        if(_noteValues.ContainsKey(e))
        {
            return _noteValues[e];
        } else
        {
            return new TextString();
        }
    }

    public void SetNoteOpenInScenario(string campaign, bool scenario)
    {
        // The key is added on first use, and the indexer write that follows then sets the flag in
        // either case.
        if (!_openInScenario.ContainsKey(campaign))
        {
            _openInScenario.Add(campaign, scenario);
        }
        _openInScenario[campaign] = scenario;
    }

    public void RenameNote(string newName)
    {
        _name = newName;
    }

    public void RenameNoteType(string newName)
    {
        _noteTypeName = newName;
        // When a NoteType is linked, its own name is updated through SetNewName as well.
        if (_noteType != null)
        {
            _noteType.SetNewName(newName);
        }
    }

    public void SetShortDescription(string desc)
    {
        _shortDesc = desc;
    }

    // Overload operators for equality comparison
    public static bool operator ==(DrasavoNote a1, DrasavoNote a2)
    {
        if (System.Object.ReferenceEquals(a1, null))
        {
            return System.Object.ReferenceEquals(a2, null);
        }

        if (System.Object.ReferenceEquals(a2, null))
        {
            return false;
        }

        // Aliases, tags, values and description play no part, so two notes both named Harbor with
        // the same type name, world and category are equal.
        return (a1._name == a2._name) && (a1._noteTypeName == a2._noteTypeName) && (a1._world == a2._world) && (a1._noteTypeCategory == a2._noteTypeCategory);
    }
    public static bool operator !=(DrasavoNote s1, DrasavoNote s2)
    {
        return !(s1 == s2);
    }
    public override bool Equals(System.Object obj)
    {
        if (obj.GetType() != this.GetType())
        {
            return false;
        }
        else
        {
            return (this == (DrasavoNote)obj);
        }
    }
    public override int GetHashCode()
    {
        return ((_name + _noteTypeCategory.ToString() + _noteType).GetHashCode());
    }


    [OnDeserialized()]
    // This handles any notes which were created before the NoteType was synced
    // and creates the required notetype and then adds back any fields.
    private void EnsureNoteTypeExists(StreamingContext context)
    {
        // The lookup uses the cached name and category, which survive serialization even though
        // the type reference does not.
        NoteType nt = NoteManager.GetNoteType(_noteTypeName, _noteTypeCategory);
        if (nt == null)
        {
            nt = new NoteType(_noteTypeName, _noteTypeCategory);
            // When no registered type matches, a new one gets a field for each stored value key,
            // taken from that key's name and element type.
            foreach (NoteElement n in _noteValues.Keys)
            {
                nt.AddField(n.Name, n.EType);
            }
        }

        _noteType = nt;
    }

    [OnDeserialized()]
    private void EnsureVariablesExist(StreamingContext context)
    {
        // Collections missing from the serialized data come back null and are replaced with empty
        // ones.
        if (_openInScenario == null)
        {
            _openInScenario = new Dictionary<string, bool>();
        }

        if (_tags == null)
        {
            _tags = new List<string>();
        }

        if (_aliases == null)
        {
            _aliases = new List<string>();
        }
    }
}
