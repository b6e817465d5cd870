/*
 * Builds note presets for content-link placement and stores the chosen one in
 * MapPlacementOptions.contentLinkPreset. On enable, every .rwnp file in the note presets folder
 * becomes an option in the contentLinkType dropdown. A parallel notePresets list is kept in step
 * so that a dropdown index picks the matching preset. Generic item, weapon, armour and token
 * presets are built in code instead. Each is a category with an icon field, text fields and a stat
 * collection, wrapped in a DrasavoNoteUpgrade. The dropdown callbacks pass their selected index to
 * these builders.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ContentLinkPlacementPanel : MonoBehaviour
{
    public DrasavoDropdown contentLinkType, genericItemDropdown, genericTokenDropdown;

    /// <summary>
    /// Holds the presets in the same order as the dropdown options, so notePresets[i] matches
    /// option i; it is rebuilt on every enable.
    /// </summary>
    List<DrasavoNoteUpgrade> notePresets;
    /// <summary>
    /// True when no preset files were found; the dropdown then holds one placeholder option that
    /// has no entry in notePresets.
    /// </summary>
    bool noCustom;

    void OnEnable()
    {
        PopulatePresetDropdown();
    }

    void PopulatePresetDropdown()
    {
        notePresets = new List<DrasavoNoteUpgrade>();
        noCustom = false;

        List<TMP_Dropdown.OptionData> ddValues = new List<TMP_Dropdown.OptionData>();
        
        // Add the presets
        if(FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp").Count == 0)
        {
            // With no .rwnp files the placeholder is the only option, and ContentTypeSelected
            // treats any pick as no placement.
            noCustom = true;
            ddValues.Add(new TMP_Dropdown.OptionData("NO CUSTOM PRESETS"));
        }
        else
        {
            foreach(string filepath in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
            { 
                // Each file loads as a ContentItem whose Content may be a bare category or a full
                // note, and the option label comes from whichever it is.
                ContentItem notePreset = DrasavoLibraryUpgrade.GetContentForFilepath(filepath);
                TMP_Dropdown.OptionData thisValue;
                // Check if this preset is a category - because it probably will be
                if(notePreset.Content is DrasavoNoteFieldCategory)
                {
                    thisValue = new TMP_Dropdown.OptionData((notePreset.As<DrasavoNoteFieldCategory>()).Name);
                }
                else
                {
                    thisValue = new TMP_Dropdown.OptionData((notePreset.As<DrasavoNoteUpgrade>()).Name);
                }
                ddValues.Add(thisValue);

                // Make sure any category presets get wrapped into a note, then be used to set the correct placement. Otherwise the dialog appearance properties do not get applied
                if(notePreset.Content is DrasavoNoteFieldCategory)
                {
                    // A bare category is wrapped in a note with an empty name and swapped into the
                    // item, so the As<DrasavoNoteUpgrade> read below gets a note in both cases.
                    DrasavoNoteUpgrade wrapper = new DrasavoNoteUpgrade("", notePreset.As<DrasavoNoteFieldCategory>());
                    notePreset.OverrideContent(wrapper);
                }               

                notePresets.Add(notePreset.As<DrasavoNoteUpgrade>());
            }
        }
        // Replaces all options at once, and RefreshShownValue updates the visible label to match
        // the new list.
        contentLinkType.options = ddValues;
        contentLinkType.RefreshShownValue();
    }

    public void GenericCustomSelected()
    {
        // Re-applies the dropdown's current index as the selected preset.
        ContentTypeSelected(contentLinkType.value);
    }

    // Tools for placing generic items and tokens
    public void EmptyTokenPreset()
    {
        // The empty token is a category holding only an icon field, wrapped in a note named "Empty
        // token".
        DrasavoNoteFieldCategory noteToMake = new DrasavoNoteFieldCategory("Empty Token");

        noteToMake.AddIconField(-1);

        MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Empty token", noteToMake);
    }

    public void GenericItemSelected()
    {
        GenericItemSelected(genericItemDropdown.value);
    }
    /// <summary>
    /// Maps the generic item dropdown index to a builder: 0 is item, 1 is weapon and 2 is armour.
    /// Any other index leaves the current preset unchanged.
    /// </summary>
    public void GenericItemSelected(int val)
    {
        switch(val)
        {
            case 0:
                GenericItemPreset();
                break;
            case 1:
                GenericWeaponPreset();
                break;
            case 2:
                GenericArmourPreset();
                break;
        }
    }

    /// <summary>
    /// Each generic item builder makes a category with an icon field and an Item Description text
    /// field, then adds a stat collection. All three use "Generic Item" for the category and the
    /// note, so they differ only in their fields.
    /// </summary>
    public void GenericItemPreset()
    {
        DrasavoNoteFieldCategory noteToMake = new DrasavoNoteFieldCategory("Generic Item");

        noteToMake.AddIconField(-1);
        noteToMake.AddNoteField(new DrasavoNoteFieldText("Item Description"));

        DrasavoNoteFieldStatCollection stats = new DrasavoNoteFieldStatCollection("Properties");
        stats.AddStatBlock("Price", DrasavoNoteFieldStat.StatFieldType.Single);
        noteToMake.AddNoteField(stats);

        MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Generic Item", noteToMake);
    }

    public void GenericWeaponPreset()
    {
        DrasavoNoteFieldCategory noteToMake = new DrasavoNoteFieldCategory("Generic Item");

        noteToMake.AddIconField(-1);
        noteToMake.AddNoteField(new DrasavoNoteFieldText("Item Description"));

        DrasavoNoteFieldStatCollection stats = new DrasavoNoteFieldStatCollection("Stats");
        stats.AddStatBlock("Hit mod.", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("Damage", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("Weight", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("Price", DrasavoNoteFieldStat.StatFieldType.Single);

        // Weapon and armour also add an Item properties text field, added before the stats
        // collection.
        noteToMake.AddTextField("Item properties");
        noteToMake.AddNoteField(stats);

        MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Generic Item", noteToMake);
    }

    public void GenericArmourPreset()
    {
        DrasavoNoteFieldCategory noteToMake = new DrasavoNoteFieldCategory("Generic Item");

        noteToMake.AddIconField(-1);
        noteToMake.AddNoteField(new DrasavoNoteFieldText("Item Description"));

        DrasavoNoteFieldStatCollection stats = new DrasavoNoteFieldStatCollection("Stats");
        stats.AddStatBlock("Defence", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("Weight", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("Price", DrasavoNoteFieldStat.StatFieldType.Single);

        noteToMake.AddTextField("Item properties");
        noteToMake.AddNoteField(stats);

        MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Generic Item", noteToMake);
    }

    public void GenericTokenSelected()
    {
        SystemTokenSelected(genericTokenDropdown.value);
    }

    // One of these types of placements is selected, and hence we set the dropdown options accordingly
    public void ContentTypeSelected(int val)
    {
        // With only the placeholder listed, notePresets is empty and there is nothing to index, so
        // the placement type is reset to None instead.
        if(noCustom)
        {
            MapOptions.SetPlacementType(MapOptions.PlacementType.None);
            return;
        }

        // val is a dropdown index and must be below notePresets.Count, which holds while the
        // options come from PopulatePresetDropdown.
        MapPlacementOptions.contentLinkPreset = notePresets[val];
    }

    public void SystemTokenSelected(int val)
    {
        // Only index 0 is handled; other indices leave contentLinkPreset as it was.
        switch(val)
        {
            case 0:
                GenericSystemToken();
                break;
        }
    }

    public void GenericSystemToken()
    {
        DrasavoNoteFieldCategory noteToMake = new DrasavoNoteFieldCategory("Generic Token");

        noteToMake.AddIconField(-1);
        noteToMake.AddTextField("Race");
        noteToMake.AddTextField("Class");

        DrasavoNoteFieldStatCollection stats = new DrasavoNoteFieldStatCollection("Stats");
        // HP is a MinMax stat while the others are Single, and the third stat block has an empty
        // label.
        stats.AddStatBlock("HP", DrasavoNoteFieldStat.StatFieldType.MinMax);
        stats.AddStatBlock("Armour", DrasavoNoteFieldStat.StatFieldType.Single);
        stats.AddStatBlock("", DrasavoNoteFieldStat.StatFieldType.Single);

        noteToMake.AddNoteField(new DrasavoNoteFieldText("Description"));
        noteToMake.AddNoteField(stats);

        MapPlacementOptions.contentLinkPreset = new DrasavoNoteUpgrade("Generic token", noteToMake);
    }
}
