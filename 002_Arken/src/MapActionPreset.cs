/*
 * Undoes and redoes tile preset changes by copying stored tile snapshots back onto each affected
 * map object. Undo first records each object's current tile state as its redo snapshot. Both
 * directions then restore the brush type, placement type and tile info, and refresh the object,
 * its lighting and the map-wide views.
 */
using UnityEngine;

public class MapActionPreset : MapAction
{
    public MapActionPreset(MapObjectUpgrade[] o) : base(o)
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
        foreach (MapObjectUpgrade o in undoContent.Keys)
        {
            // Null keys are skipped, so they get no redo snapshot.
            if (o == null) continue;
            // A redo snapshot that already exists is kept rather than overwritten, so repeated
            // undos do not replace it.
            if(!redoContent.ContainsKey(o))
                redoContent.Add(o, new DrasavoMapTileUpgradeBase(o.MyTile, true));
            o.MyTile._brushType = undoContent[o]._brushType;
            o.MyTile._placementType = undoContent[o]._placementType;
            o.MyTile.TileInfo.CopyValuesFromOtherPreset(undoContent[o].TileInfo, true, true);
            o.FullRefresh();
            o.MyTile.TileInfo.LightingUpdateRequired();
            o.TriggerMapChange();
        }
        // Undo also removes the current move handles, which Redo does not do.
        ContentMoveHandle.RemoveCurrentHandles();
        TileHolder.instance.FlagTrueMiddleCalculation();
        MapMovement.instance.PlayerMapMoved();


        TEMPScaleOverlay.RefreshUI();

        base.Undo();
    }

    public override void Redo()
    {
        foreach (MapObjectUpgrade o in redoContent.Keys)
        {
            if (o == null) continue;
            o.MyTile._brushType = redoContent[o]._brushType;
            o.MyTile._placementType = redoContent[o]._placementType;
            o.MyTile.TileInfo.CopyValuesFromOtherPreset(redoContent[o].TileInfo, true, true);
            o.FullRefresh();
            o.MyTile.TileInfo.LightingUpdateRequired();
            o.TriggerMapChange();
        }
        TileHolder.instance.FlagTrueMiddleCalculation();
        MapMovement.instance.PlayerMapMoved();

        TEMPScaleOverlay.RefreshUI();
        base.Redo();
    }
}
