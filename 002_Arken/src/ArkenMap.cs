/*
 * Holds one saved map: its plain and embedded tile lists, fog data, bookmarks, invisible walls,
 * grid settings, authorship fields and embedded links. A map is built either from a name or by
 * converting a legacy Map. Both constructors create every collection and seed the bookmark list
 * with a StartPoint at the origin on level 0. Draw order comes from AllTilesCombined, which merges
 * both tile lists into one list sorted by each tile's SortingOrder. On load, SetDefaultValues sets
 * defaults before the stream's values are read, and EnsureLegacySupport then replaces any
 * still-null collection with an empty one. EmbeddedLink is a small value type whose identity is a
 * hash of its link, position and level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FoW;
using UnityEngine;

[System.Serializable]
public class ArkenMap
{
	public string _Name;
	public List<ArkenMapTileBase> _tiles;
    public List<ArkenMapTileBase> _embeddedTiles;
	/// <summary>
	/// Both constructors and the deserializing callback size this array to three slots.
	/// </summary>
	public SoundscapePreset[] _linkedPresets;
	public float _timeOfDay = 0.5f;
	private byte[] _fogData;
    private bool _multiLevelSupport;

    private Dictionary<int, byte[]> _fogLevelData;
	public bool _fogPersists = true;
    public List<ArkenMapInvisibleWall> _invisibleWalls;
    public List<MapBookmark> _bookmarks;
    public Dictionary<int, List<FogOfWarChunk>> _fogLevelDataFull;
    public MapOptions.GridType _gridType;
    public MapOptions.GridDisplay _gridDisplay;
    public float _gridTransparency;
    public float _gridColourR;
    public float _gridColourG;
    public float _gridColourB;
    public bool _fogEnabled;
    public string _lastModifiedDate;
    public string _creator;
    public string _description;
    public bool _canBeCommercialized;
    public List<EmbeddedLink> _embeddedLinks;

    [NonSerialized] private bool _unsavedChanges;
    /// <summary>
    /// The attribute applies to the event's backing field, so subscribers are not written out with
    /// the map and a loaded map starts with no listeners.
    /// </summary>
    [field: NonSerialized] public event StringEvent OnMapNameChanged;
    [field: NonSerialized] public event MapBookmarkEvent OnMapBookmarkAdded;
    [field: NonSerialized] public event Vector2Event OnStartPointSet;

    public ArkenMap(string mapName)
    {
        _Name = mapName;
        _tiles = new List<ArkenMapTileBase>();
        _embeddedTiles = new List<ArkenMapTileBase>();
		_linkedPresets = new SoundscapePreset[3];
		_fogLevelData = new Dictionary<int, byte[]>();
        _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        _invisibleWalls = new List<ArkenMapInvisibleWall>();
        _bookmarks = new List<MapBookmark>();
        // Every new map starts with this start-point bookmark at the origin on level 0, so the
        // list is never empty after construction.
        _bookmarks.Add(new MapBookmark("StartPoint", Vector2.zero, 0));
        _creator = AccountManager.currentUser;

        // New maps start the grid at 0.33, while a loaded map that stored no value gets 1 from
        // SetDefaultValues.
        _gridTransparency = 0.33f;
        _embeddedLinks = new List<EmbeddedLink>();
	}
    /// <summary>
    /// Only the name and the tiles come from the legacy map; creator, description and grid fields
    /// keep their field defaults, so grid transparency stays 0 here rather than the 0.33 the name
    /// constructor sets.
    /// </summary>
    public ArkenMap(Map legacy)
    {
        _Name = legacy._Name;
        _tiles = new List<ArkenMapTileBase>();
        _embeddedTiles = new List<ArkenMapTileBase>();
        _linkedPresets = new SoundscapePreset[3];
        _fogLevelData = new Dictionary<int, byte[]>();
        _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        _invisibleWalls = new List<ArkenMapInvisibleWall>();
        _bookmarks = new List<MapBookmark>();
        _bookmarks.Add(new MapBookmark("StartPoint", Vector2.zero, 0));
        _embeddedLinks = new List<EmbeddedLink>();
        ConvertAllTiles(legacy);
    }

    public string Name
    {
        get { return _Name; }
    }

    public string LastModified
    {
        get { return _lastModifiedDate; }
    }

    public string Creator
    {
        get { return _creator; }
    }

    public string Description
    {
        get { return _description; }
    }

    public bool UnsavedChanges
    {
        get { return _unsavedChanges; }
    }

    public bool MultiLevelSupport
    {
        get { return _multiLevelSupport; }
    }

    public bool CanBeCommercialized
    {
        get { return _canBeCommercialized; }
    }

    public void SetName(string name)
    {
        _Name = name;
        // The handler is called with the new name only when something has subscribed.
        if (OnMapNameChanged != null) OnMapNameChanged(_Name);
    }

    /// <summary>
    /// Builds a new list on every read. Tiles are keyed by SortingOrder, and a clashing tile moves
    /// to the next free key, so no tile is dropped. Example: _tiles with orders 2, 2 and 3 get keys
    /// 2, 3 and 4, and an embedded tile with order 3 then gets key 5. The tiles' own SortingOrder
    /// values are not changed.
    /// </summary>
    public List<ArkenMapTileBase> AllTilesCombined
    {
        get {
            SortedList<int, ArkenMapTileBase> tiles = new SortedList<int, ArkenMapTileBase>();
            foreach (ArkenMapTileBase g in _tiles)
            {
				if (!tiles.ContainsKey(g.SortingOrder))
				{
					tiles.Add(g.SortingOrder, g);
				} else
				{
					int i = g.SortingOrder;
					while (tiles.ContainsKey(i))
					{
						i++;
					}
					tiles.Add(i, g);
				}
            }
            // Embedded tiles are merged after the plain ones, so on equal SortingOrder the plain
            // tile gets the lower key and comes first.
            foreach(ArkenMapTileBase g in _embeddedTiles)
            {
                // Every read of this property also marks each embedded tile as embedded.
                g.SetEmbedded(true);
				if (!tiles.ContainsKey(g.SortingOrder))
				{
					tiles.Add(g.SortingOrder, g);
				} else
				{
					int i = g.SortingOrder;
					while (tiles.ContainsKey(i))
					{
						i++;
					}
					tiles.Add(i, g);
				}
			}


            // SortedList.Values enumerates in ascending key order, which gives the final order of
            // the returned list.
            List<ArkenMapTileBase> list = new List<ArkenMapTileBase>();
            foreach(ArkenMapTileBase t in tiles.Values)
            {
                list.Add(t);
            }
			return list;
        }
    }

    private void ConvertAllTiles (Map legacy)
    {
		// A legacy tile whose type matches none of the three cases is not carried over.
		foreach (MapTile o in legacy._tiles)
        {
			switch (o._type)
			{
				case MapSelectionTile.TileType.Object:
					ArkenMapTile objTile = new ArkenMapTile(o);
					_tiles.Add(objTile);
					break;
				case MapSelectionTile.TileType.Tilable:
					ArkenMapTileTilable tileTile = new ArkenMapTileTilable(o);
                    _tiles.Add(tileTile);
					break;
				case MapSelectionTile.TileType.Wall:
					ArkenMapTileWall wallTile = new ArkenMapTileWall(o);
                    _tiles.Add(wallTile);
					break;
			}
        }

		// Each legacy brush holder is added as one tile, and its strokes are converted into
		// brushes held inside it rather than added to the tile list. A holder with no strokes has
		// no tile to upgrade by and nothing to draw, so it is left out.
		foreach (MapBrushHolder b in legacy._brushes)
        {
			if (b._brushes.Count == 0) continue;
			ArkenMapBrushHolder brushTile = new ArkenMapBrushHolder(b);
			_tiles.Add(brushTile);
			foreach (MapBrush brush in b._brushes)
			{
				ArkenMapBrush brsh = new ArkenMapBrush(brush);
				brushTile.AddBrush(brsh);
			}
        }
    }

    /// <summary>
    /// Runs before the stream's values are assigned, so these act as defaults for any field a saved
    /// map lacks; values present in the stream overwrite them.
    /// </summary>
    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _timeOfDay = 0.5f;
        _linkedPresets = new SoundscapePreset[3];
        _gridColourR = 0;
        _gridColourG = 0;
        _gridColourB = 0;
        _gridTransparency = 1;
        _gridType = MapOptions.GridType.Square;
        _gridDisplay = MapOptions.GridDisplay.Full;
        _fogEnabled = false;
        _unsavedChanges = false;
        _fogPersists = true;
    }

    /// <summary>
    /// Runs after all fields are read and replaces any collection the stream left null with an
    /// empty one, so later code can iterate without null checks. A bookmark list restored this way
    /// stays empty and does not get the StartPoint entry that the constructors add.
    /// </summary>
    [OnDeserialized]
    void EnsureLegacySupport(StreamingContext context)
    {
		if (_embeddedTiles == null)
        {
			_embeddedTiles = new List<ArkenMapTileBase>();
		}
        if (_fogLevelData == null)
        {
			_fogLevelData = new Dictionary<int, byte[]>();
		}
        if (_fogLevelDataFull == null)
        {
            _fogLevelDataFull = new Dictionary<int, List<FogOfWarChunk>>();
        }
        if (_invisibleWalls == null)
        {
            _invisibleWalls = new List<ArkenMapInvisibleWall>();
        }
        if (_bookmarks == null)
        {
            _bookmarks = new List<MapBookmark>();
        }
        if (_embeddedLinks == null)
        {
            _embeddedLinks = new List<EmbeddedLink>();
        }
        _unsavedChanges = false;
    }
}

/// <summary>
/// Equality, inequality and hashing all compare only _ID, never the link text or position directly.
/// </summary>
[Serializable]
public struct EmbeddedLink
{
    public string _link;
    public SVector2 _position;
    public int _level;
    private int _ID;

    public EmbeddedLink(string link, Vector2 position, int level)
    {
        _link = link;
        _position = new SVector2(position);
        _level = level;
        // The ID hashes the concatenation of the link, the SVector2's string form and the level,
        // so links built from equal values get equal IDs. SetPosition does not recompute it, so
        // the ID still reflects the position given here.
        _ID = (_link + _position + level).GetHashCode();
    }

    public Vector2 Position
    {
        get { return _position.ToVector2(); }
    }

    public void SetPosition(Vector2 position)
    {
        _position = new SVector2(position);
    }

    public int ID
    {
        get { return _ID; }
    }

    public static bool operator ==(EmbeddedLink s1, EmbeddedLink s2)
    {
        if (ReferenceEquals(s1, null))
        {
            return ReferenceEquals(s2, null);
        }

        if (ReferenceEquals(s2, null))
        {
            return false;
        }

        return s1._ID == s2._ID;
    }

    public static bool operator !=(EmbeddedLink s1, EmbeddedLink s2)
    {
        return (!(s1 == s2));
    }

    public override bool Equals(object obj)
    {
        // Only another boxed EmbeddedLink can compare equal; null or any other type returns false.
        if (obj == null || obj.GetType() != this.GetType())
        {
            return false;
        }
        return (this == (EmbeddedLink)obj);
    }

    public override int GetHashCode()
    {
        return _ID;
    }

    [OnDeserializing]
    void GenerateID(StreamingContext context)
    {
        _ID = (_link + _position + _level).GetHashCode();
    }
}
