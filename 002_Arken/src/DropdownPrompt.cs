/*
 * Asks the user to pick one string from a dropdown built from the given list and passes the chosen
 * option's text to a callback, either on Enter or through AnswerPrompt; ClosePrompt passes null
 * instead. Both paths clear OnPromptAnswered after invoking it, so the callback runs once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DropdownPrompt : MonoBehaviour
{
    public DrasavoText promptText;
    public TextButton confirmButton;
    public DrasavoDropdown dropdownInput;

    public event StringEvent OnPromptAnswered;

    public void Initialize(string value, System.Action<string> resultMethod, List<string> dropdownValues)
    {
        transform.localPosition = Vector2.zero;
        promptText.Text = value;

        TMPro.TMP_Dropdown.OptionDataList d = new TMPro.TMP_Dropdown.OptionDataList();

        // Options keep the list's order, so dropdown index n shows dropdownValues[n].
        foreach(var v in dropdownValues)
        {
            var op = new TMPro.TMP_Dropdown.OptionData(v);
            d.options.Add(op);
        }

        dropdownInput.options = d.options;
        dropdownInput.RefreshShownValue();

        InputManager.OnEnter += AnswerPrompt;

        if (resultMethod != null)
        {
            // Added with +=, so handlers from earlier Initialize calls stay attached.
            OnPromptAnswered += new StringEvent(resultMethod);
        }
    }

    void ValueUpdated(string value)
    {
        confirmButton.interactable = !string.IsNullOrEmpty(value);
    }

    public void AnswerPrompt()
    {
        // Reads the text at the selected index, so the list passed to Initialize needs at least
        // one entry.
        string val = dropdownInput.options[dropdownInput.value].text;
        OnPromptAnswered?.Invoke(val);
        OnPromptAnswered = null;
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        // Unlike ClosePrompt, this destroys the object at once rather than a frame later.
        Destroy(gameObject);
    }

    public void ClosePrompt()
    {
        // A null answer tells the callback the prompt was dismissed.
        OnPromptAnswered?.Invoke(null);
        OnPromptAnswered = null;
        StartCoroutine(CloseAfterOneFrame());
    }

    IEnumerator CloseAfterOneFrame()
    {
        yield return null;
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        InputManager.OnEnter -= AnswerPrompt;
    }
}
