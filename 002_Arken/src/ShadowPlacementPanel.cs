/*
 * Drives shadow painting. It picks line shadows or brush shadows on PlaceMapTile from the current
 * object placement type, and passes in the strength and single-sided settings from its widgets. It
 * also shows the option widgets for line or tile mode. Width is written separately into the shared
 * brush-width and line-width options.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowPlacementPanel : MonoBehaviour
{
    public DrasavoSlider shadowStrenthSlider;
    public DrasavoSlider shadowWidthSlider;
    public DrasavoCheckbox singleSidedToggle;
    public List<GameObject> lineOnlyOptions;
    public List<GameObject> tileOnlyOptions;

    private void OnEnable()
    {
        SetShadowWidth(shadowWidthSlider.value);
        SetShadowPlacement();
    }

    public void SetShadowPlacement()
    {
        ShadowPlacementCheck();       
		UpdateUI();
	}

	private void ShadowPlacementCheck()
	{
		// Any type other than Line is switched to None before brush shadow placement starts.
		if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Line)
		{
			PlaceMapTile.instance.LineShadowPlacement(singleSidedToggle.isOn, shadowStrenthSlider.value);
			return;
		}

		MapOptions.objectPlacementType = MapOptions.ObjectPlacementType.None;
		PlaceMapTile.instance.BrushShadowPlacement(shadowStrenthSlider.value);
	}

	/// <summary>
	/// Hides both option groups, then shows only the group that matches the current type.
	/// </summary>
	private void UpdateUI()
	{
		foreach (var o in lineOnlyOptions)
		{
			o.SetActive(false);
		}

		foreach (var o in tileOnlyOptions)
		{
			o.SetActive(false);
		}

		if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Line)
		{
			foreach (var o in lineOnlyOptions)
			{
				o.SetActive(true);
			}
		}
		else if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Tile)
		{
			foreach (var o in tileOnlyOptions)
			{
				o.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Scales the slider value by 2.56, and single-sided lines get twice that width. A slider value
	/// of 1 gives brush width 2.56, and line width 5.12 when single-sided.
	/// </summary>
	public void SetShadowWidth(float val)
    {
        MapPlacementOptions.tileBrushWidth = val * 2.56f;
        MapPlacementOptions.lineWidth = val * 2.56f * ((singleSidedToggle.isOn) ? 2 : 1);
    }

    public void SetSingleSided(bool val)
    {
        // Reads the toggle's current state rather than val, then restarts placement with the new
        // width.
        SetShadowWidth(shadowWidthSlider.value);       
		ShadowPlacementCheck();
	}

    public void SetShadowStrength()
    {
        ShadowPlacementCheck();
    }
}
