/*
 * Extends the tileable preset with a blur strength that is stored and copied alongside the
 * tileable settings. Its constructors mirror the tileable ones and repeat the field assignments
 * after the base constructor has run. Its own SetExtraDefaultValues uses noise scale 0.5 and blur
 * strength 1.
 */
using System.Collections.Generic;

[System.Serializable]
public class DrasavoTilePresetTileableBlur : DrasavoTilePresetTileable
{
    /// <summary>
    /// Defaults to 1 for sources without blur data and is read only from another
    /// DrasavoTilePresetTileableBlur.
    /// </summary>
    private float _blurStrength;

    /// <summary>
    /// These assignments run after the base constructor, so the values here are what the preset
    /// holds whatever the base did with the tile.
    /// </summary>
    public DrasavoTilePresetTileableBlur(DrasavoMapTileTilable tile) : base(tile)
    {
        _tileScale = tile.Scale;
        _tileRotation = tile.Rotation;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _rotation = 0;
        _scale = new SVector2(tile.Size);
        _hue = tile.Hue;
        _saturation = tile.Saturation;
        _brightness = tile.Brightness;
        _opacity = tile.Transparency;
        _points = new List<SVector2>();
    }

    public DrasavoTilePresetTileableBlur(DrasavoMapTilePolygon tile) : base(tile)
    {
        _tileScale = tile.Scale;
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

    public DrasavoTilePresetTileableBlur(DrasavoMapTileTilableHex tile) : base(tile)
    {
        _tileScale = tile.Scale;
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

    public DrasavoTilePresetTileableBlur(DrasavoMapTileTilableIso tile) : base(tile)
    {
        _tileScale = tile.Scale;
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
    /// A null point list becomes an empty one before the pivot is computed; the tile position
    /// offset is not assigned here and stays as the base constructor left it.
    /// </summary>
    public DrasavoTilePresetTileableBlur(DrasavoMapBrushHolder tile) : base(tile)
    {
        _tileScale = tile.Scale;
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
        _brushWidth = tile.BrushWidth;
        _pivot = UIUtilities.TrueMiddlePoint(_points);
        _softBrush = tile.SoftBrush;
    }

    public DrasavoTilePresetTileableBlur(DrasavoTileUpgrade tile) : base(tile) { SetExtraDefaultValues(); }

    public DrasavoTilePresetTileableBlur(DrasavoTileMeta meta) : base(meta) { SetExtraDefaultValues(); }
    /// <summary>
    /// The tileable defaults are applied after the base copy, then the points, noise, tile settings
    /// and blur strength are taken again from the source.
    /// </summary>
    public DrasavoTilePresetTileableBlur(DrasavoTilePresetTileableBlur copy) : base(copy)
    {
        // SetExtraDefaultValues runs first, so any tileable field it resets and the lines below do
        // not copy keeps its default; soft brush and noise addition are touched by neither and
        // stay as the base constructor left them.
        SetExtraDefaultValues();
        _blurStrength = copy._blurStrength;
        _tileRotation = copy._tileRotation;
        _tileScale = copy._tileScale;
        _tilePositionOffset = new SVector2(copy._tilePositionOffset.x, copy._tilePositionOffset.y);
        _brushWidth = copy._brushWidth;
        _noise = copy._noise;
        _noiseScale = copy._noiseScale;
        _noiseSeed = copy._noiseSeed;
        // A new list, so the two presets do not share their outline.
        _points = new List<SVector2>(copy._points);
    }
    /// <summary>
    /// Only blur strength is read from the source here; for any other source SetExtraDefaultValues
    /// resets the tileable fields and sets blur strength 1, replacing values the base constructor
    /// may have taken from a non-blur tileable source.
    /// </summary>
    public DrasavoTilePresetTileableBlur(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        UnityEngine.Debug.Log("BLUR!");
        if (tile is DrasavoTilePresetTileableBlur)
        {
            DrasavoTilePresetTileableBlur a = tile as DrasavoTilePresetTileableBlur;
            _blurStrength = a._blurStrength;
            UnityEngine.Debug.Log("Blur strength: " + a.BlurStrength);
        }
        else
        {
            SetExtraDefaultValues();
        }
        if (copySortOrder)
        {
            _sortingOrder = tile.SortingOrder;
        }
    }

    /// <summary>
    /// Uses noise scale 0.5 and blur strength 1, and sets placement type to Tile only while it is
    /// still Undefined.
    /// </summary>
    private void SetExtraDefaultValues()
    {
        _tileRotation = 0;
        _tileScale = 1;
        _tilePositionOffset = new SVector2(0, 0);
        _brushWidth = 2.56f;
        _noise = false;
        _noiseScale = 0.5f;
        _noiseSeed = 0;
        _points = new List<SVector2>();
        _blurStrength = 1f;

        if (_defaultPlacementType == MapOptions.ObjectPlacementType.Undefined)
        {
            _defaultPlacementType = MapOptions.ObjectPlacementType.Tile;
        }
    }

    /// <summary>
    /// After the base copy, the tileable fields are assigned again and blur strength is copied, but
    /// only when other is a blur preset; for any other source the base copy's result stands.
    /// </summary>
    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetTileableBlur t = other as DrasavoTilePresetTileableBlur;
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
        if (t == null) return;
        
        _brushWidth = t._brushWidth;
        _tilePositionOffset = new SVector2(t._tilePositionOffset.x, t._tilePositionOffset.y);
        _tileRotation = t._tileRotation;
        _tileScale = t._tileScale;
        _points = new List<SVector2>();
        _softBrush = t._softBrush;
        _noise = t._noise;
        _noiseScale = t._noiseScale;
        _noiseSeed = t._noiseSeed;
        _noiseAddition = t._noiseAddition;
        _blurStrength = t._blurStrength;
        for (int i = 0; i < t._points.Count; i++)
        {
            _points.Add(t._points[i]);
        }
    }

    /// <summary>
    /// Stores the value without a range check and then calls RendererUpdateRequired.
    /// </summary>
    public void SetBlurStrength(float val)
    {
        _blurStrength = val;
        RendererUpdateRequired();
    }

    public float BlurStrength { get { return _blurStrength; } }

    /// <summary>
    /// Blur strength is not among the compared fields, so two blur presets differing only in
    /// strength are equal.
    /// </summary>
    public static bool operator ==(DrasavoTilePresetTileableBlur s1, DrasavoTilePresetTileableBlur s2)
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

    public static bool operator !=(DrasavoTilePresetTileableBlur s1, DrasavoTilePresetTileableBlur s2)
    {
        return !(s1 == s2);
    }

    /// <summary>
    /// Same-type objects are compared after casting both to DrasavoTilePresetTileable, so the ==
    /// operator for that type decides rather than the blur operator above.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
            return false;
        if (obj.GetType() == typeof(DrasavoTilePresetBase))
            return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;
        return (DrasavoTilePresetTileable)this == (DrasavoTilePresetTileable)obj;
    }
}
