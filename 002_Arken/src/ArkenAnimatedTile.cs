/*
 * Describes an animated map tile as an ordered list of frame images. It also holds the tile's
 * pack, name, category, tile type, map layer, default size, light blocking and source file names.
 * Linked ambient and sound effects are kept only as name and pack strings, not as objects. A new
 * tile starts at size 1, does not block light, sits on the ground layer and has no category until
 * SetCategory is called.
 */
using System.Collections.Generic;

[System.Serializable]
public class ArkenAnimatedTile
{

    private string _name;
    private string _category;
    private string _pack;
    private ArkenTile.TileType _tileType;

    private string _linkedAmbientPack;
    private string _linkedAmbientName;

    private string _linkedSFXPack;
    private string _linkedSFXName;

    private List<ArkenImage> _image;

    private float _defaultSize;

    private bool _blocksLight;

    private List<string> _originalFile;

    private ArkenTile.Layer _layer;

    public ArkenAnimatedTile(string pack, string name, ArkenTile.TileType type)
    {
        _pack = pack;
        _name = name;
        _tileType = type;
        _image = new List<ArkenImage>();
        _originalFile = new List<string>();
        _defaultSize = 1.0f;
        _blocksLight = false;
        _layer = ArkenTile.Layer.Ground;
    }
    public bool BlocksLight
    {
        get { return _blocksLight; }
    }

    public List<ArkenImage> Image
    {
        get { return _image; }
    }
    /// <summary>
    /// Indexes the list directly with a zero-based frame, so frame 0 here is the image AddImage
    /// placed with frame 1; an out-of-range frame throws.
    /// </summary>
    public ArkenImage ImageForFrame(int frame)
    {
        return _image[frame];
    }
    public ArkenTile.Layer MapLayer
    {
        get { return _layer; }
    }
    public ArkenTile.TileType Type
    {
        get
        {
            return _tileType;
        }
    }
    public List<string> OriginalFile
    {
        get { return _originalFile; }
    }
    public float Size
    {
        get { return _defaultSize; }
    }
    /// <summary>
    /// The frame is one-based: frame 1 inserts at index 0 and shifts later images back. Insert
    /// throws if frame-1 is below zero or greater than the current image count.
    /// </summary>
    public void AddImage(ArkenImage image, int frame)
    {
        _image.Insert(frame-1, image);
    }
    public void RemoveImage(ArkenImage image)
    {
        _image.Remove(image);
    }
    public void AddOriginalFile(string file)
    {
        _originalFile.Add(file);
    }
    public void SetCategory(string category)
    {
        _category = category;
    }
    public void SetName(string name)
    {
        _name = name;
    }

    public void SetDefaultSize(float size)
    {
        _defaultSize = size;
    }

    public void SetBlocksLight(bool block)
    {
        _blocksLight = block;
    }

    public void SetTileType(ArkenTile.TileType t)
    {
        _tileType = t;
    }

    public void SetLayer(ArkenTile.Layer layer)
    {
        _layer = layer;
    }

    public string Category
    {
        get { return _category; }
    }

    public string Pack
    {
        get
        {
            return _pack;
        }
    }
    public string Name
    {
        get
        {
            return _name;
        }
    }

    public void ClearTiles()
    {
        foreach (ArkenImage img in _image) img.WipeTexture(false);
    }

    /// <summary>
    /// Only the effect's name and pack are copied, so a later SetName or SetPack on the effect does
    /// not change this link.
    /// </summary>
    public void LinkAmbient(AmbientEffect a)
    {
        _linkedAmbientName = a.Name;
        _linkedAmbientPack = a.Pack;
    }

    public void UnlinkAmbient()
    {
        _linkedAmbientPack = "";
        _linkedAmbientName = "";
    }

    public void LinkSFX(SoundEffect s)
    {
        _linkedSFXName = s.Name;
        _linkedSFXPack = s.Pack;
    }

    public void UnlinkSFX()
    {
        _linkedSFXPack = "";
        _linkedSFXName = "";
    }
}
