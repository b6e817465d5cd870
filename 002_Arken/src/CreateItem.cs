/*
 * Builds an item from the text fields for whatever type ItemCreationUI.currentItemType holds,
 * passes it to ItemCreationUI.AddItem, and keeps its own button enabled only while the required
 * fields are filled. It listens to two static ItemCreationUI events. OnItemAdded clears every
 * field. OnItemSelected copies a chosen item back into the fields and switches the shared item
 * type to match. The event handlers are added in Start and removed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateItem : MonoBehaviour
{
    private Button myButton;

    public TMP_InputField itemName;
    public TMP_InputField itemWeight;
    public TMP_InputField itemDescription;
    public TMP_InputField itemValue;

    //Weapons
    public TMP_InputField weaponDamage;
    public TMP_InputField weaponDamageType;

    //Stats/armour
    public TMP_InputField armourAC;

    void Start()
    {
        myButton = GetComponent<Button>();

        // The events are static and outlive this object, which is why OnDestroy removes these same
        // handlers.
        ItemCreationUI.OnItemAdded += ItemCreated;
        ItemCreationUI.OnItemSelected += ItemSelected;
    }

    void Update()
    {
        // The check runs every frame, so the button follows typing and type changes without
        // needing any field callbacks.
        myButton.interactable = DetermineIfActive();
    }

    private void OnDestroy()
    {
        ItemCreationUI.OnItemAdded -= ItemCreated;
        ItemCreationUI.OnItemSelected -= ItemSelected;
    }

    public void CreateItemPressed()
    {
        // Every field is passed as raw text with no parsing. A type outside these four cases adds
        // nothing.
        switch (ItemCreationUI.currentItemType)
        {
            case (Item.ItemTypes.Item):
                ItemCreationUI.AddItem(new Item(itemName.text, itemDescription.text, itemWeight.text, itemValue.text));
                break;
            case (Item.ItemTypes.Magical):
                ItemCreationUI.AddItem(new MagicItem(itemName.text, itemDescription.text, itemWeight.text, itemValue.text));
                break;
            case (Item.ItemTypes.Weapon):
                ItemCreationUI.AddItem(new Weapon(itemName.text, itemDescription.text, itemWeight.text, itemValue.text, weaponDamage.text, weaponDamageType.text));
                break;
            case (Item.ItemTypes.Armour):
                ItemCreationUI.AddItem(new Armour(itemName.text, itemDescription.text, itemWeight.text, itemValue.text, armourAC.text));
                break;
        }
    }

    /// <summary>
    /// The type calls run in order and each later match overrides the one before it. Base Item is
    /// set first, then Weapon, Armour and Magical. If more than one check matched, Magical would
    /// win. Type-specific fields that don't apply keep their previous text.
    /// </summary>
    private void ItemSelected(Item i)
    {
        // A null selection leaves the fields as they are.
        if (i == null)
            return;

        itemName.text = i.Name;
        itemDescription.text = i.Description;
        itemWeight.text = i.Weight;
        itemValue.text = i.Value;

        if (i != null)
            ItemCreationUI.SetNewItemType(Item.ItemTypes.Item);

        if (i is Weapon)
        {
            ItemCreationUI.SetNewItemType(Item.ItemTypes.Weapon);
            weaponDamage.text = ((Weapon)i).Damage;
            weaponDamageType.text = ((Weapon)i).DamageType;
        }

        if (i is Armour)
        {
            ItemCreationUI.SetNewItemType(Item.ItemTypes.Armour);
            armourAC.text = ((Armour)i).AC;
        }
        if (i is MagicItem)
        {
            ItemCreationUI.SetNewItemType(Item.ItemTypes.Magical);
        }
    }

    /// <summary>
    /// The added item is ignored. All fields, including the weapon and armour ones, are blanked so
    /// the next entry starts empty.
    /// </summary>
    void ItemCreated(Item i)
    {
        itemName.text = "";
        itemDescription.text = "";
        itemWeight.text = "";
        itemValue.text = "";

        weaponDamage.text = "";
        weaponDamageType.text = "";

        armourAC.text = "";
    }

    /// <summary>
    /// Name, weight and value are always required and description never is. Armour also needs AC;
    /// weapons need both damage and damage type. For example, a Weapon with name "Axe", weight "4",
    /// value "10" and empty damage type gives false.
    /// </summary>
    bool DetermineIfActive()
    {
        if (!string.IsNullOrEmpty(itemName.text) && !string.IsNullOrEmpty(itemWeight.text) && !string.IsNullOrEmpty(itemValue.text))
        {
            if (ItemCreationUI.currentItemType == Item.ItemTypes.Armour && string.IsNullOrEmpty(armourAC.text))
                return false;

            if (ItemCreationUI.currentItemType == Item.ItemTypes.Weapon)
            {
                if (string.IsNullOrEmpty(weaponDamage.text) || string.IsNullOrEmpty(weaponDamageType.text))
                    return false;
            }
            return true;
        }
        return false;
    }
}
