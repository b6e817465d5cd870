/*
 * Serializable records describing tiles placed on a map: the base class holds the state every tile
 * shares (preset, position, rotation, scale, sorting order, visibility and shadow flags, pivot)
 * plus the live GameObject, which is not serialized. Each subclass adds its own shape data:
 * polygon points, a tilable size, hex or iso point arrays, a video, or three wall handles. Most
 * CreateMapTile overrides look the preset up through LoadedTiles.GetTileForPreset and return false
 * when nothing is found. OnDeserializing callbacks seed defaults before saved fields are read, so
 * data saved without a field still comes back with a usable value. Equality compares preset
 * identity, position, sorting order and the GameObject reference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A base class for other map-related tiles.
/// </summary>
[System.Serializable]
public class ArkenMapTileBase
{
    protected ArkenImage _image;
    protected PresetTile _tile;

    protected SVector2 _position;
    protected float _rotation;
    protected float _scale;
    protected int _sortingOrder;
    protected bool _hidden;
    protected int _mapLevel;
    protected bool _hasDropShadow;
    protected bool _hasShadow;
    protected bool _locked;
    protected SVector2 _pivot;
    protected bool embedded;

    [System.NonSerialized]
    protected GameObject myObject;

    public ArkenMapTileBase() { }    

    public ArkenMapTileBase(PresetTile tile)
    {
        _tile = tile;
    }

    public ArkenMapTileBase(PresetTile tile, GameObject baseObj)
    {
        _tile = tile;
        myObject = baseObj;
        // The starting position comes from the world position of the given object; rotation and
        // scale are reset to neutral values rather than read from its transform.
        _position = new SVector2(baseObj.transform.position);
        _rotation = 0;
        _scale = 1;
    }

    #region Gettors & Settors
    /// <summary>
    /// Copies only the visibility, level, shadow, lock and pivot state from the given tile; preset,
    /// image, position, rotation, scale and sorting order on this tile are left unchanged.
    /// </summary>
    public void Duplicate(ArkenMapTileBase duplicate)
    {
        _hidden = duplicate._hidden;
        _mapLevel = duplicate._mapLevel;
        _hasDropShadow = duplicate._hasDropShadow;
        _hasShadow = duplicate._hasShadow;
        _locked = duplicate._locked;
        _pivot = duplicate._pivot;
    }

    public void SetMapLevel(int level)
    {
        _mapLevel = level;
    }
    public GameObject MyObject { get { return myObject; } }
    public PresetTile MyPreset { get { return _tile; } }
    public ArkenImage Image { get { return _image; } }
    public SVector2 Position { get { return _position; } }
    public float Rotation { get { return _rotation; } }
    public float Scale { get { return _scale; } }
    public int MapLevel { get { return _mapLevel; } }
    public int SortingOrder { get { return _sortingOrder; } }
    public bool Hidden { get { return _hidden; } }
    public bool Locked { get { return _locked; } }
    public bool Embedded { get { return embedded; } }
    

    public void SetLocked(bool locked)
    {
        _locked = locked;
    }
    public void UpdateGameObject(GameObject newObj)
    {
        myObject = newObj;
    }
    public void SetImage(ArkenImage img)
    {
        this._image = img;
    }
    public bool GetDropShadow()
    {
        return _hasDropShadow;
    }
    public bool GetShadow()
    {
        return _hasShadow;
    }
    public void SetHidden(bool value)
    {
        _hidden = value;
    }
    public void SetDropShadow(bool value)
    {
        _hasDropShadow = value;
    }
    public void SetShadow(bool value)
    {
        _hasShadow = value;
    }
    public void SetPivot(Vector2 pivot)
    {
        _pivot = new SVector2(pivot);
    }
    public void SetRotation(float rotation)
    {
        _rotation = rotation;
    }
    public void SetScale(float size)
    {
        _scale = size;
    }

    public void SetEmbedded(bool value)
    {
        embedded = value;
    }
    public void SetPreset(PresetTile tile)
    {
        _tile = tile;
    }
    /// <summary>
    /// A tile whose pivot was never set, or was loaded from data without one, reports the zero
    /// vector instead of failing.
    /// </summary>
    public Vector2 Pivot { get { 
            if ( _pivot == null )
            {
                return Vector2.zero;
            }
            return _pivot.ToVector2(); } }
    #endregion

    /// <summary>
    /// Assigns the tile's variables.
    /// </summary>
    public virtual void SetAllVariables()
    {
    }

    /// <summary>
    /// Sets any unloaded embedded media as the object's MyObject.
    /// </summary>
    public virtual void SetEmbeddedMedia() { }

    /// <summary>
    /// Creates an instance of an <see cref="ArkenPreset"/> at its saved location. Can be set to only load embedded media sources.
    /// </summary>
    /// <param name="embedded">Only load embedded media sources?</param>
    /// <returns></returns>
    public virtual bool CreateMapTile(bool embedded = false)
    {
        return false;
    }



    #region Overloads

    /// <summary>
    /// Checks the equality between a map tile's various properties.
    /// </summary>
    /// <param name="map1"></param>
    /// <param name="map2"></param>
    /// <returns></returns>
    public static bool operator ==(ArkenMapTileBase map1, ArkenMapTileBase map2)
    {
        // With a null left operand the result is true only when both are null; a non-null tile
        // never equals null.
        if (map1 is null)
        {
            return map2 is null;
        }

        if (map2 is null)
        {
            return false;
        }
        // Both operands need a non-null preset and position, because their fields are read
        // directly. Rotation, scale, flags and runtime type are ignored, so tiles of different
        // subclasses can compare equal here. The GameObject is compared by reference, so two
        // copies with identical data but different objects are unequal, while two tiles that both
        // lack an object match on that term.
        return map1._tile.Name == map2._tile.Name && map1._tile.Pack == map2._tile.Pack && map1._position.x == map2._position.x
               && map1._position.y == map2._position.y && map1._sortingOrder == map2._sortingOrder && ReferenceEquals(map1.MyObject, map2.MyObject);
    }

    /// <summary>
    /// Checks the INEqualtiy between a map tile's various properties.
    /// </summary>
    /// <param name="map1"></param>
    /// <param name="map2"></param>
    /// <returns></returns>
    public static bool operator !=(ArkenMapTileBase map1, ArkenMapTileBase map2)
    {
        return !(map1 == map2);
    }

    /// <summary>
    /// Overridden object equality comparison. Uses the '==' operator for objects of the same type.
    /// </summary>
    /// <param name="obj"></param>
    public override bool Equals(object obj)
    {
        // Unlike the operator, this requires the exact same runtime type, so a subclass instance
        // is never Equal to a base instance with matching data.
        if (obj == null || obj.GetType() != this.GetType())
        {
            return false;
        }
        return this == (ArkenMapTileBase)obj;
    }

    /// <summary>
    /// Overridden GethashCode function.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    #endregion

    #region Deserialization Implementation

    /// <summary>
    /// Runs before the serializer fills in fields, and constructors and field initializers do not
    /// run during this kind of deserialization. These values therefore survive only for fields
    /// missing from the saved data.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    private void SetDefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        _position = new SVector2(Vector2.zero);
        embedded = false;
        this._rotation = 0;
        this._scale = 1;
    }
    /// <summary>
    /// Runs after every field is restored; a stored scale of zero is replaced by 1, so a tile
    /// loaded with zero scale is not drawn at zero size.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    private void FixScaleIssue(System.Runtime.Serialization.StreamingContext context)
    {
        if (_scale == 0)
        {
            _scale = 1;
        }
    }
    #endregion
}

/// <summary>
/// Holds necessary information about a polygon in the open input space.
/// </summary>
[System.Serializable]
public class ArkenMapTilePolygon : ArkenMapTileBase
{
    /// <summary>
    /// The stored list itself is returned by Points, so callers that change it change this tile's
    /// shape.
    /// </summary>
    List<SVector2> _points;
    /// <summary>
    /// Has no initializer, so a polygon built through a constructor starts at 0 transparency, while
    /// a deserialized one starts at 1 from DefaultValues.
    /// </summary>
    private float _transparency;
    float _hue = 0.5f;
    float _saturation = 0.5f;
    float _brightness = 0.5f;

    public ArkenMapTilePolygon(PresetTile tile) : base(tile)
    {
        // The tile returned by the lookup is not kept here.
        LoadedTiles.GetTileForPreset(_tile);
    }
    public ArkenMapTilePolygon(PresetTile tile, GameObject baseObj): base(tile, baseObj)
    {
        LoadedTiles.GetTileForPreset(_tile);

    }

    public override void SetAllVariables()
    {
    }

    public void SetPolyPoints(List<SVector2> points)
    {
        _points = points;
    }

    public void SetTransparency(float value)
    {
        _transparency = value;
    }
    public float Transparency { get { return _transparency; } }
    public void SetHue(float hue)
    {
        _hue = hue;
    }
    public void SetSaturation(float sat)
    {
        _saturation = sat;
    }
    public void SetBrightness(float brightness)
    {
        _brightness = brightness;
    }
    public float Hue { get { return _hue; } }
    public float Saturation { get { return _saturation; } }
    public float Brightness { get { return _brightness; } }
    public List<SVector2> Points { get { return _points; } }
    public List<Vector2> PointsAsV2List
    {
        get
        {
            // Builds a new list on every read, so edits to the result do not reach the stored
            // points. SetPolyPoints must have been called first, because a null point list cannot
            // be enumerated.
            List<Vector2> toReturn = new List<Vector2>();

            foreach(SVector2 point in _points)
            {
                toReturn.Add(point.ToVector2());
            }
            return toReturn;
        }
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        // Returns true once the preset resolves to a loaded tile; no object is built here.
        ArkenTileUpgrade tile = LoadedTiles.GetTileForPreset(_tile);        

        if (tile == null)
            return false;

        
        return true;
    }

    #region Modified Deserialization
    /// <summary>
    /// Reapplies the colour defaults and sets transparency to 1 before loading, because the field
    /// initializers above do not run during deserialization.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    private void DefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        this._transparency = 1f;
        this._hue = 0.5f;
        this._saturation = 0.5f;
        this._brightness = 0.5f;
    }
    #endregion
}

/// <summary>
/// Holds necessary information about a Tilable Texture.
/// </summary>
[System.Serializable]
public class ArkenMapTileTilable: ArkenMapTileBase
{
    /// <summary>
    /// Size is separate from the inherited single scale value; SetScale(Vector3) writes this field,
    /// while the base SetScale(float) writes _scale.
    /// </summary>
    private SVector2 _size;
    private float _transparency;
    private float _hue = 0.5f;
    private float _saturation = 0.5f;
    private float _brightness = 0.5f;

    public ArkenMapTileTilable(PresetTile tile) : base(tile)
    {        
        LoadedTiles.GetTileForPreset(_tile);
    }    
    public ArkenMapTileTilable(PresetTile tile, GameObject baseObj) : base(tile, baseObj)
    {
        // Copies the object's local scale into the size, keeping the base scale at 1.
        SetScale(baseObj.transform.localScale);
        LoadedTiles.GetTileForPreset(_tile);
    }    
    public ArkenMapTileTilable(MapTile legacy)
    {
        // Converts an older MapTile record into a tilable preset. Rotation and scale are not set
        // by this constructor, so they stay at their default of zero.
        _tile = new PresetTile(legacy._tilePack, legacy._tileName, "Quavobex", ArkenTile.TileType.Tilable);
        _position = new SVector2(new Vector2(legacy._xPos, legacy._yPos));
        // The legacy x and y scale become the size directly, for example x scale 3 and y scale 2
        // give size (3, 2).
        _size = new SVector2(new Vector2(legacy._xScale, legacy._yScale));
        _sortingOrder = legacy._sortingOrder;
        _hidden = legacy._hidden;
    }

    public override void SetAllVariables()
    {
    }
    public void SetScale(Vector3 size)
    {
        _size = new SVector2(size);
    }
    /// <summary>
    /// Throws if the size was never assigned, for instance on a tile built through the preset-only
    /// constructor without a later SetScale call.
    /// </summary>
    public Vector2 Size { get { return _size.ToVector2(); } }

    public void SetTransparency(float value)
    {
        _transparency = value;
    }
    public float Transparency { get { return _transparency; } }
    public void SetHue(float hue)
    {
        _hue = hue;
    }
    public void SetSaturation(float sat)
    {
        _saturation = sat;
    }
    public void SetBrightness(float brightness)
    {
        _brightness = brightness;
    }
    public float Hue { get { return _hue; } }
    public float Saturation { get { return _saturation; } }
    public float Brightness { get { return _brightness; } }

    public override bool CreateMapTile(bool embedded = false)
    {
        ArkenTileUpgrade tile = LoadedTiles.GetTileForPreset(_tile);

        if (tile == null)
            return false;
        
        return true;
    }

    #region Modified Deserialization
    [System.Runtime.Serialization.OnDeserializing]
    private void DefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        this._transparency = 1f;
        this._hue = 0.5f;
        this._saturation = 0.5f;
        this._brightness = 0.5f;
    }
    #endregion
}

/// <summary>
/// Holds necessary information about a Tilable Texture.
/// </summary>
[System.Serializable]
public class ArkenMapTileTilableHex : ArkenMapTileBase
{
    /// <summary>
    /// Exposed through the Points property with a public setter; CreateMapTile treats a null array
    /// as empty.
    /// </summary>
    private SVector2[] _hexPoints;
    private float _transparency;
    float _hue = 0.5f;
    float _saturation = 0.5f;
    float _brightness = 0.5f;
    float _opacity = 1f;

    public ArkenMapTileTilableHex(PresetTile tile) : base(tile)
    {
        LoadedTiles.GetTileForPreset(_tile);
    }    

    public ArkenMapTileTilableHex(PresetTile tile, GameObject baseObj) : base(tile, baseObj)
    {
        LoadedTiles.GetTileForPreset(_tile);
    }    

    public ArkenMapTileTilableHex(MapTile legacy)
    {
        // The legacy conversion carries over the preset, position, sorting order and hidden flag
        // only; no hex points are created, so CreateMapTile will later find an empty array.
        _tile = new PresetTile(legacy._tilePack, legacy._tileName, "Quavobex", ArkenTile.TileType.Tilable);
        _position = new SVector2(new Vector2(legacy._xPos, legacy._yPos));
        _sortingOrder = legacy._sortingOrder;
        _hidden = legacy._hidden;
    }

    public override void SetAllVariables()
    {
    }

    public void SetTransparency(float value)
    {
        _transparency = value;
    }
    public float Transparency { get { return _transparency; } }
    public void SetHue(float hue)
    {
        _hue = hue;
    }
    public void SetSaturation(float sat)
    {
        _saturation = sat;
    }
    public void SetBrightness(float brightness)
    {
        _brightness = brightness;
    }
    public float Hue { get { return _hue; } }
    public float Saturation { get { return _saturation; } }
    public float Brightness { get { return _brightness; } }
    public SVector2[] Points { get { return _hexPoints; } set { _hexPoints = value; } }
    public List<Vector2> PointsAsV2List
    {
        get
        {
            List<Vector2> toReturn = new List<Vector2>();

            // Fails if no points were ever assigned; calling CreateMapTile first guarantees at
            // least an empty array.
            foreach (SVector2 point in _hexPoints)
            {
                toReturn.Add(point.ToVector2());
            }

            return toReturn;
        }
    }

    public override bool CreateMapTile(bool embedded = false)
        {
        ArkenTileUpgrade tile = LoadedTiles.GetTileForPreset(_tile);

        if (tile == null)
            return false;

        // Normalising null to an empty array lets later Points and PointsAsV2List reads enumerate
        // safely.
        if (_hexPoints == null)
        {
            _hexPoints = new SVector2[0];
        }

        // A hex tile with no points keeps no scene object. Unity destroys it at the end of the
        // frame, and the call still reports success. The tile record stays in place and MyObject
        // keeps its reference until UpdateGameObject replaces it.
        if (_hexPoints.Length == 0)
        {
            //no points - delete the object.
            GameObject.Destroy(myObject);
            Debug.Log("Length is 0");
            return true;
        }
        return true;
    }
    #region Modified Deserialization
    [System.Runtime.Serialization.OnDeserializing]
    private void DefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        this._transparency = 1f;
        this._hue = 0.5f;
        this._saturation = 0.5f;
        this._brightness = 0.5f;
    }
    #endregion
}

/// <summary>
/// Holds necessary information about a Tilable Texture.
/// </summary>
[System.Serializable]
public class ArkenMapTileTilableIso: ArkenMapTileBase
{
    /// <summary>
    /// Same role as the hex point array; null is normalised to empty in CreateMapTile.
    /// </summary>
    private SVector2[] _IsoPoints;
    private float _transparency;
    float _hue = 0.5f;
    float _saturation = 0.5f;
    float _brightness = 0.5f;
    float _opacity = 1f;

    public ArkenMapTileTilableIso(PresetTile tile) : base(tile)
    {
        LoadedTiles.GetTileForPreset(_tile);
    }    

    public ArkenMapTileTilableIso(PresetTile tile, GameObject baseObj) : base(tile, baseObj)
    {
        LoadedTiles.GetTileForPreset(_tile);
    }    
    
    public ArkenMapTileTilableIso(MapTile legacy)
    {
        _tile = new PresetTile(legacy._tilePack, legacy._tileName, "Quavobex", ArkenTile.TileType.Tilable);
        _position = new SVector2(new Vector2(legacy._xPos, legacy._yPos));
        _sortingOrder = legacy._sortingOrder;
        _hidden = legacy._hidden;
    }

    public override void SetAllVariables()
    {
    }

    public void SetTransparency(float value)
    {
        _transparency = value;
    }
    public float Transparency { get { return _transparency; } }
    public void SetHue(float hue)
    {
        _hue = hue;
    }
    public void SetSaturation(float sat)
    {
        _saturation = sat;
    }
    public void SetBrightness(float brightness)
    {
        _brightness = brightness;
    }
    public float Hue { get { return _hue; } }
    public float Saturation { get { return _saturation; } }
    public float Brightness { get { return _brightness; } }
    public SVector2[] Points { get { return _IsoPoints; } set { _IsoPoints = value; } }
    public List<Vector2> PointsAsV2List
    {
        get
        {
            List<Vector2> toReturn = new List<Vector2>();

            foreach (SVector2 point in _IsoPoints)
            {
                toReturn.Add(point.ToVector2());
            }

            return toReturn;
        }
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        ArkenTileUpgrade tile = LoadedTiles.GetTileForPreset(_tile);

        if (tile == null)
            return false;
      

        if (_IsoPoints == null)
        {
            _IsoPoints = new SVector2[0];
        }

        // Like the hex variant, an empty outline destroys the scene object while still returning
        // true.
        if (_IsoPoints.Length == 0)
        {
            //no points - delete the object.
            GameObject.Destroy(myObject);
            return true;
        }

        return true;
    }
    #region Modified Deserialization
    [System.Runtime.Serialization.OnDeserializing]
    private void DefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        this._transparency = 1f;
        this._hue = 0.5f;
        this._saturation = 0.5f;
        this._brightness = 0.5f;
    }
    #endregion
}

/// <summary>
/// Holds necessary information about a hosted video player.
/// </summary>
[System.Serializable]
public class ArkenMapVideoTile: ArkenMapTileBase
{
    /// <summary>
    /// Declares its own _rotation, which hides the base field of the same name; the inherited
    /// Rotation and SetRotation read and write the base field, not this one.
    /// </summary>
    private float _rotation;
    private SVector3 _size;
    private bool _muteAudio;
    private bool _loop;

    /// <summary>
    /// Every constructor creates a video object, so SetVideo(string) can forward to it straight
    /// away.
    /// </summary>
    public ArkenMapVideoTile()
    {
        _video = new ArkenVideo();
    }

    public ArkenMapVideoTile(PresetTile tile) : base(tile)
    {        
        _video = new ArkenVideo();
    }

    public ArkenMapVideoTile(PresetTile tile, GameObject baseObj) : base(tile, baseObj)
    {
        _video = new ArkenVideo();
    }
    
    public override void SetAllVariables()
    {
    }

    public void SetVideo(string url)
    {
        _video.SetVideo(url);
    }

    /// <summary>
    /// Succeeds without any preset lookup, unlike the image-based tile types.
    /// </summary>
    public override bool CreateMapTile(bool embedded = false)
    {
        return true;
    }

    ArkenVideo _video;
    public ArkenVideo Video { get { return _video; }  }
    /// <summary>
    /// Replaces the whole video object; unlike the string overload, a null argument is stored as
    /// given.
    /// </summary>
    public void SetVideo(ArkenVideo video)
    {
        _video = video;
    }

}

/// <summary>
/// Holds necessary information about a line of Wall tiles.
/// </summary>
[System.Serializable]
public class ArkenMapTileWall : ArkenMapTileBase
{
    /// <summary>
    /// The three handles define the wall line, and handle 2 is the centre point in the legacy
    /// conversion below.
    /// </summary>
    public SVector2 wallHandle1;
    public SVector2 wallHandle2;
    public SVector2 wallHandle3;

    /// <summary>
    /// Has no setter; a constructed wall keeps 0, while a deserialized wall gets 0.48 unless saved
    /// data holds a value.
    /// </summary>
    float _width;


    public ArkenMapTileWall(PresetTile tile) : base(tile)
    {
    }    

    public ArkenMapTileWall(PresetTile tile, GameObject baseObj) : base(tile, baseObj)
    {
    }

    public ArkenMapTileWall(MapTile legacy)
    {
        _tile = new PresetTile(legacy._tilePack, legacy._tileName, "Quavobex", ArkenTile.TileType.Wall);
        this._hidden = legacy._hidden;
        this._position = new SVector2(new Vector2(legacy._xPos, legacy._yPos));
        // The legacy position becomes the middle handle, and the outer handles extend an equal
        // distance on either side of it.
        this.wallHandle2 = _position;
        // The longer legacy axis decides the wall direction, and equal scales fall to the vertical
        // branch. For example, position (2, 3) with x scale 5 and y scale 1 goes horizontal: 5 *
        // 1.28 = 6.4, giving handle 1 at (8.4, 3) and handle 3 at (-4.4, 3).
        if (legacy._xScale > legacy._yScale)
        {
            this.wallHandle1 = new SVector2(_position.ToVector2() + new Vector2(legacy._xScale * 1.28f, 0));
            this.wallHandle3 = new SVector2(_position.ToVector2() - new Vector2(legacy._xScale * 1.28f, 0));
        }
        else
        {
            this.wallHandle1 = new SVector2(_position.ToVector2() + new Vector2(0, legacy._yScale * 1.28f));
            this.wallHandle3 = new SVector2(_position.ToVector2() - new Vector2(0, legacy._yScale * 1.28f));
        }
    }

    public override void SetAllVariables()
    {
    }

    #region Wall Handles
    
    public void SetHandle1Position(Vector3 position)
    {
        wallHandle1 = new SVector2(position);
    }
    public void SetHandle2Position(Vector3 position)
    {
        wallHandle2 = new SVector2(position);
    }
    public void SetHandle3Position(Vector3 position)
    {
        wallHandle3 = new SVector2(position);
    }

    /// <summary>
    /// Handles are numbered from 1 and are returned as Vector3 with z at 0. Any number other than
    /// 1, 2 or 3, such as 0 or 4, falls back to the middle handle.
    /// </summary>
    public Vector3 GetHandlePosition(int handle)
    {
       
        switch(handle)
        {
            case 1:
                return wallHandle1.ToVector2();
            case 2:
                return wallHandle2.ToVector2();
            case 3:
                return wallHandle3.ToVector2();
            default:
                return wallHandle2.ToVector2();
        }
    }
    public float Width { get { return _width; } }
    #endregion

    public override bool CreateMapTile(bool embedded = false)
    {
        // Succeeds only when the wall's preset resolves to a loaded tile.
        ArkenTileUpgrade tile = LoadedTiles.GetTileForPreset(_tile);

        if (tile == null)
            return false;

        return true;
    }

    #region Deserialization
    /// <summary>
    /// Walls default to having both shadow kinds and a width of 0.48 when those fields are missing
    /// from saved data. The base class's own OnDeserializing callback also runs, so position,
    /// rotation and scale get their base defaults too.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    private void SetDefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        this._hasShadow = true;
        this._hasDropShadow = true;
        _width = 0.48f;
    }
    #endregion

}
