/*
 * Shows a polygon point marker in the "PolygonTilePoints" overlay colour, and only while that
 * overlay is always on (state 2) or is on with Alt held (state 1).
 */
using UnityEngine;

public class PolyTerrainMarker : MonoBehaviour
{
    public SpriteRenderer r;

    void Start()
    {
        r.color = MapOptions.overlayColor["PolygonTilePoints"];
        MapOptions.OnOverlayColorChanged += ColorChange;
    }

    void ColorChange(string overlay, Color c)
    {
        if (overlay == "PolygonTilePoints") r.color = c;
    }

    void Update()
    {
        // Rechecked every frame, so the marker follows the Alt key with no event.
        r.enabled = (MapOptions.overlayState["PolygonTilePoints"] == 2) || ((MapOptions.overlayState["PolygonTilePoints"] == 1) && (InputManager.AltHeld));
    }

    void OnDestroy()
    {
        MapOptions.OnOverlayColorChanged -= ColorChange;
    }
}
