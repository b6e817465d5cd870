/*
 * Holds the MapObjectUpgrade tile that Initialize assigns to this overlay.
 */
using UnityEngine;

public class HiddenOverlay : MonoBehaviour
{
	public MapObjectUpgrade myTile;

	public void Initialize(MapObjectUpgrade tile)
	{
		myTile = tile;
	}
}
