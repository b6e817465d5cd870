/*
 * Shows the frame rate each frame as the inverse of the last frame's duration, so 0.02 s shows 50.
 */
using TMPro;
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
	public TextMeshProUGUI fpsText;
	void Update()
	{
		fpsText.text = "FPS: " + Mathf.RoundToInt(1f / Time.deltaTime).ToString();
	}
}
