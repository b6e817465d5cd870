/*
 * After fadeTimer seconds have passed, raises the alpha of any Image and TextMeshProUGUI on this
 * object at 1/fadeTime per second.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UIFadeIn : MonoBehaviour
{
	public float fadeTime = 2f;

	public float fadeTimer;

	private float timer;

	private void Start()
	{
		timer = 0f;
	}

	private void Update()
	{
		if (timer > fadeTimer)
		{
			if (GetComponent<Image>() != null)
			{
				Color color = GetComponent<Image>().color;
				// Example: fadeTime 2 adds 0.5 alpha per second, so alpha goes from 0 to 1 in two
				// seconds.
				GetComponent<Image>().color = new Color(color.r, color.g, color.b, color.a + 1f / fadeTime * Time.deltaTime);
			}
			if (GetComponent<TextMeshProUGUI>() != null)
			{
				Color textColor = GetComponent<TextMeshProUGUI>().color;
				GetComponent<TextMeshProUGUI>().color = new Color(textColor.r, textColor.g, textColor.b, textColor.a + 1f / fadeTime * Time.deltaTime);
			}
		}
		timer += Time.deltaTime;
	}
}
