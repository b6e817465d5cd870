using UnityEngine;

/// <summary>
/// Builds and alters a map object's shape and light blocking; MapObjectUpgrade picks one per tile type.
/// </summary>
public interface ITileShape
{
    void SetShape(GameObject obj, DrasavoTilePresetBase preset);
    void RefreshShape(GameObject obj, DrasavoTilePresetBase preset);
    void ClearShape(GameObject obj);
    void SetLightBlocking(GameObject obj, DrasavoTilePresetBase preset);
    void Deleted(GameObject o);
    void StartAlterShape(GameObject g, DrasavoTilePresetBase preset, MapOptions.PlacementType placement);
}
