/*
 * Shows a preset as a sprite, scaled from the preset and from a global image-quality setting; it
 * also picks the light and visibility layer. For quality values 2, 1 and 0, the scale is
 * multiplied by 2, 4 and 8; any other value leaves it unchanged.
 */
using UnityEngine;

public class TileShapeSingleImage : ITileShape
{
    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Reuses an existing SpriteRenderer; only the material is set here, not the sprite.
        SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();

        if (spriteRenderer == null)
        {
            spriteRenderer = obj.AddComponent<SpriteRenderer>();
        }

        spriteRenderer.material = Resources.Load("Materials/SingleTile") as Material;

        // For example, a preset scale of (1,1,1) with imageQuality 1 becomes (4,4,4).
        obj.transform.localScale = preset.ScaleAsVector3;
        if (MapOptions.imageQuality == 2)
        {
            obj.transform.localScale *= 2;
        }
        if (MapOptions.imageQuality == 1)
        {
            obj.transform.localScale *= 4;
        }
        if (MapOptions.imageQuality == 0)
        {
            obj.transform.localScale *= 8;
        }
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Divides by the parent's x scale so the size stays the same under a scaled parent; this
        // needs a parent. For example, scale 2, parent x 4 and quality 2 give 2 / 4 × 2 = 1.
        obj.transform.localScale = preset.ScaleAsVector3 / obj.transform.parent.localScale.x;
        if (MapOptions.imageQuality == 2)
        {
            obj.transform.localScale *= 2;
        }
        if (MapOptions.imageQuality == 1)
        {
            obj.transform.localScale *= 4;
        }
        if (MapOptions.imageQuality == 0)
        {
            obj.transform.localScale *= 8;
        }
    }

    public void ClearShape(GameObject obj)
    {
        GameObject.Destroy(obj.GetComponent<SpriteRenderer>());
    }

    public void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset)
    {
        // The built-in "Light Source" and hidden tiles go to DMOnly before any blocking check.
        if (LoadedTiles.IsBuiltInAsset(preset) && preset.PresetName == "Light Source")
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
            return;
        }
        if (preset.Hidden)
        {
            obj.layer = LayerMask.NameToLayer("DMOnly");
            return;
        }
        obj.layer = LayerMask.NameToLayer(preset.Blocking.BlocksAnything ? "Default" : "NoShadow");
    }

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
    }
}
