/*
 * Lets the user pick one of three ping kinds and lights the matching button. MapOptions stores
 * each kind as the Ping object placement plus a placement type. The pingSelected flag records
 * whether this widget currently shows a ping button as on, so switching to another placement tool
 * clears its buttons.
 */
using System;
using System.Linq;
using UnityEngine;

public class PingWidget : MonoBehaviour {
	public DrasavoButton standardPingBtn;
	public DrasavoButton alertPingBtn;
	public DrasavoButton questionPingBtn;

	private bool pingSelected;

	private void Start() {
		MapOptions.OnPlacementTypeChangedUI += PlacementChanged;
		MapOptions.OnObjectPlacementTypeChangedUI += PlacementChanged;
		pingSelected = false;
	}

	private void OnDestroy() {
		MapOptions.OnPlacementTypeChangedUI -= PlacementChanged;
		MapOptions.OnObjectPlacementTypeChangedUI -= PlacementChanged;
	}

	/// <summary>
	/// Runs on both placement events. Buttons are cleared only if a ping was shown, then set again
	/// if the object placement is still Ping: Tile lights the question button, Circle the alert
	/// button, and anything else the standard button.
	/// </summary>
	private void PlacementChanged() {
		if (pingSelected) {
			standardPingBtn.toggledOn = false;
			standardPingBtn.RefreshButton();
			alertPingBtn.toggledOn = false;
			alertPingBtn.RefreshButton();
			questionPingBtn.toggledOn = false;
			questionPingBtn.RefreshButton();
			pingSelected = false;
		}
		if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Ping) {
			pingSelected = true;
			switch (MapOptions.placementType) {
				case MapOptions.PlacementType.Tile:
					questionPingBtn.toggledOn = true;
					questionPingBtn.RefreshButton();
					break;
				case MapOptions.PlacementType.Circle:
					alertPingBtn.toggledOn = true;
					alertPingBtn.RefreshButton();
					break;
				case MapOptions.PlacementType.Single:
				default:
					standardPingBtn.toggledOn = true;
					standardPingBtn.RefreshButton();
					break;
			}
		}
	}

	/// <summary>
	/// The placement type is set before the Ping object type, and ping placement starts only after
	/// both are set.
	/// </summary>
	public void SelectPing(int val) {
		switch (val) {
			case 1:
				MapOptions.SetPlacementType(MapOptions.PlacementType.Circle, false);
				break;
			case 2:
				MapOptions.SetPlacementType(MapOptions.PlacementType.Tile, false);
				break;
			case 0:
			default:
				MapOptions.SetPlacementType(MapOptions.PlacementType.Single, false);
				break;
		}
		MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.Ping, true);

		PlaceMapTile.instance.MapPingPlacement();
	}

	public void OpenPingMenu() {
		InputManager.ExternalHotkeyPress("Menu - Live Play - Ping");
	}
}
