/*
 * Assigns sprite sorting orders to map content by stacking map levels in ascending key order: each
 * level gets a block of terrain layers, a gap of DISTANCE_BETWEEN_LEVELS, its object layers, and
 * another gap. The static sorted level list and the cached start layer per level are shared state;
 * NewMap resets both, and after content or levels change, RefreshLevelStartLayers must run before
 * layers are read. RefreshLayers then flags presets whose stored order falls in the affected range
 * and notifies grid, lighting and vision code. Move methods let the level object reorder the
 * content, then refresh the span between the old and new layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapLayer
{
    public int _mapSortOrder;
    public GameObject _mapObject;
    public bool _isTerrain;

    /// <summary>
    /// The constructor ends by calling SetSortOrder, so the wrapped object's tile info receives the
    /// order as soon as the layer is built.
    /// </summary>
    public MapLayer(int sortOrder, GameObject g, bool terrain, bool fromMapLoad)
    {
        _mapSortOrder = sortOrder;
        _mapObject = g;
        _isTerrain = terrain;
        SetSortOrder(sortOrder);
    }

    /// <summary>
    /// Stores the order and forwards it through the object's MapObjectUpgrade component to its tile
    /// info; a null object only updates the field.
    /// </summary>
    public void SetSortOrder(int order)
    {
        _mapSortOrder = order;
        try
        {
            if (_mapObject != null)
            {
                _mapObject.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetSortOrder(order);
            }
        } catch(Exception ex)
        {
            // Logs each link of the component chain, so the log shows which one was missing, then
            // rethrows.
            Debug.Log("Map object: " + _mapObject);
            Debug.Log("Map object name: " + _mapObject.name);
            Debug.Log("Map object component: " + _mapObject.GetComponent<MapObjectUpgrade>());
            Debug.Log("Map object tile: " + _mapObject.GetComponent<MapObjectUpgrade>().MyTile);
            Debug.Log("Map object tile info: " + _mapObject.GetComponent<MapObjectUpgrade>().MyTile.TileInfo);

            throw ex;
        }
    }

    public void SetSortOrderTemp(int order)
    {
    }

    public void ClearTempSortOrder()
    {
    }

    public void RemoveAll()
    {
        _mapObject = null;
    }
}

/// <summary>
/// Static registry that turns a level and an in-level sort order into a global sorting order, and
/// keeps rendered objects in step when that mapping changes.
/// </summary>
public class MapLayerManagerUpgrade
{
    /// <summary>
    /// Bottom of the global order range; the lowest level starts here, and later levels stack
    /// upward from it.
    /// </summary>
    private const int MAP_START_LEVEL = Int16.MinValue;
    /// <summary>
    /// Gap left after each terrain block and each object block; the drop shadow, grid and lighting
    /// layers sit inside these gaps.
    /// </summary>
    private const int DISTANCE_BETWEEN_LEVELS = 4;

    /// <summary>
    /// Keyed by level number, so enumeration runs from the lowest level upward, which is the
    /// stacking order LevelStartLayer relies on.
    /// </summary>
    private static SortedList<int, MapLevelUpgrade> _levels;
    /// <summary>
    /// Cache of LevelStartLayer for every known level, rebuilt in full by RefreshLevelStartLayers.
    /// </summary>
    private static Dictionary<int, int> _levelStartLayers;

    public static event MapTilePreseListEvent OnLayersUpdated;
    public static event MapTilePreseListEvent OnContentRemoved;
    public static event MapTilePreseListEvent OnContentAdded;

    /// <summary>
    /// Subscribes to map clear and load, then starts with one empty level 0.
    /// </summary>
    public static void Initialize()
    {
        MapManagerUpgrade.OnMapCleared += NewMap;
        MapManagerUpgrade.OnMapLoaded += MapLoaded;
        NewMap();
    }

    public static void NewMap()
    {
        _levels = new SortedList<int, MapLevelUpgrade>();
        _levels.Add(0, new MapLevelUpgrade(0));
        RefreshLevelStartLayers();
    }

    /// <summary>
    /// A loaded map can shift every level, so the whole Int16 range is flagged for a layer update.
    /// </summary>
    private static void MapLoaded(DrasavoMapUpgrade map)
    {
        RefreshLevelStartLayers();
        RefreshLayers(MAP_START_LEVEL, Int16.MaxValue);
    }

    public static int GetOrderForContent(DrasavoTilePresetBase u)
    {
        int level = u.MapLevel;
		bool onTerrain = u.OnTerrainLayer;
		return _levels[level].GetLayerForContent(u, onTerrain);
    }

    /// <summary>
    /// Same sum as LayerForObject, but with a sort order passed in. Example: start -32768, three
    /// terrain layers, sortOrder 2 off terrain gives -32768 + 3 + 4 + 2 = -32759.
    /// </summary>
    public static int GetHypotheticalLayer(int mapLevel, int sortOrder, bool onTerrain)
    {
        Debug.Log("All level start layers:");

        foreach (int i in _levelStartLayers.Keys)
        {
            Debug.Log(i + ": " + _levelStartLayers[i]);
        }

        MapLevelUpgrade level = GetLevel(mapLevel);
        int baseLayer = TerrainLayerStart(mapLevel);
        Debug.Log("Layer 1: " + baseLayer);
        if (onTerrain)
        {
            baseLayer += sortOrder;
            Debug.Log("Layer 2: " + baseLayer);
        }
        else
        {
            baseLayer += (level.TerrainLayerCount + DISTANCE_BETWEEN_LEVELS + sortOrder);
            Debug.Log("Layer 3: " + baseLayer);
        }

        return baseLayer;
    }


    public static MapLevelUpgrade CurrentLevel
    {
        get
        {
            return GetLevel(MapOptions.mapLevel);
        }
    }

    /// <summary>
    /// Checks without creating the level, unlike GetLevel.
    /// </summary>
    public static bool LevelHasContent(int level)
    {
        if (!_levels.ContainsKey(level))
        {
            return false;
        }

        return _levels[level].NoOfContentOnLevel > 0;
    }

    /// <summary>
    /// Creates a missing level on demand, so any lookup adds an empty level; an empty level takes
    /// no room in LevelStartLayer.
    /// </summary>
    public static MapLevelUpgrade GetLevel(int level)
    {
        if (!_levels.ContainsKey(level))
        {
            _levels.Add(level, new MapLevelUpgrade(level));
        }

        return _levels[level];
    }

    /// <summary>
    /// Returns level numbers in ascending order because it walks the sorted keys.
    /// </summary>
    public static List<int> AllLevelsWithContent
    {
        get
        {
            List<int> allLevels = new List<int>();
            foreach (int i in _levels.Keys)
            {
                if (_levels[i].NoOfContentOnLevel > 0)
                {
                    allLevels.Add(i);
                }
            }

            return allLevels;
        }
    }

    /// <summary>
    /// Global layer = start of the terrain or object block of the object's level, plus its order
    /// inside that level.
    /// </summary>
    public static int LayerForObject(DrasavoTilePresetBase obj)
    {
        if (obj.OnTerrainLayer)
        {
            return TerrainLayerStart(obj.MapLevel) + GetOrderForContent(obj);
        }

        return ObjectLayerStart(obj.MapLevel) + GetOrderForContent(obj);
    }

    public static void SetCorrectLayer(MapObjectUpgrade obj)
    {
        int layer = LayerForObject(obj.MyTile.TileInfo);

        // Writes only when the preset's stored order or the renderer's current order differs from
        // the computed layer, and never for objects whose load failed.
        if ((obj.MyTile.TileInfo.LayerOrder != layer && !obj.LoadFailed) || (obj.Renderer.MyRenderer().sortingOrder != layer && !obj.LoadFailed))
        {
            // Built-in barrier assets are moved to the "Barrier" sorting layer; the order is still
            // set below.
            if(obj.MyTile.TileInfo.PresetName == "Barrier" && LoadedTiles.IsBuiltInAsset(obj.MyTile.TileInfo))
			{
                obj.Renderer.MyRenderer().sortingLayerName = "Barrier";
            }

            obj.Renderer.MyRenderer().sortingOrder = layer;
            obj.MyTile.TileInfo.SetLayerOrder(layer);
        }
    }

    /// <summary>
    /// Sums the blocks of every lower level that has content. Example: level 0 with 3 terrain and 5
    /// object layers gives level 1 a start of -32768 + 3 + 4 + 5 + 4 = -32752; an empty level 0
    /// would leave it at -32768.
    /// </summary>
    public static int LevelStartLayer(int level)
    {
        int startLayer = MAP_START_LEVEL;

        if (_levels == null)
        {
            NewMap();
        }

        // Stops at the requested key; if that key is absent, the sum covers every level.
        foreach (int i in _levels.Keys)
        {
            if (i == level)
            {
                break;
            }
            MapLevelUpgrade currentLevel = GetLevel(i);
            if (currentLevel.NoOfContentOnLevel != 0)
            {
                startLayer += currentLevel.TerrainLayerCount;
                startLayer += DISTANCE_BETWEEN_LEVELS;
                startLayer += currentLevel.ObjectLayerCount;
                startLayer += DISTANCE_BETWEEN_LEVELS;
            }
        }

        return startLayer;
    }

    /// <summary>
    /// Rebuilds the cache from scratch, so levels added since the last rebuild get their start, and
    /// all later starts shift.
    /// </summary>
    public static void RefreshLevelStartLayers()
    {
        _levelStartLayers = new Dictionary<int, int>();
        foreach (int i in _levels.Keys)
        {
            _levelStartLayers.Add(i, LevelStartLayer(i));
        }
    }

    public static int TerrainLayerStart(int level)
    {
        if (_levels == null)
        {
            NewMap();
        }

        // An unknown level is created, then the whole cache is rebuilt so it has an entry.
        if (!_levelStartLayers.ContainsKey(level))
        {
            GetLevel(level);
            RefreshLevelStartLayers();
        }

        return _levelStartLayers[level];
    }

    /// <summary>
    /// Example: start -32768 and three terrain layers give -32768 + 3 + 4 = -32761.
    /// </summary>
    public static int ObjectLayerStart(int level)
    {
        return TerrainLayerStart(level) + GetLevel(level).TerrainLayerCount + DISTANCE_BETWEEN_LEVELS;
    }

    /// <summary>
    /// Placed two above the level's last object layer, inside the gap above it. Example: start
    /// -32768, 3 terrain, 5 object layers give -32754.
    /// </summary>
    public static int LightingLayer(int level)
    {
        if (!_levelStartLayers.ContainsKey(level))
        {
            GetLevel(level);
            RefreshLevelStartLayers();
        }
        int levelStartLayer = _levelStartLayers[level];
        MapLevelUpgrade mapLevel = GetLevel(level);
        return levelStartLayer + mapLevel.TerrainLayerCount + DISTANCE_BETWEEN_LEVELS + mapLevel.ObjectLayerCount + 2;
    }

    /// <summary>
    /// Sits one above the terrain block, inside the terrain–object gap, below the grid layer.
    /// </summary>
    public static int DropShadowLayer(int level)
    {
        if (!_levelStartLayers.ContainsKey(level))
        {
            GetLevel(level);
            RefreshLevelStartLayers();
        }
        int levelStartLayer = _levelStartLayers[level];
        MapLevelUpgrade mapLevel = GetLevel(level);
        return levelStartLayer + mapLevel.TerrainLayerCount + 1;
    }

    /// <summary>
    /// Two above the terrain block, so the grid draws over the drop shadow layer and under all
    /// objects.
    /// </summary>
    public static int GridTerrainLayer(int level)
    {
        if (!_levelStartLayers.ContainsKey(level))
        {
            GetLevel(level);
            RefreshLevelStartLayers();
        }
        int levelStartLayer = _levelStartLayers[level];
        MapLevelUpgrade mapLevel = GetLevel(level);
        return levelStartLayer + mapLevel.TerrainLayerCount + 2;
    }

    /// <summary>
    /// Adding content can grow a level and push every higher layer up, so the refresh runs from the
    /// given layer to the top of the range.
    /// </summary>
    public static void ContentAdded(int layer)
    {
        RefreshLevelStartLayers();
        RefreshLayers(layer, Int16.MaxValue);
    }

    public static void ContentAddedEvent(DrasavoTilePresetBase preset)
    {
        OnContentAdded?.Invoke(new List<DrasavoTilePresetBase>() { preset });
    }

    public static void ContentRemoved(int layer)
    {
        RefreshLevelStartLayers();
        RefreshLayers(layer, Int16.MaxValue);
    }

    public static void ContentRemovedEvent(DrasavoTilePresetBase preset)
    {
        OnContentRemoved?.Invoke(new List<DrasavoTilePresetBase>() { preset });
    }

    /// <summary>
    /// The bounds may be passed in either order; min/max normalises them.
    /// </summary>
    private static void RefreshLayers(int from, int to)
    {
        int start = Mathf.Min(from, to);
        int end = Mathf.Max(from, to);
        List<DrasavoTilePresetBase> changedPresets = new List<DrasavoTilePresetBase>();

        if (MapManagerUpgrade.CurrentMap != null)
        {
            // Content is visited by level, then by stored layer, so the changed list comes out in
            // that order.
            foreach (DrasavoMapTileUpgradeBase i in MapManagerUpgrade.CurrentMap.AllContentDirectlyNoNull.OrderBy(x => x.TileInfo.MapLevel).ThenBy(x => x.TileInfo.LayerOrder))
            {
                if (i.TileInfo == null)
                {
                    continue;
                }

                // Widened by one on each side. Example: from 10 to 12 flags stored orders 9 to 13.
                if (i.TileInfo.LayerOrder >= start - 1 && i.TileInfo.LayerOrder <= end + 1)
                {
                    i.TileInfo.LayerUpdateRequired();
                    changedPresets.Add(i.TileInfo);
                }
            }
        }

        // These updates and the event run even when no preset matched, in which case the list is
        // empty.
        GridObject.UpdateGridLayering();
        ZippyLights2D.LayerUpdate();
        MapObjectVisionMeshGen.LayerUpdate();
        OnLayersUpdated?.Invoke(changedPresets);
    }

    /// <summary>
    /// Lets the level put this preset at the existing sorting order slot on the terrain or object
    /// side.
    /// </summary>
    public static void ContentReplaced(DrasavoTilePresetBase preset)
    {
        GetLevel(preset.MapLevel).ReplaceContent(preset.SortingOrder, preset.OnTerrainLayer, preset);
    }

    public static void MoveUpOneLayer(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;
        GetLevel(u.MapLevel).MoveUpOneLayer(u);
        // The refresh span runs from the old stored order to one past the order read after the
        // level's move.
        int toLayer = u.LayerOrder + 1;

        RefreshLayers(fromLayer, toLayer);
    }

    public static void MoveDownOneLayer(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;
        GetLevel(u.MapLevel).MoveDownOneLayer(u);
        int toLayer = u.LayerOrder - 1;

        RefreshLayers(fromLayer, toLayer);
    }

    public static void MoveToTop(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;
        GetLevel(u.MapLevel).MoveToTop(u);
        // The target is computed with LayerForObject, because a jump to the top can cross many
        // orders.
        int toLayer = LayerForObject(u);

        RefreshLayers(fromLayer, toLayer);
    }

    public static void MoveToBottom(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;
        GetLevel(u.MapLevel).MoveToBottom(u);
        int toLayer = LayerForObject(u);

        RefreshLayers(fromLayer, toLayer);
    }

    public static void MoveToSetLayer(DrasavoTilePresetBase u, int layer)
    {
        int fromLayer = u.LayerOrder;
        GetLevel(u.MapLevel).MoveToSetLayer(u, layer);
        int toLayer = LayerForObject(u);

        RefreshLayers(fromLayer, toLayer);
    }

    /// <summary>
    /// Content must be removed from the old level before the level number changes, since the old
    /// level is looked up by that number.
    /// </summary>
    public static void MoveUpOneLevel(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;

        //Get the previous level 
        MapLevelUpgrade oldLevel = GetLevel(u.MapLevel);

        //remove it from the old level
        oldLevel.RemoveContent(u, true);

        //Go up one level and add it to the new level
        u.SetMapLevel(u.MapLevel + 1);
        MapLevelUpgrade newLevel = GetLevel(u.MapLevel);
        newLevel.AddNewContent(u, u.OnTerrainLayer);

        //refresh your screen
        RefreshLevelStartLayers();
        // The span is widened by two gaps, to cover the shift of blocks between the two levels.
        int toLayer = LayerForObject(u) + 2 * DISTANCE_BETWEEN_LEVELS;
        RefreshLayers(fromLayer, toLayer);

        Debug.Log("Moved to level: " + u.MapLevel);
    }

    public static void MoveDownOneLevel(DrasavoTilePresetBase u)
    {
        int fromLayer = u.LayerOrder;

        //Get the previous level 
        MapLevelUpgrade oldLevel = GetLevel(u.MapLevel);

        //remove it from the old level
        oldLevel.RemoveContent(u, true);

        //Go down one level and add it to the new level
        u.SetMapLevel(u.MapLevel - 1);
        MapLevelUpgrade newLevel = GetLevel(u.MapLevel);

        newLevel.AddNewContent(u, u.OnTerrainLayer);

        //refresh your screen
        RefreshLevelStartLayers();
        int toLayer = LayerForObject(u);
        RefreshLayers(fromLayer, toLayer);
    }

    public static void MoveToLevel(DrasavoTilePresetBase u, int level)
    {
        int fromLayer = u.LayerOrder;
        int oldLevelLayer = u.MapLevel;

        //Get the previous level 
        MapLevelUpgrade oldLevel = GetLevel(u.MapLevel);

        //remove it from the old level
        oldLevel.RemoveContent(u, true);

        //change the level and add it to the new level
        u.SetMapLevel(level);
        MapLevelUpgrade newLevel = GetLevel(u.MapLevel);

        newLevel.AddNewContent(u, u.OnTerrainLayer);

        //refresh your screen
        RefreshLevelStartLayers();
        // The extra span grows with the levels crossed. Example: moving from level 0 to level 3
        // adds 3 × 2 × 4 = 24.
        int toLayer = LayerForObject(u) + Mathf.Abs(oldLevelLayer - level) * 2 * DISTANCE_BETWEEN_LEVELS;
        RefreshLayers(fromLayer, toLayer);
    }
}
