/*
 * Forwards a button press to the assigned tile placer's barrier placement.
 */
using UnityEngine;

public class BarrierButton : MonoBehaviour {

    public PlaceMapTile placement;

    public void ButtonPressed()
    {
        placement.BarrierPlacement();
    }
}
