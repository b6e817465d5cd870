/*
 * Loads the stored ping volume into the slider on enable and saves slider changes to the config.
 */
using UnityEngine;

public class SetPingVolume : MonoBehaviour
{
	private void OnEnable()
	{
		GetComponent<DrasavoSlider>().value = ConfigFileManager.GetVariable("PingVolume", 1f);
	}

	public void SetVolume(float volume)
	{
		ConfigFileManager.SetConfigVariable("PingVolume", volume);
	}
}
