/*
 * Mirrors the Hidden, Locked and Grouped state of the selected content in three checkboxes, and
 * writes checkbox changes back through ContentEditingManager. Values are reloaded on enable and on
 * each selection change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GeneralManipulationPanel : MonoBehaviour
{
    public DrasavoCheckbox hiddenToggle;
    public DrasavoCheckbox lockedToggle;
    public DrasavoCheckbox groupToggle;

    private void OnEnable()
    {
        SetCorrectValues();
        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    public void SetHidden(bool value)
    {
        ContentEditingManager.SetHidden(value);
    }

    public void SetLocked(bool value)
    {
        ContentEditingManager.SetLocked(value);
    }

    public void SetGrouped(bool value)
    {
        ContentEditingManager.SetGrouped(value);
    }

    private void SetCorrectValues()
    {
        // Listeners come off while values are loaded, so these writes reach no setter and the
        // selection is not rewritten. Removing before adding also keeps any listener from being
        // added twice across reloads.
        Unsubscribe();
        hiddenToggle.isOn = ContentEditingManager.Hidden;
        lockedToggle.isOn = ContentEditingManager.Locked;
        groupToggle.isOn = ContentEditingManager.Grouped;
        Subscribe();
    }

    private void Subscribe()
    {
        hiddenToggle.onValueChanged.AddListener(SetHidden);
        lockedToggle.onValueChanged.AddListener(SetLocked);
        groupToggle.onValueChanged.AddListener(SetGrouped);
    }

    private void Unsubscribe()
    {
        hiddenToggle.onValueChanged.RemoveListener(SetHidden);
        lockedToggle.onValueChanged.RemoveListener(SetLocked);
        groupToggle.onValueChanged.RemoveListener(SetGrouped);
    }
}
