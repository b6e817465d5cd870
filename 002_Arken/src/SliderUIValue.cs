/*
 * Links a TMP input field and a Slider in both directions. Slider changes write value times
 * multiplier into the field, and typed numbers are divided by multiplier and sent to the slider.
 * The field text is not rewritten while TextBoxActive says the user is typing, and the field's
 * interactable flag follows the slider's.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderUIValue : MonoBehaviour
{
	public Slider mySlider;
	TMP_InputField myField;

	public float multiplier = 1;
	public int noOfDecimals = 2;
	public bool showDecimals = false;
	public bool canOvershootSlider = false;

	private void Awake()
	{
		myField = GetComponent<TMP_InputField>();
		mySlider.onValueChanged.AddListener(ValueChanged);
		// The starting value is shown before the field listener is added, so this first text write
		// does not feed back into the slider.
		ValueChanged(mySlider.value);
		myField.onValueChanged.AddListener(ValueChanged);

		myField.interactable = mySlider.interactable;
	}

	public void Refresh()
	{
		ValueChanged(mySlider.value);
	}

	private void ValueChanged(float value)
	{
		if (!TextBoxActive.isInTextbox)
		{
			// Only the value 3 is checked here, and any other noOfDecimals gives two decimals when
			// showDecimals is set. Example: 0.5 with multiplier 100 and no decimals shows 50.
			if(noOfDecimals == 3)
				myField.text = (value * multiplier).ToString(showDecimals ? "F3" : "F0");
			else myField.text = (value * multiplier).ToString(showDecimals ? "F2" : "F0");
		}

		myField.interactable = mySlider.interactable;
	}
	private void ValueChanged(string value)
	{
		if (!float.TryParse(value, out float f))
			return;

		// Example: the text 50 with multiplier 100 sets the slider to 0.5.
		float nValue = f / multiplier;

		if (mySlider.minValue > nValue || mySlider.maxValue < nValue)
		{
			// Input outside the slider's range is dropped unless canOvershootSlider allows it.
			if (!canOvershootSlider)
				return;
		}

		if (mySlider.value != nValue)
			mySlider.value = nValue;

		if (myField == null)
			myField = GetComponent<TMP_InputField>();

		myField.interactable = mySlider.interactable;
	}

	public void SetValueDirectly(string value)
    {
		ValueChanged(value);
    }
	public void SetValueDirectlyNextFrame(string value)
    {
		StartCoroutine(SetValueOneFrameDelay(value));
    }
	private IEnumerator SetValueOneFrameDelay(string value)
    {
		// Waits one frame before writing the text and applying it.
		yield return null;
		myField.text = value;
		ValueChanged(value);
	}

	public void ValueFinishedEntering(string value)
	{
		if (!float.TryParse(value, out float f))
			return;

		if (mySlider.minValue > f || mySlider.maxValue < f)
			return;

		if(mySlider.value != f / multiplier)
			mySlider.value = f / multiplier;

		myField.interactable = mySlider.interactable;
	}
}
