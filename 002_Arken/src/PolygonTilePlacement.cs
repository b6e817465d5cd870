/*
 * Draws a filled polygon tile. The first StartPlacement call makes a working copy of the chosen
 * preset, opens a Polydraw shape and sets its tiled preview material. Each later call adds a point
 * and a marker, and every call copies the full Polydraw point list into the preset. Placing
 * repeats StartPlacement while Shift is held, and Update keeps a size indicator beside the cursor.
 * Forget finishes the shape: it builds the map tile from a fresh copy of the preset, hands it the
 * drawn shape, records the creation and clears the markers. EndPlacement does nothing, so a shape
 * stays open across clicks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Polydraw;

public class PolygonTilePlacement : IPlacementTool
{
    bool placing = false;
    /// <summary>
    /// Working copy made on the first vertex; its points follow the Polydraw shape, and Forget
    /// resets its position.
    /// </summary>
    DrasavoTilePresetTileable preset;
    Vector2 startCoord;
    Vector2 currentCoord;
    GameObject xByX = null;
    GameObject terrainTile;
    List<GameObject> markers;
    Transform tileHolder;
    Vector2 lastPlacementPos;


    public bool CanForget()
    {
        return !placing;
    }

    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

    }

    public void Forget()
    {
        Debug.Log("Forget");
        if (xByX != null)
        {
            UnityEngine.Object.Destroy(xByX);
        }

        xByX = null;
        // With no shape open, only the indicator is cleared.
        if (!placing) return;
        if (preset != null)
        {
            terrainTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, tileHolder);
            // A second copy becomes the placed tile's data. It keeps the blur subtype when the
            // working preset is one, and its scale, rotation, position and flips are reset to
            // neutral values.
            DrasavoTilePresetTileable terrainPreset = new DrasavoTilePresetTileable(preset, false);
            if((preset as DrasavoTilePresetTileableBlur) != null)
            {
                terrainPreset = new DrasavoTilePresetTileableBlur(preset, false);
            }
            terrainPreset.SetScale(1f, true);
            terrainPreset.SetMapLevel(MapOptions.mapLevel);
            terrainPreset.SetRotation(0f, true);
            terrainPreset.SetPosition(new Vector2(0f,0f));
            terrainPreset.SetFlipH(false);
            terrainPreset.SetFlipV(false);

            Debug.Log("New position set: "+terrainPreset.Position);

            DrasavoMapTileUpgradeBase presetUpgrade = new DrasavoMapTileUpgradeBase(terrainPreset, MapOptions.ObjectPlacementType.Tile, MapOptions.PlacementType.Polygon);
            // The terrain-layer flag is the opposite of the layer-placement option.
            presetUpgrade.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
            terrainTile.GetComponent<MapObjectUpgrade>().Initialize(presetUpgrade);
            terrainTile.name = preset.PresetName;
        }

        if(terrainTile != null)
        {
            terrainTile.GetComponent<MapObjectUpgrade>().RefreshShape();
            // The tile's shape is refreshed first, then the drawn Polydraw shape is passed to the
            // tile and the creation is recorded as a map action. After that the points are fixed
            // and the pivot is moved to the origin.
            Draw.instance.FinishDrawing(terrainTile);
            MapActionManager.AddAction(new MapActionCreate(terrainTile.GetComponent<MapObjectUpgrade>()));
            ((DrasavoTilePresetTileable)terrainTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo).FixPoints(new StreamingContext(StreamingContextStates.All));
            terrainTile.GetComponent<MapObjectUpgrade>().MyTile.TileInfo.SetPivot(Vector2.zero, false);
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
            terrainTile.GetComponent<MapObjectUpgrade>().FullRefresh();
            terrainTile = null;
        }

        preset.SetPosition(new Vector2(0f, 0f));

        if(markers != null)
        {
            // Marker objects are destroyed and the list is dropped; the next first vertex creates
            // a new list.
            for(int i = markers.Count-1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(markers[i]);
            }
            markers = null;
        }
        placing = false;
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Shift-drag adds a vertex once the cursor is more than 0.05 units from the last marker
        // position.
        if(InputManager.ShiftHeld && Vector2.Distance(mousePos, lastPlacementPos) > 0.05f)
        {
            StartPlacement(currentPreset, mousePos, mapTileHolder);
        }
    }

    public void Update(Vector2 mousePos)
    {
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridHalfCorner(mousePos);
        }
        currentCoord = UIUtilities.GridPosition(mousePos);

        if(xByX != null)
        {
            xByX.transform.position = MapRaycast.MapToScreen(mousePos, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(100, 0);
            // Each coordinate is cast to int before subtracting, and the indicator shows absolute
            // cell counts from the last vertex to the cursor.
            int xSize = (int)currentCoord.x - (int)startCoord.x;
            int ySize = (int)currentCoord.y - (int)startCoord.y;
            xByX.GetComponent<XbyXIndicator>().SetValues(Mathf.Abs(xSize), Mathf.Abs(ySize), -1f);
        }
    }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {

        Debug.Log("Start placing");
        tileHolder =  mapTileHolder;
        if(MapOptions.SnapToGrid)
        {
            mousePos = UIUtilities.MousePointToGridCustomCorner(mousePos, MapOptions.gridSnappingPoints);
        }

        // Only the first vertex sets up the working preset, the Polydraw shape and the preview
        // material. Later vertices add a point and a marker, so the first vertex gets no marker.
        if (!placing)
        {
            preset = new DrasavoTilePresetTileable(currentPreset, false);
            if((currentPreset as DrasavoTilePresetTileableBlur) != null)
            {
                preset = new DrasavoTilePresetTileableBlur(currentPreset, false);
            }

            preset.SetPoints(new List<SVector2>());
            preset.SetOpacity(MapPlacementOptions.tileOpacity);
            placing = true;

            Draw.instance.NewShape();
            Draw.instance.AddNewPoint(mousePos);

            

            DrasavoTileUpgrade tileUp = LoadedTiles.GetTileForPreset(currentPreset);
            // Animated tiles preview with their first animation frame; other categories use their
            // static content.
            Texture2D texture = preset.Category == DrasavoTileUpgrade.TileCategory.Animated ? tileUp.AnimationContent[0].GetTiledTexture() : tileUp.ObjectContent.GetTiledTexture();

            Material mat = Draw.instance.GetPreviewShape().GetComponent<MeshRenderer>().material;
            mat.mainTexture = Resources.Load("Sprites/DefaultSprite") as Texture2D;
            mat.SetTexture("_TiledTex",texture);
            // _TexRatio is height over width, e.g. a texture 512 wide and 256 high gives 0.5. The
            // z of _BaseScale carries the preset's tile scale.
            mat.SetFloat("_TexRatio",(float)texture.height / texture.width);
            mat.SetVector("_BaseScale", new Vector4(1,1, preset.TileScale, 1));
            mat.SetColor("_HueColor",new Color(0.5f,0.5f,0.5f,0.5f));

            markers = new List<GameObject>();
        }
        else
        {
            Draw.instance.AddNewPoint(mousePos);
            markers.Add((UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/PolyTerrainMarker"), mousePos, Quaternion.identity)) as GameObject);
            lastPlacementPos = mousePos;
        }

        // Each vertex rewrites the preset's points from the whole Polydraw point list, so the
        // preset matches the shape drawn so far.
        preset.SetPoints(Polydraw.Draw.instance.Points);
        startCoord = UIUtilities.GridPosition(mousePos);
        currentCoord = UIUtilities.GridPosition(mousePos);

        if(xByX == null)
        {
            xByX = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Map/XbyXIndicator"), GameObject.FindGameObjectWithTag("MapCanvas").transform)) as GameObject;
        }

    }

}
