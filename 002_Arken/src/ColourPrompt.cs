/*
 * Wraps a UI_ColorPicker as a prompt. Every hex colour the picker reports is passed on through
 * OnHexColourSelected while the prompt stays open, and the picker's SelectionCanceled event closes
 * it. Close raises OnClose at once and destroys the object one frame later, and OnDestroy detaches
 * both picker handlers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SixThreeZero.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ColourPrompt : MonoBehaviour
{
    public UI_ColorPicker colourPicker;

    public event StringEvent OnHexColourSelected;
    public event VoidEvent OnClose;


    public void Initialize(System.Action<string> action = null, System.Action closeAction = null)
    {
        Debug.Log("Colour picker initialized");
        transform.localPosition = Vector2.zero;


        if (action != null)
        {
            // Assigned rather than added, so each Initialize call replaces earlier handlers.
            OnHexColourSelected = new StringEvent(action);
        }

        if (closeAction != null)
        {
            OnClose = new VoidEvent(closeAction);
        }

        colourPicker.OnHexColourSelected += HexColourSelected;
        colourPicker.SelectionCanceled.AddListener(Close);

    }

    void HexColourSelected(string hex)
    {
        Debug.Log("HEX: " + hex);

        OnHexColourSelected?.Invoke(hex);
    }

    void Close()
    {
        StartCoroutine(ClosePromptDelay());
    }
    private void OnDestroy()
    {
        colourPicker.OnHexColourSelected -= HexColourSelected;
        colourPicker.SelectionCanceled.RemoveListener(Close);
    }

    IEnumerator ClosePromptDelay()
    {
        OnClose?.Invoke();
        yield return null;

        Destroy(gameObject);
    }
}
