/*
 * Holds the current item type and raises static events for type changes, additions and selections.
 * AddItem stores the item in SystemManager.currentSystem before raising OnItemAdded. Listeners
 * such as ItemList therefore see the item already stored. Each event fires only when it has
 * subscribers.
 */
using UnityEngine;

public class ItemCreationUI : MonoBehaviour
{
    //Change item creation panel prompts
    public static event ItemTypeChanged OnItemTypeChanged;

    //Something was created
    public static event ItemEvent OnItemAdded;

    //Something was selected
    public static event ItemEvent OnItemSelected;

    /// <summary>
    /// Starts as Item. CreateItem reads it to decide which fields to require and which item class
    /// to build.
    /// </summary>
    public static Item.ItemTypes currentItemType = Item.ItemTypes.Item;

    public static void AddItem(Item item)
    {
        SystemManager.currentSystem.AddItem(item);
        if (OnItemAdded != null)
            OnItemAdded(item);
    }

    public static void ItemSelected(Item item)
    {
        if (OnItemSelected != null)
            OnItemSelected(item);
    }

    public static void SetNewItemType(Item.ItemTypes type)
    {
        currentItemType = type;
        if (OnItemTypeChanged != null)
            OnItemTypeChanged(type);
    }
}
