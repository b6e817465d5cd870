/*
 * Describes a placeable map tile: identity fields, render flags, a thumbnail image, and an untyped
 * content object whose expected type depends on the tile type. Animated tiles keep a List of frame
 * tiles in content, which Thumbnail and ClearTile read. Object, Wall, Tilable and Rope tiles keep
 * a DrasavoImage there instead. After deserialization, a tile without content takes its thumbnail
 * image as content. DrasavoTilePresetPointer identifies a tile preset by name, creator, pack, type
 * and category, and its equality accepts partial matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

[System.Serializable]
public class DrasavoTile {

	public enum TileType
	{
		Object,
		Wall,
		Tilable,
		Rope,
		Animated,
		Map,
		Video,
		MultiLevel,
		UNDEFINED,
		Barrier
	};
	public enum Layer
	{
		Ground,
		Roof
	};
	private string _name;
	private string _category;
	private string _pack;
	private string _creator;

	private TileType _tileType;

	private string _linkedAmbientPack;
	private string _linkedAmbientName;
	private string _linkedSFXPack;
	private string _linkedSFXName;

	private float _defaultSize;
	private bool _blocksLight;
	private bool _hasDropShadow;
	private string _originalFile;

	private Layer _layer;

	private DrasavoImage _image;

	//Here to store data of the tile scripts.
	private object _content;

	private float _thumbnailScale;

	/// <summary>
	/// A new tile starts on the ground layer at size 1, with a drop shadow, not blocking light, an
	/// empty original-file string, an empty image and no content.
	/// </summary>
	public DrasavoTile(string pack, string name, string creator, TileType type)
	{
		_pack = pack;
		_name = name;
		_creator = creator;
		_tileType = type;
		_hasDropShadow = true;
		_image = new DrasavoImage ();
		_originalFile = "";
		_defaultSize = 1;
		_blocksLight = false;
		_layer = Layer.Ground;
	}

	public bool BlocksLight{ get { return _blocksLight; } }
	public bool DropShadow{ get { return _hasDropShadow; } }
	public object Content{ get { return _content; } }
	public string Creator { get { return _creator; } }
	public DrasavoImage Thumbnail {
		get 
		{
			if (_tileType == TileType.Animated)
			{
				// Animated tiles take their thumbnail from the first frame in Content, which must
				// be a non-empty List<DrasavoTile>.
				return ((List<DrasavoTile>)_content)[0]._image;
			}
			return _image;
		}
	}
	public float ThumbnailScale { get { return _thumbnailScale; } }
	public Layer MapLayer {
		get { return _layer; }
	}
	public TileType Type { get { return _tileType; } }
	public string OriginalFile{ get { return _originalFile; } }
	public float Size { get { return _defaultSize; } }

	//Methods
	//==========================//


	public void SetContent( object content)
	{
		_content = content;
	}
	public void SetOriginalFile(string file)
	{
		_originalFile = file;
	}
	/// <summary>
	/// Sets the thumbnail image and the scale reported by ThumbnailScale together.
	/// </summary>
	public void SetThumbnail(DrasavoImage image, float scale)
	{
		_image = image;
		_thumbnailScale = scale;
	}
	public void SetCategory(string category)
	{
		_category = category;
	}
	public void SetName (string name)
	{
		_name = name;
	}
	public void SetCreator (string creator)
	{
		_creator = creator;
	}
	public void SetPack (string pack)
	{
		_pack = pack;
	}
	public void SetDefaultSize(float size)
	{
		_defaultSize = size;
	}
	public void SetBlocksLight(bool block)
	{
		_blocksLight = block;
	}
	public void SetDropShadow(bool shadow)
	{
		_hasDropShadow = shadow;
	}
	public void SetTileType(TileType t)
	{
		_tileType = t;
	}

	//Accessors
	//==========================//
	public string Category { get { return _category; } }
	public string Pack { get { return _pack; } }

	public string Name { get { return _name; } }

	public void ClearTile()
	{
		
			// Wipes only the built textures. The raw bytes remain, so the images can be rebuilt on
			// the next request.
			_image.WipeTexture ();
		// These types must hold a DrasavoImage in Content, or the cast throws.
		if (_tileType == TileType.Object || _tileType == TileType.Tilable || _tileType == TileType.Wall || _tileType == TileType.Rope)
		{
			((DrasavoImage)_content).WipeTexture();
		}
		// Each frame tile is cleared recursively, which wipes that frame's own thumbnail and
		// content.
		if (_tileType == TileType.Animated)
		{
			foreach (DrasavoTile a in (List<DrasavoTile>)_content)
			{
				a.ClearTile();
			}
		}
		
	}

	/// <summary>
	/// Only the effect's name and pack are stored, not the effect itself. UnlinkAmbient resets both
	/// to empty strings.
	/// </summary>
	public void LinkAmbient(AmbientEffect a)
	{
		_linkedAmbientName = a.Name;
		_linkedAmbientPack = a.Pack;
	}

	public AmbientEffect LinkedAmbient
	{
		get
		{
			return null;
		}
	}

	public void UnlinkAmbient()
	{
		_linkedAmbientPack = "";
		_linkedAmbientName = "";
	}

	/// <summary>
	/// Stores only the effect's name and pack. UnlinkSFX resets both to empty strings.
	/// </summary>
	public void LinkSFX(SoundEffect s)
	{
		_linkedSFXName = s.Name;
		_linkedSFXPack = s.Pack;
	}

	public SoundEffect LinkedSFX
	{
		get
		{
			return null;
		}
	}

	public void UnlinkSFX()
	{
		_linkedSFXPack = "";
		_linkedSFXName = "";
	}

	[OnDeserialized]
	public void OnDeserialized(StreamingContext context)
	{
		// A tile loaded without content falls back to its thumbnail image, so the image-backed
		// types have a DrasavoImage for ClearTile's cast.
		if (Content == null && _image != null)
		{
			SetContent(_image);
		}
	}
}

/// <summary>
/// A small key for a preset: _name holds the preset name and tileName the underlying tile's name.
/// The first constructor sets both to the same value.
/// </summary>
[System.Serializable]
public struct DrasavoTilePresetPointer
{
	public string _name;
	public string _creator;
	public string _pack;
	public DrasavoTile.TileType c;
	public DrasavoTileUpgrade.TileCategory category;
	public string tileName;

	// The tile type under the name the upgrade code reads; kept as a property so the stored field stays c.
	public DrasavoTile.TileType _type { get { return c; } set { c = value; } }

	public DrasavoTilePresetPointer(string name, string creator, string pack, DrasavoTile.TileType tileType, DrasavoTileUpgrade.TileCategory tileCategory)
	{
		_name = name;
		_pack = pack;
		_creator = creator;
		c = tileType;
		category = tileCategory;
		tileName = name;
	}

	public DrasavoTilePresetPointer(DrasavoTilePresetBase preset)
	{
		_name = preset.PresetName;
		_creator = preset.TileCreator;
		_pack = preset.TilePack;
		c = preset.TileType;
		category = preset.Category;
		tileName = preset.TileName;
	}

	public bool SameBaseTile (DrasavoTilePresetBase preset)
	{
        // Ignores the preset name and the category, so different presets of the same tile, pack,
        // creator and type all match.
        return (preset.TileName == tileName && preset.TileCreator == _creator && preset.TilePack == _pack && preset.TileType == c);
	}
	
	public override string ToString()
	{
        return String.Format("{0} - {1} - {2} - {3} - {4}", _name, _pack, _creator, c, category);
	}
	
	/// <summary>
	/// Two pointers are equal when pack and creator match, either the preset name or the tile name
	/// matches, and either the type or the category matches. For example, two differently named
	/// presets with the same tile, pack, creator and category compare equal.
	/// </summary>
	public static bool operator ==(DrasavoTilePresetPointer s1, DrasavoTilePresetPointer s2)
	{
		// If both are null, or both are same instance, return true.
		if (System.Object.ReferenceEquals(s1, s2))
		{
			return true;
		}

		// If one is null, but not both, return false.
		if (((object)s1 == null) || ((object)s2 == null))
		{
			return false;
		}

		// Return true if the fields match:
		if ( (s1._name == s2._name || s1.tileName == s2.tileName) && s1._pack == s2._pack && s1._creator == s2._creator
			&& (s1.c == s2.c || s1.category == s2.category))
		{
			return true;
		}
		return false;
	}

	public static bool operator !=(DrasavoTilePresetPointer s1, DrasavoTilePresetPointer s2)
	{
		return !(s1 == s2);
	}

	public override bool Equals(System.Object obj)
	{
		// If parameter is null return false.
		if(obj == null || (obj.GetType() != this.GetType() && obj.GetType() != typeof(DrasavoTilePresetPointer))) {
			return false;
		}
		return this == (DrasavoTilePresetPointer)obj;
	}

	public override int GetHashCode()
	{
		// Hashes the preset name, pack, creator and type.
		return (_name + _pack + _creator + c.ToString()).GetHashCode();
	}
	
}
