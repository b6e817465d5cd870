/*
 * Describes a map tile: identity plus either an old-style TileType with a category string or an
 * upgrade TileCategory, a thumbnail with its scale, and a list of preset variations. SetThumbnail
 * shrinks images larger than 128 pixels, and both thumbnail setters raise the base UI refresh
 * event. Equality adds the tile type to name, pack and creator. After deserialization, a lone
 * Video variation that is not yet an ArkenTilePresetVideo is converted into one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ArkenTileMeta : ArkenBaseMeta
{
    private string _category;
    private ArkenTile.TileType _tileType;
    private ArkenTileUpgrade.TileCategory _tileCategory;

    private ArkenImage _thumbnail;
    private List<ArkenTilePresetBase> _variations;

    /// <summary>
    /// Stays 1 unless a thumbnail is scaled down or a scale is given explicitly.
    /// </summary>
    private float _thumbnailScale = 1;

    public ArkenTileMeta(ArkenTile tile) : base(tile.Pack, tile.Name, tile.Creator)
    {
        _category = tile.Category;
        _tileType = tile.Type;
        _variations = new List<ArkenTilePresetBase>();
    }

    public ArkenTileMeta(ArkenTileUpgrade tile) : base(tile.Pack, tile.Name, tile.Creator)
    {
        _tileCategory = tile.Category;
        // All upgrade tiles share UNDEFINED, which matters for equality.
        _tileType = ArkenTile.TileType.UNDEFINED;
        _variations = new List<ArkenTilePresetBase>();
    }

    public ArkenTileMeta(string pack, string name, string creator, ArkenTile.TileType tileType) : base(pack, name, creator)
    {
        _tileType = tileType;
        _variations = new List<ArkenTilePresetBase>();
    }

    public ArkenTileMeta(string pack, string name, string creator, ArkenTileUpgrade.TileCategory tileType) : base(pack, name, creator)
    {
        _tileCategory = tileType;
        _variations = new List<ArkenTilePresetBase>();
    }

    public string Category => _category;
    public ArkenTile.TileType Type => _tileType;
    public ArkenTileUpgrade.TileCategory TileCategory => _tileCategory;
    public ArkenImage Thumbnail => _thumbnail;
    public float ThumbnailScale => _thumbnailScale;

    public void SetCategory(ArkenTileUpgrade.TileCategory cat)
    {
        _tileCategory = cat;
    }

    public void SetThumbnail(ArkenImage thumbnail)
    {
        // Copies the source texture into a new one of the same size, format and mip count, and
        // works on that copy.
        Texture2D tex = new Texture2D(thumbnail.GetTexture(true).width,
            thumbnail.GetTexture(true).height, thumbnail.GetTexture(true).format, thumbnail.GetTexture(true).mipmapCount, false);
        Graphics.CopyTexture(thumbnail.GetTexture(true), tex);
        // A 200x100 image takes this branch and a 128x128 one does not. ThumbnailSize supplies the
        // new width and height in x and y, and the scale in z.
        if (tex.width > 128 || tex.height > 128)
        {
            Vector3 scale = GenerateThumbnail.ThumbnailSize(tex.width,
                tex.height, 128);
            Texture2D scaledTex = GenerateThumbnail.scaled(tex,
                       (int)scale.x, (int)scale.y, FilterMode.Trilinear);
            scaledTex.Apply();
            ArkenImage img = new ArkenImage();
            // The scaled texture is kept as PNG bytes in a new image, so both textures can be
            // destroyed afterwards.
            img.SetTexRAW(scaledTex.EncodeToPNG(), -1, -1, scaledTex.format);
            _thumbnail = img;
            _thumbnailScale = scale.z;
            GameObject.Destroy(scaledTex);
            // Prevents destroying the same texture twice if scaling returned its input.
            if (tex != scaledTex)
            {
                GameObject.Destroy(tex);
            }
        }
        else
        {
            GameObject.Destroy(tex);
            // Small images are kept as the caller's own ArkenImage, not as a copy.
            _thumbnail = thumbnail;
            _thumbnailScale = 1;
        }
        CallUIRefresh();
    }

    /// <summary>
    /// A thumbnail made already (a pack tile's), kept as it is with its own scale.
    /// </summary>
    public void SetThumbnail(ArkenImage thumbnail, float scale)
    {
        _thumbnail = thumbnail;
        _thumbnailScale = scale;
        CallUIRefresh();
    }

    /// <summary>
    /// Unlike the thumbnail setters, this raises no UI refresh.
    /// </summary>
    public void SetThumbnailScale(float value)
    {
        _thumbnailScale = value;
    }

    public List<ArkenTilePresetBase> Variations
    {
        get
        {
            // A null list yields a new empty list that is not stored, so anything added to it is
            // lost. Otherwise the stored list is returned, and changes to it affect this meta.
            if (_variations == null)
            {
                return new List<ArkenTilePresetBase>();
            }
            return _variations;
        }
    }

    public void AddVariant(ArkenTilePresetBase preset)
    {
        if (_variations == null)
        {
            _variations = new List<ArkenTilePresetBase>();
        }
        Debug.Log("Adding variant: " + preset + " -- " + preset.GetType());
        _variations.Add(preset);
    }

    #region Overrides
    public static bool operator ==(ArkenTileMeta s1, ArkenTileMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }


        // Tile category is not compared, so two upgrade metas with the same identity but different
        // categories are equal.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._tileType == s2._tileType;
    }

    public static bool operator !=(ArkenTileMeta s1, ArkenTileMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenTileMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _pack + _creator + _tileType.ToString()).GetHashCode();
    }

    public override string ToString()
    {
        return String.Format("{0} - {1} - {2} - {3} - {4}", _name, _pack, _creator, _tileType, _tileCategory);
    }
    #endregion

    #region Data Conversion

    [OnDeserialized]
    public void FixVideoIssue(StreamingContext context)
    {
        if (_variations == null)
        {
            _variations = new List<ArkenTilePresetBase>();
        }
        // Only the case of exactly one variation is checked; that variation is replaced in place
        // by a video preset built from it.
        if (_variations.Count == 1 && _variations[0].Category == ArkenTileUpgrade.TileCategory.Video && !(_variations[0] is ArkenTilePresetVideo))
        {
            _variations[0] = new ArkenTilePresetVideo(_variations[0], false);
        }
    }


    #endregion
}
