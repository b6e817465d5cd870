/*
 * Holds the settings of a tileable or brush-drawn map element on top of the shared preset data.
 * These settings are the offset, rotation and scale of the repeated texture, brush width and
 * softness, noise parameters and an outline of points. Each constructor fills them from a
 * different source: a placed map tile, a brush holder, another preset or catalogue data. Sources
 * without such values get the defaults from SetExtraDefaultValues. Setters that change the drawn
 * image call RendererUpdateRequired, offset changes raise OnUpdateTilePositionOffset instead, and
 * brush setters notify nobody. After a saved map is loaded, FixPoints re-centres the outline on
 * the position.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArkenTilePresetTileable : DrasavoTilePresetBase
{
    /// <summary>
    /// The event field is not serialized, so listeners are not saved with the preset and the event
    /// is null after loading until something subscribes again; every raise uses ?.Invoke for that
    /// reason.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnUpdateTilePositionOffset;

    #region Tilable Properties
    protected SVector2 _tilePositionOffset;
    protected float _tileRotation;
    protected float _tileScale;
    protected float _brushWidth;
    protected bool _softBrush;
    protected bool _noise;
    /// <summary>
    /// Constructors that read a map tile or brush holder keep this initial 0.3, while
    /// SetExtraDefaultValues replaces it with 0.02.
    /// </summary>
    protected float _noiseScale = 0.3f;
    protected float _noiseSeed;
    protected float _noiseAddition;
    protected List<SVector2> _points;

    /// <summary>
    /// Becomes true only through SetTileScale or by copying it in CopyValuesFromOtherPreset.
    /// </summary>
    private bool _scaleAdjusted;
    #endregion

    /// <summary>
    /// Rectangular tiles carry no outline, so the point list starts empty, no pivot is computed and
    /// the preset scale comes from the tile size instead of (1, 1).
    /// </summary>
    public ArkenTilePresetTileable(DrasavoMapTileTilable tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _tileRotation = tile.Rotation;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _rotation = 0;
        _scale = new SVector2(tile.Size);
        _scaleAdjusted = false;
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;
        _points = new List<SVector2>();
    }

    public ArkenTilePresetTileable(DrasavoMapTilePolygon tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _scaleAdjusted = false;
        _tileRotation = tile.Rotation;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _rotation = 0;
        _scale = new SVector2(1,1);
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;
        _points = new List<SVector2>(tile.Points);

        // The pivot sits at the middle of the copied outline; the list itself is new, so adding or
        // removing points on the tile does not change this preset.
        _pivot = UIUtilities.TrueMiddlePoint(_points);
    }

    public ArkenTilePresetTileable(DrasavoMapTileTilableHex tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _scaleAdjusted = false;
        _tileRotation = tile.Rotation;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _rotation = 0;
        _scale = new SVector2(1, 1);
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;
        _points = new List<SVector2>(tile.Points);

        _pivot = UIUtilities.TrueMiddlePoint(_points);
    }

    public ArkenTilePresetTileable(DrasavoMapTileTilableIso tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _scaleAdjusted = false;
        _tileRotation = tile.Rotation;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _rotation = 0;
        _scale = new SVector2(1, 1);
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;
        _points = new List<SVector2>(tile.Points);
    
        _pivot = UIUtilities.TrueMiddlePoint(_points);
    }

    /// <summary>
    /// Unlike the map tile constructors, brush width and softness come from the brush holder, and a
    /// null point list becomes an empty one so TrueMiddlePoint and later loops get a list.
    /// </summary>
    public ArkenTilePresetTileable(DrasavoMapBrushHolder tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _scaleAdjusted = false;
        _tileRotation = tile.Rotation;          
        _rotation = 0;
        _scale = new SVector2(1, 1);
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;

        if (tile.Points != null)
        {
            _points = new List<SVector2>(tile.Points);
        }
        else
        {
            _points = new List<SVector2>();
        }        
        // The brush holder constructor starts with a zero offset, as the other constructors do.
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = tile.BrushWidth;
        _pivot = UIUtilities.TrueMiddlePoint(_points);
        _softBrush = tile.SoftBrush;
    }

    public ArkenTilePresetTileable(DrasavoTileUpgrade tile) : base(tile) { SetExtraDefaultValues(); }
    public ArkenTilePresetTileable(PresetTile tile) : base(tile) { SetExtraDefaultValues(); }
    public ArkenTilePresetTileable(DrasavoTileMeta meta) : base(meta) { SetExtraDefaultValues(); }    
    /// <summary>
    /// Only a DrasavoTilePresetTileable source supplies the tileable fields, and its points are
    /// copied into a separate list; any other source gets the defaults. _scaleAdjusted is not read
    /// from the source.
    /// </summary>
    public ArkenTilePresetTileable(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        if(tile is DrasavoTilePresetTileable)
        {
            DrasavoTilePresetTileable a = tile as DrasavoTilePresetTileable;
            _brushWidth = a._brushWidth;
            _tilePositionOffset = new SVector2(a._tilePositionOffset.x, a._tilePositionOffset.y);
            _tileRotation = a._tileRotation;
            _tileScale = a._tileScale;
            _points = new List<SVector2>();
            _softBrush = a._softBrush;
            _noise = a._noise;
            _noiseScale = a._noiseScale;
            _noiseSeed = a._noiseSeed;
            _noiseAddition = a._noiseAddition;
            for(int i = 0; i < a._points.Count; i++)
            {
                _points.Add(a._points[i]);
            }
        }
        else
        {
            SetExtraDefaultValues();
        }
        // The sorting order is written here as well as passed to the base constructor, so the
        // preset ends with the source's order regardless of what the base did with the flag.
        if(copySortOrder)
        {
            _sortingOrder = tile.SortingOrder;
        }
    }

    /// <summary>
    /// The placement type becomes Tile only while it is still Undefined, so a type already set by
    /// the base constructor is kept.
    /// </summary>
    private void SetExtraDefaultValues()
    {
        _tileRotation = 0;
        _tileScale = 1;
        _scaleAdjusted = false;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _noise = false;
        _noiseScale = 0.02f;
        _noiseSeed = 0;
        _points = new List<SVector2>();

        if(_defaultPlacementType == MapOptions.ObjectPlacementType.Undefined)
        {
            _defaultPlacementType = MapOptions.ObjectPlacementType.Tile;
        }
    }

    /// <summary>
    /// The base values are copied first whatever the source type; the tileable fields change only
    /// when other is a DrasavoTilePresetTileable. The pivot is not recalculated here.
    /// </summary>
    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetTileable t = other as DrasavoTilePresetTileable;
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
        if (t == null) return;
        
        _brushWidth = t._brushWidth;
        _tilePositionOffset = new SVector2(t._tilePositionOffset.x, t._tilePositionOffset.y);
        _tileRotation = t._tileRotation;
        _tileScale = t._tileScale;
        _scaleAdjusted = t._scaleAdjusted;
        _points = new List<SVector2>();
        _softBrush = t._softBrush;
        _noise = t._noise;
        _noiseScale = t._noiseScale;
        _noiseSeed = t._noiseSeed;
        _noiseAddition = t._noiseAddition;
        for (int i = 0; i < t._points.Count; i++)
        {
            _points.Add(t._points[i]);
        }
    }

    public override bool FlipH { get { return _flipH; } }
    public override bool FlipV { get { return _flipV; } }

    #region Getters and Setters
    public SVector2 TileOffsetPosition { get { return _tilePositionOffset; } }
    /// <summary>
    /// Offset changes raise OnUpdateTilePositionOffset rather than RendererUpdateRequired, so only
    /// subscribers to that event learn of them.
    /// </summary>
    public void SetTileOffsetPosition(SVector2 value)
    {
        _tilePositionOffset = value;
        OnUpdateTilePositionOffset?.Invoke();
    }
    public void SetTileOffsetPositionX(float val)
    {
        _tilePositionOffset.x = val;
        OnUpdateTilePositionOffset?.Invoke();
    }
    public void SetTileOffsetPositionY(float val)
    {
        _tilePositionOffset.y = val;
        OnUpdateTilePositionOffset?.Invoke();
    }
    public float TileRotation { get { return _tileRotation; } }
    public void SetTileRotation(float value)
    {
        _tileRotation = value;
        RendererUpdateRequired();
    }
    public float TileScale { get { return _tileScale; } }
    /// <summary>
    /// The adjusted flag is set before the renderer update is requested; no other setter sets it.
    /// </summary>
    public void SetTileScale(float value) {
        _tileScale = value;
        _scaleAdjusted = true;
        RendererUpdateRequired();
    }
    public bool ScaleAdjusted { get { return _scaleAdjusted; } }
    public float BrushWidth { get { return _brushWidth; } }
    /// <summary>
    /// Brush width and soft brush changes trigger no notification by themselves.
    /// </summary>
    public void SetBrushWidth(float value)
    {
        _brushWidth = value;
    }
    public bool SoftBrush { get { return _softBrush; } }
    public void SetSoftBrush(bool value)
    {
        _softBrush = value;
    }

    public bool Noise { get { return _noise; } }
    public void SetNoise(bool value)
    {
        _noise = value;
        // A seed of zero means none was chosen yet, so toggling noise draws a random one first; an
        // existing seed is kept across toggles.
        if (_noiseSeed == 0)
        {
            SetRandomNoiseSeed();
        }
        RendererUpdateRequired();
    }
    public float NoiseSeed { get { return _noiseSeed; } }
    public void SetRandomNoiseSeed()
    {
        // With two int arguments Random.Range excludes the maximum, so the seed is an integer from
        // 0 to 99999 and can itself be 0.
        SetNoiseSeed(UnityEngine.Random.Range(0, 100000));
    }
    public void SetNoiseSeed(float value)
    {
        // Clamped to 0..100000; for example -5 becomes 0 and 250000 becomes 100000.
        _noiseSeed = Mathf.Clamp(value, 0, 100000);
        RendererUpdateRequired();
    }
    public float NoiseScale { get { return _noiseScale; } }
    public void SetNoiseScale(float value)
    {
        _noiseScale = value;
        RendererUpdateRequired();
    }
    public float NoiseAddition { get { return _noiseAddition; } }
    public void SetNoiseAddition(float val)
    {
        _noiseAddition = val;
        RendererUpdateRequired();
    }

    /// <summary>
    /// Returns the preset's own list, so callers that edit it change the outline without the pivot
    /// being recalculated.
    /// </summary>
    public List<SVector2> Points { get { return _points;  } }
    public List<Vector2> PointsAsVector2
    {
        get
        {
            // Builds a new list on each call, so changing the result does not change the preset.
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < _points.Count; i++)
            {
                points.Add(_points[i].ToVector2());
            }
            return points;
        }
    }
    public void SetPoints(List<SVector2> points)
    {
        // Keeps the caller's list itself, so caller and preset share it afterwards.
        _points = points;

        _pivot = UIUtilities.TrueMiddlePoint(_points);
    }
    public void SetPoints(List<Vector2> points)
    {
        _points = new List<SVector2>();
        for (int i = 0; i < points.Count; i++)
        {
            _points.Add(new SVector2(points[i]));
        }
        _pivot = UIUtilities.TrueMiddlePoint(_points);
    }
    public void SetPoint(int pointID, SVector2 point)
    {
        // Indices outside 0..Count-1 are ignored without error, and moving one point does not
        // recalculate the pivot.
        if (pointID < 0 || pointID > _points.Count - 1) return;
        _points[pointID] = point;
    }
    public void RefreshPointsOffset()
    {
    }

    public bool IsGroupDuplicate
    {
        get
        {
            // True when position plus pivot lies within 0.01 of the origin on both axes; for
            // example position (0.5, -1) with pivot (-0.5, 1.005) sums to (0, 0.005) and counts.
            Vector2 pos = _position.ToVector2() + _pivot.ToVector2();

            return(Mathf.Abs(pos.x) < 0.01f && Mathf.Abs(pos.y) < 0.01f);
        }
    }
    #endregion

    #region Comparison
    /// <summary>
    /// Two presets are equal when both are null or when the eleven name, source, category, order,
    /// position, level and placement fields match; colour, points and tileable settings are not
    /// compared. Null tests cast to object so they do not call this operator again.
    /// </summary>
    public static bool operator ==(DrasavoTilePresetTileable s1, DrasavoTilePresetTileable s2)
    {
        if ((object)s1 == null)
        {
            return (object)s2 == null;
        }
        else if ((object)s2 == null)
        {
            return false;
        }

        return (s1._name == s2._name &&
            s1._tileName == s2._tileName &&
            s1._tilePack == s2._tilePack &&
            s1._tileCreator == s2._tileCreator &&
            s1._tilePath == s2._tilePath &&
            s1._tileType == s2._tileType &&
            s1._category == s2._category &&
            s1._sortingOrder == s2._sortingOrder &&
            s1._position == s2._position &&
            s1._mapLevel == s2._mapLevel &&
                s1._defaultPlacementType == s2._defaultPlacementType);
    }

    public static bool operator !=(DrasavoTilePresetTileable s1, DrasavoTilePresetTileable s2)
    {
        return !(s1 == s2);
    }

    /// <summary>
    /// Accepts only an object of the same runtime type or of exactly DrasavoTilePresetBase; the
    /// latter is compared through == on DrasavoTilePresetBase.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
            return false;
        if (obj.GetType() == typeof(DrasavoTilePresetBase))
            return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;
        return this == (DrasavoTilePresetTileable)obj;
    }
    #endregion

    #region Deserialization
    /// <summary>
    /// This runs after a saved map is loaded. If the outline's middle is more than 0.1 from the
    /// position on either axis, the points are re-centred and the position is moved by the same
    /// amount; the pivot moves with the points, so it stays at the same place on the map.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    public void FixPoints(System.Runtime.Serialization.StreamingContext context)
    {
        // Temporary fix for brush points being offset when loading saved file
        if(_points != null && _points.Count > 0)
        {
            // For example, points around (11, 11) with position (0, 0) exceed the 0.1 limit, so
            // each point moves by (-11, -11) and the position becomes (11, 11).
            SVector2 middle = UIUtilities.TrueMiddlePoint(_points);
            if (Mathf.Abs(middle.x - _position.x) > 0.1f || Mathf.Abs(middle.y - _position.y) > 0.1f)
            { 
                for (int i = 0; i < _points.Count; i++)
                {
                    _points[i].x -= middle.x;
                    _points[i].y -= middle.y;
                }
                _position.x += middle.x;
                _position.y += middle.y;
                _pivot = new SVector2(_pivot.x - middle.x, _pivot.y - middle.y);
            }
        }

        // Saves that carry no offset leave the field null after loading; it becomes a zero offset
        // so its readers and the offset setters get an object.
        if (_tilePositionOffset == null)
        {
            _tilePositionOffset = new SVector2(0, 0);
        }
    }
    #endregion
}
