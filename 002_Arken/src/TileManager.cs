/*
 * Tracks and changes the map's tile selection and tile groups through static state shared by all
 * callers. Initialize subscribes the static handlers to input, map and right-click events. Start
 * then creates one ObjectGroup holder under the map's tile transform, and each selection call adds
 * tiles to that single TileHolder. Large selections run as a coroutine on the singleton instance,
 * adding tiles in batches across frames. While one runs, Selecting is true, and the clear,
 * deselect and cancel paths stop it. Groups are kept in a dictionary from group number to presets,
 * with new numbers handed out by NextGroupNo.
 */
using CustomLogic;
using DaftAppleGames.WebP;
using SFB;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The static members reach the coroutine runner through instance, which is set in Awake, so any
/// call that starts or stops coroutines before Awake has run would hit a null instance.
/// </summary>
public class TileManager : MonoBehaviour
{
    // This manages all the tiles on the map.
    #region Singleton

    public static TileManager instance;

    #endregion

    #region Selecting/Grouping

    /// <summary>
    /// Batch size for SelectTilesOverTime: after every 17th tile or preset is added, the coroutine
    /// waits one frame. Selecting 40 ungrouped tiles yields after the 17th and 34th, so it finishes
    /// on the third frame.
    /// </summary>
    private static int noOfContentToLoadAtOnce = 17;
    /// <summary>
    /// Highest group number handed out or seen so far. NextGroupNo increments it before returning,
    /// and RemoveAllTiles leaves it unchanged, so numbers keep rising across map clears.
    /// </summary>
    private static int prevGroupNo = 0;

    /// <summary>
    /// True while a batched or group selection is in progress. Each path that stops the coroutines
    /// resets it by hand, because a stopped coroutine never reaches its own reset at the end.
    /// </summary>
    private static bool contentSelecting;
    public static bool Selecting { get { return contentSelecting; } }

    /// <summary>
    /// Scene object built in CreateTileGrouper that carries the TileHolder and a kinematic
    /// Rigidbody2D.
    /// </summary>
    private static GameObject selectedTilesGrouper;
    /// <summary>
    /// The single holder that collects the selected tiles; most selection calls in this class go
    /// through it.
    /// </summary>
    private static TileHolder tileHolder;

    #endregion

    #region Accessor

    /// <summary>
    /// Parent transform for the grouper, found by the MapTileHolder tag in Start.
    /// </summary>
    private static Transform mapHolder;

    #endregion

    /// <summary>
    /// Maps a group number to its member presets; a GroupID of -1 on a preset means it belongs to
    /// no group. Initialize and RemoveAllTiles replace it with an empty dictionary.
    /// </summary>
    private static Dictionary<int, List<DrasavoTilePresetBase>> groupedTiles;

    private void Awake()
    {
        // Set the singleton.
        instance = this;
    }

    /// <summary>
    /// Must run before any selection or grouping call, since it creates groupedTiles. It only
    /// subscribes static handlers, so it does not need the instance.
    /// </summary>
    public static void Initialize()
    {
        groupedTiles = new();
        MapManagerUpgrade.OnMapCleared += RemoveAllTiles;

        InputManager.OnRightClick += MapRightClick;

        InputManager.OnMiddleClick += MapMiddleClick;
        InputManager.OnDelete += DeleteTiles;
        InputManager.OnCancel += CancelSelection;

        MapManagerUpgrade.OnMapLoaded += MapLoaded;

        InputManager.OnHotkeyPressed += ProcessHotkey;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    private void Start()
    {
        // The map holder has to be set before CreateTileGrouper runs, because that method parents
        // the grouper to it and passes it to the TileHolder.
        SetMapHolder(GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        CreateTileGrouper();
    }

    #region Hotkeys

    private static void ProcessHotkey(string function)
    {
        // Hotkey names other than Select All are ignored here.
        switch (function)
        {
            case "Select All":
                SelectAllTiles();
                break;
        }
    }

    /// <summary>
    /// Commands come from right-click menu buttons, and unknown commands fall through without
    /// effect. Data is read with As, and a null result skips the object-specific commands.
    /// </summary>
    private static void ProcessRightClick(RightClickProperty p)
    {
        if (p == null)
        {
            return;
        }

        switch (p.Command)
        {
            case "DeleteObjects":
                DeleteTiles();
                break;
            case "DeselectObjects":
                DeselectAll();
                break;
            // Moves the view to the tile's position, then selects it.
            case "Move to this object":
                if (p.Data.As<DrasavoTilePresetBase>() != null)
                {
                    MapMovement.instance.MoveToDirectPoint(p.Data.As<DrasavoTilePresetBase>().Position.ToVector2());
                    p.Data.As<DrasavoTilePresetBase>().Select();
                }
                break;
            case "Select all of selected object":
                // Starts from an empty selection and adds each active tile that shares the clicked
                // preset's base tile. These are added directly, without the group expansion or
                // batching of SelectTile and SelectTiles.
                DeselectAll();
                if (p.Data.As<DrasavoTilePresetBase>() != null)
                {
                    foreach (var tile in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull)
                    {
                        if (tile.TileInfo.SameBaseTile(p.Data.As<DrasavoTilePresetBase>()) && tile.MyObject != null && tile.MyObject.activeSelf)
                        {
                            // Base tile is the same.
                            tileHolder.AddTileDirectly(tile.MyObject.GetComponent<MapObjectUpgrade>());
                        }
                    }

                    // After the direct adds, the holder is recentred and lighting is refreshed
                    // once for the whole set, before the selection is finalised.
                    tileHolder.FlagTrueMiddleCalculation();
                    tileHolder.LightUpdateTest();
                    SelectedContentManager.UnsetBuildMode();
                    SelectedContentManager.FinaliseSelectedContent();

                    // Transform handles are set up only when something was added and a camera is
                    // under the mouse.
                    if (!tileHolder.IsEmpty)
                    {
                        Camera mainCam = CameraManagement.MouseOnCamera;
                        if (mainCam != null)
                        {
                            MapObjectTransforms.instance.Initialize(tileHolder.transform, tileHolder, mainCam);
                        }
                    }
                }
                break;
            case "Paste tiles here":
                // Re-routed as a Paste hotkey press; MapRightClick offers this command when tiles
                // have been copied.
                InputManager.ExternalHotkeyPress("Paste");
                break;
        }
    }

    #endregion

    #region Create Grouper Object Holder

    /// <summary>
    /// Builds the holder object from Start. A kinematic Rigidbody2D is moved by code rather than by
    /// forces.
    /// </summary>
    private static void CreateTileGrouper()
    {
        selectedTilesGrouper = Instantiate(new GameObject());
        selectedTilesGrouper.name = "ObjectGroup";

        selectedTilesGrouper.transform.parent = mapHolder;

        selectedTilesGrouper.AddComponent<TileHolder>().Initialize(mapHolder);

        selectedTilesGrouper.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

        tileHolder = selectedTilesGrouper.GetComponent<TileHolder>();

        // Uses the shared MapObjectTransforms instance when there is one, otherwise looks for the
        // component on the holder's own object, and points it at the main camera.
        if (MapObjectTransforms.instance != null)
        {
            MapObjectTransforms.instance.Initialize(tileHolder.transform, tileHolder, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        }
        else
        {
            tileHolder.GetComponent<MapObjectTransforms>().Initialize(tileHolder.transform, tileHolder, CameraManagement.GetCamera(CameraManagement.Cameras.Main));
        }
    }

    #endregion

    public static void SetMapHolder(Transform holder)
    {
        mapHolder = holder;
    }

    public static void AddTile(MapObjectUpgrade tile)
    {
    }

    public static void RemoveTile(MapObjectUpgrade tile)
    {
        // Removes one tile from the current selection holder.
        tileHolder.RemoveTile(tile);
    }

    public static void RemoveAllTiles()
    {
        // This will be called every time we clear the map.
        // This stops loading maps causing issues.
        // It's basically a total reset.
        instance.StopAllCoroutines();

        // Reset together with stopping the coroutines, since an interrupted SelectTilesOverTime
        // never clears it itself.
        contentSelecting = false;

        // The previous map's groups are dropped along with the dictionary, but prevGroupNo keeps
        // its value.
        groupedTiles = new();

        tileHolder.Deselect();
    }

    public static void MapLoaded(DrasavoMapUpgrade map)
    {
        // Find all tile groups.
        foreach (int group in groupedTiles.Keys)
        {
            // Raises prevGroupNo to the highest group number now present, so NextGroupNo does not
            // hand out one already in use. With keys 2 and 7 and prevGroupNo 3, prevGroupNo
            // becomes 7 and the next group gets 8.
            if (group > prevGroupNo)
            {
                prevGroupNo = group;
            }
        }
    }

    #region Selecting Tiles - Including All / Individual

    private static void SelectAllTiles()
    {
        // Does nothing while a tile is being placed or a text box has focus, so Select All cannot
        // act there.
        if (PlaceMapTile.isPlacingTile || TextBoxActive.isInTextbox)
        {
            // If we're placing a tile - then don't do tile selection!
            return;
        }

        List<MapObjectUpgrade> tiles = new();

        foreach (DrasavoMapTileUpgradeBase tile in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            // Entries that are null, have no object, are inactive or lack a MapObjectUpgrade are
            // skipped.
            if (tile != null && tile.MyObject != null && tile.MyObject.activeSelf)
            {
                MapObjectUpgrade obj = tile.MyObject.GetComponent<MapObjectUpgrade>();
                if (obj != null)
                {
                    tiles.Add(obj);
                }
            }
        }

        SelectTiles(tiles.ToArray());
        // SelectTiles only starts the batched coroutine, so this finalise runs before the tiles
        // are added; the coroutine finalises again when it ends.
        SelectedContentManager.FinaliseSelectedContent();
    }

    public static void DeselectTile(MapObjectUpgrade t)
    {
        if (PlaceMapTile.isPlacingTile)
        {
            return;
        }
    }

    /// <summary>
    /// Selects one clicked tile plus the rest of its group. Holding Ctrl also turns multiSelect on.
    /// Without multiSelect or asGroup, the previous selection is cleared first. asGroup adds the
    /// tile as part of a group and skips the group expansion below.
    /// </summary>
    public static void SelectTile(MapObjectUpgrade t, bool asGroup = false, bool multiSelect = false)
    {
        Debug.Log("Selecting tile: " + t.MyTile.TileInfo);
        if (PlaceMapTile.isPlacingTile)
        {
            return;
        }

        if (!multiSelect)
        {
            multiSelect = InputManager.CtrlHeld;
        }

        if (!multiSelect && !asGroup)
        {
            tileHolder.Deselect();

            // Move handles for a selected line are removed along with the old selection.
            if (SelectedContentManager.LineSelected)
            {
                ContentMoveHandle.RemoveCurrentHandles();
            }

            // Stops any batched selection still running so it cannot add tiles to the new
            // selection.
            instance.StopAllCoroutines();
            contentSelecting = false;
        }

        tileHolder.AddTile(t, false, asGroup);
        tileHolder.LightUpdateTest();
        List<DrasavoTilePresetBase> groupedPresets = new();

        if (!asGroup)
        {
            instance.StopAllCoroutines();
            contentSelecting = false;

            // Collects the presets in the tile's group that are not selected yet. A GroupID below
            // 0, or one with no dictionary entry, means there is no group to expand.
            if (t.MyTile.TileInfo.GroupID >= 0 && groupedTiles.ContainsKey(t.MyTile.TileInfo.GroupID))
            {
                // Multiple selecting, based on group ID
                foreach (DrasavoTilePresetBase preset in groupedTiles[t.MyTile.TileInfo.GroupID])
                {
                    if (!SelectedContentManager.IsPresetSelected(preset))
                    {
                        groupedPresets.Add(preset);
                    }
                }
            }
        }

        // When group members were found, SelectGroupPresets recentres the holder itself; otherwise
        // it is recentred here.
        if (groupedPresets.Count > 0)
        {
            SelectGroupPresets(groupedPresets);
        }
        else
        {
            tileHolder.FlagTrueMiddleCalculation();
        }

        SelectedContentManager.UnsetBuildMode();

        // Transform handles are initialised only for a non-empty holder with a camera under the
        // mouse.
        if (!tileHolder.IsEmpty)
        {
            Camera mainCam = CameraManagement.MouseOnCamera;
            if (mainCam != null)
            {
                MapObjectTransforms.instance.Initialize(tileHolder.transform, tileHolder, mainCam);
            }
        }

        SelectedContentManager.FinaliseSelectedContent();
        MenuCheck();
    }

    /// <summary>
    /// Adds a tile in group mode, without clearing the selection or expanding its group.
    /// </summary>
    public static void AddGroupTile(MapObjectUpgrade t)
    {
        tileHolder.AddTile(t, false, true);
    }

    /// <summary>
    /// Selects each preset with Select(true) while contentSelecting is true, then recentres once
    /// and finalises.
    /// </summary>
    public static void SelectGroupPresets(List<DrasavoTilePresetBase> groupedPresets)
    {
        contentSelecting = true;
        foreach (DrasavoTilePresetBase preset in groupedPresets)
        {
            preset.Select(true);
        }
        tileHolder.FlagTrueMiddleCalculation();
        contentSelecting = false;
        SelectedContentManager.FinaliseSelectedContent();
    }

    /// <summary>
    /// Stops the previous batched selection first, even when placing a tile makes the call return.
    /// Without Ctrl the old selection is cleared, so an empty array leaves nothing selected.
    /// </summary>
    public static void SelectTiles(MapObjectUpgrade[] t)
    {
        instance.StopAllCoroutines();
        contentSelecting = false;

        if (PlaceMapTile.isPlacingTile)
        {
            return;
        }

        if (!InputManager.CtrlHeld) tileHolder.Deselect();

        if (t.Length > 0)
        {
            instance.StartCoroutine(instance.SelectTilesOverTime(t));
        }
    }

    private static void CancelSelection()
    {
        instance.StopAllCoroutines();
        contentSelecting = false;
    }

    /// <summary>
    /// Adds ungrouped tiles directly and gathers grouped ones as presets, deduplicated so a group
    /// met through several tiles is selected once. One counter covers both loops, so after 10
    /// ungrouped tiles the 7th preset brings it to 17 and yields. The finishing steps run only if
    /// the coroutine is not stopped first.
    /// </summary>
    IEnumerator SelectTilesOverTime(MapObjectUpgrade[] t)
    {
        contentSelecting = true;
        int contentLoaded = 0;

        List<DrasavoTilePresetBase> groupedPresets = new();

        foreach (MapObjectUpgrade tile in t)
        {
            if (tile.MyTile.TileInfo.GroupID >= 0 && groupedTiles.ContainsKey(tile.MyTile.TileInfo.GroupID))
            {
                // Multiple selecting, based on group ID
                foreach (DrasavoTilePresetBase preset in groupedTiles[tile.MyTile.TileInfo.GroupID])
                {
                    if (!groupedPresets.Contains(preset))
                    {
                        groupedPresets.Add(preset);
                    }
                }
            }
            else
            {
                tileHolder.AddTile(tile, true);

                if (++contentLoaded % noOfContentToLoadAtOnce == 0)
                {
                    yield return null;
                }
            }
        }

        // Group presets are selected after all direct tiles, with Select(true) as in
        // SelectGroupPresets.
        foreach (DrasavoTilePresetBase preset in groupedPresets)
        {
            preset.Select(true);

            if (++contentLoaded % noOfContentToLoadAtOnce == 0)
            {
                yield return null;
            }
        }

        // Recentring and lighting are done once after all batches rather than once per tile.
        tileHolder.FlagTrueMiddleCalculation();
        tileHolder.LightUpdateTest();

        if (tileHolder.HasObjects)
        {
            Camera mainCam = CameraManagement.MouseOnCamera;
            // Without a camera under the mouse, the transforms are not initialized, but the
            // selection is still finished below.
            if (mainCam != null)
            {
                MapObjectTransforms.instance.Initialize(tileHolder.transform, tileHolder, mainCam);
            }
        }

        SelectedContentManager.UnsetBuildMode();

        contentSelecting = false;
        SelectedContentManager.FinaliseSelectedContent();

        MenuCheck();
    }

    #endregion

    /// <summary>
    /// Opens the customise menu that matches the current preset. For built-in assets, a menu opens
    /// when the show-content-window option is on and all menus are closed, or whenever the
    /// MapBuilding menu is open, since &amp;&amp; binds tighter than ||. Ambience presets need the
    /// option on and all menus closed. Any other preset opens Colour under that same rule.
    /// </summary>
    private static void MenuCheck()
    {
        // If we're selecting a preset, open the relevant menu.
        // Lighting, Colour, Blocking, Shadows.
        if (LoadedTiles.IsBuiltInAsset(SelectedContentManager.CurrentlySelectedPreset))
        {
            if (SelectedContentManager.CurrentlySelectedPreset.PresetName.Equals("Light Source"))
            {
                if (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed || CartographerTierMenuActivation.instance.MenuOpen(CartographerTierMenuActivation.T1Menus.MapBuilding))
                {
                    CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Light");
                }
            }
            else if (SelectedContentManager.CurrentlySelectedPreset.PresetName.Equals("Colour"))
            {
                if (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed || CartographerTierMenuActivation.instance.MenuOpen(CartographerTierMenuActivation.T1Menus.MapBuilding))
                {
                    CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Colour");
                }
            }
            else if (SelectedContentManager.CurrentlySelectedPreset.PresetName.Equals("Barrier"))
            {
                if (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed || CartographerTierMenuActivation.instance.MenuOpen(CartographerTierMenuActivation.T1Menus.MapBuilding))
                {
                    CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Blocking");
                }
            }
            else if (SelectedContentManager.CurrentlySelectedPreset.PresetName.Contains("Shadow"))
            {
                // Any preset name containing Shadow opens the Colour menu, as Colour itself does.
                if (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed || CartographerTierMenuActivation.instance.MenuOpen(CartographerTierMenuActivation.T1Menus.MapBuilding))
                {
                    CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Colour");
                }
            }
            else if (SelectedContentManager.CurrentlySelectedPreset is DrasavoTilePresetText
                && (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed || CartographerTierMenuActivation.instance.MenuOpen(CartographerTierMenuActivation.T1Menus.MapBuilding)))
            {
                // Text presets use the same opening rule, folded into the else-if condition.
                CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Text");
            }
        }
        else if (SelectedContentManager.AmbiencePresetSelected)
        {
            if (MapOptions.showContentWindowWhenSelecting && CartographerTierMenuActivation.instance.AllMenusClosed)
            {
                CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Ambience");
            }
        }
        else if (CartographerTierMenuActivation.instance.AllMenusClosed && MapOptions.showContentWindowWhenSelecting)
        {
            CartographerTierMenuActivation.instance.OpenMenuDelay("Menu - Customize - Colour");
        }
    }

    public static void MoveTileHolderToCenter()
    {
        tileHolder.FlagTrueMiddleCalculation();
    }

    public static void DoubleClickTile(MapObjectUpgrade t)
    {
        t.TileDoubleClicked();
    }

    #region Clicks

    /// <summary>
    /// Same effect as ClearTiles: stops the batched selection, resets the flag and clears the
    /// holder if it exists.
    /// </summary>
    public static void DeselectAll()
    {
        instance.StopAllCoroutines();
        contentSelecting = false;

        if (tileHolder != null)
        {
            tileHolder.Deselect();
        }
    }

    public static void MapRightClick()
    {
        // Acts only for screen 0 or the player's screen, when the cursor is off the UI, no tile is
        // being placed and the placement mode is Select.
        if ((InputManager.MouseScreen != 0 && InputManager.MouseScreen != DisplayManager.PlayerScreenNumber))
        {
            return;
        }
        if (!MapRaycast.CursorOnUI && !PlaceMapTile.isPlacingTile
            && MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Select) // Only work when right click is valid...
        {
            // With nothing selected, builds the map options menu. Labels such as Create note
            // here|Empty note extend the plain Create note here label added just before them.
            if (SelectedContentManager.NoOfSelectedContent == 0)
            {
                // Open default menu.
                RightClickMenu2 menu = UIUtilities.RightClickMenu("Map options");

                if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.MapTile && CopyPasteManager.NoOfCopiedTiles > 0)
                {
                    menu.SetCustomButton("Paste copied tiles here", new RightClickProperty("Paste tiles here"));
                    menu.AddDivider();
                }
                // Positions are taken from the mouse on the main camera when the menu is built,
                // not when a button is pressed.
                menu.SetCustomButton("Create light source", new RightClickProperty("Create light at mouse pos", new ContentItem(
                    "", MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)))));
                menu.SetCustomButton("Create note here");
                menu.SetCustomButton("Create note here|Empty note", new RightClickProperty("Create note at mouse pos", new ContentItem(
                    "", new object[] { MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), new DrasavoNoteUpgrade("") })));
                // Each .rwnp note preset becomes an entry. A file that loads as a field category
                // is first wrapped in a new note named after that category.
                foreach (string s in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
                {
                    ContentItem item = DrasavoLibraryUpgrade.GetContentForFilepath(s);
                    if (item.Content is DrasavoNoteFieldCategory)
                    {
                        item.OverrideContent(new DrasavoNoteUpgrade(item.As<DrasavoNoteFieldCategory>().Name, item.As<DrasavoNoteFieldCategory>()));
                    }

                    menu.SetCustomButton("Create note here|" + item.As<DrasavoNoteUpgrade>().Name,
                        new RightClickProperty("Create note at mouse pos", new ContentItem("", new object[] { MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), item.As<DrasavoNoteUpgrade>() })));
                }

                // For each pack from AllPacks(false), the pack name and creator are placed between
                // the note label and the preset name.
                foreach (DrasavoPackMeta pack in DrasavoLibraryUpgrade.AllPacks(false))
                {
                    foreach (string s in FilesManager.FilesinDirectory(FilePathLocation.ReturnNotePresetsPath(), "*.rwnp"))
                    {
                        ContentItem item = DrasavoLibraryUpgrade.GetContentForFilepath(s);
                        if (item.Content is DrasavoNoteFieldCategory)
                        {
                            item.OverrideContent(new DrasavoNoteUpgrade(item.As<DrasavoNoteFieldCategory>().Name, item.As<DrasavoNoteFieldCategory>()));
                        }

                        menu.SetCustomButton("Create note here|" + pack.Name + " - " + pack.Creator + "|" + item.As<DrasavoNoteUpgrade>().Name,
                            new RightClickProperty("Create note at mouse pos", new ContentItem("",
                                new object[] { MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)),
                                item.As<DrasavoNoteUpgrade>() })));
                    }
                }

                menu.AddDivider();
                // Pings use the camera under the mouse instead of the main camera. The plain entry
                // and Standard Ping send the same command.
                menu.SetCustomButton("Ping here", new RightClickProperty("Ping here - standard", new ContentItem(null, MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))));
                menu.SetCustomButton("Ping here|Alert Ping", new RightClickProperty("Ping here - alert", new ContentItem(null, MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))));
                menu.SetCustomButton("Ping here|Question Ping", new RightClickProperty("Ping here - question", new ContentItem(null, MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))));
                menu.SetCustomButton("Ping here|Standard Ping", new RightClickProperty("Ping here - standard", new ContentItem(null, MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera))));
                menu.AddDivider();
                menu.SetCustomButton("Import content here", new RightClickProperty("Quick import at mouse pos", new ContentItem("", MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main)))));

                // Quick Access lists each shortcut in order, using its value as both the label and
                // the command.
                if (T3ShortcutManager.Shortcuts.Count > 0)
                {
                    menu.AddDivider();
                    menu.SetCustomButton("Quick Access");
                    foreach (KVPOrderedList<string>.KVPEntry<string> s in T3ShortcutManager.Shortcuts.Ordered)
                    {
                        menu.SetCustomButton("Quick Access|" + s.Value, new RightClickProperty(s.Value));
                    }
                }
            }
            else
            {
                // With a selection, the first object under the mouse whose preset is selected
                // receives the right click. A click anywhere else clears the selection.
                List<MapClickableObject> objects = MapRaycast.AllObjectsUnderMouse(CameraManagement.MouseOnCamera);

                bool hitTile = false;
                if (objects.Count > 0)
                {
                    foreach (MapClickableObject obj in objects)
                    {
                        if (SelectedContentManager.IsPresetSelected(obj.GetComponent<MapObjectUpgrade>().MyTile.TileInfo))
                        {
                            obj.GetComponent<MapObjectUpgrade>().TileRightClick();

                            hitTile = true;
                            break;
                        }
                    }
                }

                if (!hitTile)
                {
                    ClearTiles();
                }
            }
        }
    }

    public static void MapMiddleClick()
    {
        if (!MapRaycast.CursorOnUI)
        {
            // Forwards a middle click to the object that ObjectUnderMouse returns, when the cursor
            // is off the UI.
            MapClickableObject obj = MapRaycast.ObjectUnderMouse(CameraManagement.MouseOnCamera);
            if (obj != null)
            {
                obj.GetComponent<MapObjectUpgrade>().TileMiddleClick();
            }
        }
    }

    #endregion

    public static void ClearTiles()
    {
        instance.StopAllCoroutines();
        contentSelecting = false;

        if (tileHolder != null)
            tileHolder.Deselect();
    }

    /// <summary>
    /// Instance wrapper, so the static ClearTiles can be called through an object reference.
    /// </summary>
    public void ClearTilesWrapper()
    {
        ClearTiles();
    }

    /// <summary>
    /// Instance wrapper over the static DeleteTiles.
    /// </summary>
    public void DeleteTilesExternal()
    {
        DeleteTiles();
    }

    private static void DeleteTiles()
    {
        if (tileHolder == null)
        {
            return;
        }

        // Returns early when nothing is selected or a text box has focus, so pressing Delete in a
        // text field keeps the tiles.
        if (tileHolder.IsEmpty || TextBoxActive.isInTextbox)
        {
            return;
        }

        if (tileHolder != null)
            tileHolder.Delete();
        else
            CreateTileGrouper();

        OverlayManager.instance.RefreshOverlays();
    }

    #region Grouping

    /// <summary>
    /// Copies the given presets into a new group under the next group number. It then takes each
    /// preset out of its old group's list and sets its GroupID. The old group stays as a key even
    /// when emptied.
    /// </summary>
    public static void CreateGroup(List<DrasavoTilePresetBase> tiles)
    {
        if (groupedTiles == null)
        {
            groupedTiles = new();
        }

        List<DrasavoTilePresetBase> newGroup = new();

        foreach (DrasavoTilePresetBase preset in tiles)
        {
            newGroup.Add(preset);
        }

        int newGroupNo = NextGroupNo;

        groupedTiles.Add(newGroupNo, newGroup);

        foreach (DrasavoTilePresetBase preset in newGroup)
        {
            if (preset.GroupID != -1 && groupedTiles.ContainsKey(preset.GroupID))
            {
                // The old group ID may no longer be a key, for example after DisbandGroup
                // removed it.
                groupedTiles[preset.GroupID].Remove(preset);
            }
            preset.SetGroupID(newGroupNo);
        }
    }

    /// <summary>
    /// Creates the group's list on demand. A tile already in that list is left as it is, so it is
    /// never added twice.
    /// </summary>
    public static void AddToGroup(DrasavoTilePresetBase tile, int groupNo)
    {
        if (!groupedTiles.ContainsKey(groupNo))
        {
            groupedTiles.Add(groupNo, new());
        }

        if (groupedTiles[groupNo].Contains(tile))
        {
            return;
        }

        tile.SetGroupID(groupNo);
        groupedTiles[groupNo].Add(tile);
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller change the group. An unknown
    /// number gives a new empty list that is not stored.
    /// </summary>
    public static List<DrasavoTilePresetBase> GetAllObjectsInGroup(int groupNo)
    {
        if (!groupedTiles.ContainsKey(groupNo))
        {
            return new();
        }

        return groupedTiles[groupNo];
    }

    /// <summary>
    /// For each grouped preset given, removes its whole group entry and sets its GroupID to -1.
    /// Members not in the list keep their GroupID, but with the key gone, SelectTile and
    /// SelectTilesOverTime no longer expand their group. An empty list does nothing.
    /// </summary>
    public static void DisbandGroup(List<DrasavoTilePresetBase> tiles)
    {
        if (tiles.Count == 0)
        {
            return;
        }

        foreach (DrasavoTilePresetBase preset in tiles)
        {
            if (preset.GroupID > -1)
            {
                if (groupedTiles.ContainsKey(preset.GroupID))
                {
                    groupedTiles.Remove(preset.GroupID);
                }
                preset.SetGroupID(-1);
            }
        }
    }

    /// <summary>
    /// Increments first, so with prevGroupNo at 4 the call returns 5 and leaves 5 stored; each read
    /// of the property uses up a number.
    /// </summary>
    public static int NextGroupNo => ++prevGroupNo;

    #endregion
}
