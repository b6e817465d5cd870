/*
 * Keeps this object's Image sprite matched to a Toggle's state, showing onToggle when it is on and
 * offToggle when it is off, and refreshes it on start, on enable and on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleReplacement : MonoBehaviour
{
	public Toggle toggleToReplace;

	public Sprite onToggle;

	public Sprite offToggle;

	private void Start()
	{
		toggleToReplace.onValueChanged.AddListener(ValueChanged);
		// The sprite is applied once at start so it is correct before the first change event.
		ValueChanged(toggleToReplace.isOn);
	}

	private void OnEnable()
	{
		ValueChanged(toggleToReplace.isOn);
	}

	public void Refresh()
	{
		ValueChanged(toggleToReplace.isOn);
	}

	private void ValueChanged(bool value)
	{
		// The passed value is ignored and isOn is read directly, so Refresh and OnEnable give the
		// same result as a change event.
		GetComponent<Image>().sprite = (toggleToReplace.isOn ? onToggle : offToggle);
	}
}
