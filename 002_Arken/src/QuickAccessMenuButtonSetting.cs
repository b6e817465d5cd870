/*
 * Serializable settings for one quick access menu button: its name, visibility and colour. The
 * colour is stored as an SVector3 and turned back into a Color when read. Equality, inequality and
 * the hash code all use only the name, so two settings with the same name but different visibility
 * or colour are equal.
 */
using UnityEngine;

[System.Serializable]
public class QuickAccessMenuButtonSetting
{
    /// <summary>
    /// Marks the event's backing field as not serialized, so subscribers are not written out with
    /// the settings.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnValuesChanged;
    string _buttonName;
    bool _visible;
    SVector3 _colour;

    public QuickAccessMenuButtonSetting(string name, bool visible, Color c)
    {
        _buttonName = name;
        _visible = visible;
        _colour = SVector3.FromColor(c);
    }

    public string Name => _buttonName;

    public void SetVisible(bool visible)
    {
        _visible = visible;
    }
    public bool Visible => _visible;

    public void SetColour(Color c)
    {
        _colour = SVector3.FromColor(c);
    }

    public Color Colour => _colour.ToColor;
    public bool ColourSet => _colour != null;

    public static bool operator ==(QuickAccessMenuButtonSetting q1, QuickAccessMenuButtonSetting q2)
    {
        // Two nulls are equal; null against a setting is not.
        if (q1 is null) return q2 is null;
        if (q2 is null) return false;
        return q1.Name == q2.Name;
    }

    public static bool operator !=(QuickAccessMenuButtonSetting q1, QuickAccessMenuButtonSetting q2) => !(q1 == q2);


    public override bool Equals(object obj)
    {
        // Both objects must have exactly the same runtime type before names are compared.
        if (obj.GetType() != GetType()) return false;
        return this == (QuickAccessMenuButtonSetting)obj;
    }

    public override int GetHashCode()
    {
        // Based on the name alone, to match the equality operators.
        return Name.GetHashCode();
    }
}
