/*
 * Shows the stored map ambience volume on enable and passes slider changes to MapOptions.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetMapAmbienceVolume : MonoBehaviour
{
	private void OnEnable()
	{
		GetComponent<Slider>().value = ConfigFileManager.GetVariable("MapAmbienceVolume", 1f);
	}

	public void SetVolume(float volume)
	{
		MapOptions.SetMapAmbienceVolume(volume);
	}
}
