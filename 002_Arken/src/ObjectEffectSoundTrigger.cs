/*
 * Sound Trigger effect that plays a sound file when a chosen object event occurs. PlaySFX looks up
 * the audio content by relative path, pans the sound by the object's horizontal screen position,
 * applies volume and optional random pitch and volume, and hands the sound to the SFX player. A
 * deserialization hook sets volume to full for data whose volume was never checked.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ObjectEffectSoundTrigger : ObjectEffectBase
{
	/// <summary>
	/// Object events that can be chosen to fire the sound.
	/// </summary>
	public enum Trigger
	{
		Hide,
		Unhide,
		StartMove,
		EndMove,
		StartRotate,
		EndRotate,
		Placed,
		Deleted,
		LightOn,
		LightOff,
		AnimationStart,
		BarrierToggleOn,
		BarrierToggleOff
	}

	private string _sfxRelativepath;

	private Trigger _trigger;

	private bool _triggerableWhenHidden;

	private bool _variableSound;

	private float _volume;

	/// <summary>
	/// Shows whether the volume has passed the load-time check. New and copied instances set it to
	/// true.
	/// </summary>
	private bool _volumeFix;

	public Trigger EffectTrigger => _trigger;

	public string SFXPath => _sfxRelativepath;

	public bool TriggerableWhenHidden => _triggerableWhenHidden;

	public bool VariableSound => _variableSound;

	public float Volume => _volume;

	public ObjectEffectSoundTrigger()
		: base("Sound Trigger")
	{
		_sfxRelativepath = null;
		_trigger = Trigger.Hide;
		_triggerableWhenHidden = true;
		_variableSound = false;
		_volume = 1f;
		_volumeFix = true;
	}

	public ObjectEffectSoundTrigger(ObjectEffectSoundTrigger other)
		: base(other)
	{
		_sfxRelativepath = other._sfxRelativepath;
		_trigger = other._trigger;
		_triggerableWhenHidden = other._triggerableWhenHidden;
		_variableSound = other._variableSound;
		_volume = other._volume;
		_volumeFix = other._volumeFix;
	}

	public void SetTrigger(Trigger val)
	{
		_trigger = val;
	}

	public void SetSFXPath(string val)
	{
		_sfxRelativepath = val;
	}

	public void SetTriggerableWhenHidden(bool val)
	{
		_triggerableWhenHidden = val;
	}

	public void SetVariableSound(bool val)
	{
		_variableSound = val;
	}

	public void SetVolume(float val)
	{
		_volume = val;
	}

	public void PlaySFX(Vector2 pos, bool objectHidden)
	{
		// Plays only when the object is visible or the effect is allowed while hidden, and only
		// when a path is set. Otherwise nothing happens.
		if ((!objectHidden || _triggerableWhenHidden) && !string.IsNullOrEmpty(_sfxRelativepath))
		{
			// Turns the viewport x value from the 0..1 range into a -1..1 pan value, using the
			// player camera when the player screen is active and the main camera otherwise. For
			// example, viewport x 0.75 gives pan 0.5.
			float x = ((!DisplayManager.PlayerScreenActivated) ? (CameraManagement.GetCamera(CameraManagement.Cameras.Main).WorldToViewportPoint(pos).x * 2f - 1f) : (CameraManagement.GetCamera(CameraManagement.Cameras.Player).WorldToViewportPoint(pos).x * 2f - 1f));
			ContentItem contentForRelativeFilePath = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(_sfxRelativepath);
			// If no content matches the path, the method shows a short prompt and returns without
			// playing.
			if (contentForRelativeFilePath == null)
			{
				PromptManager.TempPrompt("The attached sound effect seems to be missing", 1f);
				return;
			}
			AmbienceTrack ambienceTrack = new AmbienceTrack(contentForRelativeFilePath.As<DrasavoAudioMeta>());
			ambienceTrack.AddOption("Panning");
			ambienceTrack.SetOptionValue("Panning", x);
			ambienceTrack.AddOption("Volume");
			ambienceTrack.SetOptionValue("Volume", _volume);
			// Variable sound adds a random pitch from 0.9 to 1.1. It also replaces the volume
			// option with a random value from 0.5 to 1, so the stored volume is not used.
			if (_variableSound)
			{
				ambienceTrack.AddOption("Pitch");
				ambienceTrack.SetOptionValue("Pitch", UnityEngine.Random.Range(0.9f, 1.1f));
				ambienceTrack.SetOptionValue("Volume", UnityEngine.Random.Range(0.5f, 1f));
			}
			// Plays a new content item built from the data path plus the relative path, carrying
			// the track options.
			SFXPlayer.PlaySFX(new ContentItem(FilePathLocation.dataPath + _sfxRelativepath, ambienceTrack));
		}
	}

	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		return true;
	}

	/// <summary>
	/// Runs after deserialization. For data without the fix flag, a volume at or below 0.1 becomes
	/// 1, and the flag is then set so the adjustment happens only once.
	/// </summary>
	[OnDeserialized]
	private void LegacyFixes(StreamingContext context)
	{
		if (!_volumeFix)
		{
			if (_volume <= 0.1f)
			{
				_volume = 1f;
			}
			_volumeFix = true;
		}
	}
}
