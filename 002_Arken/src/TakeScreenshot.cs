/*
 * Pressing F12 saves a screenshot named with the current date and time down to milliseconds.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
	void Update()
	{
		if (Input.GetKeyUp(KeyCode.F12))
			ScreenCapture.CaptureScreenshot("Screenshot_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png");
	}
}
