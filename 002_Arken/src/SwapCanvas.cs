/*
 * Enables each canvas in activateCanvas, then disables each in deactivateCanvas, so a canvas
 * listed in both ends disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwapCanvas : MonoBehaviour
{
	public List<Canvas> activateCanvas;
	public List<Canvas> deactivateCanvas;

	public void Pressed()
    {
		foreach (Canvas obj in activateCanvas)
			obj.enabled = true;

		foreach (Canvas obj in deactivateCanvas)
			obj.enabled = false;
	}
}
