/*
 * Keeps this UI on top of a given transform each frame and removes itself on LockTile; Initialize
 * must run first, since Update reads the transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class TerrainLockUI : MonoBehaviour
{
    public MapObjectUpgrade myTile;
    Transform t;

    public void Initialize(MapObjectUpgrade tile, Transform obj)
    {
        myTile = tile;
        t = obj;
    }

    public void LockTile()
    {
        Destroy(gameObject);
    }

    private void Update()
    {
        transform.position = t.position;
    }
}
