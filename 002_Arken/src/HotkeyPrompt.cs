/*
 * Captures a hotkey for one function and assigns it on confirm. The hotkey is either a key
 * combination from the keyboard or an app ID received over OSC at "/HKEYAPP", and the prompt shows
 * which functions already use it. Initialize pauses HotkeyManager input, subscribes Enter to
 * ConfirmHotkey and binds the OSC address; OnDestroy undoes all three. While currentHotkey is
 * null, Update shows the held modifiers and polls keys. Once a key or an OSC message sets it,
 * polling stops until ResetHotkey clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using extOSC;
using extOSC.Core;

public class HotkeyPrompt : MonoBehaviour {
    public DrasavoText functionText;
    public DrasavoText keyText;
    public DrasavoText statusText;
    public TextButton confirmButton;
    public TextButton resetButton;

    public event StringEvent OnPromptAnswered;
    string hotkeyFunction;
    /// <summary>
    /// Null until a key or OSC message is captured; Update, ConfirmHotkey and
    /// ConfirmHotkeyWithOverwrite all check this.
    /// </summary>
    HotkeyManager.Hotkey currentHotkey;
    IOSCBind hotkeyAppBind;
    public void Initialize(string function) {
        transform.localPosition = Vector2.zero;
        hotkeyFunction = function;
        functionText.Text = GetFunctionText(function);
        HotkeyManager.PauseInput(true);
        InputManager.OnEnter += ConfirmHotkey;
        hotkeyAppBind = OSCReceiver.instance.Bind("/HKEYAPP", ReadHotkeyAppInput);
    }
    /// <summary>
    /// Slider functions arrive as "SLIDER|name|value" and are shown as the name and the value times
    /// 100, e.g. "SLIDER|Volume|0.5" gives "Volume: 50". An unparsable value returns null; other
    /// functions are shown unchanged.
    /// </summary>
    string GetFunctionText(string function) {
        string desc = "";
        if (function.StartsWith("SLIDER")) //Slider hotkey
        {
            string[] split = function.Split('|');
            float currentValue = 0;
            if (!float.TryParse(split[2], out currentValue)) {
                return null;
            }
            desc = split[1] + ": " + (currentValue*100);
        }
        else {
            desc = function;
        }
        return desc;
    }
    void Update() {
        
        if (currentHotkey == null) {
            // The label starts with a space and gains one "X + " part per held modifier, e.g. Ctrl
            // and Alt give " Ctrl + Alt + ".
            string t = " ";
            if (InputManager.CtrlHeld) {
                t += "Ctrl + ";
            }
            if (InputManager.ShiftHeld) {
                t += "Shift + ";
            }
            if (InputManager.AltHeld) {
                t += "Alt + ";
            }
            keyText.Text = t;
            ReadKeyInput();
        }
    }
    void ReadKeyInput() {
        // Walks every KeyCode each frame. If several non-modifier keys go down in one frame, the
        // last in enum order is kept, and the existing-use check runs for each of them.
        foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) {
            if (!IsModifierKey(k)) {
                if (Input.GetKeyDown(k)) {
                    HotkeyManager.Hotkey h = new HotkeyManager.Hotkey((int)k, InputManager.CtrlHeld, InputManager.ShiftHeld, InputManager.AltHeld,false,false);
                    currentHotkey = h;
                    keyText.Text = currentHotkey.ToString();
                    TestForExistingFunction();
                }
            }
        }
    }
    void ReadHotkeyAppInput(OSCMessage message) {
        Debug.Log("Message received: " + message);
        string parameter;
        if (OSCUtilities.ToString(message, out parameter)) {
            HotkeyManager.Hotkey h = new HotkeyManager.Hotkey(parameter, false, false);
            currentHotkey = h;
            keyText.text = "App: " + h.AppID;
            TestForExistingFunction();
        }
    }
    void TestForExistingFunction() {
        // Lists every function HotkeyManager reports for the captured hotkey, then enables Reset
        // and Confirm, which ResetHotkey disables again.
        List<string> functions = HotkeyManager.FunctionForHotkey(currentHotkey);
        if (functions.Count > 0) {
            string t = "This hotkey is currently assigned to the following functions:\n";
            foreach(string f in functions) {
                t += f + "\n";
            }
            statusText.Text = t;
        }
        else {
            statusText.Text = "This hotkey is not currently in use";
        }
        resetButton.interactable = true;
        confirmButton.interactable = true;
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }
    bool IsModifierKey(KeyCode k) {
        // Excludes modifiers, mouse buttons and Return/KeypadEnter, so a keyboard hotkey has a
        // main key and Enter stays free to confirm through InputManager.OnEnter.
        return k == KeyCode.LeftControl || k == KeyCode.RightControl || 
            k == KeyCode.AltGr || k == KeyCode.LeftAlt || k == KeyCode.RightAlt ||
            k == KeyCode.LeftMeta || k == KeyCode.RightMeta ||
            k == KeyCode.LeftShift || k == KeyCode.RightShift ||
            k == KeyCode.LeftCommand || k == KeyCode.RightCommand ||
            k == KeyCode.LeftApple || k == KeyCode.RightApple ||
            k == KeyCode.Return || k == KeyCode.KeypadEnter ||
            k.ToString().Contains("Mouse") ||
            k == KeyCode.LeftWindows || k == KeyCode.RightWindows;
    }
    void ValueUpdated(string value) {
        confirmButton.interactable = !string.IsNullOrEmpty(value);
    }
    public void ConfirmHotkey() {
        // Enter calls this too. With nothing captured it does nothing; otherwise it assigns with
        // false as the last argument, where ConfirmHotkeyWithOverwrite passes true.
        if (currentHotkey == null) {
            return;
        }
        HotkeyManager.AssignHotkey(hotkeyFunction, currentHotkey, false);
        ClosePrompt();
    }
    public void ConfirmHotkeyWithOverwrite() {
        if (currentHotkey == null) {
            return;
        }
        HotkeyManager.AssignHotkey(hotkeyFunction, currentHotkey,true);
        ClosePrompt();
    }
    public void ResetHotkey() {
        currentHotkey = null;
        statusText.Text = " ";
        resetButton.interactable = false;
        confirmButton.interactable = false;
        UIUtilities.RefreshLayoutOneFrameDelay(transform as RectTransform);
    }
    public void ClosePrompt() {
        // Raises OnPromptAnswered with null and clears it so listeners are called once; the object
        // is destroyed a frame later.
        if (OnPromptAnswered != null) {
            OnPromptAnswered(null);
        }
        OnPromptAnswered = null;
        StartCoroutine(CloseAfterOneFrame());
    }
    IEnumerator CloseAfterOneFrame() {
        yield return null;
        Destroy(this.gameObject);
    }

    void OnDestroy() {
        InputManager.OnEnter -= ConfirmHotkey;
        // Unbinds only when a bind was made and a receiver instance still exists; HotkeyManager
        // input is resumed either way.
        if (hotkeyAppBind != null && OSCReceiver.instance != null) {
            OSCReceiver.instance.Unbind(hotkeyAppBind);
        }
        HotkeyManager.PauseInput(false);
    }
}
