/*
 * Loads the stored dice volume into the slider on enable and saves slider changes to the config.
 */
using UnityEngine;

public class SetDiceVolume : MonoBehaviour
{
	private void OnEnable()
	{
		GetComponent<DrasavoSlider>().value = ConfigFileManager.GetVariable("DiceVolume", 1f);
	}

	public void SetVolume(float volume)
	{
		ConfigFileManager.SetConfigVariable("DiceVolume", volume);
	}
}
