/*
 * Collects a bookmark name and description in two input fields and hands both to a callback,
 * either on Enter or through AnswerPrompt; ClosePrompt hands back two nulls instead. Initialize
 * focuses the name field and subscribes AnswerPrompt to InputManager.OnEnter. Each answer path
 * clears OnBookmarkValuesSet after invoking it and destroys the object a frame later, and
 * OnDestroy unsubscribes and raises OnPromptClosed with "BookmarkCreation".
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BookmarkCreationPrompt : MonoBehaviour
{
    public TextButton confirmButton;
    public DrasavoInputField bookmarkNameInput;
    public DrasavoInputField bookmarkDescriptionInput;

    public event StringStringEvent OnBookmarkValuesSet;
    public event StringEvent OnPromptClosed;

    public void Initialize(System.Action<string, string> resultMethod)
    {
        transform.localPosition = Vector2.zero;
        bookmarkNameInput.Select();
        InputManager.OnEnter += AnswerPrompt;

        if (resultMethod != null)
        {
            OnBookmarkValuesSet += new StringStringEvent(resultMethod);
        }
    }

    private void Update()
    {
        // Tab moves focus between the two fields in either direction; with neither field focused
        // it does nothing.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (bookmarkNameInput.isFocused)
            {
                bookmarkDescriptionInput.Select();
                bookmarkDescriptionInput.ActivateInputField();
            }
            else if (bookmarkDescriptionInput.isFocused)
            {
                bookmarkNameInput.Select();
                bookmarkNameInput.ActivateInputField();
            }
        }
    }

    void ValueUpdated(string value)
    {
        confirmButton.interactable = !string.IsNullOrEmpty(value);
    }

    public void AnswerPrompt()
    {
        OnBookmarkValuesSet?.Invoke(bookmarkNameInput.text, bookmarkDescriptionInput.text);
        // Cleared after the call so a second Enter or a later ClosePrompt cannot report again.
        OnBookmarkValuesSet = null;
        CursorManager.SetCursor(CursorManager.CursorHovering.None);
        StartCoroutine(CloseAfterOneFrame());
    }

    public void ClosePrompt()
    {
        // Two nulls tell the callback the prompt was dismissed without values.
        OnBookmarkValuesSet?.Invoke(null, null);
        OnBookmarkValuesSet = null;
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

        OnPromptClosed?.Invoke("BookmarkCreation");
    }

}
