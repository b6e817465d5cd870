/*
 * Panel that mirrors and edits the drop-shadow settings held in ContentEditingManager. Each of
 * five settings has an override checkbox, which is the inverse of that setting's UsesMapDefault
 * flag, and a value control that is shown only while overriding. SetCorrectValues refills every
 * control from the manager when the panel is enabled and whenever the selection list changes. Each
 * control handler writes straight back to the manager. SetUndoPoint records the selected tiles'
 * presets as an undoable map action.
 */
using UnityEngine;

public class DropShadowPanel : MonoBehaviour
{
    public DrasavoCheckbox dropShadowEnabledCheckbox;
    public DrasavoCheckbox sizeOverrideCheckbox;
    public GameObject sizeFieldObject;
    public DrasavoSlider sizeField;
    public DrasavoCheckbox strengthOverrideCheckbox;
    public GameObject strengthFieldObject;
    public DrasavoSlider strengthField;
    public DrasavoCheckbox distanceOverrideCheckbox;
    public GameObject distanceFieldObject;
    public DrasavoSlider distanceField;
    public DrasavoCheckbox directionOverrideCheckbox;
    public GameObject directionFieldObject;
    public DrasavoSlider directionField;
    public DrasavoCheckbox followsSunOverrideCheckbox;
    public GameObject followsSunFieldObject;
    public DrasavoCheckbox followsSunField;

    private void OnEnable()
    {
        SetCorrectValues();
        // Subscribed after the first fill and removed in OnDisable, so a disabled panel ignores
        // selection changes.
        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    /// <summary>
    /// Refreshes every control from the manager between Unsubscribe and Subscribe. Dropping the
    /// listeners first means the assignments below cannot reach the handlers and be written back to
    /// the manager as edits. Re-adding them at the end keeps one listener per handler even though
    /// this runs on each enable and each selection update.
    /// </summary>
    private void SetCorrectValues()
    {
        Unsubscribe();

        dropShadowEnabledCheckbox.isOn = ContentEditingManager.DropShadowOn;

        // Example: when DropShadowSizeUsesMapDefault is true, the override box is off and the size
        // slider is hidden, but the slider still receives the manager's size.
        sizeOverrideCheckbox.isOn = !ContentEditingManager.DropShadowSizeUsesMapDefault;
        sizeFieldObject.SetActive(!ContentEditingManager.DropShadowSizeUsesMapDefault);
        sizeField.value = ContentEditingManager.DropShadowSize;

        strengthOverrideCheckbox.isOn = !ContentEditingManager.DropShadowStrengthUsesMapDefault;
        strengthFieldObject.SetActive(!ContentEditingManager.DropShadowStrengthUsesMapDefault);
        strengthField.value = ContentEditingManager.DropShadowStrength;

        distanceOverrideCheckbox.isOn = !ContentEditingManager.DropShadowDistanceUsesMapDefault;
        distanceFieldObject.SetActive(!ContentEditingManager.DropShadowDistanceUsesMapDefault);
        distanceField.value = ContentEditingManager.DropShadowDistance;

        directionOverrideCheckbox.isOn = !ContentEditingManager.DropShadowDirectionUsesMapDefault;
        directionFieldObject.SetActive(!ContentEditingManager.DropShadowDirectionUsesMapDefault);
        directionField.value = ContentEditingManager.DropShadowDirection;

        followsSunOverrideCheckbox.isOn = !ContentEditingManager.DropShadowFollowSunUsesMapDefault;
        followsSunFieldObject.SetActive(!ContentEditingManager.DropShadowFollowSunUsesMapDefault);
        followsSunField.isOn = ContentEditingManager.DropShadowFollowsSun;

        // Listeners come back only after every control holds the manager's value.
        Subscribe();
    }

    private void Subscribe()
    {
        dropShadowEnabledCheckbox.onValueChanged.AddListener(SetDropShadowEnabled);

        sizeOverrideCheckbox.onValueChanged.AddListener(SetDropShadowSizeOverridesMapDefault);
        sizeField.onValueChanged.AddListener(SetDropShadowSize);

        strengthOverrideCheckbox.onValueChanged.AddListener(SetDropShadowStrengthOverridesMapDefault);
        strengthField.onValueChanged.AddListener(SetDropShadowStrength);

        distanceOverrideCheckbox.onValueChanged.AddListener(SetDropShadowDistanceOverridesMapDefault);
        distanceField.onValueChanged.AddListener(SetDropShadowDistance);

        directionOverrideCheckbox.onValueChanged.AddListener(SetDropShadowDirectionOverridesMapDefault);
        directionField.onValueChanged.AddListener(SetDropShadowDirection);

        followsSunOverrideCheckbox.onValueChanged.AddListener(SetDropShadowFollowsSunOverridesMapDefault);
        followsSunField.onValueChanged.AddListener(SetDropShadowFollowsSun);
    }

    /// <summary>
    /// Must name the same handler for each control as Subscribe does, or the next refresh would
    /// leave a handler attached twice.
    /// </summary>
    private void Unsubscribe()
    {
        dropShadowEnabledCheckbox.onValueChanged.RemoveListener(SetDropShadowEnabled);

        sizeOverrideCheckbox.onValueChanged.RemoveListener(SetDropShadowSizeOverridesMapDefault);
        sizeField.onValueChanged.RemoveListener(SetDropShadowSize);

        strengthOverrideCheckbox.onValueChanged.RemoveListener(SetDropShadowStrengthOverridesMapDefault);
        strengthField.onValueChanged.RemoveListener(SetDropShadowStrength);

        distanceOverrideCheckbox.onValueChanged.RemoveListener(SetDropShadowDistanceOverridesMapDefault);
        distanceField.onValueChanged.RemoveListener(SetDropShadowDistance);

        directionOverrideCheckbox.onValueChanged.RemoveListener(SetDropShadowDirectionOverridesMapDefault);
        directionField.onValueChanged.RemoveListener(SetDropShadowDirection);

        followsSunOverrideCheckbox.onValueChanged.RemoveListener(SetDropShadowFollowsSunOverridesMapDefault);
        followsSunField.onValueChanged.RemoveListener(SetDropShadowFollowsSun);
    }

    private void SetDropShadowEnabled(bool val)
    {
        ContentEditingManager.SetDropShadowEnabled(val);
    }

    private void SetDropShadowSizeOverridesMapDefault(bool val)
    {
        // A ticked override box means the map default is not used, hence the negation. Visibility
        // is then read back from the manager, so it follows the stored flag rather than the
        // checkbox.
        ContentEditingManager.SetDropShadowSizeUsesMapDefault(!val);
        sizeFieldObject.SetActive(!ContentEditingManager.DropShadowSizeUsesMapDefault);
    }

    private void SetDropShadowSize(float val)
    {
        ContentEditingManager.SetDropShadowSize(val);
    }

    private void SetDropShadowStrengthOverridesMapDefault(bool val)
    {
        ContentEditingManager.SetDropShadowStrengthUsesMapDefault(!val);
        strengthFieldObject.SetActive(!ContentEditingManager.DropShadowStrengthUsesMapDefault);
    }

    private void SetDropShadowStrength(float val)
    {
        ContentEditingManager.SetDropShadowStrength(val);
    }

    private void SetDropShadowDistanceOverridesMapDefault(bool val)
    {
        ContentEditingManager.SetDropShadowDistanceUsesMapDefault(!val);
        distanceFieldObject.SetActive(!ContentEditingManager.DropShadowDistanceUsesMapDefault);
    }

    private void SetDropShadowDistance(float val)
    {
        ContentEditingManager.SetDropShadowDistance(val);
    }

    private void SetDropShadowDirectionOverridesMapDefault(bool val)
    {
        ContentEditingManager.SetDropShadowDirectionUsesMapDefault(!val);
        directionFieldObject.SetActive(!ContentEditingManager.DropShadowDirectionUsesMapDefault);
    }

    private void SetDropShadowDirection(float val)
    {
        // The manager takes an int, so the slider value is truncated toward zero: 90.7 becomes 90.
        ContentEditingManager.SetDropShadowDirection((int)val);
    }

    private void SetDropShadowFollowsSunOverridesMapDefault(bool val)
    {
        ContentEditingManager.SetDropShadowFollowSunUsesMapDefault(!val);
        // Same pattern as the size override: negate the box, then show the field from the stored
        // flag.
        followsSunFieldObject.SetActive(!ContentEditingManager.DropShadowFollowSunUsesMapDefault);
    }

    private void SetDropShadowFollowsSun(bool val)
    {
        ContentEditingManager.SetDropShadowFollowsSun(val);
    }

    public void SetUndoPoint()
    {
        // Builds the action from an array of the selected tiles taken at the moment of the call.
        MapActionManager.AddAction(new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray()));
    }
}
