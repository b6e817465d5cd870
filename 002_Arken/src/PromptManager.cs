/*
 * Static entry point that instantiates prompt prefabs, mostly under the popup canvas, and keeps
 * per-type state between calls. Awake sets the instance and the hash list, so it must run before
 * any static method. Text-keyed prompts are registered by the hash of their key and skipped while
 * an equal key is open. Attaching PromptClosed to a prompt's close event releases its key. The
 * colour picker and the load bar are each held as a single shared instance, which is reused or
 * refused while open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class PromptManager : MonoBehaviour
{
	/// <summary>
	/// Set by Awake; every static method that instantiates reads its prefab fields through it.
	/// </summary>
	static PromptManager instance;
    static LoadBarPrompt loadBar;
    static GameObject colourPrompt;
    /// <summary>
    /// Hash codes of the keys of open registered prompts; the error, hotkey, slider, temp and dice
    /// prompts never add to it.
    /// </summary>
    static List<int> activePromptHashes;

    public GameObject alertPromptObj;
    public GameObject bookmarkCreationPromptObj;
    public GameObject dontShowAgainPromptObj;
    public GameObject inputPromptObj;
    public GameObject errorPromptObj;
    public GameObject yesNoPromptObj;
    public GameObject colourPromptObj;
    public GameObject tempPromptObj;
    public GameObject dicePromptObj;
    public GameObject sliderPromptObj;
    public GameObject sliderBorderlessPromptObj;
    public GameObject loadbarPromptObj;
    public GameObject hotkeyPromptObj;
    void Awake() {
        instance = this;
        activePromptHashes = new List<int>();
    }
    public static void AlertPrompt(string text) {
        Debug.Log("Alert prompt: " + text);
        if (RegisterPrompt(text)) {
            var g = Instantiate(instance.alertPromptObj, CanvasManager.PopupCanvas);
            g.GetComponent<AlertPrompt>().Initialize(text, null);
            // PromptClosed is attached so that the text the prompt reports when it closes releases
            // its key.
            g.GetComponent<AlertPrompt>().OnPromptClosedString += PromptClosed;
        }
    }
    public static void BookmarkCreationPrompt(System.Action<string,string> result) {
        // Uses a fixed key, so at most one bookmark creation prompt is open at a time.
        if (RegisterPrompt("BookmarkCreation")) {
            var g = Instantiate(instance.bookmarkCreationPromptObj, CanvasManager.PopupCanvas);
            g.GetComponent<BookmarkCreationPrompt>().Initialize(result);
            g.GetComponent<BookmarkCreationPrompt>().OnPromptClosed += PromptClosed;
        }
    }
    public static void DontShowAgainAlertPrompt(string text,string promptName) {
        // Skipped entirely once the config holds true for "dontshow|" plus the prompt name; the
        // default of false shows it.
        if(!ConfigFileManager.GetVariable("dontshow|" + promptName, false)) {
            if (RegisterPrompt(text)) {
                var g = Instantiate(instance.dontShowAgainPromptObj, CanvasManager.PopupCanvas);
                g.GetComponent<DontShowAgainAlertPrompt>().Initialize(text, promptName, null);
                g.GetComponent<DontShowAgainAlertPrompt>().OnPromptClosedString += PromptClosed;
            }
        }
    }
    public static void InputPrompt(string text, System.Action<string> method, string defaultValue = "", TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard) {
        if (RegisterPrompt(text)) {
            var g = Instantiate(instance.inputPromptObj, CanvasManager.PopupCanvas);
            g.GetComponent<TextEntryPrompt>().Initialize(text, method, defaultValue, contentType);
            // TextEntryPrompt raises OnPromptClosed with its prompt text in OnDestroy, which
            // removes this key.
            g.GetComponent<TextEntryPrompt>().OnPromptClosed += PromptClosed;
        }
    }
    public static void ErrorPrompt(string message, string stackTrace) {
        // Not registered, so identical errors open separate prompts.
        var g = Instantiate(instance.errorPromptObj, CanvasManager.PopupCanvas);
        g.GetComponent<ErrorPrompt>().Initialize(message, stackTrace);
    }
    public static void YesNoPrompt(string text, System.Action<bool> method) {
        if (RegisterPrompt(text)) {
            Debug.Log("Yes no prompt: " + text);
            var g = Instantiate(instance.yesNoPromptObj, CanvasManager.PopupCanvas);
            g.GetComponent<YesNoPrompt>().Initialize(text, method);
            g.GetComponent<YesNoPrompt>().OnPromptClosed += PromptClosed;
        }
    }
    public static void ColourPrompt(GameObject referral, System.Action<Color> method, Color selectedColor, Color defaultColor,bool eyedropperVisible = true) {
        // Only the first call creates the picker at the mouse position; later calls while it
        // exists reinitialise the same object.
        if (colourPrompt == null) {
            colourPrompt = Instantiate(instance.colourPromptObj,InputManager.MousePosition,Quaternion.identity, CanvasManager.PopupCanvas);
            colourPrompt.GetComponent<AColorPicker>().OnPromptClosed += PromptClosed;
        }
        colourPrompt.GetComponent<AColorPicker>().Initialize(referral, method, selectedColor, defaultColor,eyedropperVisible);
    }

    public static GameObject GetColourPrompt {
        get { return colourPrompt; }
    }

    /// <summary>
    /// Clears the picker reference so the next ColourPrompt call creates a new one.
    /// </summary>
    static void PromptClosed() {
        colourPrompt = null;
    }

    static bool RegisterPrompt(string promptText) {
        // Returns true and records the key when it is new; e.g. two calls with "Delete?" before
        // the first closes yield true, then false.
        int h = promptText.GetHashCode();
        if (activePromptHashes.Contains(h)) {
            return false;
        }
        else {
            activePromptHashes.Add(h);
            return true;
        }
    }

    static void PromptClosed(string promptText) {
        // Removing an absent hash does nothing, so a prompt that closes twice is harmless.
        activePromptHashes.Remove(promptText.GetHashCode());
    }

    public static void TempPrompt(string text, float duration = 0) {
        // Notifications are parented to the object tagged "MessagePromptHolder" rather than to the
        // popup canvas.
        var g = GameObject.FindGameObjectWithTag("MessagePromptHolder");
        var m = Instantiate(instance.tempPromptObj, g.transform);
        m.GetComponent<TempPromptObject>().Initialize(text);
    }

    public static void DicePrompt(DiceResultCollection dice) {
        var g = GameObject.FindGameObjectWithTag("MessagePromptHolder");
        var d = Instantiate(instance.dicePromptObj, g.transform);
        d.GetComponent<DicePrompt>().Initialize(dice);
    }
    public static void HotkeyPrompt(string function) {
        var g = Instantiate(instance.hotkeyPromptObj, CanvasManager.PopupCanvas);
        g.GetComponent<HotkeyPrompt>().Initialize(function);
    }
    
    public static void SliderPrompt(string name,System.Action<float> method,float minVal,float maxVal,float currentVal,float sliderValueScale = 1f,bool showDecimal = false) {
        var g = Instantiate(instance.sliderPromptObj, CanvasManager.PopupCanvas);
        g.GetComponent<SliderPrompt>().Initialize(name, method, minVal, maxVal, currentVal,sliderValueScale,showDecimal);
    }

    public static void SliderPromptBorderless(string name, System.Action<float> method, float minVal, float maxVal, float currentVal, float sliderValueScale = 1f, bool showDecimal = false) {
        var g = Instantiate(instance.sliderBorderlessPromptObj, CanvasManager.PopupCanvas);
        g.GetComponent<SliderPrompt>().Initialize(name, method, minVal, maxVal, currentVal, sliderValueScale, showDecimal);
    }

    public static LoadBarPrompt LoadbarPrompt(string text, int max) {
        // Only one load bar exists at a time: while one is open this returns null and the caller
        // gets no handle. The title is translated first.
        if (loadBar == null)
        {
            var g = Instantiate(instance.loadbarPromptObj, CanvasManager.PopupCanvas);
            loadBar = g.GetComponent<LoadBarPrompt>();
            loadBar.Initialize(max, LocalisationManager.Translation(text));
            return g.GetComponent<LoadBarPrompt>();
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Each load bar helper does nothing when no bar is open; e.g. AdvanceLoadbar() adds 1 to the
    /// current value.
    /// </summary>
    public static void AdvanceLoadbar(int value = 1)
    {
        if (loadBar != null)
        {
            loadBar.AddCurrentValue(value);
        }
    }
    public static void SetLoadbarText(string text)
    {
        if (loadBar != null)
        {
            loadBar.SetStatusText(text);
        }
    }
    public static void CloseLoadbar()
    {
        if (loadBar != null)
        {
            loadBar.Abort();
            // Clearing the reference lets LoadbarPrompt create a new bar.
            loadBar = null;
            
        }
    }
}
