/*
 * Previews a wall as a short vertical LineRenderer segment at the cursor. SetTile turns the given
 * preset into a DrasavoTilePresetRepeatable, validates it and rebuilds the preview if parts are
 * missing. It then picks the world-space or line material and a texture, stores the texture size,
 * and sets tint and hue. SetPosition reapplies the line width and calls
 * SetCorrectTextureProperties on every move. That method depends on isWorldSpace, texWidth,
 * texHeight and myPreset, all stored by SetTile.
 */
using UnityEngine;

public class WallGhostTile : IGhostTile {

    //Tile object
    private GameObject ghostTile;

    //Line renderer of ghost object
    private LineRenderer ghostLine;

    //Preset to reference
    private DrasavoTilePresetRepeatable myPreset;

    //Whether or not this wall is using a world space texture
    private bool isWorldSpace;

    /// <summary>
    /// Pixel size of the texture last chosen in SetTile, used to derive tiling scales.
    /// </summary>
    private float texWidth;
    private float texHeight;

    public void ForgetTile()
    {
        MonoBehaviour.Destroy(ghostTile);
        ghostTile = null;
        // Clearing ghostLine makes SetPosition return early until the preview is initialised
        // again.
        ghostLine = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
        {
            return;
        }
        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/MapGhostWall"), tileHolder) as GameObject;
        // The LineRenderer is cached from the prefab for all later positioning and material
        // changes.
        ghostLine = ghostTile.GetComponent<LineRenderer>();
    }

    public void SetPosition(Vector2 position)
    {
        if (ghostLine == null) return;

        ghostLine.widthMultiplier = MapPlacementOptions.lineWidth;

        // Reapplied on each move so that a width change in the options updates the non-world-space
        // tiling, which divides by the width multiplier.
        SetCorrectTextureProperties(myPreset);

        if (MapOptions.SnapToGrid)
        {
            position = UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);

            // The segment is centred on the position and spans lineWidth vertically; width 0.5 at
            // (2,3) gives (2,2.75) to (2,3.25). Both branches set the same endpoints and differ
            // only in snapping.
            ghostLine.SetPosition(0, position - (Vector2.up * MapPlacementOptions.lineWidth / 2));
            ghostLine.SetPosition(1, position + (Vector2.up * MapPlacementOptions.lineWidth / 2));
        }
        else
        {
            ghostLine.SetPosition(0, position - (Vector2.up * MapPlacementOptions.lineWidth / 2));
            ghostLine.SetPosition(1, position + (Vector2.up * MapPlacementOptions.lineWidth / 2));
        }
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        if(tilePreset == null)
        {
            PromptManager.AlertPrompt("Something went wrong selecting this map content");
            return;
        }
        // Wrapping here lets the later cast to DrasavoTilePresetRepeatable succeed for any
        // incoming preset type.
        tilePreset = new DrasavoTilePresetRepeatable(tilePreset, false);

        //IF not external, check to see
        if (!LoadedTiles.IsBuiltInAsset(tilePreset))
        {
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

        //Get tile based on name
        DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(tilePreset);

        

        // Unlike the other previews, a tile that fails to load is caught here with an alert.
        if (tile == null)
        {
            PromptManager.AlertPrompt("This tile failed to load");
            return;
        }

        DrasavoTilePresetRepeatable preset = tilePreset as DrasavoTilePresetRepeatable;

        // Whether the texture is world-space comes from the global line option, not from the
        // incoming preset.
        preset.SetWorldSpaceTexture(MapPlacementOptions.lineWorldspaceTex);

        //If ghost line is misplaced then reinit
        if (ghostLine == null || ghostTile == null)
        {
            MonoBehaviour.Destroy(ghostLine);
            MonoBehaviour.Destroy(ghostTile);
            // The holder is found by the "MapTileHolder" tag, so an object with that tag must
            // exist.
            Initialize(GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        }

        //Set material to worldspace if unscaled
        ghostLine.material = Resources.Load("Materials/" + (preset.WorldSpaceTexture ? "WorldSpaceMaterial" : "LineMaterial")) as Material;

        //Set widith
        ghostLine.widthMultiplier = MapPlacementOptions.lineWidth;

        //Set texture depending on thumbnail scale

        Texture2D texture;

        //Only use base quality if built in or above a certain threshold

        if (LoadedTiles.IsBuiltInAsset(tilePreset))
        {
            // Built-in tiles use their first frame. External tiles use the metadata thumbnail when
            // 1/ThumbnailScale meets the threshold (0.5 gives 2), and the first frame otherwise.
            texture = tile.FirstFrame.GetTiledTexture();
        }
        else if (1f / tile.ThumbnailScale >= MapOptions.thumbnailPlacementThreshold)
        {
            texture = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath).As<DrasavoTileMeta>().Thumbnail.GetTiledTexture();
        }
        else
        {
            texture = tile.FirstFrame.GetTiledTexture();
        }

        // These sizes feed both tiling formulas in SetCorrectTextureProperties.
        texWidth = texture.width;
        texHeight = texture.height;

        //Set color and alpha
        ghostLine.material.color = new Color(1, 1, 1, 0.33f);
        ghostLine.material.SetColor("_TintColor",preset.Tint);
        // Alpha is half the global opacity, so 0.8 becomes 0.4.
        ghostLine.material.SetColor("_HueColor", new
            Color(
                preset.Hue,
                preset.Saturation,
                preset.Brightness,
                MapPlacementOptions.tileOpacity / 2
                )
            );

        //Wall uses object unscaled
        isWorldSpace = preset.WorldSpaceTexture;

        // World-space materials read _TiledTex; the line material tiles mainTexture through
        // mainTextureScale.
        if (isWorldSpace)
        {
            ghostLine.material.SetTexture("_TiledTex", texture);
        }
        else
        {
            ghostLine.material.mainTexture = texture;
        }

        //Replace to reference later
        myPreset = preset;

        // Called after myPreset is set, since SetPosition reuses the same preset on later moves.
        SetCorrectTextureProperties(myPreset);
    }

    //Change texture properties depending on worldspace
    private void SetCorrectTextureProperties(DrasavoTilePresetRepeatable rPreset)
    {
        if (isWorldSpace)
        {
            //Set default
            if(rPreset.WorldTextureScale == 0 || rPreset.WorldTextureScale == 1)
            {
                // A scale of 0 or 1 counts as unset and is replaced by 500/texWidth, then divided
                // by the quality factor. For example, 1000 px at quality 1 gives 0.5/4 = 0.125. A
                // scale already set to another value is kept.
                rPreset.SetWorldSpaceTextureScale(500f / texWidth);

                //Divide by quality multiplier
                if (MapOptions.imageQuality == 0)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 8);
                }
                else if (MapOptions.imageQuality == 1)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 4);
                }
                else if (MapOptions.imageQuality == 2)
                {
                    rPreset.SetWorldSpaceTextureScale(rPreset.WorldTextureScale / 2);
                }
            }



            // The world texture scale is passed in the z component of _BaseScale.
            ghostLine.material.SetVector(
                "_BaseScale",
                new Vector4(
                    1,
                    1,
                    rPreset.WorldTextureScale,
                    1
                    )
            );
        }
        else
        {
            // Horizontal tiling is (height/width)/width multiplier, so a 512×256 texture at width
            // 0.5 gives 0.5/0.5 = 1.
            ghostLine.material.mainTextureScale = new Vector2(((texHeight / texWidth) / ghostLine.widthMultiplier), 1f);
        }
    }

    /// <summary>
    /// No per-frame work is needed for the wall preview.
    /// </summary>
    public void Update(Vector2 mousePos)
    {

    }
}
