/*
 * Tells ItemList to show this button's category when pressed.
 */
using UnityEngine;

public class ItemCategoryButton : MonoBehaviour
{
    public Item.ItemTypes myCategory;

    public ItemList itemList;

    public void ButtonPressed()
    {
        itemList.ChangeCategory(myCategory);
    }
}
