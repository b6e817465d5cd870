/*
 * Paints isometric tiles by dragging. StartPlacement opens an empty set of cells and looks up the
 * preset's tile. Placing drops a preview iso prefab into each new grid cell the cursor enters.
 * EndPlacement merges all painted cells into one tileable map object with zero rotation, centred
 * on their middle point, records it for undo and destroys the previews. The preview dictionary,
 * the placing flag and the placement sound's pitch and volume are shared across one
 * press-drag-release. Forget destroys the previews and nulls the dictionary, so later Placing and
 * EndPlacement calls return early.
 */
using System.Collections.Generic;
using UnityEngine;

public class TiledIsoTilePlacement : IPlacementTool
{
    /// <summary>
    /// Keys are cell centres floored to two decimals, so a cell the cursor re-enters maps to its
    /// existing key and gets only one preview.
    /// </summary>
    Dictionary<Vector2, GameObject> placedTiles;

    /// <summary>
    /// Fetched in StartPlacement and used by Placing to get the texture shown on each preview.
    /// </summary>
    DrasavoTileUpgrade tile;
    bool placing;

    float pitch = 1f, volume = 1f;

    public void Update(Vector2 mousePos) { }

    /// <summary>
    /// Unlike the hex tool, the preset's position, scale and rotation are not reset here; the merged
    /// tileable sets its own in EndPlacement.
    /// </summary>
    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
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

        // Flooring, not rounding: 2.5699 becomes 2.56 and -0.505 becomes -0.51.
        float posX = Mathf.Floor(placementPoint.x * 100f) / 100f;
        float posY = Mathf.Floor(placementPoint.y * 100f) / 100f;
        if (!placedTiles.ContainsKey(new Vector2(posX, posY)))
        {
            GameObject objectToPlace = GameObject.Instantiate(Resources.Load("Prefabs/Map/IsoTile"), mapTileHolder) as GameObject;
            objectToPlace.transform.position = placementPoint;

            DrasavoTilePresetTileable tilePreset = new DrasavoTilePresetTileable(currentPreset);

            tilePreset.SetPoints(new List<SVector2>());
            tilePreset.SetScale(1f);

            // Animated presets preview with the first animation frame's tiled texture; others use
            // the object texture.
            Texture2D sprite = (tilePreset.Category == DrasavoTileUpgrade.TileCategory.Animated) ? 
                tile.AnimationContent[0].GetTiledTexture() : tile.ObjectContent.GetTiledTexture();

            // A sprite 400 pixels wide gives a tile scale of 0.25, keeping the texture width equal
            // to 100 units of scale.
            tilePreset.SetTileScale(100f / sprite.width);

            Material objMat = objectToPlace.GetComponent<MeshRenderer>().material;

            objMat.mainTexture = Resources.Load("Sprites/DefaultSprite") as Texture2D;
            objMat.SetTexture("_TiledTex", sprite);
            objMat.SetColor("_HueColor", new Color(0.5f, 0.5f, 0.5f, MapPlacementOptions.tileOpacity)); //Sets the HSV and Opacity
            objMat.SetVector("_BaseScale", new Vector4(1f, 1f, tilePreset.TileScale, 1f)); //Sets the base and second layer scale
            // The texture's aspect ratio is passed to the material, so a 128 by 64 sprite gives
            // 0.5.
            objMat.SetFloat("_TexRatio", (float)sprite.height / (float)sprite.width); //Sets the ratio between the width and height of the tile we are placing

            placedTiles.Add(new Vector2(posX, posY), objectToPlace);

            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, MapRaycast.MapToScreen(placementPoint,
                CameraManagement.GetCamera(CameraManagement.Cameras.Main)).x, pitch, volume);
            // Pitch climbs by half the hex tool's step, so it caps at 1.6 only after 240 cells,
            // while the volume still reaches 0.25 after 150.
            pitch = Mathf.Clamp(pitch + 0.0025f, 1f, 1.6f);
            volume = Mathf.Clamp(volume - 0.005f, 0.25f, 1f);
        }
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        if (!placing || placedTiles == null)
        {
            return;
        }

        // The points come from the floored keys, so merged cells can sit up to 0.01 below and left
        // of their previews.
        List<SVector2> points = new List<SVector2>();
        foreach (Vector2 pos in placedTiles.Keys)
        {
            points.Add(new SVector2(pos));
        }

        // Every point is made relative to the middle, which becomes the merged tile's position. If
        // the middle is (0, 1), cells (0, 0) and (0, 2) are stored as (0, -1) and (0, 1).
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
        // Rotation is reset only on the merged copy, so the brush preset's own rotation is left as
        // it was.
        tileableItemToPlace.SetRotation(0);

        GameObject placedTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        DrasavoMapTileUpgradeBase itemToPlace = new DrasavoMapTileUpgradeBase(tileableItemToPlace, MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Tile);

        // The iso grid type is set on the merged tile so it stays tagged as iso.
        itemToPlace._gridType = MapOptions.GridType.Iso;
        itemToPlace.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
        itemToPlace.TileInfo.SetMapLevel(MapOptions.mapLevel);

        placedTile.GetComponent<MapObjectUpgrade>().Initialize(itemToPlace, false);
        MapActionManager.AddAction(new MapActionCreate(placedTile.GetComponent<MapObjectUpgrade>()));

        // Previews are destroyed only after the merged object exists and its create action is
        // recorded.
        foreach (GameObject go in placedTiles.Values)
        {
            GameObject.Destroy(go);
        }
        placedTiles = new Dictionary<Vector2, GameObject>();

        // With placing false, further drag calls are ignored until StartPlacement opens a new
        // stroke.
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
