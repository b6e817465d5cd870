/*
 * Passes text-placement settings from a panel into MapPlacementOptions and restarts text placement
 * on PlaceMapTile after each change. On enable it starts placement and focuses the text field.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPlacementPanel : MonoBehaviour
{
    public DrasavoInputField textField;
    public DrasavoColourSelector textColourSelector;
    public DrasavoColourSelector outlineColour;

    private void Start()
    {
        // The outline selector starts black, matching the black passed to its picker in
        // StartOutlineColourSelection.
        outlineColour.ExternalSetColour(Color.black);
    }

    private void OnEnable()
    {
        SetTextPlacement();
        StartCoroutine(SelectTextField());
    }

    private IEnumerator SelectTextField()
    {
        // Waits one frame before selecting the field.
        yield return null;
        textField.Select();
    }

    public void SetTextPlacement()
    {
        TextPlacementCheck();
    }

    private void ForceRefresh()
    {
        TextPlacementCheck();
    }

    private void TextPlacementCheck()
    {
        // Placement starts only once both the input field and the stored placement text are
        // non-empty. The setters store their values before this check, so those values still apply
        // once text is entered.
        if (string.IsNullOrEmpty(textField.text) || string.IsNullOrEmpty(MapPlacementOptions.placementText))
            return;
        
        PlaceMapTile.instance.TextPlacement();
    }

    public void StartTextColourSelection()
    {
		textColourSelector.SelectColour(SetColour, textColourSelector.CurrentColor, Color.white);
	}

	public void SetColour(Color c)
    {
        MapPlacementOptions.textColour = c;
        TextPlacementCheck();
    }

    public void SetText(string val)
    {
        MapPlacementOptions.placementText = val;
        TextPlacementCheck();
    }

    public void SetFontSize(string val)
    {
        // Empty or unparsable text is ignored, as is any size of 1 or less. For example, "1" keeps
        // the old size, while "1.5" is stored.
        if (string.IsNullOrEmpty(val))
            return;

        if (!float.TryParse(val, out float f))
            return;

        if (f <= 1f)
            return;

        MapPlacementOptions.textFontSize = f;
        TextPlacementCheck();
    }

    public void SetOutline(bool val)
    {
        MapPlacementOptions.textOutline = val;
        TextPlacementCheck();
    }

	public void SetOutlineWidth(float val)
	{
		MapPlacementOptions.textOutlineWidth = val;
		TextPlacementCheck();
	}

	public void StartOutlineColourSelection()
    {
		// The outline picker opens at the selector's current colour and delivers its result to
		// SetOutlineColour.
		outlineColour.SelectColour(SetOutlineColour, outlineColour.CurrentColor, Color.black);
	}

	public void SetOutlineColour(Color c)
	{
		MapPlacementOptions.textOutlineColour = c;
		TextPlacementCheck();
	}

	public void SetBold(bool val)
    {
        MapPlacementOptions.textBold = val;
        TextPlacementCheck();
    }

    public void SetItalic(bool val)
    {
        MapPlacementOptions.textItalic = val;
        TextPlacementCheck();
    }

    public void SetUnderline(bool val)
    {
        MapPlacementOptions.textUnderline = val;
        TextPlacementCheck();
    }
}
