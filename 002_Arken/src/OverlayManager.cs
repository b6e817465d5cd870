/*
 * Draws small icon overlays over map content to show its flags (blocking, one-way blocking,
 * selection, locked, super-locked, hidden, content link, light, animated), and handles bulk lock
 * and unlock commands. Every rebuild has two steps: HideAllOverlays destroys every holder and
 * empties the static dictionary, then ShowAllOverlays starts a coroutine that walks the current
 * map's content. That coroutine gives each qualifying object one holder and adds one child icon
 * per overlay that applies to it. Each frame, Update moves every holder to its object's screen
 * position, and it rebuilds when the Alt key changes. The Lock methods change each piece's lock
 * flag and its click component, then rebuild at once. Map, option and hotkey events drive all of
 * this, and the static methods rely on Awake having set instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class OverlayManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static methods use it to stop and start coroutines, so calling them before
    /// Awake runs would fail.
    /// </summary>
    public static OverlayManager instance;
    public enum OverlayType { Lock, Hidden, ContentLink, Light, SuperLock, Selection, Animation, Blocking, BlockingDirection }
    /// <summary>
    /// Maps each map object to its holder UI object, which parents that object's icons. It is
    /// static and shared by every method, and HideAllOverlays replaces it with a new dictionary.
    /// </summary>
    static Dictionary<GameObject, GameObject> objectIconHolder;

    public GameObject lockAllcanvas;

    void Awake()
    {
        instance = this;
        objectIconHolder = new Dictionary<GameObject, GameObject>();
        // Clearing the map only removes overlays. Changing overlay settings queues a rebuild,
        // hotkeys go to ProcessCommand, and loading a map rebuilds at once.
        MapManagerUpgrade.OnMapCleared += HideAllOverlays;
        MapOptions.OnOverlaySettingsChanged += OverlayStateChanged;
        InputManager.OnHotkeyPressed += ProcessCommand;
        MapManagerUpgrade.OnMapLoaded += MapLoaded;
        altHeld = false;
        refreshQueued = false;
    }

    /// <summary>
    /// Rebuilds from MapManagerUpgrade.CurrentMap; the map passed in is not read.
    /// </summary>
    void MapLoaded(DrasavoMapUpgrade value)
    {
        HideAllOverlays();
        ShowAllOverlays();
    }

    /// <summary>
    /// Matches exact command strings to a lock method and a direction (true locks, false unlocks).
    /// Any other string falls through the switch and does nothing.
    /// </summary>
    void ProcessCommand(string command)
    {
        switch (command)
        {
            case "Lock all objects":
                LockAllObjects(true);
                break;
            case "Unlock all objects":
                LockAllObjects(false);
                break;

            case "Lock all tiles":
                LockAllTiles(true);
                break;
            case "Unlock all tiles":
                LockAllTiles(false);
                break;

            case "Lock all lines":
                LockAllRepeatables(true);
                break;
            case "Unlock all lines":
                LockAllRepeatables(false);
                break;

            case "Lock all animations":
                LockAllAnimations(true);
                break;
            case "Unlock all animations":
                LockAllAnimations(false);
                break;

            case "Lock all barriers":
                LockAllBarriers(true);
                break;
            case "Unlock all barriers":
                LockAllBarriers(false);
                break;

            case "Lock all terrain layer":
                LockAllTerrainLayer(true);
                break;
            case "Unlock all terrain layer":
                LockAllTerrainLayer(false);
                break;

            case "Lock all object layer":
                LockAllObjectLayer(true);
                break;
            case "Unlock all object layer":
                LockAllObjectLayer(false);
                break;
            case "Lock all content":
                LockEverything(true);
                break;
            case "Unlock all content":
                LockEverything(false);
                break;
        }
    }

    /// <summary>
    /// Ignores which overlay changed and its new state, and only queues a full rebuild.
    /// </summary>
    void OverlayStateChanged(string overlay, int state)
    {
        RefreshOverlays();
    }

    /// <summary>
    /// Set by RefreshOverlays and cleared in LateUpdate. Several requests in one frame therefore
    /// give a single rebuild.
    /// </summary>
    bool refreshQueued;
    public void RefreshOverlays()
    {
        refreshQueued = true;
    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update of the frame, so a refresh requested during Update is
        // handled in the same frame.
        if (refreshQueued)
        {
            HideAllOverlays();
            ShowAllOverlays();
            refreshQueued = false;
        }
    }

    public static void HideAllOverlays()
    {
        // Stops an unfinished ShowOverlays pass. The coroutine reads the static dictionary each
        // time, so without this it would keep adding icons to the new dictionary alongside the
        // next pass.
        instance.StopAllCoroutines();
        // Destroying a holder also destroys its child icons. The dictionary is then replaced
        // rather than cleared.
        foreach (GameObject g in objectIconHolder.Keys) Destroy(objectIconHolder[g]);
        objectIconHolder = new Dictionary<GameObject, GameObject>();
    }

    public static void ShowAllOverlays()
    {
        // Without a loaded map there is nothing to show. The holders have already been removed by
        // whoever called HideAllOverlays.
        if (MapManagerUpgrade.CurrentMap == null) return;

        // Only one ShowOverlays pass runs at a time; starting a new one cancels the old.
        instance.StopAllCoroutines();

        instance.StartCoroutine(instance.ShowOverlays());
    }

    /// <summary>
    /// Coroutine that builds every overlay icon for the current map and spreads the work over
    /// several frames. Each overlay test has the same shape: the object's flag must be set, then
    /// MapOptions.overlayState for that key must be 2 (always shown), or 1 with Alt held. For
    /// example, "Hidden" at state 1 shows its icon only while Alt is down.
    /// </summary>
    IEnumerator ShowOverlays()
    {
        Debug.Log("Show overlays triggered!");

        // Counts icons created since the last yield and drives the batching at the end of the
        // loop.
        int noOfOverlaysCreated = 0;

        if (MapManagerUpgrade.CurrentMap == null) yield break;
        if (MapManagerUpgrade.CurrentMap.AllContentDirectly == null)
            yield break;

        // The null test above is on AllContentDirectly, but the loop walks
        // AllContentDirectlyNoNull.
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull)
        {

            if (me == null) continue;
            if (me.MyObject == null) continue;
            // Inactive objects and, two checks further on, content on another map level than
            // MapOptions.mapLevel get no icons.
            if (!me.MyObject.activeSelf) continue;

            if (me.TileInfo == null) continue;

            if (me.TileInfo.MapLevel != MapOptions.mapLevel) continue;

            if (me.TileInfo.Blocking.Toggleable)
            {
                // Example: with overlayState["Blocking"] at 1, the icon appears only while altHeld
                // is true; at 2 it always appears; any other value hides it.
                if (((MapOptions.overlayState["Blocking"] == 1) && (altHeld)) || (MapOptions.overlayState["Blocking"] == 2))
                {
                    // The first overlay that applies to an object creates its holder. The holder
                    // is placed at the object's screen point on the popunder canvas for display 0,
                    // and later overlays for the same object add icons under that same holder.
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Blocking, "Blocking");
                    noOfOverlaysCreated++;
                }
            }

            // One-way blocking has its own overlay key, "BlockingDirection", separate from the
            // plain blocking overlay.
            if (me.TileInfo.Blocking.OneWay)
            {
                if (((MapOptions.overlayState["BlockingDirection"] == 1) && (altHeld)) || (MapOptions.overlayState["BlockingDirection"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.BlockingDirection, "BlockingDirection");
                    noOfOverlaysCreated++;
                }
            }

            // Selection has no flag test of its own, so this icon goes on every qualifying object
            // whenever the Selection overlay is showing.
            if (((MapOptions.overlayState["Selection"] == 1) && (altHeld)) || (MapOptions.overlayState["Selection"] == 2))
            {
                if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                {
                    objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                }

                (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Selection, "Selection");
                noOfOverlaysCreated++;
            }

            // A super-locked piece never gets the plain lock icon. It gets the SuperLocked icon
            // instead, and only for admin users, so other users see no lock icon on it. Note that
            // the overlayState keys here are "Locked" and "SuperLocked", not the enum names.
            if (me.TileInfo.Locked && (!me.TileInfo.SuperLocked))
            {
                if (((MapOptions.overlayState["Locked"] == 1) && (altHeld)) || (MapOptions.overlayState["Locked"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Lock, "Locked");
                    noOfOverlaysCreated++;
                }
            }

            if (me.TileInfo.SuperLocked && AccountManager.AdminUser)
            {
                if (((MapOptions.overlayState["SuperLocked"] == 1) && (altHeld)) || (MapOptions.overlayState["SuperLocked"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.SuperLock, "SuperLocked");
                    noOfOverlaysCreated++;
                }
            }

            if (me.TileInfo.Hidden)
            {
                if (((MapOptions.overlayState["Hidden"] == 1) && (altHeld)) || (MapOptions.overlayState["Hidden"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Hidden, "Hidden");
                    noOfOverlaysCreated++;
                }
            }

            // Chosen by the TileInfo's runtime type, not by a flag.
            if (me.TileInfo is DrasavoTilePresetContentLink)
            {
                if (((MapOptions.overlayState["ContentLink"] == 1) && (altHeld)) || (MapOptions.overlayState["ContentLink"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.ContentLink, "ContentLink");
                    noOfOverlaysCreated++;
                }
            }

            if (me.TileInfo.HasLight)
            {
                if (((MapOptions.overlayState["Light"] == 1) && (altHeld)) || (MapOptions.overlayState["Light"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), MapRaycast.MapToScreen(me.MyObject.transform.position, CameraManagement.GetCamera(CameraManagement.Cameras.Main)), Quaternion.identity, CanvasManager.PopunderCanvasForDisplay(0)) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Light, "Light");
                    noOfOverlaysCreated++;
                }
            }

            if (me.TileInfo.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                if (((MapOptions.overlayState["Animation"] == 1) && (altHeld)) || (MapOptions.overlayState["Animation"] == 2))
                {
                    if (me.MyObject != null && !objectIconHolder.ContainsKey(me.MyObject))
                    {
                        // Unlike the other overlays, this holder is parented to the object tagged
                        // "MapCanvas" and is not placed at the object's screen point here. Update
                        // moves it like every other holder.
                        objectIconHolder.Add(me.MyObject, Instantiate(Resources.Load("Prefabs/Map/MapOverlayIconHolder"), GameObject.FindGameObjectWithTag("MapCanvas").transform) as GameObject);
                    }

                    (Instantiate(Resources.Load("Prefabs/Map/MapOverlayIcon"), objectIconHolder[me.MyObject].transform) as GameObject).GetComponent<MapOverlayIcon>().Initialize(me.MyObject.GetComponent<MapObjectUpgrade>(), OverlayType.Animation, "Animation");
                    noOfOverlaysCreated++;
                }
            }

            // Pauses for one frame once 20 or more icons exist since the last pause. The test runs
            // only after each whole content entry, and one entry can add up to nine icons. A batch
            // can therefore reach 28: for example, 19 icons plus an entry that adds 9.
            if (noOfOverlaysCreated >= 20)
            {
                noOfOverlaysCreated = 0;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Alt state as seen at the last Update. ShowOverlays reads it, so a pass built after an Alt
    /// change uses the new value.
    /// </summary>
    bool altHeld;
    void Update()
    {
        // Keeps every holder over its object as the camera moves. Keys whose object has been
        // destroyed compare equal to null in Unity and are skipped.
        foreach (GameObject g in objectIconHolder.Keys)
        {
            if (g == null) continue;

            // Defaults to the object's own position, with z dropped.
            Vector2 pos = g.transform.position;

            if (g.GetComponent<LineRenderer>() != null)
            {
                LineRenderer lr = g.GetComponent<LineRenderer>();

                // A two-point line anchors its icon at the midpoint of its ends. The point is
                // passed through the object's transform before being projected.
                if (lr.positionCount == 2)
                {
                    pos = g.transform.TransformPoint((lr.GetPosition(0) + lr.GetPosition(1)) / 2);
                }
                if (lr.positionCount > 2)
                {
                    // Longer lines use the midpoint of the segment starting at index count/2 - 1.
                    // For example, 4 or 5 points give i = 1, which is the segment from point 1 to
                    // point 2, and 6 points give i = 2. A line with fewer than two points keeps
                    // the transform position.
                    int i = (lr.positionCount / 2) - 1;
                    pos = g.transform.TransformPoint((lr.GetPosition(i) + lr.GetPosition(i + 1)) / 2);
                }
            }

            Vector2 screenPos = MapRaycast.MapToScreen(pos, CameraManagement.GetCamera(CameraManagement.Cameras.Main));

            objectIconHolder[g].transform.position = screenPos;
        }

        // State-1 overlays depend on Alt, so both pressing and releasing Alt rebuild at once
        // instead of queuing a refresh.
        if (InputManager.AltHeld && !altHeld)
        {
            altHeld = true;
            HideAllOverlays();
            ShowAllOverlays();
        }
        else
        {
            if (altHeld != InputManager.AltHeld)
            {
                altHeld = false;
                HideAllOverlays();
                ShowAllOverlays();
            }
        }
    }

    /// <summary>
    /// Rebuilds at once, unlike RefreshOverlays, so the lock methods show their change in the same
    /// frame.
    /// </summary>
    static void ResetUI()
    {
        HideAllOverlays();
        ShowAllOverlays();
    }

    /// <summary>
    /// Affects only content placed as tiles. For each such piece that has an object, the lock flag
    /// is set and the MapClickableObject's enabled is set to the opposite of lockContent. This code
    /// reads TileInfo and the component without checking them for null.
    /// </summary>
    public static void LockAllTiles(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me._placementType != MapOptions.ObjectPlacementType.Tile) continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        // Rebuilds the overlays so the lock icons match the new flags.
        ResetUI();
    }

    /// <summary>
    /// Unlike several of the siblings here, this skips pieces without a clickable component.
    /// </summary>
    public static void LockAllObjects(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me._placementType != MapOptions.ObjectPlacementType.Object) continue;
            if (me.MyObject == null || me.TileInfo == null) continue;
            me.TileInfo.SetLocked(lockContent);
            if (me.MyObject.GetComponent<MapClickableObject>() != null)
            {
                me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
            }
        }
        ResetUI();
    }

    /// <summary>
    /// Affects pieces placed as lines.
    /// </summary>
    public static void LockAllRepeatables(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me._placementType != MapOptions.ObjectPlacementType.Line) continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }

    /// <summary>
    /// Filters on the Animated tile category rather than on placement type. It reads TileInfo
    /// before the object null check.
    /// </summary>
    public static void LockAllAnimations(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me.TileInfo.Category != DrasavoTileUpgrade.TileCategory.Animated) continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }

    /// <summary>
    /// Picks pieces by the video preset type, and skips pieces that have no object or no TileInfo.
    /// </summary>
    public static void LockAllVideo(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me.MyObject == null || me.TileInfo == null) continue;
            if (me.TileInfo is DrasavoTilePresetVideo)
            {
                me.TileInfo.SetLocked(lockContent);
                if (me.MyObject.GetComponent<MapClickableObject>() != null)
                {
                    me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
                }
            }
        }
        ResetUI();
    }

    /// <summary>
    /// Picks pieces by the content link preset type, with the same null skips as the video lock.
    /// </summary>
    public static void LockAllContentLink(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me.MyObject == null || me.TileInfo == null) continue;
            if (me.TileInfo is DrasavoTilePresetContentLink)
            {
                me.TileInfo.SetLocked(lockContent);
                if (me.MyObject.GetComponent<MapClickableObject>() != null)
                {
                    me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
                }
            }
        }
        ResetUI();
    }

    /// <summary>
    /// Affects pieces whose TileInfo is on the terrain layer. LockAllObjectLayer takes exactly the
    /// other pieces, so the two together cover all content.
    /// </summary>
    public static void LockAllTerrainLayer(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (!me.TileInfo.OnTerrainLayer) continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }

    public static void LockAllObjectLayer(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me.TileInfo.OnTerrainLayer) continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }

    public static void LockAllBarriers(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            // Only built-in assets whose preset name is exactly "Barrier" count as barriers.
            if (!LoadedTiles.IsBuiltInAsset(me.TileInfo)) continue;
            if (me.TileInfo.PresetName != "Barrier") continue;
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }

    /// <summary>
    /// Affects every piece that has an object, whatever its type or layer.
    /// </summary>
    public static void LockEverything(bool lockContent)
    {
        if (MapManagerUpgrade.CurrentMap == null) return;
        foreach (DrasavoMapTileUpgradeBase me in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            if (me.MyObject == null) continue;
            me.TileInfo.SetLocked(lockContent);
            me.MyObject.GetComponent<MapClickableObject>().enabled = !lockContent;
        }
        ResetUI();
    }
}
