/*
 * Describes a note for listing: name, aliases, tags, category, note type name, hierarchy category
 * and a per-campaign open flag. Unlike the other metas it has no base class, and equality uses
 * name, category and hierarchy category. After deserialization it registers its hierarchy category
 * and note type with NoteManager when they are missing, and it fills null collections. Loading
 * these metas therefore also restores entries in those registries.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.Serialization;


[Serializable]
public class ArkenNoteMeta
{
    [field: NonSerialized] public event VoidEvent OnNoteDeleted;

    protected string _name;
    protected NoteType.Categories _category;
    protected string _noteTypeName;
    protected NoteHierarchyCategory _hierarchyCategory;
    private List<string> _tags;
    private List<string> _aliases;
    /// <summary>
    /// Keyed by campaign; a campaign with no entry counts as closed.
    /// </summary>
    protected Dictionary<string, bool> _openInScenario;

    public ArkenNoteMeta(ArkenNote note)
    {
        _name = note.Name;
        _category = note.NoteTypeCategory;
        _noteTypeName = note.NoteTypeName;
        _tags = note.Tags;
        _aliases = note.Aliases;
        _openInScenario = new Dictionary<string, bool>();
    }

    public void SetHierarchyCategory(NoteHierarchyCategory category)
    {
        _hierarchyCategory = category;
    }

    /// <summary>
    /// Adds the campaign on first use and overwrites its flag afterwards.
    /// </summary>
    public void SetOpenInScenario(string campaign, bool open)
    {
        if (!_openInScenario.ContainsKey(campaign))
        {
            _openInScenario.Add(campaign, open);
        }
        else
        {
            _openInScenario[campaign] = open;
        }
    }

    public string Name => _name;
    public List<string> AllNames
    {
        get
        {
            // The main name comes first, followed by the aliases in stored order.
            List<string> names = new List<string>();
            names.Add(_name);

            foreach(string a in _aliases)
            {
                names.Add(a);
            }

            return names;
        }
    }
    public NoteType.Categories Category => _category;
    public string NoteType => _noteTypeName;
    public NoteHierarchyCategory HierarchyCategory => _hierarchyCategory;

    /// <summary>
    /// Changes only the stored name; no note type is registered here.
    /// </summary>
    public void SetNewNoteType(string name)
    {
        _noteTypeName = name;
    }

    public void SetTags(List<string> tags)
    {
        _tags = tags;
    }

    public void SetAliases(List<string> aliases)
    {
        _aliases = aliases;
    }

    public bool OpenInScenario(string campaign)
    {
        if(_openInScenario == null)
        {
            _openInScenario = new Dictionary<string, bool>();
        }
        // Returns false both for an unknown campaign and for one stored as closed.
        return (_openInScenario.ContainsKey(campaign) && _openInScenario[campaign]);
    }

    public void NoteDeleted()
    {
        if (OnNoteDeleted != null)
            OnNoteDeleted();
    }

    #region Overrides
    public static bool operator ==(ArkenNoteMeta a1, ArkenNoteMeta a2)
    {
        if (object.ReferenceEquals(a1, null))
        {
            return object.ReferenceEquals(a2, null);
        }

        if (object.ReferenceEquals(a2, null))
        {
            return false;
        }

        // The note type name is not part of equality, nor of the hash.
        return a1._name == a2._name && a1.Category == a2._category && a1._hierarchyCategory == a2._hierarchyCategory;
    }

    public static bool operator !=(ArkenNoteMeta s1, ArkenNoteMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenNoteMeta)obj;
    }

    /// <summary>
    /// Uses only name and category; objects equal under == share both, so they also share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        return (_name + _category.ToString()).GetHashCode();
    }

    #endregion


    #region Data Conversion

    [OnDeserialized]
    public void EnsureCategoryExists(StreamingContext c)
    {
        // Re-adds the hierarchy category to NoteManager when the list for its note category does
        // not contain it.
        if (_hierarchyCategory != null && !NoteManager.GetAllNoteHierarchiesForCategory(_hierarchyCategory.NoteCategory).Contains(_hierarchyCategory))
        {
            NoteManager.AddNoteHierarchy(_hierarchyCategory);
        }
    }

    [OnDeserialized]
    private void EnsureNoteTypeExists(StreamingContext c)
    {
        // Creates and registers a note type with the saved name and category when NoteManager
        // returns null for that pair.
        if (NoteManager.GetNoteType(_noteTypeName, _category) == null)
        {
            NoteType noteType = new NoteType(_noteTypeName, _category);
            NoteManager.AddNoteType(_category, noteType);
        }
    }

    [OnDeserialized]
    public void EnsureVariablesExist(StreamingContext c)
    {
        // Older saved data can leave these fields null; empty collections keep AllNames and
        // OpenInScenario working.
        if (_openInScenario == null)
        {
            _openInScenario = new Dictionary<string, bool>();
        }

        if(_tags == null)
        {
            _tags = new List<string>();
        }

        if(_aliases == null)
        {
            _aliases = new List<string>();
        }
    }


    #endregion
}
