/*
 * Shows a preset as TextMeshPro text with the shared tile material, sized from the preset's scale.
 * SetLightBlocking sends hidden tiles to DMOnly and tiles with light to NoShadow; the rest go to
 * Default when they block something, and otherwise to NoShadow.
 */
using TMPro;
using UnityEngine;

public class TileShapeText : ITileShape
{
    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Reuses an existing TextMeshPro; the text content itself is not set here.
        TextMeshPro textMesh = obj.GetComponent<TextMeshPro>();

        if (textMesh == null)
        {
            textMesh = obj.AddComponent<TextMeshPro>();
        }

        textMesh.material = Resources.Load("Materials/SingleTile") as Material;

        obj.transform.localScale = preset.ScaleAsVector3;
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        // Divides by the parent's x scale so the size holds under a scaled parent; this needs a
        // parent. Scale 3 under a parent with x 1.5 gives 2.
        obj.transform.localScale = preset.ScaleAsVector3 / obj.transform.parent.localScale.x;
    }

    public void ClearShape(GameObject obj)
    {
        GameObject.Destroy(obj.GetComponent<TextMeshPro>());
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
                obj.layer = LayerMask.NameToLayer(preset.Blocking.BlocksAnything ? "Default" : "NoShadow");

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
