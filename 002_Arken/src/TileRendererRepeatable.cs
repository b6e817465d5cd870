/*
 * Drives a renderer, cast to LineRenderer for its width and colour gradient, that shows a
 * repeatable preset's image either stretched along a line in local space or sampled in world
 * space. SetImage must run first. It stores the preset and renderer, loads a lit or unlit
 * material, places the tile's texture and sets its scale. Later UpdateImageProperties calls push
 * colour, chroma-key, scroll and fade values into that material. They also swap the material when
 * the time-of-day flag changes, and call SetImage again when the world-space flag changes.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles image display logic for Repeatable Images
/// </summary>
public class TileRendererRepeatable : ITileRenderer
{
    private DrasavoTilePresetRepeatable myPreset;
    private Renderer myRenderer;
    private bool isWorldSpace;               // Tracks whether the current image needs to be World Space or Local Space
    /// <summary>
    /// Mirrors whether the unlit material is loaded, so UpdateImageProperties swaps materials only
    /// when the preset's IgnoreTimeOfDay flag differs from it.
    /// </summary>
    private bool ignoreTOD = false;

    public Renderer MyRenderer() => myRenderer;

    /// <summary>
    /// Update the properties of the image at runtime
    /// </summary>
    public void UpdateImageProperties()
    {
        // Set when a material swap happened, so the texture scale is written again onto the
        // freshly loaded material.
        bool properitiesUpdated = false;

        if (myPreset.IgnoreTimeOfDay && !ignoreTOD)
        {
            // The texture is read from the old material before the swap and written back after it,
            // since the newly loaded material does not hold this tile's image.
            Texture savedTexture;
            if (isWorldSpace)
                savedTexture = myRenderer.material.GetTexture("_TiledTex");
            else
                savedTexture = myRenderer.material.mainTexture;

            // Reading renderer.material gives a per-renderer copy whose name ends in "
            // (Instance)", so comparing against that suffix skips reloading when the unlit
            // material is already in use.
            if (myRenderer.material.name != (!myPreset.WorldSpaceTexture ? "LineMaterialNoLight" : "WorldSpaceMaterialNoLight") + " (Instance)")
            {
                myRenderer.material = (Resources.Load("Materials/" + (!myPreset.WorldSpaceTexture ? "LineMaterialNoLight" : "WorldSpaceMaterialNoLight")) as Material);
                Debug.Log("Image properties updated");
            }

            ignoreTOD = true;

            if (isWorldSpace)
                myRenderer.material.SetTexture("_TiledTex", savedTexture);
            else
                myRenderer.material.mainTexture = savedTexture;

            properitiesUpdated = true;
        }
        else if (ignoreTOD && !myPreset.IgnoreTimeOfDay)
        {
            // Same swap in the other direction, back to the lit material, keeping the current
            // texture.
            Texture savedTexture;
            if (isWorldSpace)
                savedTexture = myRenderer.material.GetTexture("_TiledTex");
            else
                savedTexture = myRenderer.material.mainTexture;

            if (myRenderer.material.name != (!myPreset.WorldSpaceTexture ? "LineMaterial" : "WorldSpaceMaterial") + " (Instance)")
            {
                myRenderer.material = (Resources.Load("Materials/" + (!myPreset.WorldSpaceTexture ? "LineMaterial" : "WorldSpaceMaterial")) as Material);
                Debug.Log("Material changed!");
            }

            ignoreTOD = false;

            if (isWorldSpace)
                myRenderer.material.SetTexture("_TiledTex", savedTexture);
            else
                myRenderer.material.mainTexture = savedTexture;

            properitiesUpdated = true;
        }

        if (properitiesUpdated)
        {
            if (isWorldSpace)
            {
                Texture2D t = myRenderer.material.GetTexture("_TiledTex") as Texture2D;
                // A WorldTextureScale of 0 or 1 counts as unset. It becomes 500 divided by the
                // texture width, then is divided by 8, 4 or 2 for image quality 0, 1 or 2, and
                // other quality values keep it. A 1000-pixel-wide texture gives 0.5, and quality 1
                // makes it 0.125.
                if (myPreset.WorldTextureScale == 0 || myPreset.WorldTextureScale == 1)
                {
                    myPreset.SetWorldSpaceTextureScale(500f / t.width);
                    if (MapOptions.imageQuality == 0)
                    {
                        myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 8f);
                    }
                    else if (MapOptions.imageQuality == 1)
                    {
                        myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 4f);
                    }
                    else if (MapOptions.imageQuality == 2)
                    {
                        myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 2f);
                    }
                }
                myRenderer.material.SetVector("_BaseScale", new Vector4(1, 1, myPreset.WorldTextureScale, 1));
            }
            else
            {
                Texture2D t = myRenderer.material.mainTexture as Texture2D;
                // Repeats along the line by aspect ratio over line width: a texture 512 wide and
                // 256 high on a line with widthMultiplier 2 gives 256 / 512 / 2 = 0.25.
                myRenderer.material.mainTextureScale = new Vector2((float)t.height / (float)t.width / myRenderer.GetComponent<LineRenderer>().widthMultiplier, 1);
            }
        }

        // When the world-space choice changes, SetImage rebuilds the material and texture slot.
        // SetImage sets isWorldSpace before its own call of UpdateImageProperties, so that inner
        // call finds no mismatch and does not recurse.
        if (isWorldSpace != myPreset.WorldSpaceTexture)
        {
            isWorldSpace = myPreset.WorldSpaceTexture;
            SetImage(myPreset, myRenderer);
            myRenderer.material.color = myPreset.Tint;
        }
        myRenderer.material.SetColor("_TintColor", myPreset.Tint);
        // The hue colour's alpha is the opacity, except that hidden content drops to 0.25 when
        // MapOptions.hiddenContentTransparent is on.
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, (MapOptions.hiddenContentTransparent ? (myPreset.Hidden ? 0.25f : myPreset.Opacity) : myPreset.Opacity)));
        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
        myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
        // The scroll position moves the texture along the line's length through the x offset only.
        myRenderer.material.mainTextureOffset = new Vector2(myPreset.ScrollPosition, 0);

        // The gradient carries the fade. Unflipped, alpha rises from 0 at the start to 1 at
        // FadeStartPoint and stays there. Flipped, it holds 1 up to FadeStartPoint and falls to 0
        // at the end. With fading off, an empty Gradient is assigned.
        if (myPreset.FadeLineOut)
        {
            Gradient grad = new Gradient();
            if (myPreset.FadeLineDirectionFlipped)
                grad.alphaKeys = new GradientAlphaKey[]{
                    new GradientAlphaKey(1, 0),
                    new GradientAlphaKey(1, myPreset.FadeStartPoint),
                    new GradientAlphaKey(0, 1)
            };
            else
                grad.alphaKeys = new GradientAlphaKey[]{
                    new GradientAlphaKey(0, 0),
                    new GradientAlphaKey(1, myPreset.FadeStartPoint),
                    new GradientAlphaKey(1, 1)
            };
            ((LineRenderer)myRenderer).colorGradient = grad;
        }
        else
        {
            ((LineRenderer)myRenderer).colorGradient = new Gradient();
        }
    }

    /// <summary>
    /// Assign the renderer with the preset components
    /// </summary>
    /// <param name="preset"></param>
    /// <param name="renderer"></param>
    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        // The as cast leaves myPreset null for any other preset type. When no loaded tile exists,
        // the renderer and preset are still stored but the material is left as it was.
        myPreset = preset as DrasavoTilePresetRepeatable;
        myRenderer = renderer;
        DrasavoTileUpgrade myTile = LoadedTiles.GetTileForPreset(preset);
        if (myTile == null)
            return;       // If the image content is null from failed downloads, do nothing

        isWorldSpace = myPreset.WorldSpaceTexture;
        UnityEngine.Object.Destroy(myRenderer.material);            // Destroy the current material to prepare for a new one

        // ignoreTOD is set to match the material chosen here, so the UpdateImageProperties call
        // below does not swap it again.
        if (myPreset.IgnoreTimeOfDay)
        {
            myRenderer.material = Resources.Load("Materials/" + (!myPreset.WorldSpaceTexture ? "LineMaterialNoLight" : "WorldSpaceMaterialNoLight")) as Material;
            ignoreTOD = true;
        }
        else
        {
            myRenderer.material = Resources.Load("Materials/" + (!myPreset.WorldSpaceTexture ? "LineMaterial" : "WorldSpaceMaterial")) as Material;
            ignoreTOD = false;
        }

        // Animated tiles show only their first animation frame here.
        Texture2D t = preset.Category == DrasavoTileUpgrade.TileCategory.Animated ? myTile.AnimationContent[0].GetTiledTexture() : myTile.ObjectContent.GetTiledTexture();

        if (isWorldSpace)
            renderer.material.SetTexture("_TiledTex", t);
        else
            renderer.material.mainTexture = t;

        Material mat = renderer.material;

        // Because isWorldSpace and ignoreTOD already match the preset, this call writes only
        // colour, chroma-key, scroll and fade values; the scale is set below.
        UpdateImageProperties();

        // Same scale rule as in UpdateImageProperties; mat is the same instance as
        // myRenderer.material, since no swap happened in between.
        if (isWorldSpace)
        {
            if (myPreset.WorldTextureScale == 0 || myPreset.WorldTextureScale == 1)
            {
                myPreset.SetWorldSpaceTextureScale(500f / t.width);

                if (MapOptions.imageQuality == 0)
                {
                    myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 8f);
                }
                else if (MapOptions.imageQuality == 1)
                {
                    myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 4f);
                }
                else if (MapOptions.imageQuality == 2)
                {
                    myPreset.SetWorldSpaceTextureScale(myPreset.WorldTextureScale / 2f);
                }
            }
            mat.SetVector("_BaseScale", new Vector4(1, 1, ((DrasavoTilePresetRepeatable)preset).WorldTextureScale, 1));
        }
        else
        {
            mat.mainTextureScale = new Vector2((float)t.height / (float)t.width / myRenderer.GetComponent<LineRenderer>().widthMultiplier, 1);
        }
    }

    public void AboveLevel()
    {
        // Only content exactly one level above the current map level shows, and only with
        // upper-level transparency on. Its alpha is capped at 0.33, so an opacity of 0.5 shows at
        // 0.33 while 0.2 stays 0.2.
        if (MapOptions.upperLevelTransparency && myPreset.MapLevel == MapOptions.mapLevel + 1)
        {
            myRenderer.enabled = true;
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, Mathf.Min(0.33f, myPreset.Opacity)));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        }
        else
            myRenderer.enabled = false;

        // Layer filter applied after visibility: content off the terrain layer hides when only
        // terrain is shown, and terrain-layer content hides when only the object layer is shown.
        if (!myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else if (myPreset.OnTerrainLayer && myRenderer.enabled == true)
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }
    public void AtLevel()
    {
        myRenderer.enabled = true;
        // Restores the preset's full opacity and brightness, undoing the cap or darkening from the
        // other level methods.
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity));
        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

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
            // Lower levels keep their opacity but lose 0.033 brightness when
            // MapOptions.darkenLowerLevel is on.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - (MapOptions.darkenLowerLevel ? 0.033f : 0), myPreset.Opacity));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

            if (!myPreset.OnTerrainLayer)
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            else
                myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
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
        // Returns when SetImage has not yet stored a renderer; the enabled flag is written only
        // when it changes.
        if (myRenderer == null)
            return;

        if (myRenderer.enabled != update)
            myRenderer.enabled = update;
    }

    public void UpdateCollider()
    {

    }
}
