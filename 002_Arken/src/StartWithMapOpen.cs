/*
 * Builds a fresh map from the user's saved new-map defaults when the scene starts, then opens it.
 * LoadBlankMap reads each default from ConfigFileManager and applies it to a new
 * DrasavoMapUpgrade. It may add a locked rectangular barrier sized from a named screen or paper
 * preset. It then replaces New Map.rwmap and New Map.rwmeta in the map base folder and loads the
 * map through the library entry for that meta file.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartWithMapOpen : MonoBehaviour 
{
	/// <summary>
	/// Preset name mapped to a width and height; SetPreDefinedBarrier halves and floors these and
	/// scales them by 2.56 to get the barrier's corner positions around the origin.
	/// </summary>
	Dictionary<string, Vector2> preDefinedSizes = new Dictionary<string, Vector2>()
	{
		{ "32\" TV", new Vector2(28,16) },
		{ "40\" TV", new Vector2(35,20) },
		{ "43\" TV", new Vector2(38,22) },
		{ "50\" TV", new Vector2(44,25) },
		{ "55\" TV", new Vector2(48,27) },
		{ "60\" TV", new Vector2(53,30) },
		{ "65\" TV", new Vector2(57,32) },
		{ "70\" TV", new Vector2(61,34) },
		{ "75\" TV", new Vector2(66,37) },
		{ "80\" TV", new Vector2(70,40) },
		{ "85\" TV", new Vector2(75,42) },
		{ "A4 Paper", new Vector2(8,11) },
		{ "A3 Paper", new Vector2(11,16) },
		{ "A2 Paper", new Vector2(16,22) },
		{ "A1 Paper", new Vector2(22,31) },
		{ "A0 Paper", new Vector2(31,46) },
		{ "2A0 Paper", new Vector2(46,65) },
		{ "4A0 Paper", new Vector2(65,93) },
		{ "Letter Paper", new Vector2(8,10) },
		{ "Legal Paper", new Vector2(8,13) },
		{ "Ledger Paper", new Vector2(10,16) },
		{ "ANSI C Paper", new Vector2(16,21) },
		{ "ANSI D Paper", new Vector2(21,33) },
		{ "ANSI E Paper", new Vector2(33,34) }
	};

	void Start()
	{
		StartCoroutine(LoadBlankMap());
	}

	IEnumerator LoadBlankMap()
	{
		// Defers the build by one frame, so it runs after this frame's Start calls.
		yield return null;

		DrasavoMapUpgrade newMap = new DrasavoMapUpgrade("New Map");
		// Time of day is saved in hours and passed on as a fraction of a day, so the default 12
		// becomes 0.5.
		newMap.SetTimeOfDay(ConfigFileManager.GetVariable("NewMapDefaultTimeOfDay", 12f) / 24);
		// A saved shape of -1 is the New Map tab's "no grid".
		newMap.SetGridEnabled(ConfigFileManager.GetVariable("NewMapDefaultGridShape", 0) != -1);
		// A saved shape of -1 reaches the default branch of SelectedGridType and gives Square;
		// only the enabled flag above records that there is no grid.
		newMap.SetGridType(SelectedGridType(ConfigFileManager.GetVariable("NewMapDefaultGridShape", 0)));
		newMap.SetGridDisplay(SelectedGridDisplay(ConfigFileManager.GetVariable("NewMapDefaultGridMarking", 0)));
		newMap.SetGridColour(ConfigFileManager.GetVariable("NewMapDefaultGridColour", Color.black));
        newMap.SetGridTransparency(ConfigFileManager.GetVariable("NewMapDefaultGridOpacity", 0.5f));
		newMap.SetBackgroundColour(ConfigFileManager.GetVariable("NewMapDefaultMapBGColour", (Color)new Color32(40,40,40,255)));
		newMap.SetBackgroundTexture(ConfigFileManager.GetVariable("NewMapDefaultMapTexture", "Grass1"));
		newMap.DropShadowProperties.SetDropShadowEnabled (ConfigFileManager.GetVariable ("NewMapDefaultUseDropShadows", true));
		SetPreDefinedBarrier(newMap, ConfigFileManager.GetVariable("NewMapDefaultBarrierPreset", "None"));

		DrasavoMapMeta meta = new DrasavoMapMeta(newMap);

		// Old New Map files are deleted first, so each start replaces them with a map built from
		// the current defaults.
		FilesManager.DeleteFileNotPair(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmap", true);
		FilesManager.DeleteFileNotPair(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmeta", true);
		FilesManager.SaveFile(newMap, FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmap");
		FilesManager.SaveFile(meta, FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmeta");

		// The map is opened through the library entry for the meta path just written, so the saves
		// above must come first.
		MapManagerUpgrade.LoadMap(DrasavoLibraryUpgrade.GetContentForFilepath(FilePathLocation.ReturnMapBasePath("", "") + "New Map.rwmeta"));
		CartographerContentSelectionMenu.RefreshDockState();
	}

	/// <summary>
	/// Maps the saved index 0, 1 or 2 to Square, Hex or Iso; any other value, including -1, gives
	/// Square.
	/// </summary>
	MapOptions.GridType SelectedGridType(int val)
	{
		switch(val)
		{
			case 0:
				return MapOptions.GridType.Square;
			case 1:
				return MapOptions.GridType.Hex;
			case 2:
				return MapOptions.GridType.Iso;
		}
		return MapOptions.GridType.Square;
	}

	/// <summary>
	/// Maps the saved index 0 to 3 to Full, Half, Dot or None; any other value gives Full.
	/// </summary>
	MapOptions.GridDisplay SelectedGridDisplay(int val)
	{
		switch(val)
		{
			case 0:
				return MapOptions.GridDisplay.Full;
			case 1:
				return MapOptions.GridDisplay.Half;
			case 2:
				return MapOptions.GridDisplay.Dot;
			case 3:
				return MapOptions.GridDisplay.None;
		}
		return MapOptions.GridDisplay.Full;
	}

	/// <summary>
	/// Adds a locked polygon line tile that blocks light, movement, sound and vision and traces the
	/// preset's rectangle. A null, empty, "None" or unknown preset name adds nothing.
	/// </summary>
	void SetPreDefinedBarrier(DrasavoMapUpgrade map, string currentPreDefinedOption)
	{
		DrasavoMapTileUpgradeBase _preDefBarrier = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetRepeatable(true,0.1f ));
		_preDefBarrier._brushType = MapOptions.PlacementType.Polygon;
		_preDefBarrier._placementType = MapOptions.ObjectPlacementType.Line;
		_preDefBarrier.TileInfo.SetLocked(true);
		_preDefBarrier.TileInfo.Blocking._light = true;
		_preDefBarrier.TileInfo.Blocking._movement = true;
		_preDefBarrier.TileInfo.Blocking._sound = true;
		_preDefBarrier.TileInfo.Blocking._vision = true;

		if(string.IsNullOrEmpty(currentPreDefinedOption))
		{
			_preDefBarrier = null;
		}
		else if(currentPreDefinedOption == "None")
		{
			_preDefBarrier = null;
		}
		else
		{
			Vector2[] _vertexes = new Vector2[4];

			if(!preDefinedSizes.ContainsKey(currentPreDefinedOption))
			{
				_preDefBarrier = null;
			}
			else
			{
				Vector2 key = preDefinedSizes[currentPreDefinedOption];
				// Each corner is half the preset size, floored, then multiplied by 2.56. For the
				// 32-inch TV entry (28,16) the corners are (±14, ±8) × 2.56 = (±35.84, ±20.48).
				// Flooring a negative half rounds away from zero, so for A4 (8,11) the y values
				// are 5 and -6.
				_vertexes[0] = new Vector2(Mathf.Floor(-key.x / 2f), Mathf.Floor(key.y / 2f)) * 2.56f;
				_vertexes[1] = new Vector2(Mathf.Floor(key.x / 2f), Mathf.Floor(key.y / 2f)) * 2.56f;
				_vertexes[2] = new Vector2(Mathf.Floor(-key.x / 2f), Mathf.Floor(-key.y / 2f)) * 2.56f;
				// Vertex 2 is bottom-left and vertex 3 is bottom-right. The points are added in
				// the order 0, 1, 3, 2, 0, so the outline goes around the rectangle and closes on
				// its start.
				_vertexes[3] = new Vector2(Mathf.Floor(key.x / 2f), Mathf.Floor(-key.y / 2f)) * 2.56f;

				(_preDefBarrier.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(_vertexes[0]), 0);
				(_preDefBarrier.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(_vertexes[1]), 1);
				(_preDefBarrier.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(_vertexes[3]), 2);
				(_preDefBarrier.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(_vertexes[2]), 3);
				(_preDefBarrier.TileInfo as DrasavoTilePresetRepeatable).AddPoint(new SVector2(_vertexes[0]), 4);
			}
		}

		if(_preDefBarrier != null) 
		{
			map.AddTile(_preDefBarrier);
		}
	}
}
