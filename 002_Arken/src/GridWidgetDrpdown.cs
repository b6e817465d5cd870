/*
 * On enable, copies the current grid shape, display style, transparency and colour from MapOptions
 * into the grid panel's dropdowns, slider and colour selector, so the controls open showing the
 * live settings.
 */
using UnityEngine;

public class GridWidgetDrpdown : MonoBehaviour {
	public DrasavoDropdown gridShapeDropdown;
	public DrasavoDropdown gridTypeDropdown;
	public DrasavoSlider gridOpacitySlider;
	public DrasavoColourSelector gridColourSelector;

	private void OnEnable() {
		// Uses the same indices as GridWidget.SetGridShape: 0 square, 1 hex, 2 iso.
		switch (MapOptions.gridType) {
			case MapOptions.GridType.Hex:
				gridShapeDropdown.value = 1;
				break;
			case MapOptions.GridType.Iso:
				gridShapeDropdown.value = 2;
				break;
			case MapOptions.GridType.Square:
			default:
				gridShapeDropdown.value = 0;
				break;
		}

		switch (MapOptions.gridDisplay) {
			case MapOptions.GridDisplay.Half:
				gridTypeDropdown.value = 1;
				break;
			case MapOptions.GridDisplay.Dot:
				gridTypeDropdown.value = 2;
				break;
			case MapOptions.GridDisplay.Full:
			default:
				gridTypeDropdown.value = 0;
				break;
		}

		gridShapeDropdown.RefreshShownValue();
		gridTypeDropdown.RefreshShownValue();

		gridOpacitySlider.value = MapOptions.gridTransparency;

		gridColourSelector.ExternalSetColour(MapOptions.gridColour);
	}
}
