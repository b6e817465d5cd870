/*
 * Builds the right-click menu for one field inside a note: copy and paste, nested submenus for
 * inserting any kind of field above or below it, removal, and single-step moves. It keeps no
 * state, so everything comes from the menu, the clicked field, its parent category and the owning
 * note passed in. Each action is a command string plus a ContentItem payload handed to
 * RightClickMenu2, so whatever reacts to a click must recognise these exact strings. The note's
 * existing fields decide which one-per-note entries are live and which are shown greyed out with a
 * reason.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NoteRightClickFieldOptions : MonoBehaviour
{
    /// <summary>
    /// Static, so a menu can be filled without an instance of this component. Entries are
    /// registered in this order: copy and paste, a divider, the two add submenus, remove, another
    /// divider, then the two moves.
    /// </summary>
    public static void SetRightClickValues(RightClickMenu2 rc, DrasavoNoteField myField, DrasavoNoteFieldCategory parentCategory, DrasavoNoteUpgrade myNote)
    {
        // Copy is always offered. Its payload is the clicked field alone, unlike the add, remove
        // and move actions below, which all carry a two-item list.
        rc.SetCustomButton("Copy Field", new RightClickProperty("copynotefield", new ContentItem("", myField)));
        
        // Paste Field inserts the copied field and is offered only when something has been copied
        // and the clicked field is not a DrasavoNoteFieldStat. Its tooltip names the copied field.
        if(CopyPasteManager.PasteField() != null && myField.GetType() != typeof(DrasavoNoteFieldStat)) rc.SetCustomButton("Paste Field", new RightClickProperty("pastenotefieldhere", new ContentItem("", CopyPasteManager.PasteField()), "Paste field: " + CopyPasteManager.PasteField().Name));
        // Properties can be pasted only when the runtime types match exactly; GetType equality
        // means a subclass does not count. Example: with a stat field copied and a stat field
        // clicked, this entry appears while Paste Field above stays hidden.
        if(CopyPasteManager.PasteField() != null && myField.GetType() == CopyPasteManager.PasteField().GetType())
            rc.SetCustomButton("Paste Field properties", new RightClickProperty("pastenotefieldproperties", new ContentItem("", CopyPasteManager.PasteField()), "Copy the properties of the copied field to this field"));

        // The divider separates clipboard actions from structural edits.
        rc.AddDivider();
        // A path registered with a null property serves as a submenu header, and its children
        // extend the path with '|' segments. Headers are registered before their children, here
        // and in the Stat Blocks group below.
        rc.SetCustomButton("Add Field Above", null);
        // Every add, remove and move payload is the list {clicked field, parent category}, in that
        // order. The command string alone tells above from below and which field type to create.
        rc.SetCustomButton("Add Field Above|Folder", new RightClickProperty("add category field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Horizontal Line", new RightClickProperty("add horizontal line above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Media", new RightClickProperty("add media field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Rollable Table", new RightClickProperty("add rollable table field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Properties", null);
        // Size, Vision, Controllable, Listener and the icon field are limited to one per note. If
        // myNote.Fields reports that type already exists, the entry stays in the menu but becomes
        // non-interactive with an explanation instead of disappearing.
        if(!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldSize)))
            rc.SetCustomButton("Add Field Above|Properties|Size", new RightClickProperty("add size field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Above|Properties|Size", new RightClickProperty("", "This note already has a size field"));
        rc.SetCustomButton("Add Field Above|Stat Blocks", null);
        rc.SetCustomButton("Add Field Above|Stat Blocks|Generic", null);
        rc.SetCustomButton("Add Field Above|Stat Blocks|5e", null);
        rc.SetCustomButton("Add Field Above|Stat Blocks|5.5e", null);
        // Stat block commands differ only in their ruleset tag: no tag for Generic, '5e' for the
        // 5e group, and '5e2024' for the entries listed under 5.5e.
        rc.SetCustomButton("Add Field Above|Stat Blocks|Generic|Stat Block", new RightClickProperty("add statblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5e|Stat Block", new RightClickProperty("add 5estatblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5e|Item Block", new RightClickProperty("add 5eitemblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5e|Spell Block", new RightClickProperty("add 5espellblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5.5e|Stat Block", new RightClickProperty("add 5e2024statblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5.5e|Item Block", new RightClickProperty("add 5e2024itemblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Stat Blocks|5.5e|Spell Block", new RightClickProperty("add 5e2024spellblock field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Above|Text", new RightClickProperty("add text field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        // The icon entry sits directly under Add Field Above rather than under Properties, but it
        // follows the same one-per-note rule.
        if(!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon)))
            rc.SetCustomButton("Add Field Above|Token Image / Icon", new RightClickProperty("add icon field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Above|Token Image / Icon", new RightClickProperty("", "This note already has an icon field"));
        // Vision, Controllable and Listener go under the Properties header created earlier, after
        // Size.
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldVision)))
            rc.SetCustomButton("Add Field Above|Properties|Vision", new RightClickProperty("add vision field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Above|Properties|Vision", new RightClickProperty("", "This note already has a vision field"));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)))
            rc.SetCustomButton("Add Field Above|Properties|Controllable", new RightClickProperty("add controllable field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Above|Properties|Controllable", new RightClickProperty("", "This note already has a Controllable field"));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldListener)))
            rc.SetCustomButton("Add Field Above|Properties|Listener", new RightClickProperty("add listener field above", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Above|Properties|Listener", new RightClickProperty("", "This note already has a Listener field"));

        // Mirrors the Add Field Above block entry for entry. Only the menu root and the trailing
        // 'above'/'below' word of each command differ, so a new field type must be added to both
        // blocks to keep them in step.
        rc.SetCustomButton("Add Field Below", null);
        rc.SetCustomButton("Add Field Below|Folder", new RightClickProperty("add category field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Horizontal Line", new RightClickProperty("add horizontal line below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Media", new RightClickProperty("add media field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Rollable Table", new RightClickProperty("add rollable table field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Properties", null);
        // Same one-per-note check as in the Above block. Both blocks read myNote.Fields at the
        // same moment, so their enabled and greyed entries match.
        if(!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldSize)))
            rc.SetCustomButton("Add Field Below|Properties|Size", new RightClickProperty("add size field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Below|Properties|Size", new RightClickProperty("", "This note already has a size field"));
        rc.SetCustomButton("Add Field Below|Stat Blocks", null);
        rc.SetCustomButton("Add Field Below|Stat Blocks|Generic", null);
        rc.SetCustomButton("Add Field Below|Stat Blocks|5e", null);
        rc.SetCustomButton("Add Field Below|Stat Blocks|5.5e", null);
        rc.SetCustomButton("Add Field Below|Stat Blocks|Generic|Stat Block", new RightClickProperty("add statblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5e|Stat Block", new RightClickProperty("add 5estatblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5e|Item Block", new RightClickProperty("add 5eitemblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5e|Spell Block", new RightClickProperty("add 5espellblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5.5e|Stat Block", new RightClickProperty("add 5e2024statblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5.5e|Item Block", new RightClickProperty("add 5e2024itemblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Stat Blocks|5.5e|Spell Block", new RightClickProperty("add 5e2024spellblock field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.SetCustomButton("Add Field Below|Text", new RightClickProperty("add text field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon)))
            rc.SetCustomButton("Add Field Below|Token Image / Icon", new RightClickProperty("add icon field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Below|Token Image / Icon", new RightClickProperty("", "This note already has an icon field"));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldVision)))
            rc.SetCustomButton("Add Field Below|Properties|Vision", new RightClickProperty("add vision field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Below|Properties|Vision", new RightClickProperty("", "This note already has a vision field"));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldControllable)))
            rc.SetCustomButton("Add Field Below|Properties|Controllable", new RightClickProperty("add controllable field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Below|Properties|Controllable", new RightClickProperty("", "This note already has a Controllable field"));
        if (!myNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldListener)))
            rc.SetCustomButton("Add Field Below|Properties|Listener", new RightClickProperty("add listener field below", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        else
            rc.SetNonInteractiveButton("Add Field Below|Properties|Listener", new RightClickProperty("", "This note already has a Listener field"));

        // Remove carries the same field-and-category pair as the add actions.
        rc.SetCustomButton("Remove Field", new RightClickProperty("remove note field", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory })));
        rc.AddDivider();
        // Move Up and Move Down each pass two extra arguments, an empty string and true, which no
        // other entry in this menu supplies.
        rc.SetCustomButton("Move Up One", new RightClickProperty("move note field up", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory }),"",true));
        rc.SetCustomButton("Move Down One", new RightClickProperty("move note field down", new ContentItem("", new List<DrasavoNoteField>() { myField, parentCategory }),"",true));
    }
}
