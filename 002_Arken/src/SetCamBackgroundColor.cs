/*
 * Applies the map background colour to this camera at start and on each change.
 */
using UnityEngine;

public class SetCamBackgroundColor : MonoBehaviour {

	void Start () {
		SetBGColor(MapOptions.backgroundColor);
		MapOptions.OnBGColorChanged += SetBGColor;
	}

	void SetBGColor(Color c)
	{
		GetComponent<Camera>().backgroundColor = c;
	}
}
