/*
 * Previews a square map tile under the cursor, using a tiled sprite and shader properties. For a
 * preset that is not built in, SetTile first checks that its path resolves to library content
 * holding DrasavoTileMeta. It then picks a texture, either the metadata thumbnail or the tile's
 * first frame, and writes tint, hue, saturation, brightness, opacity, scale and aspect ratio into
 * the material. SetPosition snaps to cell centres at size 2.56, or to half-cell centres at 1.28
 * while Ctrl is held. SetPosition needs both the object and the renderer r, which is only set at
 * the end of a SetTile call that gets that far; otherwise the preview is dropped.
 */
using UnityEngine;

public class TileGhostTile : IGhostTile
{

    //Tile object
    private GameObject ghostTile;

    //Renderer of tile
    private SpriteRenderer r;

    //Preset in question
    private DrasavoTilePresetBase preset;

    public void ForgetTile()
    {
        MonoBehaviour.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
        {
            return;
        }

        // The `as GameObject` cast gives null if the loaded resource is not a GameObject.
        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/MapGhostTile"), tileHolder) as GameObject;
    }

    public void SetPosition(Vector2 position)
    {
        if (ghostTile != null && r != null)
        {
            if (InputManager.CtrlHeld)
            {
                ghostTile.transform.position = UIUtilities.MousePointToGridHalfCenter(position);
                // 1.28 is half of 2.56, so a half-cell placement is drawn at half a cell's size.
                r.size = new Vector2(1.28f, 1.28f);
                return;
            }
            ghostTile.transform.position = UIUtilities.MousePointToGridCenter(position);
            r.size = new Vector2(2.56f, 2.56f);
        }
        else
        {
            ForgetTile();
        }
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        //IF not external, check to see
        if (!LoadedTiles.IsBuiltInAsset(tilePreset))
        {
            // A missing file, or content that is not tile metadata, shows a two-second prompt and
            // returns before the preset or material is changed.
            ContentItem content = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath);

            if (content == null)
            {
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + (FilePathLocation.dataPath + tilePreset.TilePath), 2f);
                return;
            }
            else if
            (content.As<DrasavoTileMeta>() == null)
            {
                //Throw prompt and fail
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + (FilePathLocation.dataPath + tilePreset.TilePath), 2f);
                return;
            }
        }

        //Set preset
        preset = tilePreset;

        //Get tile based on name
        DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(tilePreset);

        //Set sprite based on quality (simple allowed unless it's too small)
        if (1f / tile.ThumbnailScale >= MapOptions.thumbnailPlacementThreshold)
        {
            //Set texture to base quality
            if (LoadedTiles.IsBuiltInAsset(tilePreset))
            {
                ghostTile.GetComponent<SpriteRenderer>().material.SetTexture("_TiledTex", tile.FirstFrame.GetTiledTexture());
            }
            else
            {
                // External content that passes the threshold uses its metadata thumbnail. For
                // example, ThumbnailScale 0.25 gives 1/0.25 = 4, which passes a threshold of 2.
                DrasavoTileMeta tileMeta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath).As<DrasavoTileMeta>();

                // Returning here leaves the preset field updated but r and the material properties
                // as the previous SetTile set them.
                if (tileMeta == null)
                {
                    return;
                }
                if(tileMeta.Thumbnail == null)
                {
                    return;
                }

                ghostTile.GetComponent<SpriteRenderer>().material.SetTexture("_TiledTex", tileMeta.Thumbnail.GetTiledTexture());
            }

            
        }

        //Set texture to thumbnail
        else
        {
            // Below the threshold, built-in and external tiles both use the first frame.
            ghostTile.GetComponent<SpriteRenderer>().material.SetTexture("_TiledTex", tile.FirstFrame.GetTiledTexture());
        }

        //Set properties
        r = ghostTile.GetComponent<SpriteRenderer>();
        // 2.56 matches the full-cell size that SetPosition uses when Ctrl is not held.
        r.drawMode = SpriteDrawMode.Tiled;
        r.tileMode = SpriteTileMode.Continuous;
        r.size = new Vector2(2.56f, 2.56f);
        r.material.SetColor("_TintColor", preset.Tint);
        // The alpha channel comes from the global placement opacity, not from the preset.
        r.material.SetColor("_HueColor", new Color(preset.Hue, preset.Saturation, preset.Brightness, MapPlacementOptions.tileOpacity));

        //Only tiled presets have scale
        if (preset is DrasavoTilePresetTileable)
        {
            r.material.SetVector(
                "_BaseScale",
                new Vector4(
                    1,
                    1,
                    ((DrasavoTilePresetTileable)preset).TileScale,
                    1
                    )
            );
        }
        else
        {
            // Presets that are not tileable get their scale from the texture width. For example,
            // width 400 with ImageQualityMultiplier 2 gives (100/400)/2 = 0.125.
            r.material.SetVector(
                "_BaseScale",
                new Vector4(
                    1,
                    1,
                    (100f / tile.FirstFrame.GetTiledTexture().width) / MapOptions.ImageQualityMultiplier,
                    1
                    )
            );
        }

        // The ratio is height over width, so a 512×256 texture gives 0.5.
        r.material.SetFloat("_TexRatio", (float)tile.FirstFrame.GetTiledTexture().height / (float)tile.FirstFrame.GetTiledTexture().width);
    }

    private void PlacementValuesChanged()
    {
        r = ghostTile.GetComponent<SpriteRenderer>();
    }

    public void Update(Vector2 mousePos)
    {
        if (r != null)
        {
            // The preview is hidden while the colour eyedropper is active.
            r.enabled = !ColourEyedropper.Eyedroppering;
        }
    }
}
