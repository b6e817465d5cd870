/*
 * Stores one world map as a serializable object: its name, creator, scale, background image and
 * the positions of other maps linked onto it. Linked maps are kept in a dictionary keyed by their
 * meta, so each map appears at most once. Only setting the image marks the map as having unsaved
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArkenWorldMap
{
    private string _mapName;
    private string _creator;
    private float _scale;

    private ArkenImage _mapImage;
    /// <summary>
    /// Each linked map's position is stored as an SVector2 built from the Unity Vector2 passed to
    /// LinkMap.
    /// </summary>
    private Dictionary<ArkenMapMeta, SVector2> _linkedMaps;

    /// <summary>
    /// Excluded from serialization, so a freshly deserialized map reads false here.
    /// </summary>
    [NonSerialized]
    private bool _unsavedChanges;

    public ArkenWorldMap(string name)
    {
        _mapName = name;
        _linkedMaps = new Dictionary<ArkenMapMeta, SVector2>();
        _scale = 1;
    }

    #region Properties
    public string Name
    {
        get { return _mapName; }
        private set { }
    }

    public string Creator
    {
        get { return _creator; }
        private set { }
    }

    public ArkenImage WorldMap
    {
        get { return _mapImage; }
        private set { }
    }

    public bool UnsavedChanged
    {
        get { return _unsavedChanges; }
        private set { }
    }

    public float Scale
    {
        get { return _scale; }
    }
    #endregion

    public void SetWorldMapImage(ArkenImage i)
    {
        _mapImage = i;
        // Name, scale and link changes leave this flag untouched.
        _unsavedChanges = true;
    }

    public void SetName(string name)
    {
        _mapName = name;
    }

    public void SetScale(float scale)
    {
        _scale = scale;
    }

    public void LinkMap(ArkenMapMeta meta, Vector2 position)
    {
        // Linking an already linked meta overwrites its position, so only the last call's position
        // is kept.
        if(!_linkedMaps.ContainsKey(meta))
        {
            _linkedMaps.Add(meta, new SVector2(position));
        }
        else
        {
            _linkedMaps[meta] = new SVector2(position);
        }
    }

    public void RemoveMapLink(ArkenMapMeta meta)
    {
        // Removing a meta that was never linked returns false and leaves the dictionary unchanged.
        _linkedMaps.Remove(meta);
    }
}
