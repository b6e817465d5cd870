/*
 * Moves SelectedContentManager to the next or previous item; in placement mode it also hands the
 * new current preset to PlaceMapTile.
 */
using UnityEngine;

public class NextSelectedContentBtn : MonoBehaviour
{
	public void NextSelectedContent()
	{
		SelectedContentManager.NextSelectedContent();
		if (MapOptions.ObjectPlacementTypeIsPlacement)
		{
			PlaceMapTile.instance.SelectTile(SelectedContentManager.CurrentlySelectedPreset);
		}
	}

	public void PreviousSelectedContent()
	{
		SelectedContentManager.PreviousSelectedContent();
		if (MapOptions.ObjectPlacementTypeIsPlacement)
		{
			PlaceMapTile.instance.SelectTile(SelectedContentManager.CurrentlySelectedPreset);
		}
	}
}
