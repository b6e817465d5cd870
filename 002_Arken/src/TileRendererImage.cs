/*
 * Draws one map tile from an image preset and keeps its Unity renderer, material and 2D colliders
 * in step with that preset. SetImage must run first: it stores the preset and renderer that the
 * other methods read, puts the tile's first frame on the renderer, applies shader properties
 * through UpdateImageProperties and then, depending on cached paths, lock state and collider mode,
 * calls UpdateCollider. UpdateCollider either fits a box to the texture or builds a trigger
 * polygon whose paths are shared with the tile, and two coroutines refine that polygon over later
 * frames. AboveLevel, AtLevel and BelowLevel choose material, tint and visibility from the tile's
 * level relative to the viewed level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DigitalRuby.AdvancedPolygonCollider;
using Collider2DOptimization;

public class TileRendererImage : ITileRenderer
{
    DrasavoTilePresetBase myPreset;
    Renderer myRenderer;

    /// <summary>
    /// Records whether UpdateImageProperties last put the no-light material on the renderer, so the
    /// material is swapped only when the preset's IgnoreTimeOfDay setting changes; SetImage resets
    /// it to false.
    /// </summary>
    bool ignoreTOD = false;

    public Renderer MyRenderer()
    {
        return myRenderer;
    }

    public void UpdateImageProperties()
    {
        // Nothing can be updated before SetImage has supplied a renderer.
        if (myRenderer == null)
        {
            return;
        }

        try
        {
            // A newly loaded material starts from the asset's own values, so all the shader
            // properties below are applied again after any swap.
            if (myPreset.IgnoreTimeOfDay && !ignoreTOD)
            {
                myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
                ignoreTOD = true;
            }
            else if (ignoreTOD && !myPreset.IgnoreTimeOfDay)
            {
                myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
                ignoreTOD = false;
            }

            myRenderer.material.SetColor("_TintColor", myPreset.Tint);
            // Alpha is 0.25 for a hidden preset while MapOptions.hiddenContentTransparent is on,
            // otherwise the preset's Opacity; e.g. Hidden with Opacity 1 gives 0.25, not hidden
            // with Opacity 0.8 gives 0.8. Hue, saturation and brightness travel in the colour's
            // RGB slots.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, MapOptions.hiddenContentTransparent ? (myPreset.Hidden) ? 0.25f : myPreset.Opacity : myPreset.Opacity));

            // The shader takes a float for this switch: 1 turns chroma keying on, 0 turns it off.
            myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
            myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
            myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
        }
        catch (System.Exception e)
        {
            // Logs context and rethrows, so the caller still sees the failure.
            Debug.Log("Error attempting to update image properties!");
            Debug.Log("Object: " + myPreset);
            Debug.Log("Renderer: " + myRenderer);
            Debug.Log("Material: " + myRenderer.material);

            throw e;
        }
    }

    float oldWidth = -1f;

    //Preset should be the same, but the image can be downloaded or cached and will need to be put directly in.
    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        try
        {
            // Preset and renderer are stored before the tile lookup, so they are kept even when no
            // tile is loaded and the method returns without touching the image.
            myPreset = preset;
            myRenderer = renderer;

            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(preset);

            if (tile == null)
            {
                return;
            }

            // Clearing the flag makes the next UpdateImageProperties load the no-light material if
            // this preset ignores time of day, instead of relying on state left by an earlier
            // preset.
            ignoreTOD = false;


            // A preset marked single-frame whose tile content is a list of images is recategorised
            // as Animated, which later makes UpdateCollider choose a box collider.
            if (preset.Category == DrasavoTileUpgrade.TileCategory.SingleFrame && tile.Content.GetType() == typeof(List<DrasavoImage>))
            {
                preset.SetCategoryExternal(DrasavoTileUpgrade.TileCategory.Animated);
            }
            if (renderer is SpriteRenderer)
            {
                // Tangible mode gets the tiled sprite; every other mode gets the plain sprite.
                if (preset.Blocking.ColliderMode == MapOptions.ColliderMode.Tangible)
                {
                    (renderer as SpriteRenderer).sprite = tile.FirstFrame.GetTiledSprite();
                }
                else
                {

                    (renderer as SpriteRenderer).sprite = tile.FirstFrame.GetSprite(true);
                }
            }
            else
            {
                
                // Renderers that are not sprite renderers show the first frame as the material's
                // main texture.
                renderer.material.mainTexture = tile.FirstFrame.GetTexture(true);
            }
            Material mat = renderer.material;

            // Runs after the image is set so the shader properties land on the material now in
            // use.
            UpdateImageProperties();

            // The first branch builds colliders only when the object has none, the preset is not
            // super-locked (or the user is an admin), and the tile has no cached paths or is in
            // mode 1. The second branch rebuilds for any tile with cached paths outside mode 1,
            // regardless of lock or existing colliders; in the polygon case that restores the
            // cached paths.
            if (renderer.gameObject.GetComponent<Collider2D>() == null &&
                (!preset.SuperLocked || AccountManager.AdminUser) &&
                (tile.NoOfPaths == 0 || preset.Blocking.ColliderMode == 1))
            {
                UpdateCollider();
            }
            else if (tile.NoOfPaths > 0 && preset.Blocking.ColliderMode != 1)
            {
                UpdateCollider();
            }
        }
        catch (System.Exception e)
        {
            // Logs renderer, material, preset and tile state, then rethrows.
            Debug.Log("Set image crash! " + e.Message);
            Debug.Log("My renderer: " + myRenderer);
            Debug.Log("My material: " + myRenderer.material);
            Debug.Log("My preset: " + myPreset);
            Debug.Log("Preset blocking: " + myPreset.Blocking);
            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(preset);
            Debug.Log("My tile: " + tile);
            Debug.Log("Tile first frame: " + tile.FirstFrame);
            Debug.Log("Tile first frame texture: " + tile.FirstFrame.GetTexture(true));
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
    }

    public void UpdateCollider()
    {
        if(myRenderer == null)
        {
            return;
        }

        try
        {
            // The snapshot is taken before anything is destroyed; Object.Destroy is deferred to
            // the end of the frame, so the old components stay visible to GetComponent calls for
            // the rest of this method.
            Collider2D[] previousColliders = myRenderer.GetComponents<Collider2D>();

            //clear collider setup information here.
            if (myRenderer.GetComponent<AdvancedPolygonCollider>() != null)
            {
                // Helper components that worked on the previous polygon are removed together with
                // the old colliders.
                GameObject.Destroy(myRenderer.GetComponent<AdvancedPolygonCollider>());
            }

            if (myRenderer.GetComponent<PolygonColliderOptimizer>() != null)
            {
                GameObject.Destroy(myRenderer.GetComponent<PolygonColliderOptimizer>());
            }

            //prolific collider addition is not good, so destroy old colliders here.
            for (int i = previousColliders.Length - 1; i >= 0; i--)
            {
                if (previousColliders[i] != null)
                {
                    GameObject.Destroy(previousColliders[i]);
                }
            }
            //Built in assets can never have path generation due to initial performance drain from continuous update creations of path colliders.
            if (myPreset.Category == DrasavoTileUpgrade.TileCategory.Animated || 
                LoadedTiles.IsBuiltInAsset(myPreset) || 
                myPreset.Blocking.ColliderMode == MapOptions.ColliderMode.Tangible ||
                !myPreset.Blocking.BlockingEnabled)
            {
                // A box is used for animated tiles, built-in assets, Tangible mode and presets
                // with blocking off. Its size is the texture's pixel size divided by 100, e.g. a
                // 256x128 texture gives a 2.56 by 1.28 box.
                BoxCollider2D newBox = myRenderer.gameObject.AddComponent<BoxCollider2D>();

                if(myRenderer is SpriteRenderer)
                {
                    newBox.size = new Vector2(((SpriteRenderer)myRenderer).sprite.texture.width, ((SpriteRenderer)myRenderer).sprite.texture.height) / 100f;
                }
                else
                {
                    newBox.size = new Vector2(myRenderer.material.mainTexture.width, myRenderer.material.mainTexture.height) / 100f;
                }
            }
            else
            {
                // All other cases get a trigger polygon, which reports overlaps instead of
                // physically blocking.
                PolygonCollider2D newPolygon = myRenderer.gameObject.AddComponent<PolygonCollider2D>();
                newPolygon.isTrigger = true;
                if (myPreset.Blocking.ColliderMode == 1)
                {
                    // Mode 1 shapes the polygon from the sprite's alpha one frame later, after the
                    // deferred destruction above has removed the previous AdvancedPolygonCollider.
                    RunCoroutine.instance.StartCoroutine(AlphaFriendlyColliderUpdate());
                }
                else if (myRenderer.gameObject.GetComponent<AdvancedPolygonCollider>() != null)
                {
                    GameObject.Destroy(myRenderer.gameObject.GetComponent<AdvancedPolygonCollider>());
                }

                if (myRenderer.gameObject.GetComponent<Rigidbody2D>() == null)
                {
                    // Ensures a Rigidbody2D on the object and makes it kinematic, so it is moved
                    // only by code and never by physics forces.
                    myRenderer.gameObject.AddComponent<Rigidbody2D>();
                }
                myRenderer.gameObject.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

                PolygonColliderOptimizer polyOptimize;

                // Optimizer tolerance is 0.06 in mode 1 and 0.20 otherwise; only the mode 0 branch
                // below passes it to the optimizer.
                double tolerance = (myPreset.Blocking.ColliderMode == 1) ? 0.06 : 0.20f;

                DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(myPreset);

                PolygonCollider2D tempCollider = newPolygon;
                if(tempCollider == null)
                {
                    tempCollider = myRenderer.gameObject.AddComponent<PolygonCollider2D>();
                    tempCollider.isTrigger = true;
                }

                // With no cached paths, or in mode 1, the tile's cache is filled from this
                // collider; otherwise the cached paths are written into the collider.
                if (tile.NoOfPaths == 0 || myPreset.Blocking.ColliderMode == 1)
                {
                    // Textures wider than 1024 pixels skip the optimizer, and the collider's
                    // current paths are copied into the tile unchanged.
                    if (tile.ObjectContent.GetTexture(true).width > 1024)
                    {
                        if (myRenderer.gameObject.GetComponent<PolygonCollider2D>() == null)
                        {
                            myRenderer.gameObject.AddComponent<PolygonCollider2D>();
                        }

                        for (int i = 0; i < tempCollider.pathCount; i++)
                        {
                            tile.SetPath(i, tempCollider.GetPath(i));
                        }
                    }
                    else if (myPreset.Blocking.ColliderMode == 0)
                    {
                        try
                        {
                            // Mode 0 adds the optimizer and starts FixColliders, which replaces
                            // the tile's paths with cleaned ones in a later frame; the copy below
                            // fills the cache in the meantime.
                            polyOptimize = myRenderer.gameObject.AddComponent<PolygonColliderOptimizer>();
                            polyOptimize.SetTolerance(tolerance);
                            RunCoroutine.instance.Begin(FixColliders(tile));
                        }
                        catch (System.StackOverflowException)
                        {
                            // If adding or configuring the optimizer overflows the stack, the
                            // optimizer is removed at once and the paths are cached without
                            // optimisation.
                            GameObject.DestroyImmediate(myRenderer.gameObject.GetComponent<PolygonColliderOptimizer>());
                        }
                        catch(System.Exception e)
                        {
                            throw e;
                        }

                        for (int i = 0; i < tempCollider.pathCount; i++)
                        {
                            tile.SetPath(i, tempCollider.GetPath(i));
                        }
                    }
                    else
                    {
                        if (myRenderer.gameObject.GetComponent<PolygonColliderOptimizer>() != null)
                        {
                            // Any other mode in this branch keeps no optimizer; it is removed
                            // immediately rather than at the end of the frame.
                            GameObject.DestroyImmediate(myRenderer.gameObject.GetComponent<PolygonColliderOptimizer>());
                        }
                    }
                }
                else
                {
                    // Cached paths are restored instead of regenerating the shape; pathCount is
                    // set first so the collider holds exactly the tile's paths and no extra ones.
                    tempCollider.pathCount = tile.NoOfPaths;
                    for (int i = 0; i < tile.NoOfPaths; i++)
                    {
                        tempCollider.SetPath(i, tile.GetPath(i));
                    }
                }
            }
        }
        catch(System.Exception e)
        {
            // Logs collider and preset state, then rethrows.
            Debug.Log("Collider update error!");
            Debug.Log("My Renderer: " + myRenderer);
            Debug.Log("Number of colliders: " + myRenderer.GetComponents<Collider2D>().Length);
            Debug.Log("My preset: " + myPreset);
            Debug.Log("My preset blocking: " + myPreset.Blocking);
            Debug.Log("My preset blocking enabled: " + myPreset.Blocking.BlockingEnabled);
            Debug.Log("My preset collider mode: " + myPreset.Blocking.ColliderMode);
            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(myPreset);
            Debug.Log("My tile: " + tile);
            Debug.Log("My collider temp: " + myRenderer.gameObject.GetComponent<Collider2D>());

            throw e;
        }
    }

    IEnumerator AlphaFriendlyColliderUpdate()
    {
        // Waiting one frame lets the deferred Destroy calls from UpdateCollider take effect; the
        // mode is checked again after the wait in case the preset changed.
        yield return null;

        if (myPreset.Blocking.ColliderMode == 1)
        {
            myRenderer.gameObject.AddComponent<AdvancedPolygonCollider>().AlphaTolerance = 50;
            // The generator is bound to the object's polygon collider and to the renderer cast as
            // a SpriteRenderer, which is null for other renderer types.
            myRenderer.gameObject.GetComponent<AdvancedPolygonCollider>().Initialize(myRenderer.gameObject.GetComponent<PolygonCollider2D>(), myRenderer as SpriteRenderer);
        }
    }

    IEnumerator FixColliders(DrasavoTileUpgrade u)
    {
        // Stops at once when the tile or renderer is missing.
        if(u == null || myRenderer == null)
        {
            yield break;
        }

        if(myRenderer.gameObject == null)
        {
            yield break;
        }

        yield return null;

        PolygonCollider2D p = myRenderer.gameObject.GetComponent<PolygonCollider2D>();

        if(p == null)
        {
            yield break;
        }

        // After one frame, a polygon left in an error state has its optimizer tolerance changed to
        // 0.10, and one more frame passes before the paths are read.
        if (p.errorState != ColliderErrorState2D.None && myRenderer.gameObject.GetComponent<PolygonColliderOptimizer>() != null)
        {
            myRenderer.gameObject.GetComponent<PolygonColliderOptimizer>().SetTolerance(0.10f);
        }

        yield return null;

        // Paths with two or fewer points enclose no area and are dropped. The loop runs from the
        // last path down, so kept paths come out reversed: paths A (5 points), B (2), C (4) become
        // C, A with pathCount 2.
        List<Vector2[]> newPaths = new List<Vector2[]>();
        for (int i = p.pathCount - 1; i >= 0; i--)
        {
            if (p.GetPath(i).Length > 2)
            {
                newPaths.Add(p.GetPath(i));
            }
        }

        p.pathCount = newPaths.Count;
        for (int a = 0; a < newPaths.Count; a++)
        {
            p.SetPath(a, newPaths[a]);
        }

        // The tile's cache is cleared and refilled from the cleaned polygon, replacing the paths
        // UpdateCollider copied in earlier.
        u.ClearPaths();

        for (int i = 0; i < p.pathCount; i++)
        {
            u.SetPath(i, p.GetPath(i));
        }
    }

    public void AboveLevel()
    {
        // Only a tile exactly one level above the viewed level, with upper-level transparency on,
        // is drawn with its own colours at alpha 0.33; otherwise it is drawn as a shadow or
        // hidden.
        if(myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)
        {
            myRenderer.enabled = true;

            if (myPreset.IgnoreTimeOfDay)
            {
                // Reading renderer.material gives a per-renderer copy whose name ends in "
                // (Instance)", so comparing names avoids reloading a material already in use.
                if(myRenderer.material.name != "SingleTileNoLight (Instance)")
                {
                    myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
                }
            }
            else
            {
                if(myRenderer.material.name != "SingleTile (Instance)")
                {
                    myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
                }
            }
            UpdateImageProperties();
            // Overrides the alpha UpdateImageProperties just set, e.g. Opacity 1 becomes 0.33.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));
        }
        else if (!MapOptions.hideLevelShadows)
        {
            myRenderer.enabled = true;
            if(myRenderer.material.name != "ObjectShadow (Instance)")
            {
                myRenderer.material = Resources.Load("Materials/ObjectShadow") as Material;
                // Shadow strength is written only when the shadow material is swapped in.
                myRenderer.material.SetFloat("_ShadowStrength", MapOptions.upperLevelShadowStregth);
            }
        }
        else
        {
            myRenderer.enabled = false;
        }

        // Chroma-key settings go to whichever material the branch above left in place, including
        // the shadow material and a disabled renderer's material.
        myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

        // Layer filters can only turn a visible renderer off here, never on: object-layer tiles
        // hide under onlyShowTerrain, terrain-layer tiles under onlyShowObjectLayer.
        if (!myPreset.OnTerrainLayer)
        {
            if (myRenderer.enabled)
            {
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            }
        }
        else
        {
            if (myRenderer.enabled)
            {
                myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
            }
        }
    }

    public void AtLevel()
    {
        // A tile on the viewed level is always drawn with the normal material and its preset
        // colours; only the layer filters at the end can hide it.
        myRenderer.enabled = true;
        if (myPreset.IgnoreTimeOfDay)
        {
            if(myRenderer.material.name != "SingleTileNoLight (Instance)")
            {
                myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            }
        }
        else
        {
            if(myRenderer.material.name != "SingleTile (Instance)")
            {
                myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            }
        }
        UpdateImageProperties();

        if (!myPreset.OnTerrainLayer)
        {
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        }
        else
        {
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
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
            if (myPreset.IgnoreTimeOfDay)
            {
                if(myRenderer.material.name != "SingleTileNoLight (Instance)")
                {
                    myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
                }
            }
            else
            {
                if(myRenderer.material.name != "SingleTile (Instance)")
                {
                    myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
                }
            }
            UpdateImageProperties();

            // With darkenLowerLevel on, brightness drops by 0.033, e.g. 0.5 becomes 0.467; alpha
            // is reset to the preset's Opacity, even for hidden content that UpdateImageProperties
            // set to 0.25.
            Color newHue = new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - ((MapOptions.darkenLowerLevel) ? 0.033f : 0f), myPreset.Opacity);
            myRenderer.material.SetColor("_HueColor", newHue);

            // Uses the same layer filtering as AboveLevel, turning a visible renderer off but
            // never back on.
            if (!myPreset.OnTerrainLayer)
            {
                if (myRenderer.enabled)
                {
                    myRenderer.enabled = !MapOptions.onlyShowTerrain;
                }
            }
            else
            {
                if (myRenderer.enabled)
                {
                    myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
                }
            }
        }
    }

    public void OnRendererRemoved()
    {
    }

    public void ClearRenderer()
    {
        // Destroys the sprite or texture shown by the renderer; the renderer and its GameObject
        // are kept.
        if (myRenderer is SpriteRenderer)
        {
            GameObject.Destroy((myRenderer as SpriteRenderer).sprite);
        }
        else
        {
            GameObject.Destroy(myRenderer.material.mainTexture);
        }
    }

    public void HiddenUpdate(bool update)
    {
        if (myRenderer == null)
        {
            return;
        }

        // Enabled is written only when it differs from the requested value; a missing renderer is
        // ignored.
        if(myRenderer.enabled != update)
        {            
            myRenderer.enabled = update;
        }
    }
}
