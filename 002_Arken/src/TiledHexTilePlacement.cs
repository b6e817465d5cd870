/*
 * Paints hex tiles by dragging. StartPlacement resets the preset's position, scale and rotation
 * and opens an empty set of cells. Placing drops a preview hex into each new grid cell the cursor
 * enters. EndPlacement merges all painted cells into one tileable map object centred on their
 * middle point, records it for undo and destroys the previews. Forget destroys the previews
 * without creating anything and nulls the dictionary, so Placing and EndPlacement return early
 * until StartPlacement runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TiledHexTilePlacement : IPlacementTool
{
    /// <summary>
    /// Keys are cell centres floored to two decimals, so a cell the cursor re-enters maps to the
    /// key it already has and is not painted twice.
    /// </summary>
    Dictionary<Vector2, GameObject> placedTiles;

    /// <summary>
    /// Looked up once per stroke in StartPlacement, then used by Placing to get the preview
    /// texture.
    /// </summary>
    DrasavoTileUpgrade tile;
    bool placing;

    float pitch = 1f, volume = 1f;

    public void Update(Vector2 mousePos) { }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // These setters act on the brush preset object passed in, before Placing and EndPlacement
        // build tileable presets from it.
        currentPreset.SetPosition(new Vector2(0f, 0f));
        currentPreset.SetScale(1f);
        currentPreset.SetRotation(0);

        placedTiles = new Dictionary<Vector2, GameObject>();

        tile = LoadedTiles.GetTileForPreset(currentPreset);

        placing = true;
        pitch = 1f;
        volume = 1f;
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (!placing || placedTiles == null)
        {
            return;
        }

        Vector2 placementPoint = UIUtilities.MousePointToGridCenter(mousePos);

        // Flooring, not rounding: 1.2799 becomes 1.27 and -1.234 becomes -1.24.
        float posX = Mathf.Floor(placementPoint.x * 100f) / 100f;
        float posY = Mathf.Floor(placementPoint.y * 100f) / 100f;
        if (!placedTiles.ContainsKey(new Vector2(posX, posY)))
        {
            GameObject objectToPlace = GameObject.Instantiate(Resources.Load("Prefabs/Map/HexTile"), mapTileHolder) as GameObject;
            objectToPlace.transform.position = placementPoint;

            DrasavoTilePresetTileable tilePreset = new DrasavoTilePresetTileable(currentPreset);

            tilePreset.SetPoints(new List<SVector2>());
            tilePreset.SetScale(1f);

            // Animated presets preview with the first animation frame's tiled texture; others use
            // the object texture.
            Texture2D sprite = (tilePreset.Category == DrasavoTileUpgrade.TileCategory.Animated) ? 
                tile.AnimationContent[0].GetTiledTexture() : tile.ObjectContent.GetTiledTexture();

            // Tile scale makes the texture width count as 100. A 200-pixel-wide sprite gives 0.5,
            // and a 50-pixel one gives 2.
            tilePreset.SetTileScale(100f / sprite.width);

            Material objMat = objectToPlace.GetComponent<MeshRenderer>().material;

            objMat.mainTexture = Resources.Load("Sprites/DefaultSprite") as Texture2D;
            objMat.SetTexture("_TiledTex", sprite);
            objMat.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, MapPlacementOptions.tileOpacity)); //Sets the HSV and Opacity
            objMat.SetVector("_BaseScale", new Vector4(1f, 1f, tilePreset.TileScale, 1f)); //Sets the base and second layer scale
            objMat.SetFloat("_TexRatio", (float) sprite.height / (float) sprite.width); //Sets the ratio between the width and height of the tile we are placing

            placedTiles.Add(new Vector2(posX, posY), objectToPlace);

            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, MapRaycast.MapToScreen(placementPoint,
                CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x, pitch, volume);
            // Each new cell raises the pitch by 0.005 up to 1.6 and lowers the volume by 0.005
            // down to 0.25. The pitch caps after 120 cells and the volume after 150, and
            // StartPlacement resets both for the next stroke.
            pitch = Mathf.Clamp(pitch + 0.005f, 1f, 1.6f);
            volume = Mathf.Clamp(volume - 0.005f, 0.25f, 1f);
        }
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (!placing || placedTiles == null)
        {
            return;
        }

        // The stored points are the floored keys, not the exact preview positions.
        List<SVector2> points = new List<SVector2>();
        foreach (Vector2 pos in placedTiles.Keys)
        {
            points.Add(new SVector2(pos));
        }

        // The middle becomes the merged tile's position and every point is made relative to it. If
        // the middle is (1, 0), cells (0, 0) and (2, 0) become (-1, 0) and (1, 0).
        SVector2 middle = UIUtilities.TrueMiddlePoint(points);

        //Move all positions to local positions based on the middle point
        for (int i = 0; i < points.Count; i++)
        {
            points[i].x = points[i].x - middle.x;
            points[i].y = points[i].y - middle.y;
        }

        DrasavoTilePresetTileable tileableItemToPlace = new DrasavoTilePresetTileable(currentPreset);

        tileableItemToPlace.SetPosition(middle);
        tileableItemToPlace.SetPoints(points);
        tileableItemToPlace.SetOpacity(MapPlacementOptions.tileOpacity);
        tileableItemToPlace.SetScale(1f);

        GameObject placedTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        DrasavoMapTileUpgradeBase itemToPlace = new DrasavoMapTileUpgradeBase(tileableItemToPlace, MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Tile);

        // The hex grid type is set on the merged tile so it stays tagged as hex.
        itemToPlace._gridType = MapOptions.GridType.Hex;
        itemToPlace.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
        itemToPlace.TileInfo.SetMapLevel(MapOptions.mapLevel);

        placedTile.GetComponent<MapObjectUpgrade>().Initialize(itemToPlace, false);
        MapActionManager.AddAction(new MapActionCreate(placedTile.GetComponent<MapObjectUpgrade>()));

        // Previews are destroyed only after the merged object is initialised and recorded.
        foreach (GameObject go in placedTiles.Values)
        {
            GameObject.Destroy(go);
        }
        // The new dictionary is empty, and placing is false, so Placing ignores input until the
        // next StartPlacement.
        placedTiles = new Dictionary<Vector2, GameObject>();

        placing = false;
    }

    public bool CanForget() { return true; }
    public void Forget() 
    {
        if (placedTiles != null)
        {
            foreach (Vector2 pos in placedTiles.Keys)
            {
                GameObject.Destroy(placedTiles[pos]);
            }

            placedTiles = null;
        }
    }
}
