/*
 * Describes one field of a note type by its name, element kind and display order. Equality and
 * hashing use the name and kind only, so instances act as value-based keys, such as the keys of
 * DrasavoNote's value dictionary.
 */
using System;

[Serializable()]
public class NoteElement
{
    private string _name;

    // Used to order element fields
    private int _order;

    private ElementType _type;

    public NoteElement(string name, ElementType t)
    {
        _name = name;
        _type = t;
    }

    public string Name { get { return _name; } }

    /// <summary>
    /// Changing the name here, or the kind through SetElementType, alters the hash, so an element
    /// already used as a dictionary key must be removed and added again around the call.
    /// </summary>
    public void SetName(string name)
    {
        _name = name;
    }

    /// <summary>
    /// Order is not part of equality and stays 0 until SetOrder is called.
    /// </summary>
    public int Order { get { return _order; } }

    public void SetOrder(int order)
    {
        _order = order;
    }

    public ElementType EType { get { return _type; } }

    public void SetElementType(ElementType t)
    {
        _type = t;
    }
    
     // Overload operators for equality comparison
    public static bool operator ==(NoteElement s1, NoteElement s2)
    {
        if (System.Object.ReferenceEquals(s1, null))
        {
            return System.Object.ReferenceEquals(s2, null);
        }

        if (System.Object.ReferenceEquals(s2, null))
        {
            return false;
        }

        return ((s1._name == s2._name) && (s1._type == s2._type));
    }

    public static bool operator !=(NoteElement s1, NoteElement s2)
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
            return (this == (NoteElement)obj);
        }
    }

    public override int GetHashCode()
    {
        // For a Text field named Bio, the string that gets hashed is "BioText".
        return ((_name + _type.ToString()).GetHashCode());
    }

    public enum ElementType
    {
        Heading,
        Text,
        Image,
        Sound,
        Map,
        Objective,
        Category
    }
}
