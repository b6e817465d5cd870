/*
 * Previews an isometric tile snapped to grid cell centres, using the IsoTile prefab. For a preset
 * that is not built in, SetTile first validates the content. It then takes the object texture, or
 * the first animation frame for animated tiles, and writes it with tint, hue, saturation,
 * brightness, global opacity and tile scale into the MeshRenderer material. SetTile needs
 * Initialize to have run first. Update does nothing.
 */
using UnityEngine;

public class TileIsoGhostTile : IGhostTile
{

    //Tile object
    private GameObject ghostTile;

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

        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/IsoTile"), tileHolder) as GameObject;
    }

    public void SetPosition(Vector2 position)
    {
        if (ghostTile != null)
        {
            ghostTile.transform.position = UIUtilities.MousePointToGridCenter(position);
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
            // A missing file, or content without tile metadata, shows a prompt and returns before
            // any material change.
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

        // tex is assigned in both branches below before it is used.
        Texture2D tex = null;

        //Get texture if animation or not
        if(tilePreset.Category != DrasavoTileUpgrade.TileCategory.Animated)
        {
            tex = tile.ObjectContent.GetTiledTexture();
        }
        else
        {
            // Animated tiles preview only their first frame, so at least one frame must exist.
            tex = tile.AnimationContent[0].GetTiledTexture();
        }

        Material m = ghostTile.GetComponent<MeshRenderer>().material;

        // The default sprite fills mainTexture; the shader reads the tile image from _TiledTex.
        m.mainTexture = Resources.Load("Sprites/DefaultSprite") as Texture2D;

        m.SetTexture("_TiledTex", tex);

        m.SetColor("_TintColor", tilePreset.Tint);

        // Opacity comes from the global placement setting rather than from the preset.
        m.SetColor("_HueColor", 
            new Color(
                tilePreset.Hue, 
                tilePreset.Saturation, 
                tilePreset.Brightness, 
                MapPlacementOptions.tileOpacity
                    
                ));

        // TileScale is taken from a tileable wrapper of the preset and passed in _BaseScale's z
        // component.
        m.SetVector(
            "_BaseScale", 
            new Vector4(
                1, 
                1, 
                new DrasavoTilePresetTileable(tilePreset, false).TileScale, 
                1
                )
        );
    }

    /// <summary>
    /// No per-frame work is needed for the isometric preview.
    /// </summary>
    public void Update(Vector2 mousePos) {

    }
}
