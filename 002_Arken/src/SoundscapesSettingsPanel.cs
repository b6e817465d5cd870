/*
 * Settings panel for the crossfade times and stop-button fade flags of the music and ambience
 * players. Each time the panel is enabled it copies the players' current values into its controls.
 * The UI callbacks push edits back to the players, and only the two fade times are also written to
 * the config file.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundscapesSettingsPanel : MonoBehaviour 
{
	public DrasavoInputField musicFadeTime;
	public DrasavoInputField ambienceFadeTime;
	public DrasavoCheckbox musicStopButtonFadesOut;
	public DrasavoCheckbox ambienceStopButtonFadesOut;

	const float maxValue = 5f; //in seconds

	void OnEnable()
	{
		musicFadeTime.text = MusicPlayer.TrueCrossfadeTime.ToString();
		ambienceFadeTime.text = AmbiencePlayer.CrossfadeTime.ToString();

		musicStopButtonFadesOut.isOn = MusicPlayer.StopButtonFadesOut;
		ambienceStopButtonFadesOut.isOn = AmbiencePlayer._ambienceFadesOutOnStop;
	}

	public void SetMusicFade(string value)
	{
		float val;
		if(!float.TryParse(value, out val))
		{			
			return;
		}

		// Values above 5 seconds are not applied or saved; the field text is reset to 5 instead,
		// while negative values pass through unchanged.
		if(val > maxValue)
		{
			musicFadeTime.text = maxValue.ToString();
			return;
		}

		MusicPlayer.SetCrossfadeTime (val);
		ConfigFileManager.SetConfigVariable("MusicCrossfadeTime", val);
	}

	public void SetAmbienceFade(string value)
	{
		float val;
		if(!float.TryParse(value, out val))
		{			
			return;
		}

		if(val > maxValue)
		{
			ambienceFadeTime.text = maxValue.ToString();
			return;
		}

		AmbiencePlayer.SetCrossfadeTime (val);
		ConfigFileManager.SetConfigVariable("AmbienceCrossfadeTime", val);
	}

	public void SetMusicStopButtonFadesOut(bool val)
	{
		MusicPlayer.SetStopButtonFadesOut(val);
	}

	public void SetAmbienceStopButtonFadesOut(bool val)
	{
		AmbiencePlayer._ambienceFadesOutOnStop = val;
	}

	public void UpgradeAllAudio()
	{
		AudioUpgrade.UpgradeAudio();
	}
}
