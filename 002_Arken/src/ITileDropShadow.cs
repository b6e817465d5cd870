using UnityEngine;

/// <summary>
/// Draws a map object's drop shadow for MapDropShadowUpgrade.
/// </summary>
public interface ITileDropShadow
{
    void SetDropShadow(GameObject shadow, DrasavoTilePresetBase preset);
    void PositionUpdate(GameObject shadow, DrasavoTilePresetBase preset);
}
