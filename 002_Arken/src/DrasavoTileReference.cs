/*
 * Adds an asset path and a preset default path to the tile metadata passed to the base. The
 * constructor strips one trailing slash, so "tiles/rock/" is stored as "tiles/rock". Both setters
 * are empty, so the paths can't change after construction.
 */
using UnityEngine;

public class DrasavoTileReference : DrasavoTileMeta{

	private string _path;
	private string _presetDefaultPath;

	public DrasavoTileReference(string path, string presetDefaultPath, string pack, string name, string creator, DrasavoTile.TileType tileType) : base(pack, name, creator, tileType)
	{
		_path = path;
        if (_path[_path.Length - 1] == '/')
        {
            _path = _path.Substring(0, _path.Length - 1);
        }
        _presetDefaultPath = presetDefaultPath;
	}

	public string AssetPath
	{
		get
		{
			return _path;
		}
		private set
		{ }
	}
	public string PresetDefaultPath
	{
		get
		{
			return _presetDefaultPath;
		}
		private set
		{ }
	}
}
