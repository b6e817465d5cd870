/*
 * Makes a set of Toggles act as an item-type picker. Pressing one asks ItemCreationUI to set its
 * type. On every OnItemTypeChanged event, each checkbox turns its Toggle on only when the event's
 * type matches its own myType.
 */
using UnityEngine;

using UnityEngine.UI;
public class ItemTypeCheckbox : MonoBehaviour
{
    public Item.ItemTypes myType;

    private void Start()
    {
        // The static event is subscribed in Start and released in OnDestroy, so a destroyed
        // checkbox receives no further callbacks.
        ItemCreationUI.OnItemTypeChanged += TypeChanged;
    }

    private void OnDestroy()
    {
        ItemCreationUI.OnItemTypeChanged -= TypeChanged;
    }

    public void ButtonPressed()
    {
        ItemCreationUI.SetNewItemType(myType);
    }

    private void TypeChanged(Item.ItemTypes type)
    {
        if(myType != type)
        {
            GetComponent<Toggle>().isOn = false;
            return;
        }
        GetComponent<Toggle>().isOn = true;
    }
}
