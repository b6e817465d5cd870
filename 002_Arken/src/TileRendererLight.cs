/*
 * Handles a light-source tile: it shows a fixed light sprite with no image loading, shader tuning
 * or collider shaping, and it is visible only on the viewed level and on the level below, unless
 * lower levels are hidden.
 */
using UnityEngine;

public class TileRendererLight : ITileRenderer
{
    DrasavoTilePresetBase myPreset;
    Renderer myRenderer;

    public Renderer MyRenderer()
    {
        return myRenderer;
    }

    public void UpdateImageProperties()
    {
    }

    //Preset should be the same, but the image can be downloaded or cached and will need to be put directly in.
    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        myPreset = preset;
        myRenderer = renderer;

        if (renderer is SpriteRenderer)
        {
            (renderer as SpriteRenderer).sprite = SpriteReference.instance.lightSourceSprite;
        }
        // A grey hue with alpha 0 is set for every renderer type, whether or not it is a sprite
        // renderer.
        renderer.material.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, 0));

        if (renderer.gameObject.GetComponent<Collider2D>() == null)
        {
            // A box collider is added only when the object has none and the preset is not
            // super-locked, unless the user is an admin.
            if (!preset.SuperLocked || AccountManager.AdminUser)
            {
                renderer.gameObject.AddComponent<BoxCollider2D>();
            }
        }
    }

    public void AboveLevel()
    {
        // Lights on the level above are always hidden.
        myRenderer.enabled = false;
    }

    public void AtLevel()
    {
        myRenderer.enabled = true;
    }

    public void BelowLevel()
    {
        if (MapOptions.hideLowerLevel)
        {
            myRenderer.enabled = false;
        }
        else
        {
            myRenderer.enabled = true;
        }
    }

    public void OnRendererRemoved()
    {
    }

    public void ClearRenderer()
    {
    }

    public void HiddenUpdate(bool update)
    {
        if (myRenderer == null)
        {
            return;
        }

        // Enabled is written only when it differs; a missing renderer is ignored.
        if (myRenderer.enabled != update)
        {
            myRenderer.enabled = update;
        }
    }

    public void UpdateCollider()
    {
    }
}
