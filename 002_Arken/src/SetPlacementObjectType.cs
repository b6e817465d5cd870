using UnityEngine;
using UnityEngine.UI;

public class SetPlacementObjectType : MonoBehaviour
{
    public MapOptions.ObjectPlacementType myType;
    public MapOptions.PlacementType defaultPlacementType;

    /// <summary>
    /// Each time it is shown, applies this panel's object placement type and its default
    /// placement.
    /// </summary>
    private void OnEnable()
    {
        MapOptions.SetObjectPlacementType(myType, true);
        MapOptions.SetPlacementType(defaultPlacementType, false);
    }
}
