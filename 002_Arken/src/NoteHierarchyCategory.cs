using System;

/// <summary>
/// Two categories match only when major, minor, sub and note category all match; null and ""
/// differ.
/// </summary>
[Serializable]
// The Note Hierarchy class specifies the logic for showing notes in the UI.
// Note types are stored under Note Categories sorted by Major and Minor
// A minor category can also be attached straight to a note category (e.g. characters/factions)
// or have a sub-category between the major and minor (e.g. symbols > buildings > castle)
public class NoteHierarchyCategory
{
    private string _majorCategory;
    private string _minorCategory;
    private string _subCategory;

    // Root note category, i.e. whether the Hierarchy is displayed in Timeline (Plotlines) or Notebook view.
    private NoteType.Categories _noteCategory;

    /// <summary>
    /// Leaves the sub-category null, which is not equal to a sub-category of "".
    /// </summary>
    public NoteHierarchyCategory(string minor, NoteType.Categories noteCategory, string major = "")
    {
        _majorCategory = major;
        _minorCategory = minor;
        _noteCategory = noteCategory;
    }

    public NoteHierarchyCategory(string major, string minor, string sub, NoteType.Categories noteCategory)
    {
        _majorCategory = major;
        _minorCategory = minor;
        _subCategory = sub;
        _noteCategory = noteCategory;
    }

    // Differentiate between changing a callout name, vs changing the tag itself.

    // This is the callout name, which is presented as a major setting in the UI rather than a tag.
    public void RenameMajorCategory(string newName)
    {
        _majorCategory = newName;
    }

    // This is a note type, in Plotlines, that's presented directly as a tab under its note category.
    public void RenameMinorCategory(string newName)
    {
        _minorCategory = newName;
    }

    // This is a note type, in Notebook, that's presented in the UI as multiple subtabs.
    public void RenameSubCategory(string newName)
    {
        _subCategory = newName;
    }

    public string SubCategory
    {
        get { return _subCategory; }
    }

    public string MinorCategory
    {
        get { return _minorCategory; }
    }

    public string MajorCategory
    {
        get { return _majorCategory; }
    }

    public NoteType.Categories NoteCategory { get { return _noteCategory; } }

    public override string ToString()
    {
        // A missing sub-category prints as empty, e.g. "Places: Towns - ".
        return string.Format("{0}: {1} - {2}", _majorCategory, _minorCategory, _subCategory);
    }
    // Overload operators for equality comparison
    public static bool operator ==(NoteHierarchyCategory s1, NoteHierarchyCategory s2)
    {
        if (System.Object.ReferenceEquals(s1, null))
        {
            return System.Object.ReferenceEquals(s2, null);
        }

        if (System.Object.ReferenceEquals(s2, null))
        {
            return false;
        }

        return ((s1._minorCategory == s2._minorCategory) && (s1._majorCategory == s2._majorCategory) && (s1._noteCategory == s2._noteCategory) && (s1._subCategory == s2._subCategory));
    }

    public static bool operator !=(NoteHierarchyCategory s1, NoteHierarchyCategory s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(System.Object obj)
    {
        // Throws on a null argument.
        if (obj.GetType() != this.GetType())
        {
            return false;
        }
        else
        {
            return (this == (NoteHierarchyCategory)obj);
        }
    }

    public override int GetHashCode()
    {
        // Leaves out the note category, so equal paths in Timeline and Notebook share a hash but
        // stay unequal.
        return ((_minorCategory + _majorCategory + _subCategory).GetHashCode());
    }
}
