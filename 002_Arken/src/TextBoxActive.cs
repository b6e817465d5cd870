/*
 * Maintains the static isInTextbox flag, which SliderUIValue reads to tell whether the user is
 * typing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextBoxActive : MonoBehaviour
{
	public static bool isInTextbox;

	TMP_InputField inputField;
	// Start is called before the first frame update
	void Start()
	{
		inputField = GetComponent<TMP_InputField>();

		if (inputField == null)
			return;

		inputField.onValueChanged.AddListener(InTextbox);
	}

	public void InTextbox(bool value)
	{
		isInTextbox = value;
	}

	void InTextbox(string value)
	{
		// Edits to a focused field set the flag, and an empty value is ignored unless the flag is
		// already set. Only InTextbox(bool) clears it.
		if (isInTextbox == false && string.IsNullOrEmpty(value))
			return;

		if (!inputField.isFocused)
			return;
		
		isInTextbox = true;
	}
}
