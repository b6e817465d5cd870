/*
 * Tracks map objects whose tile content could not be loaded, grouped under a "blank" form of their
 * preset made by BlankPreset, and lets the UI swap, refresh or delete every object of a group at
 * once. Objects are registered with AddMissingContent. ReplaceMissingContent records the chosen
 * replacement and starts a coroutine that updates one object per frame, either retargeting the
 * object's tile or, for a group preset, spawning that group's members in its place through
 * CreateGroupTiles. Every public lookup first converts its argument with BlankPreset, so keys and
 * queries share one form. Clearing the map discards both dictionaries and stops running
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class CartographerMissingContent : MonoBehaviour
{
    /// <summary>
    /// Maps a blank preset to every object registered as missing it. A key's list gains one entry
    /// per AddMissingContent call, so an object added twice appears twice.
    /// </summary>
    Dictionary<DrasavoTilePresetBase, List<MapObjectUpgrade>> missingContentObjects;
    /// <summary>
    /// Maps a blank missing preset to the blank form of the replacement chosen for it. A later
    /// replacement for the same key overwrites the earlier one.
    /// </summary>
    Dictionary<DrasavoTilePresetBase, DrasavoTilePresetBase> presetReplacement;
    // Object whose level the next group replacement is placed relative to; read when that
    // coroutine starts.
    MapObjectUpgrade groupSourceObject;

    void Start()
    {
        // The subscription rebuilds the dictionaries whenever the map is cleared, and the direct
        // call makes sure they exist from Start on.
        MapManagerUpgrade.OnMapCleared += ResetDictionary;
        ResetDictionary();
    }

    void ResetDictionary()
    {
        missingContentObjects = new Dictionary<DrasavoTilePresetBase, List<MapObjectUpgrade>>();
        presetReplacement = new Dictionary<DrasavoTilePresetBase, DrasavoTilePresetBase>();

        // Stops replacement and group-spawning coroutines, so none keeps enumerating lists from
        // the map that was just cleared.
        StopAllCoroutines();
    }

    public void AddMissingContent(MapObjectUpgrade obj)
    {
        Debug.Log("Blank 1: " + obj.MyTile.TileInfo?.ToString());
        // Objects whose tile infos reduce to the same blank preset share one list.
        DrasavoTilePresetBase blank = BlankPreset(obj.MyTile.TileInfo);
        Debug.Log("Blank 2: " + blank?.ToString());
        if (!missingContentObjects.ContainsKey(blank))
        {
            missingContentObjects.Add(blank, new List<MapObjectUpgrade>());
        }
        missingContentObjects[blank].Add(obj);
    }
    public static DrasavoTilePresetBase BlankPreset(DrasavoTilePresetBase preset)
    {
        // The empty-path copy is rewrapped in the same subtype as the input, tested in the order
        // shown, so the first matching type decides the wrapper. Anything matching none becomes a
        // plain DrasavoTilePresetBase.
        DrasavoTilePresetBase blankPreset = DrasavoTilePresetBase.PresetEmptyPath(preset);
        if (preset is DrasavoTilePresetRepeatable)
        {
            blankPreset = new DrasavoTilePresetRepeatable(blankPreset, true);
        }
        else if (preset is DrasavoTilePresetTileable)
        {
            blankPreset = new DrasavoTilePresetTileable(blankPreset, true);
        }
        else if (preset is DrasavoTilePresetVideo)
        {
            blankPreset = new DrasavoTilePresetVideo(blankPreset, true);
        }
        else if (preset is DrasavoTilePresetGroup)
        {
            blankPreset = new DrasavoTilePresetGroup(blankPreset, true);
        }
        else if (preset is DrasavoTilePresetContentLink)
        {
            blankPreset = new DrasavoTilePresetContentLink(blankPreset, true);
        }
        else
        {
            blankPreset = new DrasavoTilePresetBase(blankPreset, true);
        }
        return blankPreset;
    }
    public void ReplaceMissingContent(DrasavoTilePresetBase presetToReplace, DrasavoTilePresetBase newPreset)
    {
        DrasavoTilePresetBase blankPresetToReplace = BlankPreset(presetToReplace);
        Debug.Log("Missing content exist: " + missingContentObjects.ContainsKey(presetToReplace).ToString());
        // Does nothing unless some object was registered under the blank form, so no replacement
        // is recorded for untracked presets.
        if (missingContentObjects.ContainsKey(blankPresetToReplace))
        {
            Debug.Log("Content exists");
            if (!presetReplacement.ContainsKey(blankPresetToReplace))
            {
                presetReplacement.Add(blankPresetToReplace,  null);
            }
            // Stored in blank form so that PresetReplaced and ReplacedContentForPreset, which also
            // blank their argument, find it.
            presetReplacement[blankPresetToReplace] = BlankPreset(newPreset);
            Debug.Log("Replacing blank preset with new preset: " + presetReplacement[blankPresetToReplace]?.ToString());
            Debug.Log("Previous preset: " + blankPresetToReplace?.ToString());
            // The coroutine gets the blank key for the lookup, but it gets the unblanked new
            // preset, which is what the tiles receive.
            StartCoroutine(ReplaceMissingContentOverTime(blankPresetToReplace, newPreset));
        }
    }
    /// <summary>
    /// Works through one object per frame. The key's list must not gain entries while this runs, or
    /// the foreach throws.
    /// </summary>
    IEnumerator ReplaceMissingContentOverTime(DrasavoTilePresetBase presetToReplace, DrasavoTilePresetBase newPreset)
    {
        foreach (MapObjectUpgrade mapObj in missingContentObjects[presetToReplace])
        {
            if (newPreset is not DrasavoTilePresetGroup)
            {
                // Reassigned on every pass, so from the second object on, PresetForPlacement is
                // applied to the previous pass's result. The video checks below read this
                // converted value.
                presetToReplace = DrasavoTilePresetBase.PresetForPlacement(presetToReplace);
                mapObj.MyTile.TileInfo.SetNewTile(newPreset);
                mapObj.MyTile.TileInfo.SetCategoryExternal(newPreset.Category);

                Debug.Log("Preset sort order before: " + mapObj.MyTile.TileInfo.SortingOrder);
                // Only a switch between video and non-video changes the tile info's wrapper type
                // and the placement type. Replacing like with like keeps both.
                if (newPreset is DrasavoTilePresetVideo && presetToReplace is not DrasavoTilePresetVideo)
                {
                    mapObj.MyTile.OverrideTileInfo(new DrasavoTilePresetVideo(mapObj.MyTile.TileInfo, true));
                    mapObj.MyTile._placementType = MapOptions.ObjectPlacementType.Video;
                }
                else if (presetToReplace is DrasavoTilePresetVideo && newPreset is not DrasavoTilePresetVideo)
                {
                    mapObj.MyTile.OverrideTileInfo(new DrasavoTilePresetBase(mapObj.MyTile.TileInfo, true));
                    mapObj.MyTile._placementType = MapOptions.ObjectPlacementType.Object;
                }
                if (mapObj.LoadFailed)
                {
                    mapObj.Initialize(mapObj.MyTile);
                }
                else
                {
                    mapObj.FullRefresh();
                }
            }
            else
            {
                // Set just before CreateGroupTiles starts, and that coroutine reads it on its
                // first line. Unity runs a started coroutine up to its first yield inside
                // StartCoroutine, so the next object cannot overwrite the field first.
                groupSourceObject = mapObj;
                StartCoroutine(CreateGroupTiles(newPreset, mapObj.MyTile.TileInfo.Position.ToVector2(), GameObject.FindGameObjectWithTag("MapTileHolder").transform, presetToReplace));
            }
            yield return null;
        }
    }
    public void RefreshMissingContent(DrasavoTilePresetBase preset)
    {
        // Normalizes the argument, then swaps in the dictionary's own key instance when one
        // matches with ==. If nothing is found, the indexer below throws, so callers must pass a
        // preset that is tracked.
        preset = BlankPreset(preset);
        Debug.Log("Preset: " + preset?.ToString());
        foreach (DrasavoTilePresetBase key in missingContentObjects.Keys)
        {
            if (key == preset)
            {
                preset = key;
                break;
            }
        }
        foreach (MapObjectUpgrade mapObj in missingContentObjects[preset])
        {
            if (mapObj.LoadFailed)
            {
                mapObj.Initialize(mapObj.MyTile);
            }
            else
            {
                mapObj.FullRefresh();
            }
        }
    }
    /// <summary>
    /// Spawns each member of a group preset as a new map object, one per frame, using member
    /// positions and levels as offsets from the replaced object. For example, a replaced object at
    /// (10, 4) on level 2 and a member at offset (1, -1) on level 1 give a new tile at (11, 3) on
    /// level 3.
    /// </summary>
    IEnumerator CreateGroupTiles(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder, DrasavoTilePresetBase presetToReplace)
    {
        var baseLevel = groupSourceObject.MyTile.TileInfo.MapLevel;
        GameObject loadBar = Instantiate(Resources.Load("Prefabs/UI/LoadBar"), CanvasManager.PopunderCanvas) as GameObject;
        LoadBar bar = loadBar.GetComponent<LoadBar>();

        List<MapObjectUpgrade> allObjs = new List<MapObjectUpgrade>();

        DrasavoTilePresetGroup p = currentPreset as DrasavoTilePresetGroup;
        bar.Initialize(p.GroupObjects.Count, true);

        // Read once, so every member joins the same group number.
        int nextGroupNo = TileManager.NextGroupNo;

        foreach (DrasavoMapTileUpgradeBase t in (currentPreset as DrasavoTilePresetGroup).GroupObjects)
        {
            // Moved on every pass so the load bar stays over the spawn point while the camera
            // moves.
            loadBar.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main));

            DrasavoMapTileUpgradeBase copyBase = new DrasavoMapTileUpgradeBase(t);
            copyBase.TileInfo.SetPosition(mousePos + t.TileInfo.Position.ToVector2());
            // Group member levels are offsets from the replaced object's level.
            copyBase.TileInfo.SetMapLevel(baseLevel + t.TileInfo.MapLevel);

            GameObject tileObj = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            tileObj.GetComponent<MapObjectUpgrade>().Initialize(new DrasavoMapTileUpgradeBase(copyBase));

            allObjs.Add(tileObj.GetComponent<MapObjectUpgrade>());

            TileManager.AddToGroup(tileObj.GetComponent<MapObjectUpgrade>().MyTile.TileInfo, nextGroupNo);

            bar.AddProcessedObject();
            yield return null;
        }
        Destroy(loadBar);
    }
    public void DeleteMissingContent(DrasavoTilePresetBase preset)
    {
        preset = BlankPreset(preset);
        Debug.Log("Missing content exists: " + missingContentObjects.ContainsKey(preset).ToString() + " -- " + preset?.ToString());
        if (missingContentObjects.ContainsKey(preset))
        {
            // Each tracked object is removed from the current map's tiles and its GameObject is
            // destroyed. Then the whole key is dropped, so the preset no longer appears in
            // MissingPresets.
            foreach (MapObjectUpgrade mapObj in missingContentObjects[preset])
            {
                MapManagerUpgrade.CurrentMap.RemoveTile(mapObj.MyTile);

                Destroy(mapObj.gameObject);
            }
            missingContentObjects.Remove(preset);
        }
    }

    /// <summary>
    /// Built fresh on every read: each key goes through BlankPreset again and the list is sorted by
    /// PresetName. Callers that read it inside a loop rebuild it each time.
    /// </summary>
    public List<DrasavoTilePresetBase> MissingPresets
    {
        get
        {
            List<DrasavoTilePresetBase> blankPresets = new List<DrasavoTilePresetBase>();
            foreach (DrasavoTilePresetBase p in missingContentObjects.Keys)
            {
                blankPresets.Add(BlankPreset(p));
            }
            return blankPresets.OrderBy(x => x.PresetName).ToList();
        }
        private set { }
    }

    public bool PresetReplaced(DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetBase blankPreset = BlankPreset(preset);
        return presetReplacement.ContainsKey(blankPreset);
    }

    public DrasavoTilePresetBase ReplacedContentForPreset(DrasavoTilePresetBase preset)
    {
        DrasavoTilePresetBase blankPreset = BlankPreset(preset);
        if (!presetReplacement.ContainsKey(blankPreset))
        {
            // No replacement has been recorded for the blank form of this preset.
            return null;
        }
        return presetReplacement[blankPreset];
    }
}
