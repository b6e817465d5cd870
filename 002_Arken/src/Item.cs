/// <summary>
/// An item of a game system, as entered in the item editor: name, description, weight and value
/// as typed. The subclasses add weapon damage and armour class; ItemType tells the four apart.
/// </summary>
[System.Serializable]
public class Item
{
    /// <summary>
    /// The values are 0 to 3 in this order, so inserting one changes the number of every later one.
    /// </summary>
    public enum ItemTypes { Item, Magical, Weapon, Armour }

    /// <summary>
    /// Kept as plain strings, so a weight such as "2 lb" stays exactly as typed and is never
    /// parsed.
    /// </summary>
    private string _name;
    private string _description;
    private string _weight;
    private string _value;

    /// <summary>
    /// Stores each value as given, null included, with no checks.
    /// </summary>
    public Item(string name, string description, string weight, string value)
    {
        _name = name;
        _description = description;
        _weight = weight;
        _value = value;
    }

    public string Name { get { return _name; } }
    public string Description { get { return _description; } }
    public string Weight { get { return _weight; } }
    public string Value { get { return _value; } }

    /// <summary>
    /// Each subclass overrides this with its own value, so Item is returned only for plain items.
    /// </summary>
    public virtual ItemTypes ItemType { get { return ItemTypes.Item; } }
}

[System.Serializable]
public class MagicItem : Item
{
    /// <summary>
    /// Adds no data of its own; only its ItemType differs from Item.
    /// </summary>
    public MagicItem(string name, string description, string weight, string value) : base(name, description, weight, value) { }

    public override ItemTypes ItemType { get { return ItemTypes.Magical; } }
}

[System.Serializable]
public class Weapon : Item
{
    /// <summary>
    /// Both are free text as entered, for example "1d8" and "slashing".
    /// </summary>
    private string _damage;
    private string _damageType;

    public Weapon(string name, string description, string weight, string value, string damage, string damageType) : base(name, description, weight, value)
    {
        _damage = damage;
        _damageType = damageType;
    }

    public string Damage { get { return _damage; } }
    public string DamageType { get { return _damageType; } }

    public override ItemTypes ItemType { get { return ItemTypes.Weapon; } }
}

[System.Serializable]
public class Armour : Item
{
    /// <summary>
    /// The armour class, kept as text like the other values.
    /// </summary>
    private string _ac;

    public Armour(string name, string description, string weight, string value, string ac) : base(name, description, weight, value)
    {
        _ac = ac;
    }

    public string AC { get { return _ac; } }

    public override ItemTypes ItemType { get { return ItemTypes.Armour; } }
}
