/// <summary>SKELETON: declared so the build gets past declarations; the notes helper writes it.</summary>
[System.Serializable]
public class Item
{
    public enum ItemTypes { Item, Magical, Weapon, Armour }
}
