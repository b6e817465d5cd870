/*
 * Holds one map's saved state: placed tiles, bookmarks, fog-of-war chunks keyed by map level, and
 * the grid, lighting, drop shadow, background and player-camera settings. The class is
 * [Serializable], so these fields are written and read together, while the events and the unsaved
 * flag are not. Three constructors build it: a fresh map with defaults, a copy of another
 * ArkenMapUpgrade that shares many of its collections, and a conversion from a legacy ArkenMap.
 * Before saving, UpdateAllTiles pulls live values from MapOptions, FogOfWarOptions, AmbientLight
 * and the cameras into the fields. After loading, the Load methods and FinaliseMapPlacement push
 * them back into the scene, and deserialization callbacks first fill defaults and then repair
 * bookmarks and missing objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoW;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class ArkenMapUpgrade
{
    /// <summary>
    /// Starts at 0.5, and SetDefaultValues assigns the same value before deserialized data arrives,
    /// so a save without this field also loads with 0.5. SetTimeOfDay copies AmbientLight's value
    /// in at save time, and LoadAmbientLight hands it back.
    /// </summary>
    private float _timeOfDay = 0.5f;
    
    /// <summary>
    /// Not serialized, so a loaded map starts clean. It is set by the mutators and by the
    /// OnMapChanged handler, and cleared by UpdateAllTiles, RemoveUnsavedFlag, the new-map
    /// constructor and both deserialization callbacks.
    /// </summary>
    [NonSerialized]
    private bool _unsavedChanges;

    private string _name;
    /// <summary>
    /// Pack name and pack creator are set only through SetPack and SetPackCreator; none of the
    /// constructors fill them.
    /// </summary>
    private string _pack;
    private string _packCreator;

    /// <summary>
    /// Both dates hold DateTime.ToFileTime values written as decimal strings. LastModified returns
    /// the raw string, while CreationDate parses it back into a date.
    /// </summary>
    private string _lastModifiedDate;
    private string _creator;
    private string _creationDate;

    private string _description;

    private bool _canBeCommercialized;
    /// <summary>
    /// Every placed tile, including converted invisible walls. Entries or their TileInfo may be
    /// null; AllTilesPlaced, AllContentDirectlyNoNull and GetMapTileForUID skip those. TilesCheck
    /// and RecalculateNextUID recreate the list when it is null.
    /// </summary>
    private List<ArkenMapTileUpgradeBase> _tiles;

    /// <summary>
    /// The copy and legacy constructors rebuild this rather than share it. EnsureLegacySupport
    /// creates one, not following the sun, when a loaded save has none.
    /// </summary>
    private MapDropShadowProperties _dropShadow;
    
    /// <summary>
    /// Created with three slots by the new-map and legacy constructors and by SetDefaultValues.
    /// SetSoundscapePreset indexes it directly.
    /// </summary>
    private SoundscapePreset[] _linkedPresets;
    /// <summary>
    /// Holds the start point bookmark (description "StartPoint", name "S.P") alongside ordinary
    /// bookmarks. The Bookmarks property returns a sorted copy, so callers change this list only
    /// through AddBookmark and RemoveBookmark.
    /// </summary>
    private List<MapBookmark> _bookmarks;

    //Fog of War
    private Dictionary<int, List<FogOfWarChunk>> _fogLevelDataFull;

    //Grid properties
    private MapOptions.GridType _gridType;
    /// <summary>
    /// The copy and legacy constructors read a display of None as grid disabled.
    /// EnsureLegacySupport goes further: it replaces None with Full and clears _gridEnabled.
    /// </summary>
    private MapOptions.GridDisplay _gridDisplay;
    private float _gridTransparency;
    /// <summary>
    /// Grid colour is kept as three channels with no alpha. Transparency lives in
    /// _gridTransparency, and LoadGrid rebuilds the colour with Unity's default alpha of 1.
    /// </summary>
    private float _gridColourR;
    private float _gridColourG;
    private float _gridColourB;

    /// <summary>
    /// Serializable RGB form of the background colour; BackgroundColor falls back to
    /// MapOptions.backgroundColor when it is null.
    /// </summary>
    private SVector3 _backgroundColour;

    /// <summary>
    /// Saved fog-enabled state. LoadFoW combines it with the fog state already in effect before the
    /// load.
    /// </summary>
    private bool _fogEnabled = false;
    private SVector3 _fogColour;

    //Map rotation
    private float _mapRotation;

    //Embedded Soundscape Links
    private List<EmbeddedLink> _embeddedLinks;
    
    //Layer Fix
    private bool _layersInOrder;
    /// <summary>
    /// Maps each imported tile to the presets derived from it. RemoveEmbeddedTile drops a key once
    /// its list becomes empty, and EnsureLegacySupport recreates the dictionary if a save lacks it.
    /// </summary>
    private Dictionary<ArkenTileUpgrade, List<ArkenTilePresetBase>> _importedTiles;
    /// <summary>
    /// Overwritten by SetDefaultValues during deserialization, which picks BrushVision because it
    /// sets _fogPersists to true just before choosing.
    /// </summary>
    private FogOfWarOptions.FogMode _fogMode = FogOfWarOptions.FogMode.BrushVision;
    private bool _gridBelowObjects = true;
    private bool _fogPersists = true;

    /// <summary>
    /// The custom ambient colour and light intensity values are stored and exposed here. Their
    /// setters mark the map unsaved, and LoadAmbientLight does not apply them.
    /// </summary>
    private bool _useCustomAmbienceColour = false;
    private SVector3 _customAmbientColour;

    private bool _useCustomLightIntensity = false;
    private float _customLightIntensity;
    
    private bool _multilevelMap;
    
    //Screen Overlay for the player.
    private SVector2 _playerScreenLocation;
    /// <summary>
    /// Orthographic size of the player camera, saved together with its position by
    /// StorePlayerScreenProperties.
    /// </summary>
    private float _playerScreenSize;
    
    //UID system
    private long _nextUID = 0;

    /// <summary>
    /// New maps start with the grid on. Upgrades derive this flag from whether the old grid display
    /// was None, and StoreGridData refreshes it from MapOptions at save time.
    /// </summary>
    private bool _gridEnabled;

    /// <summary>
    /// Relative image path for the player overlay; UpdateRelativePaths rewrites it when the map
    /// moves into a pack.
    /// </summary>
    private string _playerSplashScreen;
    /// <summary>
    /// Becomes true once a StartPoint bookmark is added through AddBookmark. While it is true,
    /// SetAutoStartPoint no longer moves the start point to the camera at save time.
    /// </summary>
    private bool _startPointSetManually = false;
    private float _mapRotationPlayer;

    /// <summary>
    /// -1 means no follow target; PlayerMapFollowObject returns null for it without searching.
    /// </summary>
    private long _playerMapFollowUID = -1;
    private bool _playerMapFollowObject;

    /// <summary>
    /// Name of the background texture. New maps start with "Grass1", while upgraded maps and maps
    /// deserialized without a value start with "None". BackgroundTexture reports "None" for null or
    /// empty.
    /// </summary>
    private string _mapBackgroundTexture;

    /// <summary>
    /// The events are NonSerialized on their backing fields, so subscribers are not written with
    /// the map and a loaded map starts with none.
    /// </summary>
    [field: NonSerialized]
    public event StringEvent OnMapNameChanged;

    [field: NonSerialized]
    public event MapBookmarkEvent OnMapBookmarkAdded;

    [field: NonSerialized]
    public event MapBookmarkEvent OnMapBookmarkRemoved;

    [field: NonSerialized] 
    public event Vector2Event OnStartPointSet;

    [field: NonSerialized] 
    public event VoidEvent OnPlayerMapCameraFollowObjectChanged;

    [field: NonSerialized] 
    public event BoolEvent OnPlayerMapCameraFollowObjectEnabledChanged;

    /// <summary>
    /// Builds a fresh map. It gets one start point bookmark at the origin on level 0, seeded fog
    /// for level 0, the current account as creator, both dates set to now, a grey background and
    /// neutral custom lighting. It does not call Subscribe, so OnMapChanged is not tracked until
    /// the caller does so.
    /// </summary>
    public ArkenMapUpgrade(string mapName)
    {
        _name = mapName;
        _tiles = new List<ArkenMapTileUpgradeBase>();
        _linkedPresets = new SoundscapePreset[3];
        _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        // Must run after the dictionary is created on the line before, since it adds level 0 to
        // it.
        SetDefaultFogData();
        _bookmarks = new List<MapBookmark>();
        // This is the bookmark StartPointBookmark looks for, matched by both name and description.
        _bookmarks.Add(new MapBookmark("S.P", "StartPoint", Vector2.zero, 0));
        _creator = AccountManager.currentUser;
        _gridEnabled = true;
        _gridTransparency = 0.33f;
        _embeddedLinks = new List<EmbeddedLink>();
        _importedTiles = new Dictionary<ArkenTileUpgrade, List<ArkenTilePresetBase>>();
        _unsavedChanges = false;
        _creationDate = DateTime.Now.ToFileTime().ToString();
        _lastModifiedDate = DateTime.Now.ToFileTime().ToString();
        // 71/255 on each channel gives a grey of about 0.278.
        _backgroundColour = SVector3.FromColor(new Color(71f / 255f, 71f / 255f, 71f / 255f));
        _dropShadow = new MapDropShadowProperties();
        _useCustomAmbienceColour = false;
        _customAmbientColour = new SVector3(1f, 1f, 1f);
        _useCustomLightIntensity = false;
        _customLightIntensity = 0.5f;
        _nextUID = 0;
        _playerMapFollowUID = -1;
        _playerMapFollowObject = false;
        _startPointSetManually = false;
        _mapBackgroundTexture = "Grass1";
    }

    public void UpdateLastModified()
    {
        _lastModifiedDate = DateTime.Now.ToFileTime().ToString();
    }

    /// <summary>
    /// Seeds level 0 with four 512 by 512 chunks at coordinates (-1,-1), (-1,0), (0,-1) and (0,0),
    /// each with -11 as third component. Every byte is set to 255, the same value LoadFoW clears
    /// the drawers to when a map has no fog data.
    /// </summary>
    private void SetDefaultFogData()
    {
        _fogLevelDataFull.Add(0, new List<FogOfWarChunk>());
        FogOfWarChunk c = new FogOfWarChunk();
        c.coordinate = new Vector3i(-1, -1, -11);
        c.fogData = new byte[512 * 512];
        FogOfWarChunk c1 = new FogOfWarChunk();
        c1.coordinate = new Vector3i(-1, 0, -11);
        c1.fogData = new byte[512 * 512];
        FogOfWarChunk c2 = new FogOfWarChunk();
        c2.coordinate = new Vector3i(0, -1, -11);
        c2.fogData = new byte[512 * 512];
        FogOfWarChunk c3 = new FogOfWarChunk();
        c3.coordinate = new Vector3i(0, 0, -11);
        c3.fogData = new byte[512 * 512];
        // One loop fills all four arrays because they share the same length, 262,144 bytes each.
        for (int i = 0; i < c.fogData.Length; i++)
        {
            c.fogData[i] = 255;
            c1.fogData[i] = 255;
            c2.fogData[i] = 255;
            c3.fogData[i] = 255;
        }
        
        _fogLevelDataFull[0].Add(c);
        _fogLevelDataFull[0].Add(c1);
        _fogLevelDataFull[0].Add(c2);
        _fogLevelDataFull[0].Add(c3);
    }

    /// <summary>
    /// Create a map, and define based on an old version of an existing map.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="oldMap"></param>
    public ArkenMapUpgrade(string name, ArkenMapUpgrade oldMap)
    {
        // Copies from oldMap but takes the current account as creator and resets rotation to 0.
        // Background colour and grid-behind-objects come from MapOptions' current values, and
        // _nextUID stays 0. Lists, arrays and the fog dictionary are assigned by reference, so
        // both maps share the same bookmarks, presets, fog data and embedded links. The tile list
        // is new but holds the same tile objects.
        _name = name;

        _creator = AccountManager.currentUser;
        _description = oldMap._description;

        _lastModifiedDate = oldMap._lastModifiedDate;
        _creationDate = oldMap._creationDate;

        _canBeCommercialized = oldMap._canBeCommercialized;

        // AllTilesPlaced builds a new list that drops tiles without TileInfo and orders the rest
        // by their resolved sorting order, so the copy's tile order may differ from oldMap's.
        _tiles = oldMap.AllTilesPlaced;
        _linkedPresets = oldMap._linkedPresets;
        _timeOfDay = oldMap._timeOfDay;
        _bookmarks = oldMap._bookmarks;
        _fogLevelDataFull = oldMap._fogLevelDataFull;

        // A grid shown as None in the old map becomes disabled here, while the None display value
        // itself is kept on the next lines.
        _gridEnabled = !(oldMap._gridDisplay == MapOptions.GridDisplay.None);
        _gridType = oldMap._gridType;
        _gridDisplay = oldMap._gridDisplay;
        _gridTransparency = oldMap._gridTransparency;
        _gridColourR = oldMap._gridColourR;
        _gridColourG = oldMap._gridColourG;
        _gridColourB = oldMap._gridColourB;

        _fogEnabled = oldMap._fogEnabled;
        _fogPersists = oldMap._fogPersists;
        _fogMode = oldMap._fogMode;
        _fogColour = oldMap._fogColour;

        _embeddedLinks = oldMap.EmbeddedLinks;
        _importedTiles = new Dictionary<ArkenTileUpgrade, List<ArkenTilePresetBase>>();

        _mapRotation = 0;

        _backgroundColour = SVector3.FromColor(MapOptions.backgroundColor);

        _gridBelowObjects = MapOptions.gridBehindObjects;

        // A new drop shadow object receives the old direction, distance, size, strength and
        // follow-sun values, so edits to one map's shadow do not reach the other. Only these five
        // values are copied.
        _dropShadow = new MapDropShadowProperties();
        _dropShadow.SetDropShadowDirection(oldMap._dropShadow.DropShadowDirectionValue);
        _dropShadow.SetDropShadowDistance(oldMap._dropShadow.DropShadowDistance);
        _dropShadow.SetDropShadowSize(oldMap._dropShadow.DropShadowSize);
        _dropShadow.SetDropShadowStrength(oldMap._dropShadow.DropShadowStrength);
        _dropShadow.SetDropShadowFollowsSun(oldMap._dropShadow.DropShadowFollowsSun);

        _useCustomAmbienceColour = oldMap._useCustomAmbienceColour;
        _customAmbientColour = oldMap._customAmbientColour;
        _useCustomLightIntensity = oldMap._useCustomLightIntensity;
        _customLightIntensity = oldMap._customLightIntensity;
        _playerScreenLocation = oldMap._playerScreenLocation;
        _playerScreenSize = oldMap._playerScreenSize;
        _playerMapFollowUID = oldMap._playerMapFollowUID;
        _playerMapFollowObject = oldMap._playerMapFollowObject;
        _mapBackgroundTexture = oldMap._mapBackgroundTexture;
        _playerSplashScreen = oldMap._playerSplashScreen;
        _startPointSetManually = oldMap._startPointSetManually;
    }

    /// <summary>
    /// Upgrade an already existing map to the new format.
    /// This basically just copies all the properties as they come.
    /// </summary>
    /// <param name="legacy"></param>
    public ArkenMapUpgrade(ArkenMap legacy)
    {
        // Sets defaults first and then lets LegacyUpgrade overwrite most of them from the legacy
        // map; the bookmark list created here, for one, is replaced there. Unlike the other
        // constructors, it calls Subscribe at the end, so the new map tracks OnMapChanged at once.
        _name = legacy.Name;
        _tiles = new List<ArkenMapTileUpgradeBase>();
        _linkedPresets = new SoundscapePreset[3];
        _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        _bookmarks = new List<MapBookmark>();
        _bookmarks.Add(new MapBookmark("StartPoint", Vector2.zero, 0));
        _importedTiles = new Dictionary<ArkenTileUpgrade, List<ArkenTilePresetBase>>();
        _embeddedLinks = new List<EmbeddedLink>();
        _mapRotation = 0;
        _backgroundColour = SVector3.FromColor(MapOptions.backgroundColor);
        
        _lastModifiedDate = legacy._lastModifiedDate;

        _dropShadow = new MapDropShadowProperties();

        _useCustomAmbienceColour = false;
        _customAmbientColour = new SVector3(1f, 1f, 1f);
        _useCustomLightIntensity = false;
        _customLightIntensity = 0.5f;
        _playerMapFollowUID = -1;
        _playerMapFollowObject = false;
        _mapBackgroundTexture = "None";
        LegacyUpgrade(legacy);
        
        Subscribe();
    }

    /// <summary>
    /// Converts legacy tiles and every invisible wall into ArkenMapTileUpgradeBase entries, then
    /// copies the map-wide settings. Fog colour, fog mode, drop shadow, custom lighting, follow
    /// target and background texture are not taken from the legacy map. They are reset instead:
    /// black fog, BrushVision, no follow target and "None".
    /// </summary>
    private void LegacyUpgrade(ArkenMap map)
    {
        Debug.Log("Upgrading map");
        foreach (ArkenMapTileBase tile in map.AllTilesCombined)
        {
            // Multi-level tiles above height 0 are skipped; other tiles continue. Example: a tile
            // with MultiLevelHeight 2 is dropped, while one with MultiLevelHeight 0 is converted.
            if (tile is ArkenMapTile atPre && atPre.IsMultiLevel && atPre.MultiLevelHeight > 0)
            {
                continue;
            }
            // A tile without a preset is dropped unless it is a brush holder. A brush holder goes
            // through LegacyConversion first and is then converted like the rest.
            if (tile.MyPreset == null)
            {
                if (tile is ArkenMapBrushHolder abh)
                {
                    abh.LegacyConversion();
                }
                else
                {
                    continue;
                }
            }
            ArkenMapTileUpgradeBase t = new ArkenMapTileUpgradeBase(tile, map.Name);
            _tiles.Add(t);
        }

        foreach (ArkenMapInvisibleWall iw in map._invisibleWalls)
        {
            ArkenMapTileUpgradeBase t = new ArkenMapTileUpgradeBase(iw);
            _tiles.Add(t);
        }

        _timeOfDay = map._timeOfDay;

        _lastModifiedDate = map._lastModifiedDate;
        _creator = map._creator;
        _description = map._description;

        _canBeCommercialized = map._canBeCommercialized;

        // Assigned by reference, so the new map and the legacy object share the presets,
        // bookmarks, fog data and, further down, the embedded links.
        _linkedPresets = map._linkedPresets;
        _bookmarks = map._bookmarks;
        _fogLevelDataFull = map._fogLevelDataFull;

        _gridEnabled = !(map._gridDisplay == MapOptions.GridDisplay.None);
        _gridType = map._gridType;
        _gridDisplay = map._gridDisplay;
        _gridTransparency = map._gridTransparency;
        _gridColourR = map._gridColourR;
        _gridColourG = map._gridColourG;
        _gridColourB = map._gridColourB;

        _fogEnabled = map._fogEnabled;
        _fogPersists = map._fogPersists;

        _embeddedLinks = map._embeddedLinks;
        
        _fogColour = new SVector3(0, 0, 0);
        _fogMode = FogOfWarOptions.FogMode.BrushVision;

        _dropShadow = new MapDropShadowProperties();

        _customAmbientColour = new SVector3(1f, 1f, 1f);
        _useCustomAmbienceColour = false;
        _useCustomLightIntensity = false;
        _customLightIntensity = 0.5f;
        _playerMapFollowUID = -1;
        _playerMapFollowObject = false;
        _mapBackgroundTexture = "None";
    }

    /// <summary>
    /// Adds SetUnsavedChanges to the static MapManagerUpgrade.OnMapChanged event. The static event
    /// keeps a reference to this map until UnSubscribe runs, and each extra call registers the
    /// handler once more.
    /// </summary>
    public void Subscribe()
    {
        Debug.Log("SUBSCRIBING!");
        MapManagerUpgrade.OnMapChanged += SetUnsavedChanges;
    }
    
    /// <summary>
    /// Removes one registration of the handler, so the static event stops calling this instance
    /// once every Subscribe has been matched.
    /// </summary>
    public void UnSubscribe()
    {
        MapManagerUpgrade.OnMapChanged -= SetUnsavedChanges;
    }

    public string Name => _name;

    public string Pack => _pack;

    public string PackCreator => _packCreator;

    public void SetPack(string pack)
    {
        _pack = pack;
    }

    public void SetPackCreator(string packCreator)
    {
        _packCreator = packCreator;
    }

    /// <summary>
    /// For a map moved into a pack: a player splash screen under MyAssets/ now lies in
    /// Packs/&lt;packFolder&gt;/ (packFolder is creator and pack name joined, as pack folders are named).
    /// </summary>
    public void UpdateRelativePaths(string packFolder)
    {
        // Example: with packFolder "X", "MyAssets/img/a.png" becomes "Packs/X/img/a.png". A null
        // path or one with any other prefix is left as it is.
        if (_playerSplashScreen != null && _playerSplashScreen.StartsWith("MyAssets/"))
        {
            _playerSplashScreen = "Packs/" + packFolder + "/" + _playerSplashScreen.Substring("MyAssets/".Length);
        }
    }

    public string LastModified => _lastModifiedDate;

    public string Creator => _creator;

    public string Description => _description;

    public bool UnsavedChanges => _unsavedChanges;

    public bool CanBeCommercialized => _canBeCommercialized;

    public string CreationDate {
        get
        {
            // Null or empty yields "Unknown". A value that parses as a file time becomes a short
            // local date, and any other text is returned unchanged.
            if (string.IsNullOrEmpty(_creationDate))
            {
                return "Unknown";
            }

            if (long.TryParse(_creationDate, out long creationFileTime))
            {
                return DateTime.FromFileTime(creationFileTime).ToShortDateString();
            }
            return _creationDate;
        }
    }

    /// <summary>
    /// Raises OnMapNameChanged with the new name but does not mark the map unsaved.
    /// </summary>
    public void SetName(string name)
    {
        _name = name;
        OnMapNameChanged?.Invoke(_name);
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    /// <summary>
    /// Recreates the tile list when it is null, as a deserialized map can lack it; AddTile and
    /// RemoveTile call this before touching the list.
    /// </summary>
    private void TilesCheck()
    {
        if (_tiles == null)
        {
            _tiles = new List<ArkenMapTileUpgradeBase>();
        }
    }

    /// <summary>
    /// Appends without checking for duplicates or UID clashes; FixUIDs resolves clashes later.
    /// </summary>
    public void AddTile(ArkenMapTileUpgradeBase tile)
    {
        TilesCheck();
        _tiles.Add(tile);
        _unsavedChanges = true;
    }

    /// <summary>
    /// Null tiles are ignored, while a tile that is not in the list still marks the map unsaved. If
    /// the tile's scene object exists and the tile blocks light or has a light, the object's
    /// position, true radius and map level are passed to MapManagerUpgrade.MapChanged.
    /// </summary>
    public void RemoveTile(ArkenMapTileUpgradeBase tile)
    {
        if (tile == null)
        {
            return;
        }

        TilesCheck();
        _tiles.Remove(tile);
        
        if (tile.MyObject != null)
        {
            if (tile.TileInfo.Blocking.Light || tile.TileInfo.HasLight)
            {
                MapManagerUpgrade.MapChanged(tile.MyObject.transform.position, UIUtilities.ObjectTrueRadius(tile.MyObject), tile.TileInfo.MapLevel);
            }
        }

        _unsavedChanges = true;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries still to be checked. MyObject is used as
    /// a GameObject in this class, and Unity's overloaded null check also matches destroyed
    /// objects. The unsaved flag is not set.
    /// </summary>
    public void ClearNonexistantTiles()
    {
        for (int i = _tiles.Count - 1; i >= 0; i--)
        {
            if (_tiles[i].MyObject == null)
            {
                _tiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// presetType indexes the array directly. With three slots only 0 to 2 are valid, and any other
    /// value throws IndexOutOfRangeException. The unsaved flag is not set.
    /// </summary>
    public void SetSoundscapePreset(SoundscapePreset preset, int presetType)
    {
        _linkedPresets[presetType] = preset;
    }

    public void AddEmbeddedLink(EmbeddedLink link)
    {
        _embeddedLinks.Add(link);
        _unsavedChanges = true;
        Debug.Log("UNsaved changes called");
    }
    
    public void RemoveEmbeddedLink(EmbeddedLink link)
    {
        _embeddedLinks.Remove(link);
        _unsavedChanges = true;
        Debug.Log("UNsaved changes called");
    }

    /// <summary>
    /// Replaces by removing the old link and appending the new one, so the new link moves to the
    /// end. If oldLink is absent, the new link is still added. The unsaved flag is not set.
    /// </summary>
    public void UpdateLink(EmbeddedLink oldLink, EmbeddedLink newLink)
    {
        _embeddedLinks.Remove(oldLink);
        _embeddedLinks.Add(newLink);
    }

    public List<EmbeddedLink> EmbeddedLinks => _embeddedLinks;

    public int TileCount => _tiles.Count;

    public List<ArkenMapTileUpgradeBase> LockedTiles => getLockedTiles();

    /// <summary>
    /// Keeps only locked tiles whose scene object still exists, in a new list built on every read.
    /// </summary>
    private List<ArkenMapTileUpgradeBase> getLockedTiles()
    {
        List<ArkenMapTileUpgradeBase> tiles = new List<ArkenMapTileUpgradeBase>();
        foreach (ArkenMapTileUpgradeBase tile in _tiles)
        {
            if (tile.TileInfo.Locked)
            {
                if (tile.MyObject != null)
                {
                    tiles.Add(tile);
                }
            }
        }

        return tiles;
    }

    /// <summary>
    /// Creates the preset list on a tile's first use. The same preset can be added more than once.
    /// </summary>
    public void AddEmbeddedTile(ArkenTileUpgrade tile, ArkenTilePresetBase preset)
    {
        if (!_importedTiles.ContainsKey(tile))
        {
            _importedTiles.Add(tile, new List<ArkenTilePresetBase>());
        }
        _importedTiles[tile].Add(preset);
    }

    /// <summary>
    /// Attempt to add an embedded tile. Will automatically search for the original tile, as this will search for the base tile.
    /// </summary>
    /// <param name="preset"></param>
    public void AddEmbeddedTile(ArkenTilePresetBase preset)
    {
        // Adds the preset to every imported tile whose list already holds a preset with the same
        // base tile, so it can land under several keys. If no list matches, nothing is added.
        foreach (ArkenTileUpgrade tile in _importedTiles.Keys)
        {
            bool baseTileMatch = false;
            foreach (ArkenTilePresetBase p in _importedTiles[tile])
            {
                if (p.SameBaseTile(preset))
                {
                    baseTileMatch = true;
                    break;
                }
            }

            if (baseTileMatch)
            {
                _importedTiles[tile].Add(preset);
            }
        }
    }

    /// <summary>
    /// Removes the preset only from the first list that holds it, in key enumeration order, and
    /// deletes that key when its list becomes empty.
    /// </summary>
    public void RemoveEmbeddedTile(ArkenTilePresetBase preset)
    {
        ArkenTileUpgrade deleteTile = null;
        foreach (ArkenTileUpgrade tile in _importedTiles.Keys)
        {
            if (_importedTiles[tile].Contains(preset))
            {
                _importedTiles[tile].Remove(preset);
                deleteTile = tile;
                break;
            }
        }

        if (deleteTile != null && _importedTiles[deleteTile].Count == 0)
        {
            _importedTiles.Remove(deleteTile);
        }
    }

    /// <summary>
    /// A bookmark described "StartPoint" raises OnStartPointSet and marks the start point as set
    /// manually. It is appended without removing the existing start point, so duplicates remain
    /// until EnsureLegacySupport thins them on the next load. Other bookmarks raise
    /// OnMapBookmarkAdded.
    /// </summary>
    public void AddBookmark(MapBookmark bookmark)
    {
        _bookmarks.Add(bookmark);
        _unsavedChanges = true;

        if (bookmark.Description == "StartPoint")
        {
            OnStartPointSet?.Invoke(bookmark.Position);
            _startPointSetManually = true;
        }
        else
        {
            OnMapBookmarkAdded?.Invoke(bookmark);
        }
    }

    /// <summary>
    /// List.Remove deletes the first equal entry. The unsaved flag and the event fire even when
    /// nothing was removed.
    /// </summary>
    public void RemoveBookmark(MapBookmark bookmark)
    {
        _bookmarks.Remove(bookmark);
        _unsavedChanges = true;
        Debug.Log("UNsaved changes called");

        OnMapBookmarkRemoved?.Invoke(bookmark);
    }

    public List<MapBookmark> Bookmarks
    {
        // Returns a new list sorted by description, so edits to it do not change the map. The
        // empty private setter discards anything assigned.
        get => _bookmarks.OrderBy(x => x.Description).ToList();
        private set{}
    }

    public MapBookmark StartPointBookmark
    {
        // Looks for a bookmark matching both description "StartPoint" and name "S.P". When none
        // exists, it returns a new bookmark that is not in _bookmarks, so changes made to that
        // result are not kept.
        get
        {
            foreach (MapBookmark bookmark in _bookmarks)
            {
                if (bookmark.Description == "StartPoint" && bookmark.Name == "S.P")
                {
                    return bookmark;
                }
            }

            return new MapBookmark("S.P", "StartPoint", new Vector2(0, 0), 0);
        }
    }

    public Vector2 StartPoint
    {
        // Returns the first bookmark described "StartPoint", whatever its name, or the origin if
        // there is none. This can differ from StartPointBookmark when a start point is not named
        // "S.P".
        get
        {
            foreach (MapBookmark bookmark in _bookmarks)
            {
                if (bookmark.Description == "StartPoint")
                {
                    return bookmark.Position;
                }
            }

            return Vector2.zero;
        }
    }

    /// <summary>
    /// Only when no start point was placed by hand does this move the start point to the main
    /// camera's position and the current map level. UpdateAllTiles calls it at save time.
    /// </summary>
    public void SetAutoStartPoint()
    {
        if (!_startPointSetManually)
        {
            StartPointBookmark.UpdatePosition(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position);
            StartPointBookmark.UpdateLevel(MapOptions.mapLevel);
        }
    }

    /// <summary>
    /// Pre-increments, so each read advances the counter: with _nextUID at 5, the first read
    /// returns 6 and the next 7. Reading it only to inspect the value uses up an ID.
    /// </summary>
    public long NextUID => ++_nextUID;

    /// <summary>
    /// Linear scan returning the first tile with that UID. It skips null entries and entries
    /// without TileInfo, and returns null when nothing matches.
    /// </summary>
    public ArkenMapTileUpgradeBase GetMapTileForUID(long uID)
    {
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (_tiles[i] == null || _tiles[i].TileInfo == null)
            {
                continue;
            }
            if (_tiles[i].TileInfo.UID == uID)
            {
                return _tiles[i];
            }
        }

        return null;
    }

    public string PlayerSplashScreen => _playerSplashScreen;

    /// <summary>
    /// Stores the path and tells MapOptions that the player overlay image changed. The unsaved flag
    /// is not set.
    /// </summary>
    public void SetPlayerSplashScreen(string path)
    {
        _playerSplashScreen = path;
        MapOptions.TriggerPlayerOverlayImageChanged();
    }

    /// <summary>
    /// Snapshot taken before saving. It condemns inactive tiles, then copies time of day, fog,
    /// grid, background colour and player camera into the fields, and may move the start point. The
    /// unsaved flag is cleared only after every step, so a flag set while these run does not
    /// survive.
    /// </summary>
    public void UpdateAllTiles()
    {
        UpdateLastModified();
        RemoveDisabledTiles();
        SetTimeOfDay();
        StoreEmbeddedTiles();
        StoreFoWData();
        StoreGridData();
        SetBackgroundColour(MapOptions.backgroundColor);
        StorePlayerScreenProperties();
        SetAutoStartPoint();
        _unsavedChanges = false;
    }

    /// <summary>
    /// Copies AmbientLight's current time of day into the map; the float overload below sets it
    /// without reading the scene.
    /// </summary>
    public void SetTimeOfDay()
    {
        Debug.Log("Setting time of day: " + AmbientLight.timeOfDay);
        _timeOfDay = AmbientLight.timeOfDay;
        Debug.Log("Map time of day: " + _timeOfDay);
    }

    public void SetTimeOfDay(float value)
    {
        _timeOfDay = value;
    }

    /// <summary>
    /// The custom lighting setters mark the map unsaved through SetUnsavedChanges, unlike the grid
    /// setters.
    /// </summary>
    public void SetUseCustomAmbientLight(bool val)
    {
        _useCustomAmbienceColour = val;
        SetUnsavedChanges();
    }

    public bool UseCustomAmbientLight => _useCustomAmbienceColour;

    public void SetAmbientColour(Color c)
    {
        _customAmbientColour = SVector3.FromColor(c);
        SetUnsavedChanges();
    }

    public Color CustomAmbientColour => _customAmbientColour.ToColor;

    public void SetUseCustomLightStrength(bool val)
    {
        _useCustomLightIntensity = val;
        SetUnsavedChanges();
    }

    public bool UseCustomLightStrength => _useCustomLightIntensity;

    public void SetCustomLightStrength(float val)
    {
        _customLightIntensity = val;
        SetUnsavedChanges();
    }

    public float CustomLightStrength => _customLightIntensity;

    public void StoreEmbeddedTiles()
    {
    }

    public void SetMapRotation(float rotation)
    {
        _mapRotation = rotation;
        _unsavedChanges = true;
        Debug.Log("UNsaved changes called");
    }

    public void RemoveUnsavedFlag()
    {
        _unsavedChanges = false;
    }

    public float MapRotation => _mapRotation;

    /// <summary>
    /// Does not set the unsaved flag; UpdateAllTiles calls it with MapOptions' colour at save time.
    /// </summary>
    public void SetBackgroundColour(Color c)
    {
        _backgroundColour = SVector3.FromColor(c);
    }

    public Color BackgroundColor
    {
        get
        {
            // Null when a loaded save lacks the field; the current MapOptions colour is used then.
            if (_backgroundColour == null)
            {
                return MapOptions.backgroundColor;
            }
            
            return _backgroundColour.ToColor;
        }
    }

    /// <summary>
    /// Unlike SetBackgroundColour, this marks the map unsaved.
    /// </summary>
    public void SetBackgroundTexture(string texture)
    {
        _mapBackgroundTexture = texture;
        _unsavedChanges = true;
    }

    public string BackgroundTexture
    {
        get
        {
            if (string.IsNullOrEmpty(_mapBackgroundTexture))
            {
                return "None";
            }

            return _mapBackgroundTexture;
        }
    }

    /// <summary>
    /// Copies fog settings from FogOfWarOptions, then asks the main camera's FogOfWarCamera to
    /// SetFOWForLevel for the current map level. It then copies that camera's per-level chunk lists
    /// into a fresh dictionary, whose lists are new but hold the same chunk objects as the
    /// camera's. The camera is found by the MainCamera tag, not through CameraManagement as in
    /// LoadFoW.
    /// </summary>
    private void StoreFoWData()
    {
        Debug.Log("Storing fog data");
        _fogEnabled = FogOfWarOptions.fogEnabled;
        _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        _fogMode = FogOfWarOptions.fogMode;
        _fogColour = SVector3.FromColor(FogOfWarOptions.fogColour);
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FogOfWarCamera>().SetFOWForLevel(MapOptions.mapLevel);
        Dictionary<int, List<FogOfWarChunk>> dic =
            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FogOfWarCamera>().fogLevelValues;
        foreach (int key in dic.Keys)
        {
            _fogLevelDataFull.Add(key, new List<FogOfWarChunk>());
            foreach (FogOfWarChunk c in dic[key])
            {
                _fogLevelDataFull[key].Add(c);
            }
        }
    }

    /// <summary>
    /// Keeps the player camera's x and y and its orthographic size; LoadPlayerScreenValues restores
    /// them with z fixed at -100.
    /// </summary>
    public void StorePlayerScreenProperties()
    {
        _playerScreenLocation =
            new SVector2(CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position);
        _playerScreenSize = CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize;
    }

    public Vector2 PlayerScreenLocation => _playerScreenLocation.ToVector2();

    public float PlayerScreenSize => _playerScreenSize;

    /// <summary>
    /// Reads from MapOptions every value LoadGrid applies, splitting the colour into r, g and b and
    /// dropping alpha.
    /// </summary>
    private void StoreGridData()
    {
        _gridEnabled = MapOptions.gridEnabled;
        _gridDisplay = MapOptions.gridDisplay;
        _gridType = MapOptions.gridType;
        Color gridColour = MapOptions.gridColour;
        _gridColourR = gridColour.r;
        _gridColourG = gridColour.g;
        _gridColourB = gridColour.b;
        _gridTransparency = MapOptions.gridTransparency;
        _gridBelowObjects = MapOptions.gridBehindObjects;
    }

    /// <summary>
    /// The grid setters store values without marking the map unsaved. StoreGridData overwrites them
    /// from MapOptions at the next UpdateAllTiles.
    /// </summary>
    public void SetGridEnabled(bool val)
    {
        _gridEnabled = val;
    }

    public void SetGridDisplay(MapOptions.GridDisplay t)
    {
        _gridDisplay = t;
    }

    public void SetGridType(MapOptions.GridType t)
    {
        _gridType = t;
    }

    public void SetGridColour(Color c)
    {
        _gridColourR = c.r;
        _gridColourG = c.g;
        _gridColourB = c.b;
    }

    public void SetGridTransparency(float transparency)
    {
        _gridTransparency = transparency;
    }

    /// <summary>
    /// Stores the flag and raises OnPlayerMapCameraFollowObjectEnabledChanged with it; the unsaved
    /// flag is not set.
    /// </summary>
    public void SetPlayerCameraFollowEnabled(bool val)
    {
        _playerMapFollowObject = val;
        OnPlayerMapCameraFollowObjectEnabledChanged?.Invoke(val);
    }

    public bool PlayerCameraFollowObjectEnabled => _playerMapFollowObject;

    /// <summary>
    /// Stores the UID and raises OnPlayerMapCameraFollowObjectChanged, which carries no argument.
    /// </summary>
    public void SetPlayerCameraFollowID(long uid)
    {
        Debug.Log("Follow ID set: " + uid);
        _playerMapFollowUID = uid;
        if (OnPlayerMapCameraFollowObjectChanged != null)
        {
            OnPlayerMapCameraFollowObjectChanged();
        }
    }

    public long PlayerMapFollowUID => _playerMapFollowUID;

    public ArkenMapTileUpgradeBase PlayerMapFollowObject
    {
        // Resolves the UID on each read through GetMapTileForUID. It returns null both for -1 and
        // for a UID whose tile is no longer in the list.
        get
        {
            if (_playerMapFollowUID != -1)
            {
                return GetMapTileForUID(_playerMapFollowUID);
            }

            return null;
        }
    }

    public MapDropShadowProperties DropShadowProperties => _dropShadow;

    /// <summary>
    /// Condemns the MapObjectUpgrade of each tile whose scene object exists but is inactive,
    /// passing false and true; it does not remove entries itself. The backward walk keeps indices
    /// valid if condemning removes entries from _tiles.
    /// </summary>
    private void RemoveDisabledTiles()
    {
        if (_tiles != null)
        {
            for (int i = _tiles.Count - 1; i >= 0; i--)
            {
                if (_tiles[i].MyObject != null)
                {
                    if (!_tiles[i].MyObject.activeSelf)
                    {
                        Condemner.Condemn(_tiles[i].MyObject.GetComponent<MapObjectUpgrade>(), false, true);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Applies the saved time of day with the second argument true, then has AmbientLight set its
    /// ambience colour directly.
    /// </summary>
    public void LoadAmbientLight()
    {
        Debug.Log("Map time of day: " + _timeOfDay);
        AmbientLight.SetTimeOfDay(_timeOfDay, true);
        AmbientLight.SetAmbienceColourDirectly();
    }

    /// <summary>
    /// Skipped when no location was saved. Otherwise the player camera moves to the saved x and y
    /// at z = -100 and takes the saved orthographic size.
    /// </summary>
    public void LoadPlayerScreenValues()
    {
        if (_playerScreenLocation != null)
        {
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).transform.position =
                new Vector3(_playerScreenLocation.x, _playerScreenLocation.y, -100);
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = _playerScreenSize;
        }
    }

    /// <summary>
    /// Load Grid settings.
    /// </summary>
    public void LoadGrid()
    {
        MapOptions.SetGridEnabled(_gridEnabled);
        MapOptions.SetGridDisplay(_gridDisplay);
        MapOptions.SetGridType(_gridType);
        // Color(r, g, b) gives alpha 1; transparency is applied separately on the next line.
        MapOptions.SetGridColour(new Color(_gridColourR, _gridColourG, _gridColourB));
        MapOptions.SetGridTransparency(_gridTransparency);
        MapOptions.SetGridBehindObjects(_gridBelowObjects);
    }

    /// <summary>
    /// Runs after loading. It reports a change at the origin with radius 0 on level 0, reapplies
    /// the current map level and raises OnMapNameChanged. Because SetUnsavedChanges ignores a zero
    /// position with zero radius, this report does not mark a subscribed map unsaved.
    /// </summary>
    public void FinaliseMapPlacement()
    {
        MapManagerUpgrade.MapChanged(Vector2.zero, 0f, 0);
        MapOptions.SetMapLevel(MapOptions.mapLevel);
        OnMapNameChanged?.Invoke(_name);
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<int, List<FogOfWarChunk>> FogDataRaw => _fogLevelDataFull;

    /// <summary>
    /// Sets the fog mode, then gives the main and player FogOfWarCamera the saved dictionary, or
    /// clears both drawers to 255 when there is none. It then forces a ManualUpdate on both cameras
    /// before settling enablement and colour. Any exception is logged together with camera and
    /// drawer details and rethrown.
    /// </summary>
    public void LoadFoW()
    {
        try
        {
            // Read before any change, so the enable step below compares against the fog state from
            // before this load.
            bool priorVisibility = FogOfWarOptions.fogEnabled;
            FogOfWarOptions.SetFogMode(_fogMode);
            if (_fogLevelDataFull != null)
            {
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).gameObject
                    .GetComponent<FogOfWarCamera>().SetFOWData(_fogLevelDataFull);
                CameraManagement.GetCamera(CameraManagement.Cameras.Player)
                    .GetComponent<FogOfWarCamera>().SetFOWData(_fogLevelDataFull);
                
                foreach (int level in _fogLevelDataFull.Keys)
                {
                    if (_fogLevelDataFull[level] != null)
                    {
                        foreach (FogOfWarChunk chunk in _fogLevelDataFull[level])
                        {
                            if (chunk == null)
                            {
                                continue;
                            }
                            Vector2 pos = chunk.coordinate.vector2;
                            int minValue = 255;
                            for (int i = 0; i < chunk.fogData.Length; i++)
                            {
                                if (chunk.fogData[i] < minValue)
                                {
                                    minValue = chunk.fogData[i];
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("No FoW data saved");
                CameraManagement.GetCamera(CameraManagement.Cameras.Main).gameObject
                    .GetComponent<FogOfWar>()
                    .Drawer.Clear(255);
                CameraManagement.GetCamera(CameraManagement.Cameras.Player)
                    .GetComponent<FogOfWar>().Drawer.Clear(255);
            }
            
            CameraManagement.GetCamera(CameraManagement.Cameras.Main).gameObject.GetComponent<FogOfWar>()
                .ManualUpdate();
            CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>()
                .ManualUpdate();

            // Saved off and previously off disables fog, and saved on enables it. Saved off while
            // fog was already on leaves it on, since neither branch runs.
            if (!_fogEnabled && !priorVisibility)
            {
                FogOfWarOptions.DisableFog();
            }
            else if (_fogEnabled)
            {
                FogOfWarOptions.EnableFog();
            }

            // A null colour is replaced by black and stored in the field, so the next save writes
            // black.
            if (_fogColour == null)
            {
                _fogColour = new SVector3(0f, 0f, 0f);
            }

            Debug.Log("Fog colour: " + _fogColour);
            FogOfWarOptions.SetFogColour(_fogColour.ToColor);
        }
        catch (Exception e)
        {
            Debug.Log("Load FoW crash!");
            Debug.Log("Crash message: " + e.Message);
            Debug.Log("Fog data: " + _fogLevelDataFull);
            Debug.Log("Main cam: " + CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            Debug.Log("Player cam: " + CameraManagement.GetCamera(CameraManagement.Cameras.Player));
            Debug.Log("Fog drawer main: " + CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWar>().Drawer);
            Debug.Log("Fog drawer player: " + CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWar>().Drawer);
            Debug.Log("Stack trace: " + e.StackTrace);
            // A bare throw rethrows the same exception, so callers still see the original stack
            // trace after the log lines.
            throw;
        }
    }

    /// <summary>
    /// Will ensure each tile has a unique ID.
    /// </summary>
    public void FixUIDs()
    {
        // Walks non-null tiles in list order. The first tile holding a UID keeps it, and each
        // later tile with a taken UID draws NextUID until it finds one not yet taken. Example:
        // UIDs 4, 4, 5 with _nextUID at 4: the second tile draws 5, free at that point, so the
        // third tile, also 5, then draws 6. Only UIDs already seen count as taken, so running
        // RecalculateNextUID first avoids renumbering extra tiles.
        Dictionary<long, string> takenUIDs = new Dictionary<long, string>();
        foreach (ArkenMapTileUpgradeBase tile in AllContentDirectlyNoNull)
        {
            while (takenUIDs.ContainsKey(tile.TileInfo.UID))
            {
                tile.TileInfo.SetUID(NextUID);
            }
            takenUIDs.Add(tile.TileInfo.UID, tile.TileInfo.PresetName);
        }
    }

    /// <summary>
    /// Sets the counter to the highest UID in use, so NextUID returns one above it: UIDs 3, 9 and 4
    /// give _nextUID 9 and a next ID of 10. An empty list resets to 0. If the list has entries but
    /// every one is null or lacks TileInfo, Max gets an empty sequence and throws
    /// InvalidOperationException.
    /// </summary>
    public void RecalculateNextUID()
    {
        if (_tiles == null)
        {
            _tiles = new List<ArkenMapTileUpgradeBase>();
        }

        if (_tiles.Count == 0)
        {
            _nextUID = 0;
            return;
        }
        
        _nextUID = AllContentDirectlyNoNull.Max(x => x.TileInfo.UID);
    }
    
    /// <summary>
    /// Renumbers sorting orders once per map, guarded by the serialized _layersInOrder flag; an
    /// empty tile list returns without setting the flag. Tiles are ordered by map level, then
    /// off-terrain before on-terrain, then old sorting order. They are numbered from 0, restarting
    /// whenever the level or the terrain flag changes. Example on one level: off-terrain orders 5
    /// and 9 become 0 and 1, and on-terrain orders 2 and 7 also become 0 and 1.
    /// </summary>
    public void UpgradeLayering()
    {
        // Starting at true and int.MinValue makes the first tile reset the counter, which already
        // stands at 0.
        bool priorTerrainValue = true;
        int priorMapLevel = int.MinValue;

        int sortingOrderIndex = 0;

        if (_tiles.Count == 0)
        {
            return;
        }

        if (_layersInOrder)
        {
            return;
        }
            
        foreach (ArkenMapTileUpgradeBase mapTile in AllTilesPlaced
                .OrderBy(x => x.TileInfo.MapLevel)
                .ThenBy(x => x.TileInfo.OnTerrainLayer)
                .ThenBy(x => x.TileInfo.SortingOrder)
                .ToList())
        {
            if (mapTile.TileInfo.MapLevel != priorMapLevel)
            {
                priorMapLevel = mapTile.TileInfo.MapLevel;
                sortingOrderIndex = 0;
            }

            if (mapTile.TileInfo.OnTerrainLayer != priorTerrainValue)
            {
                priorTerrainValue = mapTile.TileInfo.OnTerrainLayer;
                sortingOrderIndex = 0;
            }

            mapTile.TileInfo.SetSortOrder(sortingOrderIndex);
            sortingOrderIndex++;
        }

        _layersInOrder = true;
    }

    /// <summary>
    /// Get a combined about of tile info, that is sorted by layer.
    /// </summary>
    public List<ArkenMapTileUpgradeBase> AllTilesPlaced
    {
        // Orders tiles by terrain flag (false first) and then sorting order. Each tile goes into a
        // SortedList keyed by sorting order, and a clashing tile moves up to the next free key.
        // The result is ordered by these keys alone, so the terrain order only decides which tile
        // keeps a contested key. Example: off-terrain A at 0, off-terrain C at 1 and on-terrain B
        // at 0 give keys 0, 1 and 2, returned as A, C, B. Map level is ignored.
        get
        {
            SortedList<int, ArkenMapTileUpgradeBase> fullList = new SortedList<int, ArkenMapTileUpgradeBase>();

            IOrderedEnumerable<ArkenMapTileUpgradeBase> allTilesFormattedAndOrdered = _tiles
                .OrderBy(x =>
                {
                    // Entries without TileInfo get placeholder sort keys (off-terrain, order
                    // 100000) so the ordering does not throw; the loop below then skips them.
                    if (x.TileInfo == null)
                    {
                        return false;
                    }
                    return x.TileInfo.OnTerrainLayer;
                })
                .ThenBy(x =>
                {
                    if (x.TileInfo == null)
                    {
                        return 100000;
                    }
                    return x.TileInfo.SortingOrder;
                });
            foreach (ArkenMapTileUpgradeBase fullInfo in allTilesFormattedAndOrdered)
            {
                if (fullInfo.TileInfo == null)
                {
                    continue;
                }

                if (!fullList.ContainsKey(fullInfo.TileInfo.SortingOrder))
                {
                    fullList.Add(fullInfo.TileInfo.SortingOrder, fullInfo);
                }
                else
                {
                    int priorSortOrder = fullInfo.TileInfo.SortingOrder;

                    while (fullList.ContainsKey(priorSortOrder))
                    {
                        priorSortOrder++;
                    }
                    fullList.Add(priorSortOrder, fullInfo);
                }
            }

            List<ArkenMapTileUpgradeBase> output = new List<ArkenMapTileUpgradeBase>();
            foreach (ArkenMapTileUpgradeBase formattedInfo in fullList.Values)
            {
                output.Add(formattedInfo);
            }
            return output;
        }
    }

    /// <summary>
    /// The live list itself; changes made through it bypass the unsaved flag.
    /// </summary>
    public List<ArkenMapTileUpgradeBase> AllContentDirectly => _tiles;

    /// <summary>
    /// Builds a new list on each read, without null entries or entries whose TileInfo is null;
    /// FixUIDs and RecalculateNextUID iterate over it.
    /// </summary>
    public List<ArkenMapTileUpgradeBase> AllContentDirectlyNoNull
    {
        get
        {
            List<ArkenMapTileUpgradeBase> noNull = new List<ArkenMapTileUpgradeBase>();
            for (int i = 0; i < _tiles.Count; i++)
            {
                if (_tiles[i] == null)
                {
                    continue;
                }

                if (_tiles[i].TileInfo == null)
                {
                    continue;
                }

                noNull.Add(_tiles[i]);
            }

            return noNull;
        }
    }


    /// <summary>
    /// Handler for MapManagerUpgrade.OnMapChanged. It marks the map unsaved unless the position is
    /// the origin and the radius is 0, and it ignores the map level. Example: (0,0) with radius 0
    /// is ignored, while (0,0) with radius 2 counts.
    /// </summary>
    private void SetUnsavedChanges(Vector2 pos, float radius = 0, int mapLevel = 0)
    {
        if (pos != Vector2.zero || radius != 0)
        {
            _unsavedChanges = true;
        }
    }

    /// <summary>
    /// Marks unconditionally; the custom lighting setters use this overload.
    /// </summary>
    public void SetUnsavedChanges()
    {
        _unsavedChanges = true;
    }

    #region Legacy Support
    
    /// <summary>
    /// Runs before any field is read from the stream, so values present in the save overwrite
    /// these, while fields a save lacks keep them. _fogMode comes out as BrushVision because
    /// _fogPersists is set to true just above it.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    void SetDefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        Debug.Log("Default values setting");
        _timeOfDay = 0.5f;
        _linkedPresets = new SoundscapePreset[3];
        _gridEnabled = true;
        _gridColourR = 0;
        _gridColourG = 0;
        _gridColourB = 0;
        _gridTransparency = 1;
        _gridType = MapOptions.GridType.Square;
        _gridDisplay = MapOptions.GridDisplay.Full;
        _fogEnabled = false;
        _unsavedChanges = false;
        _fogPersists = true;
        _fogMode = _fogPersists ? FogOfWarOptions.FogMode.BrushVision : FogOfWarOptions.FogMode.TerrainVision;
        _fogColour = new SVector3(0, 0, 0);
        _gridBelowObjects = true;
        _useCustomAmbienceColour = false;
        _customAmbientColour = new SVector3(1f, 1f, 1f);
        _useCustomLightIntensity = false;
        _customLightIntensity = 0.5f;
        _multilevelMap = true;
        _playerMapFollowUID = -1;
        _playerMapFollowObject = false;
        _startPointSetManually = false;
        _mapBackgroundTexture = "None";
        // _dropShadow is touched only if it is already non-null at this point; EnsureLegacySupport
        // creates one after deserialization when the save has none.
        if (_dropShadow != null)
        {
            _dropShadow.SetDropShadowEnabled(true);
        }
    }

    /// <summary>
    /// Runs after all fields are read. It clears the unsaved flag, renames every start point
    /// bookmark to "S.P" and cuts the start points down to one. It also fills in missing imported
    /// tiles and drop shadow, and turns a None grid display into Full with the grid off.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    void EnsureLegacySupport(System.Runtime.Serialization.StreamingContext context)
    {
        Debug.Log("Legacy support");
        _unsavedChanges = false;
        // Remembers only the last start point found at the origin; any other extra start points
        // are removed through the FindIndex path below.
        int badStartPointIndex = -1;
        int foundStartPoints = 0;
        for (int i = 0; i < _bookmarks.Count; i++)
        {
            if (_bookmarks[i].Description == "StartPoint")
            {
                foundStartPoints++;
                if (_bookmarks[i].Position == Vector2.zero)
                {
                    badStartPointIndex = i;
                }

                if (_bookmarks[i].Name != "S.P")
                {
                    _bookmarks[i].SetName("S.P");
                }
            }
        }

        // Removes extra "StartPoint" bookmarks until one remains, preferring the last one found at
        // the origin; with no such one it removes the first start point bookmark in the list.
        while (foundStartPoints > 1)
        {
            // Example: start points a, b and c with only b at the origin: b is removed first, then
            // a through FindIndex, leaving c. With a elsewhere and both b and c at the origin, c
            // goes first, then a, leaving b.
            if (badStartPointIndex >= 0)
            {
                _bookmarks.RemoveAt(badStartPointIndex);
                foundStartPoints--;
                badStartPointIndex = -1;
            }
            else
            {
                badStartPointIndex = _bookmarks.FindIndex(b => b.Description == "StartPoint");
            }
        }

        if (_importedTiles == null)
        {
            _importedTiles = new Dictionary<ArkenTileUpgrade, List<ArkenTilePresetBase>>();
        }

        if (_dropShadow == null)
        {
            _dropShadow = new MapDropShadowProperties();
            _dropShadow.SetDropShadowFollowsSun(false);
        }

        // None becomes Full with the grid turned off, so the display mode is kept apart from
        // whether the grid shows.
        if (_gridDisplay == MapOptions.GridDisplay.None)
        {
            _gridDisplay = MapOptions.GridDisplay.Full;
            _gridEnabled = false;
        }
    }

    #endregion
}
