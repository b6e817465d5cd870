/*
 * Shows the texture tiling and noise settings that ContentEditingManager reports for the selection
 * and forwards slider, checkbox and seed edits back to it. The panel refreshes on enable and
 * whenever the selection list changes. During a refresh the listeners are removed, so filling the
 * widgets is not sent back as new edits. Turning noise on and randomising both trigger a full
 * refresh, so every widget shows the values ContentEditingManager holds after the change.
 */
using UnityEngine;
using UnityEngine.UI;

public class TilePanel : MonoBehaviour
{
    public DrasavoSlider tileScaleSlider;
    public DrasavoSlider tileRotationSlider;
    public DrasavoSlider tileOffsetXSlider;
    public DrasavoSlider tileOffsetYSlider;

    public DrasavoCheckbox tileNoiseToggle;
    public DrasavoSlider tileNoiseScaleSlider;
    public DrasavoSlider tileNoiseAdditionSlider;
    public DrasavoInputField tileNoiseSeedInput;

    /// <summary>
    /// Fills the widgets first, then registers for selection updates. OnDisable removes the handler
    /// again, so a hidden panel does not refresh.
    /// </summary>
    void OnEnable()
    {
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    public void SetTileScale(float value)
    {
        ContentEditingManager.SetTileTexScale(value);
    }

    public void SetTileRotation(float value)
    {
        ContentEditingManager.SetTileTexRotation(value);
    }

    public void SetTilePositionOffsetX(float value)
    {
        ContentEditingManager.SetTileTexOffsetPositionX(value);
    }

    public void SetTilePositionOffsetY(float value)
    {
        ContentEditingManager.SetTileTexOffsetPositionY(value);
    }

    /// <summary>
    /// Turning noise on re-reads all values, so the scale, addition and seed widgets show what
    /// ContentEditingManager reports with noise on. Turning it off skips the refresh. The toggle is
    /// written during that refresh with listeners removed, so this method is not called again.
    /// </summary>
    public void SetTileNoiseEnabled(bool value)
    {
        ContentEditingManager.SetTileNoise(value);

        if(value)
        {
            SetCorrectValues();
        }
    }

    public void SetTileNoiseScale(float value)
    {
        ContentEditingManager.SetTileNoiseScale(value);
    }

    public void SetTileNoiseAddition(float value)
    {
        ContentEditingManager.SetTileNoiseAddition(value);
    }

    /// <summary>
    /// Accepts only text that int.TryParse can read and that is not negative. For example, "42" is
    /// applied, while "-5", "", "4.2" and numbers beyond the int range are all ignored.
    /// </summary>
    public void SetTileNoiseSeed(string value)
    {
        int pal;

        if(!int.TryParse(value, out pal))
        {
            return;
        }

        if(pal < 0)
        {
            return;
        }

        ContentEditingManager.SetTileNoiseSeed(pal);
    }

    /// <summary>
    /// Refreshes after randomising, so the sliders and the seed field show the values
    /// ContentEditingManager holds now.
    /// </summary>
    public void RandomiseTileNoise()
    {
        ContentEditingManager.TileNoiseRandomise();

        SetCorrectValues();
    }

    /// <summary>
    /// Assigning the seed text would otherwise call SetTileNoiseSeed through onValueChanged.
    /// Removing the listeners first keeps this refresh from writing values back.
    /// </summary>
    private void SetCorrectValues()
    {
        Unsubscribe();

        tileScaleSlider.value = ContentEditingManager.TileTexScale;
        tileRotationSlider.value = ContentEditingManager.TileTexRotation;
        tileOffsetXSlider.value = ContentEditingManager.TileTexOffsetX;
        tileOffsetYSlider.value = ContentEditingManager.TileTexOffsetY;

        tileNoiseToggle.isOn = ContentEditingManager.TileNoiseEnabled;
        tileNoiseScaleSlider.value = ContentEditingManager.TileNoiseScale;
        tileNoiseAdditionSlider.value = ContentEditingManager.TileNoiseAddition;
        tileNoiseSeedInput.text = ContentEditingManager.TileNoiseSeed.ToString();

        Subscribe();
    }

    /// <summary>
    /// The pairs added here have to match the ones Unsubscribe removes, one for one.
    /// </summary>
    void Subscribe()
    {
        tileScaleSlider.onValueChanged.AddListener(SetTileScale);
        tileRotationSlider.onValueChanged.AddListener(SetTileRotation);
        tileOffsetXSlider.onValueChanged.AddListener(SetTilePositionOffsetX);
        tileOffsetYSlider.onValueChanged.AddListener(SetTilePositionOffsetY);

        tileNoiseToggle.onValueChanged.AddListener(SetTileNoiseEnabled);
        tileNoiseScaleSlider.onValueChanged.AddListener(SetTileNoiseScale);
        tileNoiseAdditionSlider.onValueChanged.AddListener(SetTileNoiseAddition);
        tileNoiseSeedInput.onValueChanged.AddListener(SetTileNoiseSeed);
    }

    void Unsubscribe()
    {
        tileScaleSlider.onValueChanged.RemoveListener(SetTileScale);
        tileRotationSlider.onValueChanged.RemoveListener(SetTileRotation);
        tileOffsetXSlider.onValueChanged.RemoveListener(SetTilePositionOffsetX);
        tileOffsetYSlider.onValueChanged.RemoveListener(SetTilePositionOffsetY);

        tileNoiseToggle.onValueChanged.RemoveListener(SetTileNoiseEnabled);
        tileNoiseScaleSlider.onValueChanged.RemoveListener(SetTileNoiseScale);
        tileNoiseAdditionSlider.onValueChanged.RemoveListener(SetTileNoiseAddition);
        tileNoiseSeedInput.onValueChanged.RemoveListener(SetTileNoiseSeed);
    }

    /// <summary>
    /// Records the currently selected tiles as a MapActionPreset with MapActionManager. It is not
    /// attached to any widget in this class.
    /// </summary>
    public void SetUndoPoint()
    {
        MapAction action = new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray());

        MapActionManager.AddAction(action);
    }
}
