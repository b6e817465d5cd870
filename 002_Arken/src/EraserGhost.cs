/*
 * Previews the eraser by instancing an eraser prefab under the holder and moving it to the cursor,
 * snapped to the grid snapping points when snapping is on. ForgetTile destroys it.
 */
using UnityEngine;

public class EraserGhost : IGhostTile
{
    GameObject ghostTile;

    public void ForgetTile()
    {
        GameObject.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/EraserGhost"), tileHolder) as GameObject;
    }

    public void SetPosition(Vector2 position)
    {
        // Positions that arrive before Initialize or after ForgetTile are ignored rather than
        // failing.
        if (ghostTile == null)
            return;

        ghostTile.transform.position = position;

        if (MapOptions.SnapToGrid)
            ghostTile.transform.position = (Vector3)UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
    }

    public void Update(Vector2 mousePos)
    {
    }
}
