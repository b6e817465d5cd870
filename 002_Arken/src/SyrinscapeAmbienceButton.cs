using UnityEngine;
using UnityEngine.UI;

//A unique kind of button for the HF Soundset ambience section, with its own volume slider
public class SyrinscapeAmbienceButton : SyrinscapeElementButton 
{
	public Slider volumeSlider;
	public GameObject icon;

	/// <summary>
	/// Local toggle state only; it is not synced with playback started elsewhere.
	/// </summary>
	bool playing = false;

	public void Initialize(SyrinscapeElement element)
	{
		base.Initialize(element);
		// The base Initialize already hooks or applies the icon before the slider is set.
		volumeSlider.value = element.Volume;
	}

	public void Pressed()
	{
		playing = !playing;
		if(playing)
		{
			SyrinscapeSender.instance.PlaySyrinscapeObject(myElement);
		}
		else
		{
			SyrinscapeSender.instance.StopSyrinscapeObject(myElement);
		}
	}

	public void SetTexture()
	{
		UIUtilities.SetSprite(myElement.Icon, icon, true);
	}

	// Fires each time the slider is changed
	public void SetVolume(float volume)
	{
		//Have to refer directly to the original instances instead of any local copies
		SyrinscapeSender.instance.SetSingleVolume(myElement, volume);
		// The element is updated only when the value changes; the sender is told on every slider
		// change.
		if(volume != myElement.Volume)
		{
			myElement.SetVolume(volume);
		}
	}

	void OnDestroy()
	{
		myElement.OnIconSet -= base.SetTexture;
	}
}
