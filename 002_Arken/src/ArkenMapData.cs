/*
 * Defines the serializable records for each kind of map element, all derived from
 * ArkenMapTileBase: animated tiles, brush strokes and the holders that group them, invisible
 * walls, repeatable circle, freeform and polygon stamps, and static or dynamic object tiles. Each
 * type stores plain values such as SVector2 and SVector3 wrappers, floats and flags so it can be
 * written out with the map. Overrides of CreateMapTile report whether an element can be built, and
 * some of them check that its preset resolves through LoadedTiles. Legacy constructors copy fields
 * from the old MapTile, MapBrush and MapBrushHolder records. OnDeserializing callbacks seed
 * defaults for fields a save may lack, and OnDeserialized callbacks on the object tiles reconcile
 * _scale with _size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

#region ANIMATED TILE

[Serializable]
public class ArkenMapAnimatedTile : ArkenMapTileBase
{
    private bool _isLight;
    private SVector3 _lightColor;
    private float _size = 1f;
    /// <summary>
    /// The default radius works out to 14.4, and the deserializing callback restores the same
    /// value.
    /// </summary>
    private float _lightRadius = 4f * 3.6f;
    private bool _flippedH;
    private bool _flippedV;

    private float _hue = 0.5f;
    private float _saturation = 0.5f;
    private float _brightness = 0.5f;
    private float _opacity = 1f;

    private bool _lightThroughFog = false;

    public ArkenMapAnimatedTile(PresetTile tile) : base(tile) { }
    public ArkenMapAnimatedTile(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { }
    public ArkenMapAnimatedTile(PresetTile tile, GameObject baseObj, ArkenMapAnimatedTile duplicate) : base(tile, baseObj)
    {
        Duplicate(duplicate);
    }

    /// <summary>
    /// Copies transform, light, flip, colour and the base display flags from another tile; _size,
    /// _lightThroughFog and _tile keep this instance's own values.
    /// </summary>
    public void Duplicate(ArkenMapAnimatedTile duplicate)
    {
        _rotation = duplicate._rotation;
        _scale = duplicate._scale;
        _position = duplicate._position;

        _isLight = duplicate._isLight;
        _lightColor = duplicate._lightColor;
        _lightRadius = duplicate._lightRadius;
        _flippedH = duplicate._flippedH;
        _flippedV = duplicate._flippedV;

        _hue = duplicate._hue;
        _saturation = duplicate._saturation;
        _brightness = duplicate._brightness;
        _opacity = duplicate._opacity;

        _hidden = duplicate._hidden;
        _hasDropShadow = duplicate._hasDropShadow;
        _hasShadow = duplicate._hasShadow;
        _locked = duplicate._locked;
        _mapLevel = duplicate._mapLevel;
    }

    //legacy
    public ArkenMapAnimatedTile(MapTile tile)
    {
        // Legacy tiles always map to the "Quavobex" preset group as Object tiles.
        _tile = new PresetTile(tile._tilePack, tile._tileName, "Quavobex", ArkenTile.TileType.Object);
        _position = new SVector2(new Vector2(tile._xPos, tile._yPos));
        _rotation = tile._rotation;
        // Only the legacy x scale is read, and the uniform _scale takes that value.
        _scale = tile._xScale;
        _sortingOrder = tile._sortingOrder;
        _hidden = tile._hidden;
        _flippedH = false;
        _flippedV = false;

        _isLight = tile._isLight;
        _lightRadius = tile._lightRadius;
        // The legacy RGB floats become the light colour, so GetLightColor returns them instead of
        // its fallback.
        _lightColor = new SVector3(new Vector3(tile._colorR, tile._colorG, tile._colorB));
    }

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }

    public override void SetEmbeddedMedia()
    {
        return;
    }
    #endregion

    public void SetPosition(Vector3 position)
    {
        _position = new SVector2(position);
    }

    public void SetOpacity(float value)
    {
        _opacity = value;
    }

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

    public float Opacity
    {
        get { return _opacity; }
    }

    public float Hue
    {
        get { return _hue; }
    }

    public float Saturation
    {
        get { return _saturation; }
    }

    public float Brightness
    {
        get { return _brightness; }
    }

    public bool FlippedH
    {
        get { return _flippedH; }
    }

    public bool FlippedV
    {
        get { return _flippedV; }
    }

    public bool HasLight()
    {
        return _isLight;
    }

    public void SetLightEnabled(bool value)
    {
        _isLight = value;
    }

    public Color GetLightColor()
    {
        // _lightColor is null when no legacy copy, SetLightColor call or stored value has assigned
        // it; a fixed fallback colour is returned in that case.
        if (_lightColor != null)
        {
            Vector3 vec = _lightColor.ToVector3();
            return new Color(vec.x, vec.y, vec.z);
        }
        else
        {
            return new Color(0.341f, 0.318f, 0.071f);
        }
    }

    public void SetLightColor(Color c)
    {
        _lightColor = new SVector3(new Vector3(c.r, c.g, c.b));
    }

    public void SetLightRadius(float radius)
    {
        _lightRadius = radius;
    }

    public void SetLightThroughFog(bool ltf)
    {
        _lightThroughFog = ltf;
    }

    public Color GetSpriteColor()
    {
        // Hue, saturation and brightness go into the r, g and b channels and opacity into alpha,
        // so the result is not an RGB colour; with the defaults it is (0.5, 0.5, 0.5, 1).
        return new Color(_hue, _saturation, _brightness, _opacity);
    }

    public float GetLightRadius()
    {
        return _lightRadius;
    }

    public bool GetLightThroughFog
    {
        get { return _lightThroughFog; }
    }

    /// <summary>
    /// An embedded tile always reports success; any other tile succeeds only if LoadedTiles
    /// resolves its preset.
    /// </summary>
    public override bool CreateMapTile(bool embedded = false)
    {
        if (!embedded && LoadedTiles.GetTileForPreset(_tile) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fields absent from a save take these values; here _hasDropShadow loads as false, while
    /// ArkenMapTile loads it as true.
    /// </summary>
    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _hue = 0.5f;
        _saturation = 0.5f;
        _brightness = 0.5f;
        _opacity = 1f;
        _hasDropShadow = false;
        _lightRadius = 4f * 3.6f;

        _size = 1f;
    }

    /// <summary>
    /// Reconciles _scale with _size after load. Example: a stream with _size 2 and no _scale leaves
    /// _scale at 0, which becomes 1 and then 2. A stored _scale of 1.5 is kept, and a stored _size
    /// of 0 is treated as 1 first.
    /// </summary>
    [OnDeserialized]
    void SetCorrectScale(StreamingContext context)
    {
        if (_size == 0) _size = 1f;
        if(_scale == 0) _scale = 1f;
        if(_scale == 1f) _scale = _size;
    }
}
#endregion

[Serializable]
public class ArkenMapBrush : ArkenMapTileBase
{
    private float _lineWidth;
    private SVector2[] _linePoints;

    private bool _softBrush;

    public ArkenMapBrush(PresetTile tile) : base(tile) { }
    public ArkenMapBrush(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { }

    //LEGACY
    public ArkenMapBrush(MapBrush legacy)
    {
        // Legacy strokes become Tilable presets in the same preset group that the legacy tiles
        // use.
        _tile = new PresetTile(legacy._tilePack, legacy._tileName, "Quavobex", ArkenTile.TileType.Tilable);
        _lineWidth = legacy._lineWidth;
        // Points are copied one by one into a new array of the same length, so an empty legacy
        // stroke gives an empty array.
        _linePoints = new SVector2[legacy._linePoints.Length];
        for (int i = 0; i < legacy._linePoints.Length; i++)
        {
            _linePoints[i] = new SVector2(legacy._linePoints[i].AsVector2());
        }
        _sortingOrder = legacy._sortingOrder;
        _hidden = legacy._hidden;
    }

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }
    #endregion

    public ArkenTileUpgrade GetTile()
    {
        // The lookup result is returned as it is, so callers must handle a preset that no longer
        // resolves.
        return LoadedTiles.GetTileForPreset(new ArkenTilePresetBase(_tile));
    }
    public float LineWidth
    {
        get { return _lineWidth; }
    }

    public bool SoftBrush
    {
        get { return _softBrush; }
    }

    public List<SVector2> GetPoints()
    {
        // Returns a new list, so callers can add or remove entries without changing the stored
        // array; _linePoints must already be set, as the legacy constructor does.
        List<SVector2> tempPoints = new List<SVector2>();
        for (int i = 0; i < _linePoints.Length; i++)
        {
            tempPoints.Add(_linePoints[i]);
        }
        return tempPoints;
    }
}
#region TILABLE

[Serializable]
public class ArkenMapBrushHolder : ArkenMapTileBase
{
    //brushes
    private List<ArkenMapBrush> _brushes;

    //brush parameters
    private float _brushWidth;
    private SVector2[] _brushPoints;
    private bool _softBrush;
    private float _hue = 0.5f;
    private float _saturation = 0.5f;
    private float _brightness = 0.5f;
    private float _transparency;

    [NonSerialized]
	private List<GameObject> brushObjs;

    public ArkenMapBrushHolder()
    {
    }

    public ArkenMapBrushHolder(GameObject g, PresetTile tile = null)
    {
        myObject = g;
		_tile = tile;
		_position = new SVector2(Vector2.zero);

        ArkenTileUpgrade tileAsset = LoadedTiles.GetTileForPreset(_tile);
        // The scale is 100 divided by the texture's pixel width: a 200-pixel texture gives 0.5 and
        // a 50-pixel one gives 2. The preset must resolve and its content must be an ArkenImage,
        // or this line throws.
        SetScale((100f / ((ArkenImage)tileAsset.Content).GetTexture(true).width));
    }

    //legacy
    public ArkenMapBrushHolder(MapBrushHolder legacy)
    {
		_position = new SVector2(Vector2.zero);
		_hidden = false;
        if (legacy._brushes.Count > 0)
        {
            MapBrush brsh = legacy._brushes[0];
            // The holder takes its preset from its first stroke.
            _tile = new PresetTile(brsh._tilePack, brsh._tileName, "Quavobex", ArkenTile.TileType.Tilable);
        }
        else
        {
            _tile = null;
        }

        Debug.Log("Tile upgrade: " + _tile);
        // A holder with no strokes has no tile to size itself by.
        if (_tile == null)
            return;
        ArkenTileUpgrade tileAsset = LoadedTiles.GetTileForPreset(_tile);
        SetScale((100f / ((ArkenImage)tileAsset.Content).GetTexture(true).width));
    }

    public void AddBrush(ArkenMapBrush brush)
    {
        // The list is created on the first AddBrush call, so until then _brushes stays null.
        if (_brushes == null) _brushes = new List<ArkenMapBrush>();
        _brushes.Add(brush);
    }

    public ArkenMapBrush[] MyBrushes()
    {
        // Needs at least one AddBrush call since construction and no LegacyConversion since then,
        // because either case leaves _brushes null.
        return _brushes.ToArray();
    }

    public float BrushWidth
    {
        get { return _brushWidth; }
    }

    public void SetTransparency(float value)
    {
        _transparency = value;
    }

    public float Transparency
    {
        get { return _transparency; }
    }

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

    public float Hue
    {
        get { return _hue; }
    }

    public float Saturation
    {
        get { return _saturation; }
    }

    public float Brightness
    {
        get { return _brightness; }
    }

    public SVector2[] Points
    {
        get { return _brushPoints; }
        set { _brushPoints = value; }
    }

    public bool SoftBrush
    {
        get { return _softBrush; }
    }

    [OnDeserializing]
    void DefaultValues(StreamingContext context)
    {
        _transparency = 1f;
        _hue = 0.5f;
        _saturation = 0.5f;
        _brightness = 0.5f;
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        return true;
    }

    /// <summary>
    /// Flattens the strokes into this holder. The soft flag, sorting order, preset and width come
    /// from the first stroke only, and the points of all strokes are joined in order. Example:
    /// strokes of 3 and 2 points give a 5-point array with no marker between them. At least one
    /// brush is needed, and _brushes is set to null afterwards, so a second call throws.
    /// </summary>
    public void LegacyConversion()
    {
        _softBrush = _brushes[0].SoftBrush;
        _sortingOrder = _brushes[0].SortingOrder;
        _tile = _brushes[0].MyPreset;
        _brushWidth = _brushes[0].LineWidth;
        List<SVector2> tempPoints = new List<SVector2>();
        foreach (ArkenMapBrush b in _brushes)
        {
            foreach (SVector2 p in b.GetPoints())
            {
                tempPoints.Add(p);
            }
        }
        _brushPoints = tempPoints.ToArray();
        _brushes = null;
    }
}
#endregion

#region INVISIBLEWALL

[Serializable]
public class ArkenMapInvisibleWall : ArkenMapTileBase
{
    private SVector2[] _brushPoints;

    public ArkenMapInvisibleWall()
    {
    }

    public ArkenMapInvisibleWall(GameObject g, PresetTile tile = null)
    {
        myObject = g;
        _tile = tile;
    }

    public SVector2[] Points
    {
        get { return _brushPoints; }
        set { _brushPoints = value; }
    }

    /// <summary>
    /// Replaces _brushPoints with the current positions of the attached object's LineRenderer. With
    /// no object attached the stored points stay as they are, and an attached object must carry a
    /// LineRenderer.
    /// </summary>
    public override void SetAllVariables()
    {
        if (myObject == null) return;

        LineRenderer lr = myObject.GetComponent<LineRenderer>();
        SVector2[] tempPoints = new SVector2[lr.positionCount];
        for (int i = 0; i < lr.positionCount; i++)
        {
            tempPoints[i] = new SVector2(lr.GetPosition(i));
        }
        _brushPoints = tempPoints;
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        // Always reports false, whatever the embedded flag.
        return false;
    }
}
#endregion

#region REPEATABLE CIRCLE
/// <summary>
/// Repeatable 'stamp' of one prefab, calculated to draw its copies around a centre in a perfect circle by distance.
/// </summary>
[Serializable]
public class ArkenMapRepeatableCircle : ArkenMapTileBase
{
    private float _width;
    private float _radius;
    private SVector2 _centerPos;

    public ArkenMapRepeatableCircle(PresetTile tile) : base(tile) { }
    public ArkenMapRepeatableCircle(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { }

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }
    #endregion

    public float Width
    {
        get { return _width; }
    }

    public float Radius
    {
        get { return _radius; }
    }

    public void SetRadius(float dist)
    {
        _radius = dist;
    }

    public Vector2 CenterPos
    {
        get { return _centerPos.ToVector2(); }
    }

    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _hasShadow = true;
        _hasDropShadow = true;
        // Loaded stamps default to width 0.48 with both shadow flags on; the freeform and polygon
        // stamps use the same defaults.
        _width = 0.48f;
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        return true;
    }

}

#endregion

#region REPEATABLE FREEFORM

[Serializable]
public class ArkenMapRepeatableFreeform : ArkenMapTileBase
{
    private List<SVector2> handles;

    private float _width;

    public ArkenMapRepeatableFreeform(PresetTile tile) : base(tile) { }
    public ArkenMapRepeatableFreeform(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { } 

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }
    #endregion

    /// <summary>
    /// Converts each stored handle to a Vector2, in order, into a new list; handles must be set or
    /// this throws.
    /// </summary>
    public List<Vector2> GetHandlePositions()
    {
        List<Vector2> returnList = new List<Vector2>();
        for (int i = 0; i < handles.Count; i++)
        {
            returnList.Add(handles[i].ToVector2());
        }
        return returnList;
    }

    public float Width
    {
        get { return _width; }
    }

    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _hasShadow = true;
        _hasDropShadow = true;
        _width = 0.48f;
    }

    /// <summary>
    /// Always true, whereas the polygon stamp checks that its preset resolves.
    /// </summary>
    public override bool CreateMapTile(bool embedded = false)
    {
        return true;
    }

}

#endregion

#region REPEATABLE POLYGON

[Serializable]
public class ArkenMapRepeatablePolygon : ArkenMapTileBase
{
    private List<SVector2> handles;
    private float _width;

    public ArkenMapRepeatablePolygon(PresetTile tile) : base(tile) { }
    public ArkenMapRepeatablePolygon(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { }

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }
    #endregion

    public List<Vector2> GetHandlePositions()
    {
        List<Vector2> returnList = new List<Vector2>();
        for (int i = 0; i < handles.Count; i++)
        {
            returnList.Add(handles[i].ToVector2());
        }
        return returnList;
    }

    public float Width
    {
        get { return _width; }
    }

    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _hasShadow = true;
        _hasDropShadow = true;
        _width = 0.48f;
    }

    public override bool CreateMapTile(bool embedded = false)
    {
        // A polygon reports false when its preset does not resolve through LoadedTiles.
        if (LoadedTiles.GetTileForPreset(_tile) == null)
        {
            return false;
        }

        return true;
    }

}


#endregion

#region STATIC/DYNAMIC OBJECT

[Serializable]
public class ArkenMapTile : ArkenMapTileBase
{
    private bool _isLight;
    private SVector3 _lightColor;

    private string _linkedSFXName;
    private string _linkedSFXPack;
    private string _linkedSFXCreator;

    private bool _flippedH;
    private bool _flippedV;

    private bool _isMultiLevelObject;
    private int _multiLevelObjectValue;

    private bool _lightThroughFog = false;

    private float _hue = 0.5f;
    private float _saturation = 0.5f;
    private float _brightness = 0.5f;
    private float _opacity = 1f;

    private int _groupNo = -1;

    private float _size = 1f;
    private float _lightRadius = 4f * 3.6f;
    private string _linkedAmbienceName;
    private string _linkedAmbiencePack;
    private string _linkedAmbienceCreator;


    public ArkenMapTile(PresetTile tile) : base(tile) { }
    public ArkenMapTile(PresetTile tile, GameObject baseObj) : base(tile, baseObj) { }
    /// <summary>
    /// Marks the tile as a multi-level object with the given height, which IsMultiLevel and
    /// MultiLevelHeight read back.
    /// </summary>
    public ArkenMapTile(PresetTile tile, GameObject baseObj, int multiLevel) : base(tile, baseObj) {
        _isMultiLevelObject = true;
        _multiLevelObjectValue = multiLevel;
    }
    public ArkenMapTile(PresetTile tile, GameObject baseObj, ArkenMapTile duplicate) : base(tile, baseObj)
    {
        Duplicate(duplicate);
    }

    /// <summary>
    /// Copies this type's transform, light, flip, colour and multi-level fields, then passes the
    /// shared base fields to base.Duplicate; _size, _groupNo and the linked sound fields are not
    /// copied.
    /// </summary>
    public void Duplicate(ArkenMapTile duplicate)
    {
        _rotation = duplicate._rotation;
        _scale = duplicate._scale;
        _position = duplicate._position;

        _isLight = duplicate._isLight;
        _lightColor = duplicate._lightColor;
        _lightRadius = duplicate._lightRadius;

        _flippedH = duplicate._flippedH;
        _flippedV = duplicate._flippedV;

        _hue = duplicate._hue;
        _saturation = duplicate._saturation;
        _brightness = duplicate._brightness;
        _opacity = duplicate._opacity;

        _multiLevelObjectValue = duplicate._multiLevelObjectValue;
        _isMultiLevelObject = duplicate._isMultiLevelObject;
        _lightThroughFog = duplicate._lightThroughFog;
        base.Duplicate(duplicate);
    }

    //legacy
    public ArkenMapTile(MapTile tile)
    {
        _tile = new PresetTile(tile._tilePack, tile._tileName, "Quavobex", ArkenTile.TileType.Object);
        _position = new SVector2(new Vector2(tile._xPos, tile._yPos));
        _rotation = tile._rotation;
        _scale = tile._xScale;
        _sortingOrder = tile._sortingOrder;
        _hidden = tile._hidden;

        _isLight = tile._isLight;
        _lightRadius = tile._lightRadius;
        _lightColor = new SVector3(new Vector3(tile._colorR, tile._colorG, tile._colorB));
        // Unlike the animated-tile legacy constructor, this one carries the shadow flag over.
        _hasShadow = tile._hasShadow;

        _lightThroughFog = false;
        _flippedH = false;
        _flippedV = false;
    }

    #region OVERRIDES
    public override void SetAllVariables()
    {
        return;
    }

    public override void SetEmbeddedMedia()
    {
        return;
    }
    #endregion

    #region NEW

    public void SetPosition(Vector3 position)
    {
        _position = new SVector2(position);
    }

    public void SetOpacity(float value)
    {
        _opacity = value;
    }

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

    public bool HasLight()
    {
        return _isLight;
    }

    public Color GetLightColor()
    {
        if (_lightColor != null)
        {
            Vector3 vec = _lightColor.ToVector3();
            return new Color(vec.x, vec.y, vec.z);
        }
        else
        {
            return new Color(0.341f, 0.318f, 0.071f);
        }
    }

    public float Hue
    {
        get { return _hue; }
    }

    public float Saturation
    {
        get { return _saturation; }
    }

    public float Brightness
    {
        get { return _brightness; }
    }

    public float Opacity
    {
        get { return _opacity; }
    }
    #endregion

    public float GetLightRadius()
    {
        return _lightRadius;
    }

    public bool GetLightThroughFog
    {
        get { return _lightThroughFog; }
    }

    public bool FlippedH
    {
        get { return _flippedH; }
    }

    public bool FlippedV
    {
        get { return _flippedV; }
    }

    public void SetLightEnabled(bool enabled)
    {
        _isLight = enabled;
    }

    public void SetLightColor(Color c)
    {
        _lightColor = new SVector3(new Vector3(c.r, c.g, c.b));
    }

    public void SetLightRadius(float radius)
    {
        _lightRadius = radius;
    }

    public void SetLightThroughFog(bool ltf)
    {
        _lightThroughFog = ltf;
    }

    public void SetLinkedSFX(SoundEffect sfx)
    {
        // Only the name and pack are stored; _linkedSFXCreator is not set here.
        _linkedSFXName = sfx.Name;
        _linkedSFXPack = sfx.Pack;
    }

    public void SetLinkedAmbience(AmbientEffect amb)
    {
        _linkedAmbienceName = amb.Name;
        _linkedAmbiencePack = amb.Pack;
    }

    public Color GetSpriteColor()
    {
        return new Color(_hue, _saturation, _brightness, _opacity);
    }

    public bool IsMultiLevel
    {
        get { return _isMultiLevelObject; }
    }

    public int MultiLevelHeight
    {
        get { return _multiLevelObjectValue; }
    }

    /// <summary>
    /// For an embedded tile, the preset is first replaced by one with empty pack and group,
    /// UNDEFINED type and the stored name reduced to a bare file name, so "art/tower.png" becomes
    /// "tower". If the lookup misses, an embedded tile builds an asset from _image and looks up the
    /// preset again, and success depends on that second lookup. A non-embedded tile fails at once.
    /// </summary>
    public override bool CreateMapTile(bool embedded = false)
    {
        if (embedded)
        {
            _tile = new PresetTile("", Path.GetFileNameWithoutExtension(_tile.Name), "", ArkenTile.TileType.UNDEFINED);
        }

        ArkenTileUpgrade tileAsset = null;

        tileAsset = LoadedTiles.GetTileForPreset(_tile);
        if (tileAsset == null) {
            if (embedded) {
                ArkenTilePresetBase asd = new ArkenTilePresetBase(this);
                tileAsset = new ArkenTileUpgrade(Path.GetFileNameWithoutExtension(_tile.Name), "", "", ArkenTileUpgrade.TileCategory.Image);
                tileAsset.SetContent(_image);
                ArkenImage thumbnail = new ArkenImage(_image);
                tileAsset.SetThumbnail(thumbnail);
                tileAsset = LoadedTiles.GetTileForPreset(_tile);
            } else {
                return false;
            }
        }
        if (tileAsset == null) {
            return false;
        }

        return true;
        
    }

    [OnDeserializing]
    void SetDefaultValues(StreamingContext context)
    {
        _hue = 0.5f;
        _saturation = 0.5f;
        _brightness = 0.5f;
        _opacity = 1f;
        // Loaded object tiles default to a drop shadow, unlike animated tiles.
        _hasDropShadow = true;

        _isMultiLevelObject = false;

        _groupNo = -1;

        _lightRadius = 4f * 3.6f;

        _lightThroughFog = false;

        _size = 1f;
    }

    /// <summary>
    /// Same reconciliation as the animated tile: a _scale of 0 becomes 1, and a scale of exactly 1
    /// is replaced by _size.
    /// </summary>
    [OnDeserialized]
    void SetCorrectScale(StreamingContext context)
    {
        if (_size == 0) _size = 1f;
        if (_scale == 0) _scale = 1f;
        if (_scale == 1f) _scale = _size;
    }
}
#endregion
