/*
 * Places one text label per click. StartPlacement creates a map object at the cursor (snapped to
 * half-grid corners when snapping is on) and builds a text preset from the placement panel's
 * current text and styling. It wraps that preset as a text tile, initialises the object and
 * records a create action for undo. The passed preset is only logged and never shapes the tile.
 * Dragging does nothing, and EndPlacement just clears the stored object.
 */
using UnityEngine;

public class TextTilePlacement : IPlacementTool
{
    GameObject placingTile;

    public void Update(Vector2 mousePos) { }

    public void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        Vector2 placementPoint = mousePos;

        Debug.Log("Preset type: " + currentPreset.GetType());

        placingTile = GameObject.Instantiate(GameObjectReference.instance.mapBaseObject, mapTileHolder);
        placingTile.name = "Text: " + MapPlacementOptions.placementText;

        if (MapOptions.SnapToGrid)
        {
            placingTile.transform.position = UIUtilities.MousePointToGridHalfCorner(placementPoint);
        }
        else
        {
            placingTile.transform.position = placementPoint;
        }

        DrasavoTilePresetText itemToPlaceText = new DrasavoTilePresetText(MapPlacementOptions.placementText);
        // The label is created with blocking turned off and hidden set to true, and nothing in
        // this tool changes either afterwards.
        itemToPlaceText.Blocking.SetBlockingEnabled(false);
        itemToPlaceText.SetTint(MapPlacementOptions.textColour);
        itemToPlaceText.SetHidden(true);
        itemToPlaceText.SetOutline(MapPlacementOptions.textOutline);
        itemToPlaceText.SetOutlineColour(MapPlacementOptions.textOutlineColour);
        itemToPlaceText.SetOutlineWidth(MapPlacementOptions.textOutlineWidth);
        itemToPlaceText.SetBold(MapPlacementOptions.textBold);
        itemToPlaceText.SetItalic(MapPlacementOptions.textItalic);
        itemToPlaceText.SetUnderline(MapPlacementOptions.textUnderline);
        itemToPlaceText.SetFontSize(MapPlacementOptions.textFontSize);
        DrasavoMapTileUpgradeBase itemToPlace = new DrasavoMapTileUpgradeBase(itemToPlaceText, MapOptions.ObjectPlacementType.Text, MapOptions.PlacementType.Single);

        // The position is taken from the transform after snapping, so the stored position matches
        // the object.
        itemToPlace.TileInfo.SetPosition(placingTile.transform.position);
        itemToPlace.TileInfo.SetMapLevel(MapOptions.mapLevel);

        placingTile.GetComponent<MapObjectUpgrade>().Initialize(itemToPlace, false);
        MapActionManager.AddAction(new MapActionCreate(placingTile.GetComponent<MapObjectUpgrade>()));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f);

    }

    public void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { }
    public void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder) { placingTile = null; }

    public bool CanForget() { return true; }
    public void Forget(){}
}
