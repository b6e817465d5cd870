/*
 * Shows weaponProperties only for the Weapon item type and armourProperties only for Armour; any
 * other type hides both. It subscribes to OnItemTypeChanged in Start and unsubscribes in
 * OnDestroy.
 */
using UnityEngine;

public class ShowExtraProperties : MonoBehaviour
{
    public GameObject weaponProperties;
    public GameObject armourProperties;

    private void Start()
    {
        ItemCreationUI.OnItemTypeChanged += SetVisibleProperties;
    }

    private void OnDestroy()
    {
        ItemCreationUI.OnItemTypeChanged -= SetVisibleProperties;
    }

    private void SetVisibleProperties(Item.ItemTypes type)
    {
        weaponProperties.SetActive(type == Item.ItemTypes.Weapon);
        armourProperties.SetActive(type == Item.ItemTypes.Armour);
    }
}
