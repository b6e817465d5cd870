/*
 * Keeps a saved list of nine quick-access menu button settings and applies it to two sets of
 * buttons: the rows on this settings panel and the buttons in the quick-access menu. Each setting
 * holds a name, a visibility flag and a colour, and is keyed by its position, 0 to 8. Awake loads
 * the list from the QuickAccess.rwfile file, or rebuilds it, and drops any "Blocking" entry. It
 * then maps every name to both of its buttons, and only after that lays the buttons out. Each
 * public edit changes one setting, calls ReorderButtons to reapply every order, visibility and
 * colour, and saves the whole list back to the same file.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Drasavo.EventHandling;

namespace Drasavo.EventHandling { }

public class MapQuickAccessMenuSettingsPanel : MonoBehaviour
{
    /// <summary>
    /// Rows of this settings panel, one per setting. ReorderButtons keeps their sibling order equal
    /// to the saved order.
    /// </summary>
    public GameObject selectBtn;
    public GameObject deleteBtn;
    public GameObject hideBtn;
    public GameObject lockBtn;
    public GameObject groupBtn;
    public GameObject tranformBtn;
    public GameObject layerBtn;
    public GameObject manipulationBtn;
    public GameObject quickAccessBtn;

    /// <summary>
    /// Checkboxes that mirror each setting's Visible flag. They are updated without raising their
    /// change notification.
    /// </summary>
    public DrasavoCheckbox selectVisibleBtn;
    public DrasavoCheckbox deleteVisibleBtn;
    public DrasavoCheckbox hideVisibleBtn;
    public DrasavoCheckbox lockVisibleBtn;
    public DrasavoCheckbox groupVisibleBtn;
    public DrasavoCheckbox tranformVisibleBtn;
    public DrasavoCheckbox layerVisibleBtn;
    public DrasavoCheckbox manipulationVisibleBtn;
    public DrasavoCheckbox quickAccessVisibleBtn;

    /// <summary>
    /// The buttons of the quick-access menu itself. They are reordered, shown or hidden, and given
    /// the setting's colour.
    /// </summary>
    public GameObject quickAccessselectBtn;
    public GameObject quickAccessdeleteBtn;
    public GameObject quickAccesshideBtn;
    public GameObject quickAccesslockBtn;
    public GameObject quickAccessgroupBtn;
    public GameObject quickAccesstranformBtn;
    public GameObject quickAccesslayerBtn;
    public GameObject quickAccessmanipulationBtn;
    public GameObject quickAccessquickAccessBtn;

    /// <summary>
    /// Settings keyed by position, so GetEntryForValue(i) returns the setting placed at position i.
    /// </summary>
    private KVPOrderedList<QuickAccessMenuButtonSetting> menuPositions;
    /// <summary>
    /// Filled by SetupDictionary: the setting name maps to the panel row, and "QA" plus the name
    /// maps to the menu button.
    /// </summary>
    private Dictionary<string,GameObject> menuObjects;

    /// <summary>
    /// Read by the colour prompt's callback when the prompt completes, not when it opens.
    /// </summary>
    private string settingBeingEdited;

    private void Awake()
    {
        // Starts empty, because InitializeQuickAccessFile appends to whatever this list already
        // holds.
        menuPositions = new KVPOrderedList< QuickAccessMenuButtonSetting >();

        // With no saved file, the defaults are built and written at once, so the next launch takes
        // the load branch.
        if (!FilesManager.FileExists(FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile"))
        {
            InitializeQuickAccessFile();
        } else {
            object loaded = FilesManager.LoadFile(FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
            if (loaded.GetType() == typeof(KVPOrderedList<string>)){
                //Previous file version - colours are not being set properly despite the KVPOrderedList being valid
                FilesManager.DeleteFile(FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
                // menuPositions is still the empty list from the start of Awake, so the defaults
                // go into an empty list.
                InitializeQuickAccessFile();
            } else {
                menuPositions = loaded as KVPOrderedList< QuickAccessMenuButtonSetting >;
                if (!menuPositions.GetEntryForValue(0).ColourSet) { //This is how we know if we have loaded an old version of the quick access file. The old version still loads but has bad data in certain points along the way
                    // Reset before re-initialising. Otherwise the nine defaults would be appended
                    // after the nine loaded entries.
                    menuPositions = new KVPOrderedList< QuickAccessMenuButtonSetting >();
                    FilesManager.DeleteFile(FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
                    InitializeQuickAccessFile();
                }
            }
        }

        // Runs on loaded and freshly built lists alike.
        CheckMissingContent();

        // Must run before ReorderButtons, which looks up every setting name in menuObjects.
        SetupDictionary();
        ReorderButtons();
    }

    /// <summary>
    /// Appends the nine default settings, all visible and each with its own colour, then saves.
    /// These names must match the dictionary keys in SetupDictionary and the cases in
    /// SetButtonVisibleState.
    /// </summary>
    private void InitializeQuickAccessFile()
    {
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Select", true, new Color32(255,204,255,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Delete", true, new Color32(255,153,153,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Hide", true, new Color32(153,204,255,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Lock", true, new Color32(255,102,102,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Group", true, new Color32(204,255,204,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Transform", true, new Color32(255,153,255,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Layer", true, new Color32(153,255,153,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Manipulation", true, new Color32(255,255,153,255)));
        menuPositions.AddEntry(new QuickAccessMenuButtonSetting("Shortcut", true, new Color32(204,204,204,255)));

        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// Removes a "Blocking" entry from the list if one is present. A freshly built setting is
    /// passed in, so whether it matches depends on how QuickAccessMenuButtonSetting entries
    /// compare.
    /// </summary>
    private void CheckMissingContent()
    {
        if (menuPositions.Contains(new QuickAccessMenuButtonSetting("Blocking", false, Color.white)))
        {
            menuPositions.RemoveEntry(new QuickAccessMenuButtonSetting("Blocking", false, Color.white));
        }
    }

    /// <summary>
    /// Builds a new dictionary each time, because Dictionary.Add throws on a key that is already
    /// present. Every setting name needs both its plain key and its "QA" key, or ReorderButtons
    /// fails the lookup.
    /// </summary>
    private void SetupDictionary()
    {
        menuObjects = new Dictionary<string, GameObject>();
        menuObjects.Add("Select",selectBtn);
        menuObjects.Add("Delete",deleteBtn);
        menuObjects.Add("Hide",hideBtn);
        menuObjects.Add("Lock",lockBtn);
        menuObjects.Add("Group",groupBtn);
        menuObjects.Add("Transform",tranformBtn);
        menuObjects.Add("Layer",layerBtn);
        menuObjects.Add("Manipulation",manipulationBtn);
        menuObjects.Add("Shortcut",quickAccessBtn);

        menuObjects.Add("QASelect",quickAccessselectBtn);
        menuObjects.Add("QADelete",quickAccessdeleteBtn);
        menuObjects.Add("QAHide",quickAccesshideBtn);
        menuObjects.Add("QALock",quickAccesslockBtn);
        menuObjects.Add("QAGroup",quickAccessgroupBtn);
        menuObjects.Add("QATransform",quickAccesstranformBtn);
        menuObjects.Add("QALayer",quickAccesslayerBtn);
        menuObjects.Add("QAManipulation",quickAccessmanipulationBtn);
        menuObjects.Add("QAShortcut",quickAccessquickAccessBtn);
    }

    /// <summary>
    /// Scans the settings in order and returns the first one whose Name equals btn exactly, or null
    /// if none matches.
    /// </summary>
    public QuickAccessMenuButtonSetting SettingForName(string btn)
    {
        QuickAccessMenuButtonSetting setting = null;
        
        foreach (KVPOrderedList< QuickAccessMenuButtonSetting >.KVPEntry<QuickAccessMenuButtonSetting> item in menuPositions.Ordered)
        {
            if (item.Value.Name == btn)
            {
                setting = item.Value;
                break;
            }
        }
        
        return setting;
    }

    /// <summary>
    /// Valid positions run from 0 to 8, the range ReorderButtons walks.
    /// </summary>
    public QuickAccessMenuButtonSetting SettingForOrder(int order)
    {
        return menuPositions.GetEntryForValue(order);
    }

    /// <summary>
    /// Walks positions 0 to 8 and moves both buttons of each setting to sibling index i. Because
    /// the indices are placed in increasing order, both lists end up in saved order. For example,
    /// if "Lock" is at position 0, its row and its menu button become the first children. This
    /// assumes all nine positions are filled.
    /// </summary>
    private void ReorderButtons()
    {
        for (int i = 0; i < 9; i++)
        {
            QuickAccessMenuButtonSetting setting = menuPositions.GetEntryForValue(i);
            menuObjects[setting.Name].transform.SetSiblingIndex(i);
            menuObjects["QA" + setting.Name].transform.SetSiblingIndex(i);
            // Only the menu button is hidden. The panel row stays visible so the setting can be
            // switched back on.
            menuObjects["QA" + setting.Name].SetActive(setting.Visible);
            // The true argument includes inactive children, so hidden buttons still get the colour
            // and show it when re-enabled.
            foreach (DrasavoImageButton item in menuObjects["QA" + setting.Name].transform.GetComponentsInChildren<DrasavoImageButton>(true))
            {
                item.SetDefaultColour(setting.Colour);
            }
            SetButtonVisibleState(setting.Name);
        }
    }

    /// <summary>
    /// Sets the checkbox without raising its change notification, so a layout refresh does not feed
    /// back into the visibility setters. RefreshButton then redraws it. An unknown name falls
    /// through and changes nothing.
    /// </summary>
    private void SetButtonVisibleState(string btn)
    {
        QuickAccessMenuButtonSetting setting = SettingForName(btn);
        if (setting == null)
        {
            return;
        }
        switch (btn)
        {
            case "Select":
                selectVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                selectVisibleBtn.RefreshButton();
                break;
            case "Delete":
                deleteVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                deleteVisibleBtn.RefreshButton();
                break;
            case "Hide":
                hideVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                hideVisibleBtn.RefreshButton();
                break;
            case "Lock":
                lockVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                lockVisibleBtn.RefreshButton();
                break;
            case "Group":
                groupVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                groupVisibleBtn.RefreshButton();
                break;
            case "Transform":
                tranformVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                tranformVisibleBtn.RefreshButton();
                break;
            case "Layer":
                layerVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                layerVisibleBtn.RefreshButton();
                break;
            case "Manipulation":
                manipulationVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                manipulationVisibleBtn.RefreshButton();
                break;
            case "Shortcut":
                quickAccessVisibleBtn.SetIsOnWithoutNotify(setting.Visible);
                quickAccessVisibleBtn.RefreshButton();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Moves the setting one position earlier, clamped to 0–8. For example, order 0 gives −1, which
    /// clamps back to 0, so the first button stays put. The layout is then reapplied and the list
    /// saved.
    /// </summary>
    public void MoveButtonUp(string btn)
    {
        //get current button setting
        QuickAccessMenuButtonSetting setting = SettingForName(btn);
        if (setting == null)
        {
            return;
        }
        menuPositions.SetNewOrder(setting,Mathf.Clamp(menuPositions.GetKVPForEntry(setting).Order - 1,0,8));
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// Same as MoveButtonUp in the other direction. Order 8 plus 1 clamps to 8, so the last button
    /// stays last.
    /// </summary>
    public void MoveButtonDown(string btn)
    {
        //get current button setting
        QuickAccessMenuButtonSetting setting = SettingForName(btn);
        if (setting == null)
        {
            return;
        }
        menuPositions.SetNewOrder(setting,Mathf.Clamp(menuPositions.GetKVPForEntry(setting).Order + 1,0,8));
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// Flips the stored flag. ReorderButtons then shows or hides the menu button and updates the
    /// checkbox to match.
    /// </summary>
    public void ToggleButtonVisible(string btn)
    {
        QuickAccessMenuButtonSetting setting = SettingForName(btn);
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(!setting.Visible);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// This setter and the eight that follow differ only in the fixed setting name they look up.
    /// Each sets the flag, reapplies the layout and saves.
    /// </summary>
    public void SetSelectVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Select");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetDeleteVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Delete");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// Targets the setting named "Hide".
    /// </summary>
    public void SetHiddenVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Hide");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetLockVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Lock");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetGroupVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Group");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetTransformVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Transform");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetLayerVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Layer");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetManipulationVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Manipulation");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    public void SetShortcutVisible(bool val)
    {
        QuickAccessMenuButtonSetting setting = SettingForName("Shortcut");
        if (setting == null)
        {
            return;
        }

        setting.SetVisible(val);
        ReorderButtons();
        FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
    }

    /// <summary>
    /// The name is stored in a field because the callback reads settingBeingEdited when the colour
    /// is picked. If another edit starts before then, the newer name is the one recoloured. The
    /// current colour is passed for both of the prompt's colour arguments.
    /// </summary>
    public void EditSettingColour(string setting)
    {
        settingBeingEdited = setting;
        PromptManager.ColourPrompt(gameObject, c =>
        {
            SettingForName(settingBeingEdited).SetColour(c);
            ReorderButtons();
            FilesManager.SaveFile(menuPositions, FilePathLocation.ReturnMiscPath() + "QuickAccess.rwfile");
        }, SettingForName(setting).Colour, SettingForName(setting).Colour);
    }
}
