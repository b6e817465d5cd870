/*
 * Mirrors three player-screen flags from MapOptions (splash overlay active, map hidden, map
 * frozen) on toggle buttons and flips them on request. Each Toggle method only writes the inverted
 * flag to MapOptions. The buttons update when MapOptions raises the matching event, which the
 * widget listens to only while enabled.
 */
using UnityEngine;
using TMPro;

public class PlayerOverlayWidget : MonoBehaviour {
	public DrasavoButton playerSplashBtn;
	public DrasavoButton playerFrozenBtn;
	public DrasavoButton playerHiddenBtn;

	private void OnEnable() {
		MapOptions.OnPlayerSplashActiveChanged += PlayerOverlayActiveChanged;
		MapOptions.OnPlayerCameraHidden += PlayerScreenHiddenChanged;
		MapOptions.OnPlayerCameraFrozen += PlayerScreenFrozenChanged;
		// Syncs all three buttons with the current flags on enable, since events raised while the
		// widget was disabled were not received.
		PlayerScreenHiddenChanged(MapOptions.playerMapHidden);
		PlayerScreenFrozenChanged(MapOptions.playerMapFrozen);
		PlayerOverlayActiveChanged(MapOptions.playerMapOverlayActive);
	}

	private void OnDisable() {
		MapOptions.OnPlayerSplashActiveChanged -= PlayerOverlayActiveChanged;
		MapOptions.OnPlayerCameraHidden -= PlayerScreenHiddenChanged;
		MapOptions.OnPlayerCameraFrozen -= PlayerScreenFrozenChanged;
	}

	private void PlayerOverlayActiveChanged(bool splashActive) {
		// Reads the flag from MapOptions rather than from the event argument.
		playerSplashBtn.toggledOn = MapOptions.playerMapOverlayActive;
		playerSplashBtn.RefreshButton();
	}

	public void TogglePlayerOverlay() {
		MapOptions.SetPlayerScreenOverlayActive(!MapOptions.playerMapOverlayActive);
	}

	private void PlayerScreenHiddenChanged(bool val) {
		playerHiddenBtn.toggledOn = val;
		playerHiddenBtn.RefreshButton();
	}

	public void TogglePlayerScreenHidden() {
		MapOptions.SetPlayerMapHidden(!MapOptions.playerMapHidden);
	}

	private void PlayerScreenFrozenChanged(bool val) {
		playerFrozenBtn.toggledOn = val;
		playerFrozenBtn.RefreshButton();
	}

	public void TogglePlayerScreenFrozen() {
		MapOptions.SetPlayerMapFrozen(!MapOptions.playerMapFrozen);
	}
}
