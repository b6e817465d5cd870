/*
 * Plain serializable data types for a saved map. A named Map holds a list of placed MapTile
 * records and a list of MapBrushHolder groups, each carrying MapBrush strokes whose points are
 * SerializableVector2 values. Vectors are stored as a class with raw x and y so they can be
 * serialized, and AsVector2 turns them back into Unity vectors. Fields marked NonSerialized hold
 * scene objects and are left out of serialized data. MapTile defines value equality over its name,
 * position, category and sorting order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Map
{
    public string _Name;
    public List<MapTile> _tiles;
    public List<MapBrushHolder> _brushes;
}

[Serializable]
public class MapBrush {
    public string _tileName;
    string _tileCategory;
    public string _tilePack;
    public float _lineWidth;
    public SerializableVector2[] _linePoints;
    public int _sortingOrder;
    public bool _hidden = false;
    [System.NonSerialized] GameObject myObject;
}

[Serializable]
public class SerializableVector2
{
    /// <summary>
    /// x component of the vector.
    /// </summary>
    public float x;
    //y component of the vector
    public float y;

    /// <summary>
    /// Builds a new Unity Vector2 from the stored components each time it is called, for use when
    /// the stroke points are drawn.
    /// </summary>
    public Vector2 AsVector2 ()
    {
        return new Vector2(x, y);
    }
}

[Serializable]
public class MapBrushHolder
{
    public List<MapBrush> _brushes;
    bool active;
    [System.NonSerialized] GameObject myObject;
}

[Serializable]
public class MapSelectionTile
{
    public enum TileType
    {
        Object,
        Wall,
        Tilable
    }

}

[System.Serializable]
public class MapTile
{
    public string _tileName;
    string _tileCategory;
    public string _tilePack;
    public MapSelectionTile.TileType _type;
    public float _rotation;
    public float _xScale;
    public float _yScale;
    public int _sortingOrder;
    public float _xPos;
    public float _yPos;
    public bool _active;
    public bool _hasShadow;
    public bool _isLight;
    public float _colorR;
    public float _colorG;
    public float _colorB;
    public float _lightRadius;
    public bool _hidden = false;

    /// <summary>
    /// Two tiles are equal when name, x and y position, category and sorting order all match.
    /// Rotation, scale, colour and flags are ignored, so a rotated copy at the same spot compares
    /// equal. The object casts keep the null checks from calling back into this operator.
    /// </summary>
    public static bool operator ==(MapTile map1, MapTile map2)
    {
        if ((object)map1 == null)
        {
            return (object)map2 == null;
        }
        if ((object)map2 == null)
        {
            return false;
        }
        return map1._tileName == map2._tileName && map1._xPos == map2._xPos && map1._yPos == map2._yPos && map1._tileCategory == map2._tileCategory && map1._sortingOrder == map2._sortingOrder;
    }

    public static bool operator !=(MapTile map1, MapTile map2)
    {
        return !(map1 == map2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return this == (MapTile)obj;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
