/*
 * Lets a UI image act as a colour swatch. It opens the shared colour prompt, writes the picked
 * colour to its own Image and to an optional ArkenImageButton, and forwards the colour to a
 * callback supplied by the caller. SelectColour hooks this selector to the prompt's initialise and
 * close events. When the prompt closes, or is initialised for another object, the handlers are
 * removed and the prompt reference is cleared, so the next SelectColour opens the prompt again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ArkenColourSelector : MonoBehaviour {
    Action<Color> colourMethod;
    GameObject myPrompt;

    /// <summary>
    /// Without a separate default, the colour the picker opens with is also the one it resets to.
    /// </summary>
    public void SelectColour(Action<Color> method, Color selectedColor) {
        SelectColour(method, selectedColor, selectedColor);
    }

    /// <summary>
    /// The callback is replaced on every call, but a new prompt is only opened when this selector
    /// has none open.
    /// </summary>
    public void SelectColour(Action<Color> method, Color selectedColor, Color defaultColor) {
        colourMethod = method;
        if (myPrompt == null) {
            PromptManager.ColourPrompt(gameObject, SetColour, selectedColor, defaultColor, true);
            myPrompt = PromptManager.GetColourPrompt;

            myPrompt.GetComponent<AColorPicker>().OnPromptInitialized += PromptInitialized;
            myPrompt.GetComponent<AColorPicker>().OnPromptClosed += PromptClosed;
        }
    }

    /// <summary>
    /// The prompt passes in the object it was opened for. Any other object means the prompt now
    /// serves someone else, so this selector detaches from it.
    /// </summary>
    void PromptInitialized(GameObject o) {
        if (o != gameObject)
        {
            PromptClosed();
        }
    }
    
    public Color CurrentColor
    {
        get
        {
            if (GetComponent<Image>() == null)
            {
                return Color.white;
            }
            return GetComponent<Image>().color;
        }
    }

    public void SetColour(Color c) {
        GetComponent<Image>().color = c;
        if (GetComponent<ArkenImageButton>() != null) {
            GetComponent<ArkenImageButton>().SetDefaultColour(c);
        }
        if (colourMethod != null) {
            colourMethod(c);
        }
    }
        
    /// <summary>
    /// Does what SetColour does but never invokes the callback, so code can set the swatch without
    /// it being reported as a picked colour.
    /// </summary>
    public void ExternalSetColour(Color c) {
        GetComponent<Image>().color = c;
        if (GetComponent<ArkenImageButton>() != null)
        {
            GetComponent<ArkenImageButton>().SetDefaultColour(c);
        }
    }

    void PromptClosed() {
        if (myPrompt != null) {
            myPrompt.GetComponent<AColorPicker>().OnPromptInitialized -= PromptInitialized;
            myPrompt.GetComponent<AColorPicker>().OnPromptClosed -= PromptClosed;
            myPrompt = null;
        }
    }

    /// <summary>
    /// Removes both handlers before destroying the prompt object and forgetting it.
    /// </summary>
    void OnDestroy() {
        if (myPrompt != null) {
            myPrompt.GetComponent<AColorPicker>().OnPromptInitialized -= PromptInitialized;
            myPrompt.GetComponent<AColorPicker>().OnPromptClosed -= PromptClosed;
        }
        Destroy(myPrompt);
        myPrompt = null;
    }
}
