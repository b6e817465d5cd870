/*
 * Lists items of one category as buttons under myList and maps each button object to its item. The
 * list is rebuilt on a category change or a system load. Items added later through OnItemAdded
 * appear only if they match the current category. Clicking a button reports its item through
 * ItemCreationUI.ItemSelected. Delete removes the selected item from the current system and
 * destroys its button.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemList : MonoBehaviour
{
    private Dictionary<GameObject, Item> itemButtons;

    public Transform myList;

    public Button deleteButton;

    private Item.ItemTypes selectedCategory;
    private GameObject selectedItem;

    public TextMeshProUGUI categoryText;

    void Start()
    {
        itemButtons = new Dictionary<GameObject, Item>();

        ItemCreationUI.OnItemAdded += CreateButton;
        SystemManager.OnSystemLoaded += SystemChanged;

        deleteButton.onClick.AddListener(DeleteSelectedButton);

        // Clears any buttons already under myList. These are not in the dictionary, so Remove does
        // nothing for them.
        ClearList();
    }

    private void OnDestroy()
    {
        ItemCreationUI.OnItemAdded -= CreateButton;
        SystemManager.OnSystemLoaded -= SystemChanged;
    }

    private void Update()
    {
        deleteButton.interactable = selectedItem != null;
    }

    public void ChangeCategory(Item.ItemTypes newCategory)
    {
        selectedCategory = newCategory;

        ClearList();
        CreateItemButtons();

        categoryText.text = newCategory.ToString();
    }

    private void CreateItemButtons()
    {
        foreach (Item item in SystemManager.currentSystem.GetAllItemsForType(selectedCategory))
        {
            CreateButton(item);
        }
    }

    private void CreateButton(Item i)
    {
        if (i.ItemType == selectedCategory)
        {
            // The prefab is loaded from Resources for every button. It must have a Button and a
            // child named "Text" holding a TextMeshProUGUI.
            GameObject newButton = Instantiate(Resources.Load("Prefabs/Creation/ItemButton"), myList) as GameObject;
            newButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = ItemNameString(i);
            newButton.GetComponent<Button>().onClick.AddListener(SelectItem);

            itemButtons.Add(newButton, i);
        }
    }

    private void ClearList()
    {
        // Unity's Destroy is deferred to the end of the frame, so childCount stays constant during
        // this loop.
        for (int i = 0; i < myList.childCount; i++)
        {
            GameObject theObject = myList.GetChild(i).gameObject;
            DeleteButton(theObject);
        }
    }

    void SystemChanged(SystemStats s)
    {
        ClearList();
        CreateItemButtons();
    }

    void DeleteButton(GameObject g)
    {
        itemButtons.Remove(g);
        g.GetComponent<Button>().onClick.RemoveAllListeners();
        Destroy(g);
        // Every deletion clears the selection, so clearing the list also deselects.
        selectedItem = null;
    }

    private void DeleteSelectedButton()
    {
        SystemManager.currentSystem.RemoveItem(itemButtons[selectedItem]);
        DeleteButton(selectedItem);
    }

    private void SelectItem()
    {
        // The click listener takes no arguments, so the clicked button is found through the
        // EventSystem's current selection.
        selectedItem = EventSystem.current.currentSelectedGameObject;

        ItemCreationUI.ItemSelected(itemButtons[selectedItem]);
    }

    private string ItemNameString(Item i)
    {
        string toReturn = "";
        // Shows name, weight and value, for example "Sword | 3 | 15".
        toReturn += i.Name + " | " + i.Weight + " | " + i.Value;
        return toReturn;
    }
}
