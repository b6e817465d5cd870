/*
 * Keeps the fog-of-war widget's buttons, sprites and layout in step with the static
 * FogOfWarOptions, and passes button presses back to it. The public methods change the options,
 * and the options' events call the private handlers, which set each button's toggledOn and then
 * call RefreshButton. Those subscriptions last only while the widget is enabled. Switching between
 * dynamic (Vision) and manual fog mode swaps which option groups are shown and resizes the widget,
 * so the widget manager must then recompute its width.
 */
using System.Collections.Generic;
using UnityEngine;
using FoW;

public class FogOfWarWidget : MonoBehaviour {
	public DrasavoButton toggleFogBtn;

	public DrasavoButton fogVisionBtn;
	public DrasavoButton brushFogBtn;
	public DrasavoButton eraseFogBtn;

	public DrasavoButton brushShapeCircleBtn;
	public DrasavoButton brushShapeSquareBtn;
	public DrasavoButton brushShapeBoxDragBtn;
	public DrasavoButton brushShapePolygonBtn;

	public Sprite dynamicFogModeSprite;
	public Sprite manualFogModeSprite;

	public DrasavoBlankSpace closeButtonHolder;
	public TooltipTextObject fogModeTooltip;

	public List<GameObject> manualFogOptions;
	public List<GameObject> dynamicFogOptions;

	private void OnEnable() {
		FogOfWarOptions.OnFogEnabled += FogEnabledChanged;
		FogOfWarOptions.OnFogPersistsChanged += FogModeChanged;
		FogOfWarOptions.OnFogBrushShapeChanged += SetBrushShapeButtons;
		FogOfWarOptions.OnFogTypeChanged += FogTypeChanged;
		// Only the mode handler runs on enable, and it also redraws the brush shape buttons; the
		// fog enabled and brush type buttons are set by their next event.
		FogModeChanged();
	}

	private void OnDisable() {
		FogOfWarOptions.OnFogEnabled -= FogEnabledChanged;
		FogOfWarOptions.OnFogPersistsChanged -= FogModeChanged;
		FogOfWarOptions.OnFogBrushShapeChanged -= SetBrushShapeButtons;
		FogOfWarOptions.OnFogTypeChanged -= FogTypeChanged;
	}

	private void FogEnabledChanged(bool val) {
		toggleFogBtn.toggledOn = val;
		toggleFogBtn.RefreshButton();
	}

	private void FogModeChanged() {
		// Only Vision counts as dynamic mode; every other mode, BrushVision included, shows the
		// manual sprite, the manual option objects and the taller layout.
		bool visionMode = FogOfWarOptions.fogMode == FogOfWarOptions.FogMode.Vision;
		((Component)fogVisionBtn).GetComponent<DrasavoUIImage>().sprite = visionMode ? dynamicFogModeSprite : manualFogModeSprite;
		foreach (GameObject o in manualFogOptions) {
			o.SetActive(!visionMode);
		}
		foreach (GameObject o in dynamicFogOptions) {
			o.SetActive(visionMode);
		}

		// Dynamic mode uses a body 100 high and a close holder 80 high, manual mode 180 and 140.
		// UpdateWidgetWidth runs after both sizes are set, so the manager lays out with the new
		// sizes.
		GetComponent<DrasavoUIImage>().SetOriginalSize(661.1f, visionMode ? 100 : 180);
		closeButtonHolder.SetOriginalSize(48, visionMode ? 80 : 140);
		WidgetManager.instance.UpdateWidgetWidth();

		// Redrawn here so the shape buttons match the current options after every mode change.
		SetBrushShapeButtons(FogOfWarOptions.brushShape);

		fogModeTooltip.SetHighlightText("Toggle fog mode.\nCurrent mode: " + (visionMode ? "Dynamic" : "Manual"));
	}

	private void FogTypeChanged(FogOfWarOptions.FogType fogType) {
		brushFogBtn.toggledOn = fogType == FogOfWarOptions.FogType.Brush;
		eraseFogBtn.toggledOn = fogType == FogOfWarOptions.FogType.Erase;
		brushFogBtn.RefreshButton();
		eraseFogBtn.RefreshButton();
	}

	public void ToggleFog() {
		FogOfWarOptions.ToggleFog();
	}

	public void ToggleFogMode() {
		// Any mode other than Vision goes to Vision, and Vision goes to BrushVision, so repeated
		// presses alternate between those two whatever the starting mode was.
		if (FogOfWarOptions.fogMode != FogOfWarOptions.FogMode.Vision) FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.Vision);
		else FogOfWarOptions.SetFogMode(FogOfWarOptions.FogMode.BrushVision);
	}

	public void PaintFog() {
		FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Brush);
	}
	public void EraseFog() {
		FogOfWarOptions.SetBrushType(FogOfWarOptions.FogType.Erase);
	}

	/// <summary>
	/// The index comes from the UI: 0 is circle, 1 square, 2 box drag and 3 polygon. Any other
	/// value leaves the shape unchanged.
	/// </summary>
	public void SetBrushShape(int value) {
		switch (value) {
			case 0:
				FogOfWarOptions.SetBrushShape(FogOfWarShapeType.Circle);
				break;
			case 1:
				FogOfWarOptions.SetBrushShape(FogOfWarShapeType.Square);
				break;
			case 2:
				FogOfWarOptions.SetBrushShape(FogOfWarShapeType.BoxDrag);
				break;
			case 3:
				FogOfWarOptions.SetBrushShape(FogOfWarShapeType.Polygon);
				break;
			default:
				break;
		}
	}

	private void SetBrushShapeButtons(FogOfWarShapeType shape) {
		brushShapeCircleBtn.toggledOn = false;
		brushShapeSquareBtn.toggledOn = false;
		brushShapeBoxDragBtn.toggledOn = false;
		brushShapePolygonBtn.toggledOn = false;
		// With fog disabled every shape button stays off; otherwise only the one matching the
		// shape turns on. All four are refreshed either way, so cleared buttons redraw too.
		if (FogOfWarOptions.fogEnabled) {
			if (shape == FogOfWarShapeType.Circle) brushShapeCircleBtn.toggledOn = true;
			else if (shape == FogOfWarShapeType.Square) brushShapeSquareBtn.toggledOn = true;
			else if (shape == FogOfWarShapeType.Polygon) brushShapePolygonBtn.toggledOn = true;
			else if (shape == FogOfWarShapeType.BoxDrag) brushShapeBoxDragBtn.toggledOn = true;
		}
		brushShapeCircleBtn.RefreshButton();
		brushShapeSquareBtn.RefreshButton();
		brushShapeBoxDragBtn.RefreshButton();
		brushShapePolygonBtn.RefreshButton();
	}

	public void OpenFoWFullPanel() {
		InputManager.ExternalHotkeyPress("Menu - Live Play - Fog Of War");
	}
}
