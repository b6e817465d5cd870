/*
 * Shows a barrier placement preview as a line instanced under the given holder, drawn as a
 * vertical segment 0.1 units tall centred on the cursor point. Initialize must run before
 * SetPosition, and ForgetTile destroys the instance so that a later Initialize makes a new one.
 */
using UnityEngine;

public class BarrierGhostTile : IGhostTile
{
    GameObject ghostTile;
    LineRenderer ghostLine;

    public void ForgetTile()
    {
        GameObject.Destroy(ghostTile);
        ghostTile = null;
        ghostLine = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGhostBarrier"), tileHolder) as GameObject;

        ghostLine = ghostTile.GetComponent<LineRenderer>();
    }

    public void SetPosition(Vector2 position)
    {
        if (MapOptions.SnapToGrid)
        {
            // With snapping on, the point is first replaced by the grid point returned for the
            // configured snapping points, and the ends sit 0.05 below and above it, e.g. (2, 3.95)
            // to (2, 4.05) for (2, 4).
            position = UIUtilities.MousePointToGridCustomCorner(position, MapOptions.gridSnappingPoints);
            ghostLine.SetPosition(0, position - (Vector2.up * 0.05f));
            ghostLine.SetPosition(1, position + (Vector2.up * 0.05f));
        }
        else
        {
            if(ghostLine != null)
            {
                ghostLine.SetPosition(0, position - (Vector2.up * 0.05f));
                ghostLine.SetPosition(1, position + (Vector2.up * 0.05f));
            }

        }
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
    }

    public void Update(Vector2 mousePos)
    {
    }
}
