/*
 * Binds a UI slider to the map's grid transparency, loading the stored value at start and writing
 * changes back.
 */
using UnityEngine;

public class SetGridTransparency : MonoBehaviour
{
    void Start()
	{
        GetComponent<UnityEngine.UI.Slider>().value = MapOptions.gridTransparency;
	}

    public void SetTransparency(float value)
    {
        MapOptions.SetGridTransparency(value);
    }
}
