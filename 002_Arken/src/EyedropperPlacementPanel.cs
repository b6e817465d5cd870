/*
 * Switches the shared PlaceMapTile brush to eyedropper placement when the panel is enabled or when
 * SetEyedropperPlacement is called.
 */
using UnityEngine;

public class EyedropperPlacementPanel : MonoBehaviour
{
    void OnEnable()
    {
        SetEyedropperPlacement();
    }

    public void SetEyedropperPlacement()
    {
        EyedropperPlacementCheck();
    }

    void EyedropperPlacementCheck()
    {
        PlaceMapTile.instance.EyedropperPlacement();
    }
}
