/*
 * Creates a light-source map object at the click from the current light settings and records it as
 * an undoable creation. StartPlacement instantiates the base map object under the tile holder and
 * builds a light preset from MapPlacementOptions. It then wraps that preset as a single object on
 * the current map level and plays the placement sound. EndPlacement only drops the reference to
 * the created object.
 */
using UnityEngine;

public class LightSourcePlacement : IPlacementTool
{
    /// <summary>
    /// The object created by StartPlacement, held until EndPlacement.
    /// </summary>
    private GameObject placingTile;

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        placingTile = null;
    }

    public void Forget()
    {
        // Do nothing
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Vector2 startPos = mousePos;

        // Create the default object
        placingTile = Object.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        placingTile.name = "Light source";

        // Snapping moves the light to the grid point that UIUtilities.MousePointToGridHalfCorner
        // returns for the click.
        if (MapOptions.SnapToGrid)
        {
            placingTile.transform.position = UIUtilities.MousePointToGridHalfCorner(startPos);
        }
        else
        {
            placingTile.transform.position = startPos;
        }

        // The light preset is built from scratch on each click, so settings changed later do not
        // affect lights already placed.
        ArkenTilePresetBase light = new ArkenTilePresetBase("Light Source", "MastersToolkit", "Quavobex", ArkenTile.TileType.UNDEFINED, ArkenTileUpgrade.TileCategory.Image);
        light.Blocking.SetLightBlocking(false);
        light.SetHasLight(true);
        light.SetLightColor(MapPlacementOptions.lightColor);
        // Example: a radius setting of 1 becomes 1 × 2.56 × 1.125 = 2.88.
        light.SetLightRadius(MapPlacementOptions.lightRadius * 2.56f * 1.125f); // *2.56f * 1.125f --> Offset x1.125
        light.SetLightThroughFog(MapPlacementOptions.lightThroughFog);
        light.LightProperties.SetDarkness(MapPlacementOptions.lightEmitsDarkness);
        light.LightProperties._qualitySetting = MapPlacementOptions.lightQuality;
        light.LightProperties.SetFOV((int)MapPlacementOptions.lightFOV);
        light.LightProperties.SetLightIntensity(MapPlacementOptions.lightIntensity);
        light.SetDropShadow(false);
        light.SetTint(MapOptions.mapIconDefaultColour["LightSource"]);
        // Flicker and blink are independent options; both effects are added when both are on.
        if (MapPlacementOptions.lightFlickers)
        {
            light.AddEffect(new ObjectEffectLightFlicker());
        }
        if (MapPlacementOptions.lightBlinks)
        {
            light.AddEffect(new ObjectEffectLightBlink());
        }

        ArkenMapTileUpgradeBase placingObject = new ArkenMapTileUpgradeBase(light, MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
        // The position is read back from the GameObject, so the stored point is the snapped one
        // when snapping is on.
        placingObject.TileInfo.SetPosition(placingTile.transform.position);
        placingObject.TileInfo.SetMapLevel(MapOptions.mapLevel);
        placingTile.GetComponent<MapObjectUpgrade>().Initialize(placingObject);

        // Recorded right away, so undo removes the light even though EndPlacement does nothing
        // further.
        MapActionManager.AddAction(new MapActionCreate(placingTile.GetComponent<MapObjectUpgrade>()));

        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f, false);
    }
}
