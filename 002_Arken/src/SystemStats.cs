using System.Collections.Generic;

/// <summary>
/// A game system as the item editor builds it: its name and the items made for it. Saved whole
/// by SystemManager.
/// </summary>
[System.Serializable]
public class SystemStats
{
    private string _system;
    private List<Item> _items;

    public SystemStats(string system)
    {
        _system = system;
        _items = new List<Item>();
    }

    /// <summary>
    /// The system's name, which is also its file name.
    /// </summary>
    public string System { get { return _system; } }

    public void AddItem(Item item)
    {
        _items.Add(item);
    }

    public void RemoveItem(Item item)
    {
        _items.Remove(item);
    }

    /// <summary>
    /// The items of one type, in the order they were added.
    /// </summary>
    public List<Item> GetAllItemsForType(Item.ItemTypes type)
    {
        return _items.FindAll(i => i.ItemType == type);
    }
}
