/*
 * Turns one boolean, such as a toggle's value, into playing or stopping all ambience.
 */
using UnityEngine;

public class AmbienceControls : MonoBehaviour
{
	public void SetPlayAll(bool play)
	{
		if (play)
		{
			AmbiencePlayer.PlayAllAmbience();
		}
		else
		{
			AmbiencePlayer.StopAllAmbience();
		}
	}
}
