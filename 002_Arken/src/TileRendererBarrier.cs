/*
 * Shows barrier tiles as a tinted overlay that is visible only on the current level. SetImage
 * stores the preset and renderer, applies a colour chosen from the preset's Blocking flags, and
 * subscribes once to the preset's selection events and the MapOptions colour-change event.
 * OnRendererRemoved detaches those handlers.
 */
using UnityEngine;

public class TileRendererBarrier : ITileRenderer
{
	private DrasavoTilePresetBase myPreset;

	private Renderer myRenderer;

	private bool activeFromSelection;

	private bool subscribed;

	public Renderer MyRenderer()
	{
		return myRenderer;
	}

	public void UpdateImageProperties()
	{
		SetBarrierColour();
	}

	public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
	{
		myPreset = preset;
		myRenderer = renderer;
		SetBarrierColour();
		// The flag stops repeated SetImage calls from attaching each handler again.
		if (!subscribed)
		{
			myPreset.OnSelectedLight += Selected;
			myPreset.OnDeselectedLight += Deselected;
			MapOptions.OnBarrierColourChanged += SetBarrierColour;
			subscribed = true;
		}
	}

	private void SetBarrierColour()
	{
		Color color = DetermineBarrierColour();
		// Alpha is fixed at 0.8 whatever the configured colour. The colour is written to both the
		// main colour and _TintColor.
		color.a = 0.8f;
		myRenderer.material.color = color;
		myRenderer.material.SetColor("_TintColor", color);
	}

	private Color DetermineBarrierColour()
	{
		// The checks run in order. A non-toggleable barrier blocking light and vision is a wall,
		// and a toggleable one is a door. One blocking movement but neither light nor vision is a
		// window. Anything else, such as a barrier blocking only light, uses the other colour.
		if (!myPreset.Blocking.Toggleable && myPreset.Blocking.UILight && myPreset.Blocking.UIVision)
		{
			return MapOptions.barrierColourWall;
		}
		if (myPreset.Blocking.Toggleable && myPreset.Blocking.UILight && myPreset.Blocking.UIVision)
		{
			return MapOptions.barrierColourDoor;
		}
		if (myPreset.Blocking.UIMovement && !myPreset.Blocking.UILight && !myPreset.Blocking.UIVision)
		{
			return MapOptions.barrierColourWindow;
		}
		return MapOptions.barrierColourOther;
	}

	private void OverlayStateChanged(string overlay, int value)
	{
		EverythingManager.OnUpdate -= ManualUpdate;
	}

	private void BarrierColourChanged(string overlay, Color c)
	{
		DetermineBarrierColour();
	}

	private void Selected()
	{
		activeFromSelection = true;
		// Selection forces the overlay visible. Deselected does not hide it; it stays on until a
		// level method or HiddenUpdate changes it.
		myRenderer.enabled = true;
	}

	private void Deselected()
	{
		activeFromSelection = false;
	}

	public void AboveLevel()
	{
		myRenderer.enabled = false;
	}

	public void AtLevel()
	{
		myRenderer.enabled = true;
	}

	public void BelowLevel()
	{
		myRenderer.enabled = false;
	}

	public void ManualUpdate()
	{
		if (myRenderer != null)
		{
			_ = myPreset != null;
		}
	}

	public void OnRendererRemoved()
	{
		// MapOptions and EverythingManager events are static and would keep calling this instance,
		// so this must run before the renderer is discarded. Removing a handler that was never
		// added does nothing.
		MapOptions.OnOverlaySettingsChanged -= OverlayStateChanged;
		MapOptions.OnBarrierColourChanged -= SetBarrierColour;
		myPreset.OnSelectedLight -= Selected;
		myPreset.OnDeselectedLight -= Deselected;
		EverythingManager.OnUpdate -= ManualUpdate;
	}

	public void ClearRenderer()
	{
	}

	public void HiddenUpdate(bool update)
	{
		if (!(myRenderer == null))
		{
			// Unlike the other renderers, this writes enabled even when it is unchanged.
			myRenderer.enabled = update;
		}
	}

	public void UpdateCollider()
	{
	}
}
