using UnityEngine;

/// <summary>
/// A way of placing map content, driven by PlaceMapTile: start, drag and end at the mouse position,
/// and forget when placement is cancelled.
/// </summary>
public interface IPlacementTool
{
    bool CanForget();
    void Forget();
    void Update(Vector2 mousePos);
    void StartPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder);
    void Placing(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder);
    void EndPlacement(DrasavoTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder);
}
