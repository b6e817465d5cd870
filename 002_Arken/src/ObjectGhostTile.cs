/*
 * Previews placing an object tile. SetTile loads the preset's thumbnail, first frame or current
 * animation frame into the ghost sprite, then subscribes to the randomisation, animation-frame,
 * Shift-release and hotkey events. UpdateValues turns the preset plus the random and added
 * placement values into the sprite's colour, scale and rotation. Update and ProcessHotkey change
 * the added rotation and scale from hotkeys and reapply them. The preset, ghost and thumbScale are
 * shared by all of these. Initialize must run before SetTile, and ForgetTile unsubscribes, resets
 * the placement additions and destroys the ghost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectGhostTile : IGhostTile
{
    private GameObject ghostTile;
    private DrasavoTilePresetBase preset;
    /// <summary>
    /// Divisor for the preset scale in UpdateValues: it is the metadata thumbnail scale when a
    /// thumbnail is shown, and 1 for full frames or images wider than 128 pixels.
    /// </summary>
    private float thumbScale;

    public void ForgetTile()
    {
        // Clearing the preset makes any later UpdateValues call return early.
        preset = null;
        MapPlacementOptions.OnRandomisationChanged -= UpdateValues;
        MapPlacementOptions.ResetAdditions();
        MapPlacementOptions.OnAnimationGhostFrameChanged -= UpdateTile;
        InputManager.OnShiftUp -= UpdateValues;
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        GameObject.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGhostTile"), tileHolder) as GameObject;
        ghostTile.GetComponent<Renderer>().material = Resources.Load("Materials/SingleTile") as Material;
    }

    public void Update(Vector2 mousePos)
    {
        if(InputManager.HotkeyHeldDown("Rotate placement"))
        {
            // The scroll wheel rotates 10 degrees per notch while the rotate key is held, and
            // scales by 1/20 per notch while the scale key is held; both can apply in the same
            // frame.
            MapPlacementOptions.AddRotation(Input.mouseScrollDelta.y * 10);
            UpdateValues();
        }

        if (InputManager.HotkeyHeldDown("Scale placement"))
        {
            MapPlacementOptions.AddScale(Input.mouseScrollDelta.y / 20);
            UpdateValues();
        }

        if(InputManager.HotkeyHeldDown("Rotate placement CW"))
        {
            // Held rotate keys turn at 90 degrees per second, negative for clockwise, and held
            // scale keys change the scale by 1 per second. Each branch reapplies the values at
            // once.
            MapPlacementOptions.AddRotation(-90 * Time.deltaTime);
            UpdateValues();
        }
        else if (InputManager.HotkeyHeldDown("Rotate placement CCW"))
        {
            MapPlacementOptions.AddRotation(90 * Time.deltaTime);
            UpdateValues();
        }

        if (InputManager.HotkeyHeldDown("Scale placement up"))
        {
            MapPlacementOptions.AddScale(Time.deltaTime);
            UpdateValues();
        }
        else if (InputManager.HotkeyHeldDown("Scale placement down"))
        {
            MapPlacementOptions.AddScale(-Time.deltaTime);
            UpdateValues();
        }
    }

    void ProcessHotkey(string hotkey)
    {
        // The 45-degree steps go through the same added rotation. The flip hotkeys change nothing
        // here and only trigger UpdateValues.
        if(hotkey == "Rotate placement CW 45")
        {
            MapPlacementOptions.AddRotation(-45);
            UpdateValues();
        }
        else if(hotkey == "Rotate placement CCW 45")
        {
            MapPlacementOptions.AddRotation(45);
            UpdateValues();
        }

        if(hotkey == "Manipulation: FlipH")
            UpdateValues();

        if (hotkey == "Manipulation: FlipV")
            UpdateValues();
        
    }

    public void SetPosition(Vector2 position)
    {
        // Snapping uses the custom grid snapping points; otherwise the raw point is used, with z
        // at 0.
        if (MapOptions.SnapToGrid)
            ghostTile.transform.position = UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);
        else
        {
            ghostTile.transform.position = position;
            ghostTile.transform.position = new Vector2(ghostTile.transform.position.x, ghostTile.transform.position.y);
        }
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        try
        {
            // Handlers are removed first, so an early return below leaves the ghost with none
            // subscribed.
            MapPlacementOptions.OnRandomisationChanged -= UpdateValues;
            MapPlacementOptions.OnAnimationGhostFrameChanged -= UpdateTile;
            InputManager.OnShiftUp -= UpdateValues;
            InputManager.OnHotkeyPressed -= ProcessHotkey;
            // The preset is stored before validation. After an early return it points at the new
            // preset while the sprite still shows the previous one.
            preset = tilePreset;
            DrasavoImage img = null;
            DrasavoTileUpgrade.TileCategory category;

            ContentItem item = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath);
            if(item == null)
            {
                // Missing library content or non-metadata content is reported with its full path
                // and stops setup.
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + FilePathLocation.dataPath + tilePreset.TilePath, 2);
                return;
            }
            DrasavoTileMeta meta = item.As<DrasavoTileMeta>();

            if (meta == null)
            {
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + FilePathLocation.dataPath + tilePreset.TilePath, 2);
                return;
            }

            if (meta.Thumbnail == null)
            {
                Debug.Log("No thumbnail");
                return;
            }

            // The thumbnail is used when the inverse thumbnail scale reaches the threshold, e.g.
            // scale 0.25 gives 4 and passes a threshold of 2. A scale of 0 gives infinity, takes
            // this branch, and is reset to 1 below. Otherwise the loaded tile's first frame is
            // used at scale 1.
            if (1f / meta.ThumbnailScale >= MapOptions.thumbnailPlacementThreshold)
            {
                img = meta.Thumbnail;
                category = meta.TileCategory;
                thumbScale = meta.ThumbnailScale;
            }
            else
            {
                DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(tilePreset);
                if (tile == null)
                {
                    PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + FilePathLocation.dataPath + tilePreset.TilePath, 2);
                    return;
                }

                img = tile.FirstFrame;
                category = tile.Category;
                thumbScale = 1;
            }

            SpriteRenderer renderer = ghostTile.GetComponent<SpriteRenderer>();
            // IsSubclassOf is false for the type itself, so this animated branch runs only when
            // the preset's runtime type is exactly DrasavoTilePresetBase, not a derived preset
            // type.
            if (category == DrasavoTileUpgrade.TileCategory.Animated && !preset.GetType().IsSubclassOf(typeof(DrasavoTilePresetBase)))
            {
                DrasavoTileUpgrade tileAnim = LoadedTiles.GetTileForPreset(preset);
                // A frame list holding just one null entry is reported as a bad animation import,
                // and nothing is shown.
                if (tileAnim.AnimationContent[0] == null && tileAnim.AnimationContent.Count == 1)
                {
                    PromptManager.TempPrompt("This file was incorrectly imported as an animation.\nPlease delete it and re-import", 0);
                    return;
                }
                // animationGhostFrame acts as a percentage of the frame list: with 12 frames, 50
                // gives floor(0.12 × 50) = 6, and 100 gives 12, clamped to 11.
                renderer.sprite = tileAnim.AnimationContent[Mathf.Clamp(Mathf.FloorToInt((tileAnim.AnimationContent.Count / 100f) * (MapPlacementOptions.animationGhostFrame)), 0, tileAnim.AnimationContent.Count - 1)].GetSprite();
                thumbScale = 1;
            }
            else
            {
                renderer.sprite = img.GetTiledSprite();
                if (thumbScale == 0)
                    thumbScale = 1;

                // Images wider than 128 pixels are drawn at scale 1 even when a thumbnail scale
                // was set.
                if (img.GetTexture().width > 128)
                    thumbScale = 1f;
            }
           renderer.drawMode = SpriteDrawMode.Simple;

            UpdateValues();

            // Subscribed only after a full successful setup; all handlers are removed at the
            // top, so repeat calls add each one only once.
            MapPlacementOptions.OnRandomisationChanged += UpdateValues;
            MapPlacementOptions.OnAnimationGhostFrameChanged += UpdateTile;
            InputManager.OnShiftUp += UpdateValues;
            InputManager.OnHotkeyPressed += ProcessHotkey;
        }
        catch(System.Exception e)
        {
            // Logs the preset, whether its file exists and its library entry, then rethrows so
            // that the caller still sees the failure.
            Debug.Log("Object ghost tile crash!");
            Debug.Log("Attempting to place object: " + tilePreset);
            Debug.Log("File exists? " + FilesManager.FileExistsRelative(tilePreset.TilePath));
            Debug.Log("Content item: " + DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath));
            Debug.Log("Stack trace: " + e.StackTrace);
            throw e;
        }
    }

    void UpdateTile()
    {
        // Runs when the ghost animation frame changes. It uses the preset's own category and the
        // same exact-type test as SetTile, and it leaves non-animated ghosts untouched.
        SpriteRenderer renderer = ghostTile.GetComponent<SpriteRenderer>();
        if (preset.Category == DrasavoTileUpgrade.TileCategory.Animated && !preset.GetType().IsSubclassOf(typeof(DrasavoTilePresetBase)))
        {
            DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(preset);
            renderer.sprite = tile.AnimationContent[Mathf.Clamp(Mathf.FloorToInt((tile.AnimationContent.Count / 100f) * (MapPlacementOptions.animationGhostFrame)),0,tile.AnimationContent.Count - 1)].GetSprite();
            thumbScale = 1;
            UpdateValues();
        }
    }

    void UpdateValues()
    {
        // Does nothing until both a preset and a ghost exist.
        if (preset == null || ghostTile == null)
            return;

        SpriteRenderer renderer = ghostTile.GetComponent<SpriteRenderer>();

        renderer.material.SetColor("_TintColor", preset.Tint);

        // While Shift is held or randomisation is on, the random hue, saturation, brightness,
        // scale and rotation values are added. Releasing Shift reruns this method through
        // OnShiftUp.
        if(InputManager.ShiftHeld || MapPlacementOptions.randomise)
        {
            // Opacity is capped at 0.9 in both branches, e.g. 1.0 becomes 0.9.
            ghostTile.GetComponent<SpriteRenderer>().material.SetColor("_HueColor", new Color(preset.Hue + MapPlacementOptions.randomHueValue,
            preset.Saturation + MapPlacementOptions.randomSaturationValue,
            preset.Brightness + MapPlacementOptions.randomBrightnessValue,
            Mathf.Min(preset.Opacity, 0.9f)));

            // Scale is the preset scale divided by thumbScale, times the random scale, times a
            // quality factor (2 for quality 2, 4 for 1, 8 for 0, otherwise 1), times the added
            // scale. For example, scale 1, thumbScale 0.5, random 1, quality 1 and added 1 give 8.
            renderer.transform.localScale = preset.ScaleAsVector3 / thumbScale * MapPlacementOptions.randomScaleValue;
            if(MapOptions.imageQuality == 2)
                renderer.transform.localScale *= 2;
            if (MapOptions.imageQuality == 1)
                renderer.transform.localScale *= 4;
            else if (MapOptions.imageQuality == 0)
                renderer.transform.localScale *= 8;

            renderer.transform.localScale *= MapPlacementOptions.addedScaleValue;

            // Rotation is set about z only: the preset rotation plus the random and added
            // rotation.
            renderer.transform.eulerAngles = new Vector3(0, 0, preset.Rotation + MapPlacementOptions.randomRotationValue + MapPlacementOptions.AddedRotationValue);
        }
        else
        {
            ghostTile.GetComponent<SpriteRenderer>().material.SetColor("_HueColor", new Color(preset.Hue,
            preset.Saturation,
            preset.Brightness,
            Mathf.Min(preset.Opacity, 0.9f)));

            // Same scale chain as above, without the random scale factor.
            renderer.transform.localScale = preset.ScaleAsVector3 / thumbScale;
            if (MapOptions.imageQuality == 2)
                renderer.transform.localScale *= 2;
            if (MapOptions.imageQuality == 1)
                renderer.transform.localScale *= 4;
            else if (MapOptions.imageQuality == 0)
                renderer.transform.localScale *= 8;

            renderer.transform.localScale *= MapPlacementOptions.addedScaleValue;

            renderer.transform.eulerAngles = new Vector3(0, 0, preset.Rotation + MapPlacementOptions.AddedRotationValue);
        }

    }
}
