/*
 * Text input popup. Initialize shows the question, focuses the field with its default value and
 * content type, and routes Enter to AnswerPrompt. AnswerPrompt passes the typed text and
 * ClosePrompt passes null to the caller's method. OnDestroy raises OnPromptClosed with the
 * question text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class TextEntryPrompt : MonoBehaviour
    {
    public DrasavoText promptText;
    public TextButton confirmButton;
    public DrasavoInputField textInput;

    public event StringEvent OnPromptAnswered;
    public event StringEvent OnPromptClosed;
    string myText;
    public void Initialize(string value, System.Action<string> resultMethod,string defaultValue,TMP_InputField.ContentType contentType)
	{
		transform.localPosition = Vector2.zero;
		myText = value;
		promptText.Text = value;
		textInput.Select();
		textInput.text = defaultValue;
		textInput.contentType = contentType;
		InputManager.OnEnter += AnswerPrompt;
		if (resultMethod != null)
		{
			OnPromptAnswered += resultMethod.Invoke;
		}
	}

	void ValueUpdated(string value)
	{
		confirmButton.interactable = !string.IsNullOrEmpty(value);
	}

	public void AnswerPrompt()
	{
		string result = textInput.text;
		if (OnPromptAnswered != null)
		{
			OnPromptAnswered(result);
		}
		// Clearing the event makes the callback run at most once, even if Enter fires again before
		// the delayed destroy.
		OnPromptAnswered = null;
		CursorManager.SetCursor(CursorManager.CursorHovering.None); //Fix for cursor going invisible after folder browse
		StartCoroutine(CloseAfterOneFrame());
	}

	public void ClosePrompt()
	{
		if (OnPromptAnswered != null)
		{
			OnPromptAnswered(null);
		}
		OnPromptAnswered = null;
		StartCoroutine(CloseAfterOneFrame());
	}
	System.Collections.IEnumerator CloseAfterOneFrame()
	{
		yield return null;
		Destroy(this.gameObject);
	}

	void OnDestroy()
	{
		InputManager.OnEnter -= AnswerPrompt;

		if (OnPromptClosed != null)
		{
			OnPromptClosed(myText);
		}
		
	}

}
