/*
 * Groups cartographer presets under one named category, stored as a list of minor preset
 * collections. Presets arrive either as whole collections or as legacy CartographerPreset objects,
 * whose dash-separated names are split into the category and minor collection names. An incoming
 * collection equal to a stored one, by CartographerPresetCollection's own equality, is merged into
 * it with AddCollection rather than added twice. Readers get new lists sorted by name, with or
 * without empty collections, and the category's equality and hash depend only on its name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class CartographerPresetMajorCollection
{
    string _name;
    List<CartographerPresetCollection> _minorPresets;

    /// <summary>
    /// Creates a new Category called name, with no presets.
    /// </summary>
    public CartographerPresetMajorCollection(string name)
    {
        _name = name;

        _minorPresets = new List<CartographerPresetCollection>();
    }

    /// <summary>
    /// Builds each minor collection anew from the other's through the collection's constructor, so
    /// the two categories do not share one list.
    /// </summary>
    public CartographerPresetMajorCollection(CartographerPresetMajorCollection other)
    {
        _name = other._name;

        _minorPresets = new List<CartographerPresetCollection>();
        foreach (CartographerPresetCollection col in other._minorPresets) _minorPresets.Add(new CartographerPresetCollection(col));
    }

    /// <summary>
    /// Takes the text before the first dash as the category name; a name with no dash is used
    /// whole. The legacy preset itself is not added here; AddPreset does that.
    /// </summary>
    public CartographerPresetMajorCollection(CartographerPreset legacy)
    {
        string[] nameSplit = legacy.Name.Split('-');
        _name = nameSplit[0];
        _minorPresets = new List<CartographerPresetCollection>();
    }

    public void AddPreset(CartographerPreset legacy)
    {
        string[] nameSplit = legacy.Name.Split('-');
        string majorName = "";
        // The minor name is everything after the first dash, rejoined with dashes. For example,
        // "Forest-Dark-Night" splits into three parts, builds "Dark-Night-", and the trailing dash
        // is cut to give "Dark-Night". With no dash, the whole name is used.
        if (nameSplit.Length == 1) majorName = nameSplit[0];
        else
        {
            for (int i = 1; i < nameSplit.Length; i++) majorName += (nameSplit[i] + "-");
            majorName = majorName.Substring(0, majorName.Length - 1);
        }
        new CartographerPresetCollection(legacy, majorName);
        // IndexOf uses CartographerPresetCollection's Equals, so the fields that type compares
        // decide whether this merges or adds.
        int indexOfPre = _minorPresets.IndexOf(new CartographerPresetCollection(legacy, majorName));
        if (indexOfPre == -1)
        {
            _minorPresets.Add(new CartographerPresetCollection(legacy, majorName));
        }
        else _minorPresets[indexOfPre].AddCollection(new CartographerPresetCollection(legacy, majorName));
    }





    /// <summary>
    /// Get the name of this preset major collection
    /// </summary>
    public string Name
    { 
        get
        {
            return _name;
        }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public List<CartographerPresetCollection> Presets
    {
        get
        {
            // Keeps only collections with at least one pointer and sorts them by name in
            // descending order. The result is a new list, so changes to it do not reach the
            // category.
            List<CartographerPresetCollection> presetsWithItems = new List<CartographerPresetCollection>();
            foreach (CartographerPresetCollection pre in _minorPresets)
            {
                if (pre.Pointers.Count > 0)
                {
                    presetsWithItems.Add(pre);
                }
            }
            return presetsWithItems.OrderByDescending(x => x.Name).ToList();
        }
    }

    public List<CartographerPresetCollection> PresetsShowingEmpty
    {
        get
        {
            List<CartographerPresetCollection> presetsWithItems = new List<CartographerPresetCollection>();
            foreach (CartographerPresetCollection pre in _minorPresets)
            {
                presetsWithItems.Add(pre);
            }
            return presetsWithItems.OrderByDescending(x => x.Name).ToList();
        }
    }

    public void AddPreset(CartographerPresetCollection preset)
    {
        // Contains and IndexOf both use the collection type's Equals. On a match, the incoming
        // collection is merged into the stored one via AddCollection instead of replacing it.
        if (_minorPresets.Contains(preset))
        {
            _minorPresets[_minorPresets.IndexOf(preset)].AddCollection(preset);
        }
        else _minorPresets.Add(preset);
    }

    public void RemovePreset(CartographerPresetCollection preset)
    {
        Debug.Log("Removing preset: " + preset);
        // Removes only the first equal entry; if none matches, the list is unchanged.
        _minorPresets.Remove(preset);
    }


    /// <summary>
    /// Rename the collection
    /// </summary>
    public void Rename(string newName)
    {
        // Has the same effect as SetName. Renaming changes equality and the hash code, so a
        // category used as a key in a hash-based set or dictionary must be taken out before
        // renaming.
        _name = newName;
    }

    public void ChangeCreator(string newCreator)
    {
        // Passes the change to every minor collection; the category keeps no creator or pack of
        // its own.
        foreach (CartographerPresetCollection pre in _minorPresets) pre.ChangeCreator(newCreator);
    }

    public void SetPackDetails(string pack, string creator)
    {
        foreach (CartographerPresetCollection pre in _minorPresets) pre.SetPackDetails(pack, creator);
    }

    public static bool operator ==(CartographerPresetMajorCollection s1, CartographerPresetMajorCollection s2)
    {
        if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null)) return true;
        else if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null)) return false;

        // Two categories with the same name are equal even if their presets differ.
        return s1._name == s2._name;
    }

    public static bool operator !=(CartographerPresetMajorCollection s1, CartographerPresetMajorCollection s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != this.GetType()) return false;
        return this == (CartographerPresetMajorCollection)obj;
    }

    public override int GetHashCode()
    {
        // Throws if the name is null.
        return _name.GetHashCode();
    }
}
