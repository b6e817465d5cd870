/*
 * Initializes its MeasurementPanel once at Start and turns measurement choices into arc sizes on
 * that panel.
 */
using UnityEngine;

public class MeasurementWidget : MonoBehaviour
{
	public MeasurementPanel panel;

	private void Start() {
		panel.Initialize();
	}

	/// <summary>
	/// Choices 1, 2 and 3 set arcs of 60, 90 and 360 with measurement 1; anything else sets arc 0
	/// with measurement 0. The arc is set before SetMeasurement runs.
	/// </summary>
	public void SelectMeasurement(int val) {
		switch (val) {
			case 1:
				panel.arcSizeSlider.value = 60;
				panel.SetMeasurement(1);
				break;
			case 2:
				panel.arcSizeSlider.value = 90;
				panel.SetMeasurement(1);
				break;
			case 3:
				panel.arcSizeSlider.value = 360;
				panel.SetMeasurement(1);
				break;
			case 0:
			default:
				panel.arcSizeSlider.value = 0;
				panel.SetMeasurement(0);
				break;
		}
	}

	public void OpenMeasurementMenu() {
		InputManager.ExternalHotkeyPress("Menu - Live Play - Measurement");
	}
}
