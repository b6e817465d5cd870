/*
 * Shows the text settings that ContentEditingManager reports for the current selection and sends
 * the user's edits back to it. On enable it registers for selection-list updates, fills the
 * widgets, and starts a coroutine that focuses the text field. SetCorrectValues removes every
 * widget listener before writing values and adds them back afterwards, so filling the widgets is
 * not taken as a new edit. Text changes are stored only while exactly one item is selected.
 * Finishing an edit with empty text deletes the tiles and hides the panel.
 */
using Crosstales;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TextCustomisePanel : MonoBehaviour
{
    [Header("Core")]
    public DrasavoInputField textField;

    public DrasavoInputField textFontSizeField;
    public DrasavoColourSelector textColourSelector;
    public DrasavoCheckbox outlineToggle;
    public DrasavoSlider outlineWidth;
    public DrasavoColourSelector outlineColour;

    public DrasavoCheckbox boldToggle;
    public DrasavoCheckbox italicToggle;
    public DrasavoCheckbox underlineToggle;

    /// <summary>
    /// The handler added here is removed in OnDisable, so a disabled panel does not keep refreshing
    /// on selection changes.
    /// </summary>
    private void OnEnable()
    {
        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
        SetCorrectValues();
        StartCoroutine(SelectTextField());
    }

    void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    /// <summary>
    /// Selecting and moving the caret each happen on a later frame than OnEnable.
    /// MoveTextEnd(false) puts the caret after the existing text with nothing highlighted.
    /// </summary>
    IEnumerator SelectTextField()
    {
        yield return null;

        textField.Select();

        yield return null;

        textField.MoveTextEnd(false);
    }

    /// <summary>
    /// Setting text, isOn or value can raise the widgets' change events. With the listeners
    /// removed, those writes do not call back into ContentEditingManager.
    /// </summary>
    void SetCorrectValues()
    {
        Unsubscribe();

        textField.text = ContentEditingManager.CurrentText;
        // "F1" keeps one decimal, so a size of 12.34 shows as "12.3".
        textFontSizeField.text = ContentEditingManager.TextFontSize.ToString("F1");

        textColourSelector.ExternalSetColour(ContentEditingManager.Tint);

        outlineToggle.isOn = ContentEditingManager.TextOutline;
        outlineWidth.value = ContentEditingManager.TextOutlineWidth;
        // The two colour selectors are filled here but have no listeners in Subscribe. Their
        // changes go through SetColour and SetOutlineColour instead.
        outlineColour.ExternalSetColour(ContentEditingManager.TextOutlineColour);

        boldToggle.isOn = ContentEditingManager.TextBold;
        italicToggle.isOn = ContentEditingManager.TextItalic;

        underlineToggle.isOn = ContentEditingManager.TextUnderline;

        Subscribe();
    }

    /// <summary>
    /// Runs on every keystroke. With zero or several items selected, the field changes but nothing
    /// is stored.
    /// </summary>
    void SetText(string text)
    {
        if(SelectedContentManager.NoOfSelectedContent == 1)
        {
            ContentEditingManager.SetNewText(text);
        }
    }

    /// <summary>
    /// Runs on end-edit rather than on each keystroke, so clearing the field partway through typing
    /// deletes nothing. Both null and "" count as empty. Deactivating the panel triggers OnDisable,
    /// which drops the selection handler.
    /// </summary>
    void CheckTextIsEmpty(string text)
    {
        if (SelectedContentManager.NoOfSelectedContent == 1)
        {
            if (string.IsNullOrEmpty(text))
            {
                TileManager.instance.DeleteTilesExternal();

                gameObject.SetActive(false);
            }            
        }      
    }

    /// <summary>
    /// Gives the selector ContentEditingManager.SetTint as the callback along with the current
    /// tint.
    /// </summary>
    public void SetColour()
    {
        textColourSelector.SelectColour(ContentEditingManager.SetTint, ContentEditingManager.Tint, Color.white);
    }

    /// <summary>
    /// Empty text, text that float.TryParse rejects, and values up to 0.01 are all ignored. For
    /// example, "0.01" is dropped, "0.02" is applied, and "abc" is dropped.
    /// </summary>
    public void SetFontSize(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }

        float pal;

        if(!float.TryParse(val, out pal))
        {
            return;
        }

        if(pal <= 0.01f)
        {
            return;
        }

        ContentEditingManager.SetTextFontSize(pal);
    }

    void SetOutline(bool val)
    {
        ContentEditingManager.SetTextOutline(val);
    }

    void SetOutlineWidth(float val)
    {
        ContentEditingManager.SetTextOutlineWidth(val);
    }

    public void SetOutlineColour()
    {
        outlineColour.SelectColour(ContentEditingManager.SetTextOutlineColour, ContentEditingManager.TextOutlineColour, Color.black);
    }

    void SetBold(bool val)
    {
        ContentEditingManager.SetTextBold(val);
    }

    void SetItalic(bool val)
    {
        ContentEditingManager.SetTextItalic(val);
    }

    void SetUnderline(bool val)
    {
        ContentEditingManager.SetTextUnderline(val);
    }

    /// <summary>
    /// Has to add exactly the pairs that Unsubscribe removes. A pair added without being removed
    /// would fire twice after the next refresh.
    /// </summary>
    void Subscribe()
    {
        textField.onValueChanged.AddListener(SetText);
        textField.onEndEdit.AddListener(CheckTextIsEmpty);

        textFontSizeField.onValueChanged.AddListener(SetFontSize);
        outlineToggle.onValueChanged.AddListener(SetOutline);
        outlineWidth.onValueChanged.AddListener(SetOutlineWidth);

        boldToggle.onValueChanged.AddListener(SetBold);
        italicToggle.onValueChanged.AddListener(SetItalic);
        underlineToggle.onValueChanged.AddListener(SetUnderline);
    }

    void Unsubscribe()
    {
        textField.onValueChanged.RemoveListener(SetText);
        textField.onEndEdit.RemoveListener(CheckTextIsEmpty);

        textFontSizeField.onValueChanged.RemoveListener(SetFontSize);
        outlineToggle.onValueChanged.RemoveListener(SetOutline);
        outlineWidth.onValueChanged.RemoveListener(SetOutlineWidth);

        boldToggle.onValueChanged.RemoveListener(SetBold);
        italicToggle.onValueChanged.RemoveListener(SetItalic);
        underlineToggle.onValueChanged.RemoveListener(SetUnderline);
    }

    /// <summary>
    /// ToArray captures the selection as it stands at this call. Later changes to SelectedTiles do
    /// not change which tiles the action holds.
    /// </summary>
    public void SetUndoPoint()
    {
        MapAction action = new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray());

        MapActionManager.AddAction(action);
    }
}
