/*
 * Defines undo and redo records for map edits. The base MapAction snapshots the tile of every
 * given map object into undoContent when it is constructed. Subclasses restore those snapshots, or
 * hide and show the objects, in Undo and Redo. LeaveUndo and LeaveRedo are hooks where the create
 * and delete actions hand the objects they hid to Condemner. Created and deleted objects are
 * deactivated and marked deleted rather than destroyed, so Undo and Redo can bring them back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Cupboard;

public class MapAction
{
    /// <summary>
    /// One snapshot per object, taken when the action is constructed and not updated afterwards.
    /// </summary>
    protected Dictionary<MapObjectUpgrade, ArkenMapTileUpgradeBase> undoContent;
    /// <summary>
    /// A second snapshot per object. In the shown code, only MapActionLayering fills it, on its
    /// first Undo.
    /// </summary>
    protected Dictionary<MapObjectUpgrade, ArkenMapTileUpgradeBase> redoContent;

    public MapAction(MapObjectUpgrade[] g)
    {
        undoContent = new Dictionary<MapObjectUpgrade, ArkenMapTileUpgradeBase>();
        for(int i = 0; i < g.Length; i++)
        {
            // A repeated object is snapshotted only once, on its first occurrence.
            if(!undoContent.ContainsKey(g[i]))
            {
                undoContent.Add(g[i], new ArkenMapTileUpgradeBase(g[i].MyTile, true));
            }
        }
        redoContent = new Dictionary<MapObjectUpgrade, ArkenMapTileUpgradeBase>();
    }

    public virtual void Undo()
    {
    }

    public virtual void Redo()
    {
    }

    /// <summary>
    /// Removes the object from both snapshot maps so later Undo or Redo calls skip it. This
    /// overload reads the MapObjectUpgrade component from the GameObject for each lookup.
    /// </summary>
    public virtual void RemoveObject(GameObject o)
    {
        if(undoContent.ContainsKey(o.GetComponent<MapObjectUpgrade>()))
        {
            undoContent.Remove(o.GetComponent<MapObjectUpgrade>());
        }

        if(redoContent.ContainsKey(o.GetComponent<MapObjectUpgrade>()))
        {
            redoContent.Remove(o.GetComponent<MapObjectUpgrade>());
        }
    }

    public virtual void RemoveObject(MapObjectUpgrade o)
    {
        if(undoContent.ContainsKey(o))
        {
            undoContent.Remove(o);
        }

        if(redoContent.ContainsKey(o))
        {
            redoContent.Remove(o);
        }
    }

    /// <summary>
    /// Default no-ops, overridden by actions that need to dispose of objects.
    /// </summary>
    public virtual void LeaveUndo() {}

    public virtual void LeaveRedo() {}
}

public class MapActionCreate : MapAction
{
    public MapActionCreate(params MapObjectUpgrade[] g): base(g)
    {
        
    }

    /// <summary>
    /// Hides each created object, removes it from the selection, deselects it and marks it deleted.
    /// Objects that Unity reports as destroyed compare equal to null and are skipped.
    /// </summary>
    public override void Undo()
    {
        foreach(MapObjectUpgrade activator in undoContent.Keys)
        {
            if(activator == null)
            {
                continue;
            }
            SelectedContentManager.RemoveSelectedContent(activator.MyTile.TileInfo);
            activator.gameObject.SetActive(false);
            activator.MyTile.TileInfo.Deselect();
            activator.MyTile.TileInfo.Deleted();
        }
        base.Undo();
    }

    /// <summary>
    /// Reverses Undo by reactivating and undeleting each object. Overlays are refreshed once for
    /// each object.
    /// </summary>
    public override void Redo()
    {
        foreach(MapObjectUpgrade activator in undoContent.Keys)
        {
            if(activator == null)
            {
                continue;
            }
            activator.gameObject.SetActive(true);
            activator.MyTile.TileInfo.Undeleted();
            OverlayManager.instance.RefreshOverlays();
        }
    }

    public override void LeaveUndo()
    {
    }

    /// <summary>
    /// Live objects from a create action are passed to Condemner.Condemn when this hook runs.
    /// </summary>
    public override void LeaveRedo()
    {
        foreach(MapObjectUpgrade activator in undoContent.Keys)
        {
            if(activator == null)
            {
                try
                {
                    UnityEngine.Object.Destroy(activator.gameObject);
                }
                catch
                {
                    continue;
                }
            }
            else
            {
                Condemner.Condemn(activator);
            }
        }
    }
}

public class MapActionDelete : MapAction
{
    /// <summary>
    /// Plays the delete sound once per action and not at all for an empty array. The second
    /// argument is the screen-space x of the tile holder's position as seen by the main camera.
    /// </summary>
    public MapActionDelete(MapObjectUpgrade[] g) : base(g)
    {
        if(g.Length <= 0)
        {
            return;
        }
        float zPos = CameraManagement.GetCamera(CameraManagement.Cameras.Main).WorldToScreenPoint(TileHolder.instance.transform.position).x;
        UISoundManager.PlaySound(UISoundManager.SoundType.Delete, zPos);
    }

    /// <summary>
    /// Reactivates and undeletes each object, the same steps as the create action's Redo.
    /// </summary>
    public override void Undo()
    {
        foreach(MapObjectUpgrade activator in undoContent.Keys)
        {
            if(activator == null)
            {
                continue;
            }
            activator.gameObject.SetActive(true);
            activator.MyTile.TileInfo.Undeleted();
            OverlayManager.instance.RefreshOverlays();
        }
        base.Redo();
    }

    /// <summary>
    /// Hides, deselects and marks each object deleted again. Unlike the create action's Undo, it
    /// does not touch SelectedContentManager.
    /// </summary>
    public override void Redo()
    {
        foreach(MapObjectUpgrade activator in undoContent.Keys)
        {
            if(activator == null)
            {
                continue;
            }
            activator.gameObject.SetActive(false);
            activator.MyTile.TileInfo.Deselect();
            activator.MyTile.TileInfo.Deleted();
        }
        base.Undo();
        
    }

    public override void LeaveUndo()
    {
        // Copies the keys to an array before looping, then condemns each object that is still
        // live.
        MapObjectUpgrade[] delete = undoContent.Keys.ToArray();
        for(int i = 0; i < delete.Length; i++)
        {
            Debug.Log("Content: " + delete[i]);
            if(delete[i] == null)
            {
                UnityEngine.Object.Destroy(delete[i]);
                continue;
            }
            Condemner.Condemn(delete[i]);
        }
    }

    public override void LeaveRedo()
    {
    }
}

public class MapActionFogOfWar : MapAction
{
    /// <summary>
    /// The level that was active when the action was made. Fog is restored to this level even if
    /// another level is shown later.
    /// </summary>
    int mapLevel;
    List<FoW.FogOfWarChunk> fogDataPrev, fogDataNext;

    public MapActionFogOfWar(params MapObjectUpgrade[] g) : base(g)
    {
        fogDataPrev = new List<FoW.FogOfWarChunk>();
        mapLevel = MapOptions.mapLevel;
        // Each chunk is rebuilt through the copy constructor, so the snapshot reflects the fog as
        // it was before the edit.
        foreach(FoW.FogOfWarChunk tempChunk in CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FoW.FogOfWarChunkManager>().GetChunkData(true))
        {
            fogDataPrev.Add(new FoW.FogOfWarChunk(tempChunk));
        }
    }

    /// <summary>
    /// Captures the current fog as the redo state before restoring the old one. If the recorded
    /// level is still shown, chunks are copied from the chunk manager. Otherwise the chunks stored
    /// for that level are added directly, without the copy constructor. The main and player cameras
    /// both get the restored chunks.
    /// </summary>
    public override void Undo()
    {
        fogDataNext = new List<FoW.FogOfWarChunk>();
        if(mapLevel == MapOptions.mapLevel)
        {
            foreach(FoW.FogOfWarChunk tempChunk in CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FoW.FogOfWarChunkManager>().GetChunkData(true))
            {
                fogDataNext.Add(new FoW.FogOfWarChunk(tempChunk));
            }
        }
        else
        {
            foreach(FoW.FogOfWarChunk tempChunk in CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWarCamera>().fogLevelValues[mapLevel])
            {
                fogDataNext.Add(tempChunk);
            }
        }
        CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWarCamera>().UpdateFogValues(fogDataPrev, mapLevel);
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWarCamera>().UpdateFogValues(fogDataPrev, mapLevel);
        base.Undo();   
    }

    /// <summary>
    /// Applies the state captured by the most recent Undo. fogDataNext is only set in Undo, so Undo
    /// must have run first.
    /// </summary>
    public override void Redo()
    {
        CameraManagement.GetCamera(CameraManagement.Cameras.Main).GetComponent<FogOfWarCamera>().UpdateFogValues(fogDataNext, mapLevel);
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).GetComponent<FogOfWarCamera>().UpdateFogValues(fogDataNext, mapLevel);
        base.Redo();
    }

    public override void LeaveUndo()
    {
        
    }

    public override void LeaveRedo()
    {
        
    }
}

/// <summary>
/// Restores the sort order, terrain-layer flag and map level of each object. Each object is removed
/// from its level's content and reinserted at the stored position.
/// </summary>
public class MapActionLayering : MapAction
{
    public MapActionLayering(MapObjectUpgrade[] o) : base(o)
    {
    }
    public override void LeaveRedo()
    {
        
    }

    public override void LeaveUndo()
    {
        
    }

    public override void Undo()
    {
        // Objects are handled in ascending order of their current SortingOrder.
        List<MapObjectUpgrade> undoing = undoContent.Keys.OrderBy(x=>x.MyTile.TileInfo.SortingOrder).ToList();
        foreach(MapObjectUpgrade activator in undoing)
        {
            if(activator == null)
            {
                continue;
            }
            // The first Undo records the current state as the redo snapshot, and later Undos keep
            // that first snapshot.
            if(!redoContent.ContainsKey(activator))
            {
                redoContent.Add(activator, new ArkenMapTileUpgradeBase(activator.MyTile, true));
            }
            // Removal uses the current level and reinsertion uses the restored one, so an object
            // can move between levels.
            MapLayerManagerUpgrade.GetLevel(activator.MyTile.TileInfo.MapLevel).RemoveContent(activator.MyTile.TileInfo, false);
            activator.MyTile.TileInfo.SetSortOrder(undoContent[activator].TileInfo.SortingOrder);
            activator.MyTile.TileInfo.SetOnTerrainLayer(undoContent[activator].TileInfo.OnTerrainLayer);
            activator.MyTile.TileInfo.SetMapLevel(undoContent[activator].TileInfo.MapLevel);
            
            MapLayerManagerUpgrade.GetLevel(activator.MyTile.TileInfo.MapLevel).AddNewContentAtPosition(activator.MyTile.TileInfo, activator.MyTile.TileInfo.OnTerrainLayer, activator.MyTile.TileInfo.SortingOrder, false);
        }
        // The level manager is notified once for the whole batch, and only when the list is not
        // empty.
        if(undoing.Count > 0)
        {
            MapLayerManagerUpgrade.ContentAdded(-32768);
        }
        // FullRefresh runs only after every object has been placed.
        foreach(MapObjectUpgrade activator in undoing)
        {
            activator.FullRefresh();
        }
        base.Undo();
    }

    public override void Redo()
    {
        // Uses the snapshot taken at the first Undo. Before any Undo, redoContent is empty and
        // Redo changes nothing.
        List<MapObjectUpgrade> redoing = redoContent.Keys.OrderBy(x=>x.MyTile.TileInfo.SortingOrder).ToList();
        foreach(MapObjectUpgrade activator in redoing)
        {
            if(activator == null)
            {
                continue;
            }
            MapLayerManagerUpgrade.GetLevel(activator.MyTile.TileInfo.MapLevel).RemoveContent(activator.MyTile.TileInfo, false);
            activator.MyTile.TileInfo.SetSortOrder(redoContent[activator].TileInfo.SortingOrder);
            activator.MyTile.TileInfo.SetOnTerrainLayer(redoContent[activator].TileInfo.OnTerrainLayer);
            activator.MyTile.TileInfo.SetMapLevel(redoContent[activator].TileInfo.MapLevel);
            MapLayerManagerUpgrade.GetLevel(activator.MyTile.TileInfo.MapLevel).AddNewContentAtPosition(activator.MyTile.TileInfo, activator.MyTile.TileInfo.OnTerrainLayer, activator.MyTile.TileInfo.SortingOrder, false);
        }
        if(redoing.Count > 0)
        {
            MapLayerManagerUpgrade.ContentAdded(-32768);
        }
        foreach(MapObjectUpgrade activator in redoing)
        {
            activator.FullRefresh();
        }
        base.Redo();
    }
}
