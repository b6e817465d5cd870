using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CartographerPreset
{
    //The name of this preset
    private string _name;
    //The pack of this preset
    private string _pack;
    //Creator
    private string _creator;
    //The category of this preset
    private string _category = "Misc";
    //The tile type for this preset
    private DrasavoTile.TileType _tileType;

    //The list of tiles inside of this preset
    private List<PresetTile> _tiles;

    //Merged Packs
    //This list is copied so we can add to it
    [System.NonSerialized]
    private List<string> _mergedPacks;

    //////////////////////////////////////////////////////
    //Creates an empty preset
    public CartographerPreset(string pack, string name, string creator)
    {
        this._pack = pack;
        this._name = name;
        this._creator = creator;
        _tiles = new List<PresetTile>();
    }

    //Combines two presets
    public void Combine(CartographerPreset otherPreset)
    {
        if(_mergedPacks == null)
        {
            _mergedPacks = new List<string>();
        }
        // Merged packs are recorded as "pack|creator", the same form that AllPacks uses for this
        // preset's own pack.
        _mergedPacks.Add(otherPreset._pack + "|" + otherPreset._creator);
        foreach (PresetTile preset in otherPreset._tiles)
        {
            // Tiles already present are skipped, which relies on PresetTile equality.
            if (!_tiles.Contains(preset))
            {
                _tiles.Add(preset);
            }
        }
    }

    /////////////////////////////////////////////////////////
    //Accessors

    //Preset name
    public string Name
    {
        get { return _name; }
    }

    //Pack from which preset was taken
    public string Pack
    {
        get { return _pack; }
    }

    //Creator from which preset was taken
    public string Creator
    {
        get { return _creator; }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    //Merged packs
    public List<string> AllPacks
    {
        get
        {
            if (_mergedPacks == null)
            {
                _mergedPacks = new List<string>();
            }
            List<string> allPacks = new List<string>();
            // This preset's own pack always comes first, followed by merged packs in the order
            // they were combined.
            allPacks.Add(_pack + "|" + _creator);
            foreach (string addPack in _mergedPacks)
            {
                allPacks.Add(addPack);
            }
            return allPacks;
        }
    }

    //Preset category
    public string Category
    {
        get { return _category; }
    }

    //Tiles
    public List<PresetTile> Tiles
    {
        get { return _tiles; }
    }

    //Add a tile
    public void AddTile(DrasavoTile tile)
    {
        _tiles.Add(new PresetTile(tile.Pack, tile.Name, tile.Creator, tile.Type));
    }

    //Remove a tile
    public void RemoveTile(DrasavoTile tile)
    {
        // The removal works only when PresetTile compares by value, because a new instance is
        // built here.
        _tiles.Remove(new PresetTile(tile.Pack, tile.Name, tile.Creator, tile.Type));
    }

    //Remove a tile
    public void RemoveTile(PresetTile tile)
    {
        _tiles.Remove(tile);
    }

    //Get the preset at given value
    public DrasavoTileUpgrade GetTile(int value)
    {
        // An index past the end gives null; a negative index still throws.
        if (_tiles.Count <= value)
        {
            return null;
        }
        return LoadedTiles.GetTileForPreset(new DrasavoTilePresetBase(_tiles[value]));
    }
}
