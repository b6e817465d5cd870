/*
 * Holds the content of one map level in two ordered lists, one for terrain and one for objects,
 * and reports changes to MapLayerManagerUpgrade. Each addition fires the content-added event and,
 * unless refresh is suppressed, asks the content to update its layer order and passes that order
 * to the manager. Moves act on whichever list holds the content, checking the object list first,
 * and do nothing when neither does.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MapLevelUpgrade
{
	private int _level;

	private KVPOrderedList<DrasavoTilePresetBase> _objectLayer;

	private KVPOrderedList<DrasavoTilePresetBase> _terrainLayer;

	public int ObjectLayerCount
	{
		get
		{
			return _objectLayer.Count;
		}
	}

	public int TerrainLayerCount
	{
		get
		{
			return _terrainLayer.Count;
		}
	}

	public int NoOfContentOnLevel
	{
		get
		{
			// Counts both lists together.
			return _terrainLayer.Count + _objectLayer.Count;
		}
	}

	public MapLevelUpgrade(int level)
	{
		_level = level;
		_objectLayer = new KVPOrderedList<DrasavoTilePresetBase>();
		_terrainLayer = new KVPOrderedList<DrasavoTilePresetBase>();
	}

	public int GetLayerForContent(DrasavoTilePresetBase obj, bool terrain)
	{
		if (terrain)
		{
			return _terrainLayer.GetOrderForEntry(obj);
		}
		return _objectLayer.GetOrderForEntry(obj);
	}

	public List<DrasavoTilePresetBase> GetAllContent
	{
		get
		{
			List<DrasavoTilePresetBase> list = new List<DrasavoTilePresetBase>();
			// Terrain entries come first, then objects, each in their list's ordered sequence.
			foreach (KVPOrderedList<DrasavoTilePresetBase>.KVPEntry<DrasavoTilePresetBase> entry in _terrainLayer.Ordered)
			{
				list.Add(entry.Value);
			}
			foreach (KVPOrderedList<DrasavoTilePresetBase>.KVPEntry<DrasavoTilePresetBase> entry in _objectLayer.Ordered)
			{
				list.Add(entry.Value);
			}
			return list;
		}
	}

	public void AddNewContent(DrasavoTilePresetBase obj, bool terrain)
	{
		if (terrain)
		{
			_terrainLayer.AddEntry(obj);
		}
		else
		{
			_objectLayer.AddEntry(obj);
		}
		MapLayerManagerUpgrade.ContentAddedEvent(obj);
		// When this is the first object on a level with no terrain, the manager is told the
		// level's terrain start order instead of an order from the content itself.
		if (_terrainLayer.Count == 0 && _objectLayer.Count == 1)
		{
			MapLayerManagerUpgrade.RefreshLevelStartLayers();
			MapLayerManagerUpgrade.ContentAdded(MapLayerManagerUpgrade.TerrainLayerStart(_level));
		}
		else
		{
			MapLayerManagerUpgrade.RefreshLevelStartLayers();
			obj.LayerUpdateRequired();
			MapLayerManagerUpgrade.ContentAdded(obj.LayerOrder);
		}
	}

	public void AddNewContentAtPosition(DrasavoTilePresetBase obj, bool terrain, int position, bool triggerRefresh = true)
	{
		if (terrain)
		{
			_terrainLayer.AddEntryAtPosition(obj, position);
			if (triggerRefresh)
			{
				obj.LayerUpdateRequired();
				MapLayerManagerUpgrade.ContentAdded(obj.LayerOrder);
			}
		}
		else
		{
			_objectLayer.AddEntryAtPosition(obj, position);
			if (triggerRefresh)
			{
				obj.LayerUpdateRequired();
				MapLayerManagerUpgrade.ContentAdded(obj.LayerOrder);
			}
		}
		MapLayerManagerUpgrade.ContentAddedEvent(obj);
	}

	public void RemoveContent(DrasavoTilePresetBase obj, bool triggerRefresh = true)
	{
		// The list is chosen from the content's own terrain flag rather than by searching both
		// lists.
		if (obj.OnTerrainLayer)
		{
			_terrainLayer.RemoveEntry(obj);
			MapLayerManagerUpgrade.ContentRemovedEvent(obj);
			if (triggerRefresh)
			{
				MapLayerManagerUpgrade.ContentRemoved(obj.LayerOrder);
			}
		}
		else
		{
			_objectLayer.RemoveEntry(obj);
			MapLayerManagerUpgrade.ContentRemovedEvent(obj);
			if (triggerRefresh)
			{
				MapLayerManagerUpgrade.ContentRemoved(obj.LayerOrder);
			}
		}
	}

	/// <summary>
	/// Swaps the value at an existing order in place, with no events or refresh.
	/// </summary>
	public void ReplaceContent(int layer, bool terrain, DrasavoTilePresetBase obj)
	{
		if (terrain)
		{
			_terrainLayer.GetKVPForOrder(layer).SetValue(obj);
		}
		else
		{
			_objectLayer.GetKVPForOrder(layer).SetValue(obj);
		}
	}

	public void MoveUpOneLayer(DrasavoTilePresetBase obj)
	{
		if (_objectLayer.Contains(obj))
		{
			_objectLayer.SetNewOrder(obj, _objectLayer.GetOrderForEntry(obj) + 1);
		}
		else if (_terrainLayer.Contains(obj))
		{
			_terrainLayer.SetNewOrder(obj, _terrainLayer.GetOrderForEntry(obj) + 1);
		}
	}

	public void MoveDownOneLayer(DrasavoTilePresetBase obj)
	{
		if (_objectLayer.Contains(obj))
		{
			_objectLayer.SetNewOrder(obj, _objectLayer.GetOrderForEntry(obj) - 1);
		}
		else if (_terrainLayer.Contains(obj))
		{
			_terrainLayer.SetNewOrder(obj, _terrainLayer.GetOrderForEntry(obj) - 1);
		}
	}

	public void MoveToTop(DrasavoTilePresetBase obj)
	{
		if (_objectLayer.Contains(obj))
		{
			// Count - 1 is used as the top order and 0 as the bottom in MoveToBottom.
			_objectLayer.SetNewOrder(obj, _objectLayer.Count - 1);
		}
		else if (_terrainLayer.Contains(obj))
		{
			_terrainLayer.SetNewOrder(obj, _terrainLayer.Count - 1);
		}
	}

	public void MoveToBottom(DrasavoTilePresetBase obj)
	{
		if (_objectLayer.Contains(obj))
		{
			_objectLayer.SetNewOrder(obj, 0);
		}
		else if (_terrainLayer.Contains(obj))
		{
			_terrainLayer.SetNewOrder(obj, 0);
		}
	}

	public void MoveToSetLayer(DrasavoTilePresetBase obj, int layer)
	{
		if (_objectLayer.Contains(obj))
		{
			_objectLayer.SetNewOrder(obj, layer);
		}
		else if (_terrainLayer.Contains(obj))
		{
			_terrainLayer.SetNewOrder(obj, layer);
		}
	}

	public void ShowAllEntries()
	{
		// Logs one "order - value" line per entry, terrain first, for inspection.
		string text = "";
		foreach (KVPOrderedList<DrasavoTilePresetBase>.KVPEntry<DrasavoTilePresetBase> entry in _terrainLayer.Ordered)
		{
			text = text + entry.Order + " - " + entry.Value + "\n";
		}
		foreach (KVPOrderedList<DrasavoTilePresetBase>.KVPEntry<DrasavoTilePresetBase> entry in _objectLayer.Ordered)
		{
			text = text + entry.Order + " - " + entry.Value + "\n";
		}
		Debug.Log(text);
	}
}
