/*
 * Shows a tileable preset's image as a repeating world-space texture, with scale, rotation, noise,
 * offset and chroma-key passed as shader values. SetImage stores the preset and renderer, loads a
 * lit or unlit world-space material with the tile's texture and fixes an unset tile scale. It also
 * adds a collider when allowed and subscribes once to the preset's offset event, which reruns
 * UpdatePositionOffset. The level methods call SetImage again to restore the material, since
 * AboveLevel can swap in a shadow material. OnRendererRemoved and ClearRenderer unsubscribe from
 * the event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles image display logic for Tiled Images
/// </summary>
public class TileRendererTileable : ITileRenderer
{
    private DrasavoTilePresetTileable myPreset;
    private Renderer myRenderer;
    /// <summary>
    /// Tracks whether the unlit material is loaded, so a swap happens only when the preset's
    /// IgnoreTimeOfDay flag differs from it.
    /// </summary>
    private bool ignoreTOD = false;
    /// <summary>
    /// Keeps SetImage, which the level methods call repeatedly, from adding UpdatePositionOffset to
    /// the preset's event more than once.
    /// </summary>
    private bool subscribed = false;

    public Renderer MyRenderer() => myRenderer;

    /// <summary>
    /// Update the properties of the image at runtime
    /// </summary>
    public void UpdateImageProperties()
    {
        if (myPreset.IgnoreTimeOfDay && !ignoreTOD)
        {
            // The texture is carried from the old material to the newly loaded one, and _TexRatio
            // is reset from it: a texture 512 wide and 256 high gives 0.5.
            Texture savedTexture = myRenderer.material.GetTexture("_TiledTex");
            myRenderer.material = (Resources.Load("Materials/WorldSpaceMaterialNoLight") as Material);
            myRenderer.material.SetTexture("_TiledTex", savedTexture);
            myRenderer.material.SetFloat("_TexRatio", (float)savedTexture.height / (float)savedTexture.width);
            ignoreTOD = true;
        }
        else if (ignoreTOD && !myPreset.IgnoreTimeOfDay)
        {
            Texture savedTexture = myRenderer.material.GetTexture("_TiledTex");
            myRenderer.material = (Resources.Load("Materials/WorldSpaceMaterial") as Material);
            myRenderer.material.SetTexture("_TiledTex", savedTexture);
            myRenderer.material.SetFloat("_TexRatio", (float)savedTexture.height / (float)savedTexture.width);
            ignoreTOD = false;
        }

        // Every call rewrites all shader values from the preset. Hidden content uses alpha 0.25
        // when MapOptions.hiddenContentTransparent is on; otherwise the preset's opacity is used.
        myRenderer.material.SetColor("_TintColor", myPreset.Tint);
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, (MapOptions.hiddenContentTransparent ? (myPreset.Hidden ? 0.25f : myPreset.Opacity) : myPreset.Opacity)));
        myRenderer.material.SetVector("_BaseScale", new Vector4(1, 1, myPreset.TileScale, 1));
        myRenderer.material.SetFloat("_Rotation", myPreset.TileRotation);
        myRenderer.material.SetFloat("_Noise", myPreset.Noise ? 1 : 0);
        myRenderer.material.SetFloat("_NoiseSeed", myPreset.NoiseSeed);
        myRenderer.material.SetFloat("_NoisePeriod", myPreset.NoiseScale);
        myRenderer.material.SetFloat("_NoiseAddition", myPreset.NoiseAddition);
        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
        myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
    }

    /// <summary>
    /// Called whenever the position offset changes to update it in the material
    /// </summary>
    private void UpdatePositionOffset()
    {
        // Skips materials without a _TiledTex slot, so the texture read below exists.
        if (!myRenderer.material.HasProperty("_TiledTex"))
            return;

        Texture t = myRenderer.material.GetTexture("_TiledTex");
        // A missing offset is stored on the preset as (0, 0) before use.
        if (myPreset.TileOffsetPosition == null)
        {
            myPreset.SetTileOffsetPosition(new SVector2(0, 0));
        }
        // Both axes are a percentage of the texture width times the image-quality multiplier: x =
        // 50 on a 200-pixel-wide texture with multiplier 1 gives 100.
        myRenderer.material.SetVector("_PositionOffset", new Vector4(myPreset.TileOffsetPosition.x * t.width / 100f * MapOptions.ImageQualityMultiplier, myPreset.TileOffsetPosition.y * t.width / 100f * MapOptions.ImageQualityMultiplier, 0, 0));
    }

    /// <summary>
    /// Assign the renderer with the preset components
    /// </summary>
    /// <param name="preset"></param>
    /// <param name="renderer"></param>
    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        myPreset = preset as DrasavoTilePresetTileable;
        myRenderer = renderer;
        DrasavoTileUpgrade myTile = LoadedTiles.GetTileForPreset(preset);
        if (myTile == null)
            return;       // If the image content is null from failed downloads, do nothing

        if (renderer is SpriteRenderer)
            ((SpriteRenderer)renderer).sprite = LoadedTiles.DefaultSprite.ObjectContent.GetTiledSprite();

        // An Object preset whose content is a list of images is switched to Animated, so the next
        // line takes its first frame.
        if (preset.Category == DrasavoTileUpgrade.TileCategory.Object && myTile.Content is List<DrasavoImage>)
            preset.SetCategoryExternal(DrasavoTileUpgrade.TileCategory.Animated);

        Texture2D t = preset.Category == DrasavoTileUpgrade.TileCategory.Animated ? myTile.AnimationContent[0].GetTiledTexture() : myTile.ObjectContent.GetTiledTexture();

        if (myPreset.IgnoreTimeOfDay)
        {
            myRenderer.material = Resources.Load("Materials/WorldSpaceMaterialNoLight") as Material;
            ignoreTOD = true;
        }
        else
        {
            myRenderer.material = Resources.Load("Materials/WorldSpaceMaterial") as Material;
            ignoreTOD = false;
        }

        Material mat = renderer.material;
        mat.SetTexture("_TiledTex", t);

        // ignoreTOD was just set to match, so this call writes only shader values without another
        // swap. UpdatePositionOffset needs the texture already placed above.
        UpdateImageProperties();
        UpdatePositionOffset();

        // A scale of 1 not yet adjusted becomes 100 over the texture width, then is divided by 8,
        // 4 or 2 for image quality 0, 1 or 2. A 400-pixel-wide texture gives 0.25, or 0.03125 at
        // quality 0. UpdateImageProperties already wrote the old scale, so _BaseScale is set again
        // below.
        if (myPreset.TileScale == 1 && !myPreset.ScaleAdjusted)
        {
            myPreset.SetTileScale(100f / t.width);               // Resize the inturnal scale of the images to match
            if (MapOptions.imageQuality == 0)
            {
                myPreset.SetTileScale(myPreset.TileScale / 8f);
            }
            else if (MapOptions.imageQuality == 1)
            {
                myPreset.SetTileScale(myPreset.TileScale / 4f);
            }
            else if (MapOptions.imageQuality == 2)
            {
                myPreset.SetTileScale(myPreset.TileScale / 2f);
            }
        }

        mat.SetVector("_BaseScale", new Vector4(1, 1, ((DrasavoTilePresetTileable)preset).TileScale, 1));
        mat.SetFloat("_Rotation", ((DrasavoTilePresetTileable)preset).TileRotation);
        mat.SetFloat("_TexRatio", (float)t.height / (float)t.width);

        // A collider is added only when none exists and the tile is unlocked or the user is an
        // admin.
        if (renderer.gameObject.GetComponent<Collider2D>() == false)
        {
            if (!preset.SuperLocked || AccountManager.AdminUser)
                renderer.gameObject.AddComponent<BoxCollider2D>();
        }

        if (!subscribed)
        {
            myPreset.OnUpdateTilePositionOffset += UpdatePositionOffset;
            subscribed = true;
        }
    }

    public void AboveLevel()
    {
        if (myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)      // If the tile is above and transparency is enabled, show the top level tiles        
        {
            myRenderer.enabled = true;
            SetImage(myPreset, myRenderer);
            // Alpha is fixed at 0.33 here, whatever the preset's opacity.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        }
        else if (!MapOptions.hideLevelShadows)         // Show a shadow for the level if allowed
        {
            myRenderer.enabled = true;
            // Replacing the material with the shadow one is why AtLevel and BelowLevel call
            // SetImage before showing the image again.
            myRenderer.material = Resources.Load("Materials/ObjectShadow") as Material;
            myRenderer.material.SetFloat("_ShadowStrength", MapOptions.upperLevelShadowStregth);
        }
        else           // Hide the level completely if no shadow and no transparency
        {
            myRenderer.enabled = false;
        }

        // Layer filter: content off the terrain layer hides when only terrain is shown, and
        // terrain-layer content hides when only the object layer is shown.
        if (!myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else if (myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }
    public void AtLevel()
    {
        myRenderer.enabled = true;
        SetImage(myPreset, myRenderer);               // Set image to be full colour in case it was changed due to past transparency

        if (!myPreset.OnTerrainLayer)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }
    public void BelowLevel()
    {
        if (MapOptions.hideLowerLevel)
            myRenderer.enabled = false;
        else
        {
            myRenderer.enabled = true;
            SetImage(myPreset, myRenderer);
            // After SetImage restores the material, lower levels lose 0.033 brightness when
            // MapOptions.darkenLowerLevel is on.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - (MapOptions.darkenLowerLevel ? 0.033f : 0), myPreset.Opacity));

            if (!myPreset.OnTerrainLayer)
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            else
                myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    public void OnRendererRemoved()
    {
        myPreset.OnUpdateTilePositionOffset -= UpdatePositionOffset;
    }

    public void ClearRenderer()
    {
        // The tile texture is destroyed only if the current material has a _TiledTex slot to read
        // it from.
        if (myRenderer.material.HasProperty("_TiledTex"))
            Object.Destroy(myRenderer.material.GetTexture("_TiledTex"));

        myPreset.OnUpdateTilePositionOffset -= UpdatePositionOffset;
    }

    public void HiddenUpdate(bool update)
    {
        // Returns when no renderer has been stored yet; the enabled flag is written only when it
        // changes.
        if (myRenderer == null)
            return;

        if (myRenderer.enabled != update)
            myRenderer.enabled = update;
    }

    public void UpdateCollider()
    {

    }
}
