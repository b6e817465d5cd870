/*
 * Previews a light. Initialize instances the ghost prefab, removes its sprite renderer and, one
 * frame later through a coroutine, adds a light component. Every Update pushes the current light
 * placement options onto that light, and SetPosition moves the object, snapped when enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightGhostTile : IGhostTile
{
    GameObject ghostTile;
    ZippyLights2DPlacement light;

    public void ForgetTile()
    {
        GameObject.Destroy(ghostTile);
        ghostTile = null;
    }

    public void Initialize(Transform tileHolder)
    {
        if (ghostTile != null)
            return;

        ghostTile = GameObject.Instantiate(Resources.Load("Prefabs/Map/MapGhostTile"), tileHolder) as GameObject;
        GameObject.Destroy(ghostTile.GetComponent<SpriteRenderer>());
        RunCoroutine.instance.Begin(AddLight());
    }

    IEnumerator AddLight()
    {
        // Waits one frame before adding the light, and stops if ForgetTile destroyed the object in
        // the meantime.
        yield return null;

        if (ghostTile == null)
            yield break;
        light = ghostTile.AddComponent<ZippyLights2DPlacement>();

        SetProperties();
    }

    public void SetProperties()
    {
        // Returns until the delayed light exists, and again once the light is destroyed together
        // with the ghost.
        if (light == null)
            return;

        light.SetColor(MapPlacementOptions.lightColor);
        // The range is the radius times 2.56, e.g. radius 5 gives 12.8.
        light.SetRange(MapPlacementOptions.lightRadius * 2.56f);
        light.SetDarkness(MapPlacementOptions.lightEmitsDarkness);
        light.qualitySetting = MapPlacementOptions.lightQuality;
        light.degrees = MapPlacementOptions.lightFOV;
    }

    public void SetPosition(Vector2 position)
    {
        if (MapOptions.SnapToGrid)
            position = UIUtilities.MousePointToGridHalfCorner(position);

        ghostTile.transform.position = position;
    }

    public void SetTile(DrasavoTilePresetBase tilePreset)
    {
    }

    public void Update(Vector2 mousePos)
    {
        SetProperties();
    }
}
