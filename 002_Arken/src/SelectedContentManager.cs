/*
 * Holds the global selection of tile presets as static state: the list, the current index, the
 * preset that was current before the last change, and a build-mode flag. Initialize must run
 * first, since the list is null until then; it also hooks the placement-type and right-click
 * events. List edits funnel into ContentUpdated, which always raises the list event but raises the
 * item event only when the current preset differs from the recorded previous one or the list is
 * empty. SetBuildMode swaps the current preset for its placement copy, pushes its settings into
 * the placement options and opens the matching menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SelectedContentManager
{
    /// <summary>
    /// Null until Initialize. Several methods replace it with a new list rather than clearing it,
    /// so a reference taken earlier from AllSelectedContent can point at a list no longer in use.
    /// </summary>
    static List<DrasavoTilePresetBase> selectedPresets;
    /// <summary>
    /// Recorded before a change so ContentUpdated can tell whether the current item changed;
    /// AddSelectedContent and Next/Previous do not update it.
    /// </summary>
    static DrasavoTilePresetBase previousSelectedPreset;

    /// <summary>
    /// Index into selectedPresets; removal resets it to 0 once it passes the end, but
    /// SetSelectedContentNumber and the sort methods leave it as is.
    /// </summary>
    static int selectedItem;

    static bool buildMode = false;

    public static event VoidEvent OnContentSelectionListUpdated;
    public static event VoidEvent OnSelectedItemUpdated;
    public static event VoidEvent OnSelectedItemComplete;
    public static event DrasavoTilePresetBaseEvent OnSelectedItemAdded;
    public static event DrasavoTilePresetBaseEvent OnSelectedItemRemoved;

    public static void Initialize()
    {
        selectedPresets = new List<DrasavoTilePresetBase>();
        MapOptions.OnObjectPlacementTypeChanged += ObjectPlacementTypeChanged;
        RightClickButton2.OnButtonPressed += ProcessCommand;
    }

    /// <summary>
    /// Only these two command strings are handled. SetBuildMode(false) lets the placement type
    /// switch to the preset's default.
    /// </summary>
    static void ProcessCommand(RightClickProperty prop)
    {
        if (prop.Command == "Set as selected")
        {
            // A DrasavoTileMeta stands for its first variation; any other data must itself be a
            // preset.
            if (prop.Data.Content is DrasavoTileMeta)
            {
                SetContentSelected(new List<DrasavoTilePresetBase> { prop.Data.As<DrasavoTileMeta>().Variations[0] });
            }
            else
            {
                SetContentSelected(new List<DrasavoTilePresetBase> { prop.Data.As<DrasavoTilePresetBase>() });
            }

            SetBuildMode(false);
        }
        else if (prop.Command == "Add to selected")
        {
            // Assumes the data is a DrasavoTileMeta and appends its first variation.
            AddSelectedContent(prop.Data.As<DrasavoTileMeta>().Variations[0]);
            SetBuildMode(false);
        }
    }

    public static void SetContentSelected(List<DrasavoTilePresetBase> preset)
    {
        // Remembers the current item before the list is replaced; on an empty list the old
        // previous value stays.
        if (selectedPresets.Count > 0)
            previousSelectedPreset = selectedPresets[selectedItem];

        // Entries are copied into a fresh list, so the caller's list is not held. A null argument
        // leaves the selection empty, which ContentUpdated turns into leaving build mode.
        selectedPresets = new List<DrasavoTilePresetBase>();

        if (preset != null)
        {
            foreach (var val in preset)
                selectedPresets.Add(val);
        }

        selectedItem = 0;

        ContentUpdated();
        FinaliseSelectedContent();
    }

    public static void AddSelectedContent(DrasavoTilePresetBase preset)
    {
        AddSelectedContent(new List<DrasavoTilePresetBase> { preset });
    }

    public static void AddSelectedContent(List<DrasavoTilePresetBase> presets)
    {
        foreach (var preset in presets)
        {
            // Duplicates are skipped and raise no added event.
            if (selectedPresets.Contains(preset)) continue;

            selectedPresets.Add(preset);

            // The first item added to an empty list becomes current; otherwise the index is kept.
            if (selectedPresets.Count == 1) selectedItem = 0;

            if (OnSelectedItemAdded != null)
                OnSelectedItemAdded(preset);
        }

        // Raises no completion event, unlike the set and remove paths.
        ContentUpdated();
    }

    public static void FinaliseSelectedContent()
    {
        if (OnSelectedItemComplete != null)
            OnSelectedItemComplete();
    }

    public static void RemoveSelectedContent(DrasavoTilePresetBase preset)
    {
        RemoveSelectedContent(new List<DrasavoTilePresetBase> { preset });
    }

    public static void RemoveSelectedContent(List<DrasavoTilePresetBase> presets)
    {
        if (selectedPresets.Count > 0)
            previousSelectedPreset = selectedPresets[selectedItem];

        foreach (var preset in presets)
        {
            selectedPresets.Remove(preset);

            // Keeps the index in range: [A,B,C] at index 2, removing C leaves count 2 <= 2, so the
            // index becomes 0. Removing an entry before the current one does not shift the index:
            // [A,B,C] at index 1, removing A makes C current.
            if (selectedPresets.Count <= selectedItem)
                selectedItem = 0;

            // Deselect and the removed event run for every argument, whether or not it was in the
            // list.
            preset.Deselect();

            if (OnSelectedItemRemoved != null)
                OnSelectedItemRemoved(preset);
        }

        ContentUpdated();
        FinaliseSelectedContent();
    }

    public static void RemoveSelectedContentOfType(DrasavoTilePresetBase preset)
    {
        if (NoOfSelectedContent > 0)
            previousSelectedPreset = CurrentlySelectedPreset;

        // Matches go into a separate list so RemoveSelectedContent never enumerates the list it
        // removes from; the reverse order only sets the order of removal events.
        List<DrasavoTilePresetBase> removeList = new List<DrasavoTilePresetBase>();

        for (int i = NoOfSelectedContent - 1; i >= 0; i--)
        {
            if (AllSelectedContent[i].SameBaseTile(preset))
                removeList.Add(AllSelectedContent[i]);
        }

        RemoveSelectedContent(removeList);
    }

    public static void RemoveAllSelectedContent()
    {
        Debug.Log("Selected content set to 0");

        // Removed events fire for every item before the list is dropped.
        foreach (var preset in selectedPresets)
        {
            if (OnSelectedItemRemoved != null)
                OnSelectedItemRemoved(preset);
        }

        // Checked before clearing, because LineSelected reads the list.
        if (LineSelected) ContentMoveHandle.RemoveCurrentHandles();

        selectedPresets = new List<DrasavoTilePresetBase>();
        previousSelectedPreset = null;

        // On the now empty list this resets the index, unsets build mode and raises the item and
        // completion events; the next line raises the list and item events again.
        SetContentSelected(null);
        ContentUpdated();
    }

    public static void OrderSelectedByDescendingLayer()
    {
        // Sorted into a new list with no event. selectedItem keeps its value, so the current item
        // becomes whichever preset lands at that index.
        selectedPresets = selectedPresets.OrderByDescending(x => x.LayerOrder).ToList();
    }

    public static void OrderSelectedByAscendingLayer()
    {
        selectedPresets = selectedPresets.OrderBy(x => x.LayerOrder).ToList();
    }

    public static void NextSelectedContent()
    {
        if (NoOfSelectedContent == 0) return;

        // Wraps forward: 3 items at index 2 gives 3 % 3 = 0. The item event fires only if the new
        // item differs from previousSelectedPreset.
        selectedItem = ++selectedItem % NoOfSelectedContent;
        RefreshSelectedContent();
    }

    public static void PreviousSelectedContent()
    {
        if (NoOfSelectedContent == 0) return;

        // Uses MathUtilities.mod rather than %, since C# % yields a negative result for -1.
        selectedItem = (int)MathUtilities.mod(--selectedItem, NoOfSelectedContent);
        RefreshSelectedContent();
    }

    public static void RandomSelectedContent()
    {
        if (CurrentlySelectedPreset != null)
            previousSelectedPreset = CurrentlySelectedPreset;

        // Unity's integer Random.Range excludes the maximum, so the index runs from 0 to count-1.
        selectedItem = UnityEngine.Random.Range(0, NoOfSelectedContent);
        RefreshSelectedContent();
    }

    public static bool ObjectSelected
    {
        get
        {
            // True when any entry is neither tileable nor repeatable; false on an empty selection.
            foreach (var content in AllSelectedContent)
            {
                if (!(content is DrasavoTilePresetTileable) && !(content is DrasavoTilePresetRepeatable))
                    return true;
            }

            return false;
        }
    }

    public static bool OnlyObjectSelected
    {
        get
        {
            // True on an empty selection, as are the other Only checks.
            foreach (var content in AllSelectedContent)
            {
                if (content is DrasavoTilePresetTileable || content is DrasavoTilePresetRepeatable)
                    return false;
            }

            return true;
        }
    }

    public static bool TileSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content is DrasavoTilePresetTileable)
                    return true;
            }

            return false;
        }
    }

    public static bool LineSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content is DrasavoTilePresetRepeatable)
                    return true;
            }

            return false;
        }
    }

    public static bool TextSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content is DrasavoTilePresetText)
                    return true;
            }

            return false;
        }
    }

    public static bool OnlyLinesSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (!(content is DrasavoTilePresetRepeatable))
                    return false;
            }

            return true;
        }
    }

    public static bool OnlyTilesSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                // Blur presets count as not tiles here.
                if (!(content is DrasavoTilePresetTileable) || content is DrasavoTilePresetTileableBlur)
                    return false;
            }

            return true;
        }
    }

    public static bool OnlyBlurSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (!(content is DrasavoTilePresetTileableBlur))
                    return false;
            }

            return true;
        }
    }

    public static bool AnimationSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content.Category == DrasavoTileUpgrade.TileCategory.Animated)
                    return true;
            }

            return false;
        }
    }

    public static bool VideoSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content.Category == DrasavoTileUpgrade.TileCategory.Video)
                    return true;
            }

            return false;
        }
    }

    public static bool ContentLinkSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                // Ambience presets count as content links here.
                if (content is DrasavoTilePresetContentLink || content is DrasavoTilePresetAmbiencePreset)
                    return true;
            }

            return false;
        }
    }

    public static bool AmbiencePresetSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                // Only content-link presets with a non-empty ambience path qualify.
                if (content is DrasavoTilePresetContentLink && !String.IsNullOrEmpty(content.Ambience.Path))
                    return true;
            }

            return false;
        }
    }

    public static bool OnlyBarrierSelected
    {
        get
        {
            foreach (var content in AllSelectedContent)
            {
                if (content.TileType != DrasavoTile.TileType.Barrier)
                    return false;
            }

            return true;
        }
    }

    public static List<DrasavoTilePresetBase> AllSelectedContent
    {
        get
        {
            // Returns the live list, so callers can change it without raising events; SetBuildMode
            // inserts into it this way.
            return selectedPresets;
        }
    }

    public static bool IsPresetSelected(DrasavoTilePresetBase preset)
    {
        return selectedPresets.Contains(preset);
    }

    public static void SetSelectedContentNumber(int val)
    {
        // Not range-checked: a value outside 0..count-1 makes the next CurrentlySelectedPreset
        // read throw from the list indexer. The item event fires unconditionally.
        selectedItem = val;
        SelectedItemUpdated();
        FinaliseSelectedContent();
    }

    public static DrasavoTilePresetBase CurrentlySelectedPreset
    {
        get
        {
            if (selectedPresets.Count == 0) return null;

            return selectedPresets[selectedItem];
        }
    }

    public static int NoOfSelectedContent
    {
        get
        {
            return selectedPresets.Count;
        }
    }

    public static int SelectedItemNo
    {
        get
        {
            return selectedItem;
        }
    }

    public static void RefreshSelectedContent()
    {
        ContentUpdated();
    }

    /// <summary>
    /// The list event always fires. The item event fires when the current preset differs from
    /// previousSelectedPreset, or when the list is empty, which also leaves build mode.
    /// </summary>
    static void ContentUpdated()
    {
        if (OnContentSelectionListUpdated != null)
            OnContentSelectionListUpdated();

        if (selectedPresets.Count > 0)
        {
            if (selectedPresets[selectedItem] != previousSelectedPreset)
                SelectedItemUpdated();
        }
        else
        {
            UnsetBuildMode();
            SelectedItemUpdated();
        }
    }

    static void SelectedItemUpdated()
    {
        if (OnSelectedItemUpdated != null)
            OnSelectedItemUpdated();
    }

    /// <summary>
    /// Passing false lets the placement type switch to the preset's DefaultPlacement further down.
    /// </summary>
    public static void SetBuildMode(bool contentTypeAlreadySet = true)
    {
        Debug.Log("Setting build mode");
        
        buildMode = true;

        // Captured before any change, for the line-width check below.
        MapOptions.ObjectPlacementType placementType = MapOptions.objectPlacementType;

        Debug.Log("No of selected content: " + NoOfSelectedContent);

        if (NoOfSelectedContent > 0)
        {
            DrasavoTilePresetBase editedPreset = DrasavoTilePresetBase.PresetForPlacement(CurrentlySelectedPreset);

            ContentMoveHandle.RemoveCurrentHandles();

            MapPlacementOptions.colliderMode = editedPreset.Blocking.ColliderMode;
            MapPlacementOptions.layerPlacement = !editedPreset.OnTerrainLayer;

            Debug.Log("Preset type: " + editedPreset.GetType());

            if (editedPreset is DrasavoTilePresetTileable)
            {
                MapPlacementOptions.tileOpacity = editedPreset.Opacity;
                MapPlacementOptions.tileBrushWidth = (editedPreset as DrasavoTilePresetTileable).BrushWidth;
            }

            if (editedPreset is DrasavoTilePresetRepeatable)
            {
                // Line width is copied only when Line placement is not already active, so an
                // existing width is kept.
                if (placementType != MapOptions.ObjectPlacementType.Line)
                {
                    MapPlacementOptions.lineWidth = (editedPreset as DrasavoTilePresetRepeatable).Width;
                }
                MapPlacementOptions.lineWorldspaceTex = (editedPreset as DrasavoTilePresetRepeatable).WorldSpaceTexture;
            }

            if (editedPreset.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                MapPlacementOptions.animationGhostFrame = editedPreset.Animation._ghostTileFrame;
                MapPlacementOptions.playOnce = editedPreset.Animation._triggered;
                MapPlacementOptions.destroyAfterOnePlay = editedPreset.Animation._destroyAfterOnePlay;
            }

            if (editedPreset is DrasavoTilePresetVideo)
            {
                MapPlacementOptions.destroyAfterOnePlay = (editedPreset as DrasavoTilePresetVideo).DestroyAfterOnePlay;
                MapPlacementOptions.playOnce = !(editedPreset as DrasavoTilePresetVideo).Loop;
            }

            // Swaps the current preset for its copy at the same index; the removal raises removed,
            // list, item and completion events. [A,B] at index 1: removing B gives count 1 <= 1,
            // so the index becomes 0 and the copy goes in at 0, giving [B',A] with B' current.
            RemoveSelectedContent(CurrentlySelectedPreset);
            AllSelectedContent.Insert(SelectedItemNo, editedPreset);
        }

        TileHolder.instance.Clear();

        buildMode = true;

        Debug.Log(string.Format("Placement type: {0}", MapOptions.objectPlacementType));

        // Placement is set up only with content selected and the content selector not active.
        if (NoOfSelectedContent > 0 && MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.ContentSelector)
        {
            Debug.Log("Made it here");

            // The placement type changes only if the caller allows it and the current type is not
            // the default, Replace or ContentSelector.
            if (MapOptions.objectPlacementType != CurrentlySelectedPreset.DefaultPlacement &&
                MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Replace &&
                MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.ContentSelector &&
                !contentTypeAlreadySet)
            {
                SetPlacementMode(CurrentlySelectedPreset);
            }

            MapPlacementOptions.layerPlacement = !CurrentlySelectedPreset.OnTerrainLayer;
            Debug.Log(string.Format("selectd tile: {0}", CurrentlySelectedPreset));

            // The tile path is relative to the data path. A missing file that is not built in
            // aborts with a prompt, leaves build mode off and skips the menu and events below.
            if (!FilesManager.FileExists(FilePathLocation.dataPath + CurrentlySelectedPreset.TilePath) && !LoadedTiles.IsBuiltInAsset(CurrentlySelectedPreset))
            {
                Debug.Log("File doesn't exist!");

                PromptManager.TempPrompt("An issue occurred tring to load this tile", 1);
                buildMode = false;
                return;
            }

            Debug.Log("File exists!");

            PlaceMapTile.instance.SelectTile(CurrentlySelectedPreset);
            // A fresh placement copy is read for line settings; here the width is copied whatever
            // the placement type.
            var preset = DrasavoTilePresetBase.PresetForPlacement(CurrentlySelectedPreset);
            if (preset is DrasavoTilePresetRepeatable)
            {
                MapPlacementOptions.lineWidth = (preset as DrasavoTilePresetRepeatable).Width;
                MapPlacementOptions.lineWorldspaceTex = (preset as DrasavoTilePresetRepeatable).WorldSpaceTexture;
            }
        }
        else if (MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Barrier &&
                 MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.Light && 
                 MapOptions.objectPlacementType != MapOptions.ObjectPlacementType.ContentSelector)
        {
            // Reached with nothing selected or in content-selector mode; the brush is dropped
            // unless placement is barrier, light or content selector.
            PlaceMapTile.instance.ForgetBrush();
        }

        // The first matching placement kind opens its menu, and only when that tab is not already
        // active.
        if (PlaceMapTile.instance.IsFlatColourPlacement())
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingColour.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingColour);
        }
        else if (PlaceMapTile.instance.IsStandaloneLightPlacement())
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingLight.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingLight);
        }
        else if (PlaceMapTile.instance.IsTextPlacement())
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingText.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingText);
        }
        else if (PlaceMapTile.instance.IsBarrierPlacement())
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingEyedropper.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingBarrier);
        }
        else if (PlaceMapTile.instance.IsShadowPlacement())
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingShadows.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingShadows);
        }
        else if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.ContentSelector)
        {
            if (!CartographerTierMenuActivation.instance.t2MapBuildingEyedropper.MyTabActive)
                CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingEyedropper);
        }
        else if (CurrentlySelectedPreset != null && !LoadedTiles.IsBuiltInAsset(CurrentlySelectedPreset) && !CartographerTierMenuActivation.instance.t2MapBuildingAssets.MyTabActive)
        {
            CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingAssets);
        }

        buildMode = true;

        // RefreshSelectedContent raises the item event only on a change, so it is raised
        // explicitly as well.
        RefreshSelectedContent();
        SelectedItemUpdated();

        FinaliseSelectedContent();
    }

    static void ObjectPlacementTypeChanged()
    {
        // Only None is handled, and it leaves build mode.
        switch (MapOptions.objectPlacementType)
        {
            case MapOptions.ObjectPlacementType.None:
                UnsetBuildMode();
                break;
        }
    }

    static void SetPlacementMode(DrasavoTilePresetBase preset)
    {
        // Maps the default placement to an object placement type plus a placement type. Barrier
        // uses Brush, and any unlisted default falls back to Object with Single.
        switch (preset.DefaultPlacement)
        {
            case MapOptions.ObjectPlacementType.Tile:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Tile, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
                break;
            case MapOptions.ObjectPlacementType.Line:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Line, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Line, false);
                break;
            case MapOptions.ObjectPlacementType.Barrier:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Barrier, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Brush, false);
                break;
            case MapOptions.ObjectPlacementType.Light:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Light, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                break;
            case MapOptions.ObjectPlacementType.ContentLink:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.ContentLink, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                break;
            default:
                MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Object, true);
                MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
                break;
        }
    }

    public static void UnsetBuildMode()
    {
        Debug.Log("Build mode unset");

        buildMode = false;
    }

    public static bool BuildMode
    {
        get
        {
            return buildMode;
        }
    }
}
