/*
 * Shows a preset as a sprite sized by the preset's scale, placed first on TerrainTile.
 * SetLightBlocking then picks the layer with a fixed priority: Hidden goes to DMOnly, HasLight to
 * NoShadow, OnTerrainLayer to TerrainTile, and otherwise the blocking flag chooses Default or
 * NoShadow.
 */
using UnityEngine;

public class TileShapeSquareTileable : ITileShape
{
    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Adds a renderer without checking for one already there, and leaves the sprite unset.
        obj.AddComponent<SpriteRenderer>();

        obj.transform.localScale = preset.ScaleAsVector3;

        obj.layer = LayerMask.NameToLayer("TerrainTile");
    }

    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Unlike the single-image shape, it uses the preset scale as is, with no division by the
        // parent scale and no quality factor.
        obj.transform.localScale = preset.ScaleAsVector3;
    }

    public void ClearShape(GameObject obj)
    {
        GameObject.Destroy(obj.GetComponent<SpriteRenderer>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        if (preset.Hidden)
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
        }
        else
        {
            if (preset.HasLight)
            {
                obj.layer = LayerMask.NameToLayer("NoShadow");
            }
            else
            {
                if (preset.OnTerrainLayer)
                {
                    obj.layer = LayerMask.NameToLayer("TerrainTile");
                }
                else
                {
                    obj.layer = LayerMask.NameToLayer(preset.Blocking.BlocksAnything ? "Default" : "NoShadow");

                }
            }
        }
    }

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
    }
}
