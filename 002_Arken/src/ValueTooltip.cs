/*
 * Shows the current value of a Slider or RadialSlider on the same object as tooltip text. Unlike
 * the base class, it opens the box whatever highlightText holds, and it refreshes the value while
 * dragging. Every SetValue overload formats its value and passes it to the string overload, which
 * stores it and updates an open box without an image.
 */
using UnityEngine;
using UnityEngine.UI;
using SixThreeZero.UI;


public class ValueTooltip : TooltipTextObject
{
	private TooltipText tooltip;

	public override void MouseStartHover()
	{
		if (myTextBox == null)
		{
			myTextBox = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/TooltipTextBox"), CanvasManager.PopupCanvas) as GameObject;
		}
		myTextBox.transform.position = (Vector2)InputManager.mousePosition + new Vector2(100f, -30f) + offset;
		tooltip = myTextBox.GetComponent<TooltipText>();
		if (GetComponent<Slider>() != null)
		{
			SetValue(GetComponent<Slider>().value);
		}
		else if (GetComponent<RadialSlider>() != null)
		{
			// The radial fill of 0 to 1 is scaled to 0 to 100, so 0.25 is shown as 25.00.
			SetValue(GetComponent<RadialSlider>().RadialImage.fillAmount * 100f);
		}
	}

	public override void MouseStopHover()
	{
		// Cleared before the base destroys the box, so a later SetValue only stores the text.
		tooltip = null;
		base.MouseStopHover();
	}

	public override void MouseDrag()
	{
		base.MouseDrag();
		// A drag with no box open changes nothing.
		if (myTextBox == null)
		{
			return;
		}
		tooltip = myTextBox.GetComponent<TooltipText>();
		if (GetComponent<Slider>() != null)
		{
			SetValue(GetComponent<Slider>().value);
		}
		else if (GetComponent<RadialSlider>() != null)
		{
			SetValue(GetComponent<RadialSlider>().RadialImage.fillAmount * 100f);
		}
	}

	public void SetValue(int value)
	{
		SetValue(value.ToString());
	}

	public void SetValue(float value)
	{
		// F2 gives two decimal places, for example 0.5 shows as 0.50.
		SetValue(value.ToString("F2"));
	}

	public void SetValue(Color32 color)
	{
		// Shown as "r,g,b"; alpha is left out.
		SetValue(string.Format("{0},{1},{2}", color.r, color.g, color.b));
	}

	public void SetValue(string value)
	{
		highlightText = value;
		if (tooltip != null)
		{
			tooltip.SetText(highlightText, offset);
		}
	}
}
