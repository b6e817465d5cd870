/*
 * Holds a named set of tile preset pointers while still carrying the older _presets list of full
 * preset bases, so saved data in that form can be read. Pointers come from added presets, from a
 * legacy CartographerPreset, or from ConvertPresetsToPointers, which runs after deserialization
 * and also on first read of Pointers while the list is null. Multi-level tiles are dropped in both
 * conversion paths. Collections are equal when their names match, so list lookups treat same-named
 * collections as one.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static DrasavoTilePresetBase;

[System.Serializable]
public class CartographerPresetCollection
{
    //The name of this preset collection
    private string _name;
    //The collection, seperated
    private List<DrasavoTilePresetBase> _presets;
    //List of pointers
    private List<DrasavoTilePresetPointer> _presetPointers;

    //////////////////////////////////////////////////////
    //Creates an empty preset

    public CartographerPresetCollection(string name)
    {
        _name = name;
        _presetPointers = new List<DrasavoTilePresetPointer>();
        _presets = new List<DrasavoTilePresetBase>();
    }

    //Copy constructor
    public CartographerPresetCollection(CartographerPresetCollection other)
    {
        // Only the name and pointers are taken, and _presets stays null. Reading other.Pointers
        // gives that collection's pointers sorted by name, converting them first if it was never
        // converted.
        _name = other._name;
        _presetPointers = new List<DrasavoTilePresetPointer>();
        foreach (DrasavoTilePresetPointer presetBase in other.Pointers)
        {
            _presetPointers.Add(presetBase);
        }
    }

    public CartographerPresetCollection(CartographerPreset legacy, string name)
    {
        _name = name;
        _presetPointers = new List<DrasavoTilePresetPointer>();
        _presets = new List<DrasavoTilePresetBase>();
        foreach (PresetTile tile in legacy.Tiles)
        {
            //Don't add multi level to the preset collection
            if(tile.TileType != DrasavoTile.TileType.MultiLevel)
            {
                DrasavoTilePresetPointer pointer = new DrasavoTilePresetPointer(new DrasavoTilePresetBase(tile));
                _presetPointers.Add(pointer);
            }
        }
    }

    /////////////////////////////////////////////////////////
    //Accessors

    //Preset name
    public string Name
    {
        get { return _name; }
        private set { }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public bool AddPreset(DrasavoTilePresetBase preset)
    {
        // Duplicates are found with the pointer type's own equality, so a preset whose pointer
        // equals one already held is refused, and false tells the caller nothing was added.
        DrasavoTilePresetPointer lilPointer = new DrasavoTilePresetPointer(preset);
        if (!_presetPointers.Contains(lilPointer))
        {
            _presetPointers.Add(lilPointer);
            return true;
        }
        return false;
    }

    public void AddPresetList(List<DrasavoTilePresetBase> presets)
    {
        foreach (DrasavoTilePresetBase preset in presets)
        {
            // Unlike AddPreset, no duplicate check is made, so adding the same list twice leaves
            // two entries for each preset.
            _presetPointers.Add(new DrasavoTilePresetPointer(preset));
        }
    }

    public void RemovePreset(DrasavoTilePresetBase preset)
    {
        _presetPointers.Remove(new DrasavoTilePresetPointer(preset));
    }

    public void AddCollection(CartographerPresetCollection collection)
    {
        // The null check lets this run on a collection whose pointers were never built. The other
        // list is read through Pointers, so it arrives converted, and only pointers not already
        // present are added.
        if(_presetPointers == null)
        {
            _presetPointers = new List<DrasavoTilePresetPointer>();
        }
        if(collection.Pointers != null)
        {
            foreach (DrasavoTilePresetPointer lilPointer in collection.Pointers)
            {
                if (!_presetPointers.Contains(lilPointer))
                {
                    _presetPointers.Add(lilPointer);
                }
            }
        }
    }

    public List<DrasavoTilePresetPointer> PointersNoRestrictions
    {
        // Returns the live, unsorted list with no conversion step, so it can be null for
        // unconverted data, and changes to it change the collection.
        get { return _presetPointers; }
    }

    //Return as a pointer list
    public List<DrasavoTilePresetPointer> Pointers
    {
        get
        {
            //Handle legacy
            List<DrasavoTilePresetPointer> pointers = new List<DrasavoTilePresetPointer>();

            // Conversion runs here as well as after deserialization, so data that skipped the
            // OnDeserialized hook is still converted on first read.
            if (_presetPointers == null)
            {
                //We need to convert the presets if this hasn't been done
                ConvertPresetsToPointers(new System.Runtime.Serialization.StreamingContext());
            }

            // A copy is built and returned sorted by _name, so callers can reorder or edit the
            // result without touching the stored list.
            foreach (DrasavoTilePresetPointer presetBase in _presetPointers)
            {
                pointers.Add(presetBase);
            }

            //Sort
            return pointers.OrderBy(x => x._name).ToList();
        }
    }

    public List<DrasavoTilePresetBase> Presets
    {
        get
        {
            //Handle legacy
            List<DrasavoTilePresetBase> presets = new List<DrasavoTilePresetBase>();

            foreach (DrasavoTilePresetPointer presetBase in _presetPointers)
            {
                // Each pointer is rebuilt as a new preset base with its name, pack and creator,
                // and every result gets the Image category whatever the tile was.
                presets.Add(new DrasavoTilePresetBase(presetBase._name, presetBase._pack, presetBase._creator, presetBase.c, DrasavoTileUpgrade.TileCategory.Image));
            }

            return presets;
        }
    }

    public List<DrasavoTilePresetBase> PresetsRaw
    {
        get { return _presets; }
    }

    //Housekeeping

    //Rename this collection
    public void Rename(string newName)
    {
        _name = newName;
    }

    //Change the creator or all tiles in this collection
    public void ChangeCreator(string newCreator)
    {
        // This changes only the legacy _presets list, not the pointers, and does nothing when
        // _presets is null, as it is after the copy constructor.
        if (_presets == null)
        {
            return;
        }
        foreach (DrasavoTilePresetBase preset in _presets)
        {
            preset.SetCreator(newCreator);
        }
    }


    public void SetPackDetails(string pack, string creator)
    {
        // Skips quietly when _presets is null, and like ChangeCreator rewrites only the legacy
        // preset bases, leaving the pointers as they were.
        if (_presets == null) return;
        foreach (DrasavoTilePresetBase preset in _presets)
        {
            preset.SetPack(pack);
            preset.SetCreator(creator);
        }
    }

    //Equals opp
    public static bool operator ==(CartographerPresetCollection s1, CartographerPresetCollection s2)
    {
        if (ReferenceEquals(s1, null))
        {
            return ReferenceEquals(s2, null);
        }
        if (ReferenceEquals(s2, null))
        {
            return false;
        }
        // Only names are compared, so two collections with different pointers but the same name
        // are equal; GetHashCode hashes that same name to stay consistent with this.
        return (s1._name == s2._name);
    }

    //Not equals opp
    public static bool operator !=(CartographerPresetCollection s1, CartographerPresetCollection s2)
    {
        return !(s1 == s2);
    }

    //Physical Equals
    public override bool Equals(object obj)
    {
        //Very stock standard equals over here
        if (obj == null || obj.GetType() != this.GetType())
        {
            return false;
        }
        return this == (CartographerPresetCollection)obj;
    }

    public override int GetHashCode()
    {
        return _name.GetHashCode();
    }

    //The crucial bits for shifting wholesale to the new system
    [System.Runtime.Serialization.OnDeserialized]
    public void ConvertPresetsToPointers(System.Runtime.Serialization.StreamingContext context)
    {
        // Building only when _presetPointers is null makes repeated calls harmless: once a list
        // exists, even an empty one, a later call from the Pointers getter does nothing.
        if (_presetPointers == null)
        {
            _presetPointers = new List<DrasavoTilePresetPointer>();
            if (_presets != null)
            {
                foreach (DrasavoTilePresetBase presetBase in _presets)
                {
                    //Don't add multi level to the preset collection
                    if (presetBase.TileType != DrasavoTile.TileType.MultiLevel)
                    {
                        DrasavoTilePresetPointer pointer = new DrasavoTilePresetPointer(presetBase);
                        _presetPointers.Add(pointer);
                    }
                }
            }
        }
    }
}
