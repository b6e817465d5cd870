/*
 * Toggles the Hidden and Locked entries of MapOptions.overlayState, where a value of 2 counts as
 * on, and mirrors them on two buttons.
 */
using UnityEngine;

public class OverlayWidget : MonoBehaviour {
	public DrasavoButton hiddenBtn;
	public DrasavoButton lockedBtn;

	private void Start() {
		UpdateButtonState();
		// Subscribed in Start and removed in OnDestroy, so the buttons follow changes made
		// elsewhere even while the widget is disabled.
		MapOptions.OnOverlaySettingsChanged += OverlaySettingChanged;
	}

	public void ToggleHiddenOverlay() {
		// A value of 2 becomes 1; any other value, 1 included, becomes 2.
		if (MapOptions.overlayState["Hidden"] == 2) MapOptions.SetOverlaySetting("Hidden", 1);
		else MapOptions.SetOverlaySetting("Hidden", 2);
		UpdateButtonState();
	}

	public void ToggleLockedOverlay() {
		if (MapOptions.overlayState["Locked"] == 2) MapOptions.SetOverlaySetting("Locked", 1);
		else MapOptions.SetOverlaySetting("Locked", 2);
		UpdateButtonState();
	}

	private void UpdateButtonState() {
		hiddenBtn.toggledOn = MapOptions.overlayState["Hidden"] == 2;
		hiddenBtn.RefreshButton();

		lockedBtn.toggledOn = MapOptions.overlayState["Locked"] == 2;
		lockedBtn.RefreshButton();
	}

	private void OverlaySettingChanged(string setting, int val) {
		UpdateButtonState();
	}

	private void OnDestroy() {
		MapOptions.OnOverlaySettingsChanged -= OverlaySettingChanged;
	}

	public void OpenOverlaysMenu() {
		InputManager.ExternalHotkeyPress("Menu - Settings - Indicators");
	}
}
