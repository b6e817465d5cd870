using UnityEngine;
using UnityEngine.UI;

public class SetPlacementObjectType : MonoBehaviour
{
    public MapOptions.ObjectPlacementType myType;
    public MapOptions.PlacementType defaultPlacementType;

    /// <summary>
    /// Each time it is shown, clears the object placement type and applies this panel's default
    /// placement.
    /// </summary>
    private void OnEnable()
    {
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, true);
        MapOptions.SetPlacementType(defaultPlacementType, false);
    }
}
