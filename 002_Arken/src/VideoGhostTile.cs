/*
 * Previews a video tile by showing its thumbnail sprite at a scale worked out from the thumbnail
 * and the preset. SetTile validates the content, applies the SingleTile material and the sprite,
 * and stores the computed scale in originalScale and thumbScale. It then subscribes UpdateValues
 * to randomisation changes and Shift release. UpdateValues recomputes colour, scale and rotation
 * from the preset plus the random and added placement values, and in its plain branch writes the
 * scale back into the preset. ForgetTile removes the handlers, calls ResetAdditions and destroys
 * the object. SetPosition does not check for null, so Initialize must run first.
 */
using UnityEngine;

public class VideoGhostTile : IGhostTile {

    //Tile object
    private GameObject ghostTile;

    //Preset in question
    private DrasavoTilePresetBase preset;

    /// <summary>
    /// Uniform scale set by SetTile, or set to 1 by UpdateTile for animation frames; UpdateValues
    /// divides by it or applies it directly.
    /// </summary>
    private float thumbScale;

    /// <summary>
    /// Scale computed in SetTile. UpdateValues multiplies it by the added scale and writes the
    /// result back into the preset.
    /// </summary>
    private Vector2 originalScale;

    public void ForgetTile()
    {
        //Reset preset
        preset = null;

        //Clear events
        MapPlacementOptions.OnRandomisationChanged -= UpdateValues;
        // Handlers are removed before the object is destroyed, so later events reach UpdateValues
        // only through its null guard.
        MapPlacementOptions.ResetAdditions();
        MapPlacementOptions.OnAnimationGhostFrameChanged -= UpdateTile;
        InputManager.OnShiftUp -= UpdateValues;

        MonoBehaviour.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if(ghostTile != null)
        {
            return;
        }
        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/MapGhostTile"), tileHolder) as GameObject;
        
        //Set material
        ghostTile.GetComponent<Renderer>().material = Resources.Load("Materials/SingleTile") as Material;
    }

    public void Update(Vector2 mousePos)
    {

    }

    public void SetPosition(Vector2 position)
    {
        if (MapOptions.SnapToGrid)
        {
            ghostTile.transform.position = UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);
        }
        else
        {
            ghostTile.transform.position = position;
        }

        // Rebuilding from x and y sets z to zero, keeping the preview on the map plane.
        ghostTile.transform.position = new Vector2(ghostTile.transform.position.x, ghostTile.transform.position.y);
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        //IF not external, check to see
        if (!LoadedTiles.IsBuiltInAsset(tilePreset))
        {
            // A failed check returns before the old handlers are removed or the preset changes.
            ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath);

            if (content == null)
            {
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + (FilePathLocation.dataPath + tilePreset.TilePath), 2f);
                return;
            }
            else if
            (content.As<DrasavoTileMeta>() == null)
            {

                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + (FilePathLocation.dataPath + tilePreset.TilePath), 2f);
                return;
            }
        }

        //Reup the percentages
        MapPlacementOptions.OnRandomisationChanged -= UpdateValues;
        InputManager.OnShiftUp -= UpdateValues;

        //Set preset
        preset = tilePreset;

        //Get tile
        ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath);

        // A second lookup of the same path; if it is null, a short prompt ends SetTile after the
        // handlers were already removed.
        if (i == null)
        {
            PromptManager.TempPrompt("This file appears to be missing!", 1);
            return;
        }

        DrasavoTileMeta tileMeta = i.As<DrasavoTileMeta>();

        //Get renderer
        SpriteRenderer r = ghostTile.GetComponent<SpriteRenderer>();

        ghostTile.GetComponent<Renderer>().material = Resources.Load("Materials/SingleTile") as Material;

        try
        {
            //Set texture to base quality
            if(tileMeta.Thumbnail == null)
            {
                PromptManager.TempPrompt("This video doesn't seem to have a thumbnail!\nTry importing it again", 1f);
                return;
            }

            if(tileMeta.Thumbnail.GetSprite() == null)
            {
                PromptManager.TempPrompt("This video doesn't seem to have a thumbnail!\nTry importing it again", 1f);
                return;
            }

            r.sprite = tileMeta.Thumbnail.GetSprite();

            r.drawMode = SpriteDrawMode.Simple;

            Debug.Log("Thumbnail scale: " + tileMeta.ThumbnailScale);

            // A ThumbnailScale of 0.25 gives 1/0.25 × 5.12 = 20.48 per axis; a ThumbnailScale of 0
            // counts as 1, giving 5.12 and avoiding a division by zero.
            Vector3 sv = new Vector3(1, 1, 1) * ((tileMeta.ThumbnailScale == 0f) ? 1f : (1f / tileMeta.ThumbnailScale)) * 5.12f; //Multiply by ... because ghost tile

            //Multiply by scale if not 100%
            if (tilePreset.Scale.x != 1f)
            {
                // Scale.x is read as a percentage: 50 halves sv, while a value of exactly 1 leaves
                // sv unchanged.
                sv *= tilePreset.Scale.x / 100f;
            }

            r.transform.localScale = sv;

            originalScale = sv;

            // UpdateValues reads thumbScale later as the base uniform scale.
            thumbScale = sv.x;

            Debug.Log("Video tile set: " + tileMeta.Thumbnail.GetSprite());
            Debug.Log("Thumbnail scale: " + thumbScale);

            //Hook up events
            MapPlacementOptions.OnRandomisationChanged += UpdateValues;
            // Handlers are attached only after the thumbnail checks succeed; the removal earlier
            // in SetTile keeps each one attached once across repeated selections.
            InputManager.OnShiftUp += UpdateValues;
        }
        catch(System.Exception e)
        {
            // An exception ends SetTile before the handlers are attached, and the state is logged
            // for diagnosis.
            Debug.Log("Video ghost tile error!  " + e.Message);
            Debug.Log("Tile: " + tileMeta);
            Debug.Log("Renderer: " + r);
            Debug.Log("Material: " + ghostTile.GetComponent<Renderer>().material);
            Debug.Log("Thumbnail: " + tileMeta.Thumbnail);
            Debug.Log("Thumbnail sprite: " + tileMeta.Thumbnail.GetSprite());
            Debug.Log("Stack trace: " + e.StackTrace);
        }
    }

    private void UpdateTile()
    {
        //Get renderer
        SpriteRenderer r = ghostTile.GetComponent<SpriteRenderer>();

        // Because preset is typed DrasavoTilePresetBase, the IsSubclassOf test is false only when
        // its runtime type is exactly that base class, so derived preset types never take this
        // branch.
        if (preset.Category == DrasavoTileUpgrade.TileCategory.Animated && !(preset.GetType().IsSubclassOf(typeof(DrasavoTilePresetBase))))
        {
            DrasavoTileUpgrade t = LoadedTiles.GetTileForPreset(preset);

            // animationGhostFrame acts as a percentage of the frame count. With 10 frames and 45,
            // floor(0.1 × 45) = 4; with 100, index 10 is clamped to 9.
            r.sprite = t.AnimationContent[Mathf.Clamp(Mathf.FloorToInt(t.AnimationContent.Count / 100f * MapPlacementOptions.animationGhostFrame), 0, t.AnimationContent.Count - 1)].GetSprite();

            // Frame sprites carry no thumbnail scaling, so the base scale becomes 1.
            thumbScale = 1;

            UpdateValues();
        }
    }

    private void UpdateValues()
    {
        //Do nothing if invalid
        if (preset == null || ghostTile == null)
        {
            // Guards against events that arrive after ForgetTile or before a preset is set.
            return;
        }

        SpriteRenderer r = ghostTile.GetComponent<SpriteRenderer>();
        r.material.SetColor("_TintColor", preset.Tint);

        //Check for additional randomisation
        if (InputManager.ShiftHeld || MapPlacementOptions.randomise)
        {
            //Set colour and alpha properly
            ghostTile.GetComponent<SpriteRenderer>().material.SetColor("_HueColor", new Color(
                preset.Hue + MapPlacementOptions.randomHueValue,
                preset.Saturation + MapPlacementOptions.randomSaturationValue,
                preset.Brightness + MapPlacementOptions.randomBrightnessValue,
                Mathf.Min(preset.Opacity, 0.9f)
            ));

            // The randomised path divides the preset scale by thumbScale and multiplies it by the
            // random scale factor.
            r.transform.localScale = (preset.ScaleAsVector3 / thumbScale ) * MapPlacementOptions.randomScaleValue;

            //Dividng by ... because ghost tile
            if (MapOptions.imageQuality == 2)
                r.transform.localScale *= 2;

            // The quality multipliers are 2 → ×2, 1 → ×4, 0 → ×8, and any other value → ×1. For
            // example, thumbScale 20.48 at quality 1 with added scale 1 gives 81.92.
            if (MapOptions.imageQuality == 1)
            {
                r.transform.localScale *= 4;
            }
            else if (MapOptions.imageQuality == 0)
            {
                r.transform.localScale *= 8;
            }

            r.transform.localScale *= MapPlacementOptions.addedScaleValue;

            // Rotation sums the preset, random and added values about the z axis.
            r.transform.eulerAngles = new Vector3(0, 0, preset.Rotation + MapPlacementOptions.randomRotationValue + MapPlacementOptions.AddedRotationValue);
        }

        //No additional randomisation
        else
        {
            //Set colour and alpha properly
            ghostTile.GetComponent<SpriteRenderer>().material.SetColor("_HueColor", new Color(
                preset.Hue,
                preset.Saturation,
                preset.Brightness,
                Mathf.Min(preset.Opacity, 0.9f)
            ));

            // Without randomisation the stored thumbnail scale is used, not the preset's own
            // scale.
            Vector3 sv = new Vector3(thumbScale, thumbScale, thumbScale);

            r.transform.localScale = sv;

            //Dividng by ... because ghost tile
            if (MapOptions.imageQuality == 2)
                r.transform.localScale *= 2;

            if (MapOptions.imageQuality == 1)
            {
                r.transform.localScale *= 4;
            }
            else if (MapOptions.imageQuality == 0)
            {
                r.transform.localScale *= 8;
            }

            r.transform.localScale *= MapPlacementOptions.addedScaleValue;

            // The preset's scale is overwritten with originalScale × addedScaleValue. For example,
            // 20.48 × 1.5 = 30.72, so whatever is placed from this preset carries the added scale.
            preset.SetScale(new SVector2(originalScale.x * MapPlacementOptions.addedScaleValue, originalScale.y * MapPlacementOptions.addedScaleValue));

            r.transform.eulerAngles = new Vector3(0, 0, preset.Rotation + MapPlacementOptions.AddedRotationValue);
        }
    }
}
