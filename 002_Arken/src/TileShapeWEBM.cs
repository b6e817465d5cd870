/*
 * Plays a video on a map object with Unity's VideoPlayer, which overrides the material of a
 * SpriteRenderer that holds a default sprite as its drawing surface. No clip or URL is set here.
 * Layers follow the video shape's rules: Hidden goes to DMOnly, OnTerrainLayer to TerrainTile, and
 * otherwise the blocking flag chooses Default or NoShadow.
 */
using UnityEngine;
using UnityEngine.Video;

public class TileShapeWEBM : ITileShape
{
    public void SetShape(GameObject obj, DrasavoTilePresetBase preset)
    {
        var spriteRenderer = obj.AddComponent<SpriteRenderer>();
        spriteRenderer.material = Resources.Load("Materials/SingleTile") as Material;
        // A sprite must exist so the renderer has a rectangle for the video material to cover.
        spriteRenderer.sprite = UIUtilities.CreateFullRectSpriteFromTexture(Resources.Load("Sprites/DefaultSprite") as Texture2D);

        VideoPlayer player = obj.AddComponent<VideoPlayer>();
        player.SetDirectAudioMute(0, true); //set audio muted
        player.renderMode = VideoRenderMode.MaterialOverride;
        // In MaterialOverride mode, frames are written into this renderer's material rather than
        // into a render texture.
        player.targetMaterialRenderer = spriteRenderer;

        Debug.Log("WEBM Shape set");
    }

    public void ChangeShape(GameObject obj, params object[] shapeData)
    {
    }

    public void RefreshShape(GameObject obj, DrasavoTilePresetBase preset)
    {

    }

    public void ClearShape(GameObject obj)
    {
        // Removes only the SpriteRenderer; the VideoPlayer component stays on the object.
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

    public void Deleted(GameObject o)
    {
        o.layer = LayerMask.NameToLayer("Deleting");
    }

    public void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement)
    {
    }
}
