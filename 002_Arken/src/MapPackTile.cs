/*
 * Describes a tile in a map pack by category, name, pack, creator, tile type and pack image; only
 * the name and pack can change after construction.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class MapPackTile
{
    public enum TileType
    {
        Object,
        Wall,
        Tilable,
    }

    private string _name;
    private string _category;
    private string _pack;
    private string _creator;

    private ArkenImage _packImage;

    private TileType _tileType;

    public string Name { get => _name; set => _name = value; }
    public string Category => _category;
    public string Pack => _pack;
    public string Creator => _creator;
    public TileType Type => _tileType;

    /// <summary>
    /// Creator and pack image are not set here.
    /// </summary>
    public MapPackTile(string category, string name, string pack, TileType ttype)
    {
        _category = category;
        _name = name;
        _pack = pack;
        _tileType = ttype;
    }

    public void SetPack(string packName)
    {
        _pack = packName;
    }

    #region Data Conversion

    [OnDeserialized]
    private void Preview(StreamingContext context)
    {
        // The streaming context must carry a bool; false wipes the pack image's texture and drops
        // the image.
        if (!(bool)context.Context)
        {
            _packImage.WipeTexture(false);
            _packImage = null;
        }
    }

    #endregion
}
