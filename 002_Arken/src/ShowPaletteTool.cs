using UnityEngine;
using UnityEngine.UI;

public class ShowPaletteTool : MonoBehaviour
{
	// Update is called once per frame
	void Update()
	{
		// H only shows the canvas; this script never hides it.
		if (Input.GetKeyDown(KeyCode.H))
			GetComponent<Canvas>().enabled = true;
	}
}
