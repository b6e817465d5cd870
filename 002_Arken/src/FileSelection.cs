/*
 * Keeps the set of selected file-browser icons in one static list shared by every FileSelection,
 * and applies bulk commands to that set. Icons report clicks through IconSelected, which clears
 * everything when the click lands in a different group, selects a sibling range on shift, toggles
 * on ctrl and otherwise replaces the selection. Start resets the static state and subscribes the
 * handlers; commands arrive as strings from hotkeys or the right-click menu and are routed by
 * ProcessCommand. Most bulk edits check only the first selected item for ArkenTileMeta content,
 * then change Variations[0] of each item and save it through FilesManager. Deletion takes two
 * steps: DeleteSelectedContent fills contentToDelete and asks for confirmation, and ConfirmDelete
 * then removes the files.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;

public class FileSelection : MonoBehaviour
{
    /// <summary>
    /// Returns the live list, not a copy, so callers see later changes. DeselectAll swaps in a new
    /// list, so a reference fetched earlier keeps the old contents.
    /// </summary>
    public static List<MultiSelectable> SelectedContent {
        get {
            return selectedicons;
        }
    }
    /// <summary>
    /// Static, so every FileSelection shares it. It stays null until Start assigns it, and the
    /// static methods below read it without a null check.
    /// </summary>
    static List<MultiSelectable> selectedicons;
    /// <summary>
    /// Sibling index, under the parent transform, of the last clicked icon. It is the anchor for
    /// shift-range selection, and -1 means no anchor is set.
    /// </summary>
    static int lastSelectedSiblingIndex;
    /// <summary>
    /// Group of the last clicked icon. A click on an icon whose Group differs clears the whole
    /// selection. FullDeselect sets it to an empty string; before any selection it is null.
    /// </summary>
    static string lastSelectedGroup;

    /// <summary>
    /// Holds the items chosen by DeleteSelectedContent until the yes/no prompt calls back into
    /// ConfirmDelete.
    /// </summary>
    private List<MultiSelectable> contentToDelete;

    /// <summary>
    /// Resets the shared selection state, then hooks the cancel, right-click, delete and hotkey
    /// handlers. The list is created before the subscriptions, so no handler can see it null.
    /// </summary>
    void Start()
    {
        lastSelectedSiblingIndex = -1;

        selectedicons = new List<MultiSelectable>();

        InputManager.OnCancel += FullDeselect;
        InputManager.OnRightClickDown += FullDeselectRightMouseTest;
        InputManager.OnDelete += DeleteSelectedContent;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        InputManager.OnHotkeyPressed += ProcessCommand;
    }

    /// <summary>
    /// Only delete and restore are handled here. Every other menu command goes to ProcessCommand,
    /// so menu entries and hotkeys share the same command strings.
    /// </summary>
    void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "deleteselected")
        {
            DeleteSelectedContent();
            return;
        }
        if (p.Command == "restore selected content")
        {
            RestoreSelectedContent();
            return;
        }
        ProcessCommand(p.Command);
    }

    /// <summary>
    /// Returns while a text box has focus, so keystrokes typed into a field do not fire commands. A
    /// command runs only on an exact string match; unknown strings reach the default case and do
    /// nothing.
    /// </summary>
    void ProcessCommand(string cmd)
    {
        if (TextBoxActive.isInTextbox)
        {
            return;
        }

        switch (cmd)
        {
            case ("Set default placement: Object"):
                ChangeDefaultPlacementSelectedContent(MapOptions.ObjectPlacementType.Object);
                break;
            case ("Set default placement: Line"):
                ChangeDefaultPlacementSelectedContent(MapOptions.ObjectPlacementType.Line);
                break;
            case ("Set default placement: Tile"):
                ChangeDefaultPlacementSelectedContent(MapOptions.ObjectPlacementType.Tile);
                break;
            case ("Set default placement: Token"):
                // The Token entry maps to the ContentLink placement type, not to a value named
                // Token.
                ChangeDefaultPlacementSelectedContent(MapOptions.ObjectPlacementType.ContentLink);
                break;
            case ("Set default size: DPI"):
                // The prompt passes its chosen value to SetDefaultSizeDPI.
                PromptManager.SliderPromptBorderless("Set the DPI of the selected assets", SetDefaultSizeDPI, 1, 600, 256, 1);
                break;
            case ("Set default size: Multiplier"):
                // The typed text goes to SetDefaultSizeMultiplier, which parses it. Text that does
                // not parse changes nothing.
                PromptManager.InputPrompt("Set the default scale of the selected assets", SetDefaultSizeMultiplier, "1", TMPro.TMP_InputField.ContentType.DecimalNumber);
                break;
            case ("Set default size: Squares Horizontal"):
                PromptManager.InputPrompt("Set the number of horizontal squares\nof the selected assets", SetDefaultSizeSquares, "1", TMPro.TMP_InputField.ContentType.DecimalNumber);
                break;
            case ("Set default lighting: On"):
                ChangeDefaultLighting(true);
                break;
            case ("Set default lighting: Off"):
                ChangeDefaultLighting(false);
                break;
            case ("Set default light blocking: On"):
                ChangeDefaultLightBlocking(true);    
                break;
            case ("Set default light blocking: Off"):
                ChangeDefaultLightBlocking(false);    
                break;
            case ("Set default drop shadow: On"):
                ChangeDefaultDropShadow(true); 
                break;
            case ("Set default drop shadow: Off"):
                ChangeDefaultDropShadow(false); 
                break;
            case ("Set default map layer: Terrain"):
                ChangeDefaultTerrainLayer(true);
                break;
            case ("Set default map layer: Object"):
                ChangeDefaultTerrainLayer(false);
                break;
            case ("Set default destroy after play: true"):
                ChangeDefaultDestroyOnPlay(true);
                break;
            case ("Set default destroy after play: false"):
                ChangeDefaultDestroyOnPlay(false);
                break;
            case ("Set default animation thumbnail frame"):
                // The slider value reaches ChangeDefaultAnimationThumbnail as a float and is
                // floored there.
                PromptManager.SliderPrompt("Set the frame % of the animation thumbnail", ChangeDefaultAnimationThumbnail, 0, 100, 0);
                break;
            // Rename needs exactly one selected item. With zero or several items, a short message
            // is shown and nothing is renamed.
            case ("Rename"):
                if (selectedicons == null) return;
                if (selectedicons.Count == 0) 
                {
                    PromptManager.TempPrompt("No content selected to rename!", 1); return;
                }
                if (selectedicons.Count > 1) 
                {
                    PromptManager.TempPrompt("Only one item can be renamed at once!", 1); return;
                }

                //FolderType
                var folderbutton = selectedicons[0].GetComponent<ArkenFolderIconButton>();
                // Folder icons are recognised by an ArkenFolderIconButton component. A folder that
                // is not Editable returns here silently and never reaches the content rename
                // below.
                if (folderbutton != null)
                {
                    if (folderbutton.Editable)
                    {
                        FilesManager.RenameFolder(selectedicons[0].GetFullFilePathOfSelectedContent);
                    }
                    return;
                }

                // A content item is renamed only when FilesManager.GetContentCreator returns an
                // empty string for it; otherwise the command does nothing.
                if (FilesManager.GetContentCreator(selectedicons[0].GetContentItemOfSelectedContent.Content) == "")
                {
                    FilesManager.Rename(selectedicons[0].GetContentItemOfSelectedContent);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Asks to delete only items whose path starts with the pack path; other selected items are
    /// skipped without notice. An item with a null or empty path aborts the whole call before any
    /// prompt.
    /// </summary>
    void DeleteSelectedContent()
    {
        if (TextBoxActive.isInTextbox)
        {
            return;
        }

        if (selectedicons.Count > 0)
        {
            contentToDelete = new List<MultiSelectable>();

            foreach (var item in selectedicons)
            {                
                Debug.Log("Item to delete: " + item.GetFullFilePathOfSelectedContent);

                if (String.IsNullOrEmpty(item.GetFullFilePathOfSelectedContent))
                {
                    return;
                }

                // Example: with 5 icons selected and 3 of them under the pack path, the prompt
                // reads "these 3 items" and only those 3 go to ConfirmDelete.
                if (item.GetFullFilePathOfSelectedContent.StartsWith(FilePathLocation.ReturnPackPath())) 
                {
                    contentToDelete.Add(item);
                }
            }

            if (contentToDelete.Count > 0)
            {
                if (contentToDelete[0].GetFullFilePathOfSelectedContent == null)
                {
                    return;
                }
                PromptManager.YesNoPrompt("Are you sure you want to delete these " + contentToDelete.Count.ToString() + " items?", ConfirmDelete);
            }
        }
    }

    /// <summary>
    /// Restores immediately, with no confirmation, every selected path under the deleted-files
    /// location. As in delete, one item with an empty path aborts the whole call.
    /// </summary>
    void RestoreSelectedContent()
    {
        if (TextBoxActive.isInTextbox)
        {
            return;
        }

        if (selectedicons.Count > 0)
        {
            List<string> restoreList = new List<string>();

            foreach (var item in selectedicons)
            {                
                Debug.Log("Item to restore: " + item.GetFullFilePathOfSelectedContent);

                if (String.IsNullOrEmpty(item.GetFullFilePathOfSelectedContent))
                {
                    return;
                }
                if (item.GetFullFilePathOfSelectedContent.StartsWith(FilePathLocation.deletePath)) 
                {
                    restoreList.Add(item.GetFullFilePathOfSelectedContent);
                }
            }

            if (restoreList.Count > 0)
            {
                foreach (var path in restoreList)
                {
                    FilesManager.RestoreFile(path);
                }
            }
        }
    }

    /// <summary>
    /// Each path is read when the user confirms, not when the prompt opened, and is removed as a
    /// directory or as a file depending on what exists there. On "no" the list is left alone until
    /// the next delete request replaces it.
    /// </summary>
    void ConfirmDelete(bool confirm){
        if (confirm)
        {
            foreach (var item in contentToDelete)
            {
                string path = item.GetFullFilePathOfSelectedContent;
                if (FilesManager.DirectoryExists(path))
                    FilesManager.DeleteDirectory(path);
                else
                    FilesManager.DeleteFile(path);
            }
            // Clears the pending list so a later confirmation cannot act on these items again.
            contentToDelete = new List<MultiSelectable>();
        }
    }

    /// <summary>
    /// The ArkenTileMeta check covers only the first item; the rest are cast with
    /// As&lt;ArkenTileMeta&gt; unchecked. Each item needs at least one variation, because these
    /// setters, unlike the size setters, do not create one. If the first item is not a tile,
    /// nothing changes and no message appears.
    /// </summary>
    void ChangeDefaultLightBlocking(bool value)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (var item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].Blocking.SetLightBlocking(value);

                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                }
            }
            else
                return;


            PromptManager.TempPrompt("Changed default light blocking of " + selectedicons.Count.ToString() + " map tiles to:\n" + value.ToString(), 1.5f);
        }
    }

    /// <summary>
    /// Same pattern as light blocking: the drop shadow flag is set on Variations[0] and each item
    /// is saved right away.
    /// </summary>
    void ChangeDefaultDropShadow(bool value)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (var item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetDropShadow(value);

                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                }
            }
            else
                return;


            PromptManager.TempPrompt("Changed default drop shadow of " + selectedicons.Count.ToString() + " map tiles to:\n" + value.ToString(), 1.5f);
        }
    }

    /// <summary>
    /// Sets the has-light flag on the default variation of every selected tile and saves each one.
    /// </summary>
    void ChangeDefaultLighting(bool value)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (var item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetHasLight(value);

                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                }
            }
            else
                return;


            PromptManager.TempPrompt("Changed default lighting state of " + selectedicons.Count.ToString() + " map tiles to:\n" + value.ToString(), 1.5f);
        }
    }

    /// <summary>
    /// true puts the tiles on the Terrain layer and false on the Object layer, which is why the
    /// message turns the bool into those words.
    /// </summary>
    void ChangeDefaultTerrainLayer(bool value)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (var item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetOnTerrainLayer(value);
                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                }
            }
            else
                return;


            PromptManager.TempPrompt("Changed default layer of " + selectedicons.Count.ToString() + " map tiles to:\n" + (value ? "Terrain" : "Object"), 1.5f);
        }
    }

    /// <summary>
    /// Video presets change through SetDestroyAfterOnePlay and Animated tiles through their
    /// animation field. Other tiles are neither changed nor saved, yet the message count still
    /// includes every selected item.
    /// </summary>
    void ChangeDefaultDestroyOnPlay(bool val)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (MultiSelectable item in selectedicons)
                {
                    //Do this for video meta
                    if (item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0] is ArkenTilePresetVideo)
                    {
                        (item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0] as ArkenTilePresetVideo).SetDestroyAfterOnePlay(val);
                        FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                    }
                    else if (item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].Category == ArkenTileUpgrade.TileCategory.Animated)
                    {
                        item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].Animation._destroyAfterOnePlay = val;
                        FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                    }
                }
            }
            else
            {
                return;
            }

            // Keeps the two menu checkmarks opposite each other so they show the value just
            // applied.
            RightClickButton2.SetCheckmarkState("Set default destroy after play: true", val);
            RightClickButton2.SetCheckmarkState("Set default destroy after play: false", !val);

            PromptManager.TempPrompt("Destroy on play setting of " + selectedicons.Count.ToString() + " videos changed to:\n" + (val ? "True" : "False"), 1.5f);
        }
    }

    /// <summary>
    /// The slider percentage is floored before it is stored, so 37.9 becomes frame 37.
    /// CallUIRefresh runs after the save so the icon redraws with the new thumbnail frame. No
    /// confirmation message is shown.
    /// </summary>
    void ChangeDefaultAnimationThumbnail(float val)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (MultiSelectable item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].Animation._ghostTileFrame = Mathf.FloorToInt(val);
                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().CallUIRefresh();
                }
            }
            else
            {
                return;
            }
        }
    }

    void ChangeDefaultPlacementSelectedContent(MapOptions.ObjectPlacementType placement)
    {
        if (selectedicons.Count > 0)
        {
            if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
            {
                foreach (var item in selectedicons)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetDefaultPlacementType(placement);

                    FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
                }
            }
            else
                return;


            PromptManager.TempPrompt("Changed default placement of " + selectedicons.Count.ToString() + " map tiles to:\n" + placement.ToString(), 1.5f);
        }
    }

    /// <summary>
    /// Stores the scale as 256 divided by the DPI, so 512 DPI gives 0.5 and 128 DPI gives 2. Unlike
    /// the other setters, it shows no message afterwards.
    /// </summary>
    void SetDefaultSizeDPI(float value)
    {
        if(selectedicons.Count == 0)
            return;

        if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
        {
            foreach (var item in selectedicons)
            {
                item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetScale(256/value);
                FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
            }
        }
        else
            return;
    }

     /// <summary>
     /// Single.TryParse with no culture argument uses the current culture, so the decimal separator
     /// follows system settings. Text that does not parse returns before anything changes.
     /// </summary>
     void SetDefaultSizeMultiplier(string value)
    {
        float m;
        if(!Single.TryParse(value, out m))
            return;

        if(selectedicons.Count == 0)
            return;

        if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
        {
            foreach (var item in selectedicons)
            {
                
                // Tiles with no variations get a base preset first, so Variations[0] exists before
                // SetScale.
                if (item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations.Count == 0)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().AddVariant(new ArkenTilePresetBase(item.GetContentItemOfSelectedContent.As<ArkenTileMeta>()));
                }

                item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetScale(m); 
                FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
            }
            
            PromptManager.TempPrompt("Default size of " + selectedicons.Count.ToString() + " assets changed to: " + m.ToString(), 1);
        }
    }

    /// <summary>
    /// Turns a width in grid squares into a scale, with one square taken as 256 pixels and the
    /// asset's DPI taken as thumbnail texture width over ThumbnailScale.
    /// </summary>
    void SetDefaultSizeSquares(string val)
    {
        float sq;
        if(!Single.TryParse(val, out sq))
            return;

        if(selectedicons.Count == 0)
            return;

        if (selectedicons[0].GetContentItemOfSelectedContent.Content is ArkenTileMeta)
        {
            foreach (var item in selectedicons)
            {
                if (item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations.Count == 0)
                {
                    item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().AddVariant(new ArkenTilePresetBase(item.GetContentItemOfSelectedContent.As<ArkenTileMeta>()));
                }
                // Example: a 512-pixel-wide texture with ThumbnailScale 2 gives dpi 256; asking
                // for 3 squares gives 768 / 256, a scale of 3.
                float dpi = item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Thumbnail.GetTexture().width / item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().ThumbnailScale;
                float newsquares = sq * 256;

                item.GetContentItemOfSelectedContent.As<ArkenTileMeta>().Variations[0].SetScale(newsquares / dpi);
                FilesManager.SaveFile(item.GetContentItemOfSelectedContent);
            }
            
            PromptManager.TempPrompt("Default size of " + selectedicons.Count.ToString() + " assets changed to: " + sq.ToString(), 1);
        }
    }

    /// <summary>
    /// Clears each icon's highlight, then replaces the list. The anchor index and group are kept,
    /// so a following shift-click still has a start point.
    /// </summary>
    public static void DeselectAll() {
        foreach (var item in selectedicons) {
            item.SetSelected(false);
        }
        selectedicons = new List<MultiSelectable>();
    }

    /// <summary>
    /// Also resets the anchor and the group, so the next click starts a new selection, whatever its
    /// group.
    /// </summary>
    public static void FullDeselect() {
        DeselectAll();
        lastSelectedSiblingIndex = -1;
        lastSelectedGroup = "";
    }

    /// <summary>
    /// Runs on every right-click, but acts only when the first selected item has
    /// deselectsOnRightClick set. It raycasts the UI canvas and falls back to the map canvas when
    /// nothing is hit.
    /// </summary>
    static void FullDeselectRightMouseTest(){
        if (selectedicons.Count == 0) {
            return;
        }
        
        if (!selectedicons[0].deselectsOnRightClick) {
            return;
        }

        var raycast = new List<UnityEngine.EventSystems.RaycastResult>();
        CanvasManager.CanvasRaycaster.Raycast(InputManager.PointerData(), raycast);
        if (raycast.Count == 0){
            GameObject.FindGameObjectWithTag("MapCanvas").GetComponent<UnityEngine.UI.GraphicRaycaster>().Raycast(InputManager.PointerData(), raycast);
        }

        // A hit on any MultiSelectable in the current group keeps the selection; for example,
        // right-clicking another icon in the same folder keeps the selection for the context menu.
        // A click on empty space clears it.
        foreach (var item in raycast)
        {
            if (item.gameObject.GetComponent<MultiSelectable>() != null) {
                if (item.gameObject.GetComponent<MultiSelectable>().Group == lastSelectedGroup) {
                    return;
                }
            }
        }
        FullDeselect();
    }

    /// <summary>
    /// Removes one icon and its highlight without moving the shift anchor.
    /// </summary>
    public static void DeselectIcon(MultiSelectable s) {
        s.SetSelected(false);
        selectedicons.Remove(s);
    }

    /// <summary>
    /// Entry point for icon clicks. It first updates the group and the anchor, then chooses single,
    /// range or toggle selection from the shift and ctrl keys.
    /// </summary>
    public static void IconSelected(MultiSelectable s) {
        bool groupDifferent = false;
        if (lastSelectedGroup != s.Group) {
            FullDeselect();
            groupDifferent = true;
        }
        lastSelectedGroup = s.Group;
        // The previous anchor is clamped to 0 or above, so an unset anchor of -1 counts as index
        // 0.
        int oldSiblingIndex = Mathf.Clamp(lastSelectedSiblingIndex, 0, Int32.MaxValue);
        // The clicked icon becomes the new anchor, clamped to the parent's valid child range, so
        // each shift-click ranges from the icon clicked just before.
        lastSelectedSiblingIndex = Mathf.Clamp(s.transform.GetSiblingIndex(), 0, s.transform.parent.childCount-1);
        
        // The first click in a new group selects only that icon and sets the anchor there.
        if (groupDifferent) {
            SelectFromMultiSelect(s);
            return;
        }

        // Example: anchor 2, then a shift-click on index 5 selects 2, 3, 4 and 5, replacing the
        // selection, or adding to it when ctrl is also held. Ctrl alone toggles only the clicked
        // icon.
        if (lastSelectedSiblingIndex != oldSiblingIndex && oldSiblingIndex != -1) {
            if (InputManager.ShiftHeld) {
                if(!InputManager.CtrlHeld)
                    DeselectAll();
                
                for (int i = Mathf.Min(oldSiblingIndex, lastSelectedSiblingIndex); i <= Mathf.Max(oldSiblingIndex, lastSelectedSiblingIndex); i++) {
                    // Children without a MultiSelectable component give null, which
                    // SelectFromMultiSelect skips.
                    SelectFromMultiSelect(s.transform.parent.GetChild(i).GetComponent<MultiSelectable>());
                }
            } else if(InputManager.CtrlHeld) {
                ToggleMultiSelect(s);
            } else {
                DeselectAll();
                SelectFromMultiSelect(s);
            }
        } else {
            // Clicking the anchor icon again replaces the selection with it alone, even when ctrl
            // or shift is held.
            DeselectAll();
            SelectFromMultiSelect(s);
        }
    }

    /// <summary>
    /// Keeps the anchor on the same icon when an earlier sibling in its group is removed. Example:
    /// anchor 5, removing index 2 moves the anchor to 4. The index read is the removed icon's
    /// current position.
    /// </summary>
    public static void IconRemoved(MultiSelectable s) {
        if (s.Group != lastSelectedGroup) {
            return;
        }

        if (s.transform.GetSiblingIndex() < lastSelectedSiblingIndex) {
            lastSelectedSiblingIndex--;
        }
    }

    /// <summary>
    /// Ignores null and highlights the icon; AddToList prevents a duplicate entry.
    /// </summary>
    static void SelectFromMultiSelect(MultiSelectable s) {
        if (s == null) {
            return;
        }
        s.SetSelected(true);
        AddToList(s);
    }

    /// <summary>
    /// Keeps the list and the highlight in step: an icon not in the list is added and highlighted,
    /// otherwise it is removed and un-highlighted.
    /// </summary>
    static void ToggleMultiSelect(MultiSelectable s) {
        if (!selectedicons.Contains(s)) {
            selectedicons.Add(s);
            s.SetSelected(true);
        } else {
            selectedicons.Remove(s);
            s.SetSelected(false);
        }
    }

    /// <summary>
    /// The Contains check keeps each icon listed once, so the counts shown in messages are distinct
    /// items.
    /// </summary>
    static void AddToList(MultiSelectable s) {
        if (!selectedicons.Contains(s)) {
            selectedicons.Add(s);
        }
    }
}
