/*
 * Keeps a UI volume slider in step with the stored UIVolume setting. Enabling the slider reads the
 * setting, slider changes go to UISoundManager, and TriggerVolumeUpdate refreshes every live
 * instance through one shared static event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SetUIVolume : MonoBehaviour, IPointerClickHandler
{
	private static event VoidEvent VolumeUpdated;
	void Start()
	{
		// Every instance re-reads the stored volume when TriggerVolumeUpdate runs, even while
		// disabled. Handlers are removed when the instance is destroyed.
		VolumeUpdated += OnEnable;
	}

	private void OnDestroy()
	{
		VolumeUpdated -= OnEnable;
	}

	public static void TriggerVolumeUpdate()
	{
		if (VolumeUpdated != null)
			VolumeUpdated();
	}

	private void OnEnable()
	{
		GetComponent<Slider>().value = ConfigFileManager.GetVariable("UIVolume", 1f);
	}

	public void SetVolume(float volume)
	{
		UISoundManager.SetVolume(volume);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if(eventData.button == PointerEventData.InputButton.Right)
		{
			// A right-click opens a menu that offers to bind a hotkey to the slider's current
			// value, encoded as a SLIDER|UIVolume|value string.
			UIUtilities.RightClickMenu("Volume slider").SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem("", "SLIDER|UIVolume|" + GetComponent<Slider>().value.ToString(), false), "Assign a hotkey for this volume value"));
		}
	}
}
