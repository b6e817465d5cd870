using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CartographerPresetGroup
{
    //Name of this group
    private string _name;
    //Whether this group is both official and belongs to Cartographer
    private bool _official;

    //The preset collections
    private List<CartographerPresetMajorCollection> _cartographerPresets;

    public CartographerPresetGroup(string name, bool official)
    {
        _name = name;
        _official = official;
        _cartographerPresets = new List<CartographerPresetMajorCollection>();
    }

    //Copies a group's contents but not it's name (NOTE: This is expensive!)
    public void CopyCartographerGroupContents(CartographerPresetGroup group)
    {
        // Clearing first makes the merge a full copy, while the name and official flag are kept.
        _cartographerPresets = new List<CartographerPresetMajorCollection>();
        MergeGroups(group);
    }

    //Merges a group
    public void MergeGroups(CartographerPresetGroup group)
    {
        //For each preset collection on the group
        foreach(CartographerPresetMajorCollection majorCollection in group._cartographerPresets)
        {
            //Add or merge it
            if (_cartographerPresets.Contains(majorCollection))
            {
                foreach (CartographerPresetCollection collection in majorCollection.Presets)
                {
                    _cartographerPresets[_cartographerPresets.IndexOf(majorCollection)].AddPreset(collection);
                }
            }
            else
            {
                // An incoming collection is copied, not shared, so later changes to the source
                // group do not leak in.
                _cartographerPresets.Add(new CartographerPresetMajorCollection(majorCollection));
            }
        }
    }

    //Handle access getters
    public List<CartographerPresetMajorCollection> GetCollection(bool includeEmpty = false)
    {
        List<CartographerPresetMajorCollection> cartographerCollection = new List<CartographerPresetMajorCollection>();
        foreach(CartographerPresetMajorCollection collection in _cartographerPresets)
        {
            // The non-short-circuit | is harmless here, because both sides are plain bools.
            if (collection.Presets.Count > 0 | includeEmpty)
            {
                cartographerCollection.Add(collection);
            }
        }
        return cartographerCollection.OrderBy(x => x.Name).ToList();
    }

    //Bulk housekeeping
    public void ChangeCreator(string newCreator)
    {
        foreach (CartographerPresetMajorCollection collection in _cartographerPresets)
        {
            collection.ChangeCreator(newCreator);
        }
    }

    public void SetOfficial(bool official)
    {
        _official = official;
    }

    /// <summary>
    /// For a group imported with a pack: every preset it holds now belongs to that pack and creator.
    /// </summary>
    public void SetPackDetails(string pack, string creator)
    {
        foreach (CartographerPresetMajorCollection collection in _cartographerPresets)
        {
            collection.SetPackDetails(pack, creator);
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

    //Is this official?
    public bool Official
    {
        get { return _official; }
        private set { }
    }

    //Count
    public int MajorCollectionCount
    {
        get { return _cartographerPresets.Count; }
    }

    //Count
    public int AllAssetCount
    {
        get
        {
            int count = 0;
            foreach (CartographerPresetMajorCollection majorCollection in _cartographerPresets)
            {
                foreach (CartographerPresetCollection collection in majorCollection.Presets)
                {
                    // Counts pointers through the sorted Pointers copy, and also triggers legacy
                    // conversion for any unconverted collection.
                    count += collection.Pointers.Count;
                }
            }
            return count;
        }
    }

    //Gets the not merged collection for a given preset name
    public CartographerPresetMajorCollection GetMajorCollectionForName(string name)
    {
        foreach (CartographerPresetMajorCollection collection in _cartographerPresets)
        {
            if (collection.Name == name)
            {
                return collection;
            }
        }
        return null;
    }

    //Get all major collections, ordered by name, without trimming
    public List<CartographerPresetMajorCollection> AllMajorCollections
    {
        get { return _cartographerPresets.OrderBy(x => x.Name).ToList(); }
    }

    //Get all pointers, ordered by name, without trimming
    public List<DrasavoTilePresetPointer> AllPointers
    {
        get
        {
            List<DrasavoTilePresetPointer> pointers = new List<DrasavoTilePresetPointer>();

            // The result is ordered by major collection name, then by collection name, then by
            // pointer name.
            foreach (CartographerPresetMajorCollection majorCollection in _cartographerPresets.OrderBy(x => x.Name))
            {
                foreach (CartographerPresetCollection collection in majorCollection.Presets.OrderBy(x => x.Name))
                {
                    foreach (DrasavoTilePresetPointer pointer in collection.Pointers.OrderBy(x => x._name))
                    {
                        pointers.Add(pointer);
                    }
                }
            }

            return pointers;
        }
    }

    //Change the contents, adding one
    public void AddMajorPresetCollection(CartographerPresetMajorCollection collection)
    {
        if (!_cartographerPresets.Contains(collection))
        {
            _cartographerPresets.Add(collection);
        }
    }

    //Remove one
    public void RemoveMajorPresetCollection(CartographerPresetMajorCollection collection)
    {
        _cartographerPresets.Remove(collection);
    }

    public bool ContainsPreset(DrasavoTilePresetBase preset)
    {
        if(preset is DrasavoTilePresetTileable) {
            // A tileable preset is wrapped in a new tileable before comparison so that pointer
            // equality matches how tileables are stored.
            DrasavoTilePresetTileable tileable = new DrasavoTilePresetTileable(preset, false);
            foreach(CartographerPresetMajorCollection majorCollection in _cartographerPresets)
            {
                foreach (CartographerPresetCollection collection in majorCollection.Presets)
                {
                    if (collection.Pointers.Contains(new DrasavoTilePresetPointer(tileable)))
                    {
                        return true;
                    }
                }
            }
        } else
        {
            foreach (CartographerPresetMajorCollection majorCollection in _cartographerPresets)
            {
                foreach (CartographerPresetCollection collection in majorCollection.Presets)
                {
                    if (collection.Pointers.Contains(new DrasavoTilePresetPointer(preset)))
                    {
                        return true;
                    }
                }
            }
        }
        
        return false;
    }

    //Legacy support
    //Adds a legacy preset, Should only ever be a brand new group so we can avoid agonising for loops
    public void AddLegacy(CartographerPreset legacy)
    {
        // Legacy import always marks the group as official.
        _official = true;

        //Some simple logic so we don't need to write extra stuff
        CartographerPresetMajorCollection majorCollection = GetMajorCollectionForName(legacy.Name.Split('-', System.StringSplitOptions.None)[0]);
        if (majorCollection == null)
        {
            majorCollection = new CartographerPresetMajorCollection(legacy);
            _cartographerPresets.Add(majorCollection);
        }

        majorCollection.AddPreset(legacy);
    }

    public void AddLegacy(List<CartographerPreset> legacy)
    {
        _official = true;
        foreach (CartographerPreset preset in legacy)
        {
            AddLegacy(preset);
        }
    }

    //Equals opp
    public static bool operator == (CartographerPresetGroup s1, CartographerPresetGroup s2)
    {
        if (ReferenceEquals(s1, null))
        {
            return ReferenceEquals(s2, null);
        }
        if (ReferenceEquals(s2, null))
        {
            return false;
        }
        // Groups are equal by name alone, and the hash uses the name too, so a null name throws in
        // GetHashCode.
        return (s1._name == s2._name);
    }

    //Not equals opp
    public static bool operator != (CartographerPresetGroup s1, CartographerPresetGroup s2)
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
        return this == (CartographerPresetGroup)obj;
    }

    public override int GetHashCode()
    {
        return _name.GetHashCode();
    }
}
