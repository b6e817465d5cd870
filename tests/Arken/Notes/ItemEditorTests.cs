using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>
    /// notes-40, the legacy item editor: the type and category buttons pick weapons, the create
    /// button adds one to the current game system, lists it and clears the form; the save button
    /// writes the system, which loads back whole and is listed again; the list deletes it.
    /// </summary>
    public class ItemEditorTests
    {
        [Fact]
        public void Create_adds_a_weapon_to_the_system_and_the_saved_system_loads_back()
        {
            EngineHost.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "item-editor-" + System.Guid.NewGuid());
            try
            {
                FilePathLocation.SetPaths(folder);
                SystemManager.currentSystem = new SystemStats("Test System");

                GameObject form = new GameObject("CreateItem");
                form.AddComponent<Button>();
                CreateItem create = form.AddComponent<CreateItem>();
                TMP_InputField Input(string name) => new GameObject(name).AddComponent<TMP_InputField>();
                create.itemName = Input("name");
                create.itemWeight = Input("weight");
                create.itemDescription = Input("description");
                create.itemValue = Input("value");
                create.weaponDamage = Input("damage");
                create.weaponDamageType = Input("damageType");
                create.armourAC = Input("ac");
                // The list of the system's items and the editor's category and type buttons.
                new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
                ItemList list = NotesViews.Build<ItemList>("ItemList").GetComponent<ItemList>();
                ItemCategoryButton weapons = new GameObject("Weapons").AddComponent<ItemCategoryButton>();
                weapons.myCategory = Item.ItemTypes.Weapon;
                weapons.itemList = list;
                ItemTypeCheckbox weaponType = new GameObject("WeaponType", typeof(Toggle)).AddComponent<ItemTypeCheckbox>();
                weaponType.myType = Item.ItemTypes.Weapon;
                EngineHost.RunFrame();

                weapons.ButtonPressed();
                weaponType.ButtonPressed();
                create.itemName.text = "Sword";
                create.itemWeight.text = "3";
                create.itemValue.text = "15";
                create.weaponDamage.text = "1d8";
                EngineHost.RunFrame();
                Assert.False(form.GetComponent<Button>().interactable);

                create.weaponDamageType.text = "slashing";
                EngineHost.RunFrame();
                Assert.True(form.GetComponent<Button>().interactable);
                create.CreateItemPressed();

                Weapon sword = Assert.IsType<Weapon>(Assert.Single(SystemManager.currentSystem.GetAllItemsForType(Item.ItemTypes.Weapon)));
                Assert.Equal(new[] { "Sword", "3", "15", "1d8", "slashing" }, new[] { sword.Name, sword.Weight, sword.Value, sword.Damage, sword.DamageType });
                Assert.Empty(SystemManager.currentSystem.GetAllItemsForType(Item.ItemTypes.Item));
                Assert.Equal("", create.itemName.text);
                GameObject row = Assert.Single(list.myList.GetComponentsInChildren<Button>()).gameObject;
                Assert.Equal("Sword | 3 | 15", row.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);

                form.AddComponent<SaveSystemButton>().Save();
                SystemStats announced = null;
                System.Action<SystemStats> onLoaded = s => announced = s;
                SystemManager.OnSystemLoaded += onLoaded;
                SystemManager.currentSystem = new SystemStats("Other");
                Assert.True(SystemManager.LoadSystemFromFile("Test System"));
                SystemManager.OnSystemLoaded -= onLoaded;

                Assert.Same(SystemManager.currentSystem, announced);
                Assert.Equal("Sword", Assert.Single(announced.GetAllItemsForType(Item.ItemTypes.Weapon)).Name);
                Assert.False(SystemManager.LoadSystemFromFile("Missing"));

                // The loaded system's weapon is listed again; selected and deleted, it leaves the system.
                EngineHost.RunFrame();
                row = Assert.Single(list.myList.GetComponentsInChildren<Button>()).gameObject;
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(row);
                row.GetComponent<Button>().onClick.Invoke();
                EngineHost.RunFrame();
                list.deleteButton.onClick.Invoke();
                Assert.Empty(SystemManager.currentSystem.GetAllItemsForType(Item.ItemTypes.Weapon));
            }
            finally
            {
                EngineHost.Reset();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
