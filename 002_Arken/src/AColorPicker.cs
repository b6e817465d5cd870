using System;
using System.Collections.Generic;
using SixThreeZero.UI;
using UnityEngine;

/// <summary>
/// The colour prompt: wraps the picker, hands each chosen colour to the caller's method, keeps the
/// user's colour presets (config "ColourPresets", "#RRGGBBAA" joined by ';') and offers the
/// eyedropper. One prompt is open at a time; PromptManager re-initialises it for each caller.
/// </summary>
public class AColorPicker : MonoBehaviour
{
    public UI_ColorPicker picker;
    public Transform presetHolder;
    public GameObject presetPrefab;
    public GameObject eyedropperButton;

    /// <summary>Raised on every Initialize with the object that asked for the prompt.</summary>
    public event GameObjectEvent OnPromptInitialized;
    public event VoidEvent OnPromptClosed;

    static AColorPicker current;

    Action<Color> colourMethod;
    Color defaultColour;
    Color selectedColour;
    bool closed;

    void Awake()
    {
        current = this;
        picker.OnHexColourSelected += HexColourSelected;
        picker.SelectionCanceled.AddListener(Close);
        foreach (string hex in LoadPresets())
        {
            Color c;
            ColorUtility.TryParseHtmlString(hex, out c);
            AddPresetSwatch(c);
        }
    }

    public void Initialize(GameObject referral, Action<Color> method, Color selectedColor, Color defaultColor, bool eyedropperVisible)
    {
        colourMethod = method;
        selectedColour = selectedColor;
        defaultColour = defaultColor;
        if (eyedropperButton != null)
            eyedropperButton.SetActive(eyedropperVisible);
        OnPromptInitialized?.Invoke(referral);
    }

    public Color SelectedColour { get { return selectedColour; } }

    /// <summary>Selects c as if it were picked: the caller's method receives it.</summary>
    public void SetColor(Color c)
    {
        // The picker reports RGB only; HexColourSelected keeps the alpha set here.
        selectedColour = c;
        picker.SetSelectedColor(c);
    }

    void HexColourSelected(string hex)
    {
        Color c;
        if (ColorUtility.TryParseHtmlString("#" + hex, out c))
        {
            c.a = selectedColour.a;
            selectedColour = c;
            colourMethod?.Invoke(c);
        }
    }

    public void ResetToDefault()
    {
        SetColor(defaultColour);
    }

    public void Eyedropper()
    {
        var dropper = GetComponent<ColourEyedropper>() ?? gameObject.AddComponent<ColourEyedropper>();
        dropper.Initialize(SetColor);
    }

    /// <summary>Stores the selected colour as a preset swatch (once).</summary>
    public void AddColourPreset()
    {
        var presets = LoadPresets();
        if (presets.Contains(Hex(selectedColour)))
            return;
        presets.Add(Hex(selectedColour));
        SavePresets(presets);
        AddPresetSwatch(selectedColour);
    }

    public void RemoveColourPreset(Color c)
    {
        var presets = LoadPresets();
        presets.Remove(Hex(c));
        SavePresets(presets);
    }

    void AddPresetSwatch(Color c)
    {
        if (presetPrefab == null || presetHolder == null)
            return;
        Instantiate(presetPrefab, presetHolder).GetComponent<ColourPromptPreset>().Initialize(c, this);
    }

    static string Hex(Color c)
    {
        return "#" + ColorUtility.ToHtmlStringRGBA(c);
    }

    static List<string> LoadPresets()
    {
        return new List<string>(ConfigFileManager.GetVariable("ColourPresets").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
    }

    static void SavePresets(List<string> presets)
    {
        ConfigFileManager.SetConfigVariable("ColourPresets", string.Join(";", presets));
    }

    public void Close()
    {
        if (closed)
            return;
        closed = true;
        OnPromptClosed?.Invoke();
        Destroy(gameObject);
    }

    /// <summary>Closes the open colour prompt, if any.</summary>
    public static void ClosePicker()
    {
        if (current != null)
            current.Close();
    }

    void OnDestroy()
    {
        picker.OnHexColourSelected -= HexColourSelected;
        picker.SelectionCanceled.RemoveListener(Close);
        if (current == this)
            current = null;
    }
}
