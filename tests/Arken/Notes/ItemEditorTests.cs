using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>
    /// notes-40, the legacy item editor: the create button adds a typed item to the current game
    /// system and clears the form; the save button writes the system, which loads back whole.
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
                EngineHost.RunFrame();

                ItemCreationUI.SetNewItemType(Item.ItemTypes.Weapon);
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
