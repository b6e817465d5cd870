/*
 * Tracks the rendering sort orders of all map objects on one map level as MapLayer entries plus
 * four boundary indices. Terrain runs from the start index up to the highest terrain index.
 * Objects start at the object start index, two above the terrain band, with the slot just below it
 * used for drop shadows; roof shadows and lights sit one and two above the highest index.
 * Insertions, removals and moves shift neighbouring entries through MapLayer.SetSortOrder and
 * adjust the bounds to match, and whole-level shifts move every entry and bound together.
 * Activation and deactivation are forwarded to each entry's MapObjectUpgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapLevel
{
	private int _level;

	/// <summary>
	/// Lowest terrain order; the other bounds move with it in OverrideStartIndex and the
	/// whole-level shifts.
	/// </summary>
	private int _startIndex;

	/// <summary>
	/// Top order used by objects, and the upper clamp for MoveUpOneLayer on objects.
	/// </summary>
	private int _highestIndex;

	private int _highestTerrainIndex;

	/// <summary>
	/// First object order, kept at least two above any explicitly placed terrain.
	/// </summary>
	private int _objStartIndex;

	public List<MapLayer> _layers;

	public List<GameObject> _invisibleWalls;

	public int Level
	{
		get
		{
			return _level;
		}
	}

	public int NoOfLayers
	{
		get
		{
			return _layers.Count;
		}
	}

	public int LowestIndex
	{
		get
		{
			return _startIndex;
		}
	}

	public int ObjectStartIndex
	{
		get
		{
			return _objStartIndex;
		}
	}

	public int HighestIndex
	{
		get
		{
			return _highestIndex;
		}
	}

	public int HighestTerrainIndex
	{
		get
		{
			return _highestTerrainIndex;
		}
	}

	public int DropShadowLayer
	{
		get
		{
			// With object start 102 the drop shadow draws at 101, between terrain and objects.
			return _objStartIndex - 1;
		}
	}

	public int LightLayer
	{
		get
		{
			// Lights draw one above roof shadows, and both draw above every object.
			return _highestIndex + 2;
		}
	}

	public int RoofShadowLayer
	{
		get
		{
			return _highestIndex + 1;
		}
	}

	public MapLevel(int level, int startIndex)
	{
		_level = level;
		_startIndex = startIndex;
		_highestTerrainIndex = startIndex;
		// With startIndex 100 this gives terrain top 100, object start 102 and highest 102,
		// leaving 101 for drop shadows.
		_objStartIndex = _startIndex + 2;
		_highestIndex = _objStartIndex;
		_layers = new List<MapLayer>();
		_invisibleWalls = new List<GameObject>();
	}

	public void OverrideStartIndex(int value)
	{
		// Moves every bound by the same delta while leaving existing layer orders untouched; 100
		// to 150 moves object start from 102 to 152.
		int delta = value - _startIndex;
		_startIndex = value;
		_highestIndex += delta;
		_objStartIndex += delta;
		_highestTerrainIndex += delta;
	}

	public void AddInvisbleWall(GameObject obj)
	{
		_invisibleWalls.Add(obj);
	}

	public int AddToLevel(GameObject obj, bool terrain, int sortOrder = -40000)
	{
		// -40000 means no order was given; any other value is used as is and only widens the
		// bounds, without shifting other layers.
		int order = sortOrder;
		bool explicitOrder = false;
		if (sortOrder != -40000)
		{
			explicitOrder = true;
			order = sortOrder;
			if (sortOrder > _highestIndex)
			{
				_highestIndex = sortOrder;
			}
			if (terrain)
			{
				// Objects are kept at least two above an explicitly placed terrain order.
				_objStartIndex = Mathf.Max(_objStartIndex, sortOrder + 2);
				if (sortOrder > _highestTerrainIndex)
				{
					_highestTerrainIndex = sortOrder;
				}
			}
		}
		else
		{
			// On an empty level with start 100, terrain gets 101, raising object start to 103; an
			// object added next gets 103, since the highest existing order 101 lies below object
			// start.
			order = GetNextLayer(terrain);
		}
		if (!explicitOrder)
		{
			// Every entry at or above the chosen order, terrain or object, moves up one to free
			// the slot.
			foreach (MapLayer layer in _layers)
			{
				if (layer._mapSortOrder >= order)
				{
					layer.SetSortOrder(layer._mapSortOrder + 1);
				}
			}
			if (terrain)
			{
				_objStartIndex++;
				_highestTerrainIndex++;
			}
			_highestIndex++;
		}
		_layers.Add(new MapLayer(order, obj, terrain, explicitOrder));
		return order;
	}

	/// <summary>
	/// The caller picks the slot and entries at or above it always move up; the highest terrain
	/// index is left unchanged.
	/// </summary>
	public void SlotIntoLevel(GameObject obj, bool terrain, int sortOrder)
	{
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder >= sortOrder)
			{
				layer.SetSortOrder(layer._mapSortOrder + 1);
			}
		}
		_layers.Add(new MapLayer(sortOrder, obj, terrain, false));
		_highestIndex++;
		if (terrain)
		{
			_objStartIndex++;
		}
	}

	public void RemoveAll()
	{
		if (_layers == null)
		{
			return;
		}
		for (int i = 0; i < _layers.Count; i++)
		{
			_layers[i].RemoveAll();
			_layers[i] = null;
		}
		// Only the entries are dropped; the bounds keep their values.
		_layers = new List<MapLayer>();
	}

	public void LegacyMapConversion()
	{
		// Old maps stored orders starting from zero. Terrain is moved into the range starting at
		// -32767, then objects are placed from the new object start upward. The object start is
		// seeded two above the terrain range start, and the -40000 seed lets the first Max of the
		// highest index take any real value.
		_objStartIndex = Int16.MinValue + 1 + 2;
		_highestIndex = -40000;
		foreach (MapLayer layer in _layers)
		{
			if (layer._isTerrain)
			{
				layer.SetSortOrder(layer._mapSortOrder + Int16.MinValue + 1);
				// Terrain orders 0 and 1 become -32767 and -32766, so object start becomes
				// Max(-32765, -32764) = -32764.
				_objStartIndex = Mathf.Max(_objStartIndex, layer._mapSortOrder + 2);
				_highestIndex = Mathf.Max(_highestIndex, _objStartIndex);
			}
		}
		foreach (MapLayer layer in _layers)
		{
			if (!layer._isTerrain)
			{
				// Object order 0 lands on the object start found above.
				layer.SetSortOrder(layer._mapSortOrder + _objStartIndex);
				_highestIndex = Mathf.Max(_highestIndex, layer._mapSortOrder);
			}
		}
	}

	public bool RemoveFromLevel(GameObject obj)
	{
		try
		{
			MapLayer mapLayerForObject = GetMapLayerForObject(obj);
			if (mapLayerForObject == null)
			{
				return false;
			}
			_layers.Remove(mapLayerForObject);
			// Entries above the removed one move down one to close the gap.
			foreach (MapLayer layer in _layers)
			{
				if (layer._mapSortOrder > mapLayerForObject._mapSortOrder)
				{
					layer.SetSortOrder(layer._mapSortOrder - 1);
				}
			}
			if (mapLayerForObject._isTerrain)
			{
				_objStartIndex--;
				_highestTerrainIndex--;
			}
			_highestIndex--;
			return true;
		}
		catch (Exception ex)
		{
			Debug.Log("REMOVE FROM LEVEL BUG! DETAILS:");
			Debug.Log("Message: " + ex.Message);
			Debug.Log("Inner: " + ex.InnerException);
			Debug.Log("Object: " + obj.name);
			Debug.Log("Content: " + obj.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.TileName);
			Debug.Log("Layer: " + GetMapLayerForObject(obj));
			Debug.Log(ex.StackTrace);
			// The new exception keeps the original message and inner exception but not the
			// original stack trace, which only appears in the log.
			throw new Exception(ex.Message, ex.InnerException);
		}
	}

	public void CompactLayers()
	{
		int removedCount = 0;
		for (int i = _layers.Count - 1; i >= 0; i--)
		{
			// Unity's null comparison is also true for destroyed objects, so their entries are
			// dropped here.
			if (_layers[i]._mapObject == null)
			{
				_layers.RemoveAt(i);
				removedCount++;
			}
		}
		SortedList<int, MapLayer> sortedList = new SortedList<int, MapLayer>();
		foreach (MapLayer layer in _layers)
		{
			int order = layer._mapSortOrder;
			// Duplicate orders are bumped to the next free key so every entry fits in the sorted
			// list.
			while (sortedList.ContainsKey(order))
			{
				order++;
			}
			sortedList.Add(order, layer);
		}
		// Both passes advance for every entry. With start 100 and entries T, O, T, terrain gets
		// 100 and 102, object start becomes 105, the object gets 106 and the highest index ends at
		// 108.
		int nextOrder = _startIndex;
		foreach (MapLayer layer in sortedList.Values)
		{
			if (layer._isTerrain)
			{
				layer.SetSortOrder(nextOrder);
			}
			nextOrder++;
		}
		nextOrder += 2;
		_objStartIndex = nextOrder;
		foreach (MapLayer layer in sortedList.Values)
		{
			if (!layer._isTerrain)
			{
				layer.SetSortOrder(nextOrder);
			}
			nextOrder++;
		}
		_highestIndex = nextOrder;
	}

	/// <summary>
	/// Calls BelowLevel on each entry in list order. The first failure stops the loop, is logged by
	/// both handlers and reaches the caller as a NullReferenceException whatever its original type.
	/// </summary>
	public void ActivateLevel()
	{
		try
		{
			foreach (MapLayer layer in _layers)
			{
				try
				{
					layer._mapObject.GetComponent<MapObjectUpgrade>().BelowLevel();
				}
				catch (Exception ex)
				{
					Debug.Log("Activate level error - Layer2! Details: " + ex.GetType());
					Debug.Log("Message: " + ex.Message);
					Debug.Log("Inner: " + ex.InnerException);
					Debug.Log("Level: " + layer);
					Debug.Log("Direct object: " + layer._mapObject);
					if (layer._mapObject != null)
					{
						Debug.Log("Level object: " + layer._mapObject.name);
						Debug.Log("Map tile component: " + layer._mapObject.GetComponent<MapObjectUpgrade>());
					}
					Debug.Log("Stack trace: " + ex.StackTrace);
					throw new NullReferenceException(ex.Message, ex.InnerException);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Activate level error - Layer1! Details: " + ex.GetType());
			Debug.Log("Layers: " + _layers);
			Debug.Log("Stack trace: " + ex.StackTrace);
			throw new NullReferenceException(ex.Message, ex.InnerException);
		}
	}

	/// <summary>
	/// Calls AboveLevel on each entry; the inner handler rethrows a plain Exception, which the
	/// outer handler turns into a NullReferenceException.
	/// </summary>
	public void DeactivateLevel()
	{
		try
		{
			foreach (MapLayer layer in _layers)
			{
				try
				{
					layer._mapObject.GetComponent<MapObjectUpgrade>().AboveLevel();
				}
				catch (Exception ex)
				{
					Debug.Log("Deactivate level error! Details: ");
					Debug.Log("Message: " + ex.Message);
					Debug.Log("Inner: " + ex.InnerException);
					Debug.Log("Level: " + layer);
					Debug.Log("Direct object: " + layer._mapObject);
					Debug.Log("Level object: " + layer._mapObject.name);
					Debug.Log("Map tile component: " + layer._mapObject.GetComponent<MapObjectUpgrade>());
					Debug.Log(ex.StackTrace);
					throw new Exception(ex.Message, ex.InnerException);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Deactivate level error! Details: ");
			Debug.Log("Layers: " + _layers);
			throw new NullReferenceException(ex.Message, ex.InnerException);
		}
	}

	/// <summary>
	/// Shifts every entry and bound by the same amount, keeping relative order; MoveAllUpOne and
	/// MoveAllDownOne below are the +1 and -1 cases.
	/// </summary>
	public void MoveUpByX(int value)
	{
		foreach (MapLayer layer in _layers)
		{
			layer.SetSortOrder(layer._mapSortOrder + value);
		}
		_startIndex += value;
		_objStartIndex += value;
		_highestIndex += value;
		_highestTerrainIndex += value;
	}

	public void MoveAllUpOne()
	{
		foreach (MapLayer layer in _layers)
		{
			layer.SetSortOrder(layer._mapSortOrder + 1);
		}
		_startIndex++;
		_objStartIndex++;
		_highestIndex++;
		_highestTerrainIndex++;
	}

	public void MoveAllDownOne()
	{
		foreach (MapLayer layer in _layers)
		{
			layer.SetSortOrder(layer._mapSortOrder - 1);
		}
		_startIndex--;
		_objStartIndex--;
		_highestIndex--;
		_highestTerrainIndex--;
	}

	/// <summary>
	/// Swaps with the same-kind entry one order below, if any, then lowers this one, never below
	/// the start of its band. Objects at 103 and 104 with 104 moved end with the other at 104 and
	/// this one at 103.
	/// </summary>
	public void MoveDownOneLayer(GameObject obj)
	{
		MapLayer mapLayerForObject = GetMapLayerForObject(obj);
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder == mapLayerForObject._mapSortOrder - 1 && layer._isTerrain == mapLayerForObject._isTerrain)
			{
				layer.SetSortOrder(mapLayerForObject._mapSortOrder);
				break;
			}
		}
		if (mapLayerForObject._isTerrain)
		{
			mapLayerForObject.SetSortOrder(Mathf.Max(mapLayerForObject._mapSortOrder - 1, _startIndex));
		}
		else
		{
			mapLayerForObject.SetSortOrder(Mathf.Max(mapLayerForObject._mapSortOrder - 1, _objStartIndex));
		}
	}

	/// <summary>
	/// Mirrors MoveDownOneLayer upward, clamped at the highest index for objects and the highest
	/// terrain index for terrain.
	/// </summary>
	public void MoveUpOneLayer(GameObject obj)
	{
		MapLayer mapLayerForObject = GetMapLayerForObject(obj);
		Debug.Log("Object layer found: " + mapLayerForObject._mapSortOrder);
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder == mapLayerForObject._mapSortOrder + 1 && layer._isTerrain == mapLayerForObject._isTerrain)
			{
				layer.SetSortOrder(mapLayerForObject._mapSortOrder);
				break;
			}
		}
		if (!mapLayerForObject._isTerrain)
		{
			mapLayerForObject.SetSortOrder(Mathf.Min(mapLayerForObject._mapSortOrder + 1, HighestIndex));
		}
		else
		{
			Debug.Log("Highest terrain index: " + HighestTerrainIndex);
			mapLayerForObject.SetSortOrder(Mathf.Min(mapLayerForObject._mapSortOrder + 1, HighestTerrainIndex));
		}
		Debug.Log("New sort order set: " + mapLayerForObject._mapSortOrder);
	}

	/// <summary>
	/// Same-kind entries at or below this one, itself included, move up one, then this one takes
	/// its band's first order. Objects at 102, 103 and 104 with 104 moved become 103 and 104, and
	/// the moved one 102.
	/// </summary>
	public void MoveToBottomLayer(GameObject obj)
	{
		MapLayer mapLayerForObject = GetMapLayerForObject(obj);
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder <= mapLayerForObject._mapSortOrder && layer._isTerrain == mapLayerForObject._isTerrain)
			{
				layer.SetSortOrder(layer._mapSortOrder + 1);
			}
		}
		mapLayerForObject.SetSortOrder(mapLayerForObject._isTerrain ? _startIndex : _objStartIndex);
	}

	/// <summary>
	/// Same-kind entries at or above this one, itself included, move down one, and this one takes
	/// the highest order seen. Objects at 102, 103 and 104 with 102 moved become 102 and 103, and
	/// the moved one 104.
	/// </summary>
	public void MoveToTopLayer(GameObject obj)
	{
		MapLayer mapLayerForObject = GetMapLayerForObject(obj);
		if (mapLayerForObject == null)
		{
			return;
		}
		int sortID = -40000;
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder >= mapLayerForObject._mapSortOrder && layer._isTerrain == mapLayerForObject._isTerrain)
			{
				sortID = Mathf.Max(sortID, layer._mapSortOrder);
				layer.SetSortOrder(layer._mapSortOrder - 1);
			}
		}
		mapLayerForObject.SetSortOrder(sortID);
	}

	public bool ObjectIsInLayer(GameObject obj)
	{
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapObject == obj)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first entry holding this object by reference, or null; the move methods other
	/// than MoveToTopLayer dereference the result, so they need the object to be on this level.
	/// </summary>
	public MapLayer GetMapLayerForObject(GameObject obj)
	{
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapObject == obj)
			{
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// For terrain only terrain entries count, so an empty level with start 100 yields 101. For
	/// objects all entries count, and a result below the object start is raised to it.
	/// </summary>
	private int GetNextLayer(bool terrain)
	{
		int highest = _startIndex;
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder >= highest && (!terrain || layer._isTerrain))
			{
				highest = Mathf.Max(layer._mapSortOrder, highest);
			}
		}
		if (!terrain && highest < _objStartIndex)
		{
			return _objStartIndex;
		}
		return highest + 1;
	}

	private int GetPrevLayer(bool terrain)
	{
		// 40000 seeds the search above any order, so with no qualifying entries the result is
		// 39999.
		int lowest = 40000;
		foreach (MapLayer layer in _layers)
		{
			if (layer._mapSortOrder <= lowest && (!terrain || layer._isTerrain))
			{
				lowest = layer._mapSortOrder;
			}
		}
		return lowest - 1;
	}

	/// <summary>
	/// Reads sortingOrder from the first of a sprite, mesh or line renderer found, or 0 when the
	/// object has none of them.
	/// </summary>
	private int GetLayerForObject(GameObject obj)
	{
		if ((bool)obj.GetComponent<SpriteRenderer>())
		{
			return obj.GetComponent<SpriteRenderer>().sortingOrder;
		}
		if ((bool)obj.GetComponent<MeshRenderer>())
		{
			return obj.GetComponent<MeshRenderer>().sortingOrder;
		}
		if ((bool)obj.GetComponent<LineRenderer>())
		{
			return obj.GetComponent<LineRenderer>().sortingOrder;
		}
		return 0;
	}

	/// <summary>
	/// Only the first other entry at that order decides; when checking for terrain, an object entry
	/// there counts as free.
	/// </summary>
	private bool LayerOccupied(GameObject obj, int layer, bool terrain)
	{
		foreach (MapLayer layer2 in _layers)
		{
			if (layer2._mapSortOrder == layer && layer2._mapObject != obj)
			{
				if (terrain && !layer2._isTerrain)
				{
					return false;
				}
				return true;
			}
		}
		return false;
	}

	private bool LayerOccupied(int layer)
	{
		foreach (MapLayer layer2 in _layers)
		{
			if (layer2._mapSortOrder == layer)
			{
				return true;
			}
		}
		return false;
	}
}
