/*
 * Tracks the map objects currently selected, keeps one highlight UI object per selected object,
 * and serves as a parent transform that the selection is re-parented under so it can be moved,
 * rotated or flipped as one. Initialize subscribes to static input, right-click, update and
 * map-cleared events, and a map clear unsubscribes and re-runs Initialize. Adding a tile only
 * queues its highlight, and ManualUpdate builds at most one highlight per call. Removing a tile
 * sets a flag, and the next ManualUpdate recalculates the middle: it unparents the tiles, measures
 * their bounds, moves the holder to the middle, re-parents them, then recomputes the listener
 * flag, radius and snap point. Group presets run from CreateGroupPreset through the name prompt to
 * ConfirmGroupObjectPreset, and FinaliseGroupPreset is called once the preset is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TileHolder : MonoBehaviour
{
    /// <summary>
    /// Set in Initialize, so it points at whichever holder was initialized last.
    /// </summary>
    public static TileHolder instance;

    /// <summary>
    /// Deselect, Clear and both Order methods replace this list with a new object rather than
    /// clearing it, so a list obtained earlier through SelectedTiles keeps its old contents.
    /// </summary>
    private List<MapObjectUpgrade> selectedTiles;

    /// <summary>
    /// Each highlight is hidden and moved under Condemner.condemnPile when its tile leaves the
    /// selection; no code here destroys it.
    /// </summary>
    private Dictionary<MapObjectUpgrade, GameObject> selectedTilesUI;
    /// <summary>
    /// Unselected tiles are re-parented here, both when they leave the selection and while the
    /// middle is being recalculated.
    /// </summary>
    public Transform tileHolder;

    /// <summary>
    /// Half of the larger side of the padded bounding box from SetTotalRadius. It is passed to the
    /// group thumbnail.
    /// </summary>
    [HideInInspector] public float totalObjectRadius = 0f;
    /// <summary>
    /// World position of the holder after the last middle recalculation.
    /// </summary>
    [HideInInspector] public Vector2 trueMiddle;
    /// <summary>
    /// Midpoint of the radius-padded bounds built from the tiles' stored positions, as opposed to
    /// trueMiddle, which comes from the extent rectangles.
    /// </summary>
    [HideInInspector] public Vector2 centerPoint;

    /// <summary>
    /// Middle of only those selected tiles that match the snap mode chosen in SetSnapPoint.
    /// </summary>
    [HideInInspector] public Vector2 snapPosition;
    /// <summary>
    /// Snapshot of the selection taken by CreateGroupPreset and kept until FinaliseGroupPreset
    /// empties it.
    /// </summary>
    public List<MapObjectUpgrade> groupPresetObjects;

    /// <summary>
    /// Both extents stay zero until the first middle recalculation fills them.
    /// </summary>
    private Vector2 topLeftExtents = Vector2.zero;
    private Vector2 bottomRightExtents = Vector2.zero;


    /// <summary>
    /// Written by LightUpdateTest and by SetTrueMiddlePosition; listenerSelected is written by
    /// ListenerTest.
    /// </summary>
    [HideInInspector] public bool triggersLightingChange = false;
    [HideInInspector] public bool listenerSelected = false;


    /// <summary>
    /// Deferred request flag: several requests within one update collapse into a single
    /// recalculation in ManualUpdate.
    /// </summary>
    private bool calculateNewMiddle = false;

    /// <summary>
    /// Tiles waiting for a highlight box; ManualUpdate dequeues one per call, so at most one prefab
    /// is instantiated per update.
    /// </summary>
    private Queue<MapObjectUpgrade> selectionBoxesToCreate;





    /// <summary>
    /// The queue and both collections are created before the child loop because AddTile enqueues
    /// into the queue and writes to the collections. Every child that already carries a
    /// MapObjectUpgrade starts out selected. The event subscriptions at the end are removed again
    /// in NewMap and OnDestroy.
    /// </summary>
    public void Initialize(Transform holder)
    {
        instance = this;

        selectionBoxesToCreate = new Queue<MapObjectUpgrade>();

        MapManagerUpgrade.OnMapCleared += NewMap;

        selectedTiles = new List<MapObjectUpgrade>();
        selectedTilesUI = new Dictionary<MapObjectUpgrade, GameObject>();

        tileHolder = holder;
        for (int i = 0; i < transform.childCount; i++)
        {
            // Children without a MapObjectUpgrade, such as other holder parts, are skipped.
            if (transform.GetChild(i).GetComponent<MapObjectUpgrade>())
            {
                // With multiDrag false and a fresh empty list, the Contains test in AddTile fails,
                // so even a held Ctrl takes the add branch here.
                AddTile(transform.GetChild(i).GetComponent<MapObjectUpgrade>(), false, false);
            }
        }

        // Clears any recalculation request left over from before a re-initialization.
        calculateNewMiddle = false;

        InputManager.OnCancel += Deselect;
        InputManager.OnHotkeyPressed += ProcessHotkey;

        RightClickButton2.OnButtonPressed += ProcessRightClick;

        EverythingManager.OnUpdate += ManualUpdate;
    }

    /// <summary>
    /// Right-click menu entries carry the same command strings as hotkeys, so both are handled by
    /// one switch.
    /// </summary>
    void ProcessRightClick(RightClickProperty p)
    {
        ProcessHotkey(p.Command);
    }

    /// <summary>
    /// Strings that match no case are ignored. Group and Ungroup still run on an empty selection,
    /// passing an empty list to TileManager.
    /// </summary>
    void ProcessHotkey(string function)
    {
        switch (function)
        {
            case "Duplicate":
                // Duplicating nothing would still record a create action, so an empty selection
                // returns early.
                if (selectedTiles.Count <= 0) return;
                Duplicate(false);
                break;
            case "Duplicate - Randomise":
                if (selectedTiles.Count <= 0) return;
                Duplicate(true);
                break;
            case "Group":
                List<DrasavoTilePresetBase> toGroup = new List<DrasavoTilePresetBase>();
                foreach (MapObjectUpgrade t in selectedTiles)
                {
                    toGroup.Add(t.MyTile.TileInfo);
                }

                TileManager.CreateGroup(toGroup);
                break;
            case "Ungroup":
                List<DrasavoTilePresetBase> toUngroup = new List<DrasavoTilePresetBase>();
                foreach (MapObjectUpgrade t in selectedTiles)
                {
                    toUngroup.Add(t.MyTile.TileInfo);
                }

                TileManager.DisbandGroup(toUngroup);
                break;
            case "Create Group Preset":
                // CreateGroupPreset is reached only when every selected tile carries the same
                // non-negative group id.
                if (AllTilesInSameGroup)
                {
                    CreateGroupPreset();
                }

                break;
        }
    }

    /// <summary>
    /// A tile dequeued here gets its box only if it is still marked selected and has none yet. For
    /// example, three tiles added in one frame get their boxes over the next three calls, and a
    /// tile deselected in between is skipped.
    /// </summary>
    void ManualUpdate()
    {
        if (selectionBoxesToCreate.Count > 0)
        {
            MapObjectUpgrade t = selectionBoxesToCreate.Dequeue();
            if (t.MyTile.TileInfo.selected && !selectedTilesUI.ContainsKey(t))
            {
                CreateSelectionBox(t);
            }
        }
        // Runs after the box step, and the flag is cleared only after the recalculation has
        // finished.
        if (calculateNewMiddle)
        {
            SetTrueMiddlePosition();
            calculateNewMiddle = false;
        }
    }

    /// <summary>
    /// All five handlers are removed before Initialize adds them again, so each stays registered
    /// once per holder. Initialize then replaces the lists and re-adds the holder's current
    /// children as selected.
    /// </summary>
    void NewMap()
    {
        MapManagerUpgrade.OnMapCleared -= NewMap;
        InputManager.OnCancel -= Deselect;
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        EverythingManager.OnUpdate -= ManualUpdate;

        Initialize(tileHolder);
    }

    /// <summary>
    /// Returns the live list. It is swapped for a new list on deselect, clear or reorder, so
    /// callers should read it again instead of caching it.
    /// </summary>
    public List<MapObjectUpgrade> SelectedTiles { get => selectedTiles; }

    public bool AllTilesInSameGroup
    {
        get
        {
            // -2 marks that no group id has been seen yet; any negative id on a tile means the
            // tile is ungrouped and fails the test at once. Example: ids 4, 4 give true; 4, 5 give
            // false; -1 gives false. An empty selection returns true.
            int id = -2;

            foreach (MapObjectUpgrade t in selectedTiles)
            {
                if (t.MyTile.TileInfo.GroupID < 0) return false;
                if (id == -2) id = t.MyTile.TileInfo.GroupID;
                if (t.MyTile.TileInfo.GroupID != id) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Same add path as AddTile, but with no Ctrl toggle. Neither path sets the middle
    /// recalculation flag.
    /// </summary>
    public void AddTileDirectly(MapObjectUpgrade t)
    {
        if (!selectedTiles.Contains(t) && t != null)
        {
            selectedTiles.Add(t);
            SelectedContentManager.AddSelectedContent(t.MyTile.TileInfo);

            t.TileClicked();
            t.MyTile.TileInfo.SelectEvent();

            if (!selectedTilesUI.ContainsKey(t))
            {
                selectionBoxesToCreate.Enqueue(t);
            }
        }


        // Move handles are dropped as soon as a selected line shares the selection with other
        // content, or when the selection count is otherwise not exactly one.
        if (SelectedContentManager.LineSelected && SelectedContentManager.NoOfSelectedContent != 1)
        {
            ContentMoveHandle.RemoveCurrentHandles();
        }
    }

    /// <summary>
    /// A plain Ctrl-click on a tile that is already selected toggles it off. Drag selection
    /// (multiDrag) and group selection (asGroup) only ever add. A null tile falls through both
    /// branches.
    /// </summary>
    public void AddTile(MapObjectUpgrade t, bool multiDrag, bool asGroup = false)
    {
        if (!multiDrag && !asGroup && selectedTiles.Contains(t) && InputManager.CtrlHeld)
        {
            //Deselect
            t.MyTile.TileInfo.DeselectEvent();

            // TileManager.RemoveTile is called before the content manager and highlight are
            // updated.
            TileManager.RemoveTile(t);

            SelectedContentManager.RemoveSelectedContent(t.MyTile.TileInfo);

            // The dictionary entry is removed whether or not a highlight existed; Remove on a
            // missing key does nothing.
            if (selectedTilesUI.ContainsKey(t))
            {
                selectedTilesUI[t].SetActive(false);
                selectedTilesUI[t].transform.parent = Condemner.condemnPile;

            }

            selectedTilesUI.Remove(t);
            return;
        }
        else if (!selectedTiles.Contains(t) && t != null)
        {
            selectedTiles.Add(t);
            SelectedContentManager.AddSelectedContent(t.MyTile.TileInfo);

            t.TileClicked();
            t.MyTile.TileInfo.SelectEvent();

            // The box is built later by ManualUpdate, not during the click.
            if (!selectedTilesUI.ContainsKey(t))
            {
                selectionBoxesToCreate.Enqueue(t);
            }

        }

        if (SelectedContentManager.LineSelected && SelectedContentManager.NoOfSelectedContent != 1)
        {
            ContentMoveHandle.RemoveCurrentHandles();
        }
    }

    /// <summary>
    /// Builds the box at once, bypassing the queue and its ContainsKey check. Callers must ensure
    /// the tile has no box yet, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public void AddSelectionBoxExternal(MapObjectUpgrade tile)
    {
        CreateSelectionBox(tile);
    }

    private void CreateSelectionBox(MapObjectUpgrade tile)
    {
        // The prefab is loaded through Resources on every call and parented to the canvas returned
        // for display 0.
        GameObject go = Instantiate(Resources.Load("Prefabs/Map/ContentSelectedIcon"), CanvasManager.PopunderCanvasForDisplay(0)) as GameObject;
        go.GetComponent<ObjSeelctionHighlight>().Initialize(tile);
        selectedTilesUI.Add(tile, go);
    }

    public void OrderDescending()
    {
        // Sorts by the layer order MapLayerManagerUpgrade gives each tile's preset, highest first.
        // LINQ ordering is stable, so equal orders keep their previous relative order.
        selectedTiles = selectedTiles.OrderByDescending(o => MapLayerManagerUpgrade.GetOrderForContent(o.gameObject.GetComponent<MapObjectUpgrade>().MyTile.TileInfo)).ToList();
    }
    public void OrderAscending()
    {
        selectedTiles = selectedTiles.OrderBy(o => MapLayerManagerUpgrade.GetOrderForContent(o.gameObject.GetComponent<MapObjectUpgrade>().MyTile.TileInfo)).ToList();
    }

    /// <summary>
    /// The tile returns to tileHolder and a recalculation is flagged so the holder re-centres on
    /// the tiles that remain. The empty check below runs even when t was not selected. Outside
    /// build mode, an empty selection triggers a full Deselect.
    /// </summary>
    public void RemoveTile(MapObjectUpgrade t)
    {
        if (selectedTiles.Contains(t))
        {
            t.TileUnclicked();
            t.transform.parent = tileHolder;


            selectedTiles.Remove(t);

            if (selectedTilesUI.ContainsKey(t))
            {
                selectedTilesUI[t].SetActive(false);
                selectedTilesUI[t].transform.parent = Condemner.condemnPile;
            }

            selectedTilesUI.Remove(t);

            SelectedContentManager.RemoveSelectedContent(t.MyTile.TileInfo);


            FlagTrueMiddleCalculation();
        }


        if (selectedTiles.Count == 0 && !SelectedContentManager.BuildMode)
        {
            Deselect();
        }
    }

    /// <summary>
    /// Unlike Deselect, this leaves the content manager, move handles and holder scale unchanged,
    /// and it does not check highlight objects for null.
    /// </summary>
    public void Clear()
    {
        Debug.Log("Clearing!");
        foreach (MapObjectUpgrade t in selectedTiles)
        {
            if (t != null)
            {
                t.transform.parent = tileHolder;
                t.TileUnclicked();
            }
        }

        selectionBoxesToCreate = new Queue<MapObjectUpgrade>();
        selectedTiles = new List<MapObjectUpgrade>();

        // The loop finishes before the dictionary is replaced, so the collection is never modified
        // while it is being enumerated.
        foreach (MapObjectUpgrade key in selectedTilesUI.Keys)
        {
            selectedTilesUI[key].SetActive(false);
            selectedTilesUI[key].transform.parent = Condemner.condemnPile;
        }

        selectedTilesUI = new Dictionary<MapObjectUpgrade, GameObject>();

        MapObjectTransforms.instance.gameObject.SetActive(false);
    }

    public void Deselect()
    {
        try
        {
            // The content manager and line handles are touched only when something was selected.
            // The list, queue and highlight resets below always run.
            if (selectedTiles != null && selectedTiles.Count > 0)
            {
                if (SelectedContentManager.LineSelected)
                {
                    ContentMoveHandle.RemoveCurrentHandles();
                }

                SelectedContentManager.RemoveAllSelectedContent();
                foreach (MapObjectUpgrade t in selectedTiles)
                {
                    // Unity-destroyed tiles compare equal to null and are skipped instead of being
                    // re-parented.
                    if (t != null)
                    {
                        t.transform.parent = tileHolder;
                        t.TileUnclicked();
                    }
                }
            }

            selectedTiles = new List<MapObjectUpgrade>();

            selectionBoxesToCreate = new Queue<MapObjectUpgrade>();

            foreach (MapObjectUpgrade key in selectedTilesUI.Keys)
            {
                // Highlights destroyed elsewhere compare equal to null and are skipped.
                if (selectedTilesUI[key] != null)
                {
                    selectedTilesUI[key].SetActive(false);
                    selectedTilesUI[key].transform.parent = Condemner.condemnPile;
                }
            }

            selectedTilesUI = new Dictionary<MapObjectUpgrade, GameObject>();

            // Restores unit scale so the next selection does not inherit a scale applied to this
            // one.
            transform.localScale = Vector3.one;

            MapObjectTransforms.instance.gameObject.SetActive(false);
        }

        catch (Exception e)
        {
            // Logs the fields that Deselect touches before raising the exception again.
            Debug.Log("DESELECT ERROR: ");
            Debug.Log("Me: " + transform);
            Debug.Log("Selected tiles: " + selectedTiles);
            Debug.Log("Selected tiles UI: " + selectedTilesUI);
            Debug.Log("Holder: " + tileHolder);
            Debug.Log("Condemn pile: " + Condemner.condemnPile);
            Debug.Log("StackTrace:\n" + e.StackTrace);
            throw new Exception(e.Message, e.InnerException);
        }



    }

    public bool HasObjects
    {
        get
        {
            return selectedTiles.Count != 0;
        }
    }

    public bool IsEmpty
    {
        get
        {
            return selectedTiles.Count == 0;
        }
    }

    public void ForceShadowUpdate()
    {
        foreach (MapObjectUpgrade t in selectedTiles)
        {
            t.RefreshDropShadow();
        }
    }

    public void Delete()
    {
        // The undo action gets an array copy taken before Deselect swaps the list out at the end.
        MapActionManager.AddAction(new MapActionDelete(selectedTiles.ToArray()));


        foreach (MapObjectUpgrade t in selectedTiles)
        {
            t.TriggerDelete();
            t.MyTile.TileInfo.Deleted();

            // Each deleted tile reports its position, true radius and map level, so the affected
            // area is updated per tile.
            MapManagerUpgrade.MapChanged(t.gameObject.transform.position, UIUtilities.ObjectTrueRadius(t.gameObject), t.MyTile.TileInfo.MapLevel);
        }
        Deselect();
    }

    /// <summary>
    /// Copies go under tileHolder, not this holder, so the originals stay selected and the copies
    /// start unselected. Copies of tiles that shared a source group id are grouped together into a
    /// new group. Example: A and B in group 3 plus ungrouped C give A' and B' grouped, with C' left
    /// alone.
    /// </summary>
    public void Duplicate(bool randomise)
    {
        Dictionary<int, List<MapObjectUpgrade>> groups = new Dictionary<int, List<MapObjectUpgrade>>();
        List<MapObjectUpgrade> duplicates = new List<MapObjectUpgrade>();

        for (int i = 0; i < selectedTiles.Count; i++)
        {
            GameObject go = Instantiate(GameObjectReference.instance.mapBaseObject, tileHolder);

            DrasavoMapTileUpgradeBase newOb = new DrasavoMapTileUpgradeBase();

            newOb.Duplicate(selectedTiles[i].MyTile);

            // The DuplicateToken call is made only for content-link presets.
            if (newOb.TileInfo is DrasavoTilePresetContentLink)
            {
                ((DrasavoTilePresetContentLink)newOb.TileInfo).DuplicateToken();
            }

            if (randomise)
            {
                // Each property shifts by a float drawn from the symmetric range around zero; for
                // example, hue 0.5 with randomHue 0.1 lands between 0.4 and 0.6.
                newOb.TileInfo.SetHue(newOb.TileInfo.Hue + UnityEngine.Random.Range(-MapPlacementOptions.randomHue, MapPlacementOptions.randomHue));
                newOb.TileInfo.SetSaturation(newOb.TileInfo.Saturation + UnityEngine.Random.Range(-MapPlacementOptions.randomSaturation, MapPlacementOptions.randomSaturation));
                newOb.TileInfo.SetBrightness(newOb.TileInfo.Brightness + UnityEngine.Random.Range(-MapPlacementOptions.randomBrightness, MapPlacementOptions.randomBrightness));
                newOb.TileInfo.SetRotation(newOb.TileInfo.Rotation + UnityEngine.Random.Range(-MapPlacementOptions.randomRotation, MapPlacementOptions.randomRotation), true);

                // Both scale axes are multiplied by one shared factor, so proportions are kept;
                // (1, 2) times 1.2 gives (1.2, 2.4).
                newOb.TileInfo.SetScale(new SVector2(newOb.TileInfo.Scale.ToVector2() * UnityEngine.Random.Range(MapPlacementOptions.randomScaleMin, MapPlacementOptions.randomScaleMax)), true);
            }


            go.GetComponent<MapObjectUpgrade>().Initialize(newOb, false);

            int id = selectedTiles[i].MyTile.TileInfo.GroupID;

            if (id >= 0)
            {
                if (!groups.ContainsKey(id))
                {
                    groups.Add(id, new List<MapObjectUpgrade>());
                }

                groups[id].Add(go.GetComponent<MapObjectUpgrade>());
            }

            duplicates.Add(go.GetComponent<MapObjectUpgrade>());

        }

        foreach (int i in groups.Keys)
        {
            List<DrasavoTilePresetBase> toGroup = new List<DrasavoTilePresetBase>();
            foreach (MapObjectUpgrade t in groups[i])
            {
                toGroup.Add(t.MyTile.TileInfo);
            }

            TileManager.CreateGroup(toGroup);
        }


        // All copies are recorded as a single create action.
        MapActionManager.AddAction(new MapActionCreate(duplicates.ToArray()));
        if (MapOptions.duplicateOffset)
        {
            // This moves the holder, and with it any tiles currently parented to it, 0.15 units
            // along x.
            transform.position += new Vector3(0.15f, 0, 0);
        }
    }

    public void CreateGroupPreset()
    {
        // The snapshot is taken before the prompt because the name arrives later through the
        // callback.
        groupPresetObjects = new List<MapObjectUpgrade>();
        foreach (MapObjectUpgrade mo in selectedTiles)
        {
            groupPresetObjects.Add(mo);
        }

        PromptManager.InputPrompt("Name your new Group Preset", ConfirmGroupObjectPreset, "");
    }

    private void ConfirmGroupObjectPreset(string name)
    {
        // A null or empty name returns and leaves the snapshot in groupPresetObjects.
        if (String.IsNullOrEmpty(name)) return;

        OrderAscending();
        // This only sets the flag, so the centerPoint and totalObjectRadius read below hold the
        // values from the last completed recalculation.
        FlagTrueMiddleCalculation();
        DrasavoTilePresetGroup group = new DrasavoTilePresetGroup(name, groupPresetObjects, centerPoint);


        foreach (MapObjectUpgrade mo in selectedTiles)
        {
            // Barrier tiles keep their layer; every other selected tile is moved to the
            // GroupThumbnail layer before the thumbnail is generated.
            if (mo.MyTile._placementType != MapOptions.ObjectPlacementType.Barrier)
            {
                mo.gameObject.layer = LayerMask.NameToLayer("GroupThumbnail");
            }
        }

        CreateGroupThumbnail.instance.GenerateThumbnail(group, centerPoint, totalObjectRadius, true);
    }

    /// <summary>
    /// Refreshes every object in the snapshot, then empties it. The null guard covers a call made
    /// before any preset was started.
    /// </summary>
    public void FinaliseGroupPreset()
    {
        if (groupPresetObjects == null)
        {
            groupPresetObjects = new List<MapObjectUpgrade>();
        }

        foreach (MapObjectUpgrade mo in groupPresetObjects)
        {
            mo.FullRefresh();
        }

        groupPresetObjects = new List<MapObjectUpgrade>();
    }

    /// <summary>
    /// Returns a new array, which is empty when the list is null.
    /// </summary>
    public GameObject[] GetAllTilesAsGameObject()
    {
        List<GameObject> gameObjects = new List<GameObject>();

        if (selectedTiles != null)
        {
            foreach (MapObjectUpgrade mo in selectedTiles)
            {
                gameObjects.Add(mo.gameObject);
            }
        }

        return gameObjects.ToArray();
    }

    public GameObject[] GetAllObjectsAsGameObject()
    {
        List<GameObject> gameObjects = new List<GameObject>();

        if (selectedTiles != null)
        {
            foreach (MapObjectUpgrade mo in selectedTiles)
            {
                gameObjects.Add(mo.gameObject);
            }
        }

        return gameObjects.ToArray();
    }

    public void FlipHorizontalPosition()
    {
        foreach (MapObjectUpgrade t in selectedTiles)
        {
            // Negating local x mirrors each tile across the holder's vertical axis when the tile
            // is parented to the holder. The world position is then written back to the preset,
            // and the rotation is negated (30 becomes -30).
            t.transform.localPosition = new Vector3(-t.transform.localPosition.x, t.transform.localPosition.y, t.transform.localPosition.z);

            t.MyTile.TileInfo.SetPosition(t.transform.position);
            t.MyTile.TileInfo.SetRotation(-t.MyTile.TileInfo.Rotation, true);
        }
    }

    public void FlipVerticalPosition()
    {
        foreach (MapObjectUpgrade t in selectedTiles)
        {
            t.transform.localPosition = new Vector3(t.transform.localPosition.x, -t.transform.localPosition.y, t.transform.localPosition.z);

            t.MyTile.TileInfo.SetPosition(t.transform.position);
            // Rotation minus twice itself equals the negated rotation, so 30 becomes 30 - 60 =
            // -30, the same value the horizontal flip gives.
            t.MyTile.TileInfo.SetRotation(t.MyTile.TileInfo.Rotation - (2 * t.MyTile.TileInfo.Rotation), true);
        }
    }

    public void FlagTrueMiddleCalculation()
    {
        Debug.Log("Flagging true middle calculation");
        // ManualUpdate does the work on its next call.
        calculateNewMiddle = true;
    }

    public void LightUpdateTest()
    {
        triggersLightingChange = false;

        foreach (MapObjectUpgrade tile in selectedTiles)
        {
            if (tile == null) continue;

            // The flag becomes true if any tile has a light, blocks anything, is an ambience
            // preset, has a vision mesh child, or is a content link. The loop stops at the first
            // such tile.
            triggersLightingChange = triggersLightingChange || tile.MyTile.TileInfo.HasLight || tile.MyTile.TileInfo.Blocking.BlocksAnything || tile.MyTile.TileInfo is DrasavoTilePresetAmbiencePreset || tile.GetComponentInChildren<MapObjectVisionMeshGen>() != null || tile.MyTile.TileInfo as DrasavoTilePresetContentLink != null;
            if (triggersLightingChange) break;
        }

    }

    public void ListenerTest()
    {
        listenerSelected = false;

        foreach (MapObjectUpgrade tile in selectedTiles)
        {
            if (tile == null) continue;

            // For a content link, a note file at the content path with its extension replaced is
            // looked up. The flag is set only if that note resolves and has a listener field.
            if (tile.MyTile.TileInfo is DrasavoTilePresetContentLink && FilesManager.FileExistsRelative(((DrasavoTilePresetContentLink)tile.MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote")))
            {
                ContentItem ci = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(((DrasavoTilePresetContentLink)tile.MyTile.TileInfo).ContentPath.ReplaceExtension(".rwnote"));

                if (ci != null)
                {
                    DrasavoNoteUpgrade cNote = ci.As<DrasavoNoteUpgrade>();

                    if (cNote != null)
                    {
                        if (cNote.Fields.ListenerField != null)
                        {
                            listenerSelected = true;
                            return;
                        }
                    }
                }
            }

            // Otherwise an active ambience on any tile sets the flag. The method returns at the
            // first match either way.
            if (tile.MyTile.TileInfo.Ambience.Active)
            {
                listenerSelected = true;
                return;
            }
        }
    }




    void SetTrueMiddlePosition()
    {
        Debug.Log("Setting true middle");

        try
        {
            if (selectedTiles == null) return;
            if (selectedTiles.Count == 0) return;


            // Walking backwards means a removal does not shift indices that are still to be
            // visited.
            for (int i = selectedTiles.Count - 1; i >= 0; i--)
            {
                if (selectedTiles[i] == null)
                {
                    selectedTiles.RemoveAt(i);
                }
            }

            //Reparent yourself.
            foreach (MapObjectUpgrade tile in selectedTiles)
            {
                if (tile == null || tile.gameObject == null) continue;

                // Only tiles still under this holder are unparented, so moving the holder below
                // leaves them where they are.
                if (tile.transform.parent == transform)
                {
                    tile.transform.SetParent(tileHolder);
                }
            }


            // Rotation is reset before the extents are measured. A lone tile instead lends the
            // holder its own rotation, so the holder lines up with it.
            transform.eulerAngles = new Vector3(0, 0, 0);
            if (selectedTiles.Count == 1 && selectedTiles[0] != null)
            {
                transform.eulerAngles = new Vector3(0, 0, selectedTiles[0].MyTile.TileInfo.Rotation);
            }

            List<Rect> objsAsRects = new List<Rect>();

            foreach (MapObjectUpgrade tile in selectedTiles)
            {
                //Safety stuff
                if (tile == null || tile.MyTile == null || tile.MyTile.TileInfo == null) continue;

                Rect r = UIUtilities.ObjectTrueExtents(tile);

                objsAsRects.Add(r);
            }

            // The holder moves to the middle of the extent rectangles while no tiles are attached.
            transform.position = UIUtilities.TrueMiddlePoint(objsAsRects).ToVector2();
            topLeftExtents = UIUtilities.TopLeftExtents(objsAsRects).ToVector2();
            bottomRightExtents = UIUtilities.BottomRightExtents(objsAsRects).ToVector2();

            trueMiddle = transform.position;

            triggersLightingChange = false;

            // Uses the same lighting test as LightUpdateTest, but it does not stop early, because
            // every tile still has to be re-parented.
            foreach (MapObjectUpgrade tile in selectedTiles)
            {
                if (tile == null) continue;

                triggersLightingChange = triggersLightingChange || tile.MyTile.TileInfo.HasLight || tile.MyTile.TileInfo.Blocking.BlocksAnything || tile.MyTile.TileInfo is DrasavoTilePresetAmbiencePreset || tile.GetComponentInChildren<MapObjectVisionMeshGen>() != null || tile.MyTile.TileInfo as DrasavoTilePresetContentLink != null;




                // SetParent keeps world positions by default, so tiles stay in place while
                // becoming children of the re-centred holder.
                tile.transform.SetParent(transform);

            }

            ListenerTest();


            // Both helpers read the cleaned list, so null entries removed above do not count.
            SetTotalRadius();
            SetSnapPoint();
        }
        catch (Exception e)
        {
            // Logs the holder and selection state before raising the exception again.
            Debug.Log("Tile holder error! " + e.Message);
            Debug.Log("Tile holder: " + gameObject);
            Debug.Log("Tile holder transform: " + gameObject.transform);
            Debug.Log("Selected content: " + selectedTiles);
            Debug.Log("Number of tiles: " + selectedTiles.Count);
            foreach (MapObjectUpgrade tile in selectedTiles)
            {
                Debug.Log("Tile: " + tile);
                Debug.Log("GameObject: " + tile.gameObject);
            }
            Debug.Log("Error location: " + e.StackTrace);
            throw (e);
        }
    }

    void SetSnapPoint()
    {

        // Lower modes win: 0 is a non-brush tile and ends the loop at once, 1 is any other
        // placement type, 2 is line, 3 is brush tile, 4 is barrier, and 10 means nothing has been
        // seen yet. Example: a barrier plus a line gives mode 2, so only the line sets the snap
        // point.
        int snapMode = 10;

        foreach (MapObjectUpgrade tile in selectedTiles)
        {
            if (tile == null) continue;

            if (tile.MyTile._placementType == MapOptions.ObjectPlacementType.Tile)
            {
                if (tile.MyTile._brushType == MapOptions.PlacementType.Brush)
                {
                    if (snapMode > 3)
                    {
                        snapMode = 3;
                        continue;
                    }
                }
                else
                {
                    snapMode = 0;
                    break;

                }

            }
            else if (tile.MyTile._placementType == MapOptions.ObjectPlacementType.Line)
            {
                if (snapMode > 2)
                {
                    snapMode = 2;
                }
            }
            else if (tile.MyTile._placementType == MapOptions.ObjectPlacementType.Barrier)
            {
                if (snapMode > 4)
                {
                    snapMode = 4;
                }
            }
            else if (snapMode > 1)
            {
                snapMode = 1;
            }
        }

        List<Rect> objsAsRects = new List<Rect>();

        foreach (MapObjectUpgrade tile in selectedTiles)
        {
            if (tile == null) continue;

            //Just for safety
            if (tile.MyTile == null)
            {
                Debug.Log("Null object: " + tile.name);
                continue;
            }
            if (tile.MyTile.TileInfo == null)
            {
                Debug.Log("Null preset: " + tile.name);
                continue;
            }


            // Only tiles of the winning category contribute their extents. Mode 1 filters by a
            // Single brush type rather than by placement type.
            if ((snapMode == 0 && tile.MyTile._placementType == MapOptions.ObjectPlacementType.Tile && tile.MyTile._brushType != MapOptions.PlacementType.Brush) ||
                (snapMode == 1 && tile.MyTile._brushType == MapOptions.PlacementType.Single) ||
                (snapMode == 2 && tile.MyTile._placementType == MapOptions.ObjectPlacementType.Line) ||
                (snapMode == 3 && tile.MyTile._placementType == MapOptions.ObjectPlacementType.Tile && tile.MyTile._brushType == MapOptions.PlacementType.Brush) ||
                (snapMode == 4 && tile.MyTile._placementType == MapOptions.ObjectPlacementType.Barrier))
            {
                Rect r = UIUtilities.ObjectTrueExtents(tile);

                objsAsRects.Add(r);
            }

        }

        snapPosition = UIUtilities.TrueMiddlePoint(objsAsRects).ToVector2();

    }

    /// <summary>
    /// Pads each tile's stored position by its true radius and takes the overall box. Example:
    /// (0,0) and (4,0), each with radius 1, give x from -1 to 5 and y from -1 to 1, so the radius
    /// is max(6, 2) / 2 = 3 and the centre is (2, 0).
    /// </summary>
    void SetTotalRadius()
    {

        float minX = float.PositiveInfinity;
        float minY = float.PositiveInfinity;

        float maxX = float.NegativeInfinity;
        float maxY = float.NegativeInfinity;

        foreach (MapObjectUpgrade tile in selectedTiles)
        {
            if (tile == null) continue;

            float observeRange = UIUtilities.ObjectTrueRadius(tile.gameObject);

            minX = Mathf.Min(minX, tile.MyTile.TileInfo.Position.x - observeRange);
            minY = Mathf.Min(minY, tile.MyTile.TileInfo.Position.y - observeRange);

            maxX = Mathf.Max(maxX, tile.MyTile.TileInfo.Position.x + observeRange);
            maxY = Mathf.Max(maxY, tile.MyTile.TileInfo.Position.y + observeRange);

        }

        //overall max extent
        totalObjectRadius = Mathf.Max(Mathf.Abs(maxX - minX), Mathf.Abs(maxY - minY)) / 2;


        //Also get absolute derived middle point
        centerPoint = new Vector2(Mathf.Lerp(minX, maxX, 0.5f), Mathf.Lerp(minY, maxY, 0.5f));

    }

    public Vector2 TopLeftExtents { get => topLeftExtents; }
    public Vector2 BottomRightExtents { get => bottomRightExtents; }

    void OnDestroy()
    {
        // Removes every handler added in Initialize so the static events stop calling this
        // destroyed component.
        MapManagerUpgrade.OnMapCleared -= NewMap;
        InputManager.OnCancel -= Deselect;
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        EverythingManager.OnUpdate -= ManualUpdate;
        Debug.Log("Tile holder destroyed!");
    }

}
