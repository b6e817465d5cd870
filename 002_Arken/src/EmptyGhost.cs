/*
 * Placement preview with every member empty, so calls through the interface have no effect.
 */
using UnityEngine;

public class EmptyGhost : IGhostTile
{
    public void ForgetTile()
    {
    }

    public void Initialize(Transform tileHolder)
    {
    }

    public void SetPosition(Vector2 position)
    {
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
    }

    public void Update(Vector2 mousePos)
    {
    }
}
