using UnityEngine;

/// <summary>
/// Draws a map object's preset; MapObjectUpgrade picks one per tile type.
/// </summary>
public interface ITileRenderer
{
    Renderer MyRenderer();
    void SetImage(DrasavoTilePresetBase preset, Renderer renderer);
    void UpdateImageProperties();
    void AboveLevel();
    void AtLevel();
    void BelowLevel();
    void OnRendererRemoved();
    void ClearRenderer();
    void HiddenUpdate(bool update);
    void UpdateCollider();
}
