/*
 * Mute toggle icon. A click on this object toggles mute on the linked MusicMasterSlider, and the
 * slider's OnVolumeChanged event swaps the icon between the volume-off and volume-on sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToggleGlobalMute : MonoBehaviour, IPointerClickHandler
{
	public MusicMasterSlider volumeSlider;

	DrasavoUIImage myImg;

	void Awake()
	{
		myImg = GetComponent<DrasavoUIImage>();

		volumeSlider.OnVolumeChanged += VolumeChanged;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
        // Make sure you're not trying to toggle on top of a UI window
        List<RaycastResult> _results = new List<RaycastResult>() { };
		CanvasManager.CanvasRaycaster.Raycast(eventData, _results);

		// Raycasters are tried in turn: the main canvas, then the popunder canvas, then the canvas
		// tagged MapCanvas. The first one that returns any hit supplies the results, and mute
		// toggles only if this object is among those hits.
		if (_results.Count == 0)
		{
			CanvasManager.PopunderCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), _results);

			if (_results.Count == 0)
			{
				GameObject.FindGameObjectWithTag ("MapCanvas").GetComponent<GraphicRaycaster> ().Raycast (InputManager.PointerData (), _results);
				if (_results.Count == 0) 
				{
					return;
				}
			}
		}

		foreach (RaycastResult _raycastResult in _results)
		{
			if (_raycastResult.gameObject == this.gameObject)
			{
				volumeSlider.ToggleMute();
				return;
			}
		}
	}

	void VolumeChanged(float val)
	{
		// A volume of exactly zero shows the off sprite; any other value shows the on sprite.
		myImg.sprite = val == 0 ? SpriteReference.instance.volumeOffSprite : SpriteReference.instance.volumeOnSprite;
	}
}
