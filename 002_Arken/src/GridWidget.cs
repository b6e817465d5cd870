/*
 * Shows the active grid choice (none, square, hex or iso) on a set of toggle buttons and turns
 * button presses into MapOptions calls. The buttons are redrawn from MapOptions once on enable,
 * and again whenever its grid enabled or grid type events fire while the widget is enabled.
 */
using UnityEngine;

public class GridWidget : MonoBehaviour {
	public DrasavoButton noGridBtn;
	public DrasavoButton squareGridBtn;
	public DrasavoButton hexGridBtn;
	public DrasavoButton isoGridBtn;

	private void OnEnable() {
		MapOptions.OnGridEnabledUpdated += SetGridToggleBtnState;
		MapOptions.OnGridTypeUpdated += SetGridToggleBtnState;
		SetGridToggleBtnState();
	}

	private void OnDisable() {
		MapOptions.OnGridEnabledUpdated -= SetGridToggleBtnState;
		MapOptions.OnGridTypeUpdated -= SetGridToggleBtnState;
	}

	public void SetGridShape(int val) {
		// Picking any shape also turns the grid on. Index 1 is hex, 2 is iso, and 0 or any other
		// value falls back to square.
		MapOptions.SetGridEnabled(true);
		switch (val) {
			case 1:
				MapOptions.SetGridType(MapOptions.GridType.Hex);
				break;
			case 2:
				MapOptions.SetGridType(MapOptions.GridType.Iso);
				break;
			case 0:
			default:
				MapOptions.SetGridType(MapOptions.GridType.Square);
				break;
		}
	}

	public void SetGridDisabled() {
		MapOptions.SetGridEnabled(false);
	}

	private void SetGridToggleBtnState() {
		// All four are cleared first, so at most one button ends up on.
		noGridBtn.toggledOn = false;
		squareGridBtn.toggledOn = false;
		hexGridBtn.toggledOn = false;
		isoGridBtn.toggledOn = false;
		if (!MapOptions.gridEnabled) noGridBtn.toggledOn = true;
		else {
			if (MapOptions.gridType == MapOptions.GridType.Square) squareGridBtn.toggledOn = true;
			if (MapOptions.gridType == MapOptions.GridType.Hex) hexGridBtn.toggledOn = true;
			if (MapOptions.gridType == MapOptions.GridType.Iso) isoGridBtn.toggledOn = true;
		}

		noGridBtn.RefreshButton();
		squareGridBtn.RefreshButton();
		hexGridBtn.RefreshButton();
		isoGridBtn.RefreshButton();
	}

	public void OpenFullPanel() {
		InputManager.ExternalHotkeyPress("Menu - Map Tools - Grid");
	}
}
