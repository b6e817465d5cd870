/*
 * Stores a group of map tiles as one reusable preset, keeping the member tiles in a list. The list
 * is filled in one of four ways: left empty, copied from another group preset, captured from
 * placed map objects, or taken from loose tile objects. AddObjectToGroup, RemoveObjectFromGroup
 * and the live GroupObjects list then edit it in place. Captured tiles keep their map levels and
 * positions relative to the lowest level and the offset. Equality compares only the preset's own
 * fields, never the grouped tiles.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class ArkenTilePresetGroup : DrasavoTilePresetBase
{
    private List<DrasavoMapTileUpgradeBase> _groupedPresets;
    private DrasavoImage _thumbnail;
    private float _thumbnailScale;
    private SVector2 _positionOffset;

    public ArkenTilePresetGroup() : base
    (
        "group",
        "",
        "",
        DrasavoTile.TileType.UNDEFINED,
        DrasavoTileUpgrade.TileCategory.Image
    ) {
        // The base constructor is given the Image category, so the category is changed to Group
        // after the base has run.
        _category = DrasavoTileUpgrade.TileCategory.Group;

        _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
    }

    public ArkenTilePresetGroup(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        // Either update using preset data, or tile object data
        if (tile is DrasavoTilePresetGroup)
        {
            DrasavoTilePresetGroup tileCasted = (tile as DrasavoTilePresetGroup);

            _thumbnailScale = tileCasted._thumbnailScale;
            _positionOffset = tileCasted.PositionOffset;

            // The members are copied rather than shared, so later edits to this group's tiles do
            // not reach the source group.
            _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
            foreach (DrasavoMapTileUpgradeBase uncopiedPreset in tileCasted._groupedPresets)
            {
                _groupedPresets.Add(new DrasavoMapTileUpgradeBase(uncopiedPreset, false));
            }
        }
        else
        {
            // From any other preset type only the base fields are taken, and the group starts
            // empty.
            _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
        }
    }

    public ArkenTilePresetGroup(string name, List<MapObjectUpgrade> objects, UnityEngine.Vector2 positionOffset) : base
    (
        name,
        "",
        "",
        DrasavoTile.TileType.UNDEFINED,
        DrasavoTileUpgrade.TileCategory.Image
    ) {
        _category = DrasavoTileUpgrade.TileCategory.Group;
        _positionOffset = new SVector2(positionOffset);

        _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
        // Finds the lowest map level so that levels can be stored relative to it. With an empty
        // list it stays int.MaxValue, the second loop never runs, and the group stays empty.
        int lowestMapLevel = int.MaxValue;
        foreach (MapObjectUpgrade grouped in objects)
        {
            if (grouped.MyTile.TileInfo.MapLevel < lowestMapLevel)
            {
                lowestMapLevel = grouped.MyTile.TileInfo.MapLevel;
            }
        }

        // Members are added in ascending SortingOrder. Each copy's sort order is then reset to
        // zero, so only their place in the list keeps the original stacking.
        foreach (MapObjectUpgrade grouped in objects.OrderBy( x => x.MyTile.TileInfo.SortingOrder ))
        {
            DrasavoMapTileUpgradeBase dup = new DrasavoMapTileUpgradeBase(grouped.MyTile, false);
            dup.TileInfo.SetSortOrder(0);
            // Levels and positions become relative: objects on levels 3 and 5 are stored on 0 and
            // 2, and a tile at (10, 4) with offset (2, 1) is stored at (8, 3).
            dup.TileInfo.SetMapLevel(grouped.MyTile.TileInfo.MapLevel - lowestMapLevel);
            dup.TileInfo.SetPosition(new SVector2(grouped.MyTile.TileInfo.Position.x - _positionOffset.x, grouped.MyTile.TileInfo.Position.y - _positionOffset.y), true);
            dup.TileInfo.SetGroupID(-1);

            AddObjectToGroup(dup);
        }

		_editable = true;
    }

    public ArkenTilePresetGroup(string name, List<DrasavoMapTileUpgradeBase> tiles, UnityEngine.Vector2 positionOffset) : base
    (
        name,
        "",
        "",
        DrasavoTile.TileType.UNDEFINED,
        DrasavoTileUpgrade.TileCategory.Image
    ) {
        _category = DrasavoTileUpgrade.TileCategory.Group;
        _positionOffset = new SVector2(positionOffset);

        _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
        // Unlike the map-object constructor, this one neither copies these tiles nor shifts them
        // by the offset. The caller's own objects are changed and stored, and all of them are put
        // on map level 0.
        foreach (DrasavoMapTileUpgradeBase tile in tiles)
        {
            tile.TileInfo.SetSortOrder(0);
            tile.TileInfo.SetMapLevel(0);
            tile.TileInfo.SetGroupID(-1);

            AddObjectToGroup(tile);
        }

		_editable = true;
    }

    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        // Expects other to be a group preset. For any other type the cast yields null and reading
        // its list throws.
        DrasavoTilePresetGroup otherGroup = (other as DrasavoTilePresetGroup);

        // The base copy runs first, and then the member list is rebuilt from other's members,
        // replacing whatever this group held.
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);

        _groupedPresets = new List<DrasavoMapTileUpgradeBase>();
        foreach (DrasavoMapTileUpgradeBase tile in otherGroup._groupedPresets)
        {
            // Copies each tile as the copy constructor does, so the groups do not share tile objects.
            _groupedPresets.Add(new DrasavoMapTileUpgradeBase(tile, false));
        }
    }

    public void AddObjectToGroup(DrasavoMapTileUpgradeBase preset)
    {
        _groupedPresets.Add(preset);
    }

    public void RemoveObjectFromGroup(DrasavoMapTileUpgradeBase preset)
    {
        // Removes only the first matching entry; a tile that is not in the list leaves the list
        // unchanged.
        _groupedPresets.Remove(preset);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller that changes it changes the group
    /// directly.
    /// </summary>
    public List<DrasavoMapTileUpgradeBase> GroupObjects => this._groupedPresets;

    /// <summary>
    /// Stamps every grouped tile with the pack the group is published in, so the group's content
    /// is looked up in that pack once installed.
    /// </summary>
    public void SetGroupedContentPack(string pack, string creator)
    {
        foreach (DrasavoMapTileUpgradeBase grouped in _groupedPresets)
        {
            grouped.TileInfo.SetPack(pack);
            grouped.TileInfo.SetCreator(creator);
        }
    }

    public DrasavoImage Thumbnail => this._thumbnail;
    public float ThumbnailScale => this._thumbnailScale;
    public void SetThumbnail(DrasavoImage thumbnail, float scale)
    {
        _thumbnail = thumbnail;
        _thumbnailScale = scale;
    }

    public SVector2 PositionOffset => this._positionOffset;
    public void SetPositionOffset(UnityEngine.Vector2 offset)
    {
        _positionOffset = new SVector2(offset.x, offset.y);
    }

    /// <summary>
    /// Compares name, tile, category, sort order, position, level and placement fields only. Two
    /// groups whose member tiles differ but whose fields match count as equal.
    /// </summary>
    public static bool operator ==(DrasavoTilePresetGroup s1, DrasavoTilePresetGroup s2)
    {
        if (ReferenceEquals(s1, null)) return ReferenceEquals(s2, null);
        if (ReferenceEquals(s2, null)) return false;
        return s1._name == s2._name
            && s1._tileName == s2._tileName
            && s1._tilePack == s2._tilePack
            && s1._tileCreator == s2._tileCreator
            && s1._tilePath == s2._tilePath
            && s1._tileType == s2._tileType
            && s1._category == s2._category
            && s1._sortingOrder == s2._sortingOrder
            && s1._position == s2._position
            && s1._mapLevel == s2._mapLevel
            && s1._defaultPlacementType == s2._defaultPlacementType;
    }
    public static bool operator !=(DrasavoTilePresetGroup s1, DrasavoTilePresetGroup s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // Accepts an object of this exact runtime type or of the plain base type; any other
        // subclass returns false.
        if (obj == null || (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase)))
        {
            return false;
        }

        if (obj.GetType() == typeof(DrasavoTilePresetBase))
        {
            // Casting both sides to the base type makes the compiler pick the base class's
            // equality operator instead of the group one.
            return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;
        }

        return this == (DrasavoTilePresetGroup)obj;
    }
}
