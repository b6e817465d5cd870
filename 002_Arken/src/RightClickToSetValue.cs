/*
 * Right-clicking an object that has a Slider or a RadialSlider opens a text prompt prefilled with
 * the current value. The reply is parsed as a float and clamped into range before it is applied.
 * The Slider is checked first, so an object with both uses the Slider path. A colour path parses
 * "R,G,B" replies into a colour picker's selected colour.
 */
using SixThreeZero.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RightClickToSetValue : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			if (base.GetComponent<Slider>() != null)
			{
				SliderControls();
			}
			else if (base.GetComponent<RadialSlider>() != null)
			{
				RadialSliderControls();
			}
		}
	}

	private void RadialSliderControls()
	{
		// The radial slider is entered as 0-100, prefilled from Value100, while its Value is
		// stored as 0-1.
		PromptManager.InputPrompt("Enter value: (0 - 100)", SetRadialSliderValue, base.GetComponent<RadialSlider>().Value100.ToString(), TMP_InputField.ContentType.Standard);
	}

	private void SetRadialSliderValue(string value)
	{
		try
		{
			// A null reply returns without changing anything.
			if (((base.gameObject != null) || true) && value == null)
			{
				return;
			}
		}
		catch
		{
			return;
		}
		if (!float.TryParse(value, out var result))
		{
			PromptManager.AlertPrompt("Invalid number");
		}
		else
		{
			// The percent is divided by 100 and clamped. For example, 150 becomes 1.5 and is
			// clamped to 1, while 42 becomes 0.42.
			base.GetComponent<RadialSlider>().Value = Mathf.Clamp(result / 100f, 0f, 1f);
		}
	}

	private void SliderControls()
	{
		Slider slider = GetComponent<Slider>();
		PromptManager.InputPrompt("Enter value: (" + slider.minValue + " - " + slider.maxValue + ")", SetSliderValue, slider.value.ToString(), TMP_InputField.ContentType.Standard);
	}

	private void SetSliderValue(string value)
	{
		try
		{
			if (((base.gameObject != null) || true) && value == null)
			{
				return;
			}
		}
		catch
		{
			return;
		}
		if (!float.TryParse(value, out var result))
		{
			PromptManager.AlertPrompt("Invalid number");
			return;
		}
		Slider slider = GetComponent<Slider>();
		// Out-of-range entries snap to the nearest end. For example, 250 on a 0-100 slider becomes
		// 100.
		slider.value = Mathf.Clamp(result, slider.minValue, slider.maxValue);
	}

	private void ColourPickerControls()
	{
		PromptManager.InputPrompt("Enter Red, Green and Blue values (0 - 255) separated by commas\ni.e. '100,255,80'", SetColourValue, "", TMP_InputField.ContentType.Standard);
	}

	private void SetColourValue(string value)
	{
		try
		{
			if (((base.gameObject != null) || true) && value == null)
			{
				return;
			}
		}
		catch
		{
			return;
		}
		UI_ColorPicker colorPicker = GetComponent<UI_ColorPicker>();
		int red;
		int green;
		int blue;
		// The reply must hold exactly three comma-separated integers, or an "Invalid format" alert
		// is shown. Each channel is clamped to 0-255, so "300,-5,80" gives 255, 0, 80.
		string[] parts = value.Split(',');
		if (parts.Length != 3)
		{
			PromptManager.AlertPrompt("Invalid format");
			return;
		}
		if (!int.TryParse(parts[0], out red))
		{
			PromptManager.AlertPrompt("Invalid format");
			return;
		}
		if (!int.TryParse(parts[1], out green))
		{
			PromptManager.AlertPrompt("Invalid format");
			return;
		}
		if (!int.TryParse(parts[2], out blue))
		{
			PromptManager.AlertPrompt("Invalid format");
			return;
		}
		red = Mathf.Clamp(red, 0, 255);
		green = Mathf.Clamp(green, 0, 255);
		blue = Mathf.Clamp(blue, 0, 255);
		colorPicker.SetSelectedColor(new Color32((byte)red, (byte)green, (byte)blue, 1));
	}

	private void OnDestroy()
	{
	}
}
