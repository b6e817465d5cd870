/*
 * Previews the object brush as a line whose two ends both sit on the cursor point, so only its
 * width sets its extent; that width is taken from the object brush size on every SetPosition.
 * Initialize must come before SetPosition, and ForgetTile destroys the instance.
 */
using UnityEngine;

public class BrushObjectGhostTile : IGhostTile
{
    GameObject ghostTile;
    LineRenderer ghostLine;

    public void SetPosition(Vector2 position)
    {
        ghostLine.SetPosition(0, position);
        ghostLine.SetPosition(1, position);
        ghostLine.widthMultiplier = MapPlacementOptions.objectBrushSize;
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGenericGhostBrush"), tileHolder) as GameObject;

        ghostLine = ghostTile.GetComponent<LineRenderer>();
    }

    public void ForgetTile()
    {
        GameObject.Destroy(ghostTile);
        ghostTile = null;
        ghostLine = null;
    }

    public void Update(Vector2 mousePos)
    {
    }
}
