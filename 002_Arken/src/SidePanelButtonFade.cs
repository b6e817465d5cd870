/*
 * Plays a one-shot slide and fade using a copy of the parent's picture. StartFade puts the object
 * at one end of the path and activates it. Update then moves it 15% of the remaining gap toward
 * the other end each frame, and the object deactivates itself when it arrives. Alpha is the
 * remaining distance divided by the length of fadeStartPos.
 */
using UnityEngine;
using UnityEngine.UI;

public class SidePanelButtonFade : MonoBehaviour
{
	private bool fade;
	private DrasavoUIRawImage rawImage;
	private DrasavoUIImage image;

	public Vector2 fadeStartPos = new Vector2(150, 0);
	public bool fadeInward = true;
	private float magnitude;

	private void Awake()
	{
		// Path length used to turn a distance into an alpha between 0 and 1.
		magnitude = fadeStartPos.magnitude;

		if (GetComponent<DrasavoUIRawImage>() != null)
			rawImage = GetComponent<DrasavoUIRawImage>();

		if (GetComponent<DrasavoUIImage>() != null)
			image = GetComponent<DrasavoUIImage>();
	}
	private void OnEnable()
	{
		// Copies the parent's texture or sprite on each enable so the effect shows the parent's
		// current picture.
		if (transform.parent.GetComponent<DrasavoUIRawImage>() != null && rawImage != null)
			rawImage.texture = transform.parent.GetComponent<DrasavoUIRawImage>().texture;

		if (transform.parent.GetComponent<DrasavoUIImage>() != null && image != null)
			image.sprite = transform.parent.GetComponent<DrasavoUIImage>().sprite;
	}

	void Update()
	{
		if (fade)
		{
			if (fadeInward)
				FadeInward();
			else
				FadeOutward();
		}
	}

	private void FadeInward()
	{
		// Example: from the default start (150, 0), one frame moves the object to 127.5, giving
		// alpha 0.85.
		transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, 0.15f);

		if (rawImage != null)
		{
			// The selected colour is assigned first only to take its RGB, and its alpha is
			// replaced on the next line.
			rawImage.color = UISettings.UISelectedColor;
			rawImage.color = new Color(rawImage.color.r, rawImage.color.g, rawImage.color.b, Vector3.Distance(Vector3.zero, transform.localPosition) / magnitude);
		}

		if (image != null)
		{
			image.color = UISettings.UISelectedColor;
			image.color = new Color(image.color.r, image.color.g, image.color.b, Vector3.Distance(Vector3.zero, transform.localPosition) / magnitude);
		}

		// Within 0.1 units of the centre the fade stops and the object hides itself.
		if (Vector3.Distance(Vector3.zero, transform.localPosition) < 0.1f)
		{
			fade = false;
			gameObject.SetActive(false);
		}
	}
	private void FadeOutward()
	{
		transform.localPosition = Vector3.Lerp(transform.localPosition, fadeStartPos, 0.15f);

		if (rawImage != null)
		{
			rawImage.color = UISettings.UISelectedColor;
			// Alpha here is the distance still left to fadeStartPos, so an outward slide also
			// fades from 1 toward 0.
			rawImage.color = new Color(rawImage.color.r, rawImage.color.g, rawImage.color.b, Vector3.Distance(fadeStartPos, transform.localPosition) / magnitude);
		}

		if (image != null)
		{
			image.color = UISettings.UISelectedColor;
			image.color = new Color(image.color.r, image.color.g, image.color.b, Vector3.Distance(fadeStartPos, transform.localPosition) / magnitude);
		}

		if (Vector3.Distance(fadeStartPos, transform.localPosition) < 0.1f)
		{
			fade = false;
			gameObject.SetActive(false);
		}
	}

	public void StartFade()
	{
		// When the effect is turned off in UISettings nothing happens, and the object keeps its
		// current state.
		if (!UISettings.selectionFadeEffect)
			return;

		// Inward fades start at fadeStartPos and end at the centre, and outward fades go the other
		// way.
		transform.localPosition = fadeInward ? fadeStartPos : Vector2.zero;

		if (rawImage != null)
			rawImage.color = UISettings.UISelectedColor;

		if (image != null)
			image.color = UISettings.UISelectedColor;

		fade = true;
		gameObject.SetActive(true);
	}
}
