/*
 * Holds a text map tile: the string itself plus font, size, outline and style flags on top of the
 * base preset. One constructor creates a new text entry named after its text. The others build
 * from an existing tile or preset and force the category to Text. Text fields are copied only from
 * another text preset. Setters store the value and flag the renderer; text and font size also flag
 * the collider.
 */
using UnityEngine;
using CSTGames.Utility.Serialization;
using ItemUpgrades;
using System.Runtime.Serialization;

[System.Serializable]
public class DrasavoTilePresetText : DrasavoTilePresetBase
{
    private string _text;
    private string _font;
    private bool _outline;
    private SVector3 _outlineColour;
    private float _outlineWidth = 0.05f;
    private bool _bold;
    private bool _italic;
    private bool _underline;
    private float _fontSize;

    /// <summary>
    /// The name becomes "TEXT: " followed by the text, for example "TEXT: Hello". Font size stays 0
    /// until it is set.
    /// </summary>
    public DrasavoTilePresetText(string text) : base("TEXT:", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Text)
    {
        this._text = text;
        this._name = "TEXT: " + this._text;
    }
    public DrasavoTilePresetText(DrasavoMapTileBase tile) : base(tile)
    {
        this._category = DrasavoTileUpgrade.TileCategory.Text;
    }
    /// <summary>
    /// The category is forced to Text even when the source is another kind of preset; the text
    /// fields are copied only from a DrasavoTilePresetText.
    /// </summary>
    public DrasavoTilePresetText(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        this._category = DrasavoTileUpgrade.TileCategory.Text;
        if (tile is DrasavoTilePresetText)
        {
            DrasavoTilePresetText textPreset = tile as DrasavoTilePresetText;
            this._text = textPreset._text;
            this._font = textPreset._font;
            this._outline = textPreset._outline;
            this._outlineColour = textPreset._outlineColour;
            this._outlineWidth = textPreset._outlineWidth;
            this._bold = textPreset._bold;
            this._italic = textPreset._italic;
            this._underline = textPreset._underline;
            this._fontSize = textPreset._fontSize;
        }
    }

    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetText textPreset = other as DrasavoTilePresetText;
        // The category is set before the base copy, so whatever the base copy assigns to it is
        // what stays.
        this._category = DrasavoTileUpgrade.TileCategory.Text;
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
        if (textPreset == null) return;

        this._text = textPreset._text;
        this._font = textPreset._font;
        this._outline = textPreset._outline;
        this._outlineColour = textPreset._outlineColour;
        this._outlineWidth = textPreset._outlineWidth;
        this._bold = textPreset._bold;
        this._italic = textPreset._italic;
        this._underline = textPreset._underline;
        this._fontSize = textPreset._fontSize;
    }

    public string Text { get => _text; }
    public void SetText(string text)
    {
        // Text and font size are the only setters that flag the collider as well as the renderer.
        this._text = text;
        RendererUpdateRequired();
        ColliderUpdateRequired();
    }

    public string Font { get => _font; }
    public void SetFont(string font)
    {
        this._font = font;
        RendererUpdateRequired();
    }

    public float FontSize { get => _fontSize; }
    public void SetFontSize(float fontSize)
    {
        this._fontSize = fontSize;
        RendererUpdateRequired();
        ColliderUpdateRequired();
    }

    public bool Outline { get => _outline; }
    public void SetOutline(bool outline)
    {
        this._outline = outline;
        RendererUpdateRequired();
    }

    public float OutlineWidth { get => _outlineWidth; }
    public void SetOutlineWidth(float outlineWidth)
    {
        this._outlineWidth = outlineWidth;
        RendererUpdateRequired();
    }

    public Color OutlineColour
    {
        get
        {
            // A null colour is replaced with a stored black (0, 0, 0) on read, so this getter can
            // change state.
            if (this._outlineColour == null) this._outlineColour = new SVector3(0, 0, 0);
            return this._outlineColour.ToColor;
        }
    }
    public void SetOutlineColour(Color c)
    {
        this._outlineColour = SVector3.FromColor(c);
        RendererUpdateRequired();
    }
    public bool Bold { get => _bold; }
    public void SetBold(bool val)
    {
        this._bold = val;
        RendererUpdateRequired();
    }
    public bool Italic { get => _italic; }
    public void SetItalic(bool val)
    {
        this._italic = val;
        RendererUpdateRequired();
    }
    public bool Underline { get => _underline; }
    public void SetUnderline(bool val)
    {
        this._underline = val;
        RendererUpdateRequired();
    }

	[OnDeserializing]
	public void UpdateVariables(StreamingContext context) {
		// This runs before stored fields load, giving data that lacks these fields a black
		// outline, plain style and font size 24; saved values override them.
		this._outlineColour = new SVector3(0, 0, 0);
		this._bold = false;
		this._italic = false;
		this._underline = false;
		this._fontSize = 24;
	}
}
