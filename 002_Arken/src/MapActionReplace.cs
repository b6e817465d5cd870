/*
 * Undoes and redoes tile replacements by copying stored tile info back onto each map object, then
 * reloading its image and refreshing it. Unlike the preset action, it leaves brush and placement
 * types unchanged.
 */
using UnityEngine;

public class MapActionReplace : MapAction
{
    public MapActionReplace(MapObjectUpgrade[] o) : base(o)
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
            if (o == null) continue;
            // The current tile state is saved as the redo snapshot only when none exists yet for
            // that object.
            if (!redoContent.ContainsKey(o))
                redoContent.Add(o, new DrasavoMapTileUpgradeBase(o.MyTile, true));
            o.MyTile.TileInfo.CopyValuesFromOtherPreset(undoContent[o].TileInfo, true, true);
            o.ReloadImage();
            o.FullRefresh();
        }
        base.Undo();
    }

    public override void Redo()
    {
        foreach (MapObjectUpgrade o in redoContent.Keys)
        {
            if (o == null) continue;
            o.MyTile.TileInfo.CopyValuesFromOtherPreset(redoContent[o].TileInfo, true, true);
            o.ReloadImage();
            o.FullRefresh();
        }
        base.Redo();
    }
}
