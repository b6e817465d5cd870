/*
 * Previews a tile brush. Initialize instances a brush mesh under the holder and hooks the
 * transparency setting. SetTile builds a world-space brush material from the preset's texture and
 * colour values, and SetPosition moves the mesh and sizes it to the brush width. The mesh and its
 * renderer are the shared state; ForgetTile destroys them.
 */
using UnityEngine;

public class BrushGhostTile : IGhostTile
{
    GameObject ghostTile;
    MeshRenderer ghostRenderer;

    public void SetPosition(Vector2 position)
    {
        // Each call activates the mesh and resets its scale to the current brush width, e.g. width
        // 3 gives (3, 3, 3).
        ghostTile.SetActive(true);
        ghostTile.transform.position = position;
        ghostTile.transform.localScale = Vector3.one * MapPlacementOptions.tileBrushWidth;
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
        Debug.Log("Setting brush tile: " + tilePreset);
        Texture2D tileTexture;

        // Non-built-in presets are checked first: a missing library entry, or one that is not tile
        // metadata, shows a prompt with the full path and leaves the current material unchanged.
        if (!LoadedTiles.IsBuiltInAsset(tilePreset))
        {
            ContentItem asset = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath);

            if (asset == null)
            {
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + FilePathLocation.dataPath + tilePreset.TilePath, 2);
                return;
            }

            DrasavoTileMeta meta = asset.As<DrasavoTileMeta>();

            if (meta == null)
            {
                PromptManager.TempPrompt("The following file doesn't seem to exist:\n" + FilePathLocation.dataPath + tilePreset.TilePath, 2);
                return;
            }
        }

        DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(tilePreset);
        Debug.Log("Tile: " + tile);

        if(LoadedTiles.IsBuiltInAsset(tilePreset))
        {
            tileTexture = tile.FirstFrame.GetTiledTexture();
        }
        else
        {
            // Library tiles use their metadata thumbnail when the inverse thumbnail scale reaches
            // the threshold, e.g. scale 0.25 gives 4, which passes a threshold of 2; otherwise the
            // first frame is used. A missing thumbnail returns without touching the material.
            if (1f / tile.ThumbnailScale >= MapOptions.thumbnailPlacementThreshold)
            {
                DrasavoTileMeta meta = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(tilePreset.TilePath).As<DrasavoTileMeta>();
                if (meta == null)
                    return;

                if (meta.Thumbnail == null)
                    return;

                tileTexture = meta.Thumbnail.GetTiledTexture();
            }
            else
            {
                tileTexture = tile.FirstFrame.GetTiledTexture();
            }     
        }       

        // A fresh brush material replaces the current one on every call, and reading material back
        // gives this renderer its own copy to set the shader values on.
        ghostTile.GetComponent<MeshRenderer>().material = Resources.Load("Materials/WorldSpaceBrush") as Material;
        Material mat = ghostTile.GetComponent<MeshRenderer>().material;

        mat.SetTexture("_TiledTex", tileTexture);
        mat.SetColor("_TintColor", tilePreset.Tint);
        mat.SetVector("_BaseScale", new Vector4(1, 1, (new DrasavoTilePresetTileable(tilePreset)).TileScale, 1));
        // Hue, saturation, brightness and opacity travel packed into the red, green, blue and
        // alpha channels of one colour.
        mat.SetColor("_HueColor", new Color(tilePreset.Hue, tilePreset.Saturation, tilePreset.Brightness, tilePreset.Opacity));
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGhostBrush"), tileHolder) as GameObject;

        ghostRenderer = ghostTile.GetComponent<MeshRenderer>();

        MapOptions.OnObjectTransparencyChanged += SetTransparency;
    }

    public void ForgetTile()
    {
        Debug.Log("Forgetting brush tile");
        GameObject.Destroy(ghostTile);
        ghostTile = null;
        ghostRenderer = null;
    }

    private void SetTransparency(float value)
    {
        // ForgetTile clears the renderer while this handler stays subscribed, so this check makes
        // later notifications do nothing.
        if (ghostRenderer != null)
        {
            ghostRenderer.material.color = new Color(1, 1, 1, value);
        }
    }

    public void Update(Vector2 mousePos)
    {
    }
}
