/*
 * Previews a hex tile snapped to grid cell centres. For a preset that is not built in, SetTile
 * first checks that its path resolves to tile metadata. It then configures the HexTile prefab's
 * MeshRenderer material with the tile thumbnail, tint, hue, saturation, brightness, global opacity
 * and a tile scale. No renderer is cached and Update does nothing. SetTile needs Initialize to
 * have run, because it reads the renderer from the object.
 */
using UnityEngine;

public class TileHexGhostTile : IGhostTile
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

        ghostTile = MonoBehaviour.Instantiate(Resources.Load("Prefabs/Map/HexTile"), tileHolder) as GameObject;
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
            // Failure shows a two-second prompt and returns before the material is touched.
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

        //Get texture if animation or not
        if(tilePreset.Category != DrasavoTileUpgrade.TileCategory.Animated)
        {
            tile.ObjectContent.GetTiledTexture();
        }
        else
        {
            tile.AnimationContent[0].GetTiledTexture();
        }

        // m is the renderer's material, so every later property set through m lands on the same
        // material the thumbnail is written to.
        Material m = ghostTile.GetComponent<MeshRenderer>().material;

        // mainTexture gets a default sprite, while the tile image itself goes into _TiledTex.
        m.mainTexture = Resources.Load("Sprites/DefaultSprite") as Texture2D;

        // The thumbnail is always used here, with no quality threshold as in the square tile.
        ghostTile.GetComponent<MeshRenderer>().material.SetTexture("_TiledTex", tile.Thumbnail.GetTiledTexture());

        m.SetColor("_TintColor", tilePreset.Tint);

        m.SetColor("_HueColor", 
            new Color(
                tilePreset.Hue, 
                tilePreset.Saturation, 
                tilePreset.Brightness, 
                MapPlacementOptions.tileOpacity
                    
                ));

        // Wrapping the preset in a new DrasavoTilePresetTileable gives a TileScale for any preset
        // type, and that scale is passed in the z component of _BaseScale.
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
    /// No per-frame work: the hex preview does not react to the eyedropper.
    /// </summary>
    public void Update(Vector2 mousePos) {

    }
}
