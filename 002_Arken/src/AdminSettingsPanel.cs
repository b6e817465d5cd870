/*
 * Exposes four admin flags as checkboxes: each enable copies the static AdminSettings values into
 * the toggles, and each setter writes one toggle's value straight back. The setters write only to
 * AdminSettings; this panel saves nothing to the config file.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdminSettingsPanel : MonoBehaviour
{
    public DrasavoCheckbox playerSimulateToggle;
    public DrasavoCheckbox defaultPlacementToggle;
    public DrasavoCheckbox superLockToggle;
    public DrasavoCheckbox canRenameOfficialContentToggle;

    void OnEnable()
    {
        playerSimulateToggle.isOn = AdminSettings.simulatePlayer;
        defaultPlacementToggle.isOn = AdminSettings.defaultPlacementMode;
        superLockToggle.isOn = AdminSettings.locksAreSuperLocked;
        canRenameOfficialContentToggle.isOn = AdminSettings.canRenameOfficialContent;
    }

    public void SetDefaultPropertiesMode(bool val)
    {
        AdminSettings.defaultPlacementMode = val;
    }

    public void SetPlayerSimulation(bool val)
    {
        AdminSettings.simulatePlayer = val;
    }

    public void SetSuperLocks(bool val)
    {
        AdminSettings.locksAreSuperLocked = val;
    }

    public void SetCanRenameOfficialContent(bool val)
    {
        AdminSettings.canRenameOfficialContent = val;
    }
}
