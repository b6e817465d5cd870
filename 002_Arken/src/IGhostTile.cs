using UnityEngine;

/// <summary>
/// The preview of a preset that follows the mouse before it is placed.
/// </summary>
public interface IGhostTile
{
    void Initialize(Transform tileHolder);
    void SetTile(DrasavoTilePresetBase tilePreset);
    void SetPosition(Vector2 position);
    void Update(Vector2 mousePos);
    void ForgetTile();
}
