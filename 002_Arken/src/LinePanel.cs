/*
 * Connects the line settings panel's sliders and checkboxes to ContentEditingManager, which
 * applies each value to the selected lines. Buttons also reverse the line's points or flip it
 * horizontally or vertically. On enable and on each selection change, SetCorrectValues copies the
 * manager's line values into the controls, with the listeners detached during the copy and
 * reattached afterwards. SetUndoPoint records the selected tiles with MapActionManager.
 */
using UnityEngine;

public class LinePanel : MonoBehaviour
{
    public DrasavoSlider lineWidth;
    public DrasavoSlider startTaper;
    public DrasavoSlider endTaper;
    public DrasavoSlider lineScroll;
    public DrasavoCheckbox lineWorldspaceToggle;
    public DrasavoCheckbox lineFadeToggle;
    public DrasavoCheckbox lineFadeDirectionToggle;
    public DrasavoSlider lineFadeStartPoint;

    void OnEnable()
    {
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    /// <summary>
    /// Each setter passes the control's raw value straight to ContentEditingManager; no clamping or
    /// conversion happens here.
    /// </summary>
    public void SetLineWidth(float value)
    {
        ContentEditingManager.SetLineWidth(value);
    }

    public void SetLineStartTaper(float value)
    {
        ContentEditingManager.SetLineStartTaper(value);
    }

    public void SetLineEndTaper(float value)
    {
        ContentEditingManager.SetLineEndTaper(value);
    }

    public void SetLineScroll(float value)
    {
        ContentEditingManager.SetLineScrollPos(value);
    }

    public void SetLineWorldspaceTexture(bool value)
    {
        ContentEditingManager.SetLineWorldspaceTexture(value);
    }

    public void SetLineFade(bool value)
    {
        ContentEditingManager.SetLineFadeout(value);
    }

    public void SetLineFadeDirection(bool value)
    {
        ContentEditingManager.SetLineFadeDirectionFlipped(value);
    }

    public void SetLineFadeStartPoint(float value)
    {
        ContentEditingManager.SetLineFadeStartPosition(value);
    }

    /// <summary>
    /// The three flip buttons act on the selection immediately and do not refresh the controls
    /// afterwards.
    /// </summary>
    public void FlipLinePoints()
    {
        ContentEditingManager.FlipLinePoints();
    }

    public void FlipX()
    {
        ContentEditingManager.FlipHorizontal();
    }

    public void FlipY()
    {
        ContentEditingManager.FlipVertical();
    }

    void SetCorrectValues()
    {
        // Unsubscribing first keeps the writes below from firing SetLineWidth and the other
        // setters, which would otherwise push the same values back to the selection while they are
        // only being displayed.
        Unsubscribe();

        // The stored width is shown divided by 2.56, so a LineWidth of 5.12 puts the slider at 2.
        lineWidth.value = ContentEditingManager.LineWidth / 2.56f;
        startTaper.value = ContentEditingManager.LineTaperStart;
        endTaper.value = ContentEditingManager.LineTaperEnd;
        lineScroll.value = ContentEditingManager.LineScrollPosition;
        lineWorldspaceToggle.isOn = ContentEditingManager.LineWorldspaceTexture;
        lineFadeToggle.isOn = ContentEditingManager.LineFadeOut;
        lineFadeDirectionToggle.isOn = ContentEditingManager.LineFadeFlipped;
        lineFadeStartPoint.value = ContentEditingManager.LineFadeStartPoint;

        Subscribe();
    }

    /// <summary>
    /// Subscribe and Unsubscribe must list the same control and handler pairs; otherwise a refresh
    /// would leave a handler added twice or lost.
    /// </summary>
    void Subscribe()
    {
        lineWidth.onValueChanged.AddListener(SetLineWidth);
        startTaper.onValueChanged.AddListener(SetLineStartTaper);
        endTaper.onValueChanged.AddListener(SetLineEndTaper);
        lineScroll.onValueChanged.AddListener(SetLineScroll);
        lineWorldspaceToggle.onValueChanged.AddListener(SetLineWorldspaceTexture);
        lineFadeToggle.onValueChanged.AddListener(SetLineFade);
        lineFadeDirectionToggle.onValueChanged.AddListener(SetLineFadeDirection);
        lineFadeStartPoint.onValueChanged.AddListener(SetLineFadeStartPoint);
    }

    void Unsubscribe()
    {
        lineWidth.onValueChanged.RemoveListener(SetLineWidth);
        startTaper.onValueChanged.RemoveListener(SetLineStartTaper);
        endTaper.onValueChanged.RemoveListener(SetLineEndTaper);
        lineScroll.onValueChanged.RemoveListener(SetLineScroll);
        lineWorldspaceToggle.onValueChanged.RemoveListener(SetLineWorldspaceTexture);
        lineFadeToggle.onValueChanged.RemoveListener(SetLineFade);
        lineFadeDirectionToggle.onValueChanged.RemoveListener(SetLineFadeDirection);
        lineFadeStartPoint.onValueChanged.RemoveListener(SetLineFadeStartPoint);
    }


    /// <summary>
    /// As in the lighting panel, a MapActionPreset of the currently selected tiles is added to
    /// MapActionManager.
    /// </summary>
    public void SetUndoPoint()
    {
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
    }
}
