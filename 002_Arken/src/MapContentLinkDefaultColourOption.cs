/*
 * Shows and edits the default colour for one map icon, identified by myIcon, and stores the picked
 * colour through MapOptions.SetDefaultIconColour.
 */
using UnityEngine;

public class MapContentLinkDefaultColourOption : MonoBehaviour
{
    public string myIcon;
    public DrasavoColourSelector iconColour;

    private void Start()
    {
        iconColour.SetColour(MapOptions.mapIconDefaultColour[myIcon]);
    }

    public void SetOverlayColor()
	{
		iconColour.SelectColour(ConfirmOverlayColor, MapOptions.mapIconDefaultColour[myIcon], Color.white);
	}

	private void ConfirmOverlayColor(Color c)
	{
		MapOptions.SetDefaultIconColour(myIcon, c);
	}
}
