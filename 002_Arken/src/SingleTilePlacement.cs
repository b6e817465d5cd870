/*
 * Places one object per click. StartPlacement creates a map object at the cursor (grid-snapped
 * when snapping is on) and builds its tile data from the preset and the current placement options.
 * It then initialises the object and records a create action for undo. Dragging does nothing,
 * EndPlacement only clears the stored object, and a null preset makes the click do nothing.
 */
using UnityEngine;

public class SingleTilePlacement : IPlacementTool
{
    /// <summary>
    /// Set in StartPlacement and cleared in EndPlacement; no other method reads it between those
    /// calls.
    /// </summary>
    GameObject placingTile;

    public void Update(Vector2 mousePos) { }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Vector2 placementPoint = mousePos;

        if (currentPreset != null)
        {
            placingTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
            placingTile.name = currentPreset.PresetName;

            if (MapOptions.SnapToGrid)
            {
                // Snapping uses the custom snapping points from the map options, not the
                // half-corner snapping of the text and measurement tools.
                placingTile.transform.position = UIUtilities.MousePointToGridCustomCorner(placementPoint, MapOptions.gridSnappingPoints);
            }
            else
            {
                placingTile.transform.position = placementPoint;
            }

            DrasavoMapTileUpgradeBase itemToPlace = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase(currentPreset), MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
            itemToPlace._brushType = MapOptions.PlacementType.Single;
            itemToPlace._placementType = MapOptions.ObjectPlacementType.Object;

            // The position is read back from the transform after snapping, so the tile data
            // matches where the object actually landed rather than the raw mouse point.
            itemToPlace.TileInfo.SetPosition(placingTile.transform.position);
            itemToPlace.TileInfo.SetMapLevel(MapOptions.mapLevel);

            itemToPlace.TileInfo.Blocking.SetColliderMode(MapPlacementOptions.colliderMode);
            itemToPlace.TileInfo.SetOnTerrainLayer(!MapPlacementOptions.layerPlacement);
            // Added rotation is an offset on the preset's rotation, while added scale multiplies
            // both axes: a scale of (1, 2) with addedScaleValue 1.5 becomes (1.5, 3).
            itemToPlace.TileInfo.SetRotation(itemToPlace.TileInfo.Rotation + MapPlacementOptions.AddedRotationValue);
            itemToPlace.TileInfo.SetScale(new SVector2(itemToPlace.TileInfo.Scale.x * MapPlacementOptions.addedScaleValue, itemToPlace.TileInfo.Scale.y * MapPlacementOptions.addedScaleValue));

            // Holding Shift randomises this one placement even when the randomise option is off.
            // The random hue, saturation and brightness are added to the preset's values, and the
            // random rotation and scale stack on top of the added values set just above.
            // UpdateRandomisationSettings runs only after the values are used, so whatever it
            // changes applies from the next placement on.
            if (InputManager.ShiftHeld || MapPlacementOptions.randomise)
            {
                itemToPlace.TileInfo.SetHue(currentPreset.Hue + MapPlacementOptions.randomHueValue);
                itemToPlace.TileInfo.SetSaturation(currentPreset.Saturation + MapPlacementOptions.randomSaturationValue);
                itemToPlace.TileInfo.SetBrightness(currentPreset.Brightness + MapPlacementOptions.randomBrightnessValue);
                itemToPlace.TileInfo.SetRotation(itemToPlace.TileInfo.Rotation + MapPlacementOptions.randomRotationValue);
                itemToPlace.TileInfo.SetScale(new SVector2(itemToPlace.TileInfo.Scale.x * MapPlacementOptions.randomScaleValue, itemToPlace.TileInfo.Scale.y * MapPlacementOptions.randomScaleValue));
                MapPlacementOptions.UpdateRandomisationSettings();
            }

            if (MapPlacementOptions.playOnce)
            {
                itemToPlace.TileInfo.Animation._triggered = true;
            }

            if (MapPlacementOptions.destroyAfterOnePlay)
            {
                itemToPlace.TileInfo.Animation._destroyAfterOnePlay = true;
            }
            
            // The object is initialised before the create action is built, so the undo record
            // receives a fully set-up object.
            placingTile.GetComponent<MapObjectUpgrade>().Initialize(itemToPlace, false);
            MapActionManager.AddAction(new MapActionCreate(placingTile.GetComponent<MapObjectUpgrade>()));
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f);
        }
    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }
    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { placingTile = null; }


    public bool CanForget() { return true; }
    public void Forget() { }
}
