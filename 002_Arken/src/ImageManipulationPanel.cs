/*
 * Binds sliders, checkboxes and colour selectors to the selected content's image settings in
 * ContentEditingManager. These cover hue, saturation, brightness, opacity, tint, the IgnoresTOD
 * flag and chroma-key settings. Values are loaded on enable and on each selection change, and
 * control changes are written straight back. Colour selectors use no listeners: SetTint and the
 * chroma colour methods pass a ContentEditingManager setter to SelectColour instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageManipulationPanel : MonoBehaviour
{
    public DrasavoSlider hueSlider;
    public DrasavoSlider satSlider;
    public DrasavoSlider briSlider;
    public DrasavoSlider opaSlider;

    public DrasavoColourSelector tintSelection;
    public DrasavoCheckbox ignoreTODToggle;

    public DrasavoCheckbox chromaEnabledToggle;
    public DrasavoColourSelector chromaColourSelection;
    public DrasavoSlider chromaToleranceSlider;
    public DrasavoColourSelector chromaColourReplacementSelection;
    public DrasavoSlider chromaReplacementAlphaSlider;

    private void OnEnable()
    {
        SetCorrectValues();
        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    private void SetCorrectValues()
    {
        // Listeners are detached while loading, so writing control values reaches no setter and
        // leaves the selection unchanged. Removing before Subscribe re-adds them also keeps
        // listeners from doubling up across reloads.
        Unsubscribe();

        hueSlider.value = ContentEditingManager.Hue;
        satSlider.value = ContentEditingManager.Saturation;
        briSlider.value = ContentEditingManager.Brightness;
        opaSlider.value = ContentEditingManager.Opacity;

        tintSelection.ExternalSetColour(ContentEditingManager.Tint);
        ignoreTODToggle.isOn = ContentEditingManager.IgnoresTOD;

        chromaEnabledToggle.isOn = ContentEditingManager.ChromaKeyEnabled;
        chromaColourSelection.ExternalSetColour(ContentEditingManager.ChromaKeyColour);
        chromaToleranceSlider.value = ContentEditingManager.ChromaKeyTolerance;
        chromaColourReplacementSelection.ExternalSetColour(ContentEditingManager.ChromaKeyReplacementColour);
        chromaReplacementAlphaSlider.value = ContentEditingManager.ChromaKeyReplacementAlpha;

        Subscribe();
    }

    /// <summary>
    /// ManipReset runs first. Then the hue, saturation, brightness and opacity sliders are set to
    /// 0.5, 0.5, 0.5 and 1 and the tint to white, with listeners off so the setters are not called
    /// again. The chroma-key controls and the IgnoresTOD toggle are not touched here.
    /// </summary>
    public void ResetValues()
    {
        ContentEditingManager.ManipReset();

        Unsubscribe();

        hueSlider.value = 0.5f;
        satSlider.value = 0.5f;
        briSlider.value = 0.5f;
        opaSlider.value = 1f;

        tintSelection.SetColour(Color.white);

        Subscribe();
    }

    public void SetHue(float value)
    {
        ContentEditingManager.SetHue(value);
    }

    public void SetSaturation(float value)
    {
        ContentEditingManager.SetSaturation(value);
    }

    public void SetBrightness(float value)
    {
        ContentEditingManager.SetBrightness(value);
    }

    public void SetOpacity(float value)
    {
        ContentEditingManager.SetOpacity(value);
    }

    public void SetTint()
    {
        // Passes the setter to call, the current tint and white. The chroma colour methods pass
        // black in that third place.
        tintSelection.SelectColour(ContentEditingManager.SetTint, ContentEditingManager.Tint, Color.white);
    }

    public void SetChromakeyEnabled(bool enabled)
    {
        ContentEditingManager.SetChromaKeyEnabled(enabled); 
    }

    public void SetChromakeyColour()
    {
        chromaColourSelection.SelectColour(ContentEditingManager.SetChromaKeyColour, ContentEditingManager.ChromaKeyColour, Color.black);
    }

    public void SetChromakeyTolerance(float value)
    {
        ContentEditingManager.SetChromaKeyTolerance(value);
    }

    public void SetChromakeyReplacementColour()
    {
        chromaColourReplacementSelection.SelectColour(ContentEditingManager.SetChromaKeyReplacementColour, ContentEditingManager.ChromaKeyReplacementColour, Color.black);
    }

    public void SetChromakeyAlpha(float value)
    {
        ContentEditingManager.SetChromaKeyReplacementAlpha(value);
    }

    public void SetIgnoreTOD(bool val)
    {
        ContentEditingManager.SetIgnoresTOD(val);
    }

    /// <summary>
    /// Covers only sliders and checkboxes; colour selectors report back through the callbacks given
    /// to SelectColour.
    /// </summary>
    private void Subscribe()
    {
        hueSlider.onValueChanged.AddListener(SetHue);
        satSlider.onValueChanged.AddListener(SetSaturation);
        briSlider.onValueChanged.AddListener(SetBrightness);
        opaSlider.onValueChanged.AddListener(SetOpacity);
        ignoreTODToggle.onValueChanged.AddListener(SetIgnoreTOD);

        chromaEnabledToggle.onValueChanged.AddListener(SetChromakeyEnabled);
        chromaToleranceSlider.onValueChanged.AddListener(SetChromakeyTolerance);
        chromaReplacementAlphaSlider.onValueChanged.AddListener(SetChromakeyAlpha);
    }

    private void Unsubscribe()
    {
        hueSlider.onValueChanged.RemoveListener(SetHue);
        satSlider.onValueChanged.RemoveListener(SetSaturation);
        briSlider.onValueChanged.RemoveListener(SetBrightness);
        opaSlider.onValueChanged.RemoveListener(SetOpacity);
        ignoreTODToggle.onValueChanged.RemoveListener(SetIgnoreTOD);

        chromaEnabledToggle.onValueChanged.RemoveListener(SetChromakeyEnabled);
        chromaToleranceSlider.onValueChanged.RemoveListener(SetChromakeyTolerance);
        chromaReplacementAlphaSlider.onValueChanged.RemoveListener(SetChromakeyAlpha);
    }

    /// <summary>
    /// Adds to MapActionManager one MapActionPreset built from the tiles selected when the call is
    /// made.
    /// </summary>
    public void SetUndoPoint()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
    }
}
