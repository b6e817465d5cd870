using UnityEngine;

// A custom panel for our wall/barriers UI
public class BarrierPlacementPanel : MonoBehaviour
{
    public DrasavoCheckbox blockLightToggle, blockVisionToggle, blockSoundToggle, blockMovementToggle, toggleableToggle, oneWayToggle, oneWayDirectionToggle;
    public DrasavoButton wallPresetBtn, doorPresetBtn, windowPresetBtn, illusionPresetBtn, customPresetBtn;
    bool initialized;

    /// <summary>
    /// Loads the stored flags into the toggles first, so the preset buttons are worked out from the
    /// current settings.
    /// </summary>
    void OnEnable()
    {
        SetCorrectValues();
        SetBarrierPlacement();
    }

    // Set the brush that places walls
    public void SetBarrierPlacement()
    {
        BarrierPlacementCheck();
        if(!initialized)
        {
            SetCorrectValues();
        }
    }

     // Does a bunch of settings resetting and application
    void BarrierPlacementCheck()
    {
        // Rebuilds the barrier brush from the current flags and then updates the preset highlight.
        PlaceMapTile.instance.BarrierPlacement();
        SetPresetButtons();
    }

    // Sets the UI panel on open to all the right values
    void SetCorrectValues()
    {
        blockLightToggle.isOn = MapPlacementOptions.blockLight;
        blockVisionToggle.isOn = MapPlacementOptions.blockVision;
        blockSoundToggle.isOn = MapPlacementOptions.blockSound;
        blockMovementToggle.isOn = MapPlacementOptions.blockMovement;
        toggleableToggle.isOn = MapPlacementOptions.blockToggleable;
        oneWayToggle.isOn = MapPlacementOptions.blockOneWay;
        oneWayDirectionToggle.isOn = MapPlacementOptions.blockOneWayDirection;
        SetPresetButtons();

        initialized = true;
    }
    // Select which presetbutton is currently active based on what barrier type is being placed. Ok so this is a bit dumb but we have to do it this way
    void SetPresetButtons()
    {
        wallPresetBtn.toggledOn = blockLightToggle.isOn && blockVisionToggle.isOn && blockSoundToggle.isOn && blockMovementToggle.isOn && !toggleableToggle.isOn && !oneWayToggle.isOn;
        wallPresetBtn.RefreshButton();
        doorPresetBtn.toggledOn = blockLightToggle.isOn && blockVisionToggle.isOn && blockSoundToggle.isOn && blockMovementToggle.isOn && toggleableToggle.isOn && !oneWayToggle.isOn;
        doorPresetBtn.RefreshButton();
        windowPresetBtn.toggledOn = !blockLightToggle.isOn && !blockVisionToggle.isOn && blockSoundToggle.isOn && blockMovementToggle.isOn && !toggleableToggle.isOn && !oneWayToggle.isOn;
        windowPresetBtn.RefreshButton();
        illusionPresetBtn.toggledOn = blockLightToggle.isOn && blockVisionToggle.isOn && !blockSoundToggle.isOn && !blockMovementToggle.isOn && toggleableToggle.isOn && oneWayToggle.isOn;
        illusionPresetBtn.RefreshButton();
        customPresetBtn.toggledOn = !wallPresetBtn.toggledOn && !doorPresetBtn.toggledOn && !windowPresetBtn.toggledOn && !illusionPresetBtn.toggledOn;
        customPresetBtn.RefreshButton();

        Debug.Log("Setting preset buttons!");
    }

    // Here, the UI button typically calls this function. We immediately update the settings with which walls will be placed accordingly.
    // If we don't, we have to do like, eleventy billion buttons for different wall placements.
    public void SetBarrierPreset(string preset)
    {
        // Applies the preset's flags, copies them into the toggles, and only then rebuilds the
        // brush so it uses the new flags.
        MapPlacementOptions.SetBarrierPresetPlacement(preset);
        SetCorrectValues();
        BarrierPlacementCheck();
    }

    // Here, we set barrier placement settings; the brush knows what to place based on which settings are on.
    public void SetBlocksLight(bool val) { MapPlacementOptions.blockLight = val; BarrierPlacementCheck(); }
    public void SetBlocksVision(bool val) { MapPlacementOptions.blockVision = val; BarrierPlacementCheck(); }
    public void SetBlocksSound(bool val) { MapPlacementOptions.blockSound = val; BarrierPlacementCheck(); }
    public void SetBlocksMovement(bool val) { MapPlacementOptions.blockMovement = val; BarrierPlacementCheck(); }
    public void SetBlockToggleable(bool val) { MapPlacementOptions.blockToggleable = val; BarrierPlacementCheck(); }
    public void SetOneWayBlocking (bool val) { MapPlacementOptions.blockOneWay = val; BarrierPlacementCheck(); }
    public void SetOneWayBlockingDirection (bool val) { MapPlacementOptions.blockOneWayDirection = val; BarrierPlacementCheck(); }

}
